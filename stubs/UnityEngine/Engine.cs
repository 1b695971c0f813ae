// Plain stand-in for the Unity engine's time, log, device, colour and particle members.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// The real time of the last frame; the host sets it each frame.
        /// </summary>
        public static float unscaledDeltaTime { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public static class Random
    {
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class ParticleSystem : Component
    {
        public float time { get; set; }

        public bool isPaused { get; private set; }

        /// <summary>
        /// Moves the particles on by t seconds, from the start when restart is set, and leaves
        /// them paused.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            time = (restart ? 0 : time) + t;
            isPaused = true;
        }

        public void Play()
        {
            isPaused = false;
        }
    }
}
