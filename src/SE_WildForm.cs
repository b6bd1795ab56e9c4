/*
 * Status effects that reshape player stats through SE_ClassBase hooks. The wild-form effect scales
 * armor, melee damage and run stamina by the current shapeshift form and its talent ranks, and a
 * Bear with thorns strikes back at attackers. The ranger passive adds a distance "focus" bonus to
 * bow and crossbow hits, which is suspended when the owner is hit at close range. Both subscribe
 * to the owner's damage callback in Setup and remove it in Stop, so the handler lives exactly as
 * long as the effect. Pavise and Windrunner are flat armor or stamina buffs.
 */
using UnityEngine;

namespace ObleDor
{
    public class SE_WildForm : SE_ClassBase
    {
        private float _nextSpike;
        /// <summary>
        /// Reads the local player's form rather than m_character's, and is read anew on each call
        /// so form changes apply immediately.
        /// </summary>
        private static WildForm Form => ShapeshiftSystem.LocalForm(Player.m_localPlayer);
        public override void Setup(Character character) { base.Setup(character);
            if (character is Player owner) owner.m_onDamaged += OnOwnerDamaged; }
        public override void Stop() { base.Stop();
            if (m_character is Player owner) owner.m_onDamaged -= OnOwnerDamaged; }
        public override void ModifyArmorMods(ref float armorMods)
        {
            WildForm form = Form;
            if (form == WildForm.None) return;
            // Example: a Bear starts at 8, ws_thickhide rank 2 adds 8, wb_hide rank 3 adds 15 and
            // wb_notable adds 20, giving 51 extra armor.
            float extra = form == WildForm.Bear ? 8f : form == WildForm.Wolf ? 4f : 2f;
            extra += 4f * TalentRank("ws_thickhide");
            if (form == WildForm.Wolf) extra += 4f * TalentRank("ww_thickfur");
            else if (form == WildForm.Bear) extra += 5f * TalentRank("wb_hide") + (HasTalent("wb_notable") ? 20f : 0f);
            armorMods += extra;
        }
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            WildForm form = Form;
            // Wolf and Bear only boost melee skills, while any other active form boosts every
            // skill.
            if (form == WildForm.None || ((form == WildForm.Wolf || form == WildForm.Bear) && !IsMeleeSkill(skill))) return;
            // Multipliers stack by product. Example: a Wolf with ws_wild 2 (1.08), ww_wolfpower 1
            // (×1.05) and ww_notable (×1.10) deals about 1.247 times normal damage.
            float m = 1f + 0.04f * TalentRank("ws_wild") + (HasTalent("ws_notable") ? 0.10f : 0f);
            if (form == WildForm.Wolf)
            {
                m *= 1f + 0.05f * TalentRank("ww_wolfpower") + 0.03f * TalentRank("ww_claws");
                m *= HasTalent("ww_notable") ? 1.10f : 1f; m *= HasTalent("ww_capstone") ? 1.20f : 1f;
            }
            else if (form == WildForm.Bear)
            {
                m *= 1f + 0.05f * TalentRank("wb_bearpower") + 0.03f * TalentRank("wb_might");
                m *= HasTalent("wb_notable") ? 1.10f : 1f; m *= HasTalent("wb_capstone") ? 1.20f : 1f;
            }
            hitData.ApplyModifier(m);
        }
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
        {
            if (Form == WildForm.None) return;
            float reduction = 0.06f * TalentRank("ws_swift");
            // Example: a Wolf with ww_swift 2 and ww_notable gets 0.12 + 0.15 + 0.10 = 0.37
            // reduction, or 0.63 drain. The clamp never cuts drain below 30%.
            if (Form == WildForm.Wolf) { reduction += 0.06f * TalentRank("ww_swift"); reduction += 0.15f + (HasTalent("ww_notable") ? 0.10f : 0f); }
            drain *= Mathf.Clamp(1f - reduction, 0.30f, 1f);
        }
        private void OnOwnerDamaged(float damage, Character attacker)
        {
            // Thorns needs the Bear form, the talent, real damage from a living non-player
            // attacker, and at least 0.5 s since the last spike.
            if (Form != WildForm.Bear || !HasTalent("wb_thorns") || damage <= 0f || Time.time < _nextSpike || attacker == null || attacker.IsDead() || attacker.IsPlayer()) return;
            _nextSpike = Time.time + 0.5f; Player owner = m_character as Player;
            // Pierce damage is the scaled base of 4 times the thorns rank. Rank 0 cannot reach
            // here because HasTalent gates the handler.
            HitData spike = new HitData(); spike.m_damage.m_pierce = Progression.Dmg(4f, Lvl) * TalentRank("wb_thorns");
            spike.m_point = attacker.transform.position; if (owner != null) spike.SetAttacker(owner);
            attacker.Damage(spike); Effects.TryPlayAt(attacker.transform.position + Vector3.up, "vfx_blood_hit");
        }
    }
    public class SE_RangerPassive : SE_ClassBase
    {
        private float _focusBrokenUntil;
        public override void Setup(Character character) { base.Setup(character);
            if (character is Player owner) owner.m_onDamaged += OnOwnerDamaged; }
        public override void Stop() { base.Stop();
            if (m_character is Player owner) owner.m_onDamaged -= OnOwnerDamaged; }
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows) return;
            // Focus range is 10 m, or 8 m if any of the three path notables is learned.
            Player owner = m_character as Player; float focusRange = 10f - (HasTalent("rng_mark_notable") || HasTalent("rng_skirm_notable") || HasTalent("rng_wild_notable") ? 2f : 0f);
            // A hit with no owner or a zero hit point counts as distance 0, which is always below
            // the range, so it gets no focus bonus.
            float dist = owner != null && hitData.m_point != Vector3.zero ? Vector3.Distance(owner.transform.position, hitData.m_point) : 0f;
            if (Time.time >= _focusBrokenUntil && dist >= focusRange)
            {
                // Example: at Lvl 20 the focus bonus is 1.05 + 0.03 = 1.08.
                float mult = 1.05f + 0.0015f * Lvl;
                hitData.ApplyModifier(mult);
            }
            float focusRank = TalentRank("rng_mark_focus") + TalentRank("rng_skirm_focus") + TalentRank("rng_wild_focus");
            float generalMult = 1f + 0.03f * focusRank;
            // Owning several capstones still applies the 1.20 factor only once.
            if (HasTalent("de_capstone") || HasTalent("arb_capstone") || HasTalent("pf_capstone") || HasTalent("vm_capstone") || HasTalent("tr_capstone") || HasTalent("fal_capstone")) generalMult *= 1.20f;
            hitData.ApplyModifier(generalMult);
        }
        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            float rank = TalentRank("rng_mark_breath") + TalentRank("rng_skirm_breath") + TalentRank("rng_wild_breath");
            float vigorRank = TalentRank("de_vigor") + TalentRank("arb_vigor") + TalentRank("pf_vigor") + TalentRank("vm_vigor") + TalentRank("tr_vigor") + TalentRank("fal_vigor");
            // Example: Lvl 10 with combined breath and vigor ranks of 3 gives 1.06 × 1.12, about
            // 1.187 times regeneration.
            staminaRegen *= (1f + 0.006f * Lvl) * (1f + 0.04f * (rank + vigorRank));
        }
        public override void ModifyArmorMods(ref float armorMods)
        {
            armorMods += 3f * (TalentRank("de_survival") + TalentRank("arb_survival") + TalentRank("pf_survival") + TalentRank("vm_survival") + TalentRank("tr_survival") + TalentRank("fal_survival"));
        }
        private void OnOwnerDamaged(float damage, Character attacker)
        {
            // Any damaging hit from an attacker within 4.5 m suspends the focus bonus for 5
            // seconds from that hit.
            if (damage > 0f && attacker != null && m_character != null && Vector3.Distance(attacker.transform.position, m_character.transform.position) <= 4.5f) _focusBrokenUntil = Time.time + 5f;
        }
    }
    /// <summary>
    /// Flat 25 armor plus 5 per arb_b_force rank while the effect lasts.
    /// </summary>
    public class SE_RangerPavise : SE_ClassBase { public override void ModifyArmorMods(ref float armorMods) { armorMods += 25f + 5f * TalentRank("arb_b_force"); } }
    /// <summary>
    /// Fixed buff: stamina regeneration ×1.5 and run drain ×0.45, with no talent or level scaling.
    /// </summary>
    public class SE_RangerWindrunner : SE_ClassBase
    {
        public override void ModifyStaminaRegen(ref float staminaRegen) { staminaRegen *= 1.50f; }
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) { drain *= 0.45f; }
    }
}
