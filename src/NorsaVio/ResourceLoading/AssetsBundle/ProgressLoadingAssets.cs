/*
 * Static relay for loading progress: loaders post status text and the final success through these
 * methods, and any subscribers to the events receive them. With no subscribers, each call does
 * nothing.
 */
using System;
using UnityEngine;

namespace NorsaVio.ResourceLoading.AssetsBundle
{
    public static class ProgressLoadingAssets
    {
        #region Static Events
        public static event Action OnSuccess;
        public static event Action<string> OnUpdateStatus;
        #endregion

        #region Methods
        public static void Success()
        {
            OnSuccess?.Invoke();
        }

        public static void UpdateStatus(string message)
        {
            OnUpdateStatus?.Invoke(message);
        }
        #endregion
    }
}
