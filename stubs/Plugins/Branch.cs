// Stands in for the Branch deep-link plugin (identity and short links): a small replacement written for
// this project, with no network: links are built from their inputs at once.
using System;
using System.Collections.Generic;
using System.Linq;

public delegate void BranchCallbackWithUrl(string url, string error);

public class BranchUniversalObject
{
    public string canonicalIdentifier;
    public string title;
    public string contentDescription;
}

public class BranchLinkProperties
{
    public string feature;
    public string channel;
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();
}

public static class Branch
{
    private static string identity;

    public static void setIdentity(string userId)
    {
        identity = userId;
    }

    public static void logout()
    {
        identity = null;
    }

    public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback)
    {
        if (string.IsNullOrEmpty(identity))
        {
            callback?.Invoke(null, "Branch identity is not set");
            return;
        }
        Dictionary<string, string> query = new Dictionary<string, string>
        {
            ["feature"] = linkProperties?.feature,
            ["channel"] = linkProperties?.channel,
            ["referrer"] = identity
        };
        foreach (KeyValuePair<string, string> pair in linkProperties?.controlParams ?? new Dictionary<string, string>())
        {
            query[pair.Key] = pair.Value;
        }
        string url = "https://solnevo.app.link/" + Uri.EscapeDataString(universalObject?.canonicalIdentifier ?? "") + "?"
            + string.Join("&", query.Where(p => p.Value != null).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        callback?.Invoke(url, null);
    }
}
