using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleDor
{
    // Stores/listens for class selection, progression (XP) and resets.
    public static class ClassSystem
    {
        /// <summary>
        /// Key holding the selected class name; it is never suffixed per class, so it is not part
        /// of ProgressKeys.
        /// </summary>
        private const string KeyClass = "cdv_classe";
        private const string KeyXp = "cdv_xp";

        // Levels per tree — 70 for every class, with or without a sub-tree.
        public const int MaxLevel = 70;
        public const int MaxLevelSingle = 70;

        // Level cap for a class. Classes with a sub-tree keep the same 70 root cap.
        public static int MaxLevelFor(PlayerClass cls) => MaxLevel;

        public static int MaxLevelFor(Player player)
        {
            // A null player falls back to the shared cap, so callers can ask before a player
            // exists.
            return player == null ? MaxLevel : MaxLevelFor(GetClass(player));
        }

        // Reads the selected class. DEPRECATED names (Mago/Necromante/Huskarl/Skald)
        // are migrated transparently (map them to the new enum values).
        public static PlayerClass GetClass(Player player)
        {
            if (player == null || player.m_customData == null) return PlayerClass.None;
            if (!player.m_customData.TryGetValue(KeyClass, out var stored)) return PlayerClass.None;
            // The current enum names are tried first; only strings that fail to parse fall through
            // to the legacy mapping, and anything unknown reads as no class.
            if (Enum.TryParse<PlayerClass>(stored, out var cls)) return cls;
            switch (stored) // migration of old values
            {
                case "Mago": return PlayerClass.Mage;
                case "Necromante": return PlayerClass.Necromancer;
                case "Huskarl": return PlayerClass.Guardian;
                case "Skald": return PlayerClass.Druid;
                default: return PlayerClass.None;
            }
        }

        // Per-class progress keys (stored under "<key>_<CLASS>" while a class is active).
        private static readonly string[] ProgressKeys = new[]
        {
            "cdv_xp", "cdv_spec", "cdv_talents", "cdv_talents2",
            "cdv_branch", "cdv_subspec", "cdv_ascension",
        };

        public static void SetClass(Player player, PlayerClass cls)
        {
            var old = GetClass(player);
            // Re-selecting the same class returns early, so progress is neither archived nor
            // reset.
            if (old == cls) return;

            // Save the progress of the previous class before switching.
            if (old != PlayerClass.None) ArchiveProgress(player, old);

            // The new class is stored before restoring, so GetLevel in the message below already
            // reads the restored XP.
            player.m_customData[KeyClass] = cls.ToString();

            // Restores this class's progress if it exists; otherwise resets.
            bool restored = cls != PlayerClass.None && RestoreProgress(player, cls);
            // Without an archive the live keys still hold the old class's values, so XP, talents,
            // specs and trials are wiped here.
            if (!restored)
            {
                player.m_customData[KeyXp] = "0";
                TalentSystem.ResetTalents(player);
                SpecSystem.ClearAll(player); // new class = new specialization
                ClassTrialSystem.ResetForNewClass(player);
            }

            // Despawn active pets (their spawn-time bonuses would otherwise stay
            // baked in) and refresh passive effects, which are class-dependent.
            // Done before the message so the new mana pool already shows up.
            Abilities.DespawnAllMinions();
            // Effects are removed before being reapplied so bonuses from the old class are not
            // stacked on the new one.
            PassiveEffects.RemoveAll(player);
            PassiveEffects.EnsureApplied(player);

            if (cls != PlayerClass.None)
            {
                player.Message(MessageHud.MessageType.Center,
                    restored
                        ? Loc.F("ui.class.returned", "You return to the way of the {0} - level {1}, as the gods remember.",
                            Loc.ClassName(cls), GetLevel(player))
                        : Loc.F("ui.class.chosen", "You have chosen the way of the {0}!", Loc.ClassName(cls)));
                Effects.TryPlayAt(player.transform.position, new[] { "vfx_odin_despawn" });
            }
        }

        // Saves the current progress (XP + upgrades) under the class being left.
        private static void ArchiveProgress(Player player, PlayerClass cls)
        {
            foreach (var key in ProgressKeys)
            {
                string archived = key + "_" + cls.ToString();
                // A key absent from live data also deletes its archived copy, so a stale value
                // from an earlier visit cannot come back.
                if (player.m_customData.TryGetValue(key, out var val)) player.m_customData[archived] = val;
                else player.m_customData.Remove(archived);
            }
        }

        // Loads the progress archived for `cls`, if any. Returns true if found.
        private static bool RestoreProgress(Player player, PlayerClass cls)
        {
            // The archived XP key alone decides whether an archive exists; ArchiveProgress only
            // writes it when live XP was present.
            if (!player.m_customData.ContainsKey(KeyXp + "_" + cls.ToString())) return false;
            foreach (var key in ProgressKeys)
            {
                string archived = key + "_" + cls.ToString();
                // Mirrors ArchiveProgress: a missing archived key clears the live key instead of
                // keeping the previous class's value.
                if (player.m_customData.TryGetValue(archived, out var val)) player.m_customData[key] = val;
                else player.m_customData.Remove(key);
            }
            return true;
        }

        public static int GetXp(Player player)
        {
            if (player != null && player.m_customData != null &&
                player.m_customData.TryGetValue(KeyXp, out var s) && int.TryParse(s, out var v))
                return v;
            // Missing or unparsable XP counts as zero.
            return 0;
        }

        // Y = 30*(L-1) + 15*(L-1)*L/2  ->  Y(L+1) - Y(L) = 30 + 15*L
        // L1->2: 30, L2->3: 60, L3->4: 90, ...
        public static int XpThreshold(int level)
        {
            // Cumulative XP to reach a level, e.g. level 4 needs 30*3 + 15*3*4/2 = 90 + 90 = 180.
            // The product is even, so the division is exact.
            return 30 * (level - 1) + 15 * (level - 1) * level / 2;
        }

        // Current displayed level. Admin debug shows the class cap.
        public static int GetLevel(Player player)
        {
            if (Abilities.DebugUnlockAll) return MaxLevelFor(player);
            return GetRealLevel(player);
        }

        // Real level from accumulated XP (ignores debug). Used for the actual unlocks.
        public static int GetRealLevel(Player player)
        {
            int max = MaxLevelFor(player);
            int xp = GetXp(player);
            int level = 1;
            while (level < max && xp >= XpThreshold(level + 1)) level++;
            return level;
        }

        public static void AddXp(Player player, int amount)
        {
            if (player == null || amount <= 0 || GetClass(player) == PlayerClass.None) return;
            int before = GetLevel(player);
            int currentCap = ExperienceRules.LevelCap(player);
            // Stops gaining only when held at a gate below the class cap; at the cap itself XP
            // still accrues up to MaxStoredXp.
            if (before >= currentCap && currentCap < MaxLevelFor(player)) { ExperienceRules.NotifyGate(player); return; }

            int xp = GetXp(player);
            // Clamping to the stored maximum means the gain shown can be less than the amount
            // passed.
            int cappedXp = Mathf.Min(xp + amount, ExperienceRules.MaxStoredXp(player));
            int gained = cappedXp - xp;
            if (gained <= 0) { ExperienceRules.NotifyGate(player); return; }
            player.m_customData[KeyXp] = cappedXp.ToString();
            player.Message(MessageHud.MessageType.TopLeft, Loc.F("ui.class.xpgain", "+{0} class XP", gained));

            // GetLevel returns the cap in debug mode, so there before and after match and no
            // level-up messages are shown.
            int after = GetLevel(player);
            if (after > before)
            {
                player.Message(MessageHud.MessageType.Center, Loc.F("ui.class.levelup", "Class level {0}!", after));
                Effects.TryPlayAt(player.transform.position, new[] { "vfx_odin_despawn" });
                // Ascension prompt — only when the root cap (70) is first reached.
                if (after >= MaxLevelFor(player) && before < MaxLevelFor(player))
                    player.Message(MessageHud.MessageType.Center, Loc.T("ui.class.ascensionready",
                        "Your Ascension is now available at the Temple!"));

                foreach (var ability in Abilities.GetSpells(player))
                    if (ability.UnlockLevel > before && ability.UnlockLevel <= after && ability.UnlockLevel < MaxLevelFor(player))
                        player.Message(MessageHud.MessageType.Center, Loc.F("ui.class.newability", "New ability unlocked: {0}!", ability.Name));

                // Talent points arrive only on milestone levels (every 10).
                if (ClassiPlugin.TalentsEnabled && after / 10 > before / 10)
                    player.Message(MessageHud.MessageType.Center, Loc.T("ui.class.talentpoint", "Talent point available! Pray at the temple to choose."));
            }
        }
    }
}
