// Stands in for the Facebook SDK for Unity (FB sign-in and link sharing): a small replacement written for
// this project, with no network: signing in always succeeds with a generated token.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        AccessToken AccessToken { get; }
    }

    public interface IShareResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }

        public string UserId { get; }
    }

    internal class Result : ILoginResult, IShareResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
            }
            byte[] id = SHA256.HashData(Encoding.UTF8.GetBytes("facebook:" + SystemInfo.deviceUniqueIdentifier));
            string userId = "10" + (BitConverter.ToUInt64(id, 0) % 10000000000000UL).ToString("D13");
            // a new token at each sign-in; it carries its user's id, so that a server can tell whose it is
            AccessToken token = new AccessToken("EAA" + userId + "Z" + Convert.ToHexString(RandomNumberGenerator.GetBytes(40)), userId);
            AccessToken.CurrentAccessToken = token;
            IsLoggedIn = true;
            Dictionary<string, object> raw = new Dictionary<string, object>
            {
                { "access_token", token.TokenString },
                { "user_id", token.UserId },
                { "granted_permissions", permissions == null ? "" : string.Join(",", permissions) },
                { "callback_id", "1" }
            };
            callback?.Invoke(new Result { RawResult = Json.Serialize(raw), AccessToken = token });
        }

        /// <summary>
        /// The link, title, description and photo are ignored here and no dialog opens, whereas the
        /// Facebook SDK shows a share dialog built from them.
        /// </summary>
        public static void ShareLink(Uri contentURL, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            string postId = (IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : "0") + "_" + RandomNumberGenerator.GetInt32(int.MaxValue);
            Dictionary<string, object> raw = new Dictionary<string, object> { { "postId", postId }, { "callback_id", "2" } };
            callback?.Invoke(new Result { RawResult = Json.Serialize(raw) });
        }
    }
}
