/*
 * Drives the end-of-run reward screen with a coroutine. It shows a run-complete screen and waits
 * for it to close, lists the score breakdown line by line, then animates the gift track bar while
 * granting the score as gift track experience. The experience goes out in chunks that each fill
 * the bar to at most 100, with one API call and one GiftTrackUI refresh per chunk. Only after the
 * last chunk does the continue button appear and the caller's callback get stored for
 * AcceptReward, which also hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using General.Colors;
using UnityEngine.Events;

namespace Assets.Scripts.Nightmare
{
    public class RewardUI : MonoBehaviour
    {
        public GameObject RewardPanel;
        public GameObject ScoreContent;
        public GameObject ScoreItem;
        public GameObject ScoreFinalItem;
        public GameObject ScoreDivider;

        public Image MementoFill;
        public float FillDuration;

        public Button ContinueButton;

        /// <summary>
        /// Set only at the very end of ShowHandler, so AcceptReward does nothing but click and hide
        /// until the sequence completes.
        /// </summary>
        private Action acceptRewardAction;

        public AudioClip BarFillSound;
        public AudioClip VictorySound;
        public AudioClip ClickSound;
        public AudioClip UnlockSound;

        public List<RewardUIGift> Gifts;

        private AudioSource audioSource;

        public UIShake UIShake;

        public GameObject RewardScreen;
        public GameObject RunCompleteScreen;
        public GameObject GiftTrackCanvas;
        public GiftTrackUI GiftTrackUI;

        [Header("Popup")]
        public TextMeshProUGUI PopupText;
        public GameObject PopupObject;


        /// <summary>
        /// The AudioSource on this GameObject is used only for the bar-fill sound, and all panels
        /// start hidden.
        /// </summary>
        public void Start()
        {
            audioSource = GetComponent<AudioSource>();

            RewardPanel.SetActive(false);
            RunCompleteScreen.SetActive(false);
            RewardScreen.SetActive(false);
        }

        /// <summary>
        /// Yield this from another coroutine to wait until the whole sequence, bar fill included,
        /// has finished.
        /// </summary>
        public IEnumerator ShowSync(List<Tuple<string, int>> breakdown, int totalScore, Action acceptRewardCallback)
        {
            yield return ShowHandler(breakdown, totalScore, acceptRewardCallback);
        }

        /// <summary>
        /// Starts the same sequence on this component and returns at once without waiting.
        /// </summary>
        public void Show(List<Tuple<string, int>> breakdown, int totalScore, Action acceptRewardCallback)
        {
            StartCoroutine(ShowHandler(breakdown, totalScore, acceptRewardCallback));
        }

        IEnumerator ShowHandler(List<Tuple<string, int>> breakdown, int totalScore, Action acceptRewardCallback)
        {
            ContinueButton.gameObject.SetActive(false);
            ContinueButton.interactable = false;

            MementoFill.fillAmount = 0;

            SoundController.Instance.PlayEffect(VictorySound);

            //clear list
            foreach (Transform child in ScoreContent.transform)
            {
                // Destroy is deferred to the end of the frame, so children can be removed while
                // iterating the transform.
                Destroy(child.gameObject);
            }

            RewardPanel.SetActive(true);
            GiftTrackUI.Setup();
            GiftTrackUI.ExitButtonObject.SetActive(false);

            //Wait for pop up to open
            yield return new WaitUntil(() => RewardPanel.activeInHierarchy == true);

            RunCompleteScreen.SetActive(true);

            // The sequence stalls here until RunCompleteScreen is deactivated by something outside
            // this method.
            yield return new WaitUntil(() => RunCompleteScreen.activeInHierarchy == false);

            yield return new WaitForSeconds(0.5f);

            RewardScreen.SetActive(true);
            GiftTrackCanvas.SetActive(true);

            foreach (var pair in breakdown)
            {
                //spawn item
                GameObject newItem = Instantiate(ScoreItem, ScoreContent.transform);
                yield return null;
                newItem.GetComponent<RewardUIItem>().Set(pair.Item1, pair.Item2);

                yield return new WaitForSeconds(0.8f);
            }

            //instantiate divider
            Instantiate(ScoreDivider, ScoreContent.transform);

            yield return new WaitForSeconds(1f);

            // The label shows twice totalScore, while the bar below is filled with totalScore
            // itself.
            Instantiate(ScoreFinalItem, ScoreContent.transform).GetComponent<RewardUIItem>().Set(LocalizationHandler.Localize("Experience Gained") + ": ", totalScore * 2);

            yield return new WaitForSeconds(0.5f);

            int XPPoolFromScore = totalScore;
            // Each pass fills the bar to 100 at most: a pool of 150 with 30 already on the track
            // gives newFillAmount 100 and xpChange 70, leaving 80 for a pass that rereads progress
            // from the account. A score of 0 or less skips the bar entirely.
            while (XPPoolFromScore > 0)
            {
                //get current fill
                int oldTrackXp = GiftTrackUI.SessionController.Account.Progression.GiftTrackXpProgress;

                int xpChange = 0;

                float oldFill = (float)oldTrackXp / 100;
                MementoFill.fillAmount = oldFill;
                int newFillAmount = 0;

                //calc new fill
                if (XPPoolFromScore + oldTrackXp <= 100)
                {
                    newFillAmount = XPPoolFromScore + oldTrackXp;

                    xpChange = XPPoolFromScore;
                }
                else if (XPPoolFromScore + oldTrackXp > 100)
                {
                    newFillAmount = 100;
                    xpChange = 100 - oldTrackXp;
                }

                float timer = 0;

                //fill bar slowly
                audioSource.clip = BarFillSound;
                audioSource.Play();

                // With FillDuration 2 and newFillAmount 100 this is 1.02, so the bar reaches its
                // target at about 1.02 seconds and holds there until the loop ends at 2.
                float newFillDuration = (float)(FillDuration + newFillAmount) / 100;

                while (timer < FillDuration)
                {
                    yield return null;

                    timer += Time.deltaTime;

                    // The lower clamp keeps the fraction from dropping under the old fill.
                    float fill = Mathf.Clamp(timer / newFillDuration, oldFill, 1f);

                    // The int cast snaps the bar to whole points, so newFillAmount 80 at fraction
                    // 0.5 gives 0.4.
                    float amnt = (int)(newFillAmount * fill) / 100f;

                    MementoFill.fillAmount = amnt;
                }

                audioSource.Stop();

                if (newFillAmount == 100)
                {
                    SoundController.Instance.PlayEffect(UnlockSound);
                }

                // Experience is granted only after the animation, so the progress read at the top
                // of the next pass comes after this grant.
                GiftTrackUI.SessionController.API.GainGiftTrackExperience(xpChange);

                XPPoolFromScore -= xpChange;

                //refresh bar
                GiftTrackUI.RefreshUI();

                yield return new WaitForSeconds(0.5f);
            }

            yield return new WaitForSeconds(0.5f);

            SoundController.Instance.PlayVoiceOver(VoiceOverCategory.Victory);

            ContinueButton.interactable = true;
            ContinueButton.gameObject.SetActive(true);

            acceptRewardAction = acceptRewardCallback;
        }

        public void Hide()
        {
            RewardPanel.SetActive(false);
            // Restores the gift track exit button that ShowHandler hid.
            GiftTrackUI.ExitButtonObject.SetActive(true);
        }

        public void AcceptReward()
        {
            acceptRewardAction?.Invoke();

            SoundController.Instance.PlayEffect(ClickSound);

            Hide();
        }

        public void SpawnPopup(string val)
        {
            // Turning the popup off and on again gives its components a fresh OnDisable and
            // OnEnable even when it is already visible, so each call re-enables it with the new
            // text.
            PopupObject.SetActive(false);
            PopupText.text = val;
            PopupObject.SetActive(true);
        }
    }
}
