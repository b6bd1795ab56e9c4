/*
 * Builds and runs the ranger abilities: it picks a spell roster by branch and subspec, wraps
 * spells in SpellDef, and gives each spell a cast method. Most casts hand off to four shared
 * delivery paths: single projectiles, nearest-enemy strikes, area pulses through
 * DamageEnemiesAround, and armed traps. Dashes, salvos, rains, waves, traps and companion expiry
 * run as coroutines on ClassiPlugin.Instance, so they keep going after the cast method returns.
 * Damage starts from RangerDamage on a fixed baseline per spell and is scaled by
 * RangerSpecificMult, using that spell's talent prefix and slot letter. Aim-based targets come
 * from RangerTargetPoint, which is resolved once when a cast starts.
 */
using System.Linq;
using UnityEngine;

namespace ObleDor
{
    public static partial class Abilities
    {
        /// <summary>
        /// Creates a standalone GameObject at center and passes Initialize the color, radius × 0.18
        /// floored at 1, the radius itself, and 1.25. For example, radius 4 gives 0.72, which is
        /// raised to 1, while radius 20 gives 3.6.
        /// </summary>
        static void SpawnAscensionRing(Vector3 center, Color color, float radius)
        {
            var go = new GameObject("cdv_ascension_wave") { transform = { position = center } };
            var visual = go.AddComponent<AscensionWaveVisual>();
            visual.Initialize(color, Mathf.Max(1f, radius * 0.18f), radius, 1.25f);
        }

        /// <summary>
        /// Sub 1 and sub 0 select the two specialization lists, and any other sub value selects the
        /// base-only list. Any branch other than 0 or 1 falls through to the third tree, negative
        /// values included.
        /// </summary>
        static SpellDef[] RangerRoster(int branch, int sub)
        {
            switch (branch)
            {
                case 0: return sub == 1 ? ArbalistSpells : sub == 0 ? DeadeyeSpells : RangerMarksmanshipBaseOnly;
                case 1: return sub == 1 ? VolleyMasterSpells : sub == 0 ? PathfinderSpells : RangerSkirmishingBaseOnly;
                default: return sub == 1 ? FalconerSpells : sub == 0 ? TrapperSpells : RangerWildernessBaseOnly;
            }
        }

        /// <summary>
        /// Only copies its arguments into a new SpellDef. The describe and cast delegates are
        /// stored as given and run later by whatever reads the SpellDef.
        /// </summary>
        static SpellDef RangerSpell(string name, int level, float cooldown, float stamina, string icon, float castTime,
            System.Func<int, string> describe, System.Action<Player, int> cast)
        {
            return new SpellDef
            {
                Name = name,
                UnlockLevel = level,
                Cooldown = cooldown,
                StaminaCost = stamina,
                IconItem = icon,
                CastTime = castTime,
                Describe = describe,
                CastAction = cast
            };
        }

        /// <summary>
        /// Sends every ranger baseline through the shared Progression.DmgInt scaling with the
        /// caster level.
        /// </summary>
        static int RangerDamage(int baseline, int level)
        {
            return Progression.DmgInt(baseline, level);
        }

        /// <summary>
        /// The six "a"-slot spells return the raw rank of their tree's a_focus talent. The six
        /// "d"-slot spells return five times their d_focus rank, so rank 2 in de_d_focus gives 10
        /// for One Shot. Names must match exactly, so any other spell name gets 0.
        /// </summary>
        public static float RangerCooldownReduction(Player player, string spellName)
        {
            switch (spellName)
            {
                case "Aimed Shot": return TalentSystem.Rank(player, "de_a_focus");
                case "Armor Breaker": return TalentSystem.Rank(player, "arb_a_focus");
                case "Quickstep": return TalentSystem.Rank(player, "pf_a_focus");
                case "Split Shot": return TalentSystem.Rank(player, "vm_a_focus");
                case "Caltrops": return TalentSystem.Rank(player, "tr_a_focus");
                case "Falcon Strike": return TalentSystem.Rank(player, "fal_a_focus");
                case "One Shot": return 5f * TalentSystem.Rank(player, "de_d_focus");
                case "Ballista Salvo": return 5f * TalentSystem.Rank(player, "arb_d_focus");
                case "Ghost Trail": return 5f * TalentSystem.Rank(player, "pf_d_focus");
                case "Skyfall Barrage": return 5f * TalentSystem.Rank(player, "vm_d_focus");
                case "Grand Hunt": return 5f * TalentSystem.Rank(player, "tr_d_focus");
                case "Apex Companion": return 5f * TalentSystem.Rank(player, "fal_d_focus");
                default: return 0f;
            }
        }

        /// <summary>
        /// Each rank of the prefix_slot_force talent adds 8%, and owning prefix_execution
        /// multiplies the result by 1.05. Example: rank 3 in de_a_force gives 1.24, or 1.302 with
        /// de_execution. With rank 0 and no execution the result is exactly 1.
        /// </summary>
        static float RangerSpecificMult(Player player, string prefix, string slot)
        {
            float value = 1f + 0.08f * TalentSystem.Rank(player, prefix + "_" + slot + "_force");
            if (TalentSystem.Has(player, prefix + "_execution")) value *= 1.05f;
            return value;
        }

        /// <summary>
        /// A plain arrow from baseline 13 with no RangerSpecificMult, the same as the arrow in
        /// CastEvasiveShot.
        /// </summary>
        static void CastMarkedShot(Player player, int level)
        {
            FireRangerProjectile(player, RangerDamage(13, level), false, 42f, Color.white);
        }

        static void CastAimedShot(Player player, int level)
        {
            FireRangerProjectile(player, RangerDamage(25, level) * RangerSpecificMult(player, "de", "a"), false, 48f, new Color(1f, .82f, .35f));
        }

        static void CastHuntersMark(Player player, int level)
        {
            // Looks for an enemy within 7 of a point up to 32 ahead. If none is found,
            // RangerDirectStrike fires a projectile instead.
            RangerDirectStrike(player, RangerTargetPoint(player, 32f), 7f, RangerDamage(30, level) * RangerSpecificMult(player, "de", "b"), 25f,
                "vfx_HitSparks", "vfx_blood_hit");
        }

        static void CastHeartseeker(Player player, int level)
        {
            float damage = RangerDamage(45, level) * RangerSpecificMult(player, "de", "c");
            RangerDirectStrike(player, RangerTargetPoint(player, 38f), 8f, damage, 45f, "vfx_HitSparks", "vfx_blood_hit");
        }

        static void CastOneShot(Player player, int level)
        {
            float damage = RangerDamage(72, level) * RangerSpecificMult(player, "de", "d");
            RangerDirectStrike(player, RangerTargetPoint(player, 45f), 9f, damage, 80f, "vfx_HitSparks", "fx_eikthyr_forwardshockwave");
        }

        static void CastArmorBreaker(Player player, int level)
        {
            FireRangerProjectile(player, RangerDamage(28, level) * RangerSpecificMult(player, "arb", "a"), true, 50f, new Color(.85f, .75f, .48f), 90f);
        }

        static void CastPavise(Player player, int level)
        {
            // Duration grows by one per rank of arb_b_reach, so rank 3 gives 15.
            float duration = 12f + TalentSystem.Rank(player, "arb_b_reach");
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_RangerPavise", duration);
            Effects.TryPlayAt(player.transform.position, "vfx_StaffShield", "sfx_blocked");
        }

        /// <summary>
        /// Hits twice: a direct strike at the target point, then a crossbow bolt carrying 55% of
        /// the same damage. If no enemy is near the point, the strike fires its own projectile as
        /// well, so two projectiles leave.
        /// </summary>
        static void CastSiegeBolt(Player player, int level)
        {
            float damage = RangerDamage(48, level) * RangerSpecificMult(player, "arb", "c");
            Vector3 target = RangerTargetPoint(player, 38f);
            RangerDirectStrike(player, target, 9f, damage, 120f, "vfx_HitSparks", "vfx_rock_destroyed");
            FireRangerProjectile(player, damage * 0.55f, true, 55f, new Color(1f, .65f, .25f), 100f);
        }

        static void CastBallistaSalvo(Player player, int level)
        {
            // Seven crossbow bolts, 0.16 apart, scaled by the arb "d" multiplier.
            ClassiPlugin.Instance.StartCoroutine(RangerSalvo(player, level, 7, "arb", "d", true, .16f));
        }

        static void CastEvasiveShot(Player player, int level)
        {
            FireRangerProjectile(player, RangerDamage(11, level), false, 40f, new Color(.65f, .9f, 1f));
            // The arrow is fired first, then the dash moves backwards along the flattened reverse
            // of the aim.
            ClassiPlugin.Instance.StartCoroutine(RangerDash(player, -AimForward(player), 11f, .30f, 2.5f));
        }

        static void CastQuickstep(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(RangerDash(player, AimForward(player), 15f, .35f, 2f));
            Effects.TryPlayAt(player.transform.position, "vfx_Dodge", "vfx_Potion_stamina_medium");
        }

        /// <summary>
        /// Each physics step sets horizontal velocity to dir × speed and also moves the body by the
        /// same step distance. Only the first step uses hop as vertical velocity; later steps keep
        /// the body's own vertical velocity, so gravity still acts. Example: speed 15 for 0.35
        /// covers roughly 5.25 units through MovePosition alone.
        /// </summary>
        static System.Collections.IEnumerator RangerDash(Player player, Vector3 direction, float speed, float duration, float hop)
        {
            direction.y = 0f;
            // Aiming straight up or down leaves a near-zero flattened vector that cannot be
            // normalized meaningfully, so the dash is skipped.
            if (player == null || direction.sqrMagnitude < .0001f) yield break;
            Vector3 dir = direction.normalized;
            float end = Time.time + duration;
            bool first = true;
            while (Time.time < end && player != null && !player.IsDead())
            {
                yield return new WaitForFixedUpdate();
                // Checks again after the wait, because the player can die or its body can vanish
                // during the yield.
                if (player == null || player.m_body == null || player.IsDead()) yield break;
                Vector3 velocity = dir * speed; velocity.y = first ? hop : player.m_body.linearVelocity.y;
                player.m_body.linearVelocity = velocity;
                player.m_body.MovePosition(player.m_body.position + dir * speed * Time.fixedDeltaTime);
                // Keeps the recorded air altitude at the current height on every step, so the hop
                // never leaves a higher starting point on record.
                player.m_maxAirAltitude = player.transform.position.y;
                first = false;
            }
        }

        static void CastRapidFire(Player player, int level)
        {
            // Five bow arrows, 0.12 apart, scaled by the pf "b" multiplier.
            ClassiPlugin.Instance.StartCoroutine(RangerSalvo(player, level, 5, "pf", "b", false, .12f));
        }

        static void CastWindrunner(Player player, int level)
        {
            // Duration is 12 plus the pf_c_reach rank. Stamina restored is (20 + level × 0.5) ×
            // the pf "c" multiplier, so level 20 with multiplier 1 restores 30.
            float duration = 12f + TalentSystem.Rank(player, "pf_c_reach");
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_RangerWindrunner", duration);
            player.AddStamina((20f + level * .5f) * RangerSpecificMult(player, "pf", "c"));
            Effects.TryPlayAt(player.transform.position, "vfx_Potion_stamina_medium", "vfx_Dodge");
        }

        static void CastGhostTrail(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(GhostTrail(player, level));
        }

        /// <summary>
        /// Applies a 5-second Windrunner effect, then runs seven pulses 0.14 apart, about 0.98
        /// seconds in all. Each pulse overwrites body velocity with 12 along the aim plus 0.8
        /// upward and fires an arrow. Without a body the arrows still fire.
        /// </summary>
        static System.Collections.IEnumerator GhostTrail(Player player, int level)
        {
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_RangerWindrunner", 5f);
            for (int i = 0; i < 7; i++)
            {
                if (player == null || player.IsDead()) yield break;
                if (player.m_body != null) player.m_body.linearVelocity = AimForward(player) * 12f + Vector3.up * .8f;
                FireRangerProjectile(player, RangerDamage(18, level) * RangerSpecificMult(player, "pf", "d"), false, 46f, new Color(.55f, .95f, .9f));
                Effects.TryPlayAt(player.transform.position, "vfx_Dodge");
                yield return new WaitForSeconds(.14f);
            }
        }

        static void CastSplitShot(Player player, int level)
        {
            // Five arrows spread evenly across ±9 degrees, from baseline 10.
            FireRangerFan(player, level, 5, 10, "vm", "a", 9f);
        }

        static void CastArrowRain(Player player, int level)
        {
            // Twelve impacts from baseline 12 inside radius 6, every 0.12, for about 1.44 seconds.
            ClassiPlugin.Instance.StartCoroutine(RangerRain(player, level, 12, 12, "vm", "b", 6f, .12f));
        }

        static void CastSuppressingVolley(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(RangerVolleyWaves(player, level));
        }

        static void CastSkyfallBarrage(Player player, int level)
        {
            // Twenty-four impacts from baseline 19 inside radius 9, every 0.09.
            ClassiPlugin.Instance.StartCoroutine(RangerRain(player, level, 24, 19, "vm", "d", 9f, .09f));
        }

        static void CastSnareTrap(Player player, int level)
        {
            // Each trap cast differs only in distance, baseline, talent slot, arm delay, lifetime,
            // trigger radius and kind.
            StartRangerTrap(player, RangerTargetPoint(player, 12f), level, 10, "tr", "a", 1f, 25f, 3.5f, RangerTrapKind.Snare);
        }

        static void CastCaltrops(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(CaltropPulses(player, level));
        }

        static void CastExplosiveTrap(Player player, int level)
        {
            StartRangerTrap(player, RangerTargetPoint(player, 14f), level, 30, "tr", "b", 1.5f, 30f, 5f, RangerTrapKind.Explosive);
        }

        static void CastVenomMine(Player player, int level)
        {
            StartRangerTrap(player, RangerTargetPoint(player, 16f), level, 38, "tr", "c", 1f, 35f, 5.5f, RangerTrapKind.Venom);
        }

        static void CastGrandHunt(Player player, int level)
        {
            // Places five traps on a pentagon of radius 4 around a point 18 ahead, at 0, 72, 144,
            // 216 and 288 degrees. Indices 0, 2 and 4 are Explosive and 1 and 3 are Venom. Each is
            // its own coroutine with a 0.5 arm delay.
            Vector3 center = RangerTargetPoint(player, 18f);
            for (int i = 0; i < 5; i++)
            {
                float angle = i * Mathf.PI * 2f / 5f;
                Vector3 position = center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 4f;
                StartRangerTrap(player, position, level, 26, "tr", "d", .5f, 35f, 4f, i % 2 == 0 ? RangerTrapKind.Explosive : RangerTrapKind.Venom);
            }
        }

        static void CastFalconStrike(Player player, int level)
        {
            Vector3 target = RangerTargetPoint(player, 30f);
            RangerDirectStrike(player, target, 7f, RangerDamage(22, level) * RangerSpecificMult(player, "fal", "a"), 45f,
                "vfx_Hatchling_death", "vfx_HitSparks");
        }

        static void CastScoutsMark(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(FalconMarkStrikes(player, level));
        }

        static void CastWingstorm(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(Wingstorm(player, level));
        }

        static void CastApexCompanion(Player player, int level)
        {
            // Spawns a Hatchling 3 ahead and 2 up. If the spawn returns null, the cast ends with
            // nothing applied.
            Vector3 spawnPos = player.transform.position + AimForward(player) * 3f + Vector3.up * 2f;
            Character companion = SpawnMinion(player, "Hatchling", spawnPos);
            if (companion == null) return;
            float multiplier = RangerSpecificMult(player, "fal", "d") * (TalentSystem.Has(player, "fal_capstone") ? 1.20f : 1f);
            // For level 20 with multiplier 1 this passes 1.4 and 0.85.
            BoostMinion(companion, (1.2f + level * .01f) * multiplier, .75f + level * .005f);
            ZNetView nview = companion.GetComponent<ZNetView>();
            // Tags the companion's ZDO with cdv_army, adds it to ArmyMinions, and schedules
            // removal after 35.
            if (nview != null && nview.IsValid()) nview.GetZDO().Set("cdv_army", 1);
            ArmyMinions.Add(companion);
            Effects.TryPlayAt(spawnPos, "vfx_Hatchling_death", "fx_summon_start");
            ClassiPlugin.Instance.StartCoroutine(ExpireRangerCompanion(companion, 35f));
        }

        /// <summary>
        /// Despawns the companion only if it still exists and is alive. It is removed from
        /// ArmyMinions in every case, so a companion that died earlier does not stay in the list.
        /// </summary>
        static System.Collections.IEnumerator ExpireRangerCompanion(Character companion, float lifetime)
        {
            yield return new WaitForSeconds(lifetime);
            if (companion != null && !companion.IsDead())
            {
                Effects.TryPlayAt(companion.transform.position, "vfx_Hatchling_death");
                DespawnMinion(companion);
            }
            ArmyMinions.Remove(companion);
        }

        /// <summary>
        /// Crossbow mode uses baseline 22, speed 52 and an orange glow; bow mode uses baseline 13,
        /// speed 45 and white. Aim is read again for every shot with up to 2.5 degrees of random
        /// yaw either way, so turning during the salvo steers it. The salvo stops early if the
        /// player dies.
        /// </summary>
        static System.Collections.IEnumerator RangerSalvo(Player player, int level, int count, string prefix, string slot, bool crossbow, float delay)
        {
            int baseline = crossbow ? 22 : 13;
            for (int i = 0; i < count; i++)
            {
                if (player == null || player.IsDead()) yield break;
                Vector3 direction = Quaternion.AngleAxis(Random.Range(-2.5f, 2.5f), Vector3.up) * AimDirection(player);
                FireRangerProjectile(player, RangerDamage(baseline, level) * RangerSpecificMult(player, prefix, slot), crossbow,
                    crossbow ? 52f : 45f, crossbow ? new Color(1f, .7f, .3f) : Color.white, 30f, direction);
                yield return new WaitForSeconds(delay);
            }
        }

        /// <summary>
        /// Spreads count arrows evenly from -spread to +spread degrees around the aim. With count 5
        /// and spread 9, i/4 - 0.5 gives -0.5, -0.25, 0, 0.25, 0.5, which become -9, -4.5, 0, 4.5,
        /// 9. Count 1 fires straight ahead without dividing by zero, and count 0 fires nothing.
        /// </summary>
        static void FireRangerFan(Player player, int level, int count, int baseline, string prefix, string slot, float spread)
        {
            for (int i = 0; i < count; i++)
            {
                float offset = count == 1 ? 0f : (i / (float)(count - 1) - .5f) * spread * 2f;
                Vector3 direction = Quaternion.AngleAxis(offset, Vector3.up) * AimDirection(player);
                FireRangerProjectile(player, RangerDamage(baseline, level) * RangerSpecificMult(player, prefix, slot), false,
                    43f, new Color(.75f, .95f, .75f), 15f, direction);
            }
        }

        /// <summary>
        /// The center is fixed at cast time. Each impact lands at a random point inside the circle
        /// and damages enemies within 2.2 of that point, so one enemy can be hit by several
        /// impacts. The lambda sets pierce on each hit.
        /// </summary>
        static System.Collections.IEnumerator RangerRain(Player player, int level, int count, int baseline, string prefix, string slot, float radius, float delay)
        {
            Vector3 center = RangerTargetPoint(player, 32f);
            for (int i = 0; i < count; i++)
            {
                if (player == null || player.IsDead()) yield break;
                Vector2 offset = Random.insideUnitCircle * radius;
                Vector3 strikePoint = center + new Vector3(offset.x, 0f, offset.y);
                DamageEnemiesAround(player, strikePoint, 2.2f, hit =>
                    hit.m_damage.m_pierce = RangerDamage(baseline, level) * RangerSpecificMult(player, prefix, slot), 15f, "vfx_HitSparks");
                Effects.TryPlayAt(strikePoint + Vector3.up * .2f, "vfx_arrowhit");
                yield return new WaitForSeconds(delay);
            }
        }

        /// <summary>
        /// Three waves on a center fixed at cast time, 0.55 apart, with radius 7 plus the
        /// vm_c_reach rank. There is no player check between waves.
        /// </summary>
        static System.Collections.IEnumerator RangerVolleyWaves(Player player, int level)
        {
            Vector3 center = RangerTargetPoint(player, 28f);
            float radius = 7f + TalentSystem.Rank(player, "vm_c_reach");
            for (int wave = 0; wave < 3; wave++)
            {
                DamageEnemiesAround(player, center, radius, hit =>
                    hit.m_damage.m_pierce = RangerDamage(18, level) * RangerSpecificMult(player, "vm", "c"), 35f, "vfx_HitSparks");
                Effects.TryPlayAt(center, "vfx_arrowhit", "sfx_bow_fire");
                yield return new WaitForSeconds(.55f);
            }
        }

        /// <summary>
        /// Three pulses, one second apart, within radius 5 of a point 12 ahead.
        /// </summary>
        static System.Collections.IEnumerator CaltropPulses(Player player, int level)
        {
            Vector3 center = RangerTargetPoint(player, 12f);
            for (int pulse = 0; pulse < 3; pulse++)
            {
                DamageEnemiesAround(player, center, 5f, hit =>
                    hit.m_damage.m_pierce = RangerDamage(9, level) * RangerSpecificMult(player, "tr", "a"), 10f, "vfx_HitSparks");
                Effects.TryPlayAt(center, "vfx_rock_destroyed");
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Each of the three strikes picks the nearest enemy to the same center again. A strike
        /// that finds no enemy fires a projectile from wherever the player stands at that moment.
        /// </summary>
        static System.Collections.IEnumerator FalconMarkStrikes(Player player, int level)
        {
            Vector3 center = RangerTargetPoint(player, 32f);
            for (int strike = 0; strike < 3; strike++)
            {
                RangerDirectStrike(player, center, 8f, RangerDamage(14, level) * RangerSpecificMult(player, "fal", "b"), 20f,
                    "vfx_Hatchling_death", "vfx_HitSparks");
                yield return new WaitForSeconds(.65f);
            }
        }

        /// <summary>
        /// Centered on the player's current position at each of the four waves, so the area moves
        /// with the player.
        /// </summary>
        static System.Collections.IEnumerator Wingstorm(Player player, int level)
        {
            float radius = 7f + TalentSystem.Rank(player, "fal_c_reach");
            for (int wave = 0; wave < 4; wave++)
            {
                DamageEnemiesAround(player, player.transform.position, radius, hit =>
                    hit.m_damage.m_pierce = RangerDamage(20, level) * RangerSpecificMult(player, "fal", "c"), 45f, "vfx_HitSparks");
                Effects.TryPlayAt(player.transform.position, "vfx_Hatchling_death", "vfx_Dodge");
                yield return new WaitForSeconds(.45f);
            }
        }

        static void StartRangerTrap(Player player, Vector3 position, int level, int baseline, string prefix, string slot,
            float armDelay, float lifetime, float radius, RangerTrapKind kind)
        {
            ClassiPlugin.Instance.StartCoroutine(RangerTrap(player, position, level, baseline, prefix, slot, armDelay, lifetime, radius, kind));
        }

        /// <summary>
        /// After placement effects and armDelay, polls every 0.25 for any enemy within radius. The
        /// first detection deals one burst and ends the trap. If nothing enters before lifetime
        /// runs out, or the player is gone or dead, it ends with no effect. Elapsed counts poll
        /// steps, so lifetime 25 means up to 100 polls after arming.
        /// </summary>
        static System.Collections.IEnumerator RangerTrap(Player player, Vector3 position, int level, int baseline, string prefix, string slot,
            float armDelay, float lifetime, float radius, RangerTrapKind kind)
        {
            Effects.TryPlayAt(position, "vfx_Place_bed", "sfx_build_hammer_wood");
            yield return new WaitForSeconds(armDelay);
            float elapsed = 0f;
            while (elapsed < lifetime && player != null && !player.IsDead())
            {
                if (EnemiesAround(position, radius).Any())
                {
                    // Damage is computed when the trap triggers, so talent changes made after
                    // placement still count.
                    float damage = RangerDamage(baseline, level) * RangerSpecificMult(player, prefix, slot);
                    float pierceMult = TalentSystem.DamageMult(player, "pierce");
                    DamageEnemiesAround(player, position, radius, hit =>
                    {
                        // Explosive and Venom shares scale by the general pierce talent multiplier
                        // as well. The Venom pierce share and the Snare pierce do not. Example:
                        // damage 100 with pierceMult 1.1 gives Explosive 60.5 fire and 49.5
                        // blunt.
                        if (kind == RangerTrapKind.Explosive) { hit.m_damage.m_fire = damage * .55f * pierceMult; hit.m_damage.m_blunt = damage * .45f * pierceMult; }
                        else if (kind == RangerTrapKind.Venom) { hit.m_damage.m_poison = damage * .65f * pierceMult; hit.m_damage.m_pierce = damage * .35f; }
                        else hit.m_damage.m_pierce = damage;
                    }, kind == RangerTrapKind.Snare ? 5f : 75f, kind == RangerTrapKind.Venom ? "vfx_poison" : "vfx_HitSparks");
                    // Snare uses the last effect pair.
                    Effects.TryPlayAt(position, kind == RangerTrapKind.Explosive ? new[] { "vfx_blob_attack", "sfx_goblin_bomb" } :
                        kind == RangerTrapKind.Venom ? new[] { "vfx_poison", "sfx_blob_attack" } : new[] { "vfx_rock_destroyed", "sfx_trap_arm" });
                    yield break;
                }
                elapsed += .25f;
                yield return new WaitForSeconds(.25f);
            }
        }

        /// <summary>
        /// Plays the bow or crossbow animation and builds a HitData holding only pierce, push and
        /// attacker. Unlike RangerDirectStrike it does not call ApplyDamageTalents. A null
        /// direction means the current AimDirection. Crossbow mode passes the bolt prefab plus the
        /// arrow and spear names to LaunchProjectile; bow mode passes the arrow plus the spear.
        /// </summary>
        static GameObject FireRangerProjectile(Player player, float damage, bool crossbow, float speed, Color glow, float push = 15f, Vector3? direction = null)
        {
            Effects.TryCastAnimation(player, crossbow ? "crossbow_fire" : "bow_fire", "gpower");
            HitData hit = new HitData();
            hit.m_damage.m_pierce = damage;
            hit.m_pushForce = push;
            hit.SetAttacker(player);
            Vector3 dir = direction ?? AimDirection(player);
            GameObject projectile = crossbow
                ? LaunchProjectile(player, "bolt_carapace_projectile", dir, speed, hit, "arrow_wood_projectile", "ancientbarkspear_projectile")
                : LaunchProjectile(player, "arrow_wood_projectile", dir, speed, hit, "ancientbarkspear_projectile");
            AddProjectileGlow(projectile, glow);
            return projectile;
        }

        /// <summary>
        /// Picks the enemy nearest center within searchRadius. If none is found, it fires a
        /// projectile along the aim, a crossbow bolt only for branch 0 subspec 1, and returns
        /// false.
        /// </summary>
        static bool RangerDirectStrike(Player player, Vector3 center, float searchRadius, float damage, float push, params string[] effects)
        {
            Character target = EnemiesAround(center, searchRadius)
                .OrderBy(enemy => Vector3.Distance(enemy.transform.position, center)).FirstOrDefault();
            if (target == null)
            {
                FireRangerProjectile(player, damage, BranchSystem.GetBranch(player) == 0 &&
                    BranchSystem.GetSubSpec(player) == 1, 50f, Color.white, push);
                return false;
            }
            // Targets at or below 35% health take ×1.15 if the player owns the execution talent of
            // their current tree. This stacks with the 1.05 already inside RangerSpecificMult, so
            // damage 100 becomes 115. Max(1, …) keeps a zero max health from dividing by zero.
            if (target.GetHealth() / Mathf.Max(1f, target.GetMaxHealth()) <= .35f)
            {
                string executionTree = RangerCallingPrefix(player);
                if (TalentSystem.Has(player, executionTree + "_execution")) damage *= 1.15f;
            }

            HitData hit = new HitData();
            hit.m_damage.m_pierce = damage;
            TalentSystem.ApplyDamageTalents(player, hit);
            hit.m_pushForce = push;
            hit.m_point = target.transform.position;
            hit.m_dir = (target.transform.position - player.transform.position).normalized;
            hit.SetAttacker(player);
            target.Damage(hit);
            Effects.TryPlayAt(target.transform.position + Vector3.up, effects);
            return true;
        }

        /// <summary>
        /// Unlike RangerRoster, any nonzero sub maps to the second specialization's prefix, so
        /// branch 0 with sub 2 gives "arb".
        /// </summary>
        static string RangerCallingPrefix(Player player)
        {
            int branch = BranchSystem.GetBranch(player), sub = BranchSystem.GetSubSpec(player);
            if (branch == 0) return sub != 0 ? "arb" : "de";
            if (branch == 1) return sub != 0 ? "vm" : "pf";
            return sub != 0 ? "fal" : "tr";
        }

        static Vector3 RangerTargetPoint(Player player, float range)
        {
            Vector3 eye = EyePosition(player), direction = AimDirection(player);
            // The mask -5 clears only bit 2, Unity's Ignore Raycast layer. A hit returns the
            // contact point, so targets stop at walls and slopes.
            if (Physics.Raycast(eye, direction, out RaycastHit hit, range, -5))
                return hit.point;
            // On a miss the point is measured from the player's transform, not the eye, and
            // snapped to ground height when ZoneSystem exists.
            Vector3 point = player.transform.position + direction * range;
            if (ZoneSystem.instance != null) point.y = ZoneSystem.instance.GetGroundHeight(point);
            return point;
        }

    }
}
