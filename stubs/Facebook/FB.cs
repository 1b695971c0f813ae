// Plain stand-in for the Facebook SDK's app events: each event is written as one line on standard output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        /// <summary>
        /// Nothing to connect to here: events are written as they come.
        /// </summary>
        public static void Init()
        {
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Console.WriteLine("Facebook: " + logEvent + string.Concat((parameters ?? new Dictionary<string, object>()).Select(p => " " + p.Key + "=" + p.Value)));
        }
    }
}
