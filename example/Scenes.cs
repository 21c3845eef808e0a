// The scenes the game loads, built in code as the editor would have laid them out: "login" (BackendFacade with
// LoginManager and InventoryManager, its texts and buttons) and the menu "NovoMenu" (StartMenuManager, its panels,
// the menu monkey, the portals), with blank placeholder art.
using System;
using Prototype;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Register pairs each scene name with the method that fills it, and Start drives the game from
    /// the login scene until the menu is ready.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            // Art has to be registered before Menu runs, because Player loads SpecialEquipment/0
            // from Resources and casts the result to GameObject.
            Art.Register();
            Engine.AddScene("login", Login);
            Engine.AddScene("NovoMenu", Menu);
        }

        // The game's start: the login scene, then frames until the menu shows the player.
        public static bool Start(float maxSeconds = 60f)
        {
            Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("login");
            Engine.Step();
            // Start returns whatever RunUntil returns for MenuShown; Program treats false as the
            // menu never having shown the player.
            return Engine.RunUntil(MenuShown, maxSeconds);
        }

        /// <summary>
        /// FindObjectOfType returns null while no StartMenuManager exists, for example while the
        /// login scene is still loaded, so callers must check for null.
        /// </summary>
        public static StartMenuManager MenuManager => UnityEngine.Object.FindObjectOfType<StartMenuManager>();

        // The menu has faded in on the dressed monkey.
        public static bool MenuShown()
        {
            StartMenuManager m = MenuManager;
            // All three must hold: the manager exists, the fade overlay has been switched off, and
            // the monkey under the player has at least one child in bodySlot, meaning a body has
            // been attached.
            return m != null && !m.fadingEffect.gameObject.activeSelf && m.player.GetComponentInChildren<MonkeyEquipmentManager>().bodySlot.childCount > 0;
        }

        public static void Login()
        {
            var go = new GameObject("BackendFacade");
            var facade = go.AddComponent<BackendFacade>();
            facade.loginManager = go.AddComponent<LoginManager>();
            facade.inventoryManager = go.AddComponent<InventoryManager>();
            facade.debugMode = true;
            Transform canvas = new GameObject("LoginCanvas").transform;
            facade.screenLocker = Ui<Image>(canvas, "ScreenLocker").gameObject;
            // The screen locker is built and then switched off, so the login screen starts
            // unlocked.
            facade.screenLocker.SetActive(false);
            Texts(facade, canvas);
            // Each name must match a no-argument method on the facade, because Buttons binds the
            // method by its name.
            Buttons(canvas, facade, "LoginPlayFabAnonymous", "LoginPlayFabFacebook", "LoginFacebook", "LogoutFacebook", "LinkFacebook", "EnterGame", "GenerateInstallId");
        }

        public static void Menu()
        {
            // The player is built first because both m.player and the arena billboard's mesh refer
            // to it.
            GameObject player = Player();
            Transform canvas = new GameObject("MenuCanvas").transform;
            var m = new GameObject("StartMenuManager").AddComponent<StartMenuManager>();
            m.player = player;
            Texts(m, canvas);
            m.levelSlider = Ui<Slider>(canvas, "LevelSlider");
            m.nameInputPanel = Ui<Image>(canvas, "NameInputPanel").gameObject;
            m.nameInput = Ui<InputField>(m.nameInputPanel.transform, "NameInput").gameObject;
            var info = Ui<PlayerInfoPanel>(canvas, "PlayerInfosPanel");
            Texts(info, info.transform);
            m.PlayerInfosPanel = info.gameObject;
            var levelUp = Ui<LevelUpPanel>(canvas, "LevelUpPanel");
            Texts(levelUp, levelUp.transform);
            m.levelUpPanel = levelUp.gameObject;
            Transform window = Ui<Image>(canvas, "RankingWindow").transform;
            // The ranking content sits at RankingWindow/Scroll/Viewport/Content, and the loading
            // animation is a direct child of the window.
            m.rankingContainer = Art.Child(Art.Child(Art.Child(window.gameObject, "Scroll").gameObject, "Viewport").gameObject, "Content").gameObject;
            m.rankingLoadingAnim = Art.Child(window.gameObject, "Loading").gameObject;
            var row = Engine.Prefab("RankingRow").AddComponent<RankingPanel>();
            // Texts gives the row prefab its text children under the row itself, so every copy
            // made from rankingPanelPrefab carries them.
            Texts(row, row.transform);
            row.panelImage = row.gameObject.AddComponent<Image>();
            m.rankingPanelPrefab = row.gameObject;
            Ui<Text>(new GameObject("FramerateCounter").transform, "Fps").enabled = false;

            var fade = new GameObject("FadingEffect").AddComponent<FadingEffect>();
            fade.fadeTime = 0.5f;
            fade.fadePanel = Ui<CanvasGroup>(fade.transform, "FadePanel");
            var tips = Ui<TipGenerator>(fade.transform, "Tips");
            tips.tipText = Ui<Text>(tips.transform, "TipText");
            // Each tip holds the Portuguese line first and the English line second.
            tips.tips = new[] { Tip("Dica: água apaga fogo", "Tip: water beats fire"), Tip("Dica: soco vence água", "Tip: punch beats water") };
            fade.stickRig = Art.Child(canvas.gameObject, "DualStickRig").gameObject;
            fade.hiddenItems = new[] { Art.Child(canvas.gameObject, "Hud").gameObject };
            m.fadingEffect = fade;

            m.tutorialObjects = new GameObject("TutorialObjects");
            var shopDoor = new GameObject("ShopDoor").AddComponent<MoveToScene>();
            shopDoor.sceneName = "Shop";
            Trigger(shopDoor, new Vector3(0f, 0f, -20f));
            m.forbiddenObjectsTutorial = new[] { shopDoor.gameObject };
            Transform rankings = Art.Child(canvas.gameObject, "Rankings");
            // These buttons use lambdas because they pass the "kills" argument, while Buttons can
            // only bind methods that take no arguments.
            Button(rankings, "RankingTop", () => m.SetLeaderboardTop("kills"));
            Button(rankings, "RankingAroundMe", () => m.SetLeaderboardPlayer("kills"));
            m.forbiddenObjectsOffline = new[] { rankings.gameObject };
            m.facebookLoginButton = Button(canvas, "FacebookLogin", m.FacebookLogin);
            // The click shows the panel first and then fills it with info.SetStatistics.
            Button(canvas, "ShowInfos", () => { m.ShowInfos(); info.SetStatistics(); });
            Buttons(canvas, m, "EditName", "CloseInfos", "Play", "MainMenu", "UpdateHUDFromServer", "IncrementFPS");
            // SaveName sits under the name input panel, so it is hidden whenever that panel is
            // hidden.
            Buttons(m.nameInputPanel.transform, m, "SaveName");

            PortalBehaviour arena = Portal("ArenaPortal", new Vector3(10f, 0f, 0f), "05LaunchScene", 1, 0, fade);
            Portal("RacePortal", new Vector3(-10f, 0f, 0f), "05LaunchScene", 3, 1, fade);
            // The arena uses mode 1 and order 0, and the race uses mode 3 and order 1, both in
            // 05LaunchScene. The range has an empty target scene and onlineScene set to false.
            Portal("RangePortal", new Vector3(0f, 0f, 20f), "", 0, 2, fade).onlineScene = false;
            var billboard = new GameObject("ArenaBillboard").AddComponent<BillboardBehaviour>();
            billboard.portal = arena.transform;
            billboard.mesh = player.transform;
            // These objects are hidden only after all their children and references have been set;
            // the menu scripts then show them again when needed.
            m.tutorialObjects.SetActive(false);
            m.levelUpPanel.SetActive(false);
            info.gameObject.SetActive(false);
            window.gameObject.SetActive(false);
            fade.stickRig.SetActive(false);
        }

        // The menu monkey, placed in the scene undressed: StartMenuManager dresses it once the inventory has loaded.
        static GameObject Player()
        {
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<PhotonView>();
            player.AddComponent<CharacterController>();
            var pm = player.AddComponent<PlayerManager>();
            pm.canShoot = false;
            pm.rotationPivot = Art.Child(player, "Base");
            // The monkey is instantiated under the rotation pivot; its Animator serves as both
            // animator and bodyAnimator.
            var monkey = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("SpecialEquipment/0"), pm.rotationPivot);
            pm.animator = pm.bodyAnimator = monkey.GetComponent<Animator>();
            player.AddComponent<LocalActionController>().enabled = false;
            return player;
        }

        static PortalBehaviour Portal(string name, Vector3 at, string scene, int mode, int order, FadingEffect fade)
        {
            var p = new GameObject(name).AddComponent<PortalBehaviour>();
            p.targetScene = scene;
            p.gameMode = mode;
            p.tutorialOrder = order;
            // Every portal shares the same target position, (65, 0, -175).
            p.targetPosition = new Vector3(65f, 0f, -175f);
            p.fading = fade;
            p.GetComponent<AudioSource>().clip = new AudioClip("PortalSound", 1f);
            Trigger(p, at);
            return p;
        }

        static void Trigger(Component c, Vector3 at)
        {
            c.transform.position = at;
            // A portal or door reacts through this trigger sphere, placed at the given world
            // position.
            c.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        }

        static TipGenerator.TipContainer Tip(string pt, string en)
        {
            return new TipGenerator.TipContainer { tip = new[] { pt, en } };
        }

        public static T Ui<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        // Gives every empty public Text field of c a text of that name under parent.
        static void Texts(Component c, Transform parent)
        {
            // GetFields() with no flags returns only public fields. Only fields of type Text that
            // are still null are filled, so fields that already hold a value are left alone.
            foreach (var f in c.GetType().GetFields())
            {
                if (f.FieldType == typeof(Text) && f.GetValue(c) == null)
                {
                    // For example, StartMenuManager's playerNameUI becomes a Text object named
                    // "playerNameUI" under the canvas, and Program later prints its text.
                    f.SetValue(c, Ui<Text>(parent, f.Name));
                }
            }
        }

        static GameObject Button(Transform parent, string name, UnityAction click)
        {
            var b = Ui<Button>(parent, name);
            b.onClick.AddListener(click);
            return b.gameObject;
        }

        // Buttons named after the no-argument methods of target that they call, as wired in the editor.
        static void Buttons(Transform parent, object target, params string[] methods)
        {
            foreach (string m in methods)
            {
                // Binds the instance method with that name, so "Play" makes the button call
                // m.Play. A name with no matching no-argument void method makes CreateDelegate
                // throw, and the scene build stops.
                Button(parent, m, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, m));
            }
        }
    }
}
