/*
 * Status effects that change the owner's stats while they are active. Armor is added through
 * ModifyArmorMods and damage is scaled in ModifyAttack. Other Modify hooks adjust stamina, eitr
 * and health regen, carry weight and fall damage. Most bonuses combine a base value, a level term
 * read from Lvl, and talent ranks or flags looked up by string id, so a talent counts only in the
 * effects whose formulas name its id. Frost armor, storm shroud, guardian passive and thornplate
 * also subscribe to the owning player's damage event in Setup and unsubscribe in Stop; Setup and
 * Stop must stay paired, or a stopped effect would keep reacting. Those four answer a hit from a
 * living non-player attacker with a rate-limited counter-hit.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Frost armor adds flat armor scaled by level and talents, and strikes back with frost only
    /// when chillguard is owned. Example at Lvl 10 with armorforce rank 2 and the capstone: (30 +
    /// 12 + 12) × 1.5 = 81 armor.
    /// </summary>
    public class SE_FrostArmor : SE_ClassBase
    {
        /// <summary>
        /// Game time before which no new retaliation fires; it starts at 0, so the first qualifying
        /// hit can always respond.
        /// </summary>
        private float _nextBite;
        /// <summary>
        /// Subscribes only when the owner is a Player; other characters still get the armor but
        /// never retaliate. Stop removes the same handler.
        /// </summary>
        public override void Setup(Character character) { base.Setup(character); if (character is Player p) p.m_onDamaged += OnOwnerDamaged; }
        public override void Stop() { base.Stop(); if (m_character is Player p) p.m_onDamaged -= OnOwnerDamaged; }
        public override void ModifyArmorMods(ref float armorMods) => armorMods += (30f + 1.2f*Lvl + 6f*TalentRank("fw_armorforce")) * (HasTalent("fw_capstone") ? 1.5f : 1f); // frost armor; +6/rank armorforce, capstone +50%
        private void OnOwnerDamaged(float damage, Character attacker)
        {
            // Cheap checks come first: the talent, then zero damage, then the cooldown, then
            // attackers that are null, dead or players. Players are never hit back.
            if (!HasTalent("fw_chillguard") || damage <= 0f || Time.time < _nextBite || attacker == null || attacker.IsDead() || attacker.IsPlayer()) return;
            // Half-second cooldown, so a burst of hits inside 0.5 s produces one frost strike.
            _nextBite = Time.time + 0.5f;
            var player = m_character as Player;
            var hit = new HitData();
            // Frost amount is Progression.Dmg with base 5 at the effect's level, times the
            // player's frost multiplier from TalentSystem.
            hit.m_damage.m_frost = Progression.Dmg(5f, Lvl) * TalentSystem.DamageMult(player, "frost");
            hit.m_point = attacker.transform.position;
            // Credits the player as the source of the counter-hit; skipped when the owner is not a
            // Player.
            if (player != null) hit.SetAttacker(player);
            attacker.Damage(hit);
            Effects.TryPlayAt(attacker.transform.position + Vector3.up, "fx_iceshard_hit");
        }
    }

    /// <summary>
    /// Storm shroud zaps the attacker with lightning on every qualifying hit without needing a
    /// talent; stormdancer also cuts run stamina drain to 70%.
    /// </summary>
    public class SE_StormShroud : SE_ClassBase
    {
        private float _nextZap;
        public override void Setup(Character character) { base.Setup(character); if (character is Player p) p.m_onDamaged += OnOwnerDamaged; }
        public override void Stop() { base.Stop(); if (m_character is Player p) p.m_onDamaged -= OnOwnerDamaged; }
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) { if (HasTalent("tm_stormdancer")) drain *= 0.7f; }
        private void OnOwnerDamaged(float damage, Character attacker)
        {
            if (damage <= 0f || Time.time < _nextZap || attacker == null || attacker.IsDead() || attacker.IsPlayer()) return;
            // 0.4 s cooldown between zaps, shared by all attackers.
            _nextZap = Time.time + 0.4f;
            var player = m_character as Player;
            var hit = new HitData();
            // Example: shroudforce rank 3 gives a 1.3 factor on top of Dmg(8, Lvl) and the
            // lightning multiplier.
            hit.m_damage.m_lightning = Progression.Dmg(8f, Lvl) * (1f + 0.1f * TalentRank("tm_shroudforce")) * TalentSystem.DamageMult(player, "lightning"); // shroud zap; +10%/rank shroudforce
            hit.m_point = attacker.transform.position;
            // Push force gives the zap knockback in addition to its damage.
            hit.m_pushForce = 20f;
            if (player != null) hit.SetAttacker(player);
            attacker.Damage(hit);
            Effects.TryPlayAt(attacker.transform.position + Vector3.up, "vfx_lightningstaff_fire", "vfx_HitSparks");
        }
    }

    /// <summary>
    /// Wild hunt raises damage only for hunting skills, with a fixed run stamina and regen bonus.
    /// </summary>
    public class SE_WildHunt : SE_ClassBase
    {
        /// <summary>
        /// Example: huntforce rank 2 gives a modifier of 1 + 0.25 + 0.10 = 1.35; other skills are
        /// untouched.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { if (MagicProgression.IsHuntingSkill(skill)) hitData.ApplyModifier(1f + (0.25f + 0.05f * TalentRank("wh_huntforce"))); } // +25% hunting dmg, +5%/rank
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) => drain *= 0.7f; // -30% run stamina drain
        public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= 1.2f; // +20% stamina regen
    }

    /// <summary>
    /// Fury raises melee damage and cuts attack stamina cost.
    /// </summary>
    public class SE_Fury : SE_ClassBase
    {
        /// <summary>
        /// Warfury and frenzy ranks are summed at 5% each. Example with Raging, warfury 2 and
        /// frenzy 1: 1.45 + 0.15 = 1.6.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { if (MagicProgression.IsMeleeSkill(skill)) hitData.ApplyModifier((HasTalent("bers_raging") ? 1.45f : 1.3f) + 0.05f * (TalentRank("sla_warfury") + TalentRank("rav_frenzy"))); } // +30% melee dmg, +45% with Raging
        public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) => staminaUse *= 0.2f; // -80% attack stamina
        /// <summary>
        /// Stamina regen is only raised when bers_trance is owned.
        /// </summary>
        public override void ModifyStaminaRegen(ref float staminaRegen) { if (HasTalent("bers_trance")) staminaRegen *= 1.2f; }
    }

    public class SE_IronSkin : SE_ClassBase
    {
        /// <summary>
        /// Example at Lvl 20 with juggernaut: (80 + 40) × 1.5 = 180 armor.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += (80f + 2f * Lvl) * (HasTalent("bers_juggernaut") ? 1.5f : 1f); // armor 80 +2/lvl, juggernaut 1.5x
    }

    /// <summary>
    /// Einherjar passive scales lightning and spirit damage with level and gathers talent ids from
    /// several trees into shared mobility, regen and armor formulas.
    /// </summary>
    public class SE_EinherjarPassive : SE_ClassBase
    {
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Applies to every skill with no skill check. At Lvl 50 the factor is 1.6; only the
            // lightning and spirit components are multiplied.
            float mult = 1f + 0.012f * Lvl;
            hitData.m_damage.m_lightning *= mult;
            hitData.m_damage.m_spirit *= mult;
        }
        /// <summary>
        /// The level term stops at 0.4, reached at Lvl 120. Both talents multiply on top, so the
        /// lowest possible factor is 0.4 × 0.8 × 0.8 = 0.256.
        /// </summary>
        public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
            => staminaUse *= Mathf.Max(0.4f, 1f - 0.005f * Lvl) * (HasTalent("einh_skybound") ? 0.8f : 1f) * (HasTalent("cv_grace") ? 0.8f : 1f); // Sky-Bound/Grace: -20% jump stamina
        /// <summary>
        /// Each combined rank removes 0.1 from the factor; for example, 3 ranks give 0.7.
        /// </summary>
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) => drain *= 1f - 0.1f * (TalentRank("einh_swiftfeet") + TalentRank("cv_windborne")); // -10%/rank running stamina
        /// <summary>
        /// Six ids from different trees are summed, each rank adding 5% stamina regen.
        /// </summary>
        public override void ModifyStaminaRegen(ref float staminaRegen)
            => staminaRegen *= 1f + 0.05f * (TalentRank("einh_breath") + TalentRank("stc_marathon") + TalentRank("cv_vitality") + TalentRank("spr_focus") + TalentRank("spm_focus") + TalentRank("vk_focus"));
        public override void ModifyEitrRegen(ref float eitrRegen)
            => eitrRegen *= 1f + 0.05f * (TalentRank("sto_focus") + TalentRank("thu_focus") + TalentRank("shr_focus") + TalentRank("val_focus") + TalentRank("vlk_focus") + TalentRank("her_focus")); // Focus
        /// <summary>
        /// The two talents stack for +60 carry weight.
        /// </summary>
        public override void ModifyMaxCarryWeight(float baseLimit, ref float limit) { if (HasTalent("einh_packlight")) limit += 30f; if (HasTalent("cv_packmule")) limit += 30f; } // Pack Light/Packmule carry bonuses
        /// <summary>
        /// Fall damage shrinks 1.25% per level and reaches 0 at Lvl 80; the Max keeps it from going
        /// negative above that.
        /// </summary>
        public override void ModifyFallDamage(float baseDamage, ref float damage) => damage *= Mathf.Max(0f, 1f - 0.0125f * Lvl);
        /// <summary>
        /// Alt spec multiplies by 1.15 on top of 5% per combined vigor rank. Example with alt spec
        /// and 4 ranks: 1.15 × 1.2 = 1.38.
        /// </summary>
        public override void ModifyHealthRegen(ref float regenMultiplier) => regenMultiplier *= (IsAltSpec ? 1.15f : 1f) * (1f + 0.05f * (TalentRank("einh_vigor") + TalentRank("stc_valorheart") + TalentRank("cv_valhallavigor") + TalentRank("cv_valorheart") + TalentRank("cv_shieldmaiden") + TalentRank("sto_vigor") + TalentRank("thu_vigor") + TalentRank("shr_vigor") + TalentRank("spr_vigor") + TalentRank("spm_vigor") + TalentRank("vk_vigor") + TalentRank("val_vigor") + TalentRank("vlk_vigor") + TalentRank("her_vigor"))); // alt-spec bonus + Vigor regen
        /// <summary>
        /// einh_ward is worth 5 armor per rank and every other listed id 4; there is no level term.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += 5f * TalentRank("einh_ward") + 4f * (TalentRank("stc_helmed") + TalentRank("cv_valkyrieplate") + TalentRank("einh_veteran") + TalentRank("stc_stormheart") + TalentRank("cv_spiritward") + TalentRank("sto_ward") + TalentRank("thu_ward") + TalentRank("shr_ward") + TalentRank("spr_ward") + TalentRank("spm_ward") + TalentRank("vk_ward") + TalentRank("vk_ward2") + TalentRank("val_ward") + TalentRank("vlk_ward") + TalentRank("her_ward"));
    }

    public class SE_BattleBlessing : SE_ClassBase
    {
        /// <summary>
        /// Melee only. Example with one rank each of the two blessforce ids: 1.25.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { if (MagicProgression.IsMeleeSkill(skill)) hitData.ApplyModifier(1.15f + 0.05f*(TalentRank("spm_blessforce") + TalentRank("vk_blessforce"))); } // +15% melee + blessforce ranks
        public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= 1.3f;
        public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) => staminaUse *= 0.7f; // -30% attack stamina
    }

    public class SE_Aegis : SE_ClassBase
    {
        /// <summary>
        /// Both talent multipliers stack to 2.25, and the aegisward ranks are added after them, so
        /// they are not scaled. Example at Lvl 10 with both talents: 110 × 2.25 = 247.5 armor.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += (90f + 2f * Lvl) * (HasTalent("einh_bulwark") ? 1.5f : 1f) * (HasTalent("stc_lightningward") ? 1.5f : 1f) + 6f * TalentRank("vlk_aegisward"); // Aegis Ward +6/rank
    }

    public class SE_BoneArmor : SE_ClassBase
    {
        /// <summary>
        /// Three boneforce ids from different trees share one rank total. Example at Lvl 10 with bf
        /// = 2 and dk_notable: 70 + 20 + 12 + 8 = 110.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) { int bf = TalentRank("rea_boneforce") + TalentRank("bl_boneforce") + TalentRank("dk_boneforce"); armorMods += 70f + 2f * Lvl + 6f * bf + (HasTalent("dk_notable") ? 8f : 0f); } // bone armor 70 +2/lvl, +6/rank boneforce
    }

    /// <summary>
    /// Guardian passive scales blunt damage and regen, adds a long armor sum, and reflects a share
    /// of damage taken when reflect ranks exist.
    /// </summary>
    public class SE_GuardianPassive : SE_ClassBase
    {
        private float _nextSpike;
        /// <summary>
        /// Reads Player.m_localPlayer rather than this effect's owner and is re-evaluated on each
        /// use, so the numbers follow the local player's current spec and branch.
        /// </summary>
        private static bool Offense => SpecSystem.IsAlternative(Player.m_localPlayer) || BranchSystem.GetBranch(Player.m_localPlayer) == 1; // alternative spec or offense branch
        public override void Setup(Character character) { base.Setup(character); if (character is Player p) p.m_onDamaged += OnOwnerDamaged; }
        public override void Stop() { base.Stop(); if (m_character is Player p) p.m_onDamaged -= OnOwnerDamaged; }
        private void OnOwnerDamaged(float damage, Character attacker)
        {
            // The capstone adds 2 ranks even without snt_reflect. Example: rank 1 plus the
            // capstone gives 3, which reflects 30%.
            int rank = TalentRank("snt_reflect") + (HasTalent("snt_capstone") ? 2 : 0); // Reflecting Ward + capstone +2
            // A zero rank returns before the cooldown is set, so no cooldown is used.
            if (rank <= 0 || damage <= 0f || Time.time < _nextSpike || attacker == null || attacker.IsDead() || attacker.IsPlayer()) return;
            _nextSpike = Time.time + 0.4f;
            var player = m_character as Player;
            var hit = new HitData();
            // Reflected pierce is proportional to the damage received; 50 damage at rank 3 returns
            // 15.
            hit.m_damage.m_pierce = damage * 0.1f * rank; // 10% of hit taken each rank
            hit.m_point = attacker.transform.position;
            if (player != null) hit.SetAttacker(player);
            attacker.Damage(hit);
            Effects.TryPlayAt(attacker.transform.position + Vector3.up, "vfx_HitSparks");
        }
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Blunt scaling applies to every skill. At Lvl 25 the factor is 1.3 with Offense and
            // 1.2 without.
            hitData.m_damage.m_blunt *= 1f + (Offense ? 0.012f : 0.008f) * Lvl;
            // The extra 4% per combined rank applies only to melee skills.
            if (IsMeleeSkill(skill)) hitData.ApplyModifier(1f + 0.04f * (TalentRank("gua_crushingblows") + TalentRank("vg_bloodlust"))); // crushing blows / bloodlust
        }
        /// <summary>
        /// Offense halves the level term (0.15 per level instead of 0.3). The rest are flat
        /// per-rank amounts plus fixed bonuses for notables, capstones and the shieldbrother
        /// synergy.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += (Offense ? 0.15f : 0.3f) * Lvl + 5f * TalentRank("gua_stalwart") + 4f * (TalentRank("gua_grit") + TalentRank("blw_guardianward") + TalentRank("blw_hardiness") + TalentRank("vg_ironhide")) + 5f * TalentRank("blw_shielddiscipline") + (HasSynergy("syn_shieldbrother") ? 10f : 0f) + 4f * (TalentRank("gb_guard") + TalentRank("wrd_guard") + TalentRank("van_ward") + TalentRank("cru_ward") + TalentRank("wbr_ward")) + 5f * (TalentRank("snt_guard") + TalentRank("snt_ward2")) + (HasTalent("gb_notable") ? 10f : 0f) + (HasTalent("wrd_notable") ? 10f : 0f) + (HasTalent("snt_notable") ? 15f : 0f) + (HasTalent("wrd_capstone") ? 15f : 0f) + (HasTalent("snt_capstone") ? 20f : 0f) + 4f * (TalentRank("pal_ward") + TalentRank("lbr_ward")) + 5f * TalentRank("tmp_ward");
        public override void ModifyEitrRegen(ref float eitrRegen) => eitrRegen *= 1f + 0.05f * (TalentRank("pal_focus") + TalentRank("tmp_focus") + TalentRank("lbr_focus"));
        /// <summary>
        /// A 0.75% per level term is multiplied by 5% per combined vigor-type rank.
        /// </summary>
        public override void ModifyHealthRegen(ref float regenMultiplier) => regenMultiplier *= (1f + 0.0075f * Lvl) * (1f + 0.05f * (TalentRank("gua_vigilant") + TalentRank("blw_resolve") + TalentRank("blw_oath") + TalentRank("vg_warrush") + TalentRank("gb_vigor") + TalentRank("wrd_vigor") + TalentRank("wrd_vigor2") + TalentRank("snt_vigor") + TalentRank("snt_vigor2") + TalentRank("van_vigor") + TalentRank("cru_vigor") + TalentRank("wbr_vigor") + TalentRank("pal_vigor") + TalentRank("tmp_vigor") + TalentRank("lbr_vigor")));
        /// <summary>
        /// Ironlungs is worth 7% per rank and the other stamina ids 5%.
        /// </summary>
        public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= 1f + 0.07f*TalentRank("gua_ironlungs") + 0.05f*(TalentRank("gb_stamina") + TalentRank("wrd_stamina") + TalentRank("snt_stamina") + TalentRank("van_stamina") + TalentRank("cru_stamina") + TalentRank("wbr_stamina"));
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) => drain *= 1f - 0.1f*TalentRank("gua_warstep");
        public override void ModifyMaxCarryWeight(float baseLimit, ref float limit) { if (HasTalent("gua_packbearer")) limit += 30f; }
    }

    public class SE_DruidPassive : SE_ClassBase
    {
        /// <summary>
        /// Scales pierce and poison on every skill. At Lvl 20 the factor is 1.3 with alt spec and
        /// 1.2 without.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { float mult = 1f + (IsAltSpec ? 0.015f : 0.01f)*Lvl; hitData.m_damage.m_pierce *= mult; hitData.m_damage.m_poison *= mult; } // stronger scaling with alt spec
        /// <summary>
        /// Example at Lvl 40 with 2 combined ranks: 1.3 × 1.1 = 1.43.
        /// </summary>
        public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= (1f + 0.0075f * Lvl) * (1f + 0.05f * (TalentRank("dru_vigorous") + TalentRank("lk_purity"))); // Vigorous / Purity
        public override void ModifyEitrRegen(ref float eitrRegen) => eitrRegen *= (1f + 0.01f*Lvl) * (1f + 0.05f * (TalentRank("wd_focus") + TalentRank("sk_focus") + TalentRank("bm_focus") + TalentRank("rs_focus"))); // +1% eitr regen/lvl + Focus
        /// <summary>
        /// Vigor-type ranks are summed first, then added to the three named talents, all at 5% per
        /// rank.
        /// </summary>
        public override void ModifyHealthRegen(ref float regenMultiplier) { int vigorRanks = TalentRank("ws_endurance") + TalentRank("ww_vigor") + TalentRank("ww_vigor2") + TalentRank("wb_vigor") + TalentRank("wd_vigor") + TalentRank("sk_vigor") + TalentRank("bm_vigor") + TalentRank("rs_vigor") + TalentRank("lif_vigor") + TalentRank("gk_vigor"); regenMultiplier *= 1f + 0.05f * (TalentRank("dru_lifebinder") + TalentRank("lk_renewal") + TalentRank("tw_venomblood") + vigorRanks); } // Lifebinder, Renewal, Venomblood and Vigor ranks: health regen
        /// <summary>
        /// gk_hide is worth 5 armor per rank and the other ids 4.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += 4f * (TalentRank("dru_barkskin") + TalentRank("dru_hardbark") + TalentRank("lk_guard") + TalentRank("tw_hide") + TalentRank("sk_hide") + TalentRank("bm_hide") + TalentRank("rs_thickhide") + TalentRank("lif_hide")) + 5f * TalentRank("gk_hide");
        /// <summary>
        /// Clamped between 0.3 and 1. Example with swiftfeet 2 and grace 3: 1 − 0.2 − 0.24 = 0.56;
        /// large totals stop at 0.3.
        /// </summary>
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) => drain *= Mathf.Clamp(1f - 0.1f * (TalentRank("dru_swiftfeet") + TalentRank("tw_sprint")) - 0.08f * TalentRank("wd_grace"), 0.3f, 1f); // Swift Feet / Sprint / Grace
    }

    public class SE_Challenge : SE_ClassBase
    {
        /// <summary>
        /// Armor grows by 1 per level. Example at Lvl 10 with defiant rank 2: 30 + 10 + 20 = 60.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += 30f + Lvl + 10f * TalentRank("gua_defiant") + 3f * (TalentRank("wrd_challforce") + TalentRank("snt_challforce")); // defiant armor
        public override void ModifyHealthRegen(ref float regenMultiplier) => regenMultiplier *= 1f + 0.05f * TalentRank("blw_ironshout");
    }

    public class SE_Bulwark : SE_ClassBase
    {
        /// <summary>
        /// Bulwarkforce ranks are added outside the ironbul multiplier, so they are not scaled.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += (100f + 2f * Lvl) * (HasTalent("gua_ironbul") ? 1.5f : 1f) + 8f * TalentRank("snt_bulwarkforce"); // Bulwark armor + Bulwark's Might
        /// <summary>
        /// vg_rage ranks add nothing unless vg_berserkplate is owned; the bonus then applies to
        /// every skill.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { if (HasTalent("vg_berserkplate")) hitData.ApplyModifier(1.1f + 0.05f * TalentRank("vg_rage")); } // Berserker's Plate +10% dmg, +5%/rank
        public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= 1f + 0.07f * TalentRank("gua_bracing");
    }

    public class SE_Fortress : SE_ClassBase
    {
        /// <summary>
        /// Example at Lvl 10 with gua_fortress: 160 × 1.5 = 240, plus 6 per fortforce rank.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += (140f + 2f * Lvl) * (HasTalent("gua_fortress") ? 1.5f : 1f) + 6f * TalentRank("wrd_fortforce"); // Fortress armor + fortforce ranks
    }

    public class SE_Rampart : SE_ClassBase
    {
        /// <summary>
        /// Example at Lvl 10 with one Twin Rampart rank: 40 + 10 + 10 = 60.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += 40f + Lvl + 10f * TalentRank("blw_twinrampart") + 6f * TalentRank("tmp_shieldforce"); // Twin Rampart +10/rank, shieldforce +6/rank
    }

    public class SE_ShieldWall : SE_ClassBase
    {
        public override void ModifyArmorMods(ref float armorMods) => armorMods += 90f + 2f * Lvl + 5f * (TalentRank("blw_bastion") + TalentRank("blw_stonewall")) + 4f * TalentRank("wrd_wallforce"); // Bastion + Stonewall + Wallforce
        /// <summary>
        /// Applies to every skill, but only with vg_battlecamp.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { if (HasTalent("vg_battlecamp")) hitData.ApplyModifier(1.1f); } // +10% dmg
    }

    public class SE_WarHymn : SE_ClassBase
    {
        /// <summary>
        /// The base is 1.25 if either talent is owned, else 1.15; rune ranks and the cry term are
        /// summed into one modifier. Wild blessing then multiplies pierce and poison again, so
        /// those types get both bonuses. Example with dru_inspiring, sk_notable and sk_capstone:
        /// 1.25 + 0.3 = 1.55.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        { float cry = 0.02f*TalentRank("sk_blessforce") + (HasTalent("wd_notable") ? 0.15f : 0f) + (HasTalent("sk_notable") ? 0.1f : 0f) + (HasTalent("sk_capstone") ? 0.2f : 0f) ; hitData.ApplyModifier((HasTalent("dru_inspiring") || HasTalent("vg_frenzyfort") ? 1.25f : 1.15f) + 0.05f*(TalentRank("rw_novaheart") + TalentRank("rw_battlerunes")) + cry); if (HasTalent("tw_wildblessing")) { hitData.m_damage.m_pierce *= 1.1f; hitData.m_damage.m_poison *= 1.1f; } } // wild blessing: +10% pierce/poison
        public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= 1.3f;
    }


    public class SE_SwiftSong : SE_ClassBase
    {
        /// <summary>
        /// The factor is 0.3 with Windrunner and 0.5 without.
        /// </summary>
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) => drain *= HasTalent("dru_windrunner") ? 0.3f : 0.5f; // -50% running stamina, -70% with Windrunner
        public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= 1.5f;
        /// <summary>
        /// Stalker ranks count only when tw_predatorwind is owned.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { if (HasTalent("tw_predatorwind")) hitData.ApplyModifier(1.1f + 0.05f * TalentRank("tw_stalker")); } // Predator's Wind
    }

    public class SE_RegenSong : SE_ClassBase
    {
        /// <summary>
        /// Doubles whatever health regen multiplier the other effects have built up.
        /// </summary>
        public override void ModifyHealthRegen(ref float regenMultiplier) => regenMultiplier *= 2f;
    }

    public class SE_NatureFury : SE_ClassBase
    {
        /// <summary>
        /// Scales only pierce and poison. The notable and capstone flags add the same amounts as in
        /// the war hymn, so both effects gain from them. Example with frenzy 2 and furyforce 1:
        /// 1.15 + 0.1 + 0.03 = 1.28.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        { float mult = 1.15f + 0.05f*TalentRank("tw_frenzy") + 0.03f*TalentRank("sk_furyforce") + (HasTalent("wd_notable") ? 0.15f : 0f) + (HasTalent("sk_notable") ? 0.1f : 0f) + (HasTalent("sk_capstone") ? 0.2f : 0f); hitData.m_damage.m_pierce *= mult; hitData.m_damage.m_poison *= mult; }
    }

    public class SE_WarSong : SE_ClassBase
    {
        /// <summary>
        /// sk_warforce raises both this damage modifier and the armor below.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) => hitData.ApplyModifier(1.1f + 0.02f*TalentRank("sk_warforce") + (HasTalent("sk_notable") ? 0.1f : 0f) + (HasTalent("sk_capstone") ? 0.2f : 0f)); // +10% dmg, +2%/rank warforce
        public override void ModifyArmorMods(ref float armorMods) => armorMods += 15f + 3f*TalentRank("sk_warforce");
    }

    public class SE_Barkward : SE_ClassBase
    {
        /// <summary>
        /// Example with barkforce rank 2: 20 + 10 = 30 armor.
        /// </summary>
        public override void ModifyArmorMods(ref float armorMods) => armorMods += 20f + 5f*TalentRank("gk_barkforce"); // bark-ward armor
    }

    /// <summary>
    /// Thornplate adds armor and always returns pierce damage to qualifying attackers, with no
    /// talent gate.
    /// </summary>
    public class SE_Thornplate : SE_ClassBase
    {
        private float _nextSpike;
        public override void Setup(Character character) { base.Setup(character); if (character is Player p) p.m_onDamaged += OnOwnerDamaged; }
        public override void Stop() { base.Stop(); if (m_character is Player p) p.m_onDamaged -= OnOwnerDamaged; }
        public override void ModifyArmorMods(ref float armorMods) => armorMods += 40f + 2f * Lvl;
        private void OnOwnerDamaged(float damage, Character attacker)
        {
            if (damage <= 0f || Time.time < _nextSpike || attacker == null || attacker.IsDead() || attacker.IsPlayer()) return;
            // 0.4 s cooldown between thorn hits.
            _nextSpike = Time.time + 0.4f;
            var player = m_character as Player;
            var hit = new HitData();
            // Base 10 through Progression.Dmg; unlike the frost and storm hits, no
            // TalentSystem.DamageMult is applied.
            hit.m_damage.m_pierce = Progression.Dmg(10f, Lvl) * (1f + 0.1f * TalentRank("snt_thornforce")); // thorn damage; +10%/rank thornforce
            hit.m_point = attacker.transform.position;
            if (player != null) hit.SetAttacker(player);
            attacker.Damage(hit);
            Effects.TryPlayAt(attacker.transform.position + Vector3.up, "vfx_HitSparks");
        }
    }

    public class SE_BloodMoon : SE_ClassBase
    {
        /// <summary>
        /// Applies to every skill. Example with moonforce rank 3: 1.3.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) => hitData.ApplyModifier(1.15f + 0.05f * TalentRank("ww_moonforce")); // +15% dmg, +5%/rank moonforce
    }
}
