using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The tutorial video panel (TutorialVideoUI) of a scene: the content's clips named PREFIX…"Film" (the map's
        /// "Tutorial…Film", the battle's "BattleTutorial…Film", one a step), each with its text card PREFIX…, the clip's title and text, "TutorialNext" (the click that advances)
        /// and "TutorialSkip"; and the replay list the menu's "Tutorials" button opens: "TutorialReplay N" plays
        /// clip N alone, "TutorialReplayClose" closes the list.
        /// </summary>
        static TutorialVideoUI TutorialVideos(string name, Transform parent, string prefix = "Tutorial")
        {
            var tutorial = Add<TutorialVideoUI>(name, parent);
            Engine.Assign(tutorial, "SessionController", Session);
            VideoClip[] clips = Content.AllOf<VideoClip>().Where(c => c.name.StartsWith(prefix) && c.name.EndsWith("Film")).ToArray();
            tutorial.Videos = clips;
            tutorial.TutorialLocalisationCard = clips.Select(c => Content.Get<LocalisationDataCard>(c.name.Substring(0, c.name.Length - 4))).ToArray();
            tutorial.TutorialVisualPanel = Obj("TutorialPanel", tutorial.transform, false);
            Transform panel = tutorial.TutorialVisualPanel.transform;
            tutorial.VisualObject = Obj("TutorialVideo", panel, false);
            tutorial.VideoBoxObject = Obj("TutorialVideoBox", tutorial.VisualObject.transform, false);
            tutorial.VideoPlayer = tutorial.VideoBoxObject.AddComponent<VideoPlayer>();
            tutorial.TutorialTitle = Text("TutorialTitle", tutorial.VisualObject.transform);
            tutorial.TutorialDescription = Text("TutorialText", tutorial.VisualObject.transform);
            Button("TutorialNext", tutorial.VisualObject.transform, "Continue", tutorial.NextTutorialMessage);
            Button("TutorialSkip", tutorial.VisualObject.transform, "Skip", tutorial.CloseTutorial);

            tutorial.TutorialReplayInterface = Obj("TutorialReplay", panel, false);
            tutorial.AllButtons = tutorial.TutorialLocalisationCard.Select((card, i) =>
                Button("TutorialReplay " + (i + 1), tutorial.TutorialReplayInterface.transform, card.DisplayName, () => tutorial.PlayVideoButton(i))).ToArray();
            tutorial.CloseButtonReplay = Button("TutorialReplayClose", panel, "Close", tutorial.ToggleTutorialReplay).gameObject;
            return tutorial;
        }

        /// <summary>The battle's tutorial (TutorialBattle): in the first chapter of the campaign, until the account has
        /// finished it, each step plays its one clip on the battle's task list, which waits until it is closed.</summary>
        static void BattleTutorial(UTVisualizer ut, Transform parent)
        {
            ut.Tutorial = TutorialVideos("BattleTutorial", parent, "BattleTutorial");
            Object.FindObjectOfType<InputControllerManager>().activeTutorialComponent = ut.Tutorial;
            ut.TutorialBattle = Add<TutorialBattle>("TutorialBattle", parent, false);
            ut.TutorialBattle.UTVisualizer = ut;
            ut.TutorialBattle.Tutorial = ut.Tutorial;
            ut.TutorialBattle.gameObject.SetActive(true);
        }
    }
}
