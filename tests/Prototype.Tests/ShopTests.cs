/*
 * Drives the shop scene end to end. Each test calls Open, which seeds a returning PlayFabHost
 * account and a six-item catalog with one promotion price, registers a "Shop" scene built by
 * Build, signs in through Scenes.Start and then loads the shop. Build wires ShopManager,
 * ShowContent and the player by hand, and Fill gives every still-empty public UI field a named
 * child object. Tests then use List to pick a category and Click to press try or use on one panel.
 * They assert on the account's currencies, inventory and slots data, the monkey's worn models and
 * the recorded analytics event names. The static helpers look up live scene objects, so they only
 * work after Open has loaded the shop.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Lean.Localization;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using C = CustomItem.Category;

namespace Prototype.Tests
{
    // The shop scene ("Shop": ShopManager, ShowContent, ItemPanel, MonkeyEquipmentManager) over a catalog put
    // into the PlayFab stand-in; the scene is built here as the editor would have laid it out.
    public class ShopTests : GameTest
    {
        /// <summary>
        /// Slots string giving each of the seven slots its _0 id, in the same body-to-special order
        /// as the saved data. It is the default for Open, and tests compare Me.Data["slots"] with
        /// it to show that nothing got equipped.
        /// </summary>
        const string Plain = "body_0,face_0,feet_0,handle_0,head_0,neck_0,special_0";
        /// <summary>
        /// Looked up by type on every access, so after a reload of "Shop" it returns the new
        /// scene's ShowContent rather than a stale one.
        /// </summary>
        static ShowContent Shop => Object.FindObjectOfType<ShowContent>();
        static PlayFabHost.Account Me => PlayFabHost.LoggedIn;
        static InventoryManager Inv => BackendFacade.Instance.inventoryManager;
        /// <summary>
        /// Searched under the shop's player each time, so it follows the monkey model being swapped
        /// when a special item is tried or worn.
        /// </summary>
        static MonkeyEquipmentManager Monkey => Shop.player.GetComponentInChildren<MonkeyEquipmentManager>();
        /// <summary>
        /// Strips Unity's "(Clone)" suffix from a slot's single model, so "Head1(Clone)" becomes
        /// "Head1". An empty slot yields "0 models" and a doubled one "2 models", so a wrong count
        /// shows up in the assertion message instead of throwing.
        /// </summary>
        static string Worn(Transform slot) => slot.childCount == 1 ? slot.GetChild(0).name.Replace("(Clone)", "") : slot.childCount + " models";
        /// <summary>
        /// The monkey's own object name, such as "Monkey0", or "Monkey5" while special_5 is worn.
        /// </summary>
        static string Model => Monkey.name.Replace("(Clone)", "");
        /// <summary>
        /// Event names in the order they were recorded, so tests can assert both which events fired
        /// and their sequence.
        /// </summary>
        static string[] Events => Analytics.Events.Select(e => e.name).ToArray();

        // A returning player (coins, gems, owned items, equipped slots) signs in, then the shop opens and gets its catalog.
        static void Open(int coins = 100, int gems = 10, string slots = Plain, params string[] owned)
        {
            // Skipping the tutorial and reusing the install id "dev-1" makes start-up sign in to
            // the account created on the next line, instead of making a new one.
            PlayerPrefs.SetInt("doneTutorial", 1);
            PlayerPrefs.SetString("_install_id_", "dev-1");
            var me = PlayFabHost.CreateAccount("dev-1");
            (me.Currencies["CO"], me.Currencies["GE"]) = (coins, gems);
            // Owned ids decide whether a panel shows prices or a Wear/Remove label.
            me.Inventory.AddRange(owned);
            me.Data["favName"] = "Kong";
            // Equipped set the shop monkey is assembled from, and the string that purchases and
            // Wear/Remove rewrite.
            me.Data["slots"] = slots;
            // Coin price first, then gem price, so head_1 costs 30 CO and 8 GE.
            Item("head_1", "Hats", 30, 8);
            Item("head_2", "Hats", 20, 4);
            Item("face_1", "Masks", 10, 1);
            Item("body_2", "Outfits", 50, 5);
            Item("special_5", "Special", 90, 9);
            Item("neck_3", "Jewels", 5, 1);
            // Overrides head_1's gem price from 8 to 2, which is the "2" the hat panel and the
            // bundle totals show.
            PlayFabHost.SetStorePrice("Promotions", "head_1", "GE", 2);
            // Build runs when "Shop" is loaded, so reloading the scene rebuilds it from scratch.
            Engine.AddScene("Shop", Build);
            // Start-up has to finish signing in before the shop opens, so that Me and the
            // inventory are filled.
            Assert.True(Scenes.Start());
            // The art registered here decides which items have models; the Jewels list staying
            // empty in the Portuguese test depends on it.
            Art.Register(20, 0, 0, 1);
            SceneManager.LoadScene("Shop");
            // Gives the shop's start-up time to fetch the catalog before the first List.
            Engine.Run(0.1f);
        }

        /// <summary>
        /// Adds an item priced in both currencies. Its CustomData carries the id as the English
        /// name and the id plus " pt" as the Portuguese name, so head_1 is shown as "head_1 pt" in
        /// Portuguese.
        /// </summary>
        static void Item(string id, string cls, uint co, uint ge)
        {
            PlayFabHost.AddCatalogItem(new CatalogItem
            {
                ItemId = id, ItemClass = cls, CustomData = "{\"portugueseName\":\"" + id + " pt\",\"englishName\":\"" + id + "\"}",
                VirtualCurrencyPrices = new Dictionary<string, uint> { { "CO", co }, { "GE", ge } }
            });
        }

        /// <summary>
        /// Lays out the shop scene: a camera, the player with its PlayerManager pivots and life
        /// bar, ShopManager, an ItemPanel prefab, ShowContent, and one trying menu per category.
        /// </summary>
        static void Build()
        {
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            Transform canvas = new GameObject("ShopCanvas").transform;
            var player = new GameObject("ShopMonkey");
            player.AddComponent<PhotonView>();
            player.AddComponent<CharacterController>();
            var pm = player.AddComponent<PlayerManager>();
            pm.canShoot = false;
            pm.rotationPivot = Art.Child(player, "Base");
            pm.lifePivot = Art.Child(player, "LifePivot");
            var bg = Scenes.Ui<RectTransform>(canvas, "LifeBG").gameObject;
            pm.lifeBG = bg.AddComponent<Image>();
            bg.AddComponent<LifebarAlignment>();
            player.AddComponent<LocalActionController>();
            var shop = Fill(new GameObject("ShopManager").AddComponent<ShopManager>(), canvas);
            shop.playerManager = pm;
            var panel = Engine.Prefab("ItemPanel").AddComponent<ItemPanel>();
            var sc = Scenes.Ui<ShowContent>(canvas, "ShowContent");
            (sc.shopManager, sc.player, sc.panel, sc.audio) = (shop, pm, Fill(panel, panel.transform).gameObject, sc.gameObject.AddComponent<AudioSource>());
            Fill(sc, canvas);
            // This has to come after Fill, which is what creates contentViewer.
            sc.itemContainer = Art.Child(sc.contentViewer, "Content");
            sc.equipmentSprite = new[] { "head_1", "head_2", "face_1", "body_2", "special_5" }.Select(n => new Sprite { name = n }).ToArray();
            sc.tryingMenu = new GameObject[8];
            for (int i = 0; i < 8; i++)
            {
                // Indexed by category value. The tests read index 0 as the Hats menu and index 1
                // as the Masks menu.
                sc.tryingMenu[i] = Art.Child(canvas.gameObject, "Trying" + (C)i).gameObject;
                Scenes.Ui<Text>(sc.tryingMenu[i].transform, "Coins");
                // Added after "Coins", so GetChild(1) on a trying menu is this gem price text.
                Scenes.Ui<Text>(sc.tryingMenu[i].transform, "Gems");
                sc.tryingMenu[i].SetActive(false);
            }
            // Everything starts hidden, so tests can assert that trying or buying is what opens
            // it.
            sc.buyPanel.SetActive(false);
            sc.IAPPanel.SetActive(false);
            sc.LockScreen.SetActive(false);
        }

        // Gives every empty public GameObject, Text, Button and Image field of c an object of that name under parent.
        static T Fill<T>(T c, Transform parent) where T : Component
        {
            // GetFields lists public instance fields, and only unset ones are touched. For
            // example, a null Text field named coinsText gets a child "coinsText" carrying a new
            // Text; a GameObject field gets the child itself.
            foreach (var f in c.GetType().GetFields().Where(f => f.GetValue(c) == null))
            {
                var t = f.FieldType;
                if (t == typeof(GameObject) || t == typeof(Text) || t == typeof(Button) || t == typeof(Image))
                {
                    var go = Art.Child(parent.gameObject, f.Name).gameObject;
                    f.SetValue(c, t == typeof(GameObject) ? go : go.AddComponent(t));
                }
            }
            return c;
        }

        // A category button: the viewer opens on that category's items.
        static ItemPanel[] List(C category)
        {
            // Does what a category button does: sets the category, shows the viewer and loads its
            // content. The step lets the panels be created before they are collected, inactive
            // ones included.
            Shop.category = category;
            Shop.contentViewer.SetActive(true);
            Shop.LoadContent();
            Engine.Step();
            return Shop.itemContainer.GetComponentsInChildren<ItemPanel>(true);
        }

        static void Click(C category, string id, bool use = false)
        {
            // Matches the visible name, which in English is the item id; First throws if the item
            // has no panel.
            var p = List(category).First(x => x.nameText.text == id);
            (use ? p.buttonUse : p.buttonTry).onClick.Invoke();
            // The run lets the tried or worn model load before assertions.
            Engine.Run(0.2f);
        }

        // The catalog.

        [Fact]
        public void ACategoryListsItsItemsByPromotionGemPriceWithPricesOrWear()
        {
            Open(owned: "head_2");
            ItemPanel[] hats = List(C.Hats);
            Assert.Equal(new[] { "head_1", "head_2" }, hats.Select(p => p.nameText.text));
            // head_1 is not owned, so it shows its coin price and the promotion gem price; head_2
            // is owned, so it shows Wear instead.
            Assert.Equal(("30", "2"), (hats[0].priceCoins.text, hats[0].priceGems.text));
            Assert.Equal("Wear", hats[1].WearText.text);
            Assert.False(Shop.player.gameObject.activeSelf);
            // HUD values are Open's defaults of 100 CO and 10 GE.
            Assert.Equal(("100", "10"), (ShopManager.Instance.coinsText.text, ShopManager.Instance.gemsText.text));
        }

        [Fact]
        public void InPortugueseNamesComeFromCustomDataAndAWornItemOffersRemoveWhileItemsWithoutArtAreLeftOut()
        {
            // head_2 is both owned and in the head slot, so its label turns to the Portuguese for
            // Remove.
            Open(slots: "body_0,face_0,feet_0,handle_0,head_2,neck_0,special_0", owned: "head_2");
            LeanLocalization.CurrentLanguage = "Portuguese";
            ItemPanel[] hats = List(C.Hats);
            Assert.Equal(new[] { "head_1 pt", "head_2 pt" }, hats.Select(p => p.nameText.text));
            Assert.Equal("Remover", hats[1].WearText.text);
            Assert.Empty(List(C.Jewels));
        }

        [Fact]
        public void ItemsPricedInOneCurrencyAreCachedListedAndTried()
        {
            Open();
            // These re-add two ids with a price of 3 in a single currency, and the reload makes
            // the shop fetch the changed catalog.
            foreach (var (id, cls, cur) in new[] { ("head_2", "Hats", "CO"), ("face_1", "Masks", "GE") })
            {
                PlayFabHost.AddCatalogItem(new CatalogItem { ItemId = id, ItemClass = cls, CustomData = "{\"englishName\":\"" + id + "\"}", VirtualCurrencyPrices = new Dictionary<string, uint> { { cur, 3 } } });
            }
            SceneManager.LoadScene("Shop");
            Engine.Run(0.1f);
            ItemPanel[] hats = List(C.Hats);
            // head_2 now has no gem price and comes before head_1, whose promotion gem price is 2.
            Assert.Equal(new[] { "head_2", "head_1" }, hats.Select(p => p.nameText.text));
            // Coin-only head_2 hides its gem buy button, while head_1 still shows gem price 2.
            Assert.Equal(("3", false, "2"), (hats[0].priceCoins.text, hats[0].buttonGemBuy.gameObject.activeSelf, hats[1].priceGems.text));
            Click(C.Masks, "face_1");
            // face_1 is priced only in GE, so the bundle shows 0 coins and 3 gems, and the Masks
            // trying menu shows 3 gems.
            Assert.Equal(("Face1", "0", "3", "3"), (Worn(Monkey.faceSlot), Shop.bundlePurchaseCoins.text, Shop.bundlePurchaseGems.text, Shop.tryingMenu[1].transform.GetChild(1).GetComponent<Text>().text));
        }

        // Try and buy.

        [Fact]
        public void TriedItemsDressTheMonkeyAndTheBundleBuysThemAllWithCoins()
        {
            Open();
            Click(C.Hats, "head_1");
            Click(C.Masks, "face_1");
            Assert.Equal(("Head1", "Face1"), (Worn(Monkey.headSlot), Worn(Monkey.faceSlot)));
            // Bundle coins are 30 for head_1 plus 10 for face_1, giving 40. Bundle gems are 2 (the
            // promotion) plus 1, giving 3.
            Assert.Equal(("40", "3", true), (Shop.bundlePurchaseCoins.text, Shop.bundlePurchaseGems.text, Shop.buyPanel.activeSelf));
            Assert.Equal("2", Shop.tryingMenu[0].transform.GetChild(1).GetComponent<Text>().text);
            Shop.PurchaseBundle("CO");
            Engine.Run(0.3f);
            // 100 − 40 leaves 60 coins, and the gems are untouched.
            Assert.Equal((60, 10), (Me.Currencies["CO"], Me.Currencies["GE"]));
            Assert.Equal(new[] { "face_1", "head_1" }, Me.Inventory);
            // Bought items are equipped too, so both the head and face entries change.
            Assert.Equal("body_0,face_1,feet_0,handle_0,head_1,neck_0,special_0", Me.Data["slots"]);
            Assert.Equal(("60", "Head1"), (ShopManager.Instance.coinsText.text, Worn(Monkey.headSlot)));
            Assert.False(Shop.buyPanel.activeSelf || Shop.contentViewer.activeSelf || Shop.LockScreen.activeSelf || Shop.tryingMenu[0].activeSelf);
            // Each bought item records its own ItemPurchaseSuccessful event, and the last one
            // carries the currency that was used.
            Assert.Equal(new[] { "TriedClothes", "TriedItemPurchase", "ItemPurchaseSuccessful", "ItemPurchaseSuccessful" }, Events);
            Assert.Equal("CO", Analytics.Events[3].data["currencyId"]);
        }

        [Fact]
        public void WithoutEnoughGemsTheBundleOpensTheIAPPanelAndBuysNothing()
        {
            // With 2 gems the GE bundle, which needs 3, cannot be paid.
            Open(gems: 2);
            Click(C.Hats, "head_1");
            Click(C.Masks, "face_1");
            Shop.PurchaseBundle("GE");
            Engine.Run(0.3f);
            Assert.True(Shop.IAPPanel.activeSelf);
            Assert.Empty(Me.Inventory);
            // Nothing was bought, so currencies and slots stay as Open set them.
            Assert.Equal((100, 2, Plain), (Me.Currencies["CO"], Me.Currencies["GE"], Me.Data["slots"]));
            Assert.Contains("OpenIAPPanelFromPurchaseTry", Events);
        }

        [Fact]
        public void RemovingATriedItemTakesItOutOfTheBundleAndOffTheMonkey()
        {
            Open();
            Click(C.Hats, "head_1");
            Click(C.Masks, "face_1");
            // Slot index 4 is the head in the slots order, so head_1 leaves the bundle. That
            // leaves face_1's 10 coins and 1 gem, and the head goes back to Head0.
            Shop.RemoveItemTried(4);
            Engine.Step();
            Assert.Equal(("10", "1", "Head0"), (Shop.bundlePurchaseCoins.text, Shop.bundlePurchaseGems.text, Worn(Monkey.headSlot)));
            // Index 1 is the face; with nothing left tried, the buy panel closes.
            Shop.RemoveItemTried(1);
            Assert.False(Shop.buyPanel.activeSelf);
        }

        [Fact]
        public void TryingASpecialReplacesTheTriedItemsAndTryingAnItemAfterItDropsTheSpecial()
        {
            Open();
            Click(C.Hats, "head_1");
            Click(C.Special, "special_5");
            // The special replaced the tried hat: the bundle is special_5's 90 coins alone, the
            // model is Monkey5 and the head slot holds Head0.
            Assert.Equal(("90", "Monkey5", "Head0"), (Shop.bundlePurchaseCoins.text, Model, Worn(Monkey.headSlot)));
            Click(C.Masks, "face_1");
            // Trying face_1 drops the special, so the bundle is face_1's 10 coins and the plain
            // Monkey0 comes back.
            Assert.Equal(("10", "Monkey0", "Face1"), (Shop.bundlePurchaseCoins.text, Model, Worn(Monkey.faceSlot)));
        }

        // Wear and remove owned items.

        [Fact]
        public void WearingAnOwnedBodyBringsItsModelAndRemovingItTakesBoth()
        {
            Open(owned: "body_2");
            Click(C.Outfits, "body_2", use: true);
            // Wearing body_2 also set special to special_1, which swaps the model to Monkey1.
            Assert.Equal("body_2,face_0,feet_0,handle_0,head_0,neck_0,special_1", Me.Data["slots"]);
            Assert.Equal(("Monkey1", "Body2"), (Model, Worn(Monkey.bodySlot)));
            Assert.Equal("Remove", List(C.Outfits)[0].WearText.text);
            // A worn item's try button reads Remove, and pressing it returns every slot to Plain.
            Click(C.Outfits, "body_2");
            Assert.Equal((Plain, "Monkey0", "Body0"), (Me.Data["slots"], Model, Worn(Monkey.bodySlot)));
        }

        [Fact]
        public void WearingAnOwnedSpecialClearsEveryOtherSlot()
        {
            // special_5 is owned alongside three worn items; wearing it resets every other slot to
            // _0.
            Open(slots: "body_2,face_1,feet_0,handle_0,head_1,neck_0,special_1", owned: new[] { "special_5", "body_2", "face_1", "head_1" });
            Click(C.Special, "special_5", use: true);
            Assert.Equal("body_0,face_0,feet_0,handle_0,head_0,neck_0,special_5", Me.Data["slots"]);
            Assert.Equal(("Monkey5", "Head0", "Body0"), (Model, Worn(Monkey.headSlot), Worn(Monkey.bodySlot)));
        }

        // Assembling the monkey.

        [Fact]
        public void AssemblyPutsEachEquippedModelInItsSlotsAndTheLifeBarOnTheHead()
        {
            // Each slot holds a different number, so a model put in the wrong slot shows up in the
            // comparison.
            Open(slots: "body_2,face_3,feet_4,handle_5,head_6,neck_7,special_1");
            MonkeyEquipmentManager m = Monkey;
            var slots = new[] { m.bodySlot, m.faceSlot, m.feetSlot1, m.feetSlot2, m.handleSlot1, m.handleSlot2, m.headSlot, m.neckSlot };
            Assert.Equal("Monkey1", Model);
            // Feet and handle each have two slots, and both get the same model, so Feet4 and
            // Handle5 appear twice.
            Assert.Equal(new[] { "Body2", "Face3", "Feet4", "Feet4", "Handle5", "Handle5", "Head6", "Neck7" }, slots.Select(Worn));
            var anchor = Shop.player.lifeBG.GetComponent<LifebarAlignment>();
            // The life bar anchors to the LifeAnchor inside the current head model.
            Assert.Same(m.headSlot.GetChild(0).Find("LifeAnchor"), anchor.lifeAnchor);
            Inv.EquipItem("head_8");
            // Re-assembling after equipping head_8 replaces only the head model. The anchor is
            // found again to show the life bar moved to the new head.
            m.Assemble(true);
            Engine.Step();
            Assert.Equal(new[] { "Body2", "Face3", "Feet4", "Feet4", "Handle5", "Handle5", "Head8", "Neck7" }, slots.Select(Worn));
            Assert.Same(m.headSlot.GetChild(0).Find("LifeAnchor"), anchor.lifeAnchor);
        }
    }
}
