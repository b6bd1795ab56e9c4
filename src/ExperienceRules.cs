/*
 * Decides how much class experience a kill is worth and how far a player may level. LevelCap
 * combines the class maximum from ClassSystem with a configured gate, either boss progression or
 * world age. IsGated, MaxStoredXp and GateDescription build on LevelCap, and NotifyGate shows the
 * gate text at most once per ten seconds. Kill XP is worked out in two steps: BaseKillXp scales a
 * creature's health, level and boss flag, then KillXpForPlayer maps the creature's prefab to a
 * biome tier and reduces or zeroes the reward by comparing that tier with the player's level
 * bracket. The message throttles and the set of unmapped prefab names are static state shared by
 * all callers.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    public static class ExperienceRules
    {
        /// <summary>
        /// Kill XP is multiplied by this factor once for each tier the creature's biome sits above
        /// the player's bracket, so one tier above gives a quarter and two tiers above give one
        /// sixteenth.
        /// </summary>
        public const float HigherTierXpPerGap = 0.25f;

        /// <summary>
        /// Holds one cap per value of Progression.TierIndex, starting from no boss defeated.
        /// BossCaps uses these when the configured list is missing or malformed. The array has one
        /// more entry than NextBossNames; its last entry is the cap once every listed boss is done.
        /// </summary>
        private static readonly int[] DefaultBossCaps = new int[] { 10, 20, 30, 40, 50, 60, 70, 70 };

        /// <summary>
        /// Indexed by TierIndex, each entry names the boss whose defeat raises the cap from
        /// caps[tier]. A tier at or past the end of this array means the final cap is reached.
        /// </summary>
        private static readonly string[] NextBossNames = new string[]
        {
            "Eikthyr",
            "The Elder",
            "Bonemass",
            "Moder",
            "Yagluth",
            "The Queen",
            "Fader"
        };

        /// <summary>
        /// Indexed by the 0 to 6 tier used by NativeBiomeTier and PlayerTier. Each name also
        /// supplies the localization key through Loc.Slug.
        /// </summary>
        private static readonly string[] BiomeNames = new string[]
        {
            "Meadows",
            "Black Forest",
            "Swamp",
            "Mountain",
            "Plains",
            "Mistlands",
            "Ashlands"
        };

        /// <summary>
        /// Holds prefab names that have already been warned about, so each unmapped creature is
        /// logged once while the process runs rather than on every kill.
        /// </summary>
        private static readonly HashSet<string> UnknownPrefabs = new HashSet<string>();
        /// <summary>
        /// Earliest Time.time at which the next gate message may be shown. It is shared by all
        /// players rather than kept per player.
        /// </summary>
        private static float _nextGateMessage;
        private static float _nextBiomeMessage;

        public static int LevelCap(Player player)
        {
            // With the Off mode, or an unbound config entry, the class maximum is the cap.
            // World-age example: at 5 days per level on world day 12, the cap is 1 + 12 / 5 = 3,
            // held within 1 to naturalMax.
            int naturalMax = ClassSystem.MaxLevelFor(player);
            LevelGateMode mode = ClassiPlugin.LevelGate == null
                ? LevelGateMode.Off
                : ClassiPlugin.LevelGate.Value;

            switch (mode)
            {
                case LevelGateMode.Bosses:
                {
                    int[] caps = BossCaps(naturalMax);
                    // Clamping keeps a tier index beyond the caps array on the last cap.
                    return caps[Mathf.Clamp(Progression.TierIndex(), 0, caps.Length - 1)];
                }
                case LevelGateMode.WorldAge:
                {
                    // A configured value below 1 is raised to 1, which keeps the division below
                    // from dividing by zero. With no config entry, five days per level is used.
                    int days = ClassiPlugin.WorldDaysPerLevel != null
                        ? Mathf.Max(1, ClassiPlugin.WorldDaysPerLevel.Value)
                        : 5;
                    int worldDay = CurrentWorldDay();
                    return Mathf.Clamp(1 + worldDay / days, 1, naturalMax);
                }
                default:
                    return naturalMax;
            }
        }

        public static bool IsGated(Player player)
        {
            // A player is gated when their XP alone would reach the cap level while the cap is
            // still below the class maximum. Reaching the class maximum itself does not count as a
            // gate.
            return player != null
                && GetNaturalLevel(player) >= LevelCap(player)
                && LevelCap(player) < ClassSystem.MaxLevelFor(player);
        }

        public static int MaxStoredXp(Player player)
        {
            // Returns the highest XP total the player may hold, which is one point below the
            // threshold of the level above the cap. With a cap of 10, XP stops at XpThreshold(11)
            // - 1, so the natural level stays at 10. At the class maximum, the full threshold of
            // that level is the ceiling.
            int cap = LevelCap(player);
            int naturalMax = ClassSystem.MaxLevelFor(player);
            if (cap >= naturalMax)
            {
                return ClassSystem.XpThreshold(naturalMax);
            }
            return ClassSystem.XpThreshold(cap + 1) - 1;
        }

        public static string GateDescription(Player player)
        {
            if (player == null || !IsGated(player))
            {
                return string.Empty;
            }

            // IsGated returned true, which needs a cap below the class maximum. Only the Bosses
            // and WorldAge modes produce such a cap, so LevelGate is bound here.
            LevelGateMode mode = ClassiPlugin.LevelGate.Value;
            if (mode == LevelGateMode.Bosses)
            {
                // Tier 0 names Eikthyr. From tier 7 on there is no next boss.
                int tier = Progression.TierIndex();
                if (tier >= NextBossNames.Length)
                {
                    return Loc.T("ui.xp.finalcap", "Configured final class level cap reached");
                }
                return Loc.F("ui.xp.defeatboss", "Defeat {0} to raise the class level cap", BossName(tier));
            }

            if (mode == LevelGateMode.WorldAge)
            {
                // Reverses the WorldAge cap formula: the cap rises to cap + 1 once worldDay / days
                // reaches cap. For example, a cap of 3 at 5 days per level resumes on day 15.
                int days = Mathf.Max(1, ClassiPlugin.WorldDaysPerLevel.Value);
                int requiredDay = LevelCap(player) * days;
                return Loc.F("ui.xp.resumesday", "Class progression resumes on world day {0}", requiredDay);
            }

            return string.Empty;
        }

        public static void NotifyGate(Player player)
        {
            if (player == null || Time.time < _nextGateMessage)
            {
                return;
            }

            // The timer advances even when the description is empty, so a call made with no gate
            // still postpones the next message.
            _nextGateMessage = Time.time + 10f;
            string message = GateDescription(player);
            if (!string.IsNullOrEmpty(message))
            {
                player.Message(MessageHud.MessageType.TopLeft, message);
            }
        }

        public static int NativeBiomeTier(Character character)
        {
            if (character == null)
            {
                return -1;
            }

            // Matching works on the lowercase prefab name with any clone suffix removed.
            string name = NormalizePrefabName(character.gameObject != null ? character.gameObject.name : string.Empty);
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }

            // Tiers are tested from highest to lowest and the first substring match wins, so a
            // name holding tokens of two tiers gets the higher one. Reordering these checks
            // changes the results.
            if (ContainsAny(name, "charred", "morgen", "asksvin", "volture", "fallenvalkyrie", "bonemawserpent", "bloblava", "fader"))
            {
                return 6;
            }
            if (ContainsAny(name, "seeker", "gjall", "tick", "dverger", "dvergr", "hare", "queen"))
            {
                return 5;
            }
            if (ContainsAny(name, "goblin", "lox", "deathsquito", "growth", "yagluth"))
            {
                return 4;
            }
            if (ContainsAny(name, "wolf", "fenring", "ulv", "cultist", "bat", "stonegolem", "hatchling", "dragon", "serpent", "moder"))
            {
                return 3;
            }
            if (ContainsAny(name, "draugr", "blob", "oozer", "leech", "wraith", "surtling", "abomination", "bonemass"))
            {
                return 2;
            }
            if (ContainsAny(name, "greydwarf", "troll", "skeleton", "ghost", "gd_king", "theelder", "elder", "tentaroot"))
            {
                return 1;
            }
            if (ContainsAny(name, "boar", "neck", "greyling", "deer", "eikthyr"))
            {
                return 0;
            }

            // Returning -1 tells KillXpForPlayer to use the player's own bracket instead of a
            // biome tier.
            if (UnknownPrefabs.Add(name))
            {
                Jotunn.Logger.LogWarning($"No native-biome XP mapping for creature prefab '{name}'; using the receiving player's current bracket.");
            }
            return -1;
        }

        public static int BaseKillXp(Character character)
        {
            if (character == null)
            {
                return 0;
            }
            return CalculateBaseKillXp(character.GetMaxHealth(), character.GetLevel(), character.IsBoss());
        }

        internal static int CalculateBaseKillXp(float maxHealth, int creatureLevel, bool isBoss)
        {
            // Creature level is clamped to 1 to 3. Example: 200 max health at level 2 gives
            // ceil(200 / 2 / 8) = 13 per level, times 2, for 26 XP. A level-1 boss with 5000
            // health hits the 400 unit ceiling, and tripling it gives 1200.
            int level = Mathf.Clamp(creatureLevel, 1, 3);
            int baseUnit = Mathf.Clamp(Mathf.CeilToInt(maxHealth / level / 8f), 2, 400);
            if (isBoss)
            {
                baseUnit *= 3;
            }
            return baseUnit * level;
        }

        public static int KillXpForPlayer(Player player, int baseXp, int nativeTier)
        {
            if (player == null || baseXp <= 0)
            {
                return 0;
            }

            // The bracket comes from ClassSystem.GetLevel, not from the XP-derived level that
            // gating uses.
            int playerLevel = ClassSystem.GetLevel(player);
            int playerTier = PlayerTier(playerLevel);
            // Unmapped creatures, marked by -1, count as belonging to the player's own bracket.
            int effectiveTier = nativeTier >= 0 ? Mathf.Clamp(nativeTier, 0, 6) : playerTier;
            int biomeCap = (effectiveTier + 1) * 10;

            // Comfortable native biomes close at level 10/20/.../60. Ashlands, having no higher
            // tier above it, closes only at the normal level-70 cap.
            if (playerLevel >= biomeCap)
            {
                // Past the biome cap the kill gives zero XP, along with a throttled notice naming
                // the biome.
                NotifyBiomeCap(player, effectiveTier);
                return 0;
            }

            // Negative configured multipliers become 0, which CalculateKillXp turns into no XP.
            float configuredMultiplier = ClassiPlugin.XpMultiplier != null ? Mathf.Max(0f, ClassiPlugin.XpMultiplier.Value) : 1f;
            // CalculateKillXp repeats the biome cap test, so it gives the same result when called
            // on its own.
            return CalculateKillXp(playerLevel, baseXp, effectiveTier, configuredMultiplier);
        }

        internal static int CalculateKillXp(int playerLevel, int baseXp, int nativeTier, float configuredMultiplier)
        {
            if (baseXp <= 0 || configuredMultiplier <= 0f)
            {
                return 0;
            }

            int playerTier = PlayerTier(playerLevel);
            int effectiveTier = nativeTier >= 0 ? Mathf.Clamp(nativeTier, 0, 6) : playerTier;
            if (playerLevel >= (effectiveTier + 1) * 10)
            {
                return 0;
            }

            // Only creatures above the player's bracket are reduced; lower tiers pay full XP until
            // their biome cap. Example: a level 15 player (tier 1) killing a tier-3 creature worth
            // 100 has a gap of 2, giving 100 × 0.0625 = 6.25, rounded to 6.
            int higherTierGap = Mathf.Max(0, effectiveTier - playerTier);
            float multiplier = Mathf.Pow(HigherTierXpPerGap, higherTierGap);
            // Any kill that passes the checks above yields at least 1 XP.
            return Mathf.Max(1, Mathf.RoundToInt(baseXp * multiplier * configuredMultiplier));
        }

        public static int PlayerTier(int level)
        {
            // Level 9 is tier 0 and level 10 is tier 1. All levels from 60 up share tier 6.
            return Mathf.Clamp(level / 10, 0, 6);
        }

        public static string BiomeName(int tier)
        {
            // Out-of-range tiers fall back to the first or last biome. The key is built from the
            // slugged English name, which is also passed to Loc.T.
            string raw = BiomeNames[Mathf.Clamp(tier, 0, BiomeNames.Length - 1)];
            return Loc.T("biome." + Loc.Slug(raw), raw);
        }

        public static string BossName(int tier)
        {
            string raw = NextBossNames[Mathf.Clamp(tier, 0, NextBossNames.Length - 1)];
            return Loc.T("boss." + Loc.Slug(raw), raw);
        }

        private static void NotifyBiomeCap(Player player, int tier)
        {
            if (player == null || Time.time < _nextBiomeMessage)
            {
                return;
            }
            _nextBiomeMessage = Time.time + 10f;
            // This uses a separate throttle from NotifyGate, so a gate message does not suppress a
            // biome message.
            player.Message(MessageHud.MessageType.TopLeft, Loc.F("ui.xp.biomecapped", "{0} enemies no longer grant class XP at level {1}.", BiomeName(tier), (tier + 1) * 10));
        }

        private static string NormalizePrefabName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            const string CloneSuffix = "(Clone)";
            // Everything from the first "(Clone)", in any case, is dropped. Trimming and
            // lowercasing then let the lowercase tokens in ContainsAny match regardless of the
            // original casing.
            int cloneIndex = name.IndexOf(CloneSuffix, StringComparison.OrdinalIgnoreCase);
            if (cloneIndex >= 0)
            {
                name = name.Substring(0, cloneIndex);
            }

            return name.Trim().ToLowerInvariant();
        }

        private static bool ContainsAny(string value, params string[] tokens)
        {
            foreach (string token in tokens)
            {
                // This is an ordinal, case-sensitive match, which is why the name is lowercased
                // first.
                if (value.Contains(token))
                {
                    return true;
                }
            }
            return false;
        }

        private static int GetNaturalLevel(Player player)
        {
            int naturalMax = ClassSystem.MaxLevelFor(player);
            int xp = ClassSystem.GetXp(player);
            // Walks the thresholds upward from level 1, ignoring the gate, and stops at the class
            // maximum. The loop body is empty because the condition does all the work.
            int level = 1;
            for (; level < naturalMax && xp >= ClassSystem.XpThreshold(level + 1); level++)
            {
            }
            return level;
        }

        private static int[] BossCaps(int naturalMax)
        {
            // Works on a copy so the shared defaults are never altered.
            int[] caps = new int[DefaultBossCaps.Length];
            Array.Copy(DefaultBossCaps, caps, caps.Length);

            string raw = ClassiPlugin.BossLevelCaps == null ? string.Empty : ClassiPlugin.BossLevelCaps.Value;
            string[] parts = raw.Split(',');
            // Only a list with exactly as many entries as the defaults is used; any other count
            // keeps the defaults.
            if (parts.Length == caps.Length)
            {
                bool valid = true;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!int.TryParse(parts[i].Trim(), out caps[i]))
                    {
                        // TryParse has already written 0 into the failing slot, and earlier slots
                        // hold parsed values. The whole array is therefore reset to the defaults
                        // below.
                        valid = false;
                        break;
                    }
                }
                if (!valid)
                {
                    Array.Copy(DefaultBossCaps, caps, caps.Length);
                }
            }

            int minimum = 1;
            // Each cap is held between the previous cap and the class maximum, which makes the
            // list non-decreasing. For example, 10,5,30 becomes 10,10,30, and with a class maximum
            // of 60 a trailing 70 becomes 60.
            for (int i = 0; i < caps.Length; i++)
            {
                caps[i] = Mathf.Clamp(caps[i], minimum, naturalMax);
                minimum = caps[i];
            }
            return caps;
        }

        private static int CurrentWorldDay()
        {
            try
            {
                // Negative days, and any exception while the environment is not ready, count as
                // day 0.
                return EnvMan.instance != null ? Mathf.Max(0, EnvMan.instance.GetCurrentDay()) : 0;
            }
            catch
            {
                return 0;
            }
        }
    }
}
