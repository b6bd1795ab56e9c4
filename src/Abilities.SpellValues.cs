/*
 * Computes the numbers behind each class ability (damage, healing, radius, duration and counts),
 * recomputing each from the talents of LP on every call. Base values come either from Progression,
 * which scales a fixed base by the ability level, or from fixed constants plus per-rank steps read
 * through TalentSystem.Rank and Has. The Adj methods then multiply a base by TalentSystem.Mult
 * talent factors and by either an element multiplier from TalentSystem.DamageMult or the shared
 * TalentSystem.HealMult, and round to an int. The class holds no state here, so the order in which
 * these methods are called does not matter.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    public static partial class Abilities
    {
        /// <summary>
        /// Six Mult factors and the blunt element multiplier are multiplied together, so matching
        /// talents compound rather than add. When AltSpec is true, a further flat 1.5x is applied
        /// on top of the talent factors.
        /// </summary>
        private static int AdjHornDamage(int lvl)
        {
            return Mathf.RoundToInt(HornDamage(lvl) *
                (AltSpec ? 1.5f : 1f) *
                TalentSystem.Mult(LP, "gua_hornbreaker", 1.4f) *
                TalentSystem.Mult(LP, "vg_warhorn", 1.26f) *
                TalentSystem.Mult(LP, "wrd_hornforce", 1.4f) *
                TalentSystem.Mult(LP, "snt_hornforce", 1.4f) *
                TalentSystem.Mult(LP, "wbr_hornforce", 1.4f) *
                TalentSystem.DamageMult(LP, "blunt"));
        }

        /// <summary>
        /// The duration is 20 seconds plus 5 per snt_thornlong rank, so rank 2 gives 30 seconds.
        /// </summary>
        private static float ThornplateDuration()
        {
            return 20f + 5f * TalentSystem.Rank(LP, "snt_thornlong");
        }

        /// <summary>
        /// Rank scaling is linear here: each snt_thornforce rank adds 10% of the level-scaled base
        /// of 10, so rank 3 multiplies it by 1.3.
        /// </summary>
        private static int ThornplateReflect(int lvl)
        {
            return Mathf.RoundToInt(Progression.Dmg(10f, lvl) *
                (1f + 0.1f * TalentSystem.Rank(LP, "snt_thornforce")));
        }

        private static int EarthbreakerDamage(int lvl)
        {
            return Progression.DmgInt(26, lvl);
        }

        /// <summary>
        /// The radius is 8 plus one unit per cru_earthwide rank, plus 2 more with cru_notable; rank
        /// 2 with the notable gives 12.
        /// </summary>
        private static float EarthbreakerRadius()
        {
            return 8f + TalentSystem.Rank(LP, "cru_earthwide") +
                (TalentSystem.Has(LP, "cru_notable") ? 2f : 0f);
        }

        /// <summary>
        /// Only two factors apply here, cru_earthforce and the blunt element multiplier. Unlike the
        /// shared Adj helper there is no floor, so a tiny product can round to 0.
        /// </summary>
        private static int AdjEarthbreakerDamage(int lvl)
        {
            return Mathf.RoundToInt(EarthbreakerDamage(lvl) *
                TalentSystem.Mult(LP, "cru_earthforce", 1.4f) *
                TalentSystem.DamageMult(LP, "blunt"));
        }

        // --- paladin ---

        private static float HolyRadius()
        {
            // Two talents, pal_reach and tmp_reach, each add one unit per rank to the same base of
            // 8.
            return 8f + TalentSystem.Rank(LP, "pal_reach") +
                TalentSystem.Rank(LP, "tmp_reach");
        }

        private static float HolyBuffDuration()
        {
            return 20f;
        }

        /// <summary>
        /// The result is a whole number: 15, plus 2 per tmp_blessforce rank, plus 5 with
        /// pal_notable. Rank 2 with the notable gives 24.
        /// </summary>
        private static int BlessLightAttack()
        {
            return 15 + 2 * TalentSystem.Rank(LP, "tmp_blessforce")
                + (TalentSystem.Has(LP, "pal_notable") ? 5 : 0);
        }

        private static int BlessLightArmor()
        {
            return 20;
        }

        /// <summary>
        /// The radius is 6 plus one unit per lbr_conswide rank, plus 2 with tmp_notable.
        /// </summary>
        private static float HolyGroundRadius()
        {
            return 6f + TalentSystem.Rank(LP, "lbr_conswide") +
                (TalentSystem.Has(LP, "tmp_notable") ? 2f : 0f);
        }

        /// <summary>
        /// The two duration ranks are summed before doubling, so ranks 1 and 2 give 8 + 2 × 3 = 14
        /// seconds.
        /// </summary>
        private static float HolyGroundDuration()
        {
            return 8f + 2f * (TalentSystem.Rank(LP, "tmp_conslong") +
                TalentSystem.Rank(LP, "lbr_conslong"));
        }

        /// <summary>
        /// The result is clamped to at least 1, so a consecration heal tick never rounds to zero at
        /// low levels or with a small HealMult.
        /// </summary>
        private static int AdjConsecrationHeal(int lvl)
        {
            return Mathf.Max(1, Mathf.RoundToInt(Progression.Heal(5f, lvl) *
                (1f + 0.1f * TalentSystem.Rank(LP, "tmp_consforce")) * TalentSystem.HealMult(LP)));
        }

        /// <summary>
        /// Consecration damage scales with the spirit element multiplier, as do Smite, Holy Nova
        /// and Wrath below.
        /// </summary>
        private static int AdjConsecrationDamage(int lvl)
        {
            return Mathf.RoundToInt(Progression.Dmg(6f, lvl) *
                TalentSystem.Mult(LP, "lbr_consforce", 1.5f) * TalentSystem.DamageMult(LP, "spirit"));
        }

        /// <summary>
        /// Each tmp_handforce rank adds 10% linearly before HealMult is applied; rank 2 gives 1.2
        /// times the level-scaled base of 30.
        /// </summary>
        private static int AdjLayOnHandsHeal(int lvl)
        {
            return Mathf.RoundToInt(Progression.Heal(30f, lvl) *
                (1f + 0.1f * TalentSystem.Rank(LP, "tmp_handforce")) * TalentSystem.HealMult(LP));
        }

        /// <summary>
        /// This is a flat armor amount, not a multiplier: 30 plus 6 per tmp_shieldforce rank.
        /// </summary>
        private static int DivineShieldArmor()
        {
            return 30 + 6 * TalentSystem.Rank(LP, "tmp_shieldforce");
        }

        private static float DivineShieldDuration()
        {
            return 20f + 5f * TalentSystem.Rank(LP, "tmp_shieldlong");
        }

        /// <summary>
        /// Each tmp_beaconforce rank adds 10% linearly, and the product is then scaled by HealMult
        /// and rounded.
        /// </summary>
        private static int AdjBeaconHeal(int lvl)
        {
            return Mathf.RoundToInt(Progression.Heal(24f, lvl) *
                (1f + 0.1f * TalentSystem.Rank(LP, "tmp_beaconforce")) * TalentSystem.HealMult(LP));
        }

        /// <summary>
        /// The duration is 10 seconds plus 3 per tmp_beaconlong rank.
        /// </summary>
        private static float BeaconDuration()
        {
            return 10f + 3f * TalentSystem.Rank(LP, "tmp_beaconlong");
        }

        /// <summary>
        /// Progression.DmgInt returns an int directly, which suits single hits; the per-tick values
        /// further down use float Dmg and Heal instead.
        /// </summary>
        private static int SmiteDamage(int lvl)
        {
            return Progression.DmgInt(18, lvl);
        }

        /// <summary>
        /// The spirit element multiplier applies after lbr_smiteforce, and both multiply the
        /// level-scaled base of 18.
        /// </summary>
        private static int AdjSmiteDamage(int lvl)
        {
            return Mathf.RoundToInt(SmiteDamage(lvl) *
                TalentSystem.Mult(LP, "lbr_smiteforce", 1.4f) * TalentSystem.DamageMult(LP, "spirit"));
        }

        private static int HolyNovaDamage(int lvl)
        {
            return Progression.DmgInt(16, lvl);
        }

        private static float HolyNovaRadius()
        {
            // The radius is 6 plus one unit per lbr_novawide rank.
            return 6f + TalentSystem.Rank(LP, "lbr_novawide");
        }

        private static int AdjHolyNovaDamage(int lvl)
        {
            return Mathf.RoundToInt(HolyNovaDamage(lvl) *
                TalentSystem.Mult(LP, "lbr_novaforce", 1.5f) * TalentSystem.DamageMult(LP, "spirit"));
        }

        private static int WrathDamage(int lvl)
        {
            return Progression.DmgInt(24, lvl);
        }

        private static float WrathRadius()
        {
            // The radius is 10 plus two units per lbr_wrathwide rank, so rank 3 gives 16.
            return 10f + 2f * TalentSystem.Rank(LP, "lbr_wrathwide");
        }

        private static int AdjWrathDamage(int lvl)
        {
            return Mathf.RoundToInt(WrathDamage(lvl) *
                TalentSystem.Mult(LP, "lbr_wrathforce", 1.4f) * TalentSystem.DamageMult(LP, "spirit"));
        }

        /// <summary>
        /// This group of methods only sets level-scaled bases; talent and element factors are
        /// applied later by their Adj counterparts.
        /// </summary>
        private static int ThornDamage(int lvl)
        {
            return Progression.DmgInt(13, lvl);
        }

        private static int RootsDamage(int lvl)
        {
            return Progression.DmgInt(18, lvl);
        }

        private static int RegrowthHeal(int lvl)
        {
            return Progression.HealInt(22, lvl);
        }

        private static int EmbraceHeal(int lvl)
        {
            return Progression.HealInt(29, lvl);
        }

        private static int YggdrasilHeal(int lvl)
        {
            return Progression.HealInt(41, lvl);
        }

        private static int YggdrasilDamage(int lvl)
        {
            return Progression.DmgInt(16, lvl);
        }

        /// <summary>
        /// The value stays a float so that AdjBloomHeal rounds only once, after every multiplier
        /// has been applied.
        /// </summary>
        private static float BloomHealPerTick(int lvl)
        {
            return Progression.Heal(4.2f, lvl);
        }

        private static int ThornSapDamage(int lvl)
        {
            return Progression.DmgInt(10, lvl);
        }

        /// <summary>
        /// This is the only caller of the shared Adj helper in this code. It applies the pierce
        /// multiplier with a floor of 1.
        /// </summary>
        private static int AdjThornSapDamage(int lvl)
        {
            return Adj(ThornSapDamage(lvl), "pierce");
        }

        /// <summary>
        /// The value stays a float so that AdjBloomPoison rounds once, at the end.
        /// </summary>
        private static float BloomPoisonPerTick(int lvl)
        {
            return Progression.Dmg(4.75f, lvl);
        }

        /// <summary>
        /// The two poison talents compound with each other and with the poison element multiplier,
        /// and the result is floored at 1.
        /// </summary>
        private static int AdjBloomPoison(int lvl)
        {
            return Mathf.Max(1, Mathf.RoundToInt(BloomPoisonPerTick(lvl) *
                TalentSystem.Mult(LP, "tw_toxicbloom", 1.5f) *
                TalentSystem.Mult(LP, "tw_corrosion", 1.5f) *
                TalentSystem.DamageMult(LP, "poison")));
        }

        /// <summary>
        /// The base is 12, or 20 with tw_fury, plus per-rank steps, and BuffDurationMult then
        /// scales the whole sum rather than just the base. For example, tw_fury, tw_longfury rank 1
        /// and sk_furylong rank 2 give (20 + 4 + 6) × BuffDurationMult.
        /// </summary>
        private static float NatureFuryDuration()
        {
            return ((TalentSystem.Has(LP, "tw_fury") ? 20f : 12f) +
                4f * TalentSystem.Rank(LP, "tw_longfury") +
                3f * TalentSystem.Rank(LP, "sk_furylong")) * BuffDurationMult();
        }

        /// <summary>
        /// This builds on BlessingRadius, so every talent that widens the blessing also widens
        /// Nature's Fury, before the flat 3 and 4 from the two flags are added.
        /// </summary>
        private static float NatureFuryRadius()
        {
            return BlessingRadius() +
                (TalentSystem.Has(LP, "tw_widefury") ? 3f : 0f) +
                (TalentSystem.Has(LP, "tw_capstone") ? 4f : 0f);
        }

        /// <summary>
        /// Reach talents from many trees are summed here. rs_reach also feeds BloomRadius, so that
        /// one talent widens both. With no talents the radius is 8.
        /// </summary>
        private static float BlessingRadius()
        {
            return 8f + 2f * TalentSystem.Rank(LP, "dru_reach") +
                1.5f * TalentSystem.Rank(LP, "lk_grace") +
                (TalentSystem.Has(LP, "dru_natureswrath") ? 2f : 0f) +
                TalentSystem.Rank(LP, "wd_reach") + TalentSystem.Rank(LP, "sk_reach") +
                TalentSystem.Rank(LP, "rs_reach") +
                (TalentSystem.Has(LP, "sk_capstone") ? 3f : 0f) +
                (TalentSystem.Has(LP, "lif_capstone") ? 3f : 0f);
        }

        /// <summary>
        /// The lif_regrow and gk_regrow ranks share one linear term of 8% per rank: ranks 2 and 1
        /// give 1.24x, which then compounds with dru_mender and HealMult.
        /// </summary>
        private static int AdjRegrowthHeal(int lvl)
        {
            return Mathf.RoundToInt(RegrowthHeal(lvl) *
                TalentSystem.Mult(LP, "dru_mender", 1.25f) *
                (1f + 0.08f * (TalentSystem.Rank(LP, "lif_regrow") +
                    TalentSystem.Rank(LP, "gk_regrow"))) *
                TalentSystem.HealMult(LP));
        }

        /// <summary>
        /// Two talent factors and the pierce multiplier compound, and the result has no floor.
        /// </summary>
        private static int AdjThornDamage(int lvl)
        {
            return Mathf.RoundToInt(ThornDamage(lvl) *
                TalentSystem.Mult(LP, "dru_sharpthorns", 1.3f) *
                TalentSystem.Mult(LP, "tw_venomtip", 1.2f) *
                TalentSystem.DamageMult(LP, "pierce"));
        }

        /// <summary>
        /// There are only two bases, 12 or 20, and BuffDurationMult scales whichever one applies.
        /// </summary>
        private static float ForestBlessingDuration()
        {
            return (TalentSystem.Has(LP, "dru_longblessing") ? 20f : 12f) * BuffDurationMult();
        }

        /// <summary>
        /// Six talents from different trees widen the bloom. rs_reach is counted here as well as in
        /// BlessingRadius.
        /// </summary>
        private static float BloomRadius()
        {
            return 6f + TalentSystem.Rank(LP, "dru_widebloom") +
                TalentSystem.Rank(LP, "lk_blossom") + TalentSystem.Rank(LP, "tw_spikes") +
                TalentSystem.Rank(LP, "rs_reach") + TalentSystem.Rank(LP, "lif_bloomwide") +
                (TalentSystem.Has(LP, "gk_notable") ? 2f : 0f);
        }

        /// <summary>
        /// The four duration ranks share one 3-second-per-rank term. syn_venomancer is checked with
        /// HasSynergy rather than Has and adds a flat 4 seconds outside that sum.
        /// </summary>
        private static float BloomDuration()
        {
            return 12f + 3f * (TalentSystem.Rank(LP, "dru_longbloom") +
                TalentSystem.Rank(LP, "lk_springs") + TalentSystem.Rank(LP, "lif_bloomlong") +
                TalentSystem.Rank(LP, "gk_bloomlong")) +
                (TalentSystem.HasSynergy(LP, "syn_venomancer") ? 4f : 0f);
        }

        /// <summary>
        /// Two Mult factors, a linear 10%-per-rank term over two talents, and HealMult all
        /// compound. The result is floored at 1 so a bloom tick always heals something.
        /// </summary>
        private static int AdjBloomHeal(int lvl)
        {
            return Mathf.Max(1, Mathf.RoundToInt(BloomHealPerTick(lvl) *
                TalentSystem.Mult(LP, "dru_bloom", 1.5f) *
                TalentSystem.Mult(LP, "lk_meadow", 1.5f) *
                (1f + 0.1f * (TalentSystem.Rank(LP, "lif_bloomforce") +
                    TalentSystem.Rank(LP, "gk_bloomforce"))) *
                TalentSystem.HealMult(LP)));
        }

        /// <summary>
        /// The base is 20, or 30 with dru_longwind, plus three per-rank steps, and BuffDurationMult
        /// scales the entire sum.
        /// </summary>
        private static float WindsGraceDuration()
        {
            return ((TalentSystem.Has(LP, "dru_longwind") ? 30f : 20f) +
                5f * TalentSystem.Rank(LP, "dru_gale") +
                3f * TalentSystem.Rank(LP, "sk_windgrace") +
                3f * TalentSystem.Rank(LP, "gk_windforce")) * BuffDurationMult();
        }

        /// <summary>
        /// The radius is 8 plus one unit each per dru_wideroots and gk_rootwide rank.
        /// </summary>
        private static float RootsRadius()
        {
            return 8f + TalentSystem.Rank(LP, "dru_wideroots") + TalentSystem.Rank(LP, "gk_rootwide");
        }

        /// <summary>
        /// Three kinds of scaling compound here: two Mult factors, a linear 10% per gk_rootforce
        /// rank, and the pierce multiplier.
        /// </summary>
        private static int AdjRootsDamage(int lvl)
        {
            return Mathf.RoundToInt(RootsDamage(lvl) *
                TalentSystem.Mult(LP, "dru_deeproots", 1.3f) * TalentSystem.Mult(LP, "tw_impale", 1.2f) *
                (1f + 0.1f * TalentSystem.Rank(LP, "gk_rootforce")) *
                TalentSystem.DamageMult(LP, "pierce"));
        }

        /// <summary>
        /// Three talents from different trees share one 8%-per-rank term, which then compounds with
        /// dru_embrace and HealMult.
        /// </summary>
        private static int AdjEmbraceHeal(int lvl)
        {
            return Mathf.RoundToInt(EmbraceHeal(lvl) *
                TalentSystem.Mult(LP, "dru_embrace", 1.3f) *
                (1f + 0.08f * (TalentSystem.Rank(LP, "sk_embraceforce") +
                    TalentSystem.Rank(LP, "bm_embraceforce") +
                    TalentSystem.Rank(LP, "lif_embraceforce"))) *
                TalentSystem.HealMult(LP));
        }

        /// <summary>
        /// The base is 10, or 20 with dru_lasting, plus 5 seconds per rank across three talents,
        /// with the whole sum scaled by BuffDurationMult.
        /// </summary>
        private static float EmbraceDuration()
        {
            return ((TalentSystem.Has(LP, "dru_lasting") ? 20f : 10f) +
                5f * TalentSystem.Rank(LP, "lk_wardens") +
                5f * TalentSystem.Rank(LP, "sk_embracelong") +
                5f * TalentSystem.Rank(LP, "lif_embracelong")) * BuffDurationMult();
        }

        /// <summary>
        /// Each lif_yggforce rank adds 12% linearly, on top of two compounding Mult factors and
        /// HealMult.
        /// </summary>
        private static int AdjYggdrasilHeal(int lvl)
        {
            return Mathf.RoundToInt(YggdrasilHeal(lvl) *
                TalentSystem.Mult(LP, "dru_yggdrasil", 1.5f) *
                TalentSystem.Mult(LP, "lk_lifegiver", 1.5f) *
                (1f + 0.12f * TalentSystem.Rank(LP, "lif_yggforce")) *
                TalentSystem.HealMult(LP));
        }

        /// <summary>
        /// The damage half of Yggdrasil scales with the pierce element multiplier, while the heal
        /// half uses HealMult instead.
        /// </summary>
        private static int AdjYggdrasilDamage(int lvl)
        {
            return Mathf.RoundToInt(YggdrasilDamage(lvl) *
                TalentSystem.Mult(LP, "tw_worldthorn", 1.4f) * TalentSystem.Mult(LP, "tw_worldrage", 1.4f) *
                TalentSystem.DamageMult(LP, "pierce"));
        }

        /// <summary>
        /// The drain values come as a damage and heal pair, each scaled separately by Progression.
        /// </summary>
        private static int DrainDamage(int lvl)
        {
            return Progression.DmgInt(12, lvl);
        }

        private static int DrainHeal(int lvl)
        {
            return Progression.HealInt(10, lvl);
        }

        private static int OozeDamage(int lvl)
        {
            return Progression.DmgInt(18, lvl);
        }

        private static int ToxicTickDamage(int lvl)
        {
            return Progression.DmgInt(7, lvl);
        }

        private static int SpectralDamage(int lvl)
        {
            return Progression.DmgInt(18, lvl);
        }

        /// <summary>
        /// The skeleton cap is one below level 40 and two from level 40 on (integer division,
        /// clamped to 1..2), plus talent bonuses. This method reads Player.m_localPlayer rather
        /// than LP and skips every bonus when that is null. For example, level 45 with bl_horde
        /// rank 2 and bl_notable gives 2 + 2 + 1 = 5.
        /// </summary>
        private static int MaxSkeletons(int lvl)
        {
            Player p = Player.m_localPlayer;
            int bonus = 0;
            if (p != null)
            {
                bonus += TalentSystem.Has(p, "bn_notable") ? 1 : 0;
                bonus += TalentSystem.Rank(p, "bl_horde");
                bonus += TalentSystem.Has(p, "bl_notable") ? 1 : 0;
                bonus += TalentSystem.Has(p, "bl_capstone") ? 1 : 0;
            }
            // The clamp also holds negative levels at 1: lvl -50 gives 1 + (-1) = 0, which is
            // clamped to 1. Bonuses are added after the clamp, so they can push the cap past 2.
            return Mathf.Clamp(1 + lvl / 40, 1, 2) + bonus;
        }

        // --- shared ---

        private static int Adj(int baseValue, string element)
        {
            // This shared helper applies the element multiplier, rounds, and floors at 1, so every
            // hit routed through it deals at least 1.
            return Mathf.Max(1, Mathf.RoundToInt(baseValue * TalentSystem.DamageMult(LP, element)));
        }

        // --- mage ---

        private static float FrostNovaRadius()
        {
            // mage_widenova scales only the base of 8. The permafrost 3 and the per-rank
            // dst_frostreach units are added unscaled.
            return 8f * TalentSystem.Mult(LP, "mage_widenova", 1.25f) +
                (TalentSystem.Has(LP, "mage_permafrost") ? 3f : 0f) +
                TalentSystem.Rank(LP, "dst_frostreach");
        }

        /// <summary>
        /// The count is 5 shards, or 7 with mage_splitter.
        /// </summary>
        private static int IceShardCount()
        {
            return TalentSystem.Has(LP, "mage_splitter") ? 7 : 5;
        }

        /// <summary>
        /// The base is 12, or 16 with mage_inferno, plus one per dst_combustion rank.
        /// </summary>
        private static int RingCount()
        {
            return (TalentSystem.Has(LP, "mage_inferno") ? 16 : 12) + TalentSystem.Rank(LP, "dst_combustion");
        }

        /// <summary>
        /// The base is 8, or 12 with mage_tempest, plus one per dst_stormsurge rank.
        /// </summary>
        private static int StormBolts()
        {
            return (TalentSystem.Has(LP, "mage_tempest") ? 12 : 8) + TalentSystem.Rank(LP, "dst_stormsurge");
        }

        /// <summary>
        /// The count is 10 meteors, or 13 with mage_meteormastery.
        /// </summary>
        private static int MeteorCount()
        {
            return TalentSystem.Has(LP, "mage_meteormastery") ? 13 : 10;
        }

        private static int FlameWaveDamage(int lvl)
        {
            return Progression.DmgInt(10, lvl);
        }

        private static int PillarDamage(int lvl)
        {
            return Progression.DmgInt(30, lvl);
        }

        /// <summary>
        /// The burning tick stays a float so that AdjBurningTick rounds once, after its
        /// multipliers.
        /// </summary>
        private static float BurningTick(int lvl)
        {
            return Progression.Dmg(6f, lvl);
        }

        private static int AdjFlameWaveDamage(int lvl)
        {
            return Mathf.RoundToInt(FlameWaveDamage(lvl) * TalentSystem.Mult(LP, "pyr_waverider", 1.5f) * TalentSystem.DamageMult(LP, "fire"));
        }

        private static int AdjPillarDamage(int lvl)
        {
            return Mathf.RoundToInt(PillarDamage(lvl) * TalentSystem.Mult(LP, "pyr_pillarforce", 1.5f) * TalentSystem.DamageMult(LP, "fire"));
        }

        /// <summary>
        /// Searing ground and the fire element multiplier scale the float tick before it is
        /// rounded, and the result has no floor.
        /// </summary>
        private static int AdjBurningTick(int lvl)
        {
            return Mathf.RoundToInt(BurningTick(lvl) * TalentSystem.Mult(LP, "smn_searingground", 1.32f) * TalentSystem.DamageMult(LP, "fire"));
        }

        private static float BurningGroundRadius()
        {
            return 4f + TalentSystem.Rank(LP, "smn_groundcrew");
        }

        /// <summary>
        /// The duration is 8 seconds plus 2 per smn_lastingash rank.
        /// </summary>
        private static float BurningGroundDuration()
        {
            return 8f + 2f * TalentSystem.Rank(LP, "smn_lastingash");
        }

        /// <summary>
        /// The cap is one imp, plus one per smn_twinimp rank, plus one with smn_capstone.
        /// </summary>
        private static int FireImpCap()
        {
            return 1 + TalentSystem.Rank(LP, "smn_twinimp") + (TalentSystem.Has(LP, "smn_capstone") ? 1 : 0);
        }

        private static int LegionCount()
        {
            return 3 + TalentSystem.Rank(LP, "smn_greaterlegion");
        }

        /// <summary>
        /// The lifetime is 60 seconds plus 10 per smn_legiondrill rank.
        /// </summary>
        private static float LegionLifetime()
        {
            return 60f + 10f * TalentSystem.Rank(LP, "smn_legiondrill");
        }

        private static int GlacialSpikeDamage(int lvl)
        {
            return Progression.DmgInt(22, lvl);
        }

        /// <summary>
        /// The tick stays a float, and AdjBlizzardTick rounds it.
        /// </summary>
        private static float BlizzardTickDamage(int lvl)
        {
            return Progression.Dmg(8f, lvl);
        }

        private static int AbsoluteZeroDamage(int lvl)
        {
            return Progression.DmgInt(26, lvl);
        }

        /// <summary>
        /// The grasp tick stays a float for the same single-rounding reason, and AdjGraspTick
        /// rounds it.
        /// </summary>
        private static float GraspTickDamage(int lvl)
        {
            return Progression.Dmg(5f, lvl);
        }

        private static int FimbulBlastDamage(int lvl)
        {
            return Progression.DmgInt(20, lvl);
        }

        private static int ChainDamage(int lvl)
        {
            return Progression.DmgInt(20, lvl);
        }

        private static float FieldTickDamage(int lvl)
        {
            return Progression.Dmg(7f, lvl);
        }

        private static int ThorBoltDamage(int lvl)
        {
            return Progression.DmgInt(22, lvl);
        }

        private static float BallTickDamage(int lvl)
        {
            return Progression.Dmg(7f, lvl);
        }

        private static int EyeBoltDamage(int lvl)
        {
            return Progression.DmgInt(16, lvl);
        }

        private static int AdjGlacialSpikeDamage(int lvl)
        {
            return Mathf.RoundToInt(GlacialSpikeDamage(lvl) * TalentSystem.Mult(LP, "cry_spikeforce", 1.4f) * TalentSystem.DamageMult(LP, "frost"));
        }

        private static float BlizzardRadius()
        {
            return 8f + TalentSystem.Rank(LP, "cry_blizzwide");
        }

        private static int AdjBlizzardTick(int lvl)
        {
            return Mathf.RoundToInt(BlizzardTickDamage(lvl) * TalentSystem.Mult(LP, "cry_blizzforce", 1.5f) * TalentSystem.DamageMult(LP, "frost"));
        }

        /// <summary>
        /// cry_zero adds a separate 1.25x that compounds with the cry_zeroforce factor and the
        /// frost multiplier.
        /// </summary>
        private static int AdjAbsoluteZeroDamage(int lvl)
        {
            return Mathf.RoundToInt(AbsoluteZeroDamage(lvl) *
                TalentSystem.Mult(LP, "cry_zeroforce", 1.4f) *
                (TalentSystem.Has(LP, "cry_zero") ? 1.25f : 1f) * TalentSystem.DamageMult(LP, "frost"));
        }

        /// <summary>
        /// The duration is 25 seconds plus 5 per fw_armorlong rank.
        /// </summary>
        private static float FrostArmorDuration()
        {
            return 25f + 5f * TalentSystem.Rank(LP, "fw_armorlong");
        }

        private static float GraspRadius()
        {
            return 5f + TalentSystem.Rank(LP, "fw_graspwide");
        }

        private static int AdjGraspTick(int lvl)
        {
            return Mathf.RoundToInt(GraspTickDamage(lvl) * TalentSystem.Mult(LP, "fw_graspforce", 1.5f) * TalentSystem.DamageMult(LP, "frost"));
        }

        private static float FimbulRadius()
        {
            // The radius is 12, or 15 with fw_capstone. fw_capstone also widens DomeRadius.
            return 12f + (TalentSystem.Has(LP, "fw_capstone") ? 3f : 0f);
        }

        private static int AdjFimbulBlastDamage(int lvl)
        {
            return Mathf.RoundToInt(FimbulBlastDamage(lvl) * TalentSystem.Mult(LP, "fw_fimbulforce", 1.5f) * TalentSystem.DamageMult(LP, "frost"));
        }

        private static int ChainJumps()
        {
            // The count is two jumps plus one per st_chainjump rank.
            return 2 + TalentSystem.Rank(LP, "st_chainjump");
        }

        private static int AdjChainDamage(int lvl)
        {
            return Mathf.RoundToInt(ChainDamage(lvl) * TalentSystem.Mult(LP, "st_chainforce", 1.4f) * TalentSystem.DamageMult(LP, "lightning"));
        }

        private static float FieldRadius()
        {
            return 4f + TalentSystem.Rank(LP, "st_fieldwide");
        }

        private static float FieldDuration()
        {
            // The duration is 6 seconds plus 2 per st_fieldlong rank.
            return 6f + 2f * TalentSystem.Rank(LP, "st_fieldlong");
        }

        private static int AdjFieldTick(int lvl)
        {
            return Mathf.RoundToInt(FieldTickDamage(lvl) * TalentSystem.Mult(LP, "st_fieldforce", 1.5f) * TalentSystem.DamageMult(LP, "lightning"));
        }

        private static int AdjThorBoltDamage(int lvl)
        {
            return Mathf.RoundToInt(ThorBoltDamage(lvl) * TalentSystem.Mult(LP, "st_wrathforce", 1.4f) * TalentSystem.DamageMult(LP, "lightning"));
        }

        private static float BlinkDistance()
        {
            // The distance is 10 units plus 2 per tm_blinkrange rank.
            return 10f + 2f * TalentSystem.Rank(LP, "tm_blinkrange");
        }

        private static float ShroudDuration()
        {
            return 15f + 5f * TalentSystem.Rank(LP, "tm_shroudlong");
        }

        private static float BallDuration()
        {
            // The duration is 6 seconds plus one per tm_balllife rank.
            return 6f + TalentSystem.Rank(LP, "tm_balllife");
        }

        private static int AdjBallTick(int lvl)
        {
            return Mathf.RoundToInt(BallTickDamage(lvl) * TalentSystem.Mult(LP, "tm_ballforce", 1.4f) * TalentSystem.DamageMult(LP, "lightning"));
        }

        private static float EyeRadius()
        {
            return 10f + TalentSystem.Rank(LP, "tm_eyewide");
        }

        private static int AdjEyeBoltDamage(int lvl)
        {
            return Mathf.RoundToInt(EyeBoltDamage(lvl) * TalentSystem.Mult(LP, "tm_eyeforce", 1.4f) * TalentSystem.DamageMult(LP, "lightning"));
        }

        private static int AdjFireballDamage(int lvl)
        {
            return Mathf.RoundToInt(FireballDamage(lvl) * TalentSystem.Mult(LP, "dst_burn", 1.2f) * TalentSystem.DamageMult(LP, "fire"));
        }

        private static int AdjFrostNovaDamage(int lvl)
        {
            // Only a Mage on the alternative spec gets half Frost Nova damage; both checks must
            // hold.
            float altMult = ClassSystem.GetClass(LP) == PlayerClass.Mage &&
                SpecSystem.IsAlternative(LP) ? 0.5f : 1f;
            return Mathf.RoundToInt(FrostNovaDamage(lvl) * TalentSystem.Mult(LP, "mg_frostbite", 1.4f) * altMult *
                TalentSystem.DamageMult(LP, "frost"));
        }

        private static int AdjIceShardDamage(int lvl)
        {
            return Mathf.RoundToInt(IceShardDamage(lvl) * TalentSystem.Mult(LP, "dst_shards", 1.2f) * TalentSystem.DamageMult(LP, "frost"));
        }

        private static int AdjStormBoltDamage(int lvl)
        {
            return Mathf.RoundToInt(StormBoltDamage(lvl) * TalentSystem.Mult(LP, "dst_overcharge", 1.4f) * TalentSystem.DamageMult(LP, "lightning"));
        }

        private static int AdjMeteorDamage(int lvl)
        {
            return Mathf.RoundToInt(MeteorDamage(lvl) * TalentSystem.Mult(LP, "mage_cataclysm", 1.4f) * TalentSystem.Mult(LP, "dst_pyre", 1.2f) * TalentSystem.DamageMult(LP, "fire"));
        }

        private static int AdjLightningBoltDamage(int lvl)
        {
            return Mathf.RoundToInt(LightningBoltDamage(lvl) * TalentSystem.Mult(LP, "mage_stormlance", 1.3f) * TalentSystem.Mult(LP, "dst_boltmastery", 1.2f) * TalentSystem.DamageMult(LP, "lightning"));
        }

        private static int AdjRingFireDamage(int lvl)
        {
            return Mathf.RoundToInt(RingFireDamage(lvl) * TalentSystem.Mult(LP, "mage_blazing", 1.32f) * TalentSystem.DamageMult(LP, "fire"));
        }

        /// <summary>
        /// Operator precedence matters here. The 1.5x for a Mage on the alternative spec scales
        /// only the base of 8 and the two 3-unit flags, while rw_greaterward ranks and the
        /// syn_wardkeeper unit are added afterward. For example, both flags, an alternative Mage,
        /// rank 2 and the synergy give 14 × 1.5 + 2 + 1 = 24.
        /// </summary>
        private static float DomeRadius()
        {
            return (8f + (TalentSystem.Has(LP, "mage_runicward") ? 3f : 0f) +
                (TalentSystem.Has(LP, "fw_capstone") ? 3f : 0f)) *
                (ClassSystem.GetClass(LP) == PlayerClass.Mage &&
                SpecSystem.IsAlternative(LP) ? 1.5f : 1f) +
                TalentSystem.Rank(LP, "rw_greaterward") +
                (TalentSystem.HasSynergy(LP, "syn_wardkeeper") ? 1f : 0f);
        }

        private static float DomeDuration()
        {
            // mage_enduring scales only the base of 20 seconds. rw_longward and syn_wardkeeper
            // each add 10 seconds unscaled.
            return 20f * TalentSystem.Mult(LP, "mage_enduring", 1.5f) +
                (TalentSystem.Has(LP, "rw_longward") ? 10f : 0f) +
                (TalentSystem.HasSynergy(LP, "syn_wardkeeper") ? 10f : 0f);
        }

        private static int FuryPercent()
        {
            // This is a whole-number percent: 30 plus 5 per rank summed across three trees, so
            // ranks 1, 1 and 2 give 50.
            return 30 + 5 * (TalentSystem.Rank(LP, "jug_furyforce") +
                TalentSystem.Rank(LP, "ra_furyforce") + TalentSystem.Rank(LP, "wh_furyforce"));
        }

        private static float FuryDuration()
        {
            // The duration is 15 seconds plus 3 per rank summed across the same three trees as
            // FuryPercent.
            return 15f + 3f * (TalentSystem.Rank(LP, "jug_furylong") +
                TalentSystem.Rank(LP, "ra_furylong") + TalentSystem.Rank(LP, "wh_furylong"));
        }

        private static float IronSkinDuration()
        {
            return 20f + 5f * TalentSystem.Rank(LP, "jug_ironlong");
        }

        private static float WarCryRadius()
        {
            return 6f + TalentSystem.Rank(LP, "jug_warpush");
        }

        private static int AdjWarCryDamage(int lvl)
        {
            // Two war-force talents from different trees compound with the blunt element
            // multiplier.
            return Mathf.RoundToInt(WarCryDamage(lvl) * TalentSystem.Mult(LP, "jug_warforce", 1.4f) * TalentSystem.Mult(LP, "ea_warforce", 1.4f) * TalentSystem.DamageMult(LP, "blunt"));
        }

        private static bool ChargeIsPierce(Player player)
        {
            // Branch index 2 makes the charge deal pierce damage; any other branch deals slash.
            return BranchSystem.GetBranch(player) == 2;
        }

        private static float ChargeDamageMult(Player player)
        {
            // This method takes a player argument instead of reading LP, and multiplies two talent
            // factors that AdjChargeDamage reuses.
            return TalentSystem.Mult(player, "ra_chargeforce", 1.4f) * TalentSystem.Mult(player, "la_chargeforce", 1.4f);
        }

        private static int AdjChargeDamage(int lvl)
        {
            // The element passed to DamageMult follows ChargeIsPierce, so a branch change swaps
            // which element multiplier applies.
            return Mathf.RoundToInt(ChargeDamage(lvl) * ChargeDamageMult(LP) *
                TalentSystem.DamageMult(LP, ChargeIsPierce(LP) ? "pierce" : "slash"));
        }

        private static int AdjSpearThrowDamage(int lvl)
        {
            return Mathf.RoundToInt(SpearDamage(lvl) *
                TalentSystem.Mult(LP, "hu_throw", 1.2f) * TalentSystem.DamageMult(LP, "pierce"));
        }

        private static float SeismicRadius()
        {
            return 8f + TalentSystem.Rank(LP, "ea_seiswide");
        }

        private static int AdjSeismicDamage(int lvl)
        {
            return Mathf.RoundToInt(SeismicDamage(lvl) * TalentSystem.Mult(LP, "ea_seisforce", 1.4f) *
                TalentSystem.DamageMult(LP, "blunt"));
        }

        private static int WhirlTicks()
        {
            // Ranks of 0 or below keep the base of 6 ticks, and positive ranks add one tick each,
            // so rank 3 gives 9.
            return TalentSystem.Rank(LP, "rv_whirllong") <= 0 ? 6 :
                6 + TalentSystem.Rank(LP, "rv_whirllong");
        }

        private static float WhirlRadius()
        {
            // Each rv_whirlwide rank widens the whirl by half a unit, so rank 2 gives 5.
            return 4f + 0.5f * TalentSystem.Rank(LP, "rv_whirlwide");
        }

        private static int AdjWhirlDamage(int lvl)
        {
            return Mathf.RoundToInt(WhirlwindDamage(lvl) * TalentSystem.Mult(LP, "rv_whirlforce", 1.4f) * TalentSystem.DamageMult(LP, "slash"));
        }

        private static float SlamRadius()
        {
            // jug_slamwide and ea_catawide, from two different trees, each add one unit per rank
            // to the base of 10.
            return 10f + TalentSystem.Rank(LP, "jug_slamwide") + TalentSystem.Rank(LP, "ea_catawide");
        }

        private static int AdjSlamDamage(int lvl)
        {
            return Mathf.RoundToInt(SlamDamage(lvl) * TalentSystem.Mult(LP, "jug_slamforce", 1.4f) *
                TalentSystem.DamageMult(LP, "blunt"));
        }

        private static int CrushingBlowDamage(int lvl)
        {
            return Progression.DmgInt(14, lvl);
        }

        private static float CrushingBlowRadius()
        {
            return 4f;
        }

        private static int AdjCrushingBlowDamage(int lvl)
        {
            return Mathf.RoundToInt(CrushingBlowDamage(lvl) * TalentSystem.Mult(LP, "cr_force", 1.5f) * TalentSystem.DamageMult(LP, "blunt"));
        }

        private static int CleaveDamage(int lvl)
        {
            return Progression.DmgInt(12, lvl);
        }

        private static float CleaveRadius()
        {
            return 4f;
        }

        private static int AdjCleaveDamage(int lvl)
        {
            return Mathf.RoundToInt(CleaveDamage(lvl) * TalentSystem.Mult(LP, "re_force", 1.5f) * TalentSystem.DamageMult(LP, "slash"));
        }

        private static int FaultLineDamage(int lvl)
        {
            return Progression.DmgInt(18, lvl);
        }

        private static float FaultLineLength()
        {
            // The length is 12 units plus 2 per ea_faultlong rank.
            return 12f + 2f * TalentSystem.Rank(LP, "ea_faultlong");
        }

        private static int AdjFaultLineDamage(int lvl)
        {
            return Mathf.RoundToInt(FaultLineDamage(lvl) * TalentSystem.Mult(LP, "ea_faultforce", 1.5f) *
                TalentSystem.DamageMult(LP, "blunt"));
        }

        private static int CataclysmDamage(int lvl)
        {
            return Progression.DmgInt(26, lvl);
        }

        private static int AdjCataclysmDamage(int lvl)
        {
            return Mathf.RoundToInt(CataclysmDamage(lvl) * TalentSystem.Mult(LP, "ea_cataforce", 1.4f) *
                TalentSystem.DamageMult(LP, "blunt"));
        }

        private static int RuptureDamage(int lvl)
        {
            return Progression.DmgInt(16, lvl);
        }

        private static float RuptureBleedDuration()
        {
            // The bleed lasts 4 seconds plus 2 per rv_ruptbleed rank.
            return 4f + 2f * TalentSystem.Rank(LP, "rv_ruptbleed");
        }

        private static int AdjRuptureDamage(int lvl)
        {
            return Mathf.RoundToInt(RuptureDamage(lvl) * TalentSystem.Mult(LP, "rv_ruptforce", 1.5f) *
                TalentSystem.DamageMult(LP, "slash"));
        }

        private static int BloodbathDamage(int lvl)
        {
            return Progression.DmgInt(13, lvl);
        }

        private static int BloodbathTicks()
        {
            // The count is 8 ticks, or 10 with rv_bathlong. Because Has is a yes-or-no check, it
            // never exceeds 10.
            return 8 + 2 * (TalentSystem.Has(LP, "rv_bathlong") ? 1 : 0);
        }

        private static float BloodbathRadius()
        {
            return 5f;
        }

        private static int AdjBloodbathDamage(int lvl)
        {
            return Mathf.RoundToInt(BloodbathDamage(lvl) * TalentSystem.Mult(LP, "rv_bathforce", 1.4f) *
                TalentSystem.DamageMult(LP, "slash"));
        }

        private static int ExecuteDamage(int lvl)
        {
            return Progression.DmgInt(24, lvl);
        }

        private static int ExecuteBonusPercent()
        {
            // This is a whole-number percent: 50 plus 25 per ra_execthresh rank, so rank 2 gives
            // 100.
            return 50 + 25 * TalentSystem.Rank(LP, "ra_execthresh");
        }

        private static int AdjExecuteDamage(int lvl)
        {
            return Mathf.RoundToInt(ExecuteDamage(lvl) * TalentSystem.Mult(LP, "ra_execforce", 1.5f) *
                TalentSystem.DamageMult(LP, "slash"));
        }

        private static int RampageDamage(int lvl)
        {
            return Progression.DmgInt(11, lvl);
        }

        private static int RampageHits()
        {
            // The count is 5 hits plus one per ra_ramphits rank.
            return 5 + TalentSystem.Rank(LP, "ra_ramphits");
        }
    }
}
