/*
 * Runs an automated check of the mod inside a live game. Start reads the flag file's text, waits
 * for the game's controller and game managers, tops up the fighter count, then runs exactly one
 * branch chosen by keywords in that text. It writes timestamped lines to a log and screenshots to
 * a folder under the BepInEx config directory. Keywords are tested with Contains in a fixed order:
 * perf, weapons, many, then the menu screenshots followed by either powers or the map sweep, so
 * text with several keywords runs only the first. Powers, Top and SquadOff serve the power trials.
 */
using System;
using System.Collections;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace StickFightPlus
{
// Test harness, switched on by config\plus-test.txt (a number as the first
// word raises the fighter count to it, eg "7 many"):
//   powers        -> try the powers on a bot, screenshotting
//   many          -> log the layer ignore pairs and every fighter, then
//                    screenshot the fight and again after it settles
//   weapons       -> log the pickups lying about, then give every gun in turn
//   perf          -> report frame rate, menu closed vs open
//   <map numbers> -> screenshot those maps, after the first word, eg "maps 15 16 17"
//   (anything else) screenshot the menus and every map
internal sealed class PlusTest : MonoBehaviour
{
    public static string Flag { get { return Path.Combine(BepInEx.Paths.ConfigPath, "plus-test.txt"); } }
    private static string Shots { get { return Path.Combine(BepInEx.Paths.ConfigPath, "plus-shots"); } }
    private static string LogFile { get { return Path.Combine(BepInEx.Paths.ConfigPath, "plus-test-log.txt"); } }
    /// <summary>
    /// Opens, appends and closes the file on every call, so earlier lines survive a crash; Start
    /// empties the file first so each run begins a fresh log.
    /// </summary>
    private static void Log(string s) { File.AppendAllText(LogFile, DateTime.Now.ToString("HH:mm:ss ") + s + "\r\n"); }

    private IEnumerator Start()
    {
        Directory.CreateDirectory(Shots);
        File.WriteAllText(LogFile, "");
        // File.ReadAllText throws if the flag file is missing, which ends this coroutine before
        // anything else runs.
        string what = File.ReadAllText(Flag).Trim();
        Log("test started: " + what);
        while (!ControllerHandler.Instance || !GameManager.Instance) yield return new WaitForSeconds(0.5f);
        yield return new WaitForSeconds(4f);
        ControllerHandler h = ControllerHandler.Instance;
        // TryParse writes 0 when the first word is not a number, overwriting the 2, so the next
        // line restores the minimum: "7 many" gives 7, while "many" gives 2.
        int want = 2; int.TryParse(what.Split(' ')[0], out want);
        if (want < 2) want = 2;
        // Makes up to four Bots(1) calls, stopping early once the count reaches the smaller of
        // want and 4; the n bound ends the loop even if a call adds nobody.
        for (int n = 0; n < 4 && h.players.Count < Mathf.Min(want, 4); n++)
        {
            Plugin.Instance.Bots(1); Log("fighters now " + h.players.Count);
            yield return new WaitForSeconds(0.7f);
        }
        // the rest are made the way the game makes them, right to the cap
        while (h.players.Count < Mathf.Min(want, PlusMorePlayers.Max))
        {
            // Calls the ControllerHandler's CreatePlayer through reflection with (null, false). A
            // null result breaks out, because otherwise the count would never grow and the while
            // would not end.
            Controller extra = AccessTools.Method(typeof(ControllerHandler), "CreatePlayer")
                .Invoke(h, new object[] { null, false }) as Controller;
            Log(extra ? "extra fighter id " + extra.playerID : "extra fighter REFUSED");
            if (!extra) break;
            yield return new WaitForSeconds(0.5f);
        }

        // Perf is checked first, so "perf many" runs only this branch.
        if (what.Contains("perf"))
        {
            PlusMaps.Play(PlusMaps.All[1]);
            yield return new WaitForSeconds(5f);
            for (int pass = 0; pass < 2; pass++)
            {
                Plugin.Instance.menu = pass == 1;
                // realtimeSinceStartup is unscaled time, so the 4-second window and the frame gaps
                // ignore Time.timeScale. For example, 240 frames in the window logs "60 fps", and
                // worst is the longest gap between two frames.
                int frames = 0; float t0 = Time.realtimeSinceStartup, worst = 0f, last = t0;
                while (Time.realtimeSinceStartup - t0 < 4f)
                {
                    yield return null; frames++;
                    float now = Time.realtimeSinceStartup;
                    worst = Mathf.Max(worst, now - last); last = now;
                }
                Log((pass == 1 ? "menu OPEN" : "menu closed") + ": " + (frames / 4f).ToString("0") +
                    " fps, slowest frame " + (worst * 1000).ToString("0") + " ms, fighters " + h.players.Count);
            }
            // Leaves the menu closed after the second pass opened it.
            Plugin.Instance.menu = false;
            Log("test done"); yield break;
        }

        if (what.Contains("weapons"))
        {
            // log every few seconds which pickups are lying about, then give one
            // of every gun to a living fighter and log what it ends up holding
            PlusMaps.Play(PlusMaps.All[1]);
            yield return new WaitForSeconds(4f);
            // The true argument includes inactive children; the logged count is -1 when the
            // fighter has no Weapons component.
            Weapons mine = h.players[0].GetComponentInChildren<Weapons>(true);
            Log("weapons on fighter 0: " + (mine ? mine.transform.childCount : -1));
            // Runs eight polls five seconds apart, labelled t=5s to t=40s.
            for (int poll = 0; poll < 8; poll++)
            {
                yield return new WaitForSeconds(5f);
                int n = 0, plus = 0; System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (WeaponPickUp w in FindObjectsOfType<WeaponPickUp>())
                {
                    if (!w) continue;
                    // Pickups under a Controller are being held rather than lying on the map, so
                    // they are skipped.
                    if (w.GetComponentInParent<Controller>()) continue; // in a fighter's hand
                    n++;
                    PlusPickup p = w.GetComponent<PlusPickup>();
                    if (p) plus++;
                    sb.Append(" " + w.id + (p ? "(P" + p.Power + ")" : ""));
                }
                Log("t=" + (poll * 5 + 5) + "s pickups " + n + ", PLUS " + plus + " ids:" + sb);
            }
            Application.CaptureScreenshot(Path.Combine(Shots, "w-1.png"));
            Controller bot = null;
            // Picks the first fighter that exists and is not dead; its SquadBrain stays disabled
            // for the rest of this branch.
            foreach (Controller c in h.players)
                if (c && !c.GetComponent<CharacterInformation>().isDead) { bot = c; break; }
            if (bot) SquadOff(bot, true);
            // Starts at 1, so weapon 0 is never given; the bot check stops the loop if the fighter
            // object has been destroyed.
            for (int i = 1; i < PlusWeapons.All.Length && bot; i++)
            {
                bool ok = false;
                string err = "";
                // Only Give is wrapped because C# forbids yield return inside a try that has a
                // catch. An exception is logged as err, and the loop goes on to the next gun.
                try { ok = PlusWeapons.Give(bot, i, true); }
                catch (Exception e) { err = e.Message; }
                yield return new WaitForSeconds(0.6f);
                Fighting f = bot.GetComponent<Fighting>();
                Log("dead=" + bot.GetComponent<CharacterInformation>().isDead + " give " + PlusWeapons.Def(i).Name + " -> " + ok +
                    " holding " + (f && f.weapon ? f.weapon.name : "nothing") + " " + err);
            }
            Application.CaptureScreenshot(Path.Combine(Shots, "w-2.png"));
            Log("test done"); yield break;
        }

        if (what.Contains("many"))
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("ignore pairs:");
            // Visits each unordered pair among layers 8 to 18 once, with b starting at a.
            for (int a = 8; a <= 18; a++)
                for (int b = a; b <= 18; b++)
                    if (Physics.GetIgnoreLayerCollision(a, b)) sb.Append(" " + a + "-" + b);
            Log(sb.ToString());
            // Appends to the same builder, so the second log line repeats the pairs and adds the
            // names of layers 8 to 31.
            for (int l = 8; l <= 31; l++) sb.Append(" " + l + "=" + LayerMask.LayerToName(l));
            Log(sb.ToString());
            PlusMaps.Play(PlusMaps.All[1]);
            yield return new WaitForSeconds(4f);
            foreach (Controller c in h.players)
            {
                Torso t = c.GetComponentInChildren<Torso>();
                // A fighter without a Torso is logged with layer -1 and position "?".
                Log("fighter id=" + c.playerID + " ai=" + c.isAI + " layer=" + (t ? t.gameObject.layer : -1) +
                    " pos=" + (t ? t.transform.position.ToString("0.0") : "?") +
                    " colour=" + c.GetComponent<CharacterInformation>().myMaterial.color);
            }
            Application.CaptureScreenshot(Path.Combine(Shots, "m-1.png"));
            yield return new WaitForSeconds(12f);
            int down = 0;
            // Counts the fighters marked dead after 12 more seconds.
            foreach (Controller c in h.players) if (c.GetComponent<CharacterInformation>().isDead) down++;
            Log("after 12s: " + down + " of " + h.players.Count + " knocked out");
            Application.CaptureScreenshot(Path.Combine(Shots, "m-2.png"));
            yield return new WaitForSeconds(1f);
            Log("test done");
            yield break;
        }
        // Reached only when none of perf, weapons or many matched.
        Plugin.Instance.menu = true; // open it
        yield return new WaitForSeconds(0.5f);
        Application.CaptureScreenshot(Path.Combine(Shots, "00-plus-menu.png"));
        yield return new WaitForSeconds(0.5f);
        Plugin.Instance.menu = false;
        yield return new WaitForSeconds(2f);
        Application.CaptureScreenshot(Path.Combine(Shots, "00-menu.png"));
        yield return new WaitForSeconds(1f);
        if (what.Contains("powers"))
        {
            yield return StartCoroutine(Powers());
            Log("test done");
            yield break;
        }
        string[] parts = what.Split(' ');
        for (int n = 0; n < PlusMaps.All.Count; n++)
        {
            // With extra words, only maps whose 1-based number appears after the first word are
            // played; IndexOf gives -1 when the number is absent and 0 when it is the first word,
            // and both are skipped. So "3 15" plays map 15 with three fighters, while "15" alone
            // has one word and plays every map.
            if (parts.Length > 1 && Array.IndexOf(parts, (n + 1).ToString()) < 1) continue;
            PlusMap m = PlusMaps.All[n];
            // A throwing Play is caught and logged so the sweep goes on; that map is still waited
            // on and screenshotted.
            bool ok = false; try { ok = PlusMaps.Play(m); } catch (Exception e) { Log("play " + m.Name + " FAILED: " + e); }
            Log("play " + m.Name + " -> " + ok);
            yield return new WaitForSeconds(3.5f); // settled-ish
            // File names take the form 15-Some_Map.png: a two-digit number, then the map name with
            // spaces replaced by underscores. The -b shot follows 2.5 seconds later.
            Application.CaptureScreenshot(Path.Combine(Shots, (n + 1).ToString("00") + "-" + m.Name.Replace(' ', '_') + ".png"));
            yield return new WaitForSeconds(2.5f); // shrink phase
            Application.CaptureScreenshot(Path.Combine(Shots, (n + 1).ToString("00") + "-" + m.Name.Replace(' ', '_') + "-b.png"));
            yield return new WaitForSeconds(0.5f);
        }
        Log("test done");
    }

    // The powers, tried on a bot, with a screenshot of each super jump.
    // Reads how high and how far it got, so a power can be seen to work.
    private float Top(Transform t, ref float best)
    {
        // Keeps a running maximum of the transform's height, updated in best through ref and also
        // returned.
        if (t.position.y > best) best = t.position.y;
        return best;
    }
    /// <summary>
    /// Uses the first AI fighter on map index 1. Two identical rounds measure torso rise for a
    /// normal jump and then with Super = 2. They also measure torso travel along z for a second of
    /// Move(1) and then with Super = 1, each after zeroing Ready and calling Use. Sums of
    /// Time.deltaTime make these windows run in game time.
    /// </summary>
    private IEnumerator Powers()
    {
        PlusMaps.Play(PlusMaps.All[1]);
        yield return new WaitForSeconds(4f);
        Controller bot = null;
        foreach (Controller c in ControllerHandler.Instance.players) if (c && c.isAI) { bot = c; break; }
        if (!bot) { Log("no bot"); yield break; }
        SquadOff(bot, true);
        PlusAbility ab = bot.GetComponent<PlusAbility>();
        ab.Style = 0;
        Transform torso = bot.GetComponentInChildren<Torso>().transform;
        for (int round = 0; round < 2; round++)
        {
            yield return new WaitForSeconds(1.5f);
            float y0 = torso.position.y, best = y0;
            bot.Jump(false, false);
            for (float t = 0; t < 1.5f; t += Time.deltaTime) { Top(torso, ref best); yield return null; }
            Log("normal jump height " + (best - y0).ToString("0.0"));
            yield return new WaitForSeconds(1.5f);
            y0 = torso.position.y; best = y0;
            ab.Super = 2; ab.Ready = 0f; ab.Use();
            for (float t = 0; t < 2f; t += Time.deltaTime) { Top(torso, ref best); yield return null; }
            Log("SUPER JUMP height " + (best - y0).ToString("0.0"));
            Application.CaptureScreenshot(Path.Combine(Shots, "p-jump" + round + ".png"));
            yield return new WaitForSeconds(2f);
            float z0 = torso.position.z, far = 0f;
            for (float t = 0; t < 1f; t += Time.deltaTime)
            { bot.Move(1f); far = Mathf.Max(far, Mathf.Abs(torso.position.z - z0)); yield return null; }
            Log("walk 1s distance " + far.ToString("0.0"));
            yield return new WaitForSeconds(1f);
            z0 = torso.position.z; far = 0f;
            ab.Super = 1; ab.Ready = 0f; ab.Use();
            for (float t = 0; t < 1f; t += Time.deltaTime)
            { far = Mathf.Max(far, Mathf.Abs(torso.position.z - z0)); yield return null; }
            Log("DASH distance " + far.ToString("0.0"));
        }
        // now let the bot fight on its own and count how often it uses its powers
        SquadOff(bot, false);
        // Clears the static counter so the 25-second count covers only this fight, with the AI
        // back on.
        PlusAbility.BotUses = 0;
        yield return new WaitForSeconds(25f);
        Log("bots used powers " + PlusAbility.BotUses + " times in 25s");
        Application.CaptureScreenshot(Path.Combine(Shots, "p-fight.png"));
    }
    // the AI layers off while we poke around, so the fight doesn't interfere
    private static void SquadOff(Controller c, bool off)
    {
        // Matches by type name, so no compile-time reference to that type is needed. Only
        // components on the controller's own object are touched, not those on children, and off =
        // false re-enables them.
        foreach (MonoBehaviour m in c.GetComponents<MonoBehaviour>())
            if (m.GetType().Name == "SquadBrain") m.enabled = !off;
    }
}
}
