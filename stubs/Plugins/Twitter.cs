// Stands in for the Twitter sign-in plugin (Twitter.API): a small replacement written for this project,
// with no network: the request-token answer is computed from the consumer key and the time.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Twitter
{
    public static class API
    {
        private const string RequestTokenURL = "https://api.twitter.com/oauth/request_token";

        public static WWW WWWRequestToken(string consumerKey)
        {
            if (string.IsNullOrEmpty(consumerKey))
            {
                return new WWW(RequestTokenURL, "", "401 Unauthorized");
            }
            byte[] key = Encoding.UTF8.GetBytes(consumerKey);
            byte[] stamp = Encoding.UTF8.GetBytes(DateTime.UtcNow.Ticks.ToString());
            byte[] hash = HMACSHA256.HashData(key, stamp);
            string token = Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
            string secret = Convert.ToHexString(hash, 16, 16).ToLowerInvariant();
            string text = "oauth_token=" + token + "&oauth_token_secret=" + secret + "&oauth_callback_confirmed=true";
            return new WWW(RequestTokenURL, text, null);
        }
    }
}
