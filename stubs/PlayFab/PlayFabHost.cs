// Stand-in for the PlayFab service behind the PlayFab Unity SDK: an in-memory title (accounts, catalog, stores) that
// PlayFabClientAPI works on, and the host's small API to fill the title, reach the service or not (or leave calls unanswered), and look into accounts.
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabHost
    {
        public class Account
        {
            public string PlayFabId, CustomId, FacebookId, PhotonToken;
            public readonly Dictionary<string, int> Currencies = new Dictionary<string, int> { { "CO", 0 }, { "GE", 0 } };
            public readonly List<string> Inventory = new List<string>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public readonly Dictionary<string, int> Statistics = new Dictionary<string, int>();
            internal readonly HashSet<string> PrivateKeys = new HashSet<string>();
        }

        public static bool Reachable = true, Answering = true;
        internal static Account Current;
        internal static readonly List<Account> Accounts = new List<Account>();
        internal static readonly List<CatalogItem> Catalog = new List<CatalogItem>();
        internal static readonly Dictionary<string, List<StoreItem>> Stores = new Dictionary<string, List<StoreItem>>();

        static PlayFabHost()
        {
            Engine.Resetting += () =>
            {
                Reachable = Answering = true;
                Current = null;
                Accounts.Clear();
                Catalog.Clear();
                Stores.Clear();
            };
        }

        public static Account LoggedIn
        {
            get { return Current; }
        }

        public static Account Find(string playFabId)
        {
            return Accounts.Find(a => a.PlayFabId == playFabId);
        }

        public static Account CreateAccount(string customId)
        {
            // Ids are the account count plus one in sixteen upper-case hex digits, so the second
            // account created gets 0000000000000002.
            var account = new Account { PlayFabId = (Accounts.Count + 1).ToString("X16"), CustomId = customId };
            account.PhotonToken = "photon-" + account.PlayFabId + "-" + System.Guid.NewGuid().ToString("N");
            Accounts.Add(account);
            return account;
        }

        public static void AddCatalogItem(CatalogItem item)
        {
            Catalog.RemoveAll(c => c.ItemId == item.ItemId);
            Catalog.Add(Copy(item));
        }

        public static void SetStorePrice(string storeId, string itemId, string currency, uint price)
        {
            if (Item(itemId) == null)
            {
                throw new System.ArgumentException("no catalog item " + itemId);
            }
            List<StoreItem> store;
            if (!Stores.TryGetValue(storeId, out store))
            {
                Stores[storeId] = store = new List<StoreItem>();
            }
            var storeItem = store.Find(s => s.ItemId == itemId);
            if (storeItem == null)
            {
                store.Add(storeItem = new StoreItem { ItemId = itemId, VirtualCurrencyPrices = new Dictionary<string, uint>() });
            }
            storeItem.VirtualCurrencyPrices[currency] = price;
        }

        internal static CatalogItem Item(string itemId)
        {
            return Catalog.Find(c => c.ItemId == itemId);
        }

        internal static CatalogItem Copy(CatalogItem item)
        {
            return new CatalogItem
            {
                ItemId = item.ItemId,
                ItemClass = item.ItemClass,
                CustomData = item.CustomData,
                VirtualCurrencyPrices = new Dictionary<string, uint>(item.VirtualCurrencyPrices ?? new Dictionary<string, uint>())
            };
        }
    }
}
