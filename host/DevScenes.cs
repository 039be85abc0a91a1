/*
 * Registers two developer scenes, an animation preview and an effect browser, each under a name
 * with its own build method. Each builder adds a root component, then fills its fields with
 * content cards, blank prefabs and UI made by the shared Obj, Text, Button and Slider helpers. It
 * binds every button or slider to a method of that root component, so the component drives the
 * scene. EffectCollection and ImageButton are small builders used only by the effect browser.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The dev tools' own scenes, which the game never loads: the host opens one with `--scene NAME` as the editor would.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Maps each scene name to its build method through Engine.RegisterScene; the name here is
        /// the one a `--scene` argument has to match.
        /// </summary>
        static void RegisterDevScenes()
        {
            Engine.RegisterScene("AnimationTesting", BuildAnimationTesting);
            Engine.RegisterScene("EffectBrowser", BuildEffectBrowser);
        }

        /// <summary>The animation preview: the heroes and the minions (dealt in turn into the three other rosters).</summary>
        static void BuildAnimationTesting()
        {
            var tester = Add<AnimationTestingController>("AnimationTesting");
            Transform root = tester.transform;
            // The minions are materialised once, because the index-based split below and the
            // visual loop both read this same array.
            MinionDataCard[] minions = Content.AllOf<MinionDataCard>().ToArray();
            tester.PCs = Content.AllOf<HeroDataCard>().ToArray();
            // Deals the minions round-robin by index. With seven minions, indices 0, 3 and 6 go to
            // SVR, 1 and 4 to MF, and 2 and 5 to SC, so every minion lands in exactly one roster.
            tester.SVR = minions.Where((m, i) => i % 3 == 0).ToArray();
            tester.MF = minions.Where((m, i) => i % 3 == 1).ToArray();
            tester.SC = minions.Where((m, i) => i % 3 == 2).ToArray();
            // Any hero or minion card without a visual gets a blank prefab whose
            // ObjectVisualHandler animates an Animator on the same object. Cards that already have
            // a visual are left as they are. This writes to the shared content cards themselves.
            foreach (UnitDataCard card in tester.PCs.Concat(minions).Where(c => c.VisualPrefab == null))
            {
                card.VisualPrefab = Engine.NewPrefab(card.name + "Visual");
                card.VisualPrefab.AddComponent<ObjectVisualHandler>().CharacterAnimator = card.VisualPrefab.AddComponent<Animator>();
            }
            tester.Parent = Obj("Stage", root).transform;
            // A template button for the character list: a Button with a "Label" text child.
            // CharacterButtonParent is the object under which the list sits.
            tester.CharacterButtonPrefab = Engine.NewPrefab("CharacterButton");
            tester.CharacterButtonPrefab.AddComponent<Button>();
            Text("Label", tester.CharacterButtonPrefab.transform);
            tester.CharacterButtonParent = Obj("Characters", root).transform;
            tester.Name = Text("Name", root);
            // SwitchButtons maps 2 to MF and 3 to SC.
            string[] rosters = { "PCs", "SVR", "MF", "SC" };
            // nr copies i, so each lambda keeps its own roster index. A C# for loop shares one
            // variable, so capturing i itself would hand every button the final value 4.
            for (int i = 0; i < rosters.Length; i++)
            {
                int nr = i;
                Button(rosters[i], root, rosters[i], () => tester.SwitchButtons(nr));
            }
            Button("Attack", root, "Attack", tester.Attack);
            Button("Cast", root, "Cast", tester.Cast);
            Button("Dodge", root, "Dodge", tester.Dodge);
            Button("TakeDamage", root, "Take damage", tester.TakeDamage);
            Button("Death", root, "Death", tester.Death);
            Button("WalkToggle", root, "Walk", tester.WalkToggle);
            Button("PushedToggle", root, "Pushed", tester.PushedToggle);
        }

        /// <summary>The effect browser: a preview sequence played again and again, and two collections of blank effects.</summary>
        static void BuildEffectBrowser()
        {
            var browser = Add<SpecialEffectBrowser>("EffectBrowser");
            Transform root = browser.transform;
            // Fire has three blank effects and becomes the default. Frost is built only as a list
            // entry in the scene, so its return value is not kept.
            SpecialEffectCollection fire = EffectCollection(browser, "Fire", "Spark", "Flame", "Ember");
            EffectCollection(browser, "Frost", "Icicle", "Snowburst");
            browser.DefaultCollection = fire;

            browser.EffectPreview = Engine.NewPrefab("EffectPreview").AddComponent<SpecialEffectVisualSequence>();
            // The chained assignment gives the preview both its main effect and its hit effect
            // from the first fire effect, "Spark". That effect exists because Fire is given three
            // names above.
            browser.EffectPreview.VisualPrefab = browser.EffectPreview.VisualEffectOnProjectileHit = fire.Collection.Effects[0];
            browser.CurrentPreview = Add<SpecialEffectTest>("Preview");
            browser.CurrentPreview.VisualEffect = browser.EffectPreview.gameObject;
            browser.CurrentPreview.Origin = Obj("Origin", browser.CurrentPreview.transform).transform;
            // The target sits at world position (10, 0, 0) and is the only entry in Targets.
            // Origin stays at the preview's own position.
            GameObject target = Obj("Target", browser.CurrentPreview.transform);
            target.transform.position = new Vector3(10, 0, 0);
            browser.CurrentPreview.Targets = new[] { target.transform };

            browser.CollectionTitle = Text("CollectionTitle", root);
            browser.CurrentEffectTitle = Text("EffectTitle", root);
            // These four go through ImageButton, so the browser holds each one's GameObject with
            // an Image. Toggle, Previous and Next are plain buttons whose references are not kept.
            browser.SelectMainButton = ImageButton("SelectMain", root, "Main", browser.SelectMain);
            browser.SelectSplashButton = ImageButton("SelectSplash", root, "Splash", browser.SelectSplash);
            browser.TypeStaticButton = ImageButton("SetStatic", root, "Static", browser.SetStatic);
            browser.TypeProjectileButton = ImageButton("SetProjectile", root, "Projectile", browser.SetProjectile);
            Button("ToggleEffectType", root, "Toggle type", browser.ToggleEffectType);
            Button("Previous", root, "<", browser.Previous);
            Button("Next", root, ">", browser.Next);

            // The main and splash scales range from 0.1 to 3, and the speed from 1 to 30. The
            // speed and splash sliders sit under their own panels, so deactivating a panel also
            // hides its slider and value text.
            browser.ScaleMainSlider = Slider("ScaleMain", root, 0.1f, 3, false, browser.UpdateScaleMain);
            browser.ScaleMainValue = Text("ScaleMainValue", root);
            browser.ProjectileSpeedPanel = Obj("ProjectileSpeedPanel", root);
            browser.SpeedSlider = Slider("Speed", browser.ProjectileSpeedPanel.transform, 1, 30, false, browser.UpdateSpeed);
            browser.SpeedValue = Text("SpeedValue", browser.ProjectileSpeedPanel.transform);
            browser.SplashScalePanel = Obj("SplashScalePanel", root);
            browser.ScaleSplashSlider = Slider("ScaleSplash", browser.SplashScalePanel.transform, 0.1f, 3, false, browser.UpdateScaleSplash);
            browser.ScaleSplashValue = Text("ScaleSplashValue", browser.SplashScalePanel.transform);
        }

        /// <summary>A list entry that opens its collection of blank placeholder effects in the browser.</summary>
        static SpecialEffectCollection EffectCollection(SpecialEffectBrowser browser, string name, params string[] effects)
        {
            // The entry object is named "Collection" plus the name. Its Effects are blank prefabs,
            // one per given name, in the order given. The entry's title and its click button sit
            // on the entry object itself. The entry is returned so the caller can keep it.
            var entry = Add<SpecialEffectCollection>("Collection" + name);
            entry.Browser = browser;
            entry.Collection = new SpecialEffectCollection.EffectCollection { Name = name, Effects = effects.Select(Engine.NewPrefab).ToList() };
            entry.Title = entry.gameObject.AddComponent<Text>();
            entry.gameObject.AddComponent<Button>().onClick.AddListener(entry.Select);
            return entry;
        }

        /// <summary>
        /// Builds an ordinary labelled Button, then adds an Image to the same object and returns
        /// the GameObject rather than the Button.
        /// </summary>
        static GameObject ImageButton(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick)
        {
            GameObject go = Button(name, parent, label, onClick).gameObject;
            go.AddComponent<Image>();
            return go;
        }
    }
}
