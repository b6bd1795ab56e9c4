// Stand-in for the Jotunn library (not served here): a small working replacement of the parts the plug-in calls, written from its calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Tags a config entry for a configuration manager; IsAdminOnly marks it as server-enforced.</summary>
public sealed class ConfigurationManagerAttributes
{
    /// <summary>
    /// Main subscribes to World.PrefabsReady; when it fires, the GUI holders are made,
    /// OnVanillaPrefabsAvailable is raised, and then queued status effects, items and pieces are
    /// registered, in that order. Items and pieces added after their databases exist are registered
    /// at once. Custom copies sit under an inactive holder, and PrefabManager.GetPrefab finds them
    /// before the vanilla prefabs. LocalizationManager's constructor hooks its per-language table
    /// into Localization.Lookup, so translations resolve only after that instance is first used.
    /// </summary>
    public bool? IsAdminOnly;
}

namespace Jotunn
{
    /// <summary>The library's own plug-in: loaded before the plug-ins that depend on it, it hooks the world's start.</summary>
    [BepInPlugin(ModGuid, "Jotunn", "2.0.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";

        void Awake()
        {
            World.PrefabsReady += OnPrefabsReady;
        }

        static void OnPrefabsReady()
        {
            GUIManager.Instance.CreateCanvas();
            PrefabManager.RaiseVanillaPrefabsAvailable();
            ItemManager.Instance.Flush();
            PieceManager.Instance.Flush();
        }
    }

    public static class Logger
    {
        public static void LogInfo(object data) => Debug.Log(data);
        public static void LogWarning(object data) => Debug.LogWarning(data);
        public static void LogError(object data) => Debug.LogError(data);
    }
}

namespace Jotunn.Extensions
{
    /// <summary>The plug-in imports this namespace; none of its extensions are called.</summary>
    public static class GameObjectExtensions { }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod, ClientMustHaveMod, ServerMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) { EnforceModOnClients = level; EnforceSameVersion = strictness; }
    }

    public static class AssetUtils
    {
        /// <summary>A sprite the size of the PNG file's image.</summary>
        public static Sprite LoadSpriteFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            Texture2D tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(path) };
            if (!ImageConversion.LoadImage(tex, File.ReadAllBytes(path))) return null;
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}

namespace Jotunn.Configs
{
    public static class PieceTables { public const string Hammer = "_HammerPieceTable"; }
    public static class PieceCategories { public const string Misc = "Misc"; }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;
        public RequirementConfig() { }
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false) { Item = item; Amount = amount; AmountPerLevel = amountPerLevel; Recover = recover; }

        internal Piece.Requirement Resolve()
        {
            GameObject prefab = ObjectDB.instance?.GetItemPrefab(Item) ?? ZNetScene.instance?.GetPrefab(Item);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) { Logger.LogWarning("Requirement item not found: " + Item); return null; }
            return new Piece.Requirement { m_resItem = drop, m_amount = Amount, m_amountPerLevel = AmountPerLevel, m_recover = Recover };
        }
        internal static Piece.Requirement[] ResolveAll(IEnumerable<RequirementConfig> reqs) => (reqs ?? new RequirementConfig[0]).Select(r => r.Resolve()).Where(r => r != null).ToArray();
    }

    public class ItemConfig
    {
        public string Name;
        public string Description;
        public string CraftingStation;
        public string RepairStation;
        public int MinStationLevel = 1;
        public int Amount = 1;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
        public void AddRequirement(string item, int amount, int amountPerLevel = 0) => Requirements = Requirements.Concat(new[] { new RequirementConfig(item, amount, amountPerLevel, true) }).ToArray();
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public string Category;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig Config { get; }
        public Recipe Recipe { get; internal set; }
        /// <summary>Clones the named vanilla item under a new name; the config's name and description go on the copy.</summary>
        public CustomItem(string name, string baseName, ItemConfig config)
        {
            GameObject original = PrefabManager.Instance.GetPrefab(baseName) ?? throw new ArgumentException("Base prefab not found: " + baseName);
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, original);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            Config = config;
            if (ItemDrop != null)
            {
                if (config.Name != null) ItemDrop.m_itemData.m_shared.m_name = config.Name;
                if (config.Description != null) ItemDrop.m_itemData.m_shared.m_description = config.Description;
                ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            }
        }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }
        public CustomPiece(string name, string baseName, PieceConfig config)
        {
            GameObject original = PrefabManager.Instance.GetPrefab(baseName) ?? throw new ArgumentException("Base prefab not found: " + baseName);
            PiecePrefab = PrefabManager.Instance.CreateClonedPrefab(name, original);
            Piece = PiecePrefab.GetComponent<Piece>();
            Config = config;
            if (Piece != null)
            {
                if (config.Name != null) Piece.m_name = config.Name;
                if (config.Description != null) Piece.m_description = config.Description;
                if (config.Category != null) Piece.m_category = config.Category;
            }
        }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }
        /// <summary>
        /// fixReference is ignored here; in Jotunn it asks for the effect's mock references to be
        /// resolved to vanilla objects.
        /// </summary>
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) { StatusEffect = statusEffect; }
    }

    /// <summary>Translations per language: token → text.</summary>
    public class CustomLocalization
    {
        internal readonly Dictionary<string, Dictionary<string, string>> Map = new Dictionary<string, Dictionary<string, string>>();
        public void AddTranslation(ref string language, Dictionary<string, string> tokens)
        {
            if (!Map.TryGetValue(language, out var table)) Map[language] = table = new Dictionary<string, string>();
            foreach (var kv in tokens) table[kv.Key] = kv.Value;
            Localization.instance?.Refresh();
        }
        public string TryTranslate(string language, string token) => Map.TryGetValue(language, out var t) && t.TryGetValue(token, out string s) ? s : null;
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        readonly Dictionary<string, GameObject> _custom = new Dictionary<string, GameObject>();
        GameObject _container;

        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name)
        {
            if (_custom.TryGetValue(name, out GameObject go)) return go;
            return ZNetScene.instance?.GetPrefab(name) ?? ObjectDB.instance?.GetItemPrefab(name);
        }

        /// <summary>A copy of the original kept under an inactive holder, so it stays a prefab: no Awake, no frames.</summary>
        public GameObject CreateClonedPrefab(string name, GameObject original)
        {
            if (_container == null) { _container = new GameObject("JotunnPrefabs"); _container.SetActive(false); }
            GameObject clone = UnityEngine.Object.Instantiate(original, _container.transform);
            clone.name = name;
            _custom[name] = clone;
            return clone;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        readonly List<CustomItem> _items = new List<CustomItem>();
        readonly List<CustomStatusEffect> _effects = new List<CustomStatusEffect>();

        public bool AddItem(CustomItem item) { _items.Add(item); if (ObjectDB.instance != null) Register(item); return true; }
        public bool AddStatusEffect(CustomStatusEffect effect) { _effects.Add(effect); if (ObjectDB.instance != null) Register(effect); return true; }

        internal void Flush()
        {
            foreach (CustomStatusEffect e in _effects) Register(e);
            foreach (CustomItem i in _items) Register(i);
        }

        static void Register(CustomStatusEffect e)
        {
            if (!ObjectDB.instance.m_StatusEffects.Contains(e.StatusEffect)) ObjectDB.instance.m_StatusEffects.Add(e.StatusEffect);
        }

        static void Register(CustomItem item)
        {
            ObjectDB db = ObjectDB.instance;
            if (!db.m_items.Contains(item.ItemPrefab)) db.m_items.Add(item.ItemPrefab);
            ZNetScene.instance?.AddPrefab(item.ItemPrefab);
            if (item.Recipe == null && item.Config.Requirements.Length > 0)
            {
                item.Recipe = ScriptableObject.CreateInstance<Recipe>();
                item.Recipe.name = "Recipe_" + item.ItemPrefab.name;
                item.Recipe.m_item = item.ItemDrop;
                item.Recipe.m_amount = item.Config.Amount;
                item.Recipe.m_minStationLevel = item.Config.MinStationLevel;
                item.Recipe.m_craftingStation = Station(item.Config.CraftingStation);
                item.Recipe.m_repairStation = Station(item.Config.RepairStation);
                item.Recipe.m_resources = RequirementConfig.ResolveAll(item.Config.Requirements);
                db.m_recipes.Add(item.Recipe);
            }
        }

        static CraftingStation Station(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            GameObject go = ZNetScene.instance?.GetPrefab(name);
            return go != null ? go.GetComponent<CraftingStation>() : null;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        readonly List<CustomPiece> _pieces = new List<CustomPiece>();

        public bool AddPiece(CustomPiece piece) { _pieces.Add(piece); if (ZNetScene.instance != null) Register(piece); return true; }
        internal void Flush() { foreach (CustomPiece p in _pieces) Register(p); }

        static void Register(CustomPiece piece)
        {
            if (piece.Piece != null) piece.Piece.m_resources = RequirementConfig.ResolveAll(piece.Config.Requirements);
            ZNetScene.instance.AddPrefab(piece.PiecePrefab);
            PieceTable table = PieceTable.Find(piece.Config.PieceTable);
            if (table != null && !table.m_pieces.Contains(piece.PiecePrefab)) table.m_pieces.Add(piece.PiecePrefab);
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        readonly CustomLocalization _localization = new CustomLocalization();
        LocalizationManager() { Localization.Lookup += (language, token) => _localization.TryTranslate(language, token); }
        public CustomLocalization GetLocalization() => _localization;
    }

    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);
        public class RenderRequest
        {
            public GameObject Target;
            public Quaternion Rotation = Quaternion.identity;
            public int Width = 128, Height = 128;
            public bool UseCache;
            public RenderRequest(GameObject target) { Target = target; }
        }
        /// <summary>No renderer here: a blank sprite of the requested size.</summary>
        public Sprite Render(RenderRequest request)
        {
            Texture2D tex = new Texture2D(request.Width, request.Height) { name = request.Target.name };
            return Sprite.Create(tex, new Rect(0, 0, request.Width, request.Height), new Vector2(0.5f, 0.5f));
        }
    }

    /// <summary>Builds real uGUI objects: a panel is an Image, a button a Button with a Text child, a text a Text.</summary>
    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        public static GameObject CustomGUIFront { get; private set; }
        public static GameObject CustomGUIBack { get; private set; }
        public static bool InputBlocked { get; private set; }
        public Color ValheimOrange { get; } = new Color(1f, 0.631f, 0.235f, 1f);
        public Font AveriaSerifBold { get; } = new Font("AveriaSerifLibre-Bold");

        internal void CreateCanvas()
        {
            if (CustomGUIFront != null) return;
            CustomGUIFront = new GameObject("CustomGUIFront", typeof(RectTransform));
            CustomGUIBack = new GameObject("CustomGUIBack", typeof(RectTransform));
        }

        public static void BlockInput(bool block) { InputBlocked = block; }

        static GameObject Make(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin; rt.anchorMax = anchorMax; rt.anchoredPosition = position; rt.sizeDelta = new Vector2(width, height);
            return go;
        }

        /// <summary>
        /// draggable is ignored here; Jotunn adds a drag handler to the panel when it is true.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f, bool draggable = true)
        {
            GameObject go = Make("Woodpanel", parent, anchorMin, anchorMax, position, width, height);
            go.AddComponent<Image>().sprite = Sprite.Create(new Texture2D(4, 4) { name = "woodpanel" }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            return go;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f)
        {
            GameObject go = Make("Button", parent, anchorMin, anchorMax, position, width, height);
            Image image = go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            button.targetGraphic = image;
            GameObject label = Make("Text", go.transform, Vector2.zero, Vector2.one, Vector2.zero, 0f, 0f);
            Text t = label.AddComponent<Text>();
            t.text = text; t.font = AveriaSerifBold; t.alignment = TextAnchor.MiddleCenter; t.color = ValheimOrange;
            return go;
        }

        /// <summary>
        /// addContentSizeFitter is ignored here; Jotunn adds a ContentSizeFitter to the text when
        /// it is true.
        /// </summary>
        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            GameObject go = Make("Text", parent, anchorMin, anchorMax, position, width, height);
            Text t = go.AddComponent<Text>();
            t.text = text; t.font = font; t.fontSize = fontSize; t.color = color;
            if (outline) go.AddComponent<Outline>().effectColor = outlineColor;
            return go;
        }
    }
}
