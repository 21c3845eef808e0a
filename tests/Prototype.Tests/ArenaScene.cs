/*
 * Builds the arena scene and the player prefab out of blank GameObjects, wired the way the game's
 * components expect. It also drives the sign-in and scene loading that every arena test starts
 * from. Open and Menu each create a new prefab, register it as the "Player" resource and register
 * the scene "05" builder. Arena and Monkey read PlayerPrefab, so one of those two must run first.
 * Play waits on Open until the own player has spawned. Arena fills GameManager's fields with named
 * UI objects, a camera, a free brain, a projectile pool and a bot pool. Player and RespawnScreen
 * build the prefab's children and its death panel, which is filled by reflection through Fill.
 */
using System;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using W = Prototype.PlayerManagerBase.WeaponType;

namespace Prototype.Tests
{
    // The arena ("05") as the editor laid it out: GameManager and its HUD, the player prefab (also in Resources as
    // "Player" for PhotonNetwork.Instantiate), ProjectilePool, BotPool, free brains; blank placeholder art.
    public static class ArenaScene
    {
        /// <summary>
        /// Set by Open and Menu, so it is null until one of them has run; Arena, Monkey and the bot
        /// pool all take their copies from it.
        /// </summary>
        public static GameObject PlayerPrefab { get; private set; }
        public static GameManager Game => GameManager.Instance;

        // The own player: not a bot, offline or this client's.
        public static PlayerManager Own => Array.Find(UnityEngine.Object.FindObjectsOfType<PlayerManager>(), p => !p.isBot && (p.photonView.owner == null || p.photonView.isMine));

        // Signs in (login, then the menu), then enters the arena: offline, or online through "05LaunchScene" (a room of
        // its own), and runs the arena's first frame. extra is built into the arena scene. Bots spawn offline only if bots.
        public static GameManager Open(bool online = false, bool tutorial = false, bool bots = false, Action extra = null)
        {
            // The tutorial flag is stored before the menu opens: doneTutorial 0 when tutorial is
            // true, 1 otherwise.
            PlayerPrefs.SetInt("doneTutorial", tutorial ? 0 : 1);
            PlayerManager.onTutorial = tutorial;
            // These are static fields, so without this reset tutorial progress would carry over
            // from an earlier test in the same process.
            PlayerManager.tutorialStatus = 0;
            NetworkManager.gameMode = 1;
            // A fresh prefab on each call, registered under the name the network spawn loads and
            // captured by the scene builder below.
            PlayerPrefab = Player();
            Engine.AddResource("Player", PlayerPrefab);
            // The builder runs when scene 05 loads; extra runs after Arena, so it can read or
            // change anything Arena made.
            Engine.AddScene("05", () => { Arena(); extra?.Invoke(); });
            // The launch scene holds only a NetworkManager; from there the online path has to
            // reach 05 by itself, which the wait below depends on.
            Engine.AddScene("05LaunchScene", () => new GameObject("NetworkManager").AddComponent<NetworkManager>());
            // A false result means the menu never came up; the test fails here instead of timing
            // out later.
            if (!Scenes.Start())
            {
                throw new InvalidOperationException("the menu did not open");
            }
            SceneManager.LoadScene(online ? "05LaunchScene" : "05");
            // Waits up to 5 seconds for both a GameManager instance and 05 as the active scene,
            // which covers both the offline and the launch-scene route.
            Engine.RunUntil(() => Game && SceneManager.GetActiveScene().name == "05", 5f);
            // One more frame, so the arena's first update has run before the caller inspects
            // anything.
            Engine.Step();
            if (!bots)
            {
                // Only when bots is false is botAmount changed, and only after the first arena
                // frame has already run.
                Game.botAmount = 9;
            }
            return Game;
        }

        // Open, then the weapon roll until the own player is in the arena.
        public static PlayerManager Play(bool online = false, bool bots = false, Action extra = null)
        {
            Open(online, false, bots, extra);
            // Allows up to 10 seconds, which covers the weapon roll (about 5 s in the start test)
            // and, online, the spawn. Own is a scene search, so each poll finds the player anew.
            Engine.RunUntil(() => Own != null && Own.alive && Own.CharacterController != null, 10f);
            return Own;
        }

        // Another monkey from the player prefab (offline), a bot standing still unless acting.
        public static PlayerManager Monkey(Vector3 at, W weapon, bool acting = false)
        {
            // Instantiated locally rather than through the network; setting isBot is what keeps
            // Own from choosing this copy.
            var pm = UnityEngine.Object.Instantiate(PlayerPrefab, at, Quaternion.identity).GetComponent<PlayerManager>();
            pm.isBot = true;
            pm.currentWeapon = weapon;
            // One frame lets the copy start and enable its controller; only then is the bot
            // controller set, so a monkey made with acting false stays still.
            Engine.Step();
            pm.GetComponent<BotActionController>().enabled = acting;
            return pm;
        }

        /// <summary>
        /// Reads PlayerPrefab, so Open or Menu must have set it before the scene loads.
        /// </summary>
        public static void Arena()
        {
            var g = new GameObject("GameManager");
            // Added before GameManager so the view already exists when GameManager is created.
            g.AddComponent<PhotonView>();
            var gm = g.AddComponent<GameManager>();
            // Players and bots come from the same prefab.
            gm.playerPrefab = gm.botPrefab = PlayerPrefab;
            GameObject canvas = new GameObject("Canvas");
            gm.StickRig = Art.Child(canvas, "DualStickRig").gameObject;
            gm.tutorialObjects = new GameObject("TutorialObjects");
            // Built inactive; the tutorial start test expects these to be switched on only in
            // tutorial mode.
            gm.tutorialObjects.SetActive(false);
            gm.tutorialPanel = Scenes.Ui<Image>(canvas.transform, "TutorialPanel").gameObject;
            Scenes.Ui<Text>(gm.tutorialPanel.transform, "TutorialText");
            gm.tutorialPanel.SetActive(false);
            gm.ratePanel = Scenes.Ui<Image>(canvas.transform, "RatePanel").gameObject;
            gm.emojiButton = Scenes.Ui<Button>(canvas.transform, "EmojiButton").gameObject;
            gm.emojiButton.SetActive(false);
            gm.killPanelContainer = Art.Child(canvas, "KillPanel");
            Transform table = Art.Child(canvas, "ScoreTable");
            // Six rows: the score tests read rows 0 to 4 as the leaders and row 5 as the own
            // player's row.
            gm.scorePanel = new Transform[6];
            for (int i = 0; i < 6; i++)
            {
                Transform row = gm.scorePanel[i] = Art.Child(table.gameObject, "Row" + i);
                // Each row gets the three text cells and the weapon image that the tests look up
                // by these names.
                foreach (string t in new[] { "PPos", "PName", "PKill" })
                {
                    Scenes.Ui<Text>(row, t);
                }
                Scenes.Ui<Image>(row, "PWeapon");
            }
            // Named empty sprites. The tests compare them by reference, so the weapon roll below
            // is given these same instances.
            gm.waterHUD = new Sprite { name = "waterHUD" };
            gm.gloveHUD = new Sprite { name = "gloveHUD" };
            gm.fireHUD = new Sprite { name = "fireHUD" };
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            gm.playerCamera = cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            Art.Child(cam, "TutorialArrow");
            // The WeaponRandomizer sits under an AudioSource object on the canvas and starts
            // inactive, so the game has to activate it for a normal start.
            var roll = Scenes.Ui<WeaponRandomizer>(Scenes.Ui<AudioSource>(canvas.transform, "WeaponRoll").transform, "WeaponRandomizer");
            roll.weaponSprite = Scenes.Ui<Image>(roll.transform, "WeaponSprite");
            roll.fire = gm.fireHUD;
            roll.water = gm.waterHUD;
            roll.punch = gm.gloveHUD;
            roll.gameObject.SetActive(false);
            gm.weaponRandomizer = roll.gameObject;
            gm.pingText = Scenes.Ui<Text>(canvas.transform, "Ping").gameObject;
            // Starts disabled; the online start test expects it to be enabled.
            gm.pingText.AddComponent<PingCounter>().enabled = false;
            gm.freeBrains = new GameObject("FreeBrains");
            // One free brain with a trigger and a 5 second respawn; the free brain test waits 5.1
            // s for it to return.
            var brain = Scenes.Ui<PhotonView>(gm.freeBrains.transform, "FreeBrain");
            brain.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            brain.gameObject.AddComponent<FreeBrain>().respawnTime = 5f;

            // Each projectile kind has its own prefab, and initialCount is kept small at 2.
            var pool = new GameObject("ProjectilePool").AddComponent<ProjectilePool>();
            pool.waterProjectile = Projectile("WaterProjectile");
            pool.punchProjectile = Projectile("PunchProjectile");
            pool.fireProjectile = Projectile("FireProjectile");
            pool.initialCount = 2;
            gm.botPool = new GameObject("BotPool");
            // The object is inactive before BotPool is added, so by Unity's rules the pool does
            // not wake until something activates the object.
            gm.botPool.SetActive(false);
            var bots = gm.botPool.AddComponent<BotPool>();
            bots.botPrefab = PlayerPrefab.GetComponent<PlayerManager>();
            bots.initialCount = 2;
        }

        /// <summary>
        /// Every projectile prefab is a trigger sphere carrying a Projectile.
        /// </summary>
        static Projectile Projectile(string name)
        {
            GameObject p = Engine.Prefab(name);
            p.AddComponent<SphereCollider>().isTrigger = true;
            return p.AddComponent<Projectile>();
        }

        // The monkey prefab: controllers off (PlayerManager enables one), the model built at Start from the items.
        public static GameObject Player()
        {
            // The children are created before PlayerManager is added, so its fields can point at
            // them straight away.
            GameObject p = Engine.Prefab("Player");
            p.tag = "Player";
            p.layer = 8;
            Transform pivot = Art.Child(p, "Base");
            Transform life = Art.Child(p, "LifePivot");
            Transform cameraPosition = Art.Child(p, "CameraPosition");
            Transform brains = Art.Child(p, "Brains");
            Transform container = Art.Child(brains.gameObject, "Orbit");
            var lifeBG = Scenes.Ui<RectTransform>(life, "LifeBG").gameObject;
            var name = Scenes.Ui<RectTransform>(life, "Name").gameObject;
            var emoji = Scenes.Ui<Image>(life, "Emoji").gameObject;
            // Hidden at first; the emoji test expects it shown after CallForEmoji and hidden again
            // about five seconds later.
            emoji.SetActive(false);
            p.AddComponent<PhotonView>();
            p.AddComponent<CharacterController>();
            var pm = p.AddComponent<PlayerManager>();
            pm.rotationPivot = pivot;
            pm.lifePivot = life;
            pm.cameraPosition = cameraPosition;
            pm.lifeBG = lifeBG.AddComponent<Image>();
            lifeBG.AddComponent<LifebarAlignment>();
            pm.lifeBar = Scenes.Ui<Image>(lifeBG.transform, "LifeBar");
            pm.playerNameUI = name.AddComponent<Text>();
            name.AddComponent<PlayerNameAlignment>();
            pm.emojiContainer = emoji;
            pm.emojis = new Sprite[16];
            for (int i = 0; i < 16; i++)
            {
                pm.emojis[i] = new Sprite { name = "Emoji" + i };
            }
            // With this default, a shot leaves when the aim stick is released; tests switch the
            // mode per player.
            pm.weaponActionType = PlayerManagerBase.WeaponActionType.ShootOnAimRelease;
            pm.RespawnScreenPrefab = RespawnScreen();
            var weapon = p.AddComponent<Weapon>();
            // All three weapon positions share the Base pivot.
            weapon.weaponPositionFire = weapon.weaponPositionWater = weapon.weaponPositionPunch = pivot;
            weapon.aimAssistAngle = 30f;
            // Each controller is added disabled, and which one ends enabled is decided at run
            // time; the online test expects a bot to have no LocalActionController at all.
            foreach (Type t in new[] { typeof(LocalActionController), typeof(BotActionController), typeof(RemoteActionController) })
            {
                ((Behaviour)p.AddComponent(t)).enabled = false;
            }
            var gbm = brains.gameObject.AddComponent<GhostBrainManager>();
            gbm.playerManager = pm;
            gbm.ghostBrainsContainer = container;
            GameObject ghost = Engine.Prefab("GhostBrain");
            ghost.AddComponent<SphereCollider>().isTrigger = true;
            ghost.AddComponent<AudioSource>();
            var gb = ghost.AddComponent<GhostBrain>();
            // A straight curve from (0,0) to (1,1), so its output equals its input across 0 to 1.
            gb.freePosXZCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            gbm.ghostBrainPrefab = gb;
            return p;
        }

        // The respawn screen: DeathPanelManager with its texts, images, sprites, slider and level-up panel.
        static GameObject RespawnScreen()
        {
            // Fill sets the panel's single-object fields. The experience images are an Image
            // array, which Fill's exact type checks skip, so they are built by hand afterwards.
            var d = Engine.Prefab("RespawnScreen").AddComponent<DeathPanelManager>();
            Fill(d);
            d.expImages = new[] { Scenes.Ui<Image>(d.transform, "Exp0"), Scenes.Ui<Image>(d.transform, "Exp1"), Scenes.Ui<Image>(d.transform, "Exp2") };
            // Fill has created levelUp by now, so it is not null here.
            d.levelUp.gameObject.SetActive(false);
            return d.gameObject;
        }

        /// <summary>
        /// Walks the component's public fields. A Sprite field gets a new named sprite. A Text,
        /// Image, Slider or LevelUpPanel field gets a child object named after the field, carrying
        /// that component, and Fill then recurses into it, so nested panels get their fields too.
        /// The checks use ==, so derived types are not matched.
        /// </summary>
        static void Fill(Component c)
        {
            foreach (var f in c.GetType().GetFields())
            {
                Type t = f.FieldType;
                if (t == typeof(Sprite))
                {
                    f.SetValue(c, new Sprite { name = f.Name });
                }
                else if (t == typeof(Text) || t == typeof(Image) || t == typeof(Slider) || t == typeof(LevelUpPanel))
                {
                    var go = new GameObject(f.Name);
                    // With false, the child keeps its local values and so sits at the parent's
                    // origin.
                    go.transform.SetParent(c.transform, false);
                    var part = go.AddComponent(t);
                    f.SetValue(c, part);
                    Fill(part);
                }
            }
        }

        // A pad (UtilityManager, HealthTutorial, TutorialWeaponSpot...): trigger, AudioSource, "Model" child and the
        // TimerPivot/TimerCanvas/TimerBG (CanvasGroup)/TimerClock (Image) that they look for. Build it inside the scene.
        public static T Pad<T>(string name, Vector3 at) where T : Component
        {
            // The trigger, sound and timer hierarchy come first and T is added last, so everything
            // T looks for already exists when it is created.
            var go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<AudioSource>();
            Art.Child(go, "Model");
            // This nesting matches the TimerPivot/TimerCanvas/TimerBG path that the pickup tests
            // Find.
            Transform bg = Art.Child(Art.Child(Art.Child(go, "TimerPivot").gameObject, "TimerCanvas").gameObject, "TimerBG");
            bg.gameObject.AddComponent<CanvasGroup>();
            Scenes.Ui<Image>(bg, "TimerClock");
            return go.AddComponent<T>();
        }

        // Signs in and stays in the menu (on the tutorial if tutorial), the arena "05" (with extra) behind its portal.
        public static void Menu(bool tutorial, Action extra = null)
        {
            // Same preparation as Open, except that the gameMode and tutorial statics are left
            // alone and no arena is loaded.
            PlayerPrefs.SetInt("doneTutorial", tutorial ? 0 : 1);
            PlayerPrefab = Player();
            Engine.AddResource("Player", PlayerPrefab);
            Engine.AddScene("05", () => { Arena(); extra?.Invoke(); });
            if (!Scenes.Start())
            {
                throw new InvalidOperationException("the menu did not open");
            }
        }
    }
}
