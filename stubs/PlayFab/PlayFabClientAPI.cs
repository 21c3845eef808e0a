// Stand-in for the PlayFab Unity SDK's PlayFabClientAPI and PlayFabError: every call is worked out by the in-memory title
// (PlayFabHost) and answered, with its result or an error, on a later frame of the engine loop, never at once.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;
using Host = PlayFab.PlayFabHost;

namespace PlayFab
{
    /// <summary>
    /// Runs each public call through Answer, which on a later engine frame checks reachability and
    /// login, then runs the call's work against PlayFabHost and turns a thrown Failure into the
    /// fail callback with its PlayFabError. Only the error codes that this work raises exist here,
    /// numbered from zero, so their integer values differ from the SDK's.
    /// </summary>
    public enum PlayFabErrorCode
    {
        ServiceUnavailable, NotAuthenticated, InvalidParams, AccountNotFound, InvalidFacebookToken, LinkedAccountAlreadyClaimed,
        AccountAlreadyLinked, ItemNotFound, StoreNotFound, WrongPrice, InsufficientFunds
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public string ErrorDetails;

        public string GenerateErrorReport()
        {
            return Error + ": " + ErrorMessage + (string.IsNullOrEmpty(ErrorDetails) ? "" : "\n" + ErrorDetails);
        }
    }

    public static class PlayFabClientAPI
    {
        class Failure : Exception
        {
            public readonly PlayFabError Error;

            public Failure(PlayFabErrorCode code, string message, string details)
            {
                Error = new PlayFabError { Error = code, ErrorMessage = message, ErrorDetails = details };
            }
        }

        static Host.Account Me
        {
            get { return Host.Current; }
        }

        static void Check(bool condition, PlayFabErrorCode code, string message, string details = null)
        {
            if (!condition)
            {
                throw new Failure(code, message, details);
            }
        }

        /// <summary>
        /// When Host.Answering is off, the call is dropped and neither callback ever runs, whereas
        /// the SDK always answers with a result or an error. A call made while logged out fails
        /// here through the fail callback with NotAuthenticated, whereas the SDK throws at once
        /// from the calling method.
        /// </summary>
        static void Answer<T>(bool needsLogin, Func<T> work, Action<T> done, Action<PlayFabError> fail)
        {
            if (!Host.Answering)
            {
                return;
            }
            Engine.Later(() =>
            {
                T result;
                try
                {
                    Check(Host.Reachable, PlayFabErrorCode.ServiceUnavailable, "Could not reach the PlayFab service");
                    Check(!needsLogin || Me != null, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                    result = work();
                }
                catch (Failure failure)
                {
                    fail?.Invoke(failure.Error);
                    return;
                }
                done?.Invoke(result);
            });
        }

        static string FacebookUser(string accessToken)
        {
            string userId = Facebook.Unity.FB.UserIdOfToken(accessToken);
            Check(userId != null, PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token", "AccessToken: " + accessToken);
            return userId;
        }

        static string Currency(string code)
        {
            Check(code != null && Me.Currencies.ContainsKey(code), PlayFabErrorCode.InvalidParams, "Unknown virtual currency", "VirtualCurrency: " + code);
            return code;
        }

        static bool Costs(Dictionary<string, uint> prices, string code, int price)
        {
            uint listed;
            return prices.TryGetValue(code, out listed) && listed == price;
        }

        public static bool IsClientLoggedIn()
        {
            return Me != null;
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> done, Action<PlayFabError> fail)
        {
            Answer(false, () =>
            {
                Check(!string.IsNullOrEmpty(request.CustomId), PlayFabErrorCode.InvalidParams, "Invalid input parameters", "CustomId is required");
                var account = Host.Accounts.Find(a => a.CustomId == request.CustomId);
                if (account == null)
                {
                    Check(request.CreateAccount, PlayFabErrorCode.AccountNotFound, "User not found");
                    account = Host.CreateAccount(request.CustomId);
                }
                Host.Current = account;
                return new LoginResult { PlayFabId = account.PlayFabId };
            }, done, fail);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> done, Action<PlayFabError> fail)
        {
            Answer(false, () =>
            {
                string facebookId = FacebookUser(request.AccessToken);
                var account = Host.Accounts.Find(a => a.FacebookId == facebookId);
                if (account == null)
                {
                    Check(request.CreateAccount, PlayFabErrorCode.AccountNotFound, "User not found");
                    account = Host.CreateAccount(null);
                    account.FacebookId = facebookId;
                }
                Host.Current = account;
                return new LoginResult { PlayFabId = account.PlayFabId };
            }, done, fail);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () =>
            {
                string facebookId = FacebookUser(request.AccessToken);
                Check(Me.FacebookId == null || Me.FacebookId == facebookId, PlayFabErrorCode.AccountAlreadyLinked, "This account is already linked to another Facebook user");
                var other = Host.Accounts.Find(a => a.FacebookId == facebookId && a != Me);
                if (other != null)
                {
                    Check(request.ForceLink, PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This Facebook user is already linked to another account");
                    other.FacebookId = null;
                }
                Me.FacebookId = facebookId;
                return new LinkFacebookAccountResult();
            }, done, fail);
        }

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () => new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = Me.PhotonToken }, done, fail);
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () => new GetUserInventoryResult
            {
                Inventory = Me.Inventory.Select(id => new ItemInstance { ItemId = id }).ToList(),
                VirtualCurrency = new Dictionary<string, int>(Me.Currencies)
            }, done, fail);
        }

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () =>
            {
                string code = Currency(request.VirtualCurrency);
                Check(request.Amount >= 0, PlayFabErrorCode.InvalidParams, "Invalid input parameters", "Amount must not be negative");
                Me.Currencies[code] += request.Amount;
                return new ModifyUserVirtualCurrencyResult();
            }, done, fail);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () =>
            {
                var account = string.IsNullOrEmpty(request.PlayFabId) ? Me : Host.Find(request.PlayFabId);
                Check(account != null, PlayFabErrorCode.AccountNotFound, "User not found", "PlayFabId: " + request.PlayFabId);
                return new GetUserDataResult
                {
                    Data = account.Data
                        .Where(d => (account == Me || !account.PrivateKeys.Contains(d.Key)) && (request.Keys == null || request.Keys.Contains(d.Key)))
                        .ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value })
                };
            }, done, fail);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () =>
            {
                Check(request.Data != null, PlayFabErrorCode.InvalidParams, "Invalid input parameters", "Data is required");
                foreach (var entry in request.Data)
                {
                    Me.PrivateKeys.Remove(entry.Key);
                    if (entry.Value == null)
                    {
                        Me.Data.Remove(entry.Key);
                        continue;
                    }
                    Me.Data[entry.Key] = entry.Value;
                    if (request.Permission != UserDataPermission.Public)
                    {
                        Me.PrivateKeys.Add(entry.Key);
                    }
                }
                return new UpdateUserDataResult();
            }, done, fail);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () => new GetPlayerStatisticsResult
            {
                Statistics = (request.StatisticNames ?? Me.Statistics.Keys.ToList()).Distinct().Where(Me.Statistics.ContainsKey)
                    .Select(name => new StatisticValue { StatisticName = name, Value = Me.Statistics[name] }).ToList()
            }, done, fail);
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () =>
            {
                Check(request.Statistics != null && request.Statistics.All(s => !string.IsNullOrEmpty(s.StatisticName)),
                    PlayFabErrorCode.InvalidParams, "Invalid input parameters", "Statistics need names");
                foreach (var statistic in request.Statistics)
                {
                    Me.Statistics[statistic.StatisticName] = statistic.Value;
                }
                return new UpdatePlayerStatisticsResult();
            }, done, fail);
        }

        /// <summary>
        /// CatalogVersion is ignored and the one host catalog is returned; PlayFab serves the named
        /// catalog version, or the title's primary catalog when the version is null.
        /// </summary>
        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () => new GetCatalogItemsResult { Catalog = Host.Catalog.Select(Host.Copy).ToList() }, done, fail);
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () =>
            {
                List<StoreItem> store = null;
                Check(request.StoreId != null && Host.Stores.TryGetValue(request.StoreId, out store), PlayFabErrorCode.StoreNotFound, "Store not found", "StoreId: " + request.StoreId);
                return new GetStoreItemsResult
                {
                    Store = store.Select(s =>
                    {
                        var prices = Host.Copy(Host.Item(s.ItemId)).VirtualCurrencyPrices;
                        foreach (var price in s.VirtualCurrencyPrices)
                        {
                            prices[price.Key] = price.Value;
                        }
                        return new StoreItem { ItemId = s.ItemId, VirtualCurrencyPrices = prices };
                    }).ToList()
                };
            }, done, fail);
        }

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () =>
            {
                var item = Host.Item(request.ItemId);
                Check(item != null, PlayFabErrorCode.ItemNotFound, "Item not found in the catalog", "ItemId: " + request.ItemId);
                string code = Currency(request.VirtualCurrency);
                // Without a StoreId, a price listed in any store also passes here; PlayFab checks
                // a purchase against the catalog price unless the request names a store, and then
                // against that store's price.
                bool priced = Costs(item.VirtualCurrencyPrices, code, request.Price)
                    || Host.Stores.Values.Any(store => store.Any(s => s.ItemId == item.ItemId && Costs(s.VirtualCurrencyPrices, code, request.Price)));
                Check(priced, PlayFabErrorCode.WrongPrice, "The price doesn't match the item's price", code + " " + request.Price);
                Check(Me.Currencies[code] >= request.Price, PlayFabErrorCode.InsufficientFunds, "Insufficient funds", code + " " + Me.Currencies[code] + " < " + request.Price);
                Me.Currencies[code] -= request.Price;
                Me.Inventory.Add(item.ItemId);
                return new PurchaseItemResult { Items = new List<ItemInstance> { new ItemInstance { ItemId = item.ItemId } } };
            }, done, fail);
        }

        static List<PlayerLeaderboardEntry> Ranking(string statistic)
        {
            Check(!string.IsNullOrEmpty(statistic), PlayFabErrorCode.InvalidParams, "Invalid input parameters", "StatisticName is required");
            return Host.Accounts.Where(a => a.Statistics.ContainsKey(statistic)).OrderByDescending(a => a.Statistics[statistic])
                .Select((a, i) => new PlayerLeaderboardEntry { Position = i, StatValue = a.Statistics[statistic], PlayFabId = a.PlayFabId }).ToList();
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () => new GetLeaderboardResult { Leaderboard = Ranking(request.StatisticName).Take(request.MaxResultsCount ?? 10).ToList() },
                done, fail);
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> done, Action<PlayFabError> fail)
        {
            Answer(true, () =>
            {
                var ranking = Ranking(request.StatisticName);
                int count = request.MaxResultsCount ?? 10;
                int own = ranking.FindIndex(e => e.PlayFabId == Me.PlayFabId);
                int start = Math.Max(0, Math.Min(own - count / 2, ranking.Count - count));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = ranking.Skip(start).Take(count).ToList() };
            }, done, fail);
        }
    }
}
