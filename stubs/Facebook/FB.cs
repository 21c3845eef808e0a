// Stand-in for the Facebook SDK for Unity (Facebook.Unity): signs in the user the host sets (FB.HostUser, FB.HostUserName),
// answers the graph query GET "me?fields=..." with that user's id and name (as the Graph API, it refuses a POST there), and keeps
// the access token; a login without a host user is cancelled, with an error text unless HostCancelsSilently; answers come on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    internal class FBResult : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public static AccessToken CurrentAccessToken { get; internal set; }
    }

    public static class FB
    {
        public static AccessToken HostUser;
        public static string HostUserName;
        public static bool HostCancelsSilently;
        static string userName;
        static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        static FB()
        {
            Engine.Resetting += () =>
            {
                HostUser = null;
                HostUserName = userName = null;
                HostCancelsSilently = false;
                AccessToken.CurrentAccessToken = null;
                tokens.Clear();
            };
        }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(Action onInitComplete)
        {
            Engine.Later(() => onInitComplete?.Invoke());
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            Engine.Later(() =>
            {
                var result = new FBResult();
                if (HostUser == null)
                {
                    result.Cancelled = true;
                    result.Error = HostCancelsSilently ? null : "User cancelled login";
                    result.RawResult = "{\"cancelled\":true}";
                }
                else
                {
                    AccessToken.CurrentAccessToken = HostUser;
                    userName = HostUserName;
                    tokens[HostUser.TokenString] = HostUser.UserId;
                    result.RawResult = "{\"access_token\":\"" + HostUser.TokenString + "\"}";
                }
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
        {
            Engine.Later(() =>
            {
                var result = new FBResult();
                var user = AccessToken.CurrentAccessToken;
                string[] parts = query.Split('?');
                // Only the paths "me" and the user's own id are answered. The real Graph API
                // serves many other paths, but here any other path, or any method other than GET,
                // gets an error.
                if (user == null || method != HttpMethod.GET || (parts[0].Trim('/') != "me" && parts[0].Trim('/') != user.UserId))
                {
                    result.Error = user == null ? "An active access token is required" : "Unsupported " + method + " request: " + parts[0];
                    result.RawResult = "{\"error\":\"" + result.Error + "\"}";
                }
                else
                {
                    result.ResultDictionary["id"] = user.UserId;
                    // Only "id" and, when requested, "name" are filled. The real Graph API also
                    // returns other requested fields, such as email, which this stub leaves out.
                    string fields = parts.Length > 1 ? parts[1].Split('&').FirstOrDefault(p => p.StartsWith("fields=")) : null;
                    if (fields != null && fields.Substring(7).Split(',').Contains("name"))
                    {
                        result.ResultDictionary["name"] = userName;
                    }
                }
                callback?.Invoke(result);
            });
        }

        internal static string UserIdOfToken(string token)
        {
            string userId;
            return token != null && tokens.TryGetValue(token, out userId) ? userId : null;
        }
    }
}
