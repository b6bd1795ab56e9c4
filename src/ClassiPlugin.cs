/*
 * Entry point for the mod. Awake binds every configuration entry into public static fields,
 * registers the mod's systems and applies their Harmony patches. Other classes read those static
 * fields as shared settings. Update runs per-frame input in a fixed order: network registration,
 * then the local-player check and one-time notice, then the shapeshift update, Escape handling, a
 * once-per-second upkeep pass, panel controller input and finally gameplay hotkeys. The first
 * handler that acts returns, so later inputs wait for a later frame. OnGUI only draws the HUD
 * overlay.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace ObleDor
{
    /// <summary>
    /// Jotunn must be loaded first. Its network-compatibility check requires every peer to run this
    /// mod with a version matching up to the minor number.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class ClassiPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony instance id in Awake, so all patches from this mod share one
        /// owner.
        /// </summary>
        public const string PluginGuid = "evrorio.waysofthegods";
        public const string PluginName = "WaysOfTheGods";
        public const string PluginVersion = "3.6.0";
        /// <summary>
        /// Assigned at the start of Awake and stays null until the plugin has loaded.
        /// </summary>
        public static ClassiPlugin Instance;

        // ------------ Config hotkey ------------
        public static ConfigEntry<KeyboardShortcut>[] SpellKeys;
        /// <summary>
        /// Changing this at runtime triggers the handler bound in Awake, which rebuilds localized
        /// text.
        /// </summary>
        public static ConfigEntry<ModLanguage> Language;
        public static ConfigEntry<KeyCode> KeyTalents; // key of the talents
        public static ConfigEntry<KeyCode> KeyDismissSummons;
        public static ConfigEntry<float> XpMultiplier; // 1 = intended anchor after biome/tier/star rules
        public static ConfigEntry<LevelGateMode> LevelGate; // Off = today, Bosses = cap per defeated boss, WorldAge = time ramp
        public static ConfigEntry<string> BossLevelCaps; // 8 comma-separated caps: base, Eikthyr, Elder, Bonemass, Moder, Yagluth, Queen, Fader
        public static ConfigEntry<int> WorldDaysPerLevel;
        public static ConfigEntry<int> TalentResetCost; // coins to reset talent ranks (0 = free)
        public static ConfigEntry<int> ChangePathCost; // optional cost when clearing the selected branch
        public static ConfigEntry<float> TalentUiScale; // manual override; automatic fit still prevents overflow
        // HUD (positions in pixels, scale multiplier)
        public static ConfigEntry<float> HudOffsetX;
        public static ConfigEntry<float> HudOffsetY;
        public static ConfigEntry<float> AbilityBarScale;
        // Class-bound equipment identification. Purely local and visual: marks
        // weapons/shields/catalysts with class colors.
        public static ConfigEntry<bool> ClassEquipmentMarks;
        public static ConfigEntry<bool> ControllerSupportEnabled;
        // ------------ Balancing ------------
        public static ConfigEntry<bool> ProgressionScaling; // true = tier boss + ramp livello; false = vecchio level-only
        public static ConfigEntry<ModDifficulty> Difficulty; // scales ALL mod ability damage, heals and summon power
        public static ConfigEntry<EquipmentRestrictionMode> EquipmentRestrictions;

        /// <summary>
        /// Constant switch that Update checks before opening the talent panel with the talent key.
        /// </summary>
        public static readonly bool TalentsEnabled = true;

        private Harmony _harmony;
        /// <summary>
        /// Time.time after which the next upkeep pass runs. It starts at 0, so the first Update
        /// with a local player runs upkeep at once.
        /// </summary>
        private float _nextPassiveCheck;
        /// <summary>
        /// Persisted flag: once true, the unofficial-mod message is never shown again for this
        /// config file.
        /// </summary>
        private ConfigEntry<bool> _unofficialNoticeAcknowledged;

        void Awake()
        {
            // Checked before any Bind so it shows whether a config file existed from an earlier
            // run. That result becomes the notice flag's default, so a player with an existing
            // file that lacks the key is treated as already acknowledged, while a fresh install
            // sees the notice once.
            bool hadGeneratedConfig = System.IO.File.Exists(Config.ConfigFilePath);
            Instance = this;
            _unofficialNoticeAcknowledged = Config.Bind("Legal", "UnofficialNoticeAcknowledged", hadGeneratedConfig, "Internal acknowledgement for the one-time unofficial-mod notice.");

            Language = Config.Bind("Language", "Language", ModLanguage.Auto,
                "Language of the mod interface: Auto follows the language selected in Valheim, any other value forces it. " +
                "Shipped languages: English, French, Spanish, German, Russian, Italian, Chinese, Korean, Japanese. Anything still untranslated falls back to English. " +
                "The files live in the Translations folder next to the mod DLL and can be edited without recompiling.");
            // A language change clears the localization cache and refreshes text already built by
            // passive effects and the Temple. Without this, old strings would stay until those
            // systems rebuilt them.
            Language.SettingChanged += delegate { Loc.Invalidate(); PassiveEffects.RefreshLocalization(); Temple.RefreshLocalization(); };
            // Eight ability slots. The slot index is what Update passes to Abilities.CastSpell and
            // what GetSpellKeyLabel looks up.
            SpellKeys = new ConfigEntry<KeyboardShortcut>[8];
            for (int i = 0; i < SpellKeys.Length; i++)
            {
                // Alpha1 + i gives Alpha1..Alpha8 for i = 0..7, so the defaults are Shift+1
                // through Shift+8 (slot 0 is Shift+1).
                KeyCode defaultMain = (KeyCode)((int)KeyCode.Alpha1 + i);
                SpellKeys[i] = Config.Bind("Hotkeys", "Ability" + (i + 1), new KeyboardShortcut(defaultMain, KeyCode.LeftShift), "Cast class ability " + (i + 1));
            }
            KeyTalents = Config.Bind("Hotkeys", "TalentPanel", KeyCode.T,
                "Open/close the talent panel");
            KeyDismissSummons = Config.Bind("Hotkeys", "DismissSummons", KeyCode.U, "Dismiss all of your permanent class summons");

            XpMultiplier = Config.Bind("Experience", "XpMultiplier", 1f,
                "Multiplier for kill XP after native-biome, higher-tier and star rules");

            // IsAdminOnly is the Jotunn flag for entries that only admins may change and that are
            // synced from the server. The same flag is used on every gameplay-affecting entry
            // below.
            LevelGate = Config.Bind("Experience", "LevelGate", LevelGateMode.Off,
                new ConfigDescription("Optional class level gate: Off, Bosses (uses BossLevelCaps), or WorldAge (one available level every WorldDaysPerLevel days). " +
                    "Existing levels are never removed. Server-enforced in multiplayer.",
                null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // Default caps in slot order: 10 before any boss, then 20, 30, 40, 50, 60, 70 and 70
            // after the last boss.
            BossLevelCaps = Config.Bind("Experience", "BossLevelCaps", "10,20,30,40,50,60,70,70",
                new ConfigDescription("Eight comma-separated class level caps: before any boss, then after Eikthyr, Elder, Bonemass, Moder, Yagluth, Queen and Fader. " +
                    "Used when LevelGate=Bosses. Server-enforced in multiplayer.",
                null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // Limited to 1..100 days, so the WorldAge gate never divides by zero days per level.
            WorldDaysPerLevel = Config.Bind("Experience", "WorldDaysPerLevel", 5,
                new ConfigDescription("World days required to unlock each additional class level when LevelGate=WorldAge.",
                    new AcceptableValueRange<int>(1, 100), new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // Defaults come from the talent and spec systems' own constants, and both costs accept
            // 0..100000 coins.
            TalentResetCost = Config.Bind("Costs", "TalentResetCost", TalentSystem.DefaultRespecCostCoins,
                new ConfigDescription("Coins required to reset all learned talent ranks while keeping the current path. Set to 0 to make talent resets free. Server-enforced in multiplayer.",
                    new AcceptableValueRange<int>(0, 100000), new ConfigurationManagerAttributes { IsAdminOnly = true }));
            ChangePathCost = Config.Bind("Costs", "ChangePathCost", SpecSystem.DefaultChangeCostCoins,
                new ConfigDescription("Coins required to clear the current branch and sub-class choices. Set to 0 to make path changes free. Server-enforced in multiplayer.",
                    new AcceptableValueRange<int>(0, 100000), new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // The range 0.75..1.75 only affects the compact layouts, and a new value takes effect
            // when the panel is reopened.
            TalentUiScale = Config.Bind("Accessibility", "TalentUiScale", 1.0f,
                new ConfigDescription("Scale of the compact Talent Panel layouts. The unified six-path tree always auto-fits to the largest safe full-screen size. Reopen the panel after changing this value.",
                    new AcceptableValueRange<float>(0.75f, 1.75f)));
            HudOffsetX = Config.Bind("Hud", "AbilityBarOffsetX", 0f,
                "Horizontal offset of the ability bar in pixels (0 = centered). Tip: drag the bar with the mouse while your inventory is open.");
            HudOffsetY = Config.Bind("Hud", "AbilityBarOffsetY", 0f,
                "Vertical offset of the ability bar in pixels (negative = up). Tip: drag the bar with the mouse while your inventory is open.");
            AbilityBarScale = Config.Bind("Hud", "AbilityBarScale", 1.00f,
                new ConfigDescription("Scale of the ability bar. You can also drag the resize handle in its lower-right corner while the inventory is open.", new AcceptableValueRange<float>(0.65f, 1.60f)));
            ClassEquipmentMarks = Config.Bind("Hud", "ClassEquipmentMarks", true,
                "Mark weapons, shields and catalysts with the colours of the classes that can channel abilities with them: a class badge on the item icon and a class line in its tooltip. Purely local and visual.");
            ControllerSupportEnabled = Config.Bind("Controller", "Enabled", true,
                "Native controller support through Valheim/Steam Input. LB + D-pad casts abilities 1-4, LB + RB ability 5, LB + A/B abilities 6-7, LB + Y opens talents, and LB + X dismisses permanent summons. Mod panels use D-pad/left stick, A and B.");
            ProgressionScaling = Config.Bind("Balance", "ProgressionScaling", true,
                new ConfigDescription("Ability, heal and summon power scales with world progression (bosses defeated) and class level. Disable for the classic level-only scaling. Server-enforced in multiplayer.",
                null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            Difficulty = Config.Bind("Balance", "Difficulty", ModDifficulty.Midgard,
                new ConfigDescription("Power of ALL mod abilities, heals and summons: Saga x1.25 (relaxed), Midgard x1.0 (intended balance), Jotunheim x0.75 (abilities support your weapons), Ragnarok x0.5 (brutal). Server-enforced in multiplayer.",
                null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EquipmentRestrictions = Config.Bind("Balance", "EquipmentRestrictions", EquipmentRestrictionMode.Branch,
                new ConfigDescription("Equipment required to cast class abilities: Off disables checks, Class uses broad class identities, Branch enforces the selected path fantasy. Server-enforced in multiplayer.",
                null, new ConfigurationManagerAttributes { IsAdminOnly = true }));

            // Registration of localization, effects and the Temple runs before any Harmony patch
            // is applied.
            Localizations.Register();
            PassiveEffects.Register();
            MagicProgression.Register();
            RangerEquipment.Register();
            DruidEquipment.Register();
            Temple.Register();
            // All patch sets below attach to this one Harmony instance keyed by PluginGuid.
            _harmony = new Harmony(PluginGuid);
            XpPatches.Apply(_harmony);
            SummonPatches.Apply(_harmony);
            Progression.Apply(_harmony);
            ShapeshiftSystem.Apply(_harmony);
            MagicProgression.Apply(_harmony);
            ClassEquipment.Apply(_harmony);
            InputPatches.Apply(_harmony);
            HallReturn.Apply(_harmony);
            Jotunn.Logger.LogInfo("WaysOfTheGods loaded: build the Temple of Classes to get started!");
        }

        void Update()
        {
            // Runs before the local-player check, so network registration is attempted every frame
            // even while no player exists.
            Network.EnsureRegistered();

            Player local = Player.m_localPlayer;
            if (local == null) return;
            // Waits until the message HUD exists. The flag is set and saved before the message is
            // sent, so it shows once per config file even if the game exits right after.
            if (!_unofficialNoticeAcknowledged.Value && MessageHud.instance != null) { _unofficialNoticeAcknowledged.Value = true; Config.Save(); local.Message(MessageHud.MessageType.TopLeft, "Ways of the Gods is an unofficial mod and is not affiliated with Iron Gate Studio or Coffee Stain Publishing."); }
            // Shapeshift state updates every frame, even while panels are open or hotkeys are
            // blocked.
            ShapeshiftSystem.UpdateLocal(local);
            // Esc closes the Talent Panel before Valheim can open the pause/settings menu.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // If both panels are open, one Escape closes only the talent panel, and a second
                // Escape closes the class panel.
                if (TalentGUI.IsOpen)
                {
                    TalentGUI.Close();
                    return;
                }
                if (ClassGUI.IsOpen) { ClassGUI.Close(); return; }
            }

            // Throttles upkeep to about once per second. Localization refresh, tree migration,
            // passive reapplication, minion and aura updates, remote shapeshift sync, hall logic
            // and equipment marks all run together here.
            if (Time.time > _nextPassiveCheck)
            {
                _nextPassiveCheck = Time.time + 1f;
                Loc.Refresh();
                TreeV2.MigrateIfNeeded(local);
                PassiveEffects.EnsureApplied(local);
                Effects.DumpAnimatorTriggers(local);
                Abilities.UpdateMinions(local);
                CapstoneAura.Update(local);
                ShapeshiftSystem.SyncRemote();
                TrainingHall.Update(local);
                HallReturn.Update(local);
                ClassEquipment.EnsureMarks();
            }

            // An open panel takes all controller input and returns, so no hotkey or ability cast
            // can fire underneath it.
            if (TalentGUI.IsOpen) { TalentGUI.UpdateController(); return; }
            if (ClassGUI.IsOpen) { ClassGUI.UpdateController(); return; }
            // Players without a class get no hotkeys, unless the training hall is active. Any open
            // game or mod UI also blocks them.
            if ((ClassSystem.GetClass(local) == PlayerClass.None && !TrainingHall.IsActive) || IsAnyUiOpen()) return;
            // While the training hall is active, the talent key opens the class panel instead.
            // This check comes first, so the talent panel cannot open there.
            if (TrainingHall.IsActive && Input.GetKeyDown(KeyTalents.Value)) { ClassGUI.Open(); return; }
            if (TalentsEnabled && Input.GetKeyDown(KeyTalents.Value)) { TalentGUI.Open(); return; }
            if (Input.GetKeyDown(KeyDismissSummons.Value)) { Abilities.DismissPermanentMinions(local); return; }
            // Returns true when a controller combination was handled that frame, which stops
            // keyboard ability checks.
            if (ControllerSupport.UpdateGameplay(local)) return;
            // Slots are scanned in order and only the first pressed shortcut casts. Slot i is
            // passed straight to CastSpell as the ability index.
            for (int i = 0; i < SpellKeys.Length; i++)
            {
                if (SpellKeys[i].Value.IsDown()) { Abilities.CastSpell(local, i); return; }
            }
        }

        /// <summary>Human readable binding for HUD and diagnostics.</summary>
        public static string GetSpellKeyLabel(int index)
        {
            // Controller labels take precedence when that mode is active, but an empty controller
            // label falls through to the keyboard binding.
            if (ControllerSupport.ShowControllerLabels)
            {
                string label = ControllerSupport.AbilityLabel(index);
                if (!string.IsNullOrEmpty(label)) return label;
            }
            // Returns an empty string for an out-of-range index or before config binding.
            // Otherwise modifiers come first: the default for index 0 is LeftShift with Alpha1,
            // shown as "Shift+1".
            if (SpellKeys == null || index < 0 || index >= SpellKeys.Length) return string.Empty;
            KeyboardShortcut keys = SpellKeys[index].Value;
            List<string> parts = new List<string>();
            foreach (KeyCode modifier in keys.Modifiers) parts.Add(ShortKeyName(modifier));
            parts.Add(ShortKeyName(keys.MainKey));
            return string.Join("+", parts.ToArray());
        }

        private static string ShortKeyName(KeyCode key)
        {
            // Digit-row keys show as their digit, e.g. Alpha7 minus Alpha0 is 7, giving "7". Left
            // and right modifier keys share one short name.
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (key - KeyCode.Alpha0).ToString();
            switch (key)
            {
                case KeyCode.LeftShift: case KeyCode.RightShift: return "Shift";
                case KeyCode.LeftControl: case KeyCode.RightControl: return "Ctrl";
                case KeyCode.LeftAlt: case KeyCode.RightAlt: return "Alt";
            }
            return key.ToString();
        }

        /// <summary>
        /// Any exception while querying the game's UI state counts as no UI open, so hotkeys stay
        /// active.
        /// </summary>
        private static bool IsAnyUiOpen()
        {
            try
            {
                return ClassGUI.IsOpen || TalentGUI.IsOpen || Console.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus()) ||
                       Menu.IsVisible() || InventoryGui.IsVisible() || TextInput.IsVisible() || (Minimap.IsOpen());
            }
            catch { return false; }
        }

        /// <summary>
        /// Called for every IMGUI event, so the overlay may be drawn several times per frame.
        /// </summary>
        void OnGUI()
        {
            HudOverlay.Draw();
        }
    }

}
