/*
 * Checks the arena's hazards, offline bots, tutorial, debug panel and HUD helpers by driving a
 * simulated frame loop and asserting on what the game did. Each test starts a scene through Play,
 * Open or Menu and builds its own hazards or panels in the extra callback. It then moves monkeys
 * with Go, lets time pass with Engine.Run, Step or RunUntil, and checks life, control, weapons,
 * scene names and log lines. Several checks read shared state that outlives a single frame: the
 * backend inventory counters (Inv), the static PlayerManager.tutorialStatus and onTutorial,
 * PlayerPrefs, and the PlayFabHost account. A step after each move or key press lets trigger and
 * Update callbacks run before the next assertion.
 */
using System.Linq;
using Example;
using Lean.Localization;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using static Prototype.Tests.ArenaScene;
using W = Prototype.PlayerManagerBase.WeaponType;

namespace Prototype.Tests
{
    // In the arena of ArenaScene: hazards, offline bots, the tutorial, the debug panel, HUD helpers.
    public class ArenaHazardTests : GameTest
    {
        /// <summary>
        /// Counters such as TrapsActivated, LaserDeaths and TimesTeleported are read from here
        /// after online play; offline tests do not check them.
        /// </summary>
        static InventoryManager Inv => BackendFacade.Instance.inventoryManager;
        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Rounds to three decimals so HUD positions such as 0.672 can be compared exactly despite
        /// float error.
        /// </summary>
        static float R(float f) => (float)System.Math.Round(f, 3);
        /// <summary>
        /// A monkey is under player control while its LocalActionController is enabled; traps and
        /// the tutorial's explanation panel switch it off and back on.
        /// </summary>
        static bool Controls(PlayerManager pm) => pm.GetComponent<LocalActionController>().enabled;
        /// <summary>
        /// Largest of |x| and |z| must be at least 15 while both stay within 35: (20, 0, -3) is on
        /// the ring, and (10, 0, 10) is not because 10 &lt; 15.
        /// </summary>
        static bool OnArenaRing(Vector3 p) => Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.z)) >= 15f && Mathf.Abs(p.x) <= 35f && Mathf.Abs(p.z) <= 35f;
        /// <summary>
        /// Without includeInactive only active bots are returned, so a dead bot that the pool
        /// deactivates drops out of the count until it is reused.
        /// </summary>
        static PlayerManager[] Bots => BotPool.Instance.GetComponentsInChildren<PlayerManager>();

        static void Go(Component c, Vector3 at)
        {
            // Teleports without walking, so only the trigger at the destination is entered; the
            // single step that follows lets enter and exit callbacks run before the caller
            // asserts.
            c.transform.position = at;
            Engine.Step();
        }

        // A trigger of radius r at a place inside the ring (no spawn point there).
        static T Put<T>(string name, Vector3 at, float r = 0.5f) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = at;
            var col = go.AddComponent<SphereCollider>();
            col.isTrigger = true;
            col.radius = r;
            // Returns the component added last, so callers can add more components or set fields
            // on the same triggered GameObject.
            return go.AddComponent<T>();
        }

        static TrapManager Trap(Vector3 at)
        {
            // The PhotonView comes first so the trap has a view id, an owner and RPCs; the trap
            // tests set its ownerId and HostSent directly.
            var t = Put<PhotonView>("Trap", at).gameObject.AddComponent<TrapManager>();
            t.activatedMonitor = Art.Child(t.gameObject, "On").gameObject;
            t.disactivatedMonitor = Art.Child(t.gameObject, "Off").gameObject;
            t.spikesTransform = Art.Child(t.gameObject, "Spikes");
            // Spikes start lowered at -0.4 and the On monitor hidden; the trap tests expect the
            // spikes to rise above -0.05 when they strike and drop below -0.35 afterwards.
            t.spikesTransform.localPosition = new Vector3(0f, -0.4f, 0f);
            t.activatedMonitor.SetActive(false);
            return t;
        }

        static LaserGun Gun(Vector3 at, int damage)
        {
            var gun = new GameObject("LaserGun").AddComponent<LaserGun>();
            gun.gameObject.AddComponent<DestroyOnCommand>();
            // The gun blinks every second; its laser is a child trigger at the given place that
            // carries the damage and a one-second clip, and it starts switched off.
            gun.interval = 1f;
            var laser = Put<AudioSource>("Laser", at);
            laser.clip = new AudioClip("Zap", 1f);
            laser.gameObject.AddComponent<Laser>().damage = damage;
            laser.transform.SetParent(gun.transform, true);
            gun.laser = laser.gameObject;
            gun.laser.SetActive(false);
            return gun;
        }

        static PipeEasterEgg Pipe(Vector3 at)
        {
            // Two triggers: the 1.5 sphere and a 3×3×3 box; the pipe test expects the box to
            // shrink to 1 and the sphere to 0.5 once the pipe opens.
            var pipe = Put<PipeEasterEgg>("Pipe", at, 1.5f);
            var box = pipe.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(3f, 3f, 3f);
            pipe.timeToEnter = 2f;
            pipe.destination = new Vector3(0f, 0f, -100f);
            pipe.resetTimerWhenLeaving = true;
            pipe.disablingObjects = new[] { new GameObject("PipeCover") };
            return pipe;
        }

        static UtilityManager HealthPad(Vector3 at)
        {
            var pad = Pad<UtilityManager>("HealthPad", at);
            pad.gameObject.layer = 9;
            pad.utilityMode = UtilityManager.UtilityMode.Health;
            // The bot tests need the pad's Model child and Health mode; a used pad reports
            // inactive.
            pad.modelUtility = pad.transform.Find("Model").gameObject;
            return pad;
        }

        // Hazards.

        [Fact]
        public void Trap_TheFirstMonkeyArmsItAndTheNextIsSpikedForHalfItsLifeAndHeldTwoSeconds()
        {
            // Assigned inside the callback, so the trap exists before the test's first assertion
            // reads it.
            TrapManager trap = null;
            PlayerManager me = Play(extra: () => trap = Trap(new Vector3(5f, 0f, 5f)));
            PlayerManager bot = Monkey(new Vector3(5f, 0f, 5f), W.Fire);
            // The bot that arrived first armed the trap, so the monitors have already swapped.
            Assert.True(trap.activatedMonitor.activeSelf);
            Assert.False(trap.disactivatedMonitor.activeSelf);
            Go(bot, new Vector3(-5f, 0f, -5f));
            // Leaving does not hurt the one who armed the trap.
            Assert.Equal(100, bot.playerLife);
            Go(me, trap.transform.position);
            // The next monkey to enter loses half of its 100 life and control at once.
            Assert.Equal(50, me.playerLife);
            Assert.False(Controls(me));
            Engine.Run(0.3f);
            Assert.True(trap.spikesTransform.localPosition.y > -0.05f);
            // Still held 2.1 s after entering and free by 2.5 s, so the hold lasts about two
            // seconds; the spikes are back down by then and do no further damage.
            Engine.Run(1.8f);
            Assert.False(Controls(me));
            Engine.Run(0.4f);
            Assert.True(Controls(me));
            Assert.True(trap.disactivatedMonitor.activeSelf && trap.spikesTransform.localPosition.y < -0.35f);
            Assert.Equal(50, me.playerLife);
        }

        [Fact]
        public void TrapOnline_CountsTheOwnPlayersArmingAndSpiking_ABotIsHeldAndFreedToo()
        {
            TrapManager trap = null;
            // Online, the trap counts only this client's player: arming it gives TrapsActivated 1.
            PlayerManager me = Play(online: true, extra: () => trap = Trap(new Vector3(5f, 0f, 5f)));
            Vector3 on = trap.transform.position, off = new Vector3(-5f, 0f, -5f);
            Go(me, on);
            Go(me, off);
            Assert.Equal(1, Inv.TrapsActivated);
            PlayerManager bot = Monkey(off + Vector3.forward * 3f, W.Fire, acting: true);
            var brain = bot.GetComponent<BotActionController>();
            Go(bot, on);
            // An acting bot is held in the same way: its brain is disabled, and it is enabled
            // again once the hold ends.
            Assert.Equal((50, false), (bot.playerLife, brain.enabled));
            Engine.Run(2.5f);
            Assert.True(brain.enabled);
            // The brain is turned off so the bot stays where Go puts it; the bot re-arms the trap
            // and this player is spiked, so only TrapsTriggered rises.
            brain.enabled = false;
            Go(bot, off + Vector3.forward * 3f);
            Go(bot, on);
            Go(me, on);
            Assert.Equal((1, 1, 50), (Inv.TrapsActivated, Inv.TrapsTriggered, me.playerLife));
            // Another player's monkey on this client's trap is spiked on its own client; this player on its trap, here.
            var ana = PhotonNetwork.HostInstantiate(PhotonNetwork.HostAddPlayer("Ana"), "Player", off, Quaternion.identity).GetComponent<PlayerManager>();
            Engine.Run(2.5f);
            // With PhotonTargets.All the RPC runs on this client at once.
            trap.photonView.RPC("RPCTriggerTrap", PhotonTargets.All, ana.photonView.viewID);
            Assert.Equal((1, 100), (Inv.TrapsTriggered, ana.playerLife));
            Engine.Run(2.5f);
            (trap.photonView.ownerId, trap.photonView.HostSent) = (ana.photonView.ownerId, new object[] { true, false });
            // Life goes back to 100, so the 50 below comes from one new spike.
            me.LifeRefill();
            Go(me, off);
            Engine.Run(0.2f);
            Go(me, on);
            // This player is spiked on Ana's trap on this client, and that counts as a second
            // TrapsTriggered.
            Assert.Equal((2, 50, false), (Inv.TrapsTriggered, me.playerLife, Controls(me)));
        }

        [Fact]
        public void Laser_BlinksEveryIntervalAndBurnsWhoIsInItOncePerBlink_DyingCountsALaserDeath()
        {
            LaserGun gun = null;
            // A damage of 50 means two blinks on a monkey that stays put empty 100 life.
            PlayerManager me = Play(online: true, extra: () => gun = Gun(new Vector3(5f, 0f, 5f), 50));
            Go(me, new Vector3(5f, 0f, 5f));
            // The first blink comes within the one-second interval, and one more step lets the
            // beam's trigger hit.
            Assert.True(Engine.RunUntil(() => gun.laser.activeSelf, 1.1f));
            Engine.Step();
            Assert.Equal(50, me.playerLife);
            Assert.True(gun.laser.GetComponent<AudioSource>().isPlaying);
            // Another 0.9 s inside the lit beam leaves life at 50, so each blink burns once.
            Engine.Run(0.9f);
            Assert.Equal(50, me.playerLife);
            // The beam goes off about a second after it lit, and the next blink takes the
            // remaining 50.
            Assert.True(Engine.RunUntil(() => !gun.laser.activeSelf, 0.2f));
            Assert.True(Engine.RunUntil(() => !me.alive, 1.2f));
            // Death by laser is counted apart from death by shot.
            Assert.Equal((1, 0), (Inv.LaserDeaths, Inv.ShotDeaths));
            gun.GetComponent<DestroyOnCommand>().DestroyThis();
            Engine.Step();
            // Unity's == treats a destroyed object as null, so this checks that DestroyThis
            // removed the gun.
            Assert.True(gun == null);
        }

        [Fact]
        public void Teleporter_SendsTheMonkeyToAnotherWithoutBouncingBack_CountingTheOwnPlayerOnline()
        {
            ArenaTeleporter a = null, b = null;
            PlayerManager me = Play(online: true, extra: () =>
            {
                a = Put<ArenaTeleporter>("TeleporterA", new Vector3(5f, 0f, 5f));
                b = Put<ArenaTeleporter>("TeleporterB", new Vector3(-5f, 0f, -5f));
                a.otherTeleports = new[] { b };
                b.otherTeleports = new[] { a };
            });
            Go(me, a.transform.position);
            Engine.Run(1f);
            // Arrival is at B's position raised by 0.15; after a second the player is still there,
            // so B did not send it back to A.
            Assert.Equal(new Vector3(-5f, 0.15f, -5f), me.transform.position);
            Assert.Equal(1, Inv.TimesTeleported);
            PlayerManager bot = Monkey(b.transform.position, W.Fire);
            Assert.Equal(new Vector3(5f, 0.15f, 5f), bot.transform.position);
            // The bot sent from B to A does not add to the counter, which only counts this
            // client's player.
            Assert.Equal(1, Inv.TimesTeleported);
        }

        [Fact]
        public void Pipe_OpensAfterThePlayerStaysInItThenTakesItAway_LeavingOrBotsDoNotCount()
        {
            PipeEasterEgg pipe = null;
            PlayerManager me = Play(extra: () => pipe = Pipe(new Vector3(5f, 0f, -5f)));
            // Beside means 1.5 to the side: outside the 1.5 sphere but inside the 3-wide box.
            Vector3 beside = pipe.transform.position + new Vector3(1.5f, 0f, 0f);
            PlayerManager bot = Monkey(beside, W.Fire);
            // Three seconds of a bot in the box do not open the pipe.
            Engine.Run(3f);
            Go(bot, new Vector3(-5f, 0f, 5f));
            Go(me, beside);
            Engine.Run(0.6f);
            // Leaving partway resets the timer, because resetTimerWhenLeaving is set.
            Go(me, new Vector3(-8f, 0f, 0f));
            Go(me, beside);
            Engine.Run(0.6f);
            Assert.Equal(3f, pipe.GetComponent<BoxCollider>().size.x);
            Engine.Run(0.6f);
            // Opening shrinks both colliders and shows the cover object.
            Assert.True(pipe.GetComponent<BoxCollider>().size.x < 3f);
            Assert.Equal((1f, 0.5f), (pipe.GetComponent<BoxCollider>().size.x, pipe.GetComponent<SphereCollider>().radius));
            Assert.True(pipe.disablingObjects[0].activeSelf);
            Go(me, pipe.transform.position);
            Assert.False(pipe.disablingObjects[0].activeSelf);
            // Entering the centre of the opened pipe hides the cover and moves the player to the
            // destination.
            Assert.Equal(pipe.destination, me.transform.position);
        }

        // Offline bots.

        [Fact]
        public void OfflineBots_FourComeFromThePoolAtOnceThenOneEverySixSecondsUpToNine_ADeadOneIsReused()
        {
            Play(bots: true);
            Engine.Run(0.2f);
            PlayerManager[] bots = Bots;
            // Four bots come from the pool right away, each alive, at full life, on the ring and
            // acting.
            Assert.Equal(4, bots.Length);
            Assert.All(bots, b => Assert.True(b.isBot && b.alive && b.playerLife == 100 && OnArenaRing(b.transform.position) && b.GetComponent<BotActionController>().enabled));
            float start = Time.time;
            while (Game.botCount < 9)
            {
                // Brains are switched off every 0.1 s so the bots do not fight while the test
                // waits for the spawns.
                System.Array.ForEach(Bots, b => b.GetComponent<BotActionController>().enabled = false);
                Engine.Step(0.1f);
            }
            // Five more bots at one every six seconds take 30 s to reach nine.
            Assert.InRange(Time.time - start, 30f, 30.5f);
            bots[0].TakeHit(W.Fire, null, 999);
            Engine.Step();
            Assert.False(bots[0].gameObject.activeSelf);
            // The dead bot is deactivated, so only eight remain active.
            Assert.Equal(8, Bots.Length);
            Engine.Run(5.5f, 0.1f);
            Assert.Equal(8, Bots.Length);
            // It is not back after 5.5 s but is within a further second, about six seconds after
            // its death.
            Assert.True(Engine.RunUntil(() => Bots.Length == 9, 1f, 0.1f));
            Engine.Step();
            // The same object comes back at full life on the ring.
            Assert.True(bots[0].alive && bots[0].playerLife == 100 && OnArenaRing(bots[0].transform.position));
        }

        // A bot that died following a pickup with no pad in sight is reused at full life: it goes idle with no error
        // logged, and it and the others play on.
        [Fact]
        public void OfflineBots_KeepPlayingPastAReusedBotThatWasFollowingAPickup()
        {
            PlayerManager me = Play(bots: true);
            Engine.Run(0.2f);
            PlayerManager bot = Bots[0];
            var brain = bot.GetComponent<BotActionController>();
            Go(me, bot.transform.position + new Vector3(3f, 0f, 0f));
            bot.TakeHit(W.Brain, null, 70);
            // Private state is read by reflection; 7 is the state of following a pickup.
            var state = typeof(BotActionController).GetField("botBehaviourState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(Engine.RunUntil(() => (int)state.GetValue(brain) == 7, 5f));
            bot.TakeHit(W.Brain, null, 999);
            // The second hit kills the bot while it follows the pickup, and the pool brings it
            // back within seven seconds.
            Assert.True(Engine.RunUntil(() => bot.alive, 7f));
            Engine.Run(0.2f);
            // Debug.Lines holds what was logged, so this catches an exception from the reused bot.
            Assert.DoesNotContain(Debug.Lines, l => l.StartsWith("System.NullReferenceException"));
            Vector3[] at = Bots.Select(b => b.transform.position).ToArray();
            Engine.Run(0.5f);
            // Every active bot moved during the half second, so none of them was stuck.
            Assert.All(Bots.Zip(at), p => Assert.NotEqual(p.Second, p.First.transform.position));
        }

        [Fact]
        public void ABot_FindsTheMonkeyNearbyAndShootsIt()
        {
            PlayerManager me = Play();
            Go(me, new Vector3(5f, 0f, 5f));
            Monkey(new Vector3(10f, 0f, 5f), W.Fire, acting: true);
            // An acting bot five units away finds this player and hurts it within ten seconds.
            Assert.True(Engine.RunUntil(() => me.playerLife < 100, 10f));
        }

        [Fact]
        public void ABotLowOnLife_LeavesTheFightForAHealthPadAndRefills()
        {
            UtilityManager pad = null;
            PlayerManager me = Play(extra: () => pad = HealthPad(new Vector3(9f, 0f, 12f)));
            Go(me, new Vector3(5f, 0f, 5f));
            PlayerManager bot = Monkey(new Vector3(9f, 0f, 5f), W.Fire);
            // At 30 life the bot should look for health; its brain is enabled only after the hit.
            bot.TakeHit(W.Brain, null, 70);
            bot.GetComponent<BotActionController>().enabled = true;
            Assert.True(Engine.RunUntil(() => bot.playerLife == 100, 15f));
            // The pad is used up after healing the bot.
            Assert.True(pad.inactive);
        }

        // Its life falls low as its target dies: it goes for the pad, not back to the fight.
        [Fact]
        public void ABotLowOnLifeWhileItsTargetDies_GoesForAHealthPad()
        {
            UtilityManager pad = null;
            PlayerManager me = Play(extra: () => pad = HealthPad(new Vector3(9f, 0f, 12f)));
            Go(me, new Vector3(5f, 0f, 5f));
            PlayerManager bot = Monkey(new Vector3(9f, 0f, 5f), W.Fire, acting: true);
            Assert.True(Engine.RunUntil(() => me.playerLife < 100, 10f));
            // The target is killed first and the bot is then hit.
            me.TakeHit(W.Brain, null, 999);
            bot.TakeHit(W.Brain, null, 70);
            Assert.True(Engine.RunUntil(() => bot.playerLife == 100, 15f));
        }

        // Rocks on its obstacle layer all round: it sees one ahead looking for a monkey (0), a pad (5), following one (7).
        [Fact]
        public void ABot_SeesTheObstacleAhead()
        {
            var at = new Vector3(-5f, 0f, -5f);
            UtilityManager pad = null;
            // The player is sent far away so no monkey is near the bot.
            Go(Play(extra: () => pad = HealthPad(at + new Vector3(0f, 0f, 6f))), new Vector3(30f, 0f, 30f));
            PlayerManager bot = Monkey(at, W.Fire);
            bot.TakeHit(W.Brain, null, 70);
            var brain = bot.GetComponent<BotActionController>();
            // The mask's bit 10 matches the rocks' layer 10.
            brain.obstacleLayer = 1 << 10;
            for (int i = 0; i < 8; i++)
            {
                var rock = new GameObject("Rock") { layer = 10 }.AddComponent<SphereCollider>();
                (rock.radius, rock.transform.position) = (1f, at + Quaternion.Euler(0f, 45f * i, 0f) * new Vector3(0f, 0f, 1.8f));
            }
            // Sets a private field of the brain by reflection.
            void Set(string f, object v) => typeof(BotActionController).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(brain, v);
            foreach (int state in new[] { 0, 5, 7 })
            {
                Set("botBehaviourState", state);
                Set("botTarget", pad.transform);
                brain.enabled = true;
                // The log is cleared before each state, so every pass must log its own
                // turn-around.
                Debug.Lines.Clear();
                Engine.Run(0.1f);
                Assert.Contains(Debug.Lines, l => l.StartsWith("hit something, turning around"));
            }
        }

        // The tutorial.

        static void Tutorial()
        {
            // Builds the tutorial inside the scene's tutorialObjects: a heal pad whose next step
            // (the weapon spots) starts hidden, three hidden enemies, a hidden explanation panel
            // with Ok and Advantage, and a hidden attack demo.
            var gm = Object.FindObjectOfType<GameManager>();
            GameObject objects = gm.tutorialObjects;
            Text text = gm.tutorialPanel.GetComponentInChildren<Text>(true);
            var heal = Pad<HealthTutorial>("HealthTutorial", new Vector3(0f, 0f, 20f));
            heal.transform.SetParent(objects.transform, true);
            heal.tutorialText = text;
            heal.nextStep = Art.Child(objects, "WeaponSpots").gameObject;
            heal.nextStep.SetActive(false);
            Transform enemies = Art.Child(objects, "Enemies");
            enemies.gameObject.SetActive(false);
            var foes = new PlayerManager[3];
            for (int i = 0; i < 3; i++)
            {
                foes[i] = ((GameObject)Object.Instantiate(PlayerPrefab, new Vector3(-8f + 8f * i, 0f, -10f), Quaternion.identity, enemies)).GetComponent<PlayerManager>();
                foes[i].isBot = true;
                // Enemy i gets weapon (W)i, so each weapon type has one enemy.
                foes[i].currentWeapon = (W)i;
            }
            var panel = Scenes.Ui<Image>(gm.tutorialPanel.transform.parent, "Explanation");
            Scenes.Ui<Button>(panel.transform, "Ok");
            Text advantage = Scenes.Ui<Text>(panel.transform, "Advantage");
            panel.gameObject.SetActive(false);
            GameObject demo = Art.Child(objects, "AttackDemo").gameObject;
            demo.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                var spot = Pad<TutorialWeaponSpot>("Spot" + (W)i, new Vector3(-6f + 6f * i, 0f, 26f));
                spot.transform.SetParent(heal.nextStep.transform, true);
                spot.utilityType = (W)i;
                // Spot i counts foes[(i + 2) % 3] as strong and foes[(i + 1) % 3] as weak: for i =
                // 0 the strong one is foe 2 and the weak one is foe 1.
                spot.strongType = foes[(i + 2) % 3];
                spot.sameType = foes[i];
                spot.weakType = foes[(i + 1) % 3];
                spot.nextTarget = enemies;
                spot.explanationPanel = panel.gameObject;
                spot.attackDemo = demo;
                spot.textAdvantage = advantage;
                spot.tutorialText = text;
            }
        }

        /// <summary>
        /// Without includeInactive this finds the text only while it is active.
        /// </summary>
        static Text TutorialText => Game.tutorialPanel.GetComponentInChildren<Text>();
        /// <summary>
        /// Finds a spot by the name given in Tutorial, "Spot" followed by the weapon.
        /// </summary>
        static Vector3 Spot(W w) => GameObject.Find("Spot" + w).transform.position;

        static void Walk(PlayerManager me, float z)
        {
            // Holds forward input until the player reaches z, failing after five seconds, then
            // releases it and steps so the stop takes effect.
            CrossPlatformInputManager.SetAxis("Vertical", 1f);
            Assert.True(Engine.RunUntil(() => me.transform.position.z >= z, 5f));
            CrossPlatformInputManager.SetAxis("Vertical", 0f);
            Engine.Step();
        }

        [Fact]
        public void Tutorial_FromTheArenaPortal_HealPickAWeaponBeatTheThreeEnemies_ThenTheArenaLoads()
        {
            Menu(tutorial: true, extra: Tutorial);
            // Standing beside the menu's arena portal starts the tutorial in scene 05.
            Go(Scenes.MenuManager.player.transform, GameObject.Find("ArenaPortal").transform.position + new Vector3(0.5f, 0f, 0f));
            Assert.True(Engine.RunUntil(() => Scene == "05" && Own != null, 3f));
            Engine.Step();
            PlayerManager me = Own;
            me.TakeHit(W.Brain, null, 30);
            Walk(me, 19.5f);
            // Walking onto the heal pad at z 20 restores the 30 lost life and moves the text on.
            Assert.Equal(100, me.playerLife);
            Assert.Equal("Choose a weapon.", TutorialText.text);
            Walk(me, 26f);
            Engine.Run(1.1f);
            Assert.Equal(W.Punch, me.currentWeapon);
            GameObject panel = GameObject.Find("Explanation");
            // After a second on a spot the weapon is taken, and the explanation panel holds the
            // player and hides the stick rig.
            Assert.True(panel != null && !Controls(me) && !Game.StickRig.activeSelf);
            Assert.Equal("Your weapon is strong against water!", panel.GetComponentInChildren<Text>().text);
            Assert.Equal("Attack the enemy monkeys.", TutorialText.text);
            // Ok closes the panel, gives control back and shows the attack demo.
            panel.GetComponentInChildren<Button>().onClick.Invoke();
            Assert.True(Controls(me) && GameObject.Find("AttackDemo") != null);
            PlayerManager[] foes = Object.FindObjectsOfType<PlayerManager>().Where(p => p.isBot).ToArray();
            Assert.Equal(new[] { 40, 40, 80 }, foes.Select(f => f.playerLife));
            foreach (var foe in foes)
            {
                foe.TakeHit(W.Punch, me.transform, 999);
            }
            Engine.Step();
            // Beating all three enemies ends the tutorial and records it in PlayerPrefs.
            Assert.Equal("You're ready! Let us begin!", TutorialText.text);
            Assert.Equal((1, false), (PlayerPrefs.GetInt("doneTutorial"), PlayerManager.onTutorial));
            Engine.Run(5.8f);
            Assert.Equal("05", Scene);
            // The arena load comes about six seconds after the end: none by 5.8 s, and it is done
            // within 0.4 s more.
            Assert.True(Engine.RunUntil(() => Scene == "05LaunchScene", 0.4f));
        }

        [Fact]
        public void TutorialPads_HealOnlyTheHurt_SpotsNeedASecondAndANewWeapon_OwnDeathDoesNotCount()
        {
            Open(tutorial: true, extra: Tutorial);
            Engine.Step();
            PlayerManager me = Own;
            Vector3 heal = GameObject.Find("HealthTutorial").transform.position, away = new Vector3(0f, 0f, 10f);
            Go(me, heal);
            Go(me, away);
            // The pad does nothing for a player at full life, so the status stays 0.
            Assert.Equal(0, PlayerManager.tutorialStatus);
            me.TakeHit(W.Brain, null, 30);
            Go(me, heal);
            Go(me, Spot(W.Water));
            Engine.Run(1.1f);
            // Healing while hurt and standing a second on the Water spot leave the status at 1.
            Assert.Equal(1, PlayerManager.tutorialStatus);
            Go(me, Spot(W.Fire));
            Engine.Run(0.6f);
            Go(me, away);
            // Only 0.6 s on the Fire spot, then leaving, keeps the Water weapon: a spot needs a
            // full second.
            Engine.Run(0.6f);
            Assert.Equal(W.Water, me.currentWeapon);
            Go(me, Spot(W.Fire));
            Engine.Run(1.1f);
            // A second on Fire, a new weapon, raises the status to 2.
            Assert.Equal((W.Fire, 2), (me.currentWeapon, PlayerManager.tutorialStatus));
            GameObject.Find("Explanation").GetComponentInChildren<Button>().onClick.Invoke();
            Go(me, Spot(W.Water));
            Engine.Run(1.1f);
            // After Ok, changing back to Water keeps the status at 2 and leaves control on, while
            // the Advantage text is updated.
            Assert.Equal((W.Water, 2, true), (me.currentWeapon, PlayerManager.tutorialStatus, Controls(me)));
            Assert.Equal("Your weapon is strong against fire!", GameObject.Find("Advantage").GetComponent<Text>().text);
            me.TakeHit(W.Brain, null, 999);
            Engine.Step();
            // The player's own death does not change the status.
            Assert.Equal(2, PlayerManager.tutorialStatus);
        }

        [Fact]
        public void TutorialEnd_WithoutInternetLoadsTheOfflineArenaWithTheWeaponRoll_InPortuguese()
        {
            Open(tutorial: true);
            GameManager tutorial = Game;
            LeanLocalization.CurrentLanguage = "Portuguese";
            Application.internetReachability = NetworkReachability.NotReachable;
            // Setting the status directly puts the tutorial at the end that the next assertion
            // checks.
            PlayerManager.tutorialStatus = 5;
            Engine.Step();
            Assert.Equal("Você está pronto! Vamos começar!", TutorialText.text);
            // With no internet, a new GameManager other than the tutorial's appears within 6.1 s,
            // and its weapon roll is active.
            Assert.True(Engine.RunUntil(() => Game != tutorial && Game != null, 6.1f));
            Engine.Step();
            Assert.True(Game.weaponRandomizer.activeSelf);
        }

        // The debug panel (F10).

        static DebugPanel Panel()
        {
            // The canvas starts hidden; the Fire projectile prefab is what ShootMe fires.
            var d = new GameObject("DebugPanel").AddComponent<DebugPanel>();
            d.canvas = Art.Child(d.gameObject, "DebugCanvas").gameObject;
            d.inventoryText = Scenes.Ui<Text>(d.canvas.transform, "Inventory");
            d.canvas.SetActive(false);
            GameObject shot = Engine.Prefab("DebugShot");
            shot.AddComponent<SphereCollider>().isTrigger = true;
            shot.AddComponent<Projectile>().type = W.Fire;
            d.projectile = shot;
            return d;
        }

        static DebugPanel OpenPanel(out PlayerManager me, bool f10 = true)
        {
            DebugPanel d = null;
            me = Play(online: true, extra: () => d = Panel());
            // With f10 false the panel is left closed, so a test can press buttons before it is
            // opened.
            if (f10)
            {
                F10();
            }
            return d;
        }

        static void F10()
        {
            // The press is seen by Update only in the step that follows.
            Input.Press(KeyCode.F10);
            Engine.Step();
        }

        [Fact]
        public void DebugPanel_F10ShowsTheOwnPlayersInventory_ShootMeHurts_KillMeKills_F10Closes()
        {
            DebugPanel d = OpenPanel(out PlayerManager me);
            Assert.True(d.canvas.activeSelf);
            string text = d.inventoryText.text;
            // The inventory text starts with the name, the weapon and its number, includes the
            // PlayFab id, and ends with the inventory's own text.
            Assert.Contains(me.playerName + "\nArma = " + me.currentWeapon + "(" + (int)me.currentWeapon + ")", text);
            Assert.Contains("PlayFabId:\n" + PlayFabHost.LoggedIn.PlayFabId, text);
            Assert.EndsWith(Inv.ToString(), text);
            d.ShootMe();
            Assert.True(Engine.RunUntil(() => me.playerLife < 100, 0.5f));
            d.KillMe();
            Engine.Step();
            Assert.False(me.alive);
            // KillMe brings up the death panel.
            Assert.NotNull(Object.FindObjectOfType<DeathPanelManager>());
            F10();
            Assert.False(d.canvas.activeSelf);
        }

        [Fact]
        public void DebugPanel_ButtonsNeedTheOwnPlayer_ThenBrainsComeAndGo_AndKillBotKillsTheBot()
        {
            DebugPanel d = OpenPanel(out PlayerManager me, f10: false);
            var brains = me.GetComponentInChildren<GhostBrainManager>();
            d.AddBrain();
            // Before the panel is first opened, AddBrain adds nothing.
            Assert.Equal(0, brains.BrainCount);
            F10();
            d.debugBot = Monkey(new Vector3(5f, 0f, 5f), W.Fire).gameObject;
            d.AddBrain();
            d.AddBrain();
            Assert.Equal(2, brains.BrainCount);
            d.LoseBrains();
            Assert.Equal(0, brains.BrainCount);
            // Losing brains empties the player's count but leaves both GhostBrain objects in the
            // scene.
            Assert.Equal(2, Object.FindObjectsOfType<GhostBrain>().Length);
            d.KillBot();
            Assert.False(d.debugBot.GetComponent<PlayerManager>().alive);
        }

        [Fact]
        public void DebugPanel_InventoryButtons_CycleTheWeaponSaveLoadClearPrefsAndGoToTheShop()
        {
            DebugPanel d = OpenPanel(out _);
            Inv.WeaponId = W.Fire;
            d.CicleWeapon();
            // Cycling from Fire shows WeaponId 3, and the next cycle gives 0 with the MODIFIED
            // header.
            Assert.Contains("WeaponId = 3", d.inventoryText.text);
            d.CicleWeapon();
            Assert.Contains("MODIFIED\nPLAYER DATA\nFavName = " + Inv.FavName + "\nWeaponId = 0", d.inventoryText.text);
            d.SaveInventory();
            Engine.Run(0.1f);
            // Saving writes the weapon to the account's weaponId data after the call completes.
            Assert.Equal("0", PlayFabHost.LoggedIn.Data["weaponId"]);
            Assert.Contains("SAVED", d.inventoryText.text);
            d.CicleWeapon();
            d.LoadInventory();
            Engine.Run(0.1f);
            // Loading replaces the unsaved cycle with the saved 0, which is W.Water.
            Assert.Equal(W.Water, Inv.WeaponId);
            d.ClearPlayerPrefs();
            // Clearing prefs removes doneTutorial, so the default -1 comes back.
            Assert.Equal(-1, PlayerPrefs.GetInt("doneTutorial", -1));
            d.GoToShop();
            Engine.Step();
            Assert.Equal("Shop", Scene);
        }

        // HUD helpers.

        [Fact]
        public void LifeBarsAndNamesFloatOverEachMonkeyOnScreen_ThePingShowsOnline()
        {
            PlayerManager me = Play(online: true);
            PhotonNetwork.Ping = 120;
            // Camera 10 up and 10 back, tilted 45° down, looking at the player.
            me.cameraPosition.localPosition = new Vector3(0f, 10f, -10f);
            me.cameraPosition.localRotation = Quaternion.Euler(45f, 0f, 0f);
            PlayerManager bot = Monkey(me.transform.position + new Vector3(5f, 0f, 0f), W.Fire);
            var bar = me.lifeBG.GetComponent<RectTransform>();
            var botBar = bot.lifeBG.GetComponent<RectTransform>();
            Vector2 name = me.playerNameUI.GetComponent<RectTransform>().anchoredPosition;
            var botName = bot.playerNameUI.GetComponent<RectTransform>();
            Assert.Equal((0.5f, 0.5f, 0.672f, 0.5f), (R(bar.anchorMin.x), R(bar.anchorMax.y), R(botBar.anchorMin.x), R(botBar.anchorMin.y)));
            // The player's bar and name sit at the screen's horizontal centre; the bot five units
            // to the right sits further right at the same height.
            Assert.Equal((640f, 392f, 392f), (R(name.x), R(name.y), R(botName.anchoredPosition.y)));
            Assert.True(botName.anchoredPosition.x > 800f);
            Go(bot, bot.transform.position + new Vector3(0f, 0f, 5f));
            // Moving the bot five units forward raises its bar and name on screen.
            Assert.True(botBar.anchorMin.y > 0.6f && botName.anchoredPosition.y > 420f);
            Assert.Equal("120ms", Game.pingText.GetComponent<Text>().text);
        }

        [Fact]
        public void TutorialArrow_TurnsTowardTheObjectiveOffCentre_AndSitsAboveItWhenClose()
        {
            PointTutorialObjective arrow = null;
            Transform target = null;
            // The camera looks down at the origin, so the origin is drawn at the HUD's centre
            // (640, 360).
            Engine.Build(() =>
            {
                var cam = new GameObject("Camera").AddComponent<Camera>();
                cam.transform.position = new Vector3(0f, 10f, -10f);
                cam.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
                GameObject hud = new GameObject("Hud");
                hud.transform.position = new Vector3(640f, 360f, 0f);
                arrow = Art.Child(hud, "Arrow").gameObject.AddComponent<PointTutorialObjective>();
                arrow.cam = cam;
                arrow.target = target = new GameObject("Objective").transform;
            });
            target.position = new Vector3(20f, 0f, 0f);
            Engine.Step();
            // For an objective off to the side the arrow turns to 180° and stays at the centre.
            Assert.Equal(180f, arrow.transform.localEulerAngles.z, 1);
            Assert.Equal(new Vector3(640f, 360f, 0f), arrow.transform.position);
            target.position = new Vector3(0f, 0f, -8f);
            Engine.Step();
            Assert.Equal(90f, arrow.transform.localEulerAngles.z, 1);
            target.position = Vector3.zero;
            Engine.Step();
            Assert.Equal(90f, arrow.transform.localEulerAngles.z, 1);
            // At the centred objective the arrow points at 90° and sits 180 above it, at y 540.
            Assert.Equal(540f, arrow.transform.position.y, 1);
        }

        [Fact]
        public void Music_PlaysTheIntroOnceThenLoops_ASoundPlaysARandomTrack()
        {
            PlayBeforeLoop music = null;
            PlayAudio sound = null;
            Engine.Build(() =>
            {
                music = new GameObject("Music").AddComponent<AudioSource>().gameObject.AddComponent<PlayBeforeLoop>();
                music.intro = new AudioClip("Intro", 2f);
                music.loop = new AudioClip("Loop", 10f);
                sound = new GameObject("Sound").AddComponent<AudioSource>().gameObject.AddComponent<PlayAudio>();
                sound.tracks = new[] { new AudioClip("Hit1", 1f), new AudioClip("Hit2", 1f) };
            });
            Engine.Step();
            var source = music.GetComponent<AudioSource>();
            // The two-second intro plays once without looping, then the loop clip takes over with
            // looping on.
            Assert.True(source.clip == music.intro && source.isPlaying && !source.loop);
            Engine.Run(2.1f);
            Assert.True(source.clip == music.loop && source.isPlaying && source.loop);
            var sfx = sound.GetComponent<AudioSource>();
            // If each play picks one of the two tracks evenly at random, twenty plays all give the
            // same clip about once in 520,000 runs, so both clips should appear.
            var played = Enumerable.Range(0, 20).Select(_ => { sound.Play(); return sfx.clip; }).Distinct().ToArray();
            Assert.Equal(sound.tracks.OrderBy(c => c.name), played.OrderBy(c => c.name));
            Assert.True(sfx.isPlaying);
        }
    }
}
