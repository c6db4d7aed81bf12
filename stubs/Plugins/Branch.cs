// Stands in for the Branch deep-link plugin (identity and short links): a small replacement written for
// this project, with no network: links are built from their inputs at once; the identity is kept in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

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
    // kept on the device, as Branch keeps it, until logout
    private static string IdentityFile => Path.Combine(Application.persistentDataPath, "branch-identity");

    public static void setIdentity(string userId)
    {
        File.WriteAllText(IdentityFile, userId);
    }

    public static void logout()
    {
        File.Delete(IdentityFile);
    }

    public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback)
    {
        // without an identity the link is credited to no one
        string identity = File.Exists(IdentityFile) ? File.ReadAllText(IdentityFile) : null;
        Dictionary<string, string> query = new Dictionary<string, string>
        {
            ["feature"] = linkProperties?.feature,
            ["channel"] = linkProperties?.channel,
            ["referrer"] = string.IsNullOrEmpty(identity) ? null : identity
        };
        foreach (KeyValuePair<string, string> pair in linkProperties?.controlParams ?? new Dictionary<string, string>())
        {
            query[pair.Key] = pair.Value;
        }
        string url = "https://solnevo.app.link/" + Uri.EscapeDataString(universalObject?.canonicalIdentifier ?? "") + "?"
            + string.Join("&", query.Where(p => p.Value != null).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        // The callback always runs before getShortURL returns and never gets an error, unlike
        // Branch, which calls back only after its network request.
        callback?.Invoke(url, null);
    }
}
