// Stand-in for Unity Ads (UnityEngine.Advertisements): showing an ad only says so.
using System;

namespace UnityEngine.Advertisements {
    /// <summary>
    /// Only prints, unlike Unity Ads, which displays a real ad.
    /// </summary>
    public static class Advertisement {
        public static void Show() => Console.WriteLine("Unity Ads: an ad is shown");
    }
}
