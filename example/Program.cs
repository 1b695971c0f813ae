// The start: plays the engine's part for the game's scripts. It builds the scene, sends the
// engine's messages, and runs the commands typed on standard input, one frame after each.
using System.Globalization;
using Assets.GameEngine;
using Assets.GameEngine.Misc;
using Assets.TalroDor.SimpleIAP.Script;
using TalroDor.AA;
using TalroDor.SharingSystem;
using TalroDor.social;
using TalroDor.VSRATE;
using UnityEngine;
using UnityEngine.UI;

// Maps each object name to its script; Send walks these objects, and Tap looks a name up here.
var scripts = new Dictionary<string, MonoBehaviour>();
// A repeated name replaces the earlier entry, so the earlier object would stop getting messages
// and taps.
T Add<T>(string name) where T : MonoBehaviour, new()
{
    var script = new GameObject(name).AddComponent<T>();
    scripts[name] = script;
    return script;
}

Add<StatsManager>("Stats");
Add<CanvasManager>("Canvas");
Add<SkinManager>("Shop").VideoReward = 50;
Add<VSSHARE>("Share");
var rate = Add<StarsManager>("Rate");
// Each star gets an Image because PrintState reads its colour alpha; without one GetComponent
// gives null and PrintState throws.
rate.stars = Enumerable.Range(0, 5).Select(i => new GameObject("Star" + i)).ToArray();
foreach (GameObject star in rate.stars)
{
    star.AddComponent<Image>();
}
var effect = new GameObject("Effect");
var particles = effect.AddComponent<ParticleSystem>();
// The ParticleSystem is not registered itself, but it shares this object, so every message sent
// here reaches it too.
scripts["Effect"] = effect.AddComponent<UnscaledTimeParticle>();
StarsManager.onNewratingEvent += rating => Console.WriteLine("rating: " + rating);

void Send(string message)
{
    foreach (MonoBehaviour script in scripts.Values)
    {
        script.gameObject.SendMessage(message);
    }
}

void PrintState()
{
    Console.WriteLine($"coins: {Iap.GetCoinsBalance()}, spent: {Iap.GetCoinsSpent()}, skin: {Iap.GetCurrentSkin()}");
    foreach (Iap.SkinInfo skin in Iap.SkinInfos)
    {
        Console.WriteLine($"  {skin.Name}: {skin.CoinsPrice} coins, store {skin.IapPrice}{(Iap.OwnsSkin(skin.Name) ? ", owned" : "")}");
    }
    Console.WriteLine($"level unlocked: {Iap.LevelUnlocked}, last played: {Iap.LastLevelPlayed}");
    Console.WriteLine($"stars: {string.Join(" ", rate.stars.Select(star => star.GetComponent<Image>().color.a))}, particles: {particles.time:0.###} s{(particles.isPaused ? ", paused" : "")}");
}

void Tap(string[] words)
{
    // Expects "tap Object Method [value]"; Run only calls this with at least three words.
    if (!scripts.TryGetValue(words[1], out MonoBehaviour script))
    {
        Console.WriteLine("no object " + words[1]);
        return;
    }
    // Finds public methods only; a name with several overloads throws AmbiguousMatchException,
    // which the input loop prints.
    var method = script.GetType().GetMethod(words[2]);
    if (method == null)
    {
        Console.WriteLine($"no button {words[2]} on {words[1]}");
        return;
    }
    var parameter = method.GetParameters().FirstOrDefault();
    // No parameter or no fourth word gives null; an enum is parsed by name, so "tap Share
    // OnScreenshotShared Twitter" passes ShareType.Twitter, and "tap Canvas OnSoundOnOff false"
    // converts to bool false.
    object value = parameter == null || words.Length < 4 ? null
        : parameter.ParameterType.IsEnum ? Enum.Parse(parameter.ParameterType, words[3])
        : Convert.ChangeType(words[3], parameter.ParameterType, CultureInfo.InvariantCulture);
    // Goes through SendMessage, so a method of that name on any other component of the object runs
    // as well.
    script.gameObject.SendMessage(words[2], value);
}

void Run(string[] words)
{
    switch (words[0])
    {
        case "tap" when words.Length >= 3:
            Tap(words);
            break;
        case "coins":
            Iap.TopUpCoins(int.Parse(words[1]), true);
            Console.WriteLine("coins: " + Iap.GetCoinsBalance());
            break;
        case "skin":
            Console.WriteLine(Iap.SetSkin(words[1]) ? "skin: " + Iap.GetCurrentSkin() : words[1] + " is not owned");
            break;
        case "level":
            int level = int.Parse(words[1]);
            // Unlocked progress never goes down: with 5 unlocked, "level 3" keeps 5 unlocked and
            // records 3 as last played.
            Iap.LevelUnlocked = Math.Max(Iap.LevelUnlocked, level);
            Iap.LastLevelPlayed = level;
            Iap.SaveState();
            Console.WriteLine($"level unlocked: {Iap.LevelUnlocked}, last played: {Iap.LastLevelPlayed}");
            break;
        case "score":
            LeaderboardManager.ReportScore(GPGSIds.leaderboard_11, int.Parse(words[1]));
            break;
        case "achievements":
            LeaderboardManager.ShowAchievementsUI();
            break;
        case "timescale":
            // Invariant culture makes "0.5" parse the same on every locale; frames still advance
            // by unscaled time.
            Time.timeScale = float.Parse(words[1], CultureInfo.InvariantCulture);
            Console.WriteLine("time scale: " + Time.timeScale);
            break;
        case "state":
            PrintState();
            break;
        default:
            Console.WriteLine("unknown command: " + string.Join(" ", words));
            break;
    }
}

// Every object gets Awake and OnEnable before any Start, and the state is printed before
// CanvasManager's Start calls Iap.Start.
Send("Awake");
Send("OnEnable");
PrintState();
Send("Start");

string line;
while ((line = Console.ReadLine()) != null)
{
    // Empty entries are dropped, so repeated spaces do not shift the words and a blank line is
    // skipped.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    try
    {
        Run(words);
    }
    catch (Exception e)
    {
        // Reflection wraps an exception thrown inside a tapped method, so the inner one carries
        // the real message.
        Console.WriteLine($"{line}: {(e.InnerException ?? e).Message}");
    }
    // Each line, even a failed one, is followed by one frame of 1/60 s real time.
    Time.unscaledDeltaTime = 1f / 60;
    Send("Update");
}
// At end of input, OnDestroy lets CanvasManager stop Iap and SkinManager drop its PurchaseDone
// handler.
Send("OnDestroy");
