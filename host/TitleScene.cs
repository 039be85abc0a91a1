/*
 * Builds the title scene entirely in code. It first builds the persistent objects and the UI input
 * map, then creates a TitleScreen and fills its fields: the session, the options, the two credits
 * cards, the text objects, a five-button menu, a credits panel, a wishlist call-to-action and the
 * settings panel. Each button's click calls a method on the TitleScreen, MenuSettings or CTA made
 * here. Those components must therefore exist before their buttons are created.
 */
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The first scene: the persistent objects and the title screen with its menu and credits.</summary>
        static void BuildTitleScreen()
        {
            // Session is read only after BuildPersistent has run, and this same reference is later
            // handed to both the title screen and the CTA.
            BuildPersistent();
            SessionController session = Session;
            InputControllerManager(DefaultActionMap.UI, true);

            var title = Add<TitleScreen>("TitleScreen");
            title.SessionController = session;
            title.optionsData = Options;
            title.CreditsCore = Content.Get<LocalisationDataCard>("CreditsCore");
            title.CreditsHumblewood = Content.Get<LocalisationDataCard>("CreditsExpansion");
            Transform root = title.transform;

            title.VersionText = Text("VersionText", root);
            title.GameVersionPopupText = Text("EditionText", root);
            title.MenuObject = Obj("Menu", root);
            title.firstSelected = title.MenuObject.AddComponent<FirstSelectedUIComponent>();
            Transform menu = title.MenuObject.transform;
            MenuSettings settings = BuildMenuSettings(null, title);
            // The array order matters: index 0 (Continue) becomes ContinueButton and index 1
            // (Play) is the first selected item, so reordering the buttons changes both.
            title.menuButtons = new[]
            {
                Button("Continue", menu, "Continue", title.Continue),
                Button("Play", menu, "Play", title.Play),
                Button("Settings", menu, "Settings", settings.OpenSettings),
                Button("Credits", menu, "Credits", () => title.ShowCredits(true)),
                Button("Quit", menu, "Quit", title.ExitGame),
            };
            title.ContinueButton = title.menuButtons[0].gameObject;
            title.firstSelected.firstSelected = title.menuButtons[1].gameObject;

            title.CreditsScreen = Obj("CreditsScreen", root, false);
            title.CreditsText = Text("CreditsText", title.CreditsScreen.transform);
            Button("CloseCredits", title.CreditsScreen.transform, "Back", () => title.ShowCredits(false));

            title.CTAObject = Obj("CallToAction", root);
            var cta = title.CTAObject.AddComponent<CTA>();
            cta.SessionController = session;
            Button("Wishlist", title.CTAObject.transform, "Wishlist on Steam", cta.OpenSteamPage);

            // The settings panel and language tab come from the MenuSettings built above. Passing
            // true to GetComponentInChildren also finds a LanguageTab on an inactive child.
            title.SettingsPanel = settings.SettingsPanel;
            title.LanguageTab = settings.GetComponentInChildren<LanguageTab>(true);
        }
    }
}
