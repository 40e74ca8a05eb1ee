/*
 * Runs the game without the Unity editor, driven by a text script of commands read from a file or
 * standard input. Main parses the arguments, then Game.Setup resets Engine, fakes a handheld
 * 720x1280 device, restores the game's statics and registers prefabs and the four scene builders.
 * Only after that can scene 0 load. Game.Run feeds each line to Do, which tokenizes it and
 * dispatches on the command name and argument count. Most commands advance time only through
 * Engine.Frame, and each loop stops as soon as Engine reports a quit request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// dotnet run --project host -- [script] [--platform NAME] [--data DIR] [--seed N]
public static class Program
{
    public static int Main(string[] args)
    {
        // Defaults: data directory "data", the Android platform, and no seed.
        string script = null, data = "data";
        RuntimePlatform platform = RuntimePlatform.Android;
        int? seed = null;
        for (int i = 0; i < args.Length; i++) {
            // The next argument, or null at the end, so a flag with no value falls to the usage
            // error.
            string value = i + 1 < args.Length ? args[i + 1] : null;
            int n;
            // An unparsable platform name, like a bad seed or a missing data value, falls through
            // to the usage error below.
            if (args[i] == "--platform" && Enum.TryParse(value, out platform)) i++;
            else if (args[i] == "--data" && value != null) data = args[++i];
            else if (args[i] == "--seed" && int.TryParse(value, out n)) { seed = n; i++; }
            else if (!args[i].StartsWith("--") && script == null) script = args[i];
            else {
                Console.Error.WriteLine("usage: Host [script] [--platform NAME] [--data DIR] [--seed N]");
                // Exit code 2 marks bad arguments.
                return 2;
            }
        }
        // Setup must come first, because it registers the scene builders that LoadScene(0) runs.
        Game.Setup(data, platform, seed);
        Engine.LoadScene(0);
        // With no script, commands come from standard input until it ends.
        using (TextReader reader = script != null ? new StreamReader(script) : Console.In) Game.Run(reader);
        return 0;
    }
}

// Does Unity's part: the settings, the assets and scenes, and the script commands that stand for time passing and a player's hands.
public static class Game
{
    public static void Setup(string dataDir, RuntimePlatform platform, int? seed)
    {
        // Reset runs before everything else, because Register and the RegisterScene calls below
        // fill the engine it clears.
        Engine.Reset();
        Application.platform = platform;
        Application.persistentDataPath = dataDir;
        Application.temporaryCachePath = dataDir;
        Screen.width = 720;
        Screen.height = 1280;
        SystemInfo.deviceType = DeviceType.Handheld;
        // Without a seed, Random is not reseeded, so runs need not repeat.
        if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
        // A fresh start of the app: the game's own statics as at launch.
        MainGame.haveShownTitle = false;
        Constants.ClearPlayer();
        Constants.ClearMainGame();
        Prefabs.Register();
        Engine.RegisterScene(0, Scenes.Road);
        Engine.RegisterScene(1, Scenes.Chooser);
        Engine.RegisterScene(2, Scenes.NewCar);
        Engine.RegisterScene(3, Scenes.Coins);
    }

    // Runs commands until the script ends, a quit command or Application.Quit.
    public static void Run(TextReader script)
    {
        string line;
        while (!Engine.QuitRequested && (line = script.ReadLine()) != null)
            if (!Do(line)) break;
    }

    // Runs one command line; false after quit.
    public static bool Do(string commandLine)
    {
        var a = new List<string>();
        // A token is either quoted text, with the quotes removed, or a run of non-spaces, so
        // `click "Choose Car"` becomes ["click", "Choose Car"].
        foreach (Match m in Regex.Matches(commandLine, "\"([^\"]*)\"|(\\S+)")) a.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
        // Blank lines and lines starting with # do nothing and keep the script running.
        if (a.Count == 0 || a[0].StartsWith("#")) return true;
        int n;
        float x, y;
        // Commands are matched by name and argument count, e.g. "hold Space 30" becomes "hold/2";
        // a bad number or count reaches "unknown command".
        string command = a[0] + "/" + (a.Count - 1);
        if (command == "wait/1" && int.TryParse(a[1], out n)) Frames(n);
        else if (command == "key/1") {
            Engine.KeyDown(a[1]);
            Frames(1);
        } else if (command == "hold/2" && int.TryParse(a[2], out n)) {
            // The key goes down once, then is held for each of n frames; with n 0 nothing happens.
            if (n > 0) Engine.KeyDown(a[1]);
            for (int i = 0; i < n && !Engine.QuitRequested; i++) {
                Engine.KeyHeld(a[1]);
                Engine.Frame();
            }
        } else if (command == "click/1") Click(a[1]);
        else if (command == "tap/2" && float.TryParse(a[1], out x) && float.TryParse(a[2], out y)) {
            Engine.Tap(new Vector2(x, y));
            Frames(1);
        } else if (a[0] == "send" && (a.Count == 3 || a.Count == 4)) {
            GameObject go = GameObject.Find(a[1]);
            // GameObject.Find sees only active objects.
            if (go == null) Console.WriteLine("no active object named " + a[1]);
            else if (a.Count == 4) go.SendMessage(a[2], a[3]);
            else go.SendMessage(a[2]);
        } else if (command == "pause/0" || command == "resume/0") {
            // Each GameObject is told once, even when it has several behaviours, since SendMessage
            // already reaches every component on it.
            var told = new HashSet<GameObject>();
            foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                if (told.Add(mb.gameObject)) mb.gameObject.SendMessage("OnApplicationPause", a[0] == "pause", SendMessageOptions.DontRequireReceiver);
        } else if (command == "status/0") Console.WriteLine(Status());
        else if (command == "quit/0") return false;
        else Console.WriteLine("unknown command: " + commandLine.Trim());
        // Returns false once a command has requested quit, which ends Run.
        return !Engine.QuitRequested;
    }

    // One line: the scene, each active text as name=text, and the player's position.
    public static string Status()
    {
        var s = new StringBuilder("scene " + Application.loadedLevel);
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
            if (t.isActiveAndEnabled) s.Append(' ').Append(Quote(t.name)).Append('=').Append(t.text.Replace("\n", "\\n"));
        GameObject player = GameObject.Find("Player");
        if (player != null) s.Append(" Player=").Append(player.transform.position);
        return s.ToString();
    }

    /// <summary>
    /// Names with spaces are quoted the same way Do's tokenizer reads them.
    /// </summary>
    static string Quote(string name) { return name.Contains(" ") ? "\"" + name + "\"" : name; }

    static void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.QuitRequested; i++) Engine.Frame();
    }

    // As a finger would: in a frame (so after the scene's Start), only the button of an active object, and only while it is enabled.
    static void Click(string name)
    {
        // The frame comes first, so buttons shown by Start or the previous frame can be found.
        Engine.Frame();
        foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>())
            if (b.name == name && b.isActiveAndEnabled) {
                // Only the first matching enabled button is clicked.
                b.onClick.Invoke();
                return;
            }
        Console.WriteLine("no active button named " + name);
    }
}
