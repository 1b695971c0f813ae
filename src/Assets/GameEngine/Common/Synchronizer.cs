/*
 * Exposes the engine's unique device identifier as this game's device id.
 */
using UnityEngine;

namespace Assets.GameEngine.Common
{
    internal static class Synchronizer
    {
        public static string DeviceId => SystemInfo.deviceUniqueIdentifier;
    }
}
