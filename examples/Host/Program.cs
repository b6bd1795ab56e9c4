// The host example: plays the mod loader's and the game's part around the plug-in, no more. It starts the stand-in
// world, loads the plug-ins as the loader does, spawns the local player, then turns each line of standard input into
// input and frames, printing what the game shows and the log after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the plug-in from a text script. After loading the plug-ins, starting the world and spawning
/// a player at the origin, Main reads standard input line by line. Run carries out each command on
/// the live game objects, then advances one or more fixed 1/30-second frames. A command's own
/// replies are written at once, while the game's on-screen messages and the Debug log build up and
/// are written by Flush. Flush runs once after start-up and once after every command. A command
/// that throws is reported with a "host:" prefix, and the next line is read as usual.
/// </summary>
static class Program
{
    /// <summary>
    /// Every frame advances the engine by this fixed step, so timings in the output depend only on
    /// how many frames a command runs, not on real time.
    /// </summary>
    const float FrameTime = 1f / 30f;
    /// <summary>
    /// Lines logged through Debug since the last Flush; Flush prints them and empties the list.
    /// </summary>
    static readonly List<string> Log = new List<string>();
    /// <summary>
    /// How many of MessageHud's shown messages have been printed already, so each one appears
    /// exactly once.
    /// </summary>
    static int _shown;

    static int Main(string[] args)
    {
        int at = Array.IndexOf(args, "--config");
        // With "--config dir" the .cfg files go to that folder, made absolute; otherwise, or when
        // the flag is the last argument, they go to BepInEx/config beside the executable. It must
        // be set before loading, because a plug-in's Config property builds its file path from it
        // on first use.
        Paths.ConfigPath = at >= 0 && at + 1 < args.Length ? Path.GetFullPath(args[at + 1]) : Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
        // Subscribed before the plug-ins load, so that log lines from their Awake are caught as
        // well.
        Debug.Logged += line => Log.Add(line);
        System.Console.WriteLine("Config folder: " + Paths.ConfigPath);

        // Jotunn's assembly is passed along with the plug-in, so LoadAll can order both by their
        // declared dependencies.
        Chainloader.LoadAll(typeof(Jotunn.Main).Assembly, Assembly.Load("ObleDor"));
        World.Start();
        Player player = World.SpawnPlayer(Vector3.zero);
        // One frame runs before the first command, and whatever it shows or logs is printed under
        // the start-up output.
        Frame();
        Flush();

        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without running a frame, so a
            // script can carry its own comments.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            System.Console.WriteLine("> " + line);
            // A failing command, such as one with a number that does not parse or a missing
            // argument, is reported and skipped; frames it ran before failing are not undone.
            try { Run(player, line); }
            catch (Exception e) { System.Console.WriteLine("host: " + e.Message); }
            Flush();
        }
        return 0;
    }

    static void Frame() => EngineLoop.Frame(FrameTime);

    static void Run(Player player, string line)
    {
        // The line is non-empty after trimming, so words[0] always exists and is the command; rest
        // keeps everything after it, inner spaces included, so a label or language with spaces
        // arrives whole.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "wait":
                // Seconds become whole frames, rounded up: "wait 0.05" is 1.5 frames and runs 2.
                int frames = (int)Math.Ceiling(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture) / FrameTime);
                for (int i = 0; i < frames; i++) Frame();
                break;
            case "click":
                // Only buttons in active hierarchies are searched, and the label must equal the
                // button's text exactly, case included.
                Button button = GUIManager.CustomGUIFront.GetComponentsInChildren<Button>(false).FirstOrDefault(b => Label(b) == rest);
                if (button == null) { System.Console.WriteLine("host: no active button \"" + rest + "\""); break; }
                button.onClick.Invoke();
                Frame();
                break;
            case "use":
                // Every MonoBehaviour in the scene that implements Interactable is a candidate,
                // and the one nearest the player wins, however far away it is.
                Interactable target = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).OfType<Interactable>()
                    .OrderBy(i => Vector3.Distance(((MonoBehaviour)i).transform.position, player.transform.position)).FirstOrDefault();
                if (target == null) { System.Console.WriteLine("host: nothing to use"); break; }
                target.Interact(player, false, false);
                Frame();
                break;
            case "build":
                // The piece name is the rest of the line, and the piece goes 3 m in front of the
                // player.
                World.PlacePiece(player, rest, player.transform.position + player.transform.forward * 3f);
                Frame();
                break;
            case "spawn":
                GameObject prefab = ZNetScene.instance.GetPrefab(words[1]);
                if (prefab == null) { System.Console.WriteLine("host: no prefab " + words[1]); break; }
                int count = words.Length > 2 ? int.Parse(words[2]) : 1;
                for (int i = 0; i < count; i++)
                    UnityEngine.Object.Instantiate(prefab, player.transform.position + player.transform.forward * 5f + player.transform.right * (i - (count - 1) / 2f), Quaternion.identity);
                Frame();
                break;
            case "hit":
                // The victim is the nearest character other than the player whose object name
                // starts with the given text, so a prefix is enough.
                Character victim = Character.GetAllCharacters().Where(c => c != player && c.gameObject.name.StartsWith(words[1]))
                    .OrderBy(c => Vector3.Distance(c.transform.position, player.transform.position)).FirstOrDefault();
                if (victim == null) { System.Console.WriteLine("host: no " + words[1] + " nearby"); break; }
                // StartAttack only opens the attack. The damage is applied below as a blunt hit of
                // the given amount with the player as attacker, so the player's attack-modifying
                // status effects still act on it.
                if (!player.StartAttack(victim, false)) { System.Console.WriteLine("host: the attack did not start"); Frame(); break; }
                HitData hit = new HitData();
                hit.m_damage.m_blunt = float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture);
                hit.m_point = victim.transform.position;
                hit.m_dir = (victim.transform.position - player.transform.position).normalized;
                hit.SetAttacker(player);
                victim.Damage(hit);
                System.Console.WriteLine($"{victim.gameObject.name}: {(victim.IsDead() ? "dead" : victim.GetHealth().ToString("0.#") + "/" + victim.GetMaxHealth().ToString("0.#") + " health")}");
                Frame();
                break;
            case "give":
                GameObject item = ObjectDB.instance.GetItemPrefab(words[1]);
                if (item == null) { System.Console.WriteLine("host: no item " + words[1]); break; }
                player.GetInventory().AddItem(item, words.Length > 2 ? int.Parse(words[2]) : 1);
                Frame();
                break;
            case "equip":
            case "eat":
            case "hover":
                // Inventory entries are matched by the shared name taken from the item's prefab;
                // an unknown prefab name yields a null name.
                string name = ObjectDB.instance.GetItemPrefab(words[1])?.GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
                ItemDrop.ItemData owned = player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_name == name);
                if (owned == null) { System.Console.WriteLine("host: no " + words[1] + " in the inventory"); break; }
                // equip puts the item in hand, eat removes one from the inventory only when
                // EatFood accepts it, and hover prints the tooltip.
                if (words[0] == "equip") player.EquipItem(owned);
                else if (words[0] == "eat") { if (player.EatFood(owned)) player.GetInventory().RemoveOneItem(owned); }
                else
                {
                    // Hovering fills the inventory GUI's tooltip, which is then printed one line
                    // at a time.
                    InventoryGui.instance.OnHoverItem(owned);
                    foreach (string l in InventoryGui.instance.m_tooltip.Split('\n')) System.Console.WriteLine("tooltip: " + l);
                }
                Frame();
                break;
            case "drag":
                // Expects four numbers in invariant culture: start x and y, then end x and y.
                float[] at = words.Skip(1).Select(w => float.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Event.Send(EventType.MouseDown, new Vector2(at[0], at[1]));
                Frame();
                Event.Send(EventType.MouseDrag, new Vector2(at[2], at[3]));
                Frame();
                Frame(); // held still: what the HUD shows before the release
                PrintHud();
                Event.Send(EventType.MouseUp, new Vector2(at[2], at[3]));
                Frame();
                break;
            case "language":
                Localization.instance.SetLanguage(rest);
                Frame();
                break;
            case "set":
                string[] setting = words[1].Split('.', 2);
                // "set Section.Key value" splits only at the first dot, so a key may itself
                // contain dots; with no dot the key is empty. The value, in .cfg text form, goes
                // to the config of the plug-in whose assembly is named ObleDor.
                Chainloader.PluginInfos.Values.First(p => p.GetType().Assembly.GetName().Name == "ObleDor").Config[setting[0], setting.Length > 1 ? setting[1] : ""].SetSerializedValue(rest.Substring(words[1].Length).Trim());
                Frame();
                break;
            case "pad":
                // Pad buttons pressed together are joined with +.
                ZInput.Press(rest.Split('+'));
                Frame();
                break;
            case "screen":
                Screen();
                break;
            case "logout":
                Game.instance.Logout();
                System.Console.WriteLine("saved at " + Game.instance.GetPlayerProfile().SavedPosition);
                Frame();
                break;
            default:
                // Any other line is a key chord such as LeftShift+E: the names are KeyCode
                // members, matched ignoring case, and they are pressed together before one frame
                // runs.
                Input.Press(line.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray());
                Frame();
                break;
        }
    }

    /// <summary>
    /// A button with no Text child gets an empty label, so a bare "click" reaches the first active
    /// button that has no text.
    /// </summary>
    static string Label(Button b) => b.GetComponentInChildren<Text>()?.text ?? "";

    static void Screen()
    {
        Player p = Player.m_localPlayer;
        System.Console.WriteLine($"player: {p.GetHealth():0.#}/{p.GetMaxHealth():0.#} health, {p.GetStamina():0.#} stamina, {p.GetEitr():0.#}/{p.GetMaxEitr():0.#} Eitr at {p.transform.position}");
        System.Console.WriteLine("effects: " + string.Join(", ", p.GetSEMan().GetStatusEffects().Select(e => e.name)));
        // Lists the player's direct children, marking any that has a Light somewhere below it.
        System.Console.WriteLine("attached: " + string.Join(", ", p.transform.Cast<Transform>().Select(t => t.gameObject.name + (t.GetComponentInChildren<Light>() != null ? " (light)" : ""))));
        // The body counts as shown when any renderer under Visual, including inactive ones, is
        // enabled.
        System.Console.WriteLine("body: " + (p.transform.Find("Visual").GetComponentsInChildren<Renderer>(true).Any(r => r.enabled) ? "shown" : "hidden"));
        System.Console.WriteLine("guardian powers released: " + string.Join(", ", p.PowersUsed));
        // Only other characters within 30 m of the player are listed.
        foreach (Character c in Character.GetAllCharacters().Where(c => c != p && Vector3.Distance(c.transform.position, p.transform.position) < 30f))
            System.Console.WriteLine($"creature: {c.gameObject.name} {c.GetHealth():0.#}/{c.GetMaxHealth():0.#} health at {c.transform.position}");
        // Only direct children of the front GUI root that are active count as panels; their active
        // texts and named sprites follow.
        foreach (Transform panel in GUIManager.CustomGUIFront.transform)
        {
            if (!panel.gameObject.activeInHierarchy) continue;
            System.Console.WriteLine("panel " + panel.gameObject.name + ":");
            foreach (Text t in panel.GetComponentsInChildren<Text>(false))
            {
                // A text whose direct parent is a button is printed in brackets as a button label,
                // and line breaks become " / " so each text stays on one line.
                bool onButton = t.transform.parent != null && t.transform.parent.GetComponent<Button>() != null;
                if (!string.IsNullOrWhiteSpace(t.text)) System.Console.WriteLine((onButton ? "  [" + t.text.Replace("\n", " / ") + "]" : "  " + t.text.Replace("\n", " / ")));
            }
            foreach (Image i in panel.GetComponentsInChildren<Image>(false).Where(i => !string.IsNullOrEmpty(i.sprite?.name)))
                System.Console.WriteLine("  image: " + i.sprite.name);
        }
        PrintHud();
    }

    /// <summary>
    /// Prints each GUI item drawn with non-blank text, with its position rounded to whole pixels;
    /// drag calls this while the mouse is still held.
    /// </summary>
    static void PrintHud()
    {
        foreach (GUI.Item item in GUI.Drawn.Where(i => !string.IsNullOrWhiteSpace(i.Text)))
            System.Console.WriteLine("hud: " + item.Text.Replace("\n", " / ") + $" @ {item.Rect.x:0},{item.Rect.y:0}");
    }

    static void Flush()
    {
        // The shown list only grows, so printing resumes where the previous Flush stopped.
        List<string> shown = MessageHud.instance.Shown;
        for (; _shown < shown.Count; _shown++) System.Console.WriteLine(shown[_shown]);
        foreach (string l in Log) System.Console.WriteLine(l);
        Log.Clear();
    }
}
