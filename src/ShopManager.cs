/*
 * A scene singleton for the shop. Awake publishes the instance, Start shows the coins and gems
 * from the backend inventory, and AssembleMonkey dresses the shop's PlayerManager with the
 * equipped items.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Prototype
{
    public class ShopManager : MonoBehaviour
    {
        #region PUBLIC FIELDS
        public PlayerManager playerManager;
        public Text coinsText;
        public Text gemsText;
        #endregion

        private static ShopManager instance;
        public static ShopManager Instance
        {
            get
            {
                return instance;
            }
        }

        #region UNITY LIFETIME

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            UpdateInfo();
        }

        #endregion

        // Veste o macaco da loja com os itens equipados no inventário
        public void AssembleMonkey()
        {
            int[] itemIds = PlayerManagerBase.EquippedItemIds();
            Debug.Log("[ShopManager] Montando o macaco com os itens equipados.");
            // Element 6 is passed as the model id, the same slot RPCAssembleMonkey uses for the
            // equipment prefab, and the full array is passed along with it.
            playerManager.InstantiateModel(itemIds[6], itemIds);
        }

        // Mostra as moedas e gemas do jogador
        public void UpdateInfo()
        {
            // This only copies the values as they are now; it must be called again for the texts
            // to change.
            coinsText.text = BackendFacade.Instance.inventoryManager.Coins.ToString();
            gemsText.text = BackendFacade.Instance.inventoryManager.Gems.ToString();
        }
    }
}
