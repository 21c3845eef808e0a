// Stand-in for the PlayFab Unity SDK's client models (PlayFab.ClientModels): the requests and results the game sends and reads,
// with only the fields it uses.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// Plain field holders that PlayFabClientAPI fills or reads, with no logic of their own.
    /// </summary>
    public enum UserDataPermission { Private, Public }

    public class LoginWithCustomIDRequest { public string CustomId; public bool CreateAccount; }
    public class LoginWithFacebookRequest { public string AccessToken; public bool CreateAccount; }
    public class LoginResult { public string PlayFabId; }
    public class LinkFacebookAccountRequest { public string AccessToken; public bool ForceLink; }
    public class LinkFacebookAccountResult { }
    public class GetPhotonAuthenticationTokenRequest { public string PhotonApplicationId; }
    public class GetPhotonAuthenticationTokenResult { public string PhotonCustomAuthenticationToken; }

    public class ItemInstance { public string ItemId; }
    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }
    public class AddUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
    public class ModifyUserVirtualCurrencyResult { }

    public class UserDataRecord { public string Value; }
    public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public UserDataPermission? Permission; }
    public class UpdateUserDataResult { }

    public class StatisticValue { public string StatisticName; public int Value; }
    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class GetPlayerStatisticsRequest { public List<string> StatisticNames; }
    public class GetPlayerStatisticsResult { public List<StatisticValue> Statistics; }
    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }

    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string CustomData;
        /// <summary>
        /// Starts as an empty dictionary here, so it is not null on a new item; the SDK's models
        /// declare their fields without initializers, which leaves this null until a response fills
        /// it.
        /// </summary>
        public Dictionary<string, uint> VirtualCurrencyPrices = new Dictionary<string, uint>();
    }
    public class StoreItem { public string ItemId; public Dictionary<string, uint> VirtualCurrencyPrices; }
    public class GetCatalogItemsRequest { public string CatalogVersion; }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
    public class GetStoreItemsRequest { public string CatalogVersion; public string StoreId; }
    public class GetStoreItemsResult { public List<StoreItem> Store; }
    public class PurchaseItemRequest { public string CatalogVersion; public string ItemId; public int Price; public string VirtualCurrency; }
    public class PurchaseItemResult { public List<ItemInstance> Items; }

    public class PlayerLeaderboardEntry { public int Position; public int StatValue; public string PlayFabId; }
    public class GetLeaderboardRequest { public string StatisticName; public int? MaxResultsCount; }
    public class GetLeaderboardAroundPlayerRequest { public string StatisticName; public int? MaxResultsCount; }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }
}
