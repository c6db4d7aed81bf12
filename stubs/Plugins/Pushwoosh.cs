// Stands in for the Pushwoosh push-notification plugin (Pushwoosh.Instance.HWID): a small replacement
// written for this project.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Pushwoosh
{
    public static Pushwoosh Instance { get; } = new Pushwoosh();

    public string HWID
    {
        get
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("pushwoosh:" + SystemInfo.deviceUniqueIdentifier));
            return Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
        }
    }
}
