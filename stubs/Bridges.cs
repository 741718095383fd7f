// Stand-ins for the phone's native bridges, not their code. AlleTro.Bridge asks the phone about
// installed apps and opens links; LabCave.Bridge opens the store view. The host fills what the phone
// would answer and reads what was asked.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlleTro
{
    public static class Bridge
    {
        static readonly HashSet<string> listening = new HashSet<string>();

        /// <summary>The packages the phone has installed; the host fills it, empty by default.</summary>
        public static readonly HashSet<string> InstalledPackages = new HashSet<string>();

        /// <summary>Every link openUrl was asked to open, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static event Action<string, bool> OnPackageInstalled;

        public static void addEventListener(string eventName) { listening.Add(eventName); }
        public static void removeEventListener(string eventName) { listening.Remove(eventName); }

        /// <summary>Answers through OnPackageInstalled while PACKAGE_INSTALLED is listened to.</summary>
        public static void CheckIsPackageInstalled(string packageName)
        {
            if (listening.Contains("PACKAGE_INSTALLED")) OnPackageInstalled?.Invoke(packageName, InstalledPackages.Contains(packageName));
        }

        public static void openUrl(string url)
        {
            Debug.Log("AlleTro.Bridge.openUrl: " + url);
            OpenedUrls.Add(url);
        }
    }
}

namespace LabCave
{
    public static class Bridge
    {
        /// <summary>Every store id viewStoreProduct was asked to show, in order.</summary>
        public static readonly List<string> ViewedProducts = new List<string>();

        /// <summary>The host invokes it when the user closes the store view.</summary>
        public static Action OnProductViewDismissed;

        public static void viewStoreProduct(string productId)
        {
            Debug.Log("LabCave.Bridge.viewStoreProduct: " + productId);
            ViewedProducts.Add(productId);
        }
    }
}
