// A plain stand-in for Unity Ads: it shows no real ad and reports every ad as watched.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady() => true;

        public static void Show(ShowOptions showOptions)
        {
            Show(null, showOptions);
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            showOptions?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
