using System.Reflection;
using Assets.GameEngine;
using Assets.TalroDor.SimpleIAP.Script;
using GooglePlayGames;
using Prime31;
using TalroDor.AA;
using TalroDor.SharingSystem;
using TalroDor.social;
using TalroDor.VSRATE;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The game and the stand-ins keep their state in statics, so each test starts from fresh
    /// statics and empty prefs, and reads what the game wrote to standard output.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// The static fields that change as the game runs, with the values they held before the
        /// first test.
        /// </summary>
        private static readonly (FieldInfo Field, object Value)[] InitialStatics = new[]
            {
                typeof(Iap), typeof(GoogleIABManager), typeof(LeaderboardManager), typeof(SkinManager), typeof(CanvasManager), typeof(VSSHARE),
                typeof(StarsManager), typeof(GoogleIAB), typeof(PlayGamesPlatform), typeof(Social), typeof(Time)
            }
            .SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(field => !field.IsInitOnly && !field.IsLiteral)
            .Select(field => (field, field.GetValue(null)))
            .ToArray();

        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _output = new StringWriter();

        protected GameTest()
        {
            Console.SetOut(_output);
            RestoreStatics(type => true);
            PlayerPrefs.DeleteAll();
            foreach (Iap.SkinInfo skin in Iap.SkinInfos)
            {
                skin.HasIapPrice = false;
                skin.IapPrice = "...";
            }
        }

        protected string Output => _output.ToString();

        /// <summary>
        /// Drops Iap's state and its billing subscriptions, as a new run of the game starts.
        /// </summary>
        protected static void DropIapState()
        {
            RestoreStatics(type => type == typeof(Iap) || type == typeof(GoogleIABManager));
        }

        /// <summary>
        /// A collection that a field started with is emptied, since the game and the stand-ins add
        /// to it in place.
        /// </summary>
        private static void RestoreStatics(Func<Type, bool> ofType)
        {
            foreach ((FieldInfo field, object value) in InitialStatics.Where(initial => ofType(initial.Field.DeclaringType)))
            {
                (value as System.Collections.IList)?.Clear();
                field.SetValue(null, value);
            }
        }

        public void Dispose()
        {
            Console.SetOut(_console);
        }
    }
}
