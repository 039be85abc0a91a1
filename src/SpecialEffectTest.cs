/*
 * Repeatedly spawns VisualEffect at Origin and aims it at the targets in turn. Each play ends when
 * its sequence reports completion, when ResetCurrentEffect is called, or after MaxRefreshRate
 * seconds. Unless it was reset, the play then lingers for MinRefreshRate seconds before the
 * instance is destroyed and the next target is chosen. The browser uses the reset to replay
 * immediately after a change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Util;
using UnityEngine;

public class SpecialEffectTest : MonoBehaviour
{
    public Transform Origin;
    public Transform[] Targets;
    public TextMesh EffectName;

    public GameObject VisualEffect;
    public float MinRefreshRate = 0.5f;
    public float MaxRefreshRate = 5;

    public SpecialEffectCollection.EffectCollection CurrentCollection { get; protected set; }
    private int currentTargetIndex;

    public Transform Target
    {
        get
        {
            return Targets[currentTargetIndex];
        }
    }

    public Transform RandomTarget
    {
        get
        {
            return Targets.Union<Transform>(new Transform[] { Origin }).Randomize().First();
        }
    }


    GameObject spawnedEffect;
    bool isReset;
    bool isPlaying;
    IEnumerator Start()
    {
        currentTargetIndex = 0;
        if (!Origin)
        {
            Origin = transform;
        }
        // A missing Origin or Targets falls back to this object, so Target always has an entry to
        // index.
        if (Targets == null || !Targets.Any<Transform>())
        {
            Targets = new Transform[] { transform };
        }
        while (true)
        {
            // With no effect assigned, the loop polls once a second instead of spinning.
            if (!VisualEffect)
            {
                yield return new WaitForSeconds(1);
                continue;
            }
            spawnedEffect = Play();
            var startTime = Time.time;
            yield return new WaitUntil(() =>
            {
                return isReset || !isPlaying || Time.time - startTime >= MaxRefreshRate;
            });
            if (!isReset)
            {
                yield return new WaitForSeconds(MinRefreshRate);
            }
            // The reset flag is cleared here, so a reset requested during the MinRefreshRate wait
            // is consumed without effect.
            isReset = false;
            Kill();
            NextTarget();

        }
    }

    public void SetEffect(GameObject visualEffect, SpecialEffectCollection.EffectCollection collection = null)
    {
        VisualEffect = visualEffect;
        CurrentCollection = collection;
    }

    public void ResetCurrentEffect()
    {
        isReset = true;
    }

    private void Kill()
    {
        if (spawnedEffect && spawnedEffect.GetComponent<SpecialEffectVisualSequence>() != null)
        {
            spawnedEffect.GetComponent<SpecialEffectVisualSequence>().Kill();
        }
        Destroy(spawnedEffect);
    }

    public GameObject Play()
    {
        isPlaying = true;
        var realOrigin = Origin ? Origin.position : transform.position + Vector3.up * 10;
        var realEnd = Target == null ? transform.position + Vector3.up * 10 : Target.position;
        var projectile = Instantiate(VisualEffect, realOrigin, Quaternion.identity, transform);
        var seq = projectile.GetComponent<SpecialEffectVisualSequence>();
        // Only instances carrying a SpecialEffectVisualSequence can clear isPlaying. Others run
        // until a reset or until MaxRefreshRate passes.
        if (seq)
        {
            seq.Setup(Origin, Target, 1);
            seq.Play(() =>
            {
                isPlaying = false;
            });
        }
        if (EffectName)
        {
            EffectName.text = VisualEffect.name;
        }
        return projectile;
    }

    private void NextTarget()
    {
        // Cycles through the targets: with 3 targets, index 2 wraps to 0.
        currentTargetIndex = (currentTargetIndex + 1) % Targets.Length;
    }
}
