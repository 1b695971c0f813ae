using System;
using UnityEngine;

namespace TalroDor.SharingSystem
{
    public class VSSHARE : MonoBehaviour
    {
        public enum ShareType
        {
            Native,
            Facebook,
            Twitter
        }

        public static event Action<ShareType> ScreenshotShared;

        /// <summary>
        /// Called when a screenshot has been shared, with the way it went out.
        /// </summary>
        public void OnScreenshotShared(ShareType type)
        {
            ScreenshotShared?.Invoke(type);
        }
    }
}
