/*
 * Runs one category page of a clothing shop for the player's character on top of a PlayFab
 * catalog. Start caches the catalog per slot with store prices laid over it, maps sprites by name
 * and reads the equipped item numbers. LoadContent then builds one panel per matching item whose
 * buttons wear, remove or try it on. Owned and tried items share two arrays indexed by slot
 * position: `itemIds` holds the item numbers passed to the model and `ciTrying` holds unowned
 * items being tried. PurchaseBundle buys every tried item through BuyItemPlayFab and keeps a lock
 * screen up until each request has answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prototype;
using Lean.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using PlayFab;
using PlayFab.ClientModels;


namespace Prototype
{
	/// <summary>
	/// Works through inspector-assigned references; the GameObject, Text, player and audio fields
	/// are used without null checks.
	/// </summary>
	public class ShowContent : MonoBehaviour
	{
		/// <summary>
		/// Category this page shows; it is compared with `CustomItem.StrToCategory` of each catalog
		/// item's `ItemClass`.
		/// </summary>
		public CustomItem.Category category;

		public Sprite[] equipmentSprite;
		/// <summary>
		/// Sprite lookup keyed by sprite name, which must equal the catalog `ItemId` for an item to
		/// get a panel.
		/// </summary>
		private Dictionary<string, Sprite> equipments = new Dictionary<string, Sprite>();

		public GameObject panel;
        public GameObject RotationButtons;
		public GameObject contentViewer;
		public Transform itemContainer;

		/// <summary>
		/// Not read by the code shown here, which uses `player` and `shopManager` to redraw the
		/// character.
		/// </summary>
		public MonkeyEquipmentManager monkey;
		private ItemPanel itemPanel;
		public ShopManager shopManager;
		public GameObject buttonVoltar;
        public GameObject buttonJogar;

		public GameObject LockScreen;
		bool processingPurchase = false;
		int purchasesPending = 0; //compras do pacote ainda sem resposta

		public AudioSource audio;

		public GameObject IAPPanel;

		public PlayerManager player;
		public GameObject[] tryingMenu;
        /// <summary>
        /// Item number per slot, indexed by slot enum value minus one, so index 0 is body and index
        /// 6 is special. `InstantiateModel` takes index 6 as its first argument.
        /// </summary>
        private int[] itemIds = new int[7];

		public int bundlePriceCO = 0; //moedas
		public int bundlePriceGE = 0; //gemas
		public Text bundlePurchaseCoins;
		public Text bundlePurchaseGems;
		public GameObject buyPanel;
		/// <summary>
		/// Unowned items being tried on, at the same slot indices as `itemIds`. A null entry or an
		/// entry with an empty ItemId means nothing is tried there, and every bundle total is
		/// summed from this array.
		/// </summary>
		public PlayFab.ClientModels.CatalogItem[] ciTrying = new CatalogItem[7];

        /// <summary>
        /// Each flag makes its analytics event fire only once per component lifetime.
        /// </summary>
        private bool triedImpossiblePurchase = false;
        private bool triedClothes = false;
        private bool triedPurchase = false;

		/// <summary>
		/// The catalog request is asynchronous, so `catalog` only holds the empty per-slot
		/// dictionaries until PlayFab answers.
		/// </summary>
		void Start()
		{
			LoadCatalogPlayFab();

			for (int i = 0; i < equipmentSprite.Length; i++)
			{
				// `Dictionary.Add` throws on a repeated name, so sprite names in `equipmentSprite`
				// must be unique.
				equipments.Add(equipmentSprite[i].name, equipmentSprite[i]);
			}

			//Carreguei os primeiros itens para aparecerem no playerprefab assim que a cena carrega
			itemIds[0] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.body].Split('_')[1]);
			itemIds[1] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.face].Split('_')[1]);
			itemIds[2] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.feet].Split('_')[1]);
			itemIds[3] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.handle].Split('_')[1]);
			itemIds[4] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.head].Split('_')[1]);
			itemIds[5] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.neck].Split('_')[1]);
			// Equipped values have the form "slot_number", and the number after the underscore is
			// kept. For example, "head_5" stores 5 at index 4.
			itemIds[6] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.special].Split('_')[1]);
		}

		/// <summary>
		/// Rebuilds the panel list from scratch. It also runs after every successful purchase, so
		/// that bought items show as owned.
		/// </summary>
		public void LoadContent()
		{
			Debug.Log("Carregando conteúdo da categoria " + category);

			foreach (Transform item in itemContainer)
			{
				// Destroying the old panels first keeps each category visit from adding a second
				// set of panels.
				Destroy(item.gameObject);
			}

			// The character is hidden while the list is open; the wear, try and remove handlers
			// turn it back on.
			ShopManager.Instance.playerManager.gameObject.SetActive(false);
			LoadContentPlayFab(category);
		}

		private void BuyWithCoins(CustomItem item)
		{

		}

		private void BuyWithGems(CustomItem item)
		{

		}

		/// <summary>
		/// Stores the slot string as body part, underscore and object name, saves it, then shows
		/// and rebuilds the character through ShopManager.
		/// </summary>
		private void WearItem(CustomItem item)
		{
			BackendFacade.Instance.inventoryManager.SetSlot(item.BodyPart + "_" + item.objeto.name);
			BackendFacade.Instance.inventoryManager.Save();

			ShopManager.Instance.playerManager.gameObject.SetActive(true);
			shopManager.AssembleMonkey();
		}

		/// <summary>
		/// Same flow as WearItem, but it empties the slot found from the item's body part.
		/// </summary>
		private void RemoveItem(CustomItem item)
		{
			InventoryManager.SlotId slotId = InventoryManager.StrToSlotId (item.BodyPart.ToString());

			BackendFacade.Instance.inventoryManager.UnequipSlot(slotId);
			BackendFacade.Instance.inventoryManager.Save();

			ShopManager.Instance.playerManager.gameObject.SetActive(true);

			shopManager.AssembleMonkey();
		}

		/// <summary>
		/// Prefixes the message with the method name in brackets, for example "[BuyItemPlayfab]
		/// COMPRANDO head_5 PAGANDO COM CO".
		/// </summary>
		public void Log(string methodName, string msg, bool isError = false)
		{
			if (isError)
			{
				Debug.LogError("[" + methodName + "] " + msg);
			}
			else
			{
				Debug.Log("[" + methodName + "] " + msg);
			}
		}

		/// <summary>
		/// Returns from the item list to the character view with its rotation buttons.
		/// </summary>
		private void BackToMonkeyView()
		{
            RotationButtons.SetActive(true);
            contentViewer.SetActive(false);
		}

		//Dicionário contendo todos itens do catálogo e preços (moedas, perolas)
		private Dictionary<InventoryManager.SlotId, Dictionary<string, CatalogItem>> catalog;

		#region Load Catalog Functions
		/// <summary>
		/// Two chained requests. The full catalog fills the per-slot dictionaries first, and only
		/// then are the "Promotions" store prices written over the matching entries.
		/// </summary>
		private void LoadCatalogPlayFab()
		{
			Debug.Log("Carregando todos itens do catálogo.");

			// Every slot gets an empty dictionary in advance, so the lookup by slot in the
			// callbacks finds its key and LoadContentPlayFab can enumerate all seven slots before
			// any data arrives.
			catalog = new Dictionary<InventoryManager.SlotId, Dictionary<string, CatalogItem>>
			{
				{InventoryManager.SlotId.body, new Dictionary<string, CatalogItem>()},
				{InventoryManager.SlotId.face, new Dictionary<string, CatalogItem>()},
				{InventoryManager.SlotId.feet, new Dictionary<string, CatalogItem>()},
				{InventoryManager.SlotId.handle, new Dictionary<string, CatalogItem>()},
				{InventoryManager.SlotId.head, new Dictionary<string, CatalogItem>()},
				{InventoryManager.SlotId.neck, new Dictionary<string, CatalogItem>()},
				{InventoryManager.SlotId.special, new Dictionary<string, CatalogItem>()}
			};

			GetCatalogItemsRequest request = new GetCatalogItemsRequest();
			// The same catalog version is named again in the store request and in each purchase
			// request.
			request.CatalogVersion = "Main Catalog";

			PlayFabClientAPI.GetCatalogItems(request, result =>
			{
				foreach (CatalogItem item in result.Catalog)
				{
					Debug.Log("CATÁLOGO " + item.ItemId + ", Coin=" + item.VirtualCurrencyPrices.GetValueOrDefault("CO"));
					// Item IDs must contain an underscore. The text before the first one names the
					// slot, so "face_16" goes under the face slot.
					InventoryManager.SlotId checkId = InventoryManager.StrToSlotId(item.ItemId.Substring(0, item.ItemId.IndexOf("_")));
					// `Add` throws if an ItemId appears twice in the catalog result.
					catalog[checkId].Add(item.ItemId, item);
				}

				//atualiza com os valores da loja
				GetStoreItemsRequest getStore = new GetStoreItemsRequest() { CatalogVersion = "Main Catalog", StoreId = "Promotions" };
				// Store prices replace the whole price dictionary of the cached item, so a
				// currency missing from the store entry is no longer priced.
				PlayFabClientAPI.GetStoreItems(getStore, (res) =>
				{
					foreach (StoreItem si in res.Store)
					{
						Debug.Log("LOJA " + si.ItemId + ", Coin=" + si.VirtualCurrencyPrices.GetValueOrDefault("CO"));
						var checkId = InventoryManager.StrToSlotId(si.ItemId.Substring(0, si.ItemId.IndexOf("_")));
						// Each store item has to be in the cached catalog already; otherwise the
						// indexer throws KeyNotFoundException inside the callback.
						catalog[checkId][si.ItemId].VirtualCurrencyPrices = si.VirtualCurrencyPrices;
					}
					Debug.Log("CACHE local de itens concluído.");
				}, (error) =>
				{
					Debug.LogError(error.GenerateErrorReport());
				});
			}, error =>
			{
				Debug.LogError(error.GenerateErrorReport());
			});
		}

		/// <summary>
		/// Walks every slot and appends that slot's items in this category to the container, so
		/// panels come grouped by slot in dictionary enumeration order.
		/// </summary>
		private void LoadContentPlayFab(CustomItem.Category category)
		{
			foreach (var slot in catalog.Keys)
			{
				var itemsWithCategory = new List<CatalogItem>();

				foreach (var ci in catalog[slot].Values)
				{
					if (CustomItem.StrToCategory(ci.ItemClass) == category)
					{
						itemsWithCategory.Add(ci);
					}
				}
				// Sorts ascending by gem price. Items without a "GE" price count as 0 and come
				// first, so prices of {30, none, 10} order as none, 10, 30.
				itemsWithCategory = itemsWithCategory.OrderBy(y => y.VirtualCurrencyPrices.GetValueOrDefault("GE")).ToList();
				AddItemToDisplay(itemsWithCategory);
				// Sets the container's x back to 0, so the list starts from its left edge.
				itemContainer.transform.localPosition = new Vector3(0f, itemContainer.transform.localPosition.y, itemContainer.transform.localPosition.z);
			}
		}
		
		/// <summary>
		/// Sends one purchase for one item. Every call adds to `purchasesPending`, and every
		/// response takes one away, on either the success path or the error path.
		/// </summary>
		private void BuyItemPlayFab(string itemId, string currencyCode)
		{
			Log("BuyItemPlayfab", "COMPRANDO " + itemId + " PAGANDO COM " + currencyCode);

			var checkId = InventoryManager.StrToSlotId(itemId.Substring(0, itemId.IndexOf("_")));
			purchasesPending++;

			// The price sent is the cached catalog or store price in the chosen currency, cast
			// from PlayFab's unsigned value to int.
			PurchaseItemRequest purchaseRequest = new PurchaseItemRequest()
			{
				CatalogVersion = "Main Catalog",
				ItemId = itemId,
				Price = (int)catalog[checkId][itemId].VirtualCurrencyPrices.GetValueOrDefault(currencyCode),
				VirtualCurrency = currencyCode
			};

			// On success the item is added locally first. The callback then waits for the PlayFab
			// inventory reload before equipping the item and redrawing the character.
			PlayFabClientAPI.PurchaseItem(purchaseRequest, result =>
			{
				Log("BuyItemPlayfab", "COMPRADO item " + result.Items[0].ItemId);
				audio.Play();
				BackendFacade.Instance.inventoryManager.AddItem(result.Items[0].ItemId);

				BackendFacade.Instance.inventoryManager.LoadPlayFabInventory(() =>
				{
					ShopManager.Instance.UpdateInfo();
					// The lock stays up until the last pending response arrives. With three items
					// bought, pending goes 3→2→1 with the lock shown, then 0 hides it.
					processingPurchase = --purchasesPending > 0;
					LockScreen.SetActive(processingPurchase);

					BackendFacade.Instance.inventoryManager.EquipItem (itemId);
					// Writes the bought item's number into its slot index. For example, "feet_3"
					// sets `itemIds[2]` to 3 before the model is rebuilt.
					itemIds[(int)InventoryManager.StrToSlotId (itemId.Split ('_') [0]) - 1] = int.Parse (itemId.Split ('_') [1]);

					player.gameObject.SetActive (true);
					player.InstantiateModel(itemIds[6], itemIds);
					player.animator.Play ("ChangeCloth");
					player.bodyAnimator.Play ("ChangeCloth");

					buttonJogar.SetActive (true);
					buttonVoltar.SetActive (false);

					//voltar para o shop
					RotationButtons.SetActive(true);
					contentViewer.SetActive(false);

					var eventData = new Dictionary<string, object>() { { "itemId", result.Items[0].ItemId }, { "currencyId", currencyCode } };
					Analytics.CustomEvent("ItemPurchaseSuccessful", eventData);
				});
				// Runs right after the purchase succeeds, while the inventory reload above may
				// still be in flight.
				LoadContent();
			}, error =>
			{
				Log("BuyItemPlayFab", error.GenerateErrorReport(), true);
				// A failed purchase still counts as answered, so an error cannot leave the lock
				// screen up forever.
				processingPurchase = --purchasesPending > 0;
				LockScreen.SetActive(processingPurchase);
			});
		}

		/// <summary>
		/// Buys every tried item with one currency. The balance is checked only against that
		/// currency's bundle total, and the call is ignored while an earlier bundle is still
		/// processing.
		/// </summary>
		public void PurchaseBundle(string currencyId)
		{
			if (!processingPurchase)
			{

                // Sends the attempted prices once, whether the purchase can be paid for or not.
                if (!triedPurchase)
                {
                    triedPurchase = true;
                    var eventData = new Dictionary<string, object>() {
                        { "PriceCoins", bundlePriceCO },
                        { "PriceGems", bundlePriceGE },
                        { "currencyId", currencyId }
                    };
                    Analytics.CustomEvent("TriedItemPurchase", eventData);
                }

				if (currencyId == "CO")
				{
					// With enough coins the lock goes up before any request is sent, then each
					// tried slot becomes its own purchase.
					if (BackendFacade.Instance.inventoryManager.Coins >= bundlePriceCO)
					{
						processingPurchase = true;
						LockScreen.SetActive(true);
						for (int i = 0; i < ciTrying.Length; i++)
						{
							// Tried entries count only when they are non-null with a non-empty
							// ItemId, the same test used everywhere `ciTrying` is summed.
							if (ciTrying[i]!=null && ciTrying[i].ItemId != null && ciTrying[i].ItemId != string.Empty) {
								BuyItemPlayFab(ciTrying[i].ItemId, "CO");
								// Clearing the entry once its request is sent means a later call
								// cannot send the same item twice.
								ciTrying[i] = null;
							}

						}
					}
					else
					{
						// With too little currency the in-app purchase panel opens instead, and no
						// request is sent.
						IAPPanel.SetActive(true);
                        if (!triedImpossiblePurchase)
                        {
                            triedImpossiblePurchase = true;
                            Analytics.CustomEvent("OpenIAPPanelFromPurchaseTry");
                        }
					}
				}
				else if (currencyId == "GE")
				{
					if (BackendFacade.Instance.inventoryManager.Gems >= bundlePriceGE)
					{
						processingPurchase = true;
						LockScreen.SetActive(true);
						for (int i = 0; i < ciTrying.Length; i++)
						{
							if (ciTrying[i]!=null && ciTrying[i].ItemId != null && ciTrying[i].ItemId != string.Empty) {
								BuyItemPlayFab(ciTrying[i].ItemId, "GE");
								ciTrying[i] = null;
							}

						}
					}
					else
					{
						IAPPanel.SetActive(true);
                        if (!triedImpossiblePurchase)
                        {
                            triedImpossiblePurchase = true;
                            Analytics.CustomEvent("OpenIAPPanelFromPurchaseTry");
                        }
					}
				}
				else
				{
					Debug.LogError("currencyId da compra inválida");
				}

				//fecha os preços nos menus
				foreach (GameObject obj in tryingMenu)
				{
					obj.SetActive(false);
				}

				//fecha o painel de preço
				buyPanel.SetActive(false);
			}
			else
			{
				Debug.Log("Compra em processo, aguarde o final do processo.");
			}
		}

		/// <summary>
		/// Undoes one tried slot, then puts the slot's equipped item back through AssignItem,
		/// recalculates the bundle and redraws the character.
		/// </summary>
		public void RemoveItemTried(int index)
		{
			//remove o mostrador de preço do menu
			Debug.Log(index);
			// Index 3 clears the handle trial if there is one, and otherwise the neck trial at
			// index 5.
			if (index == 3)
			{
				if (ciTrying[3] != null && ciTrying[3].ItemId != null && ciTrying[3].ItemId != string.Empty)
				{
					ciTrying[3] = null;
					AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.handle],false);
				}
				else if (ciTrying[5] != null && ciTrying[5].ItemId != null && ciTrying[5].ItemId != string.Empty)
				{

					ciTrying[5] = null;
					AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.neck],false);
				}
			} else if (index == 6) {

				// Index 6 puts back all six regular slots from the equipped items. AssignItem also
				// drops a special selection once index 6 holds a value above 2.
				AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.body],false);
				AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.face],false);
				AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.feet],false);
				AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.handle],false);
				AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.head],false);
				AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.neck],false);

			}
			else
			{
				ciTrying[index] = null;
				// `(index + 1)` turns an array index back into a slot enum value, so index 2
				// restores the slot whose number Start read into `itemIds[2]`.
				AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[(InventoryManager.SlotId)(index + 1)],false);
			}

			//calcula o preço para comprar o que resta
			bundlePriceCO = 0;
			bundlePriceGE = 0;

			// Bundle totals are rebuilt from whatever is still tried. For example, a head tried at
			// CO 100, GE 5 and feet at CO 50 with no GE give 150 coins and 5 gems.
			foreach (CatalogItem ci in ciTrying)
			{
				if (ci != null && ci.ItemId != null && ci.ItemId != string.Empty)
				{
					bundlePriceCO += (int)ci.VirtualCurrencyPrices.GetValueOrDefault("CO");
					bundlePriceGE += (int)ci.VirtualCurrencyPrices.GetValueOrDefault("GE");
				}
			}

			bundlePurchaseCoins.text = bundlePriceCO.ToString();
			bundlePurchaseGems.text = bundlePriceGE.ToString();

			if (bundlePriceCO == 0 && bundlePriceGE == 0)
			{
				buyPanel.SetActive(false);
			}
			// The character is rebuilt here even though this method leaves it hidden or shown as
			// it was.
			player.InstantiateModel(itemIds[6], itemIds);
		}

		/// <summary>
		/// Updates only the local preview state, never the inventory. It sets the slot's number in
		/// `itemIds` and clears the tried entry for that slot, so callers that record a trial must
		/// do it after this call. The `trying` argument is not read.
		/// </summary>
		private void AssignItem(string itemId, bool trying = false)
		{
			Debug.Log("vestindo " + itemId);
            //Model especial é setado lá no start, remove a seleção
			if (itemIds[6] > 2)
            {
				itemIds[6] = 0;
				ciTrying [6] = null;
            }

			//Caso esteja mexendo em corpos, reseta e troca o modelo base
			string itemPart = itemId.Split ('_')[0];
			if (itemPart == "body") {
				// A body item loads its prefab from Resources under "BodyEquipment/number". Its
				// `ModelAssociation.modelRequired` becomes the base model at index 6, so changing
				// the body also changes the model.
				GameObject itemBasePrefab = Resources.Load("BodyEquipment/"+int.Parse(itemId.Split('_')[1])) as GameObject;
				itemIds[6] = itemBasePrefab.GetComponent<ModelAssociation> ().modelRequired;
			}
			else if (itemPart == "special") 
			{
				// A special item clears the six regular slots, their trials and the price menus
				// 0–6. The number of the special item is then written to index 6 below.
				itemIds[0] = 0;
				itemIds[1] = 0;
				itemIds[2] = 0;
				itemIds[3] = 0;
				itemIds[4] = 0;
				itemIds[5] = 0;
				ciTrying[0] = null;
				ciTrying[1] = null;
				ciTrying[2] = null;
				ciTrying[3] = null;
				ciTrying[4] = null;
				ciTrying[5] = null;
				tryingMenu[0].SetActive(false);
				tryingMenu[1].SetActive(false);
				tryingMenu[2].SetActive(false);
				tryingMenu[3].SetActive(false);
				tryingMenu[4].SetActive(false);
				tryingMenu[5].SetActive(false);
				tryingMenu[6].SetActive(false);
			}
			else if (itemId == "face_16") //Os bigodes são um caso especial que deve remover o adereço na cabeça (gambiarra)
			{
				// Putting on "face_16" clears the head slot and its trial, because the two cannot
				// be worn together.
				itemIds[4] = 0;
				ciTrying[4] = null;
				tryingMenu[0].SetActive(false);
			}
			else if (itemIds[1] == 16 && itemPart == "head" ) //Se estiver vestido com bigodes, e tenta usar um adereo na cabeça - remove bigodes
			{
				// The reverse case: a head item worn while face number 16 is set clears the face
				// slot.
				itemIds[1] = 0;
				ciTrying[1] = null;
			}

			// The slot index comes from the text before the underscore and the value from the text
			// after it. For example, "neck_7" sets `itemIds[5]` to 7.
			itemIds[(int)InventoryManager.StrToSlotId(itemId.Split('_')[0]) - 1] = int.Parse(itemId.Split('_')[1]);
			ciTrying[(int)InventoryManager.StrToSlotId(itemId.Split('_')[0])-1] = null;

			//calcula o preço para comprar o que resta
			bundlePriceCO = 0;
			bundlePriceGE = 0;

			// The same bundle recalculation runs after each change to `ciTrying`, so the shown
			// totals always match the tried slots.
			foreach (CatalogItem ci in ciTrying)
			{
				if (ci != null && ci.ItemId != null && ci.ItemId != string.Empty)
				{
					bundlePriceCO += (int)ci.VirtualCurrencyPrices.GetValueOrDefault("CO");
					bundlePriceGE += (int)ci.VirtualCurrencyPrices.GetValueOrDefault("GE");
				}
			}

			bundlePurchaseCoins.text = bundlePriceCO.ToString();
			bundlePurchaseGems.text = bundlePriceGE.ToString();

			// The buy panel is hidden only when both totals reach 0; it is never shown from this
			// method.
			if (bundlePriceCO == 0 && bundlePriceGE == 0)
			{
				buyPanel.SetActive(false);
			}
		}

		/// <summary>
		/// Builds one panel per catalog item that has a sprite. Each panel's buttons are wired by
		/// ownership: Remove for an equipped item, Wear for another owned item, and a try button
		/// with prices for an unowned one.
		/// </summary>
		protected void AddItemToDisplay(List<CatalogItem> ciList)
		{
			foreach (CatalogItem ci in ciList)
			{
				// Items without a matching sprite get no panel at all.
				if (equipments.ContainsKey(ci.ItemId) && equipments[ci.ItemId] != null)
				{
					GameObject newPanel = Instantiate(panel);
					ItemPanel itemPanel = newPanel.GetComponent<ItemPanel>();
					newPanel.transform.SetParent(itemContainer);
					newPanel.transform.localPosition = Vector3.zero;
					newPanel.transform.localScale = new Vector3(1, 1, 1);
					newPanel.SetActive(true);
					itemPanel.itemImage.sprite = equipments[ci.ItemId];

					// `CustomData` is JSON read into the two name fields, and the name shown
					// follows the current LeanLocalization language.
					var customData = ShowContent.CatalogItemCustomData.CreateFromJSON(ci.CustomData);

					if (LeanLocalization.CurrentLanguage == "Portuguese")
					{
						itemPanel.nameText.text = customData.portugueseName;
					}
					else
					{
						itemPanel.nameText.text = customData.englishName;
					}


					//Primeiro tenta usar
					if (BackendFacade.Instance.inventoryManager.HasItem(ci.ItemId))
					{
						// "Remove" is offered when the item is equipped and either nothing is
						// tried in its slot or the tried item is this same one. A different tried
						// item in the slot turns the button back into Wear.
						if (((ciTrying[(int)InventoryManager.StrToSlotId(ci.ItemId.Split('_')[0]) - 1] == null && BackendFacade.Instance.inventoryManager.IsItemEquipped(ci.ItemId)) ||
						    (ciTrying [(int)InventoryManager.StrToSlotId (ci.ItemId.Split ('_') [0]) - 1] != null && BackendFacade.Instance.inventoryManager.IsItemEquipped (ci.ItemId) && ciTrying [(int)InventoryManager.StrToSlotId (ci.ItemId.Split ('_') [0]) - 1].ItemId == ci.ItemId)))
						{
							if (LeanLocalization.CurrentLanguage == "Portuguese")
							{
								itemPanel.WearText.text = "Remover";
							}
							else
							{
								itemPanel.WearText.text = "Remove";
							}
							itemPanel.buttonTry.onClick.AddListener(() =>
							{

								// Unequips in the backend and zeroes the slot in the preview.
								BackendFacade.Instance.inventoryManager.UnequipItem(ci.ItemId);
								itemIds[(int)InventoryManager.StrToSlotId(ci.ItemId.Split('_')[0]) - 1] = 0;

								//se está removendo o corpo, remove o modelo base
								if ((int)InventoryManager.StrToSlotId(ci.ItemId.Split ('_') [0]) - 1 == 0) {
									itemIds [6] = 0;
								}

                                buttonJogar.SetActive(true);
                                buttonVoltar.SetActive(false);

								BackToMonkeyView();

								int itemCategory = (int)CustomItem.StrToCategory(ci.ItemClass);

								if (itemCategory == (int)CustomItem.Category.Masks || itemCategory == (int)CustomItem.Category.Glasses)
								{
									// Hides the price menus for the face or body categories, then
									// puts back the equipped face or body if a trial was active
									// there.
									tryingMenu[1].SetActive(false);
									tryingMenu[2].SetActive(false);

									//Retorna a vestir o que foi removido
									if (ciTrying[1] != null && ciTrying[1].ItemId != null && ciTrying[1].ItemId != string.Empty)
									{
										AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.face],false);
									}

								}
								else if (itemCategory == (int)CustomItem.Category.Outfits || itemCategory == (int)CustomItem.Category.Armor)
								{
									tryingMenu[3].SetActive(false);
									tryingMenu[4].SetActive(false);

									//Retorna a vestir o que foi removido
									if (ciTrying[0] != null && ciTrying[0].ItemId != null && ciTrying[0].ItemId != string.Empty)
									{
										AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.body],false);
									}

								}else if (itemCategory == (int)CustomItem.Category.Special) {
									//caso tenha removido um item especial, volta para o padrao
									foreach (GameObject obj in tryingMenu) {
										obj.SetActive (false);
									}
								}
								tryingMenu[7].SetActive(false);

								if (ciTrying[6] != null && ciTrying[6].ItemId != null && ciTrying[6].ItemId != string.Empty)
								{
									int j = int.Parse(ciTrying[6].ItemId.Split('_')[1]);

									// A special trial numbered above 2 is undone by putting the
									// six regular slots back from the equipped items.
									if (j>2)
									{
										Debug.Log(ciTrying[6]);
										AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.body],false);
										AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.face],false);
										AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.feet],false);
										AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.handle],false);
										AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.head],false);
										AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.neck],false);
									}
								}

								// The special trial is always dropped after a removal, whichever
								// branch ran.
								ciTrying[6] = null;

								//calcula o preço para comprar o que resta
								bundlePriceCO = 0;
								bundlePriceGE = 0;

								foreach (CatalogItem cci in ciTrying)
								{
									if (cci != null && cci.ItemId != null && cci.ItemId != string.Empty)
									{
										bundlePriceCO += (int)cci.VirtualCurrencyPrices.GetValueOrDefault("CO");
										bundlePriceGE += (int)cci.VirtualCurrencyPrices.GetValueOrDefault("GE");
									}
								}

								bundlePurchaseCoins.text = bundlePriceCO.ToString();
								bundlePurchaseGems.text = bundlePriceGE.ToString();

								if (bundlePriceCO == 0 && bundlePriceGE == 0)
								{
									buyPanel.SetActive(false);
								}

                                ShopManager.Instance.playerManager.gameObject.SetActive(true);
                                player.InstantiateModel(itemIds[6], itemIds);
                                player.animator.Play("ChangeCloth");
                                player.bodyAnimator.Play("ChangeCloth");

							});

						}
						else
						{
							if (LeanLocalization.CurrentLanguage == "Portuguese")
							{
								itemPanel.WearText.text = "Vestir";
							}
							else
							{
								itemPanel.WearText.text = "Wear";
							}
							// Owned items that are not worn get a blue Wear button. Its color
							// block is built from scratch, so the button's other color settings
							// start from defaults.
							ColorBlock cb = new ColorBlock();
							cb.normalColor = Color.blue;
							cb.highlightedColor = Color.blue;
							cb.pressedColor = new Color32(0, 0, 200, 255);
							cb.disabledColor = Color.blue;
							cb.colorMultiplier = 1;
							cb.fadeDuration = 0.1f;
							itemPanel.buttonUse.colors = cb;
							// Wear equips the item in the backend, updates the preview through
							// AssignItem, clears any trial in that slot and recalculates the
							// bundle.
							itemPanel.buttonUse.onClick.AddListener(() =>
							{
								BackendFacade.Instance.inventoryManager.EquipItem(ci.ItemId);
								AssignItem(ci.ItemId);

								player.gameObject.SetActive(true);
								player.InstantiateModel(itemIds[6], itemIds);
								player.animator.Play("ChangeCloth");
								player.bodyAnimator.Play("ChangeCloth");

								buttonJogar.SetActive(true);
								buttonVoltar.SetActive(false);

								ciTrying[(int)InventoryManager.StrToSlotId(ci.ItemId.Split('_')[0]) - 1] = null;

								//calcula o preço para comprar o que resta
								bundlePriceCO = 0;
								bundlePriceGE = 0;

								foreach (CatalogItem cci in ciTrying)
								{
									if (cci != null && cci.ItemId != null && cci.ItemId != string.Empty)
									{
										bundlePriceCO += (int)cci.VirtualCurrencyPrices.GetValueOrDefault("CO");
										bundlePriceGE += (int)cci.VirtualCurrencyPrices.GetValueOrDefault("GE");
									}
								}

								bundlePurchaseCoins.text = bundlePriceCO.ToString();
								bundlePurchaseGems.text = bundlePriceGE.ToString();

								if (bundlePriceCO == 0 && bundlePriceGE == 0)
								{
									buyPanel.SetActive(false);
								}
							});

							// For an owned item the try button also equips it. An active special
							// trial is first undone by putting back all regular slots.
							itemPanel.buttonTry.onClick.AddListener(() =>
							{
								//Caso esteja testando ativamente um itemespecial, precisamos resetar ele para usar o próximo
								if (ciTrying[6] != null && ciTrying[6].ItemId != null && ciTrying[6].ItemId != string.Empty)
								{
									AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.body],false);
									AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.face],false);
									AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.feet],false);
									AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.handle],false);
									AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.head],false);
									AssignItem(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.neck],false);
								}

								//Aplica o item atual
								BackendFacade.Instance.inventoryManager.EquipItem(ci.ItemId);
								AssignItem(ci.ItemId);

								player.gameObject.SetActive(true);
								player.InstantiateModel(itemIds[6], itemIds);
								player.animator.Play("ChangeCloth");
								player.bodyAnimator.Play("ChangeCloth");

								buttonJogar.SetActive(true);
								buttonVoltar.SetActive(false);

								ciTrying[(int)InventoryManager.StrToSlotId(ci.ItemId.Split('_')[0]) - 1] = null;

								//calcula o preço para comprar o que resta
								bundlePriceCO = 0;
								bundlePriceGE = 0;

								foreach (CatalogItem cci in ciTrying)
								{
									if (cci != null && cci.ItemId != null && cci.ItemId != string.Empty)
									{
										bundlePriceCO += (int)cci.VirtualCurrencyPrices.GetValueOrDefault("CO");
										bundlePriceGE += (int)cci.VirtualCurrencyPrices.GetValueOrDefault("GE");
									}
								}

								bundlePurchaseCoins.text = bundlePriceCO.ToString();
								bundlePurchaseGems.text = bundlePriceGE.ToString();

								if (bundlePriceCO == 0 && bundlePriceGE == 0)
								{
									buyPanel.SetActive(false);
								}

								int itemCategory = (int)CustomItem.StrToCategory(ci.ItemClass);

								//Remove os preços
								if (itemCategory == (int)CustomItem.Category.Masks || itemCategory == (int)CustomItem.Category.Glasses)
								{
									tryingMenu[1].SetActive(false);
									tryingMenu[2].SetActive(false);
								}
								else if (itemCategory == (int)CustomItem.Category.Outfits || itemCategory == (int)CustomItem.Category.Armor)
								{
									tryingMenu[3].SetActive(false);
									tryingMenu[4].SetActive(false);
								} else if (itemCategory == (int)CustomItem.Category.Special) 
								{
									foreach (GameObject obj in tryingMenu) {
										obj.SetActive (false);
									}
								}
								tryingMenu[7].SetActive(false);			
								BackToMonkeyView();
							});
						}
						// Both owned cases add BackToMonkeyView to `buttonUse`. In the Remove case
						// that is the button's only listener.
						itemPanel.buttonUse.gameObject.SetActive(true);
						itemPanel.buttonUse.onClick.AddListener(BackToMonkeyView);
					}
					else
					{

						// A currency button is shown only when the item has a price in that
						// currency.
						if (!ci.VirtualCurrencyPrices.ContainsKey("CO"))
						{
							itemPanel.buttonCoinBuy.gameObject.SetActive(false);
						}
						else
						{
							itemPanel.priceCoins.text = ci.VirtualCurrencyPrices["CO"] + "";
							itemPanel.buttonCoinBuy.gameObject.SetActive(true);
						}


						if (!ci.VirtualCurrencyPrices.ContainsKey("GE"))
						{
							itemPanel.buttonGemBuy.gameObject.SetActive(false);

						}
						else
						{
							itemPanel.priceGems.text = ci.VirtualCurrencyPrices["GE"] + "";
							itemPanel.buttonGemBuy.gameObject.SetActive(true);
						}

						// Trying an unowned item previews it without buying: it is recorded in
						// `ciTrying`, added to the bundle, and its own prices appear in the
						// category's price menu.
						itemPanel.buttonTry.onClick.AddListener(() =>
						{
                            if (!triedClothes)
                            {
                                triedClothes = true;
                                Analytics.CustomEvent("TriedClothes");
                            }

							// AssignItem clears the slot's trial, so the item is stored in
							// `ciTrying` only after this call.
							AssignItem(ci.ItemId);

							//Adiciona ao vetor de itens que estou testando para liberar depois o teste
							ciTrying[(int)InventoryManager.StrToSlotId(ci.ItemId.Split('_')[0])-1] = ci;

							//para os casos de apenas 1 celula
							int itemCategory = (int)CustomItem.StrToCategory(ci.ItemClass);
							GameObject priceMenu;

							//calcula o preço para comprar o que resta
							bundlePriceCO = 0;
							bundlePriceGE = 0;

							foreach (CatalogItem cci in ciTrying)
							{
								if (cci != null && cci.ItemId != null && cci.ItemId != string.Empty)
								{
									bundlePriceCO += (int)cci.VirtualCurrencyPrices.GetValueOrDefault("CO");
									bundlePriceGE += (int)cci.VirtualCurrencyPrices.GetValueOrDefault("GE");
								}


							}

							//Fecha os menus de preços atuais
							if (itemCategory == (int)CustomItem.Category.Masks || itemCategory == (int)CustomItem.Category.Glasses)
							{
								tryingMenu[1].SetActive(false);
								tryingMenu[2].SetActive(false);
							}
							else if (itemCategory == (int)CustomItem.Category.Outfits || itemCategory == (int)CustomItem.Category.Armor)
							{
								tryingMenu[3].SetActive(false);
								tryingMenu[4].SetActive(false);
							} else if (itemCategory == (int)CustomItem.Category.Special) {
								foreach (GameObject obj in tryingMenu) {
									obj.SetActive (false);
								}
							}

							tryingMenu[7].SetActive(false);

							// The price menu is picked by the category's enum value, so
							// `tryingMenu` needs an entry for every category value as well as
							// index 7.
							priceMenu = tryingMenu[itemCategory];

							priceMenu.SetActive(true);
							// Child 0 of the menu shows the coin price and child 1 the gem price,
							// each 0 when the item has no price in that currency.
							priceMenu.transform.GetChild(0).GetComponentInChildren<Text>().text = ci.VirtualCurrencyPrices.GetValueOrDefault("CO").ToString();
							priceMenu.transform.GetChild(1).GetComponentInChildren<Text>().text = ci.VirtualCurrencyPrices.GetValueOrDefault("GE").ToString();

							bundlePurchaseCoins.text = bundlePriceCO.ToString();
							bundlePurchaseGems.text = bundlePriceGE.ToString();

							// The buy panel opens with the totals for every tried item, not only
							// this one.
							buyPanel.SetActive(true);

							player.gameObject.SetActive(true);
							player.InstantiateModel(itemIds[6], itemIds);
							player.animator.Play("ChangeCloth");
							player.bodyAnimator.Play("ChangeCloth");

							buttonJogar.SetActive(true);
							buttonVoltar.SetActive(false);

							//voltar para o shop
							RotationButtons.SetActive(true);
							contentViewer.SetActive(false);
						});
					}
				}
			}
		}

		#region CatalogItemCustomData
		//estrutura de customData para json
		[System.Serializable]
		public class CatalogItemCustomData
		{
			/// <summary>
			/// JsonUtility fills fields by exact name, so the CustomData keys must be
			/// "portugueseName" and "englishName".
			/// </summary>
			public string portugueseName;
			public string englishName;

			public static CatalogItemCustomData CreateFromJSON(string jsonString)
			{
				// Keys not present in the JSON leave their field null.
				return JsonUtility.FromJson<CatalogItemCustomData>(jsonString);
			}
		}
		#endregion
		#endregion
	}
}
