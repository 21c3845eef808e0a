/*
 * Drives the arena built by ArenaScene frame by frame and checks what the game shows and records:
 * start, movement, shooting, death, brains and pickups. Each test begins with Open or Play and
 * adds other players with Monkey. It feeds input through CrossPlatformInputManager and advances
 * time with Engine.Step, Run and RunUntil. The helpers read the score table, the death panel, the
 * live projectile count and the backend inventory. Kill and Aim wrap the two inputs most tests
 * need. Online variants use Photon's host helpers to add other clients and hand-feed their
 * streams.
 */
using System.Linq;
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
    // The arena ("05") from ArenaScene: start, moving and shooting, death, brains, pickups.
    public class ArenaTests : GameTest
    {
        /// <summary>
        /// The signed-in session's inventory, where kills, deaths, coins, experience and the weapon
        /// choice are counted.
        /// </summary>
        static InventoryManager Inv => BackendFacade.Instance.inventoryManager;
        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Row i of the score table and a named cell in it; rows 0 to 4 are the leaders and row 5
        /// is the own player.
        /// </summary>
        static Transform Row(int i, string part) => Game.scorePanel[i].Find(part);
        static string Cell(int i, string part) => Row(i, part).GetComponent<Text>().text;
        static DeathPanelManager Panel => Object.FindObjectOfType<DeathPanelManager>();
        /// <summary>
        /// FindObjectsOfType skips inactive objects, so a projectile back in its pool no longer
        /// counts.
        /// </summary>
        static int Shots => Object.FindObjectsOfType<Projectile>().Length;
        /// <summary>
        /// True on the square band from 15 to 35 out on the larger axis, within 35 on both axes.
        /// For example (20, 0, 3) passes and (0, 0, 10) fails.
        /// </summary>
        static bool OnArenaRing(Vector3 p) => Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.z)) >= 15f && Mathf.Abs(p.x) <= 35f && Mathf.Abs(p.z) <= 35f;

        /// <summary>
        /// Sets the right stick and steps one frame so the game reads it; Aim(0, 0) is the release.
        /// </summary>
        static void Aim(float x, float z)
        {
            CrossPlatformInputManager.SetAxis("HorizontalRight", x);
            CrossPlatformInputManager.SetAxis("VerticalRight", z);
            Engine.Step();
        }

        /// <summary>
        /// 999 damage kills from any life. With by null there is no source transform, as for a
        /// death with no killer.
        /// </summary>
        static void Kill(PlayerManager pm, PlayerManager by = null, W weapon = W.Fire)
        {
            pm.TakeHit(weapon, by ? by.transform : null, 999);
            Engine.Step();
        }

        // Arena start.

        [Fact]
        public void NormalStart_TheWeaponRollStartsTheGameWithThePlayerOnTheArenaRing()
        {
            Open();
            var roll = Game.weaponRandomizer.GetComponent<WeaponRandomizer>();
            Assert.True(roll.gameObject.activeSelf);
            Assert.False(Game.StickRig.activeSelf);
            // The roll takes about five seconds: there is no own player at 4.9 s, and one appears
            // within the next 0.3 s.
            Engine.Run(4.9f);
            Assert.Null(Own);
            Assert.True(Engine.RunUntil(() => Own != null, 0.3f));
            // 0.6 s more gives the HUD and score table time to refresh.
            Engine.Run(0.6f);
            PlayerManager me = Own;
            Assert.False(roll.gameObject.activeSelf);
            Assert.True(Game.StickRig.activeSelf && Game.emojiButton.activeSelf);
            Assert.True(OnArenaRing(me.transform.position));
            Assert.Same(me.cameraPosition, Game.playerCamera.transform.parent);
            Assert.True(me.GetComponent<LocalActionController>().enabled);
            Assert.Equal(Inv.FavName, me.playerNameUI.text);
            // The own row shows the rolled weapon's sprite, compared by reference.
            Assert.Same(roll.weaponSprite.sprite, Row(5, "PWeapon").GetComponent<Image>().sprite);
            // Alone in the arena, the player is #1 with 0 in the score column, and row 1 stays
            // blank.
            Assert.Equal(new[] { "#1", Inv.FavName + ":", "0" }, new[] { Cell(5, "PPos"), Cell(5, "PName"), Cell(5, "PKill") });
            Assert.Equal("", Cell(1, "PName"));
        }

        [Fact]
        public void TutorialStart_PlayerAtTheCentreWithoutRollScoreTableOrEmojis()
        {
            Open(tutorial: true);
            // There is no roll in tutorial mode, so one frame after Open the player is already
            // placed.
            Engine.Step();
            Assert.Equal(new Vector3(0f, 0f, 15f), Own.transform.position);
            Assert.False(Game.weaponRandomizer.activeSelf || Game.scorePanel[0].parent.gameObject.activeSelf || Game.emojiButton.activeSelf);
            Assert.True(Game.tutorialObjects.activeSelf && Game.tutorialPanel.activeSelf && Game.StickRig.activeSelf);
        }

        [Fact]
        public void OnlineStart_SpawnsThroughPhotonThenFillsTheRoomWithTwoBots()
        {
            PlayerManager me = Play(online: true);
            Assert.True(me.photonView.isMine && me.photonView.owner.IsLocal);
            Assert.True(Game.pingText.GetComponent<PingCounter>().enabled);
            // The first bot arrives within about five seconds, and exactly one is present right
            // after.
            Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<PlayerManager>().Any(p => p.isBot), 5.1f));
            Engine.Step();
            PlayerManager bot = Object.FindObjectsOfType<PlayerManager>().Single(p => p.isBot);
            // A bot's shown name ends in its own view ID.
            Assert.Equal("Cézar " + bot.photonView.viewID, bot.playerNameUI.text);
            Assert.True(bot.GetComponent<BotActionController>().enabled);
            Assert.Null(bot.GetComponent<LocalActionController>());
            // After 15 s more, the room holds two bots and no more.
            Engine.Run(15f);
            Assert.Equal(2, Object.FindObjectsOfType<PlayerManager>().Count(p => p.isBot));
        }

        // Another player's monkey follows what its client sends, under RemoteActionController, and goes when it leaves.
        [Fact]
        public void AnotherPlayersMonkey_FollowsTheStreamItsClientSends_AndGoesWhenThePlayerLeaves()
        {
            PlayerManager me = Play(online: true);
            // A second client and its copy of the player prefab, created through the host helpers.
            PhotonPlayer ana = PhotonNetwork.HostAddPlayer("Ana");
            var copy = PhotonNetwork.HostInstantiate(ana, "Player", Vector3.zero, Quaternion.identity).GetComponent<PlayerManager>();
            // On each 0.02 s step, what the own view sent is copied into the copy's stream, so the
            // copy replays the own player's moves.
            void Feed(float seconds)
            {
                for (float t = 0f; t < seconds; t += 0.02f)
                {
                    Engine.Step();
                    copy.photonView.HostSent = me.photonView.HostSent;
                }
            }
            Feed(0.1f);
            Assert.True(copy.GetComponent<RemoteActionController>().enabled && !copy.isBot);
            Assert.Equal("Ana", copy.playerNameUI.text);
            CrossPlatformInputManager.SetAxis("Horizontal", 1f);
            Feed(1.5f);
            // After 1.5 s of moving, the copy is moving and is less than 3.5 units behind on x.
            Assert.True(copy.isMoving && copy.transform.position.x > me.transform.position.x - 3.5f);
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            Feed(0.5f);
            // Half a second after stopping, the copy matches the own player's position and turn
            // exactly.
            Assert.Equal(me.transform.position, copy.transform.position);
            Assert.Equal(me.RotationPivot.eulerAngles.y, copy.currentRotation);
            PhotonNetwork.HostRemovePlayer(ana);
            Engine.Step();
            // Unity's == treats a destroyed object as null, so this checks that the copy was
            // destroyed.
            Assert.True(copy == null);
        }

        [Fact]
        public void ScoreTable_TopFiveByBrainsTimes100WithWeaponColour_AndTheOwnRowLast()
        {
            PlayerManager me = Play();
            // Weapons cycle by index mod 3, giving 0, 1, 2, 0, 1. Bot i collects i + 1 brains, so
            // bot 4 has 5 and bot 0 has 1.
            var monkeys = Enumerable.Range(0, 5).Select(i => Monkey(new Vector3(3f * i, 0f, 0f), (W)(i % 3))).ToArray();
            for (int i = 0; i < 5; i++)
            {
                for (int b = 0; b <= i; b++) monkeys[i].GetBrain();
            }
            Engine.Run(0.6f);
            // A score is brains times 100: bot 4 leads with 500, row 4 shows bot 0 with 100, and
            // the own player, with none, is sixth.
            Assert.Equal(new[] { "#1", "500", "#5", "100", "#6" }, new[] { Cell(0, "PPos"), Cell(0, "PKill"), Cell(4, "PPos"), Cell(4, "PKill"), Cell(5, "PPos") });
            Image w = Row(0, "PWeapon").GetComponent<Image>();
            // Row 0 is bot 4 with (W)1 and is tinted, with the glove sprite. Row 1 is bot 3 with
            // (W)0 and the water sprite. Row 2 is bot 2 with (W)2 and the fire sprite.
            Assert.Equal((Color)new Color32(84, 242, 78, 255), w.color);
            Assert.Same(Game.gloveHUD, w.sprite);
            Assert.Same(Game.waterHUD, Row(1, "PWeapon").GetComponent<Image>().sprite);
            Assert.Same(Game.fireHUD, Row(2, "PWeapon").GetComponent<Image>().sprite);
            Assert.Equal(me.playerName + ":", Cell(5, "PName"));
        }

        /// <summary>
        /// The emoji is expected to behave the same offline and online.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CallForEmoji_PopsTheEmojiOverThePlayerThenHidesIt(bool online)
        {
            PlayerManager me = Play(online);
            Game.CallForEmoji(1);
            Engine.Step();
            Assert.True(me.emojiContainer.activeSelf);
            // Call 1 shows sprite 13. A second call while it is showing keeps sprite 13, and the
            // emoji hides within about five seconds of the first call.
            Assert.Same(me.emojis[13], me.emojiContainer.GetComponent<Image>().sprite);
            Game.CallForEmoji(5);
            Engine.Run(4f);
            Assert.Same(me.emojis[13], me.emojiContainer.GetComponent<Image>().sprite);
            Assert.True(Engine.RunUntil(() => !me.emojiContainer.activeSelf, 1f));
        }

        [Fact]
        public void EmojiButtonComesBackAfterTheGivenTime_RatingOpensTheStoreOnce()
        {
            Open();
            // Still off at 1.9 s and on by 2.1 s, so the button returns at the given 2 s.
            Game.EnableEmojiButton(2f);
            Engine.Run(1.9f);
            Assert.False(Game.emojiButton.activeSelf);
            Engine.Run(0.2f);
            Assert.True(Game.emojiButton.activeSelf);
            // OpenRating opens the store page once and stores PlayerRated as 1.
            Game.OpenRating();
            Assert.Equal("market://details?id=com.pritaren.IxteRio", Application.LastOpenedURL);
            Assert.Equal(1, PlayerPrefs.GetInt("PlayerRated"));
        }

        [Fact]
        public void LosingTheRoomGoesToLoginAfterOneSecond()
        {
            Play(online: true);
            // The arena stays for 0.9 s after the disconnect, and the login scene loads within the
            // next 0.3 s.
            PhotonNetwork.Disconnect();
            Engine.Run(0.9f);
            Assert.Equal("05", Scene);
            Assert.True(Engine.RunUntil(() => Scene == "login", 0.3f));
        }

        [Fact]
        public void EscapeQuits()
        {
            Open();
            Input.Press(KeyCode.Escape);
            Engine.Step();
            Assert.True(Application.QuitCalled);
        }

        // Move, aim and shoot.

        [Fact]
        public void StickMovesAndTurns_AimDrawsTheWeapon_ReleaseShootsAndHurtsTheMonkeyInFront()
        {
            PlayerManager me = Play();
            Vector3 start = me.transform.position;
            // Half a second at full stick moves the player 2 units on x, which is 4 units per
            // second, and turns the pivot to +x.
            CrossPlatformInputManager.SetAxis("Horizontal", 1f);
            Engine.Run(0.5f);
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            Assert.Equal(start.x + 2f, me.transform.position.x, 1);
            Assert.True(me.Animator.GetBool("isRunning"));
            Assert.Equal(Vector3.right, me.RotationPivot.forward);
            // One frame with the stick at zero clears isRunning.
            Engine.Step();
            Assert.False(me.Animator.GetBool("isRunning"));
            // The target is 5 units ahead on z and has the same weapon, so the hit does the plain
            // 10.
            PlayerManager target = Monkey(me.transform.position + new Vector3(0f, 0f, 5f), me.currentWeapon);
            // Holding the aim draws the weapon and turns the pivot, but in ShootOnAimRelease mode
            // nothing is fired until release.
            Aim(0f, 1f);
            Assert.True(me.isAiming && me.Animator.GetBool("Aiming") && me.BodyAnimator.GetBool("Aiming"));
            Assert.Equal(Vector3.forward, me.RotationPivot.forward);
            Assert.Equal(0, Shots);
            Aim(0f, 0f);
            Assert.Equal(1, Shots);
            Engine.Run(0.6f);
            // Life drops from 100 to 90 and the bar to 0.9; the projectile is gone 0.6 s after the
            // hit, and ShotsHit stays 0.
            Assert.Equal((90, 0), (target.playerLife, Inv.ShotsHit));
            Assert.Equal(0.9f, target.lifeBar.fillAmount, 3);
            Assert.Equal(0, Shots);
            Assert.False(me.Animator.GetBool("Aiming"));
        }

        /// <summary>
        /// Expected projectile counts after 0.1 s of aiming, after Jump, and after release. Aiming
        /// mode fires at once and not again within the cooldown. Button mode fires on Jump. Release
        /// mode fires only on release.
        /// </summary>
        [Theory]
        [InlineData(PlayerManagerBase.WeaponActionType.ShootWhileAiming, 1, 1, 1)]
        [InlineData(PlayerManagerBase.WeaponActionType.ShootOnButtonPress, 0, 1, 1)]
        [InlineData(PlayerManagerBase.WeaponActionType.ShootOnAimRelease, 0, 0, 1)]
        public void EachWeaponModeShootsOnItsOwnInput_OncePerCooldown(PlayerManagerBase.WeaponActionType mode, int aiming, int jump, int released)
        {
            PlayerManager me = Play();
            me.weaponActionType = mode;
            Aim(1f, 0f);
            Engine.Run(0.1f);
            Assert.Equal(aiming, Shots);
            CrossPlatformInputManager.SetButtonDown("Jump");
            Engine.Step();
            Assert.Equal(jump, Shots);
            Aim(0f, 0f);
            Assert.Equal(released, Shots);
        }

        [Fact]
        public void AimAssistTurnsTheShotOntoAMonkeyNearTheLineOfAim()
        {
            PlayerManager me = Play();
            // 1.3 units to the side at 8 ahead is about 9 degrees off the aim line, inside the
            // prefab's 30 degree aimAssistAngle, so the shot turns right onto the target.
            PlayerManager target = Monkey(me.transform.position + new Vector3(1.3f, 0f, 8f), W.Punch);
            Aim(0f, 1f);
            Aim(0f, 0f);
            Assert.True(me.RotationPivot.forward.x > 0.1f);
            Engine.Run(1f);
            Assert.True(target.playerLife < 100);
        }

        // The weapon rule: Fire beats Punch, Punch beats Water, Water beats Fire; Brain is plain.
        [Theory]
        [InlineData(W.Fire, W.Punch, 80)]
        [InlineData(W.Punch, W.Water, 80)]
        [InlineData(W.Water, W.Fire, 80)]
        [InlineData(W.Punch, W.Fire, 95)]
        [InlineData(W.Water, W.Punch, 95)]
        [InlineData(W.Fire, W.Water, 95)]
        [InlineData(W.Water, W.Water, 90)]
        [InlineData(W.Brain, W.Fire, 90)]
        public void AProjectileHurtsByTheWeaponRule(W attackerWeapon, W targetWeapon, int life)
        {
            // Starting from 100 life, a winning weapon takes 20 and a losing one 5; equal weapons
            // and Brain take 10. For example, Fire on Punch leaves 80. The shooter keeps 100.
            Open();
            PlayerManager attacker = Monkey(Vector3.zero, attackerWeapon);
            PlayerManager target = Monkey(new Vector3(0f, 0f, 4f), targetWeapon);
            // Shot is called directly, with no input, from a bot facing +z toward the target 4
            // units away.
            attacker.myWeapon.Shot();
            Engine.Run(0.5f);
            Assert.Equal(life, target.playerLife);
            Assert.Equal(100, attacker.playerLife);
        }

        // Death and the respawn screen.

        [Fact]
        public void KilledByAMonkey_TheRespawnScreenShowsThisLifesKillsAndRewards_PlayRespawns()
        {
            PlayerManager me = Play();
            PlayerManager prey = Monkey(new Vector3(0f, 0f, 0f), W.Water), killer = Monkey(new Vector3(4f, 0f, 0f), W.Fire);
            // Killing a bot offline adds nothing to either kill counter.
            Kill(prey, me);
            Assert.False(prey.alive);
            Assert.Equal(new[] { 0, 0 }, new[] { Inv.PlayerKills, Inv.KillsWeekly });
            // Death hides the stick rig and the model's pivot.
            Kill(me, killer);
            Assert.False(me.alive || Game.StickRig.activeSelf || me.RotationPivot.gameObject.activeSelf);
            DeathPanelManager panel = Panel;
            Assert.Equal("Eliminated by " + killer.playerName, panel.killerInfo.text);
            // After 5 s the panel shows 1 kill, +10 coins and 10/100 experience. The inventory has
            // 10 coins and 10 experience, and the xp statistic is 10 while the kills statistic
            // stays 0.
            Engine.Run(5f);
            Assert.Equal(new[] { "1", "+10", "10/100" }, new[] { panel.deathMessage.text, panel.coinsMessage.text, panel.expText.text });
            Assert.Equal(new[] { 10, 10, 0, 0 }, new[] { Inv.Coins, Inv.Experience, Inv.ShotDeaths, Inv.LaserDeaths });
            Assert.Equal((0, 10), (PlayFabHost.LoggedIn.Statistics["kills"], PlayFabHost.LoggedIn.Statistics["xp"]));
            // Play hides the panel and respawns the player at full life on the ring, with the rig
            // and pivot shown again.
            panel.Play();
            Engine.Step();
            Assert.False(panel.gameObject.activeSelf);
            Assert.True(me.alive && Game.StickRig.activeSelf && me.RotationPivot.gameObject.activeSelf);
            Assert.Equal(100, me.playerLife);
            Assert.True(OnArenaRing(me.transform.position));
        }

        [Fact]
        public void DeathByATrapOrLaser_IsALaserDeathWithNoKillerAndNoCoins_ABotsKillIsNotTheOwnPlayers()
        {
            PlayerManager me = Play();
            // A bot killing a bot leaves the own player's counters alone.
            Kill(Monkey(Vector3.zero, W.Water), Monkey(new Vector3(4f, 0f, 0f), W.Fire));
            // No killer with Brain gives the generic message, no coins, 5 experience, and neither
            // kind of death counted.
            Kill(me, null, W.Brain);
            Assert.Equal("You were eliminated!", Panel.killerInfo.text);
            Assert.Equal(new[] { 0, 0, 5, 0, 0, 0 }, new[] { Panel.receivedCoins, Panel.playerKills, Panel.receivedExp, Inv.LaserDeaths, Inv.ShotDeaths, Inv.PlayerKills });
        }

        /// <summary>
        /// Each button is called by name through reflection. Every case ends disconnected, with the
        /// favourite name as the network player name.
        /// </summary>
        [Theory]
        [InlineData(false, "MainMenu", "login")]
        [InlineData(true, "MainMenu", "NovoMenu")]
        [InlineData(true, "Play", "05LaunchScene")]
        public void RespawnScreenButtonsLeaveTheArena(bool online, string button, string scene)
        {
            Kill(Play(online));
            // Only the online death counts as a shot death.
            Assert.Equal(online ? 1 : 0, Inv.ShotDeaths);
            typeof(DeathPanelManager).GetMethod(button).Invoke(Panel, null);
            Engine.Step();
            Assert.Equal(scene, Scene);
            Assert.Equal(Inv.FavName, PhotonNetwork.playerName);
            Assert.Equal(ConnectionState.Disconnected, PhotonNetwork.connectionState);
        }

        // Brains.

        [Fact]
        public void BrainsOrbitTheirCollector_DeathDropsThemForAnotherMonkeyToCollect()
        {
            PlayerManager me = Play();
            var brains = me.GetComponentInChildren<GhostBrainManager>();
            me.GetBrain();
            me.GetBrain();
            Engine.Run(0.6f);
            Assert.Equal(2, brains.BrainCount);
            // Two brains show 200 in the own row.
            Assert.Equal("200", Cell(5, "PKill"));
            // other stands 10 units to the right; dead is killed first, so it can touch brains
            // without collecting them.
            PlayerManager other = Monkey(me.transform.position + new Vector3(10f, 0f, 0f), W.Water), dead = Monkey(Vector3.zero, W.Water);
            Kill(dead);
            Kill(me, null, W.Brain);
            // Death empties both the orbit and the player's brain count.
            Assert.Equal(0, brains.BrainCount + me.playerBrains);
            Engine.Run(2f);
            // Each dropped brain is touched first by the dead monkey and then by other. Only other
            // collects, so both brains end up orbiting other and none are lost.
            foreach (GhostBrain g in Object.FindObjectsOfType<GhostBrain>())
            {
                dead.transform.position = g.transform.position;
                Engine.Step();
                other.transform.position = g.transform.position;
                Engine.Step();
            }
            Engine.Run(0.2f);
            Assert.Equal((2, 0), (other.playerBrains, dead.playerBrains));
            Assert.Equal(2, Object.FindObjectsOfType<GhostBrain>().Count(g => g.transform.IsChildOf(other.transform)));
            Assert.Equal(2, Object.FindObjectsOfType<GhostBrain>().Length);
        }

        [Fact]
        public void BeyondTenBrainsEachAddsTenMaxLifeAndMovesTheCameraBack_LosingThemResetsBoth()
        {
            PlayerManager me = Play();
            var brains = me.GetComponentInChildren<GhostBrainManager>();
            Vector3 camera = me.cameraPosition.localPosition;
            // Twelve brains is two over ten, so max life is 120, and with life still at 100 the
            // bar reads 100/120.
            for (int i = 0; i < 12; i++) brains.AddBrain();
            Engine.Step();
            Assert.Equal(120, me.MaxPlayerLife);
            Assert.Equal(100f / 120f, me.lifeBar.fillAmount, 3);
            Assert.True(me.cameraPosition.localPosition.z < camera.z);
            // LoseBrains takes effect without a frame: max life 100, a full bar, and the camera
            // back at its start.
            brains.LoseBrains();
            Assert.Equal(100, me.MaxPlayerLife);
            Assert.Equal(1f, me.lifeBar.fillAmount);
            Assert.Equal(camera, me.cameraPosition.localPosition);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFreeBrainGoesToThePlayerWhoTouchesItAndComesBackElsewhere(bool online)
        {
            PlayerManager me = Play(online);
            // The single free brain Arena made starts on the ring.
            FreeBrain brain = Object.FindObjectOfType<FreeBrain>();
            Assert.True(OnArenaRing(brain.transform.position));
            me.transform.position = brain.transform.position;
            Engine.Run(0.1f);
            Assert.Equal(1, me.playerBrains);
            // Once taken, it is parked at (1000, 1000, 0). After its 5 s respawn it is back on the
            // ring, and a second touch gives a second brain.
            Assert.Equal(new Vector3(1000f, 1000f, 0f), brain.transform.position);
            Engine.Run(5.1f);
            Assert.True(OnArenaRing(brain.transform.position));
            Assert.Equal(1, me.playerBrains);
            me.transform.position = brain.transform.position;
            Engine.Run(0.2f);
            Assert.Equal(2, me.playerBrains);
            Assert.Equal(new Vector3(1000f, 1000f, 0f), brain.transform.position);
        }

        // Pickups.

        static UtilityManager NewPad(UtilityManager.UtilityMode mode, W weapon)
        {
            // Pad must be built inside the scene, so it goes through Build. The fields are set
            // right after the component is added, and the Step that follows lets it start with
            // them.
            UtilityManager pad = null;
            Engine.Build(() =>
            {
                pad = Pad<UtilityManager>("Pad", Vector3.zero);
                pad.utilityMode = mode;
                pad.utilityType = weapon;
                pad.modelUtility = pad.transform.Find("Model").gameObject;
            });
            Engine.Step();
            return pad;
        }

        /// <summary>
        /// The CanvasGroup's alpha shows whether the countdown is visible; the Image under it is
        /// the clock's fill.
        /// </summary>
        static CanvasGroup Timer(UtilityManager pad) => pad.transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>();
        static Image Clock(UtilityManager pad) => Timer(pad).GetComponentInChildren<Image>();

        [Fact]
        public void HealthPadRefillsAtOnce_ThenComesBackElsewhere()
        {
            PlayerManager me = Play();
            UtilityManager pad = NewPad(UtilityManager.UtilityMode.Health, W.Water);
            // Half the life is removed with no source. One frame on the pad refills it to 100, the
            // pad goes inactive, and HealthRefills stays 0.
            me.TakeHit(W.Brain, null, 50);
            me.transform.position = Vector3.zero;
            Engine.Step();
            Assert.Equal(100, me.playerLife);
            Assert.Equal(0, Inv.HealthRefills);
            Assert.True(pad.inactive);
            Assert.False(pad.modelUtility.activeSelf);
            // With the player off the pad for 5.1 s, the pad comes back active at a new place on
            // the ring.
            me.transform.position = new Vector3(0f, 0f, -3f);
            Engine.Run(5.1f);
            Assert.True(pad.modelUtility.activeSelf && !pad.inactive);
            Assert.True(OnArenaRing(pad.transform.position));
        }

        [Fact]
        public void WeaponPadGivesItsWeaponAfterTheCountdown()
        {
            PlayerManager me = Play();
            me.WeaponChange(W.Water);
            UtilityManager pad = NewPad(UtilityManager.UtilityMode.Weapon, W.Fire);
            // A weapon pad's clock is red.
            Assert.Equal(Color.red, Clock(pad).color);
            me.transform.position = Vector3.zero;
            // After 1 s on the pad the timer shows and the clock is half full, so the countdown is
            // about 2 s; by 2.6 s the weapon has changed.
            Engine.Run(1f);
            Assert.Equal(1f, Timer(pad).alpha);
            Assert.Equal(0.5f, Clock(pad).fillAmount, 1);
            Assert.Equal(W.Water, me.currentWeapon);
            Engine.Run(1.6f);
            Assert.Equal(W.Fire, me.currentWeapon);
            Assert.Equal(0f, Timer(pad).alpha);
            // The change reaches the score row's weapon sprite but not WeaponChanges.
            Assert.Equal(0, Inv.WeaponChanges);
            Assert.Same(Game.fireHUD, Row(5, "PWeapon").GetComponent<Image>().sprite);
        }

        // Another client's pad: one countdown while its owner says the player stays on it, one sound at its end.
        [Fact]
        public void AnotherClientsWeaponPad_CountsDownOnceWhileThePlayerStays()
        {
            PlayerManager me = Play(online: true);
            me.WeaponChange(W.Water);
            UtilityManager pad = NewPad(UtilityManager.UtilityMode.Weapon, W.Fire);
            var sound = pad.GetComponent<AudioSource>();
            sound.clip = new AudioClip("Pick", 0.3f);
            me.transform.position = Vector3.zero;
            Engine.Step();
            // The pad gets a view owned by another client, with the three stream values shown, and
            // the test expects the pad to follow that stream for the player on it.
            var view = pad.gameObject.AddComponent<PhotonView>();
            (view.ownerId, view.HostSent) = (PhotonNetwork.HostAddPlayer("Ana").ID, new object[] { true, false, true });
            // After 2 s the weapon has changed and the 0.3 s clip is playing; 0.5 s later it has
            // ended and has not started again.
            Engine.Run(2f);
            Assert.True(W.Fire == me.currentWeapon && sound.isPlaying);
            Engine.Run(0.5f);
            Assert.False(sound.isPlaying);
        }

        [Theory]
        [InlineData("leaves")]
        [InlineData("dies")]
        [InlineData("holds it")]
        public void WeaponPadGivesNothingIfThePlayerLeavesDiesOrHoldsItsWeapon(string how)
        {
            PlayerManager me = Play();
            // Only the holds-it case starts with the pad's weapon, and there the timer never
            // shows.
            me.WeaponChange(how == "holds it" ? W.Fire : W.Water);
            UtilityManager pad = NewPad(UtilityManager.UtilityMode.Weapon, W.Fire);
            me.transform.position = Vector3.zero;
            Engine.Run(1f);
            Assert.Equal(how == "holds it" ? 0f : 1f, Timer(pad).alpha);
            if (how == "leaves") me.transform.position = new Vector3(0f, 0f, -3f);
            if (how == "dies") Kill(me);
            Engine.Run(1.5f);
            Assert.Equal(how == "holds it" ? W.Fire : W.Water, me.currentWeapon);
            // Neither value goes below 0, so a sum of 0 means the timer is hidden and the clock
            // empty in every case.
            Assert.Equal(0f, Timer(pad).alpha + Clock(pad).fillAmount);
        }

        [Fact]
        public void WeaponChoiceSavesTheChosenWeapon()
        {
            PlayerManager me = Play();
            // A trigger carrying WeaponChoice 2. Touching it stores Fire in the inventory and "2"
            // under weaponId in the player's data.
            Engine.Build(() =>
            {
                var choice = new GameObject("FireChoice");
                choice.AddComponent<SphereCollider>().isTrigger = true;
                choice.AddComponent<WeaponChoice>().weaponId = 2;
            });
            me.transform.position = Vector3.zero;
            Engine.Run(0.1f);
            Assert.Equal(W.Fire, Inv.WeaponId);
            Assert.Equal("2", PlayFabHost.LoggedIn.Data["weaponId"]);
        }
    }
}
