// Stand-in for the game's world and HUD: Game, ZoneSystem (global keys, flat ground), EnvMan (world day), raids, the message HUD that keeps what it shows, Minimap pins, game input (ZInput) and localization; World starts it all with the vanilla placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Each manager stores itself as its class's static instance in Awake, so other code reaches it
/// only once World.Start has added it. ZInput buffers Press calls and moves them into its held and
/// down sets on the first query of a new frame, so a press lasts one frame. Localization replaces
/// each $token through the Lookup handlers first, in the selected language and then English, and
/// falls back to its own words. Game.Logout packs the local player into the profile that
/// World.SpawnPlayer loads.
/// </summary>
public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    /// <summary>Every message shown, in order, so the host can print them.</summary>
    public readonly List<string> Shown = new List<string>();
    void Awake() { instance = this; }
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null) => Shown.Add((type == MessageType.Center ? "[Center] " : "[TopLeft] ") + Localization.instance.Localize(text) + (amount > 1 ? " x" + amount : ""));
    public void QueueUnlockMsg(Sprite icon, string text, int amount) => ShowMessage(MessageType.TopLeft, text, amount, icon);
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public bool m_userHidden;
    void Awake() { instance = this; }
}

public class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea }
    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
    }
    public static Minimap instance;
    public List<PinData> m_pins = new List<PinData>();
    public bool m_open;
    void Awake() { instance = this; }
    public static bool IsOpen() => instance != null && instance.m_open;
    /// <summary>
    /// isChecked is ignored and the pin keeps no checked state, unlike the game's pin data.
    /// </summary>
    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        PinData pin = new PinData { m_pos = pos, m_type = type, m_name = name, m_save = save };
        m_pins.Add(pin);
        return pin;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    bool _visible;
    void Awake() { instance = this; }
    // The inventory key (Tab) opens and closes it.
    void Update() { if (Input.GetKeyDown(KeyCode.Tab)) _visible = !_visible; }
    public static bool IsVisible() => instance != null && instance._visible;
    /// <summary>The tooltip of the item the pointer rests on, as the item builds it.</summary>
    public string m_tooltip = "";
    public void OnHoverItem(ItemDrop.ItemData item) { m_tooltip = item != null ? item.GetTooltip() : ""; }
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public bool m_visible;
    void Awake() { instance = this; }
    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focus;
    void Awake() { instance = this; }
    public bool HasFocus() => m_focus;
}

public class Console : MonoBehaviour
{
    public static Console instance;
    public bool m_visible;
    void Awake() { instance = this; }
    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public bool m_visible;
    void Awake() { instance = this; }
    public static bool IsVisible() => instance != null && instance.m_visible;
}

/// <summary>The game's named buttons (keyboard and gamepad); the host presses them for one frame.</summary>
public static class ZInput
{
    static readonly HashSet<string> Held = new HashSet<string>();
    static readonly HashSet<string> Down = new HashSet<string>();
    static readonly HashSet<string> Pending = new HashSet<string>();
    static int _frame = -1;
    public static bool GamepadEnabled = true;
    public static bool GamepadActive;

    /// <summary>Presses buttons for the next frame; a Joy button also makes the gamepad the active device. The A button is also the gamepad's jump.</summary>
    public static void Press(params string[] buttons)
    {
        foreach (string b in buttons) { Pending.Add(b); if (b.StartsWith("Joy")) GamepadActive = true; if (b == "JoyButtonA") Pending.Add("JoyJump"); }
    }

    static void Sync()
    {
        if (_frame == Time.frameCount) return;
        _frame = Time.frameCount;
        Held.Clear(); Down.Clear();
        foreach (string b in Pending) { Held.Add(b); Down.Add(b); }
        Pending.Clear();
        // A key on the keyboard makes it the active device again.
        if (Input.anyKeyDown) GamepadActive = false;
    }

    public static bool GetButton(string name) { Sync(); return Held.Contains(name); }
    public static bool GetButtonDown(string name) { Sync(); return Down.Contains(name); }
    public static void ResetButtonStatus(string name) { Sync(); Down.Remove(name); }
    public static bool IsGamepadActive() { Sync(); return GamepadEnabled && GamepadActive; }
    public static bool IsGamepadEnabled() => GamepadEnabled;
}

/// <summary>Tokens ($name) translated for the selected language; unknown tokens read as themselves.</summary>
public class Localization
{
    public static Localization instance { get; } = new Localization();
    string _language = "English";
    readonly Dictionary<string, string> _words = new Dictionary<string, string> { { "KEY_Use", "E" } };
    public static event Func<string, string, string> Lookup;

    public string GetSelectedLanguage() => _language;
    public void SetLanguage(string language) { _language = language; }
    public void Refresh() { }
    public void AddWord(string key, string text) { _words[key] = text; }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        return System.Text.RegularExpressions.Regex.Replace(text, @"\$([A-Za-z0-9_]+)", m => Translate(m.Groups[1].Value) ?? m.Value);
    }

    string Translate(string key)
    {
        foreach (Func<string, string, string> f in Lookup?.GetInvocationList().Cast<Func<string, string, string>>() ?? Enumerable.Empty<Func<string, string, string>>())
        {
            string s = f(_language, key) ?? f("English", key);
            if (s != null) return s;
        }
        return _words.TryGetValue(key, out string w) ? w : null;
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    void Awake() { instance = this; }
    void LateUpdate()
    {
        Player p = Player.m_localPlayer;
        if (p != null) { transform.position = p.transform.position + Vector3.up * 2f - p.transform.forward * 3f; transform.rotation = p.transform.rotation; }
    }
}

public class PlayerProfile
{
    Vector3? _deathPoint, _customSpawn;
    public Vector3 SavedPosition;
    public bool HaveDeathPoint() => _deathPoint.HasValue;
    public Vector3 GetDeathPoint() => _deathPoint ?? Vector3.zero;
    public void SetDeathPoint(Vector3 p) { _deathPoint = p; }
    public bool HaveCustomSpawnPoint() => _customSpawn.HasValue;
    public Vector3 GetCustomSpawnPoint() => _customSpawn ?? Vector3.zero;
    public void SetCustomSpawnPoint(Vector3 p) { _customSpawn = p; }
    public ZPackage SavedPlayer;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    readonly PlayerProfile _profile = new PlayerProfile();
    void Awake() { instance = this; }
    public PlayerProfile GetPlayerProfile() => _profile;

    /// <summary>Leaving the world: the local player is saved into the profile.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Logout()
    {
        Player p = Player.m_localPlayer;
        if (p == null) return;
        ZPackage pkg = new ZPackage();
        p.Save(pkg);
        _profile.SavedPlayer = pkg;
        _profile.SavedPosition = p.transform.position;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    readonly HashSet<string> _globalKeys = new HashSet<string>();
    readonly Dictionary<string, Vector3> _locations = new Dictionary<string, Vector3>();
    void Awake() { instance = this; }
    public bool GetGlobalKey(string key) => _globalKeys.Contains(key);
    public void SetGlobalKey(string key) { _globalKeys.Add(key); }
    public void RemoveGlobalKey(string key) { _globalKeys.Remove(key); }
    public float GetGroundHeight(Vector3 p) => 0f;
    public void SetLocation(string name, Vector3 p) { _locations[name] = p; }
    public bool GetLocationIcon(string name, out Vector3 pos) => _locations.TryGetValue(name, out pos);
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public float m_dayLengthSec = 1800f;
    public int m_dayOffset;
    void Awake() { instance = this; }
    public int GetCurrentDay() => GetDay();
    /// <summary>
    /// The day comes from Time.time plus m_dayOffset, not from the world's network time as in the
    /// game; for example, 4000 s with 1800 s days and offset 0 gives day 2.
    /// </summary>
    public int GetDay() => m_dayOffset + (int)(Time.time / m_dayLengthSec);
}

public class RandomEvent { public string m_name; }

public class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;
    public RandomEvent m_active;
    void Awake() { instance = this; }
    public RandomEvent GetCurrentRandomEvent() => m_active;
}
