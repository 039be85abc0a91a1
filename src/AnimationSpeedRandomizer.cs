/*
 * Starts the animator at a random playback speed from 0.25 to 1.
 */
using UnityEngine;

public class AnimationSpeedRandomizer : MonoBehaviour
{
    public Animator Animator;

    void Start()
    {
        float randomSpeed = Random.Range(0.25f, 1f);
        Animator.speed = randomSpeed;
    }
}
