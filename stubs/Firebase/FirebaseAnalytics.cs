// Plain stand-in for Firebase Analytics: each event is written as one line on standard output.
using System;
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly string Value;

        /// <summary>
        /// Only string values here; Firebase's Parameter also takes long and double values.
        /// </summary>
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            LogEvent(name, new Parameter[0]);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Console.WriteLine("Firebase: " + name + string.Concat(parameters.Select(p => " " + p.Name + "=" + p.Value)));
        }
    }
}
