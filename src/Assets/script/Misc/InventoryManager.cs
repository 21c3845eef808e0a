/*
 * Keeps one player's profile in memory and moves it between Unity PlayerPrefs and the PlayFab
 * client API. The profile covers the display name, the chosen weapon, the equipped item in each
 * slot, the owned item ids, two currency balances and a set of integer counters. Load tries the
 * cloud first by chaining inventory, user-data and statistics requests, and falls back to
 * PlayerPrefs when not logged in or when a cloud step fails; both routes finish by invoking the
 * caller's callback. Save always writes PlayerPrefs and, when logged in, also pushes user data and
 * statistics to PlayFab. Setters raise a shared dirty flag, EquipItem keeps certain slots coupled,
 * and GetRanking turns leaderboard entries into display names.
 */
using System;
using System.Collections.Generic;
using Lean.Localization;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Prototype
{
    public class InventoryManager : MonoBehaviour
    {
        /// <summary>
        /// Maps each wearable slot to the id of the item worn there, written as "&lt;slot
        /// name&gt;_&lt;number&gt;", e.g. "head_3". Awake fills all seven non-none slots, and
        /// CloudSave, LocalSave and EquipItem read them by indexer, so they rely on every such key
        /// being present.
        /// </summary>
        public Dictionary<SlotId, string> equippedItems = new Dictionary<SlotId, string>();
        protected string favName;
        protected PlayerManagerBase.WeaponType weaponId;
        /// <summary>
        /// Owned item ids. Each cloud load replaces this list with a new one built from the PlayFab
        /// inventory. LocalSave and CloudSave do not write it, and LocalLoad does not read it.
        /// </summary>
        protected List<string> inventoryItems = new List<string>();
        /// <summary>
        /// Each counter other than coins and gems has a setter that marks the data modified. Each
        /// is also sent as a PlayFab statistic: xp for experience, level for playerLevel, kills for
        /// playerKills, and the field's own name for the rest.
        /// </summary>
        protected int experience;
        protected int playerLevel;
        protected int playerKills;
        protected int killsWeekly;
        protected int raceWins;
        protected int targetGameWins;
        protected int rumbleWins;
        /// <summary>
        /// Coins and gems have no setters and are not sent as statistics. They change only through
        /// loading or a successful AddCurrencyToServer.
        /// </summary>
        protected int coins;
        protected int gems;
        protected int acidDeaths;
        protected int laserDeaths;
        protected int shotDeaths;
        protected int itensAcquired;
        protected int shotsFired;
        protected int shotsHit;
        protected int shotsTaken;
        protected int distanceWalked;
        protected int playTime;
        protected int trapsActivated;
        protected int trapsTriggered;
        protected int weaponChanges;
        protected int healthRefills;
        protected int timesTeleported;
        protected int averagePing;
        /// <summary>
        /// Dirty flag raised by every setter. It is cleared when LoadPlayFabInventory starts and
        /// when the cloud user-data write succeeds. LocalLoad and a Save made while logged out
        /// leave it as it is.
        /// </summary>
        bool isModified;


        /// <summary>
        /// ToString on a member yields its name. That name is sent to PlayFab as the virtual
        /// currency code and is also the key used to read balances from the inventory result.
        /// </summary>
        public enum CurrencyId : int
        {
            CO = 0, // 0
            GE = 1, // 1
        }

        /// <summary>
        /// Slot names double as item-id prefixes. Parsing is case-sensitive, so "head_2" maps to
        /// head while "Head_2" throws. Awake never adds none to equippedItems.
        /// </summary>
        public enum SlotId : int
        {
            none = 0, // 0
            body = 1, // 1
            face = 2, // 2
            feet = 3, // 3
            handle = 4, // 4
            head = 5, // 5
            neck = 6, // 6
            special = 7, // 7
        }

        #region Awake and Start

        /// <summary>
        /// Seeds each wearable slot with its number-zero item before any load runs, so the indexer
        /// reads in saving and equipping always find their key. Dictionary.Add throws on an
        /// existing key, so this must run only once per instance, which Unity's single Awake call
        /// per component ensures.
        /// </summary>
        private void Awake()
        {
            equippedItems.Add(SlotId.body, "body_0");
            equippedItems.Add(SlotId.face, "face_0");
            equippedItems.Add(SlotId.feet, "feet_0");
            equippedItems.Add(SlotId.handle, "handle_0");
            equippedItems.Add(SlotId.head, "head_0");
            equippedItems.Add(SlotId.neck, "neck_0");
            equippedItems.Add(SlotId.special, "special_0");
        }

        #endregion

        #region Getters and Setters

        /// <summary>
        /// The setters from here on store the value and raise isModified. None of them saves, so a
        /// caller still needs Save to persist the change.
        /// </summary>
        public string FavName
        {
            set
            {
                favName = value;
                isModified = true;
            }
            get
            {
                return favName;
            }
        }

        public PlayerManagerBase.WeaponType WeaponId
        {
            set
            {
                weaponId = value;
                isModified = true;
            }
            get
            {
                return weaponId;
            }
        }

        public int PlayerLevel
        {
            set
            {
                playerLevel = value;
                isModified = true;
            }
            get
            {
                return playerLevel;
            }
        }

        public int PlayerKills
        {
            set
            {
                playerKills = value;
                isModified = true;
            }
            get
            {
                return playerKills;
            }
        }

        public int KillsWeekly
        {
            set
            {
                killsWeekly = value;
                isModified = true;
            }
            get
            {
                return killsWeekly;
            }
        }

        public int RaceWins
        {
            set
            {
                raceWins = value;
                isModified = true;
            }
            get
            {
                return raceWins;
            }
        }

        public int TargetGameWins
        {
            set
            {
                targetGameWins = value;
                isModified = true;
            }
            get
            {
                return targetGameWins;
            }
        }

        public int RumbleWins
        {
            set
            {
                rumbleWins = value;
                isModified = true;
            }
            get
            {
                return rumbleWins;
            }
        }

        /// <summary>
        /// Read-only. The balance comes from the server or from PlayerPrefs and only grows through
        /// AddCurrencyToServer.
        /// </summary>
        public int Coins
        {
            get
            {
                return coins;
            }
        }

        public int Gems
        {
            get
            {
                return gems;
            }
        }

        public int AcidDeaths
        {
            set
            {
                acidDeaths = value;
                isModified = true;
            }
            get
            {
                return acidDeaths;
            }
        }

        public int LaserDeaths
        {
            set
            {
                laserDeaths = value;
                isModified = true;
            }
            get
            {
                return laserDeaths;
            }
        }

        public int ShotDeaths
        {
            set
            {
                shotDeaths = value;
                isModified = true;
            }
            get
            {
                return shotDeaths;
            }
        }

        public int ItensAcquired
        {
            set
            {
                itensAcquired = value;
                isModified = true;
            }
            get
            {
                return itensAcquired;
            }
        }

        public int ShotsFired
        {
            set
            {
                shotsFired = value;
                isModified = true;
            }
            get
            {
                return shotsFired;
            }
        }

        public int ShotsHit
        {
            set
            {
                shotsHit = value;
                isModified = true;
            }
            get
            {
                return shotsHit;
            }
        }

        public int ShotsTaken
        {
            set
            {
                shotsTaken = value;
                isModified = true;
            }
            get
            {
                return shotsTaken;
            }
        }

        public int DistanceWalked
        {
            set
            {
                distanceWalked = value;
                isModified = true;
            }
            get
            {
                return distanceWalked;
            }
        }

        public int PlayTime
        {
            set
            {
                playTime = value;
                isModified = true;
            }
            get
            {
                return playTime;
            }
        }

        public int TrapsActivated
        {
            set
            {
                trapsActivated = value;
                isModified = true;
            }
            get
            {
                return trapsActivated;
            }
        }

        public int TrapsTriggered
        {
            set
            {
                trapsTriggered = value;
                isModified = true;
            }
            get
            {
                return trapsTriggered;
            }
        }

        public int WeaponChanges
        {
            set
            {
                weaponChanges = value;
                isModified = true;
            }
            get
            {
                return weaponChanges;
            }
        }

        public int HealthRefills
        {
            set
            {
                healthRefills = value;
                isModified = true;
            }
            get
            {
                return healthRefills;
            }
        }

        public int TimesTeleported
        {
            set
            {
                timesTeleported = value;
                isModified = true;
            }
            get
            {
                return timesTeleported;
            }
        }

        public int Experience
        {
            set
            {
                experience = value;
                isModified = true;
            }
            get
            {
                return experience;
            }
        }

        public int AveragePing
        {
            set
            {
                averagePing = value;
                isModified = true;
            }
            get
            {
                return averagePing;
            }
        }

        /// <summary>
        /// Lets callers check whether any setter has run since the last cloud load began or since
        /// the last successful cloud data write.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return isModified;
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Picks the data source. When logged into PlayFab it runs the cloud chain and passes
        /// LocalLoad as the error path, so a failure at any cloud step still ends with local values
        /// and the same callback. Otherwise it logs an error and loads locally at once. Both
        /// branches return true; in the cloud branch the callback runs only after the requests
        /// finish.
        /// </summary>
        public bool Load(Action callbackAfterLoad = null)
        {
            if (BackendFacade.Instance.loginManager.IsPlayFabLoggedIn())
            {
                LoadPlayFabInventory(() =>
                {
                    callbackAfterLoad?.Invoke();
                }, () => LocalLoad(callbackAfterLoad));
                return true;
            }

            Debug.LogError("Error loading data from cloud, check if you're logged into Playfab");
            LocalLoad(callbackAfterLoad);
            return true;
        }

        /// <summary>
        /// First link of the cloud chain. On success it rebuilds the owned-item list, sets
        /// itensAcquired to the list's size, reads both balances, and then continues into
        /// LoadPlayfabPlayerData with the same two callbacks. As a result, callbackAfterLoad fires
        /// only at the very end of the chain.
        /// </summary>
        public void LoadPlayFabInventory(Action callbackAfterLoad = null, Action callbackAfterError = null)
        {
            // Cleared before the request goes out, so setters called while the requests are in
            // flight still leave the data marked as modified.
            isModified = false;
            var request = new GetUserInventoryRequest();

            PlayFabClientAPI.GetUserInventory(request,
                (GetUserInventoryResult result) =>
                {
                    // A new list is assigned rather than the old one cleared, so items from an
                    // earlier load or from AddItem are dropped.
                    inventoryItems = new List<string>();
                    
                    foreach (var item in result.Inventory)
                    {
                        inventoryItems.Add(item.ItemId);
                    }
                    itensAcquired = inventoryItems.Count;
                    // The dictionary indexer throws KeyNotFoundException if the result has no
                    // balance for that currency code.
                    coins = result.VirtualCurrency[CurrencyId.CO.ToString()];
                    gems = result.VirtualCurrency[CurrencyId.GE.ToString()];

                    LoadPlayfabPlayerData(callbackAfterLoad, callbackAfterError);
                },
                (PlayFabError error) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.LoadPlayFabInventory", error.GenerateErrorReport(), true);
                    BackendFacade.Instance.Log("InventoryManager.LoadPlayFabInventory", "ERRO ao obter o inventário do jogador.");
                    // When called through Load this is LocalLoad, so a failed inventory request
                    // falls back to PlayerPrefs.
                    callbackAfterError?.Invoke();
                }
            );
        }

        /// <summary>
        /// Second and third links of the chain. It fetches every user-data key (Keys is null) for
        /// the logged-in PlayFab id and applies favName, weaponId and slots. It then requests a
        /// fixed list of statistics and copies them into the counters. If either request fails,
        /// callbackAfterError runs, and any user-data values already applied stay in place.
        /// </summary>
        public void LoadPlayfabPlayerData(Action callbackAfterLoad = null, Action callbackAfterError = null)
        {
            var request = new GetUserDataRequest { PlayFabId = BackendFacade.Instance.loginManager.PlayFabId, Keys = null };
            PlayFabClientAPI.GetUserData(request, (result) =>
            {
                // This check only logs. With an empty dictionary the loop below applies nothing,
                // so the name, weapon and slots keep their earlier values, which on a first load
                // are the Awake defaults.
                if (result.Data == null || result.Data.Count == 0) 
                {
                    BackendFacade.Instance.Log("InventoryManager.LoadPlayfabPlayerData", "Dados do jogador obtidos do backend. VAZIO");
                }
                else 
                {
                    BackendFacade.Instance.Log("InventoryManager.LoadPlayfabPlayerData", "Dados do jogador obtidos do backend.");
                }
                foreach (var eachData in result.Data)
                {
                    if (eachData.Key == "favName")
                    {
                        favName = eachData.Value.Value;
                    }
                    if (eachData.Key == "weaponId")
                    {
                        // The weapon is stored as the enum's integer in text, e.g. "2" casts to
                        // the WeaponType whose value is 2. Int32.Parse throws on non-numeric text.
                        weaponId = (PlayerManagerBase.WeaponType) Int32.Parse(eachData.Value.Value);
                    }
                    if (eachData.Key == "slots")
                    {
                        // Slots arrive as a comma-separated list such as "body_1,face_0". The text
                        // before each token's first underscore picks the slot, so order doesn't
                        // matter, only the named slots are overwritten, and a repeated slot keeps
                        // its last token.
                        var tokens = eachData.Value.Value.Split(',');
                        
                        for (int i = 0; i < tokens.Length; i++)
                        {
                            SlotId slot = InventoryManager.StrToSlotId(tokens[i].Substring(0, tokens[i].IndexOf("_")));
                            equippedItems[slot] = tokens[i];
                        }
                    }
                }
                var statisticRequest = new GetPlayerStatisticsRequest();
                // These names pair with the ones CloudSave writes. itensAcquired is requested but
                // has no branch below, so it keeps the inventory count set in
                // LoadPlayFabInventory.
                statisticRequest.StatisticNames = new List<string> { "xp", "kills", "killsWeekly", "level", "raceWins", "targetGameWins", "rumbleWins", "acidDeaths", "laserDeaths", "shotDeaths", "itensAcquired", "shotsFired", "shotsHit", "shotsTaken", "distanceWalked", "playTime", "trapsActivated", "trapsTriggered", "weaponChanges", "healthRefills", "timesTeleported", "averagePing" };
                PlayFabClientAPI.GetPlayerStatistics(statisticRequest, (statisticsResult) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.LoadPlayfabPlayerData", "Estatísticas obtidas do backend.");
                    // Each returned statistic is copied into its field. A statistic the server
                    // does not return leaves its field unchanged.
                    foreach (var stat in statisticsResult.Statistics)
                    {
                        if (stat.StatisticName == "xp")
                        {
                            experience = stat.Value;
                        }
                        else if (stat.StatisticName == "kills")
                        {
                            playerKills = stat.Value;
                        }
                        else if (stat.StatisticName == "killsWeekly")
                        {
						    killsWeekly = stat.Value;
					    }
					    else if (stat.StatisticName == "level")
                        {
						    playerLevel = stat.Value;
					    }
					    else if (stat.StatisticName == "raceWins")
                        {
                            raceWins = stat.Value;
                        }
                        else if (stat.StatisticName == "targetGameWins")
                        {
                            targetGameWins = stat.Value;
                        }
                        else if (stat.StatisticName == "rumbleWins")
                        {
                            rumbleWins = stat.Value;
                        }
                        else if (stat.StatisticName == "acidDeaths")
                        {
                            acidDeaths = stat.Value;    
                        }
                        else if (stat.StatisticName == "laserDeaths")
                        {
                            laserDeaths = stat.Value;
                        }
                        else if (stat.StatisticName == "shotDeaths")
                        {
                            shotDeaths = stat.Value;
                        }
                        else if (stat.StatisticName == "shotsFired")
                        {
                            shotsFired = stat.Value;
                        }
                        else if (stat.StatisticName == "shotsHit")
                        {
                            shotsHit = stat.Value;
                        }
                        else if (stat.StatisticName == "shotsTaken")
                        {
                            shotsTaken = stat.Value;
                        }
                        else if (stat.StatisticName == "distanceWalked")
                        {
                            distanceWalked = stat.Value;
                        }
                        else if (stat.StatisticName == "playTime")
                        {
                            playTime = stat.Value;
                        }
                        else if (stat.StatisticName == "trapsActivated")
                        {
                            trapsActivated = stat.Value;
                        }
                        else if (stat.StatisticName == "trapsTriggered")
                        {
                            trapsTriggered = stat.Value;
                        }
                        else if (stat.StatisticName == "weaponChanges")
                        {
                            weaponChanges = stat.Value;
                        }
                        else if (stat.StatisticName == "healthRefills")
                        {
                            healthRefills = stat.Value;
                        }
                        else if (stat.StatisticName == "timesTeleported")
                        {
                            timesTeleported = stat.Value;
                        }
                        else if (stat.StatisticName == "averagePing")
                        {
                            averagePing = stat.Value;
                        }
                    }
                    // Runs when no level statistic raised the level to at least 1, e.g. a fresh
                    // instance whose field is still 0. The level becomes 1 and the name gets its
                    // default through the setters, and Save on the BackendFacade's inventory
                    // manager writes them locally and to the cloud before the callback runs.
                    if(PlayerLevel < 1) {
                        Debug.Log("player level set to 1");
                        PlayerLevel = 1;
                        FavName = "Zefir";
                        BackendFacade.Instance.inventoryManager.Save();
                    }
                    // Reached only after all three requests have succeeded, which makes this the
                    // single success exit of the cloud chain.
                    callbackAfterLoad?.Invoke();
                },
                (PlayFabError error) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.LoadPlayfabPlayerData", error.GenerateErrorReport(), true);
                    BackendFacade.Instance.Log("InventoryManager.LoadPlayfabPlayerData", "ERRO ao obter estatísticas do jogador.");
                    // A statistics failure also routes to the error path, which from Load means
                    // LocalLoad overwrites the values just read from user data.
                    callbackAfterError?.Invoke();
                }
                );
            },
            (PlayFabError error) =>
            {
                BackendFacade.Instance.Log("InventoryManager.LoadPlayfabPlayerData", error.GenerateErrorReport(), true);
                BackendFacade.Instance.Log("InventoryManager.LoadPlayfabPlayerData", "ERRO ao obter os dados do jogador.");
                callbackAfterError?.Invoke();
            }
            );
        }

        /// <summary>
        /// Reads each persisted field from PlayerPrefs. A key that is missing gets the default for
        /// a fresh device: level 1, weapon Punch, zero counters, and the seven number-zero slot
        /// items. averagePing and the owned-item list are not among the keys read here.
        /// </summary>
        private void LocalLoad(Action callbackAfterLoad = null)
        {
            favName = PlayerPrefs.GetString("favName", "Zefir");
            weaponId = (PlayerManagerBase.WeaponType) PlayerPrefs.GetInt("weaponId", (int)PlayerManagerBase.WeaponType.Punch);
            playerLevel = PlayerPrefs.GetInt("playerLevel", 1);
            playerKills = PlayerPrefs.GetInt("playerKills", 0);
            killsWeekly = PlayerPrefs.GetInt("killsWeekly", 0);
            coins = PlayerPrefs.GetInt("coins", 0);
            gems = PlayerPrefs.GetInt("gems", 0);
            experience = PlayerPrefs.GetInt("experience", 0);
            raceWins = PlayerPrefs.GetInt("raceWins", 0);
            targetGameWins = PlayerPrefs.GetInt("targetGameWins", 0);
            rumbleWins = PlayerPrefs.GetInt("rumbleWins", 0);
            acidDeaths = PlayerPrefs.GetInt("acidDeaths", 0);
            laserDeaths = PlayerPrefs.GetInt("laserDeaths", 0);
            shotDeaths = PlayerPrefs.GetInt("shotDeaths", 0);
            itensAcquired = PlayerPrefs.GetInt("itensAcquired", 0);
            shotsFired = PlayerPrefs.GetInt("shotsFired", 0);
            shotsHit = PlayerPrefs.GetInt("shotsHit", 0);
            shotsTaken = PlayerPrefs.GetInt("shotsTaken", 0);
            distanceWalked = PlayerPrefs.GetInt("distanceWalked", 0);
            playTime = PlayerPrefs.GetInt("playTime", 0);
            trapsActivated = PlayerPrefs.GetInt("trapsActivated", 0);
            trapsTriggered = PlayerPrefs.GetInt("trapsTriggered", 0);
            weaponChanges = PlayerPrefs.GetInt("weaponChanges", 0);
            healthRefills = PlayerPrefs.GetInt("healthRefills", 0);
            timesTeleported = PlayerPrefs.GetInt("timesTeleported", 0);

            // Slots use the same parsing as the cloud path. A token without an underscore makes
            // Substring throw, and a prefix that is not a SlotId name makes Enum.Parse throw.
            var tokens = PlayerPrefs.GetString("slots", "body_0,face_0,feet_0,handle_0,head_0,neck_0,special_0").Split(',');
            foreach (var slotItem in tokens)
            {
                SlotId slot = InventoryManager.StrToSlotId(slotItem.Substring(0, slotItem.IndexOf("_")));
                equippedItems[slot] = slotItem;
            }
            // Because the default level is 1, this fires only when a stored level is 0 or
            // negative. It reads and writes through the BackendFacade's inventory manager rather
            // than through these fields directly.
            if (BackendFacade.Instance.inventoryManager.PlayerLevel < 1)
            {
                BackendFacade.Instance.inventoryManager.PlayerLevel = 1;
                BackendFacade.Instance.inventoryManager.FavName = "Zefir";
                BackendFacade.Instance.inventoryManager.Save();
            }
            // Called synchronously here, unlike on the cloud path where the callback arrives after
            // the requests complete.
            callbackAfterLoad?.Invoke();
        }

        #endregion

        #region Save

        /// <summary>
        /// Every call writes PlayerPrefs first, then also writes to the cloud when logged in. The
        /// cloud writes are asynchronous, so Save returns before they finish.
        /// </summary>
        public void Save()
        {
            LocalSave();
            if (BackendFacade.Instance.loginManager.IsPlayFabLoggedIn())
            {
                CloudSave();
                return;
            }
        }

        /// <summary>
        /// Sends two independent requests: one for user data and one for the statistics list. Only
        /// the user-data success clears isModified; the outcome of the statistics request is only
        /// logged. The two can succeed or fail separately.
        /// </summary>
        private void CloudSave()
        {
            var request = new UpdateUserDataRequest();
            // Public permission lets other players read this data, which GetRanking depends on
            // when it reads favName from other players' user data.
            request.Permission = UserDataPermission.Public;
            BackendFacade.Instance.Log("InventoryManager.Save", "Salvando dados do inventário...");
            // The weapon id is sent as its integer in text. The slots are joined in the fixed
            // order body, face, feet, handle, head, neck, special, in the format that
            // LoadPlayfabPlayerData splits.
            request.Data = new Dictionary<string, string>(){
                {"favName", favName.ToString()},
                {"weaponId", ((int) weaponId).ToString()},
                {"slots", equippedItems[SlotId.body] + "," + equippedItems[SlotId.face] + "," + equippedItems[SlotId.feet] + "," +
                    equippedItems[SlotId.handle] + "," + equippedItems[SlotId.head] + "," + equippedItems[SlotId.neck] + "," +
						equippedItems[SlotId.special]}
            };
            PlayFabClientAPI.UpdateUserData(request,
                (result) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.Save", "Dados do inventário salvos.");
                    // Cleared only after the server confirms, so a failed write leaves the data
                    // marked as modified.
                    isModified = false;
                },
                (error) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.Save", error.GenerateErrorReport(), true);
                    BackendFacade.Instance.Log("InventoryManager.Save", "ERRO ao salvar os dados do inventário.");
                }
            );
            var statisticRequest = new UpdatePlayerStatisticsRequest();
            // Each name here must match the list LoadPlayfabPlayerData requests; renaming only one
            // side breaks the round trip for that counter.
            statisticRequest.Statistics = new List<StatisticUpdate>(){
                new StatisticUpdate {
                    StatisticName = "xp",
                    Value = experience
                },
                new StatisticUpdate {
                    StatisticName = "kills",
                    Value = playerKills
                },
                new StatisticUpdate {
                    StatisticName = "killsWeekly",
                    Value = killsWeekly
                },
                new StatisticUpdate {
                    StatisticName = "level",
                    Value = playerLevel
                },
                new StatisticUpdate {
                    StatisticName = "raceWins",
                    Value = raceWins
                },
                new StatisticUpdate {
                    StatisticName = "targetGameWins",
                    Value = targetGameWins
                },
                new StatisticUpdate {
                    StatisticName = "rumbleWins",
                    Value = rumbleWins
                },
                new StatisticUpdate {
                    StatisticName = "acidDeaths",
                    Value = acidDeaths
                },
                new StatisticUpdate {
                    StatisticName = "laserDeaths",
                    Value = laserDeaths
                },
                new StatisticUpdate {
                    StatisticName = "shotDeaths",
                    Value = shotDeaths
                },
                new StatisticUpdate {
                    StatisticName = "itensAcquired",
                    Value = itensAcquired
                },
                new StatisticUpdate {
                    StatisticName = "shotsFired",
                    Value = shotsFired
                },
                new StatisticUpdate {
                    StatisticName = "shotsHit",
                    Value = shotsHit
                },
                new StatisticUpdate {
                    StatisticName = "shotsTaken",
                    Value = shotsTaken
                },
                new StatisticUpdate {
                    StatisticName = "distanceWalked",
                    Value = distanceWalked
                },
                new StatisticUpdate {
                    StatisticName = "playTime",
                    Value = playTime
                },
                new StatisticUpdate {
                    StatisticName = "trapsActivated",
                    Value = trapsActivated
                },
                new StatisticUpdate {
                    StatisticName = "trapsTriggered",
                    Value = trapsTriggered
                },
                new StatisticUpdate {
                    StatisticName = "weaponChanges",
                    Value = weaponChanges
                },
                new StatisticUpdate {
                    StatisticName = "healthRefills",
                    Value = healthRefills
                },
                new StatisticUpdate {
                    StatisticName = "timesTeleported",
                    Value = timesTeleported
                },
                new StatisticUpdate {
                    StatisticName = "averagePing",
                    Value = averagePing
                },
            };
            PlayFabClientAPI.UpdatePlayerStatistics(statisticRequest,
                (result) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.Save", "Dados do inventário salvos.");
                },
                (error) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.Save", error.GenerateErrorReport(), true);
                    BackendFacade.Instance.Log("InventoryManager.Save", "ERRO ao salvar os dados do inventário.");
                }
            );
        }

        /// <summary>
        /// Writes the same fields as CloudSave plus coins and gems, using the slot string format
        /// LocalLoad parses. PlayerPrefs.Save is not called here, so Unity writes to disk on its
        /// own schedule, such as on application quit.
        /// </summary>
        private void LocalSave()
        {
            PlayerPrefs.SetString("favName", favName);
            PlayerPrefs.SetInt("weaponId", (int) weaponId);
            PlayerPrefs.SetInt("playerLevel", playerLevel);
            PlayerPrefs.SetInt("playerKills", playerKills);
            PlayerPrefs.SetInt("killsWeekly", killsWeekly);
            PlayerPrefs.SetInt("coins", coins);
            PlayerPrefs.SetInt("gems", gems);
            PlayerPrefs.SetInt("experience", experience);
            PlayerPrefs.SetInt("raceWins", raceWins);
            PlayerPrefs.SetInt("targetGameWins", targetGameWins);
            PlayerPrefs.SetInt("rumbleWins", rumbleWins);
            PlayerPrefs.SetInt("acidDeaths", acidDeaths);
            PlayerPrefs.SetInt("laserDeaths", laserDeaths);
            PlayerPrefs.SetInt("shotDeaths", shotDeaths);
            PlayerPrefs.SetInt("itensAcquired", itensAcquired);
            PlayerPrefs.SetInt("shotsFired", shotsFired);
            PlayerPrefs.SetInt("shotsHit", shotsHit);
            PlayerPrefs.SetInt("shotsTaken", shotsTaken);
            PlayerPrefs.SetInt("distanceWalked", distanceWalked);
            PlayerPrefs.SetInt("playTime", playTime);
            PlayerPrefs.SetInt("trapsActivated", trapsActivated);
            PlayerPrefs.SetInt("trapsTriggered", trapsTriggered);
            PlayerPrefs.SetInt("weaponChanges", weaponChanges);
            PlayerPrefs.SetInt("healthRefills", healthRefills);
            PlayerPrefs.SetInt("timesTeleported", timesTeleported);

            PlayerPrefs.SetString("slots",
                    equippedItems[SlotId.body] + "," + equippedItems[SlotId.face] + "," + equippedItems[SlotId.feet] + "," +
                    equippedItems[SlotId.handle] + "," + equippedItems[SlotId.head] + "," + equippedItems[SlotId.neck] + "," +
                    equippedItems[SlotId.special]);
        }

        #endregion

        /// <summary>
        /// Builds a multi-line debug dump of the main fields followed by each owned item. An item
        /// gets [x] when it appears among the equipped values and an empty box otherwise.
        /// </summary>
        public override string ToString() 
        {
            string log = "PLAYER DATA\n";
            log += "FavName = " + FavName + "\n";
            log += "WeaponId = " + (int) WeaponId + "\n";
            log += "STATISTICS\n";
            log += "Experience = " + Experience + "\n";
            log += "PlayerLevel = " + PlayerLevel + "\n";
            log += "PlayerKills = " + PlayerKills + "\n";
            log += "VIRTUAL CURRENCY\n";
            log += "Coins = " + Coins + "\n";
            log += "Gems = " + Gems + "\n";
            log += "INVENTORY ITEMS\n";
            foreach (var item in inventoryItems)
            {
                log += item + " " + (IsItemEquipped(item) ? "[x]" : "[  ]") + "\n";
            }
            return log;
        }

        /// <summary>
        /// Asks PlayFab to add value units of the given currency and changes the cached balance
        /// only after the server confirms, so the cache never runs ahead of a request in flight.
        /// The callback receives true on success and false on error.
        /// </summary>
        public void AddCurrencyToServer(CurrencyId currencyId, int value, Action<bool> callback = null)
        {
            var request = new AddUserVirtualCurrencyRequest();
            request.VirtualCurrency = currencyId.ToString();
            request.Amount = value;
            PlayFabClientAPI.AddUserVirtualCurrency(request,
                (ModifyUserVirtualCurrencyResult result) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.AddCurrencyToServer", "Currency salva " + currencyId);
                    // Example: coins at 100, AddCurrencyToServer(CO, 25), server success, coins
                    // becomes 125, then callback(true).
                    switch (currencyId)
                    {
                        case CurrencyId.CO:
                            coins += value;
                            break;
                        case CurrencyId.GE:
                            gems += value;
                            break;
                    }
                    callback?.Invoke(true);
                    return;
                },
                (error) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.AddCurrencyToServer", error.GenerateErrorReport(), true);
                    BackendFacade.Instance.Log("InventoryManager.AddCurrencyToServer", "ERRO ao salvar currency " + currencyId);
                    callback?.Invoke(false);
                }
                );
        }

        /// <summary>
        /// Returns the cached balance, not a fresh server read. A value outside the two enum
        /// members returns 0.
        /// </summary>
        public int GetCurrencyLocal(CurrencyId currencyId)
        {
            switch(currencyId)
            {
                case CurrencyId.CO:
                    return coins;
                case CurrencyId.GE:
                    return gems;
            }
            return 0;
        }

        /// <summary>
        /// Compares against the cached balance. With gems at 10, a request for 10 passes and a
        /// request for 11 fails. An unknown currency id is never enough.
        /// </summary>
        public bool HasEnoughCurrencyLocal(CurrencyId currencyId, int desiredValue)
        {
            switch (currencyId)
            {
                case CurrencyId.CO:
                    return desiredValue <= coins;
                case CurrencyId.GE:
                    return desiredValue <= gems;
            }
            return false;
        }

        /// <summary>
        /// Enum.Parse throws ArgumentException when the text is neither a member name nor a number.
        /// </summary>
        public static SlotId StrToSlotId(string str)
        {
            return (SlotId) Enum.Parse(typeof(SlotId), str);
        }

        /// <summary>
        /// Takes the text before the first underscore, e.g. "neck_4" gives "neck" and then
        /// SlotId.neck. An id with no underscore makes Substring(0, -1) throw.
        /// </summary>
        public static SlotId ItemIdToSlotId(string itemId)
        {
            return InventoryManager.StrToSlotId(itemId.Substring(0, itemId.IndexOf("_")));
        }

        /// <summary>
        /// Puts the item straight into the slot its prefix names, skipping all of EquipItem's
        /// coupling rules, and then saves.
        /// </summary>
        public void SetSlot(string item)
        {
            SlotId slot = InventoryManager.StrToSlotId(item.Substring(0, item.IndexOf("_")));
            equippedItems[slot] = item;
            Save();
        }

        /// <summary>
        /// Adds only to the in-memory list. Duplicates are allowed, and the next cloud load
        /// replaces the list.
        /// </summary>
        public void AddItem(string itemId)
        {
            inventoryItems.Add(itemId);
        }

        public bool HasItem(string itemId)
        {
            return inventoryItems.Contains(itemId);
        }

        /// <summary>
        /// Applies slot-coupling rules, then stores the item and saves. Body and special affect
        /// each other, a special item clears the six other slots, and face_16 and any head item
        /// cannot be worn together. Returns false, without storing or saving, when the item's slot
        /// has no entry, such as none, which Awake never adds.
        /// </summary>
        public bool EquipItem(string itemId)
        {
            // The number after the underscore of the worn special decides this. For example,
            // "special_5" gives 5 > 2, so it becomes "special_0" before the new item is handled,
            // while "special_2" stays as it is.
            if(Int32.Parse(equippedItems[SlotId.special].Split('_')[1]) > 2)
            {
                equippedItems[SlotId.special] = "special_0";
            }
            // Parsing throws here for an id that lacks an underscore or a valid slot prefix,
            // before anything else changes. Any special reset above has already happened by then.
            SlotId slot = InventoryManager.ItemIdToSlotId(itemId);
            if (slot == SlotId.body)
            {
                // The body item's number picks a prefab, e.g. "body_3" loads Resources path
                // "BodyEquipment/3". That prefab's ModelAssociation.modelRequired becomes the
                // number of the special item. A missing prefab makes the as cast yield null, and
                // GetComponent then throws.
                equippedItems[SlotId.special] = "special_" + (Resources.Load("BodyEquipment/" + Int32.Parse(itemId.Split('_')[1])) as GameObject).GetComponent<ModelAssociation>().modelRequired;
            } 
            else if(InventoryManager.ItemIdToSlotId(itemId) == SlotId.special)
            {
                // Equipping a special item resets the other six slots to their number-zero items.
                // The special slot itself is filled after this chain.
                equippedItems[SlotId.body] = "body_0";
                equippedItems[SlotId.face] = "face_0";
                equippedItems[SlotId.feet] = "feet_0";
                equippedItems[SlotId.handle] = "handle_0";
                equippedItems[SlotId.head] = "head_0";
                equippedItems[SlotId.neck] = "neck_0";
            }
            else if (itemId == "face_16") {
                // Putting on face_16 clears the head slot.
                equippedItems[SlotId.head] = "head_0";
            } else if(equippedItems[SlotId.face] == "face_16" && InventoryManager.ItemIdToSlotId(itemId) == SlotId.head)
            {
                // The reverse rule: a head item replaces a worn face_16 with face_0.
                equippedItems[SlotId.face] = "face_0";
            }
     
            // All earlier resets have already been written by this point, even if this check
            // fails.
            if (equippedItems.ContainsKey(slot))
            {
                equippedItems[slot] = itemId;
                Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the first slot whose value equals itemId and resets it to its number-zero item.
        /// Freeing body or special also resets special. Save runs even when no slot matched.
        /// </summary>
        public void UnequipItem(string itemId)
        {
            foreach (SlotId slot in equippedItems.Keys)
            {
                if (equippedItems[slot] == itemId)
                {
                    if (slot == SlotId.body || slot == SlotId.special)
                    {
                        equippedItems[SlotId.special] = "special_0";
                    }
                    // slot + "_0" uses the enum member name, so freeing the neck item yields
                    // "neck_0".
                    equippedItems[slot] = slot + "_0";
                    // Leaving the loop right after the writes means the Keys enumeration does not
                    // continue over a dictionary it has just changed.
                    break;
                }
            }
            Save();
        }

        /// <summary>
        /// Follows the same reset rule as UnequipItem but is keyed by slot and does not save, so
        /// the change stays in memory until something calls Save. The indexer inserts a missing
        /// key, so passing none adds a "none_0" entry.
        /// </summary>
        public void UnequipSlot(SlotId slotId)
        {
            if (slotId == SlotId.body || slotId == SlotId.special)
            {
                equippedItems[SlotId.special] = "special_0";
            }
            equippedItems[slotId] = slotId + "_0";
        }

        /// <summary>
        /// Linear search over the slot values; ToString uses this to mark equipped items.
        /// </summary>
        public bool IsItemEquipped(string itemId)
        {
            return equippedItems.ContainsValue(itemId);
        }

        /// <summary>
        /// Fetches up to maxResults leaderboard entries for one statistic, either from the top or
        /// centered on the current player. It then sends one GetUserData request per entry to find
        /// its favName. Entries are added as their replies arrive, so they are not inserted in rank
        /// order. callbackAfterLoad receives the entry-to-name dictionary once the reply count
        /// reaches maxResults or the number of entries.
        /// </summary>
        public void GetRanking(string statisticName, bool centeredOnPlayer, Action<Dictionary<PlayerLeaderboardEntry, string>> callbackAfterLoad, Action callbackAfterError=null, int maxResults=20)
        {
            Dictionary<PlayerLeaderboardEntry, string> dic = new Dictionary<PlayerLeaderboardEntry, string>();
            if (!centeredOnPlayer)
            {
                var request = new GetLeaderboardRequest { MaxResultsCount = maxResults, StatisticName = statisticName};
                PlayFabClientAPI.GetLeaderboard(request,
                (result) =>
                {
                    if (result.Leaderboard == null || result.Leaderboard.Count == 0)
                    {
                        BackendFacade.Instance.Log("InventoryManager.GetRanking", "Dados do ranking obtidos do backend. VAZIO");
                        // An empty leaderboard answers at once with the empty dictionary; the loop
                        // below then has nothing to request.
                        callbackAfterLoad(dic);
                    }
                    else
                    {
                        BackendFacade.Instance.Log("InventoryManager.GetRanking", "Dados do ranking obtidos do backend.");
                    }
                    // The counter and flag are local to this response and shared by every
                    // per-entry closure below.
                    int resultsProcessed = 0;
                    bool failed = false;
                    foreach(var item in result.Leaderboard){
                        PlayFabClientAPI.GetUserData(new GetUserDataRequest { PlayFabId = item.PlayFabId, Keys = null }, (dataResult) =>
                        {
                            // A player with no user data at all gets a placeholder in the current
                            // LeanLocalization language. A player who has data but no favName key
                            // gets no entry, although the reply is still counted.
                            if (dataResult.Data.Count == 0) {
                                if (LeanLocalization.CurrentLanguage == "Portuguese") {
                                    dic.Add(item, "Usuário Anônimo");
                                } else {
                                    dic.Add(item, "Anonymous User");
                                }
                            }
                            foreach (var eachData in dataResult.Data)
                            {
                                if (eachData.Key == "favName")
                                {
                                    dic.Add(item, eachData.Value.Value);
                                }
                            }
                            // Example: with 3 entries and maxResults 20, the callback fires on the
                            // third reply, whichever entry it belongs to. A failed lookup is not
                            // counted, so when there are fewer entries than maxResults, one
                            // failure keeps the success callback from being reached.
                            resultsProcessed++;
                            if (resultsProcessed >= maxResults || resultsProcessed >= result.Leaderboard.Count)
                            {
                                callbackAfterLoad(dic);
                            }
                        },
                        (error) =>
                        {
                            BackendFacade.Instance.Log("InventoryManager.GetRanking", error.GenerateErrorReport(), true);
                            BackendFacade.Instance.Log("InventoryManager.GetRanking", "ERRO ao receber o ranking de " + statisticName + ".");
                            // The flag limits callbackAfterError to at most one call, however many
                            // lookups fail.
                            if (!failed)
                            {
                                failed = true;
                                callbackAfterError?.Invoke();
                            }
                        }
                        );
                    }
                },
                (error) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.GetRanking", error.GenerateErrorReport(), true);
                    BackendFacade.Instance.Log("InventoryManager.GetRanking", "ERRO ao receber o ranking de " + statisticName + ".");
                    // Here the leaderboard request itself failed, so no per-entry lookups are
                    // sent.
                    callbackAfterError?.Invoke();
                }
                );
            }
            else
            {
                // Same flow as the branch above, except the entries come from the window around
                // the current player instead of from the top.
                var request = new GetLeaderboardAroundPlayerRequest { MaxResultsCount = maxResults, StatisticName = statisticName};
                PlayFabClientAPI.GetLeaderboardAroundPlayer(request,
                (result) =>
                {
                    if (result.Leaderboard == null || result.Leaderboard.Count == 0)
                    {
                        BackendFacade.Instance.Log("InventoryManager.GetRanking", "Dados do ranking obtidos do backend. VAZIO");
                        callbackAfterLoad(dic);
                    }
                    else
                    {
                        BackendFacade.Instance.Log("InventoryManager.GetRanking", "Dados do ranking obtidos do backend.");
                    }
                    int resultsProcessed = 0;
                    bool failed = false;
                    foreach (var item in result.Leaderboard)
                    {
                        PlayFabClientAPI.GetUserData(new GetUserDataRequest { PlayFabId = item.PlayFabId, Keys = null }, (dataResult) =>
                        {
                            if (dataResult.Data.Count == 0) {
                                if (LeanLocalization.CurrentLanguage == "Portuguese") {
                                    dic.Add(item, "Usuário Anônimo");
                                } else {
                                    dic.Add(item, "Anonymous User");
                                }
                            }
                            foreach (var eachData in dataResult.Data)
                            {
                                if (eachData.Key == "favName")
                                {
                                    dic.Add(item, eachData.Value.Value);
                                }
                            }
                            resultsProcessed++;
                            // The same completion rule as above applies: whichever limit is
                            // reached first, maxResults or the entry count, triggers the callback.
                            if (resultsProcessed >= maxResults || resultsProcessed >= result.Leaderboard.Count)
                            {
                                callbackAfterLoad(dic);
                            }
                        },
                        (error) =>
                        {
                            BackendFacade.Instance.Log("InventoryManager.GetRanking", error.GenerateErrorReport(), true);
                            BackendFacade.Instance.Log("InventoryManager.GetRanking", "ERRO ao receber o ranking de " + statisticName + ".");
                            if (!failed)
                            {
                                failed = true;
                                // As above, only the first failed lookup reports to the caller;
                                // later ones are only logged.
                                callbackAfterError?.Invoke();
                            }
                        }
                        );
                    }
                },
                (error) =>
                {
                    BackendFacade.Instance.Log("InventoryManager.GetRanking", error.GenerateErrorReport(), true);
                    BackendFacade.Instance.Log("InventoryManager.GetRanking", "ERRO ao receber o ranking de " + statisticName + ".");
                    callbackAfterError?.Invoke();
                }
                );
            }
        }
    }
}
