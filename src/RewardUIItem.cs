/*
 * Shows a localized reward title and counts its score up from 0 to the final value on a hosted
 * coroutine, playing the AudioSource during the count.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class RewardUIItem : MonoBehaviour
{
    public TMP_Text Title;
    public TMP_Text Score;
    public double CountDuration;
    public AudioSource AudioSource;

    public void Set(string title, int score)
    {
        Title.text = LocalizationHandler.Localize(title);
        Score.text = "0";

        // A score of zero or less stays at "0" and starts no count.
        if (score > 0)
        {
            CoroutineUtil.Host(ScoreCounter(score), false);
        }
    }

    IEnumerator ScoreCounter(int score)
    {
        yield return new WaitForSeconds(0.5f);
        AudioSource.Play();

        float timer = 0;

        while(timer < CountDuration)
        {
            timer += Time.deltaTime;

            yield return null;

            // The displayed value rises linearly with elapsed time; for example, with
            // CountDuration 2 and score 100, a timer at 1 shows 50, and the clamp stops an
            // overshoot past score on the last frame.
            int val = (int)Mathf.Clamp(Mathf.Lerp(0, score, (float)(timer / CountDuration)), 0, score);

            Score.text = val.ToString();

        }

        Score.text = score.ToString();
        AudioSource.Stop();
    }
}
