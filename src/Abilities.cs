/*
 * Chooses which spell list a player gets and works out the numbers behind each spell from the
 * caster's level and the local player's talents. GetSpells(Player) checks sources in a fixed
 * order: a TrainingHall roster, then the class's branch and sub-spec tree, then an alternative
 * spec, then the class default. For a tree, each per-class roster helper maps a branch and
 * sub-spec to one of the static arrays. The result then goes through ExpandSingleTreeRoster, which
 * the preview path also uses without a player. The helpers further down combine a Progression
 * curve value with talent multipliers, flat ranks and flags, and all of them read talents through
 * LP.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Jotunn.Managers;

namespace ObleDor
{
    public static partial class Abilities
    {
        // ---------------------------------------------- cooldowns
        static readonly Dictionary<string, float> CooldownEnd = new Dictionary<string, float>();
        /// <summary>
        /// Public and mutable, so any caller can flip it at runtime; it starts as false.
        /// </summary>
        public static bool DebugUnlockAll = false;

        // ---------------- spell rosters ----------------
        static readonly SpellDef MageFireballBase;
        static readonly SpellDef MageIceShardsBase;
        static readonly SpellDef MageLightningBoltBase;
        /// <summary>
        /// Each "BaseOnly" array is what a roster helper returns when the sub-spec is neither 0 nor
        /// 1, so a branch with no sub-spec chosen still has a list.
        /// </summary>
        static readonly SpellDef[] MageFireBaseOnly;
        static readonly SpellDef[] MageFrostBaseOnly;
        static readonly SpellDef[] MageLightningBaseOnly;
        /// <summary>
        /// The public per-sub-spec arrays are returned as they are by the roster helpers, so
        /// callers share one instance rather than getting a copy.
        /// </summary>
        public static readonly SpellDef[] PyromancerSpells;
        public static readonly SpellDef[] FlameSummonerSpells;
        public static readonly SpellDef[] CryomancerSpells;
        public static readonly SpellDef[] FrostwardenSpells;
        public static readonly SpellDef[] StormcallerSpells;
        public static readonly SpellDef[] TempestSpells;

        static readonly SpellDef BersCrushingBlow;
        static readonly SpellDef BersCleave;
        static readonly SpellDef BersSpearThrow;
        static readonly SpellDef[] BersCrushingBaseOnly;
        static readonly SpellDef[] BersRendingBaseOnly;
        static readonly SpellDef[] BersHuntingBaseOnly;
        public static readonly SpellDef[] JuggernautSpells;
        public static readonly SpellDef[] EarthshakerSpells;
        public static readonly SpellDef[] ReaverSpells;
        public static readonly SpellDef[] RavagerSpells;
        public static readonly SpellDef[] LancerSpells;
        public static readonly SpellDef[] WarhoundSpells;

        public static readonly SpellDef[] NecromancerSpells;
        public static readonly SpellDef[] OverlordSpells;
        static readonly SpellDef NecroOozeBomb;
        static readonly SpellDef NecroLifeDrain;
        static readonly SpellDef NecroSummonSkeleton;
        static readonly SpellDef[] NecroPlagueBaseOnly;
        static readonly SpellDef[] NecroSpiritBaseOnly;
        static readonly SpellDef[] NecroBoneBaseOnly;
        public static readonly SpellDef[] PestilentSpells;
        public static readonly SpellDef[] BlightcallerSpells;
        public static readonly SpellDef[] ReaperSpells;
        public static readonly SpellDef[] BansheeSpells;
        public static readonly SpellDef[] BonelordSpells;
        public static readonly SpellDef[] DeathknightSpells;

        static readonly SpellDef DruidRavenForm;
        static readonly SpellDef DruidForestBlessingBase;
        static readonly SpellDef DruidRegrowthBase;
        static readonly SpellDef[] DruidWildBaseOnly;
        static readonly SpellDef[] DruidWardenBaseOnly;
        static readonly SpellDef[] DruidRestoBaseOnly;
        public static readonly SpellDef[] WerewolfSpells;
        public static readonly SpellDef[] WerebearSpells;
        public static readonly SpellDef[] SkaldSpells;
        public static readonly SpellDef[] BeastmasterSpells;
        public static readonly SpellDef[] LifekeeperSpells;
        public static readonly SpellDef[] GrovekeeperSpells;

        static readonly SpellDef EinherThunderbolt;
        static readonly SpellDef EinherSpearBase;
        static readonly SpellDef EinherValkyrieBase;
        static readonly SpellDef[] EinherStormBaseOnly;
        static readonly SpellDef[] EinherSpearBaseOnly;
        static readonly SpellDef[] EinherValhallaBaseOnly;
        public static readonly SpellDef[] ThundererSpells;
        public static readonly SpellDef[] StormheraldSpells;
        public static readonly SpellDef[] SpearmasterSpells;
        public static readonly SpellDef[] ValkyrieKnightSpells;
        public static readonly SpellDef[] ValkyrieSpells;
        public static readonly SpellDef[] HeraldSpells;
        public static readonly SpellDef[] EinherjarSpells;
        public static readonly SpellDef[] ChosenSpells;
        public static readonly SpellDef[] GuardianSpells;
        public static readonly SpellDef[] DruidSpells;
        public static readonly SpellDef[] VanguardSpells;

        static readonly SpellDef GuardShieldBash;
        static readonly SpellDef VanSkullCrusher;
        static readonly SpellDef PalBlessingBase;
        static readonly SpellDef[] GuardianBulwarkBaseOnly;
        static readonly SpellDef[] GuardianVanguardBaseOnly;
        static readonly SpellDef[] GuardianPaladinBaseOnly;
        public static readonly SpellDef[] TemplarSpells;
        public static readonly SpellDef[] LightbringerSpells;
        public static readonly SpellDef[] WardenGuardSpells;
        public static readonly SpellDef[] SentinelSpells;
        public static readonly SpellDef[] CrusherSpells;
        public static readonly SpellDef[] WarbringerSpells;
        public static readonly SpellDef[] ThornweaverSpells;

        /// <summary>
        /// Read again on every access, so every helper below that uses LP follows whoever is the
        /// local player at that moment, not a caster passed in.
        /// </summary>
        static Player LP => Player.m_localPlayer;

        /// <summary>
        /// The first source that applies wins. A TrainingHall roster overrides everything, and a
        /// class with branches never reaches the spec check.
        /// </summary>
        public static SpellDef[] GetSpells(Player player)
        {
            SpellDef[] trained;
            if (TrainingHall.TryGetRoster(player, out trained)) return trained;
            PlayerClass cls = ClassSystem.GetClass(player);
            // Once the class has branches, the result comes from SingleTreeRoster even when no
            // branch is picked yet, and in that case it is an empty array.
            if (BranchSystem.Has(cls)) return SingleTreeRoster(player);
            // Only Guardian, Druid and Einherjar have an alternative list. Any other class with
            // the alternative spec falls out of the switch to the class default below.
            if (SpecSystem.HasSpecs(cls) && SpecSystem.GetSpec(player) == ClassSpec.Alternative)
            {
                switch (cls)
                {
                    case PlayerClass.Guardian: return VanguardSpells;
                    case PlayerClass.Druid: return ThornweaverSpells;
                    case PlayerClass.Einherjar: return ChosenSpells;
                }
            }
            return GetSpells(cls);
        }

        /// <summary>
        /// Two indexes drive the choice: b is the branch and s is the sub-spec. A negative branch
        /// means nothing is chosen and yields a fresh empty array. A negative sub-spec skips
        /// expansion, so the caller gets that branch's BaseOnly array unchanged.
        /// </summary>
        static SpellDef[] SingleTreeRoster(Player player)
        {
            int b = BranchSystem.GetBranch(player);
            if (b < 0) return new SpellDef[0];
            int s = BranchSystem.GetSubSpec(player);
            PlayerClass cls = ClassSystem.GetClass(player);
            SpellDef[] roster;
            switch (cls)
            {
                case PlayerClass.Berserker: roster = BerserkerRoster(b, s); break;
                case PlayerClass.Necromancer: roster = NecromancerRoster(b, s); break;
                case PlayerClass.Druid: roster = DruidRoster(b, s); break;
                case PlayerClass.Einherjar: roster = EinherjarSingleRoster(b, s); break;
                case PlayerClass.Guardian: roster = GuardianSingleRoster(b, s); break;
                case PlayerClass.Ranger: roster = RangerRoster(b, s); break;
                // Mage and every class not listed here land on the mage trees.
                default: roster = MageRoster(b, s); break;
            }
            if (s < 0) return roster;
            // This step is reached only with a chosen sub-spec (s >= 0). The player is passed so
            // expansion can depend on that player.
            return ExpandSingleTreeRoster(player, cls, b, s, roster);
        }

        /// <summary>
        /// Either condition counts: the alternative spec for any class, or a Guardian on branch 1.
        /// AltSpec and the Bash and Stomp bonuses hinge on this.
        /// </summary>
        static bool GuardianOffense(Player player) =>
            SpecSystem.IsAlternative(player) ||
            (ClassSystem.GetClass(player) == PlayerClass.Guardian && BranchSystem.GetBranch(player) == 1);

        /// <summary>
        /// Branch 0 and 1 are explicit and any other branch value falls to the third tree. For
        /// sub-spec, 0 and 1 pick specialised lists and anything else gives the base-only list. For
        /// example, (1, 1) gives WarbringerSpells, (2, -1) gives GuardianPaladinBaseOnly and (7, 0)
        /// gives TemplarSpells.
        /// </summary>
        static SpellDef[] GuardianSingleRoster(int branch, int sub)
        {
            switch (branch)
            {
                case 0: return sub == 0 ? WardenGuardSpells : sub == 1 ? SentinelSpells : GuardianBulwarkBaseOnly;
                case 1: return sub == 0 ? CrusherSpells : sub == 1 ? WarbringerSpells : GuardianVanguardBaseOnly;
                default: return sub == 0 ? TemplarSpells : sub == 1 ? LightbringerSpells : GuardianPaladinBaseOnly;
            }
        }

        /// <summary>
        /// Same mapping as the other roster helpers. For example, (0, 1) gives StormheraldSpells
        /// and (1, 5) gives EinherSpearBaseOnly.
        /// </summary>
        static SpellDef[] EinherjarSingleRoster(int branch, int sub)
        {
            switch (branch)
            {
                case 0: return sub == 0 ? ThundererSpells : sub == 1 ? StormheraldSpells : EinherStormBaseOnly;
                case 1: return sub == 0 ? SpearmasterSpells : sub == 1 ? ValkyrieKnightSpells : EinherSpearBaseOnly;
                default: return sub == 0 ? ValkyrieSpells : sub == 1 ? HeraldSpells : EinherValhallaBaseOnly;
            }
        }

        /// <summary>
        /// For example, (1, 1) gives BeastmasterSpells, and (4, 0) gives LifekeeperSpells because
        /// any branch above 1 uses the third tree.
        /// </summary>
        static SpellDef[] DruidRoster(int branch, int sub)
        {
            switch (branch)
            {
                case 0: return sub == 0 ? WerewolfSpells : sub == 1 ? WerebearSpells : DruidWildBaseOnly;
                case 1: return sub == 0 ? SkaldSpells : sub == 1 ? BeastmasterSpells : DruidWardenBaseOnly;
                default: return sub == 0 ? LifekeeperSpells : sub == 1 ? GrovekeeperSpells : DruidRestoBaseOnly;
            }
        }

        /// <summary>
        /// For example, (2, 1) gives DeathknightSpells and (0, -1) gives NecroPlagueBaseOnly.
        /// </summary>
        static SpellDef[] NecromancerRoster(int branch, int sub)
        {
            switch (branch)
            {
                case 0: return sub == 0 ? PestilentSpells : sub == 1 ? BlightcallerSpells : NecroPlagueBaseOnly;
                case 1: return sub == 0 ? ReaperSpells : sub == 1 ? BansheeSpells : NecroSpiritBaseOnly;
                default: return sub == 0 ? BonelordSpells : sub == 1 ? DeathknightSpells : NecroBoneBaseOnly;
            }
        }

        /// <summary>
        /// The default for any branch not 0 or 1 also serves classes that SingleTreeRoster and
        /// GetPreviewSpells send here by default.
        /// </summary>
        static SpellDef[] MageRoster(int branch, int sub)
        {
            switch (branch)
            {
                case 0: return sub == 0 ? PyromancerSpells : sub == 1 ? FlameSummonerSpells : MageFireBaseOnly;
                case 1: return sub == 0 ? CryomancerSpells : sub == 1 ? FrostwardenSpells : MageFrostBaseOnly;
                default: return sub == 0 ? StormcallerSpells : sub == 1 ? TempestSpells : MageLightningBaseOnly;
            }
        }

        /// <summary>
        /// For example, (1, 0) gives ReaverSpells and (2, 2) gives BersHuntingBaseOnly.
        /// </summary>
        static SpellDef[] BerserkerRoster(int branch, int sub)
        {
            switch (branch)
            {
                case 0: return sub == 0 ? JuggernautSpells : sub == 1 ? EarthshakerSpells : BersCrushingBaseOnly;
                case 1: return sub == 0 ? ReaverSpells : sub == 1 ? RavagerSpells : BersRendingBaseOnly;
                default: return sub == 0 ? LancerSpells : sub == 1 ? WarhoundSpells : BersHuntingBaseOnly;
            }
        }

        /// <summary>
        /// Class fallback with no player state. Most classes get their branch 0, sub-spec 0 list,
        /// and Ranger gets DeadeyeSpells.
        /// </summary>
        public static SpellDef[] GetSpells(PlayerClass cls)
        {
            switch (cls)
            {
                case PlayerClass.Mage: return PyromancerSpells;
                case PlayerClass.Berserker: return JuggernautSpells;
                case PlayerClass.Necromancer: return PestilentSpells;
                case PlayerClass.Einherjar: return ThundererSpells;
                case PlayerClass.Guardian: return WardenGuardSpells;
                case PlayerClass.Druid: return WerewolfSpells;
                case PlayerClass.Ranger: return DeadeyeSpells;
                // A new empty array on each call for classes not listed, so callers never get null
                // from this path.
                default: return new SpellDef[0];
            }
        }

        /// <summary>
        /// Previews the first branch and first sub-spec, the same pair the class fallback uses for
        /// most classes.
        /// </summary>
        public static SpellDef[] GetPreviewSpells(PlayerClass cls) => GetPreviewSpells(cls, 0, 0);

        /// <summary>
        /// Uses the same class dispatch as SingleTreeRoster, but it always expands, even for a
        /// negative sub-spec. It passes a null player, so expansion has to work without one.
        /// </summary>
        public static SpellDef[] GetPreviewSpells(PlayerClass cls, int branch, int sub)
        {
            SpellDef[] roster;
            switch (cls)
            {
                case PlayerClass.Berserker: roster = BerserkerRoster(branch, sub); break;
                case PlayerClass.Necromancer: roster = NecromancerRoster(branch, sub); break;
                case PlayerClass.Druid: roster = DruidRoster(branch, sub); break;
                case PlayerClass.Einherjar: roster = EinherjarSingleRoster(branch, sub); break;
                case PlayerClass.Guardian: roster = GuardianSingleRoster(branch, sub); break;
                case PlayerClass.Ranger: roster = RangerRoster(branch, sub); break;
                default: roster = MageRoster(branch, sub); break;
            }
            return ExpandSingleTreeRoster(null, cls, branch, sub, roster);
        }

        // Per-spell damage comes from the leveling curve (Progression).

        // damage functions read the caster's level and talents (evaluated at cast time)
        static int FireballDamage(int lvl) => Progression.DmgInt(18, lvl);
        /// <summary>
        /// Each curve takes its first argument as the base value at which Progression.DmgInt scales
        /// with level. Changing that constant rescales the spell at every level.
        /// </summary>
        static int FrostNovaDamage(int lvl) => Progression.DmgInt(14, lvl);
        static int IceShardDamage(int lvl) => Progression.DmgInt(9, lvl);
        static int LightningBoltDamage(int lvl) => Progression.DmgInt(24, lvl);
        static int RingFireDamage(int lvl) => Progression.DmgInt(12, lvl);
        static int StormBoltDamage(int lvl) => Progression.DmgInt(18, lvl);
        static int MeteorDamage(int lvl) => Progression.DmgInt(28, lvl);
        static int WarCryDamage(int lvl) => Progression.DmgInt(9, lvl);
        static int ChargeDamage(int lvl) => Progression.DmgInt(12, lvl);
        static int SpearDamage(int lvl) => Progression.DmgInt(21, lvl);
        static int SeismicDamage(int lvl) => Progression.DmgInt(20, lvl);
        static int WhirlwindDamage(int lvl) => Progression.DmgInt(12, lvl);
        static int SlamDamage(int lvl) => Progression.DmgInt(26, lvl);

        // ---------------- Einherjar ----------------
        static int GodSpearPierce(int lvl) => Progression.DmgInt(15, lvl);
        static int GodSpearLightning(int lvl) => Progression.DmgInt(9, lvl);
        static int SkyDiveDamage(int lvl) => Progression.DmgInt(18, lvl);
        static int JudgementDamage(int lvl) => Progression.DmgInt(24, lvl);
        static int VolleyDamage(int lvl) => Progression.DmgInt(11, lvl);
        static int RagnarokDamage(int lvl) => Progression.DmgInt(23, lvl);
        static int RagnarokBoltDamage(int lvl) => Progression.DmgInt(13, lvl);

        /// <summary>
        /// The result is the curve value times every talent factor and the pierce DamageMult,
        /// rounded once at the end. Mathf.RoundToInt sends an exact .5 to the even integer.
        /// </summary>
        static int AdjGodSpearPierce(int lvl) => Mathf.RoundToInt(GodSpearPierce(lvl)
            * TalentSystem.Mult(LP, "einh_heavypoint", 1.3f) * TalentSystem.Mult(LP, "stc_sharpspears", 1.3f)
            * TalentSystem.Mult(LP, "spm_spearforce", 1.4f) * TalentSystem.DamageMult(LP, "pierce"));
        static int AdjSkyDiveDamage(int lvl) => Mathf.RoundToInt(SkyDiveDamage(lvl)
            * TalentSystem.Mult(LP, "einh_crashdive", 1.4f) * TalentSystem.Mult(LP, "stc_skyhunter", 1.3f)
            * TalentSystem.Mult(LP, "thu_diveforce", 1.4f) * TalentSystem.Mult(LP, "spm_diveforce", 1.4f)
            * TalentSystem.Mult(LP, "vk_diveforce", 1.4f) * TalentSystem.DamageMult(LP, "blunt"));
        /// <summary>
        /// Radius is 5, or 7 with vk_notable.
        /// </summary>
        static float SkyDiveRadius() => 5f + (TalentSystem.Has(LP, "vk_notable") ? 2f : 0f);
        static int AdjJudgementDamage(int lvl) => Mathf.RoundToInt(JudgementDamage(lvl)
            * TalentSystem.Mult(LP, "stc_maim", 1.3f) * TalentSystem.Mult(LP, "thu_judgeforce", 1.5f)
            * TalentSystem.Mult(LP, "shr_judgeforce", 1.4f) * TalentSystem.Mult(LP, "vk_judgeforce", 1.5f)
            * TalentSystem.DamageMult(LP, "lightning"));
        /// <summary>
        /// Flags add 2 each and ranks add 1 per rank. For example, einh_farsight plus shr_judgewide
        /// rank 3 gives 4 + 2 + 3 = 9.
        /// </summary>
        static float JudgementRadius() => 4f + (TalentSystem.Has(LP, "einh_farsight") ? 2f : 0f)
            + (TalentSystem.Has(LP, "thu_notable") ? 2f : 0f) + TalentSystem.Rank(LP, "shr_judgewide")
            + TalentSystem.Rank(LP, "vk_judgewide");
        /// <summary>
        /// The two talents do not stack: having either one, or both, gives exactly 2 strikes.
        /// </summary>
        static int JudgementStrikes() => (TalentSystem.Has(LP, "einh_stormherald") || TalentSystem.Has(LP, "thu_judgetwin")) ? 2 : 1;
        /// <summary>
        /// Any count of 1 or less uses the singular text. Otherwise the count is formatted in, for
        /// example 2 gives "2 bolts" with the fallback text.
        /// </summary>
        static string JudgementBoltsText() { int n = JudgementStrikes(); return n <= 1 ? Loc.T("spell.judgement.bolt", "A bolt") : Loc.F("spell.judgement.bolts", "{0} bolts", n); }
        /// <summary>
        /// The base is 5, or 7 with einh_twinspears, and the rest is added on top. For example,
        /// twinspears plus spm_volleycount rank 2 plus spm_notable gives 7 + 2 + 2 = 11.
        /// </summary>
        static int VolleyCount() => (TalentSystem.Has(LP, "einh_twinspears") ? 7 : 5)
            + TalentSystem.Rank(LP, "spm_volleycount") + (TalentSystem.Has(LP, "spm_notable") ? 2 : 0)
            + (TalentSystem.Has(LP, "spm_capstone") ? 2 : 0);
        static int AdjVolleyDamage(int lvl) => Mathf.RoundToInt(VolleyDamage(lvl)
            * TalentSystem.Mult(LP, "einh_piercingvolley", 1.3f) * TalentSystem.Mult(LP, "stc_volleymaster", 1.3f)
            * TalentSystem.Mult(LP, "spm_volleyforce", 1.5f) * TalentSystem.DamageMult(LP, "pierce"));
        static int AdjRagnarokDamage(int lvl) => Mathf.RoundToInt(RagnarokDamage(lvl)
            * TalentSystem.Mult(LP, "einh_worldbreaker", 1.4f) * TalentSystem.Mult(LP, "stc_soulburst", 1.3f)
            * TalentSystem.Mult(LP, "stc_capstone", 1.2f) * TalentSystem.Mult(LP, "thu_ragforce", 1.4f)
            * TalentSystem.Mult(LP, "shr_ragforce", 1.4f) * TalentSystem.Mult(LP, "vk_ragforce", 1.4f)
            * TalentSystem.Mult(LP, "vlk_ragforce", 1.4f) * TalentSystem.DamageMult(LP, "blunt"));
        /// <summary>
        /// The base is 6, or 10 with einh_endlessstorm, plus one bolt per shr_ragbolts rank.
        /// </summary>
        static int RagnarokBolts() => (TalentSystem.Has(LP, "einh_endlessstorm") ? 10 : 6) + TalentSystem.Rank(LP, "shr_ragbolts");
        static float RagnarokRadius() => 12f + (TalentSystem.Has(LP, "shr_ragwide") ? 2f : 0f);
        static int ThunderboltDamage(int lvl) => Progression.DmgInt(20, lvl);
        static int AdjThunderboltDamage(int lvl) => Mathf.RoundToInt(ThunderboltDamage(lvl)
            * TalentSystem.Mult(LP, "thu_boltforce", 1.4f) * TalentSystem.DamageMult(LP, "lightning"));
        static int ThunderclapDamage(int lvl) => Progression.DmgInt(18, lvl);
        static float ThunderclapRadius() => 6f + TalentSystem.Rank(LP, "thu_clapwide");
        static int AdjThunderclapDamage(int lvl) => Mathf.RoundToInt(ThunderclapDamage(lvl)
            * TalentSystem.Mult(LP, "thu_clapforce", 1.5f) * TalentSystem.DamageMult(LP, "lightning"));
        static float ThunderstormTick(int lvl) => Progression.Dmg(7f, lvl);
        static float ThunderstormRadius() => 8f + TalentSystem.Rank(LP, "shr_stormwide") + (TalentSystem.Has(LP, "shr_capstone") ? 3f : 0f);
        /// <summary>
        /// Each shr_stormlong rank adds 2. For example, rank 3 with shr_notable gives 8 + 6 + 2 =
        /// 16.
        /// </summary>
        static float ThunderstormDuration() => 8f + 2 * TalentSystem.Rank(LP, "shr_stormlong") + (TalentSystem.Has(LP, "shr_notable") ? 2f : 0f);
        static int AdjThunderstormTick(int lvl) => Mathf.RoundToInt(ThunderstormTick(lvl)
            * TalentSystem.Mult(LP, "shr_stormforce", 1.5f) * TalentSystem.DamageMult(LP, "lightning"));
        static int SkyfallDamage(int lvl) => Progression.DmgInt(16, lvl);
        /// <summary>
        /// Count and radius scale on their own: spm_skycount rank 2 gives 12 strikes, while the
        /// radius adds 1 per spm_skywide rank.
        /// </summary>
        static int SkyfallCount() => 8 + 2 * TalentSystem.Rank(LP, "spm_skycount");
        static float SkyfallRadius() => 6f + TalentSystem.Rank(LP, "spm_skywide");
        static int AdjSkyfallDamage(int lvl) => Mathf.RoundToInt(SkyfallDamage(lvl)
            * TalentSystem.Mult(LP, "spm_skyforce", 1.4f) * TalentSystem.DamageMult(LP, "pierce"));

        // ---------------- Valkyrja — Valhalla (automatic pillar) ----------------
        static float ValhallaBuffMult() => 1f + 0.05f * TalentSystem.Rank(LP, "val_grace") + 0.03f * TalentSystem.Rank(LP, "vlk_grace")
            + (TalentSystem.Has(LP, "val_notable") ? 0.15f : 0f) + (TalentSystem.Has(LP, "vlk_notable") ? 0.10f : 0f);
        /// <summary>
        /// ValhallaBuffMult scales the whole sum, not just its base. For example, val_grace rank 2
        /// with vlk_notable gives a multiplier of 1 + 0.10 + 0.10 = 1.2, and with einh_hymn the
        /// duration is (12 + 8) * 1.2 = 24.
        /// </summary>
        static float BlessingDuration() => (12f + (TalentSystem.Has(LP, "einh_hymn") ? 8f : 0f) + 5f * TalentSystem.Rank(LP, "cv_lingerblessing")
            + 5f * TalentSystem.Rank(LP, "vk_blesslong") + (TalentSystem.HasSynergy(LP, "syn_warbanner") ? 5f : 0f)) * ValhallaBuffMult();
        /// <summary>
        /// This is flat and not scaled by ValhallaBuffMult. vlk_notable counts here (+10) and also
        /// inside the duration multiplier. For example, spm_blessforce rank 1 and vlk_blessforce
        /// rank 2 give 15 + 5 + 4 = 24.
        /// </summary>
        static int BlessingAttack() => 15 + 5 * (TalentSystem.Rank(LP, "spm_blessforce") + TalentSystem.Rank(LP, "vk_blessforce"))
            + (TalentSystem.Has(LP, "vlk_notable") ? 10 : 0) + 2 * TalentSystem.Rank(LP, "vlk_blessforce");
        /// <summary>
        /// Like BlessingDuration, every term is summed first and then multiplied by
        /// ValhallaBuffMult.
        /// </summary>
        static float AegisDuration() => (20f + (TalentSystem.Has(LP, "einh_extaegis") ? 10f : 0f) + 5f * TalentSystem.Rank(LP, "cv_hostenduring")
            + 5f * TalentSystem.Rank(LP, "shr_aegisforce") + 5f * TalentSystem.Rank(LP, "vlk_aegisforce")) * ValhallaBuffMult();
        /// <summary>
        /// GraceRadius builds on this value, so a change to ValkyrieReachBonus moves both.
        /// </summary>
        static float ValkyrieRadius() => 8f + ValkyrieReachBonus(LP);
        static int GraceHeal(int lvl) => Progression.HealInt(24, lvl);
        static float GraceRadius() => ValkyrieRadius() + TalentSystem.Rank(LP, "vlk_gracewide");
        static float GraceDuration() => (10f + 3f * TalentSystem.Rank(LP, "vlk_gracelong")) * ValhallaBuffMult();
        /// <summary>
        /// Each vlk_graceforce rank adds 8% on top of the heal curve before HealMult. For example,
        /// rank 5 gives a factor of 1.4.
        /// </summary>
        static int AdjGraceHeal(int lvl) => Mathf.RoundToInt(GraceHeal(lvl) * (1f + 0.08f * TalentSystem.Rank(LP, "vlk_graceforce")) * TalentSystem.HealMult(LP));

        // ---------------- Herald — the Spirit Legion (automatic pillar) ----------------
        static int SoulSpearDamage(int lvl) => Progression.DmgInt(20, lvl);
        static int AdjSoulSpearDamage(int lvl) => Mathf.RoundToInt(SoulSpearDamage(lvl)
            * TalentSystem.Mult(LP, "her_spearforce", 1.5f) * TalentSystem.DamageMult(LP, "spirit"));
        static int SoulWailDamage(int lvl) => Progression.DmgInt(16, lvl);
        static float SoulWailRadius() => 6f + TalentSystem.Rank(LP, "her_wailwide");
        static int AdjSoulWailDamage(int lvl) => Mathf.RoundToInt(SoulWailDamage(lvl)
            * TalentSystem.Mult(LP, "her_wailforce", 1.5f) * TalentSystem.DamageMult(LP, "spirit"));
        /// <summary>
        /// 4 spirits plus one per her_legioncount rank, and each lives 60 plus 15 per
        /// her_legionlong rank.
        /// </summary>
        static int HeraldLegionCount() => 4 + TalentSystem.Rank(LP, "her_legioncount");
        static float HeraldLegionLifetime() => 60f + 15f * TalentSystem.Rank(LP, "her_legionlong");
        /// <summary>
        /// The base is 2. Flags add 1 each and ranks add 1 per rank. For example, einh_twinfallen
        /// and her_capstone with no ranks give 4.
        /// </summary>
        static int SpiritCap() => 2 + (TalentSystem.Has(LP, "einh_twinfallen") ? 1 : 0) + TalentSystem.Rank(LP, "cv_honorlegion")
            + TalentSystem.Rank(LP, "vlk_honorcap") + TalentSystem.Rank(LP, "her_fallencap") + (TalentSystem.Has(LP, "her_capstone") ? 1 : 0);

        // ---------------- Guardian ----------------
        static bool AltSpec => GuardianOffense(LP);
        static int BashDamage(int lvl) => Progression.DmgInt(14, lvl);
        static int LeapDamage(int lvl) => Progression.DmgInt(15, lvl);
        static int StompDamage(int lvl) => Progression.DmgInt(18, lvl);
        static int HornDamage(int lvl) => Progression.DmgInt(20, lvl);
        static int ShoutDamage(int lvl) => Progression.DmgInt(14, lvl);
        static int StormTickDamage(int lvl) => Progression.DmgInt(11, lvl);
        static int AdjShoutDamage(int lvl) => Mathf.RoundToInt(ShoutDamage(lvl)
            * TalentSystem.Mult(LP, "vg_shatteringvoice", 1.3f) * TalentSystem.Mult(LP, "wbr_shoutforce", 1.5f)
            * TalentSystem.DamageMult(LP, "blunt"));
        static float ShoutRadius() => 6f + TalentSystem.Rank(LP, "wbr_shoutwide");
        static int AdjStormTickDamage(int lvl) => Mathf.RoundToInt(StormTickDamage(lvl)
            * TalentSystem.Mult(LP, "vg_stormblades", 1.3f) * TalentSystem.Mult(LP, "cru_stormforce", 1.4f)
            * TalentSystem.DamageMult(LP, "blunt"));
        static int FrenzyAttack() => 15 + (TalentSystem.Has(LP, "vg_frenzyfort") ? 10 : 0) + 5 * TalentSystem.Rank(LP, "wbr_frenzyforce");
        /// <summary>
        /// The 1.6 factor applies when GuardianOffense holds, and it multiplies with every talent
        /// factor before the single rounding.
        /// </summary>
        static int AdjBashDamage(int lvl) => Mathf.RoundToInt(BashDamage(lvl) * (AltSpec ? 1.6f : 1f)
            * TalentSystem.Mult(LP, "gua_bash", 1.3f) * TalentSystem.Mult(LP, "vg_savagebash", 1.3f)
            * TalentSystem.Mult(LP, "gb_bashforce", 1.2f) * TalentSystem.Mult(LP, "snt_bashforce", 1.3f)
            * TalentSystem.Mult(LP, "cru_crushforce", 1.4f) * TalentSystem.DamageMult(LP, "blunt"));
        /// <summary>
        /// gua_provoker adds 2 per rank and wrd_challwide adds 1 per rank, on top of a base of 10.
        /// </summary>
        static float ChallengeRadius() => 10f + 2f * TalentSystem.Rank(LP, "gua_provoker") + TalentSystem.Rank(LP, "wrd_challwide");
        /// <summary>
        /// For example, gua_wideskjald rank 2 with wrd_notable gives 8 + 3 + 2 = 13.
        /// </summary>
        static float ShieldWallRadius() => 8f + 1.5f * TalentSystem.Rank(LP, "gua_wideskjald")
            + (TalentSystem.Has(LP, "wrd_notable") ? 2f : 0f) + TalentSystem.Rank(LP, "wrd_reach");
        static float ShieldWallDuration() => 15f + (TalentSystem.Has(LP, "gua_longskjald") ? 10f : 0f)
            + 5f * TalentSystem.Rank(LP, "blw_toweringwall") + 3f * TalentSystem.Rank(LP, "wrd_walllong");
        static int AdjLeapDamage(int lvl) => Mathf.RoundToInt(LeapDamage(lvl)
            * TalentSystem.Mult(LP, "gua_heavylanding", 1.4f) * TalentSystem.Mult(LP, "vg_executioner", 1.2f)
            * TalentSystem.Mult(LP, "cru_leapforce", 1.4f) * TalentSystem.Mult(LP, "wbr_leapforce", 1.4f)
            * TalentSystem.DamageMult(LP, "blunt"));
        /// <summary>
        /// A plain toggle between 10 and 20. Bulwark instead starts at 20 or 30 and adds 5 per
        /// snt_bulwarklong rank.
        /// </summary>
        static float RampartDuration() => TalentSystem.Has(LP, "gua_rampart") ? 20f : 10f;
        static float BulwarkDuration() => (TalentSystem.Has(LP, "gua_extbul") ? 30f : 20f) + 5f * TalentSystem.Rank(LP, "snt_bulwarklong");
        /// <summary>
        /// For example, gua_tremor on the offensive path with vg_widerupture rank 2 gives 8 + 3 + 2
        /// + 3 = 16, before the other ranks and flags.
        /// </summary>
        static float StompRadius() => 8f + (TalentSystem.Has(LP, "gua_tremor") ? 3f : 0f) + (AltSpec ? 2f : 0f)
            + 1.5f * TalentSystem.Rank(LP, "vg_widerupture") + TalentSystem.Rank(LP, "cru_slamwide")
            + (TalentSystem.Has(LP, "cru_notable") ? 2f : 0f) + (TalentSystem.HasSynergy(LP, "syn_shockwave") ? 1.5f : 0f);
        /// <summary>
        /// The 1.5 offense factor stacks with all the talent factors; rounding happens only once,
        /// at the end.
        /// </summary>
        static int AdjStompDamage(int lvl) => Mathf.RoundToInt(StompDamage(lvl) * (AltSpec ? 1.5f : 1f)
            * TalentSystem.Mult(LP, "gua_stonefist", 1.3f) * TalentSystem.Mult(LP, "vg_brutality", 1.15f)
            * TalentSystem.Mult(LP, "cru_slamforce", 1.5f) * TalentSystem.DamageMult(LP, "blunt"));
        /// <summary>
        /// gua_extfort and vg_capstone both raise the base to 30 and do not stack. For example,
        /// both together plus wbr_capstone give 40 before ranks.
        /// </summary>
        static float FortressDuration() => ((TalentSystem.Has(LP, "gua_extfort") || TalentSystem.Has(LP, "vg_capstone")) ? 30f : 20f)
            + 5f * TalentSystem.Rank(LP, "wrd_fortlong") + 5f * TalentSystem.Rank(LP, "wbr_frenzylong")
            + (TalentSystem.Has(LP, "wbr_capstone") ? 10f : 0f);
        /// <summary>
        /// The base is 12, plus 4 with gua_greathorn, plus 1 per rank of each of the two wide
        /// talents.
        /// </summary>
        static float HornRadius() => 12f + (TalentSystem.Has(LP, "gua_greathorn") ? 4f : 0f)
            + TalentSystem.Rank(LP, "wrd_hornwide") + TalentSystem.Rank(LP, "wbr_hornwide");

        /// <summary>
        /// Compile-time constants, so talents cannot change them, unlike the helpers above.
        /// </summary>
        const int BlizzardWaves = 8;
        const float AbsoluteZeroRadius = 10f, GraspDuration = 8f;
        const int ThorBolts = 12;
        const float EyeDuration = 10f;

        /// <summary>
        /// The two public style constants have distinct values, 0 and 1.
        /// </summary>
        public const int DomeStyleMage = 0;
        public const int DomeStyleGuardian = 1;

        /// <summary>
        /// These lists are static, so their contents last for the life of the type and every caller
        /// shares them. Being readonly fixes only the list instance; the entries can still change.
        /// </summary>
        static readonly List<Character> FireMinions = new List<Character>();
        static readonly List<Character> MagmaMinions = new List<Character>();
        static readonly List<Character> FireArmy = new List<Character>();
        const string FireImpPrefab = "Surtling";
        /// <summary>
        /// Prefab names are matched as exact strings, so a renamed prefab has to be updated here.
        /// </summary>
        static readonly string[] MagmaPrefabNames = { "Wraith", "Greydwarf_Elite", "Greydwarf_Shaman" };

        static readonly List<Character> SpiritMinions = new List<Character>();
        static readonly List<Character> Minions = new List<Character>();
        static readonly List<Character> ArmyMinions = new List<Character>();

        static readonly Dictionary<string, AscendantPath> AscendantPaths = new Dictionary<string, AscendantPath>();
        /// <summary>
        /// Both dictionaries are keyed by strings, so the shape of each key decides what counts as
        /// the same entry.
        /// </summary>
        static readonly Dictionary<string, SpellDef[]> ExpandedRosterCache = new Dictionary<string, SpellDef[]>();

        /// <summary>
        /// Keyed by class, so each class holds at most one ultimate.
        /// </summary>
        static readonly Dictionary<PlayerClass, SpellDef> AscensionUltimates = new Dictionary<PlayerClass, SpellDef>();

        // ================ Ranger ================

        static readonly SpellDef RangerMarkedShot;
        static readonly SpellDef RangerEvasiveShot;
        static readonly SpellDef RangerSnareTrap;

        /// <summary>
        /// Each array is built during type initialization from the value its field holds at that
        /// moment.
        /// </summary>
        static readonly SpellDef[] RangerMarksmanshipBaseOnly = { RangerMarkedShot };
        static readonly SpellDef[] RangerSkirmishingBaseOnly = { RangerEvasiveShot };
        static readonly SpellDef[] RangerWildernessBaseOnly = { RangerSnareTrap };

        /// <summary>
        /// Private, but it reaches callers through GetSpells(PlayerClass) as the Ranger default.
        /// </summary>
        static readonly SpellDef[] DeadeyeSpells;
        static readonly SpellDef[] ArbalistSpells;
        static readonly SpellDef[] PathfinderSpells;
        static readonly SpellDef[] VolleyMasterSpells;
        static readonly SpellDef[] TrapperSpells;
        static readonly SpellDef[] FalconerSpells;
    }
}
