// The host example's command loop: reads one command a line from stdin and prints what it shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using InControl;
using UnityEngine;

namespace Example;

public static class Program
{
    /// <summary>
    /// Returns 2 on a bad command line and 0 once stdin ends; a failing command never ends the
    /// loop.
    /// </summary>
    public static int Main(string[] args)
    {
        bool squad = false;
        string home = "game";
        // Any unknown argument, or a trailing --home with no directory after it, prints the usage
        // line and exits with 2.
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--squad") squad = true;
            else if (args[i] == "--home" && i + 1 < args.Length) home = args[++i];
            else { Console.Error.WriteLine("usage: Example [--squad] [--home DIR]"); return 2; }
        }

        var host = new Host(home);
        host.Load(typeof(StickFightPlus.Plugin).Assembly);
        if (squad) host.Load(typeof(StickFightBuddy.Plugin).Assembly);
        host.Boot();
        // The booted game is stepped one frame before the first command is read.
        host.Frame();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Text from a '#' onward is dropped, so a line that is only a comment splits into no
            // words and is skipped.
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            // A null separator array splits on any whitespace, and RemoveEmptyEntries collapses
            // runs of it.
            var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            Console.WriteLine("> " + string.Join(" ", w));
            // Each command fails alone: the error line prints the inner exception's message when
            // there is one, else the exception's own.
            try { Run(host, w); }
            catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
        }
        return 0;
    }

    /// <summary>
    /// Invariant culture means "1.5" parses the same whatever the machine's locale is.
    /// </summary>
    static int I(string s) => int.Parse(s, CultureInfo.InvariantCulture);
    static float N(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static string Arg(string[] w, int i) => i < w.Length ? w[i] : throw new ArgumentException("'" + w[0] + "' needs more words");

    static void Run(Host host, string[] w)
    {
        switch (w[0])
        {
            case "join":
                var c = Arg(w, 1) == "pad" ? host.JoinPad() : Arg(w, 1) == "keyboard" ? host.JoinKeyboard()
                      : throw new ArgumentException("join keyboard|pad");
                host.Frame();
                Console.WriteLine(c ? "joined player " + c.playerID : "join refused");
                break;
            case "fight": host.Fight(); Console.WriteLine(GameManager.inFight ? "fighting" : "no fight"); break;
            case "wait": host.Wait(I(Arg(w, 1))); break;
            case "key":
                var keys = new List<KeyCode>();
                // Key names are matched case-insensitively; "key space a" holds Space and A
                // together.
                for (var i = 1; i < w.Length; i++) keys.Add(Enum.Parse<KeyCode>(w[i], true));
                host.Key(keys.ToArray());
                break;
            case "pad":
                // A leading '-' pushes a stick the other way (down or left).
                var buttons = new Dictionary<InputControlType, float>();
                // The player id is word 1, so controls start at word 2; "pad 2 Action1
                // -LeftStickY" sets Action1 to 1 and LeftStickY to -1.
                for (var i = 2; i < w.Length; i++) buttons[Enum.Parse<InputControlType>(w[i].TrimStart('-'), true)] = w[i].StartsWith('-') ? -1f : 1f;
                host.Pad(I(Arg(w, 1)), buttons);
                break;
            case "drop":
                // The optional point is given z first, then y; with only one of the two given, the
                // default point is used.
                var pu = host.Drop(I(Arg(w, 1)), w.Length > 3 ? new Vector3(0f, N(w[3]), N(w[2])) : null);
                Console.WriteLine(pu ? "dropped " + pu.name : "nothing dropped");
                break;
            case "grab":
                var got = host.Grab(I(Arg(w, 1)));
                // w[1] is safe to read here because Arg has already checked it.
                var held = host.Player(I(w[1])).GetComponent<Fighting>().weapon;
                Console.WriteLine((got != null ? "touched " + got : "no loose weapon") + ", holding " + (held ? held.name : "nothing"));
                break;
            case "attack": host.Attack(I(Arg(w, 1))); break;
            case "jump": host.Jump(I(Arg(w, 1))); break;
            case "aim": host.Aim(I(Arg(w, 1)), Arg(w, 2)); break;
            case "put": host.Put(I(Arg(w, 1)), N(Arg(w, 2)), N(Arg(w, 3))); break;
            case "hurt": host.Hurt(I(Arg(w, 1)), N(Arg(w, 2))); break;
            case "online": Host.Online = OnOff(w); break;
            case "typing": Host.Typing = OnOff(w); break;
            case "state": Console.WriteLine(host.State()); break;
            case "screen": Console.WriteLine(host.Screen()); break;
            // Arg only checks that there is a word; the rest are rejoined with single spaces, so
            // runs of spaces in the search text become one.
            case "objects": Arg(w, 1); Console.WriteLine(host.Objects(string.Join(" ", w, 1, w.Length - 1))); break;
            default: throw new ArgumentException("unknown command '" + w[0] + "'");
        }
    }

    static bool OnOff(string[] w) => Arg(w, 1) == "on" ? true : Arg(w, 1) == "off" ? false : throw new ArgumentException(w[0] + " on|off");
}
