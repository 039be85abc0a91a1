using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The Cinematic scene and the chapter cinematics (prefabs, as the chapter cards' CinematicIntro and
        /// CinematicOutro would name them): the second chapter has an intro and an outro, the first an outro.</summary>
        static void RegisterCinematics()
        {
            Engine.RegisterScene("Cinematic", BuildCinematic);
            var chapterTwo = Content.Get<ChapterDataCard>("ChapterTwo");
            chapterTwo.CinematicIntro = CinematicPrefab("ChapterTwoIntro", new[] { "MarshArrivalFilm", "MerchantCourtFilm" },
                new[] { "MarshArrivalVoice", "MerchantCourtVoice" }, new[] { "MarshTheme" });
            chapterTwo.CinematicOutro = CinematicPrefab("ChapterTwoOutro", new[] { "MarshVictoryFilm" },
                new[] { "MarshVictoryVoice" }, new[] { "VictoryTheme" });
            Content.Get<ChapterDataCard>("ChapterOne").CinematicOutro = CinematicPrefab("ChapterOneOutro",
                new[] { "RidgeVictoryFilm" }, new[] { "RidgeVictoryVoice" }, new[] { "VictoryTheme" });
        }

        /// <summary>The persistent parts that show narration and achievements: the subtitle box of the narrator, the
        /// random narration's chance (a fifth, rising by a fifth a miss, at most two a screen), and the pop-up.</summary>
        static void NarrationAndAchievementParts(SoundController sound, AchievementsUI achievements)
        {
            NarratorDialogue narrator = sound.NarratorDialogue;
            narrator.DialogueObject = Obj("Subtitle", narrator.transform, false);
            narrator.Text = Text("SubtitleText", narrator.DialogueObject.transform);
            NarrationController narration = sound.NarrationController;
            narration.narrationChanceBase = 0.2f;
            narration.narrationChanceIncrease = 0.2f;
            narration.NarrationAmountPerScreenMax = 2;

            achievements.PopupObject = Obj("AchievementPopup", achievements.transform, false);
            achievements.TitleText = Text("AchievementTitle", achievements.PopupObject.transform);
            achievements.DescriptionText = Text("AchievementDescription", achievements.PopupObject.transform);
            Engine.Assign(achievements, "popUpFadeOutComponent", achievements.PopupObject.AddComponent<PopUpFadeOutComponent>());
        }

        /// <summary>The scene that plays a chapter's cinematic: the controller that picks it and the prompt that a first
        /// key press shows (a second one leaves).</summary>
        static void BuildCinematic()
        {
            InputControllerManager(DefaultActionMap.UI, true);
            var controller = Add<CinematicsController>("CinematicsController");
            controller.SessionController = Session;
            controller.GameDesign = Session.GameDesignCard;
            controller.StartTextObject = Text("PressToContinue", controller.transform, "Press any key to continue").gameObject;
            controller.StartTextObject.SetActive(false);
        }

        /// <summary>A cinematic prefab: the Cinematic with its films, narrations and music, the video screen, and the
        /// animation's stand-in that calls its Animation Events in order.</summary>
        static GameObject CinematicPrefab(string name, string[] films, string[] voiceOvers, string[] music)
        {
            GameObject root = Engine.NewPrefab(name);
            var cinematic = root.AddComponent<Cinematic>();
            cinematic.VideoClips = films.Select(Content.Get<VideoClip>).ToList();
            cinematic.VoiceOvers = voiceOvers.Select(Content.Get<VoiceOverDataCard>).ToList();
            cinematic.Music = music.Select(Content.Get<AudioClip>).ToList();
            GameObject screen = Obj("VideoScreen", root.transform);
            cinematic.VP = screen.AddComponent<VideoPlayer>();
            screen.AddComponent<TextMeshProUGUI>();
            screen.AddComponent<VideoScreen>();
            root.AddComponent<CinematicAnimation>().Build(cinematic);
            return root;
        }
    }

    /// <summary>Host-side stand-in for a cinematic's Animation: it calls the Animation Events at the times the
    /// animation would. The music starts at once; each film opens with its narration and runs for the longer of the
    /// two, then the next film follows (NextVideo); after the last one the cinematic ends (EndCinematic).</summary>
    public class CinematicAnimation : MonoBehaviour
    {
        public List<float> Times = new List<float>();
        public List<string> Events = new List<string>();

        public void Build(Cinematic cinematic)
        {
            float t = 0f;
            Times.Clear();
            Events.Clear();
            if (cinematic.Music.Count > 0) Add(t, nameof(Cinematic.PlayMusic));
            for (int i = 0; i < cinematic.VideoClips.Count; i++)
            {
                float length = (float)cinematic.VideoClips[i].length;
                if (i < cinematic.VoiceOvers.Count)
                {
                    Add(t, nameof(Cinematic.PlayNarration));
                    length = Mathf.Max(length, cinematic.VoiceOvers[i].DialogueSounds.Max(c => c.length));
                }
                t += length;
                Add(t, i < cinematic.VideoClips.Count - 1 ? nameof(Cinematic.NextVideo) : nameof(Cinematic.EndCinematic));
            }
        }

        void Add(float time, string animationEvent)
        {
            Times.Add(time);
            Events.Add(animationEvent);
        }

        IEnumerator Start()
        {
            var cinematic = GetComponent<Cinematic>();
            float started = Time.time;
            for (int i = 0; i < Events.Count; i++)
            {
                yield return new WaitUntil(() => Time.time - started >= Times[i]);
                switch (Events[i])
                {
                    case nameof(Cinematic.PlayMusic): cinematic.PlayMusic(); break;
                    case nameof(Cinematic.PlayNarration): cinematic.PlayNarration(); break;
                    case nameof(Cinematic.NextVideo): cinematic.NextVideo(); break;
                    case nameof(Cinematic.EndCinematic): cinematic.EndCinematic(); break;
                }
            }
        }
    }

    /// <summary>Host-side: the screen a video plays on, shown as the name of the film that plays.</summary>
    public class VideoScreen : MonoBehaviour
    {
        void Update()
        {
            var player = GetComponent<VideoPlayer>();
            GetComponent<TextMeshProUGUI>().text = player.clip != null && player.isPlaying ? $"[film: {player.clip.name}]" : "";
        }
    }
}
