using HarmonyLib;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Scaling del potere del mod su due assi:
    ///  1) TIER di progressione: il danno/cura degli incantesimi e il potere dei minions
    ///     crescono coi boss sconfitti (Eikthyr → … → Fader).
    ///  2) RAMP di livello: da ×0.55 a lv.0 fino a ×1.0 al livello massimo della classe.
    /// Difficoltà (Saga/Midgard/Jotunheim/Ragnarok) scala danni, cure e minions.
    /// </summary>
    public static class Progression
    {
        // Ordine vanilla della progressione boss → chiavi globali (ZoneSystem).
        private static readonly string[] BossKeys = new[]
        {
            "defeated_eikthyr", "defeated_gdking", "defeated_bonemass", "defeated_dragon",
            "defeated_goblinking", "defeated_queen", "defeated_fader",
        };
        // Tier memoizzato perché OnGUI/Update chiama queste formule più volte per frame.

        // Tier = indice dell'ultimo boss sconfitto (ordine BossKeys) + 1:
        // 0 prima di Eikthyr ... 7 dopo Fader.
        private static readonly float[] DamageTier = { 1.00f, 1.40f, 2.00f, 2.80f, 3.80f, 5.00f, 6.50f, 8.00f };
        /// <summary>
        /// Heals grow far slower than damage: ×3 at the last tier against ×8.
        /// </summary>
        private static readonly float[] HealTier = { 1.00f, 1.30f, 1.60f, 1.90f, 2.20f, 2.50f, 2.75f, 3.00f };

        private static int _cachedTier;
        private static float _nextTierCheck;

        public const string MinionPowerKey = "cdv_minion_dmg";

        /// <summary>
        /// Rescans boss global keys at most once per second; between scans the cached tier is
        /// returned.
        /// </summary>
        public static int TierIndex()
        {
            if (ZoneSystem.instance == null) return 0;
            if (Time.time < _nextTierCheck) return _cachedTier;
            _nextTierCheck = Time.time + 1f;
            _cachedTier = 0;
            // Scans from the last boss backwards, so defeating a later boss sets the tier even if
            // earlier keys are missing.
            for (int i = BossKeys.Length - 1; i >= 0; i--)
            {
                if (ZoneSystem.instance.GetGlobalKey(BossKeys[i])) { _cachedTier = i + 1; break; }
            }
            return _cachedTier;
        }

        /// <summary>Ramp: ×0.55 a lv.0, fino a ×1.0 al livello massimo.</summary>
        public static float LevelRamp(int lvl)
        {
            // Example: level 35 of a 70 cap gives 0.55 + 0.45 × 0.5 = 0.775; levels past the cap
            // clamp to 1.0.
            return 0.55f + 0.45f * Mathf.Clamp01((float)lvl / ClassSystem.MaxLevelFor(Player.m_localPlayer));
        }

        public static float DifficultyMult()
        {
            // Before config binding the value falls back to Midgard, which takes the default ×1 branch.
            switch (ClassiPlugin.Difficulty != null ? ClassiPlugin.Difficulty.Value : ModDifficulty.Midgard)
            {
                case ModDifficulty.Saga: return 1.25f;      // relaxed journey
                case ModDifficulty.Jotunheim: return 0.75f; // abilities assist your weapon instead of replacing it
                case ModDifficulty.Ragnarok: return 0.50f;  // brutal attrition
                default: return 1f;                          // Midgard intended balance
            }
        }

        /// <summary>
        /// Treated as enabled before the config is bound.
        /// </summary>
        private static bool Enabled => ClassiPlugin.ProgressionScaling == null || ClassiPlugin.ProgressionScaling.Value;

        /// <summary>Danno incantesimi/minion scalato (con progression ON) oppure il vecchio ×(1+0.07·lvl).</summary>
        public static float Dmg(float baseValue, int lvl)
        {
            if (!Enabled) return baseValue * (1f + 0.07f * lvl) * DifficultyMult();
            // Example: after Bonemass (tier 3, ×2.8), ramp 0.775, Midgard: base 10 becomes about
            // 21.7.
            return baseValue * DamageTier[TierIndex()] * LevelRamp(lvl) * DifficultyMult();
        }

        /// <summary>
        /// Never rounds below 1, so tiny bases still deal damage.
        /// </summary>
        public static int DmgInt(int baseValue, int lvl) => Mathf.Max(1, Mathf.RoundToInt(Dmg(baseValue, lvl)));

        /// <summary>Cura scalata (con progression ON) oppure il vecchio ×(1+0.025·lvl).</summary>
        public static float Heal(float baseValue, int lvl)
        {
            if (!Enabled) return baseValue * (1f + 0.025f * lvl) * DifficultyMult();
            return baseValue * HealTier[TierIndex()] * LevelRamp(lvl) * DifficultyMult();
        }

        public static int HealInt(int baseValue, int lvl) => Mathf.Max(1, Mathf.RoundToInt(Heal(baseValue, lvl)));

        /// <summary>
        /// Moltiplicatore di potere dei minions custom (scritto nel ZDO), limitato fra ×0.15 e ×3.
        /// Con progression OFF resta solo la difficoltà. La potion cdv_pact resta un bonus relativo separato ×1.2.
        /// </summary>
        public static float MinionPower(int lvl)
        {
            if (!Enabled) return DifficultyMult(); // old behavior: level ramp came from LevelScale() at spawn
            // Example: tier 7 ×8 at full ramp and Saga gives 0.35 × 8 × 1.25 = 3.5, clamped to 3.
            return Mathf.Clamp(0.35f * DamageTier[TierIndex()] * LevelRamp(lvl) * DifficultyMult(), 0.15f, 3.0f);
        }

        public static void Apply(Harmony harmony)
        {
            var mi = AccessTools.Method(typeof(Character), nameof(Character.Damage));
            if (mi == null) { Jotunn.Logger.LogError("Character.Damage not found: minion damage will not scale."); return; }
            harmony.Patch(mi, prefix: new HarmonyMethod(typeof(Progression).GetMethod(nameof(DamagePrefix), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)));
        }

        /// <summary>
        /// Runs on every Character.Damage; only hits whose non-player attacker carries the
        /// cdv_minion flag in its ZDO are scaled.
        /// </summary>
        private static void DamagePrefix(HitData hit)
        {
            if (hit == null) return;
            Character attacker = hit.GetAttacker();
            if (attacker == null || attacker.IsPlayer()) return;
            ZNetView nv = attacker.m_nview;
            if (nv == null || !nv.IsValid()) return;
            ZDO zdo = nv.GetZDO();
            if (zdo.GetInt("cdv_minion", 0) == 0) return;
            float power = zdo.GetFloat(MinionPowerKey, 1f);
            long pactUntil = zdo.GetLong("cdv_pact", 0L);
            // The pact bonus applies only while network time is before the stored expiry,
            // multiplying on top of the stored power.
            if (pactUntil > 0L && ZNet.instance != null && ZNet.instance.GetTimeSeconds() < pactUntil)
                power *= zdo.GetFloat("cdv_pact_mult", 1.2f);
            // Skips the modify when the factor is effectively 1.
            if (!Mathf.Approximately(power, 1f)) hit.m_damage.Modify(power);
        }
    }
}
