/*
 * Implements the cast handlers for a set of melee, lightning and spear abilities. Instant casts
 * play an animation, build damage from a level-scaled base times talent multipliers, and apply it
 * either through DamageEnemiesAround or by calling Damage on each Character directly. Timed casts
 * start coroutines on ClassiPlugin.Instance that span frames or physics steps and stop as soon as
 * the player is null or dead. Some casts share one coroutine: Whirlwind and Bloodbath use
 * Whirlwind, Titanic Slam and Cataclysm use SlamCore, and Cleave and Rupture use BleedTarget.
 * Execute can clear its own entry in the shared CooldownEnd table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor
{
    public static partial class Abilities
    {
        // =============================================================
        //  CORE EFFECTS
        // =============================================================

        // ----- BALL LIGHTNING -----

        private static IEnumerator BallLightning(Player player, int level)
        {
            // The aim is flattened to the horizontal plane so the orb travels along the ground. If
            // the player aims straight up or down, the flattened vector is zero and Normalize
            // leaves it zero, so the orb does not move.
            Vector3 dir = AimDirection(player);
            dir.y = 0f; dir.Normalize();
            // This empty root holds both the light and the visual sphere, so the single Destroy
            // after the loop removes everything.
            GameObject orb = new GameObject("cdv_ball_lightning");
            orb.transform.position = player.transform.position + dir * 1.5f + Vector3.up * 1.5f;
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The primitive's collider is removed at once, before any physics step, so the visual
            // sphere never blocks or collides with anything.
            UnityEngine.Object.DestroyImmediate(sphere.GetComponent<Collider>());
            sphere.transform.SetParent(orb.transform, false);
            sphere.transform.localScale = Vector3.one * 0.6f;
            MeshRenderer mr = sphere.GetComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            Shader sh = Shader.Find("Sprites/Default");
            // Falls back to the Standard shader when Sprites/Default cannot be found.
            Material m = sh != null ? new Material(sh) : new Material(Shader.Find("Standard"));
            m.color = new Color(1f, 0.95f, 0.5f, 0.9f);
            mr.material = m;
            Light lt = orb.AddComponent<Light>();
            lt.type = LightType.Point;
            lt.color = new Color(1f, 0.95f, 0.5f);
            lt.range = 8f;
            lt.intensity = 2.5f;
            lt.shadows = LightShadows.None;

            // The loop runs once per frame until the duration ends or the player dies. In either
            // case it falls through to the Destroy below, so the orb never outlives its caster.
            float duration = BallDuration();
            float elapsed = 0f;
            float nextZap = 0f;
            while (elapsed < duration && player != null && !player.IsDead())
            {
                elapsed += Time.deltaTime;
                // The orb moves 4 units per second. At 60 fps that is about 0.067 units per frame.
                Vector3 target = orb.transform.position + dir * (4f * Time.deltaTime);
                // When ZoneSystem exists, the orb is kept 1.5 units above the terrain under it.
                // Otherwise it keeps its previous height.
                if (ZoneSystem.instance != null)
                    target.y = ZoneSystem.instance.GetGroundHeight(target) + 1.5f;
                orb.transform.position = target;
                // nextZap starts at 0, so the first zap fires on the first frame. After that it
                // fires every 0.5 s, which gives about 10 zaps over a 5 s duration.
                if (elapsed >= nextZap)
                {
                    nextZap = elapsed + 0.5f;
                    DamageEnemiesAround(player, target, 4f,
                        hit => hit.m_damage.m_lightning = BallTickDamage(level) * TalentSystem.Mult(player, "tm_ballforce", 1.4f), 20f, "vfx_HitSparks");
                }
                yield return null;
            }
            UnityEngine.Object.Destroy(orb);
        }

        // =============================================================
        //  ELEMENTAL MAGE
        // =============================================================

        private static void CastEyeOfTheStorm(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            Effects.TryPlayAt(player.transform.position, 8f, "sfx_thunder");
            ClassiPlugin.Instance.StartCoroutine(EyeOfTheStorm(player, level));
        }

        /// <summary>
        /// Every 0.9 s, strikes one random enemy inside EyeRadius. elapsed advances by the fixed
        /// 0.9 step rather than by real time, so the number of strikes is set by EyeDuration
        /// divided by 0.9, not by frame timing.
        /// </summary>
        private static IEnumerator EyeOfTheStorm(Player player, int level)
        {
            float elapsed = 0f;
            while (elapsed < EyeDuration)
            {
                // This check runs at the top of each pass, right after the previous wait. A caster
                // who died during the pause gets no further bolts.
                if (player == null || player.IsDead()) yield break;
                List<Character> enemies = EnemiesAround(player.transform.position, EyeRadius());
                if (enemies.Count > 0)
                {
                    // Random.Range with int bounds excludes the upper bound, so the index always
                    // falls within the list.
                    Character t = enemies[UnityEngine.Random.Range(0, enemies.Count)];
                    SpawnLightningBolt(player, t.transform.position, EyeBoltDamage(level) * TalentSystem.Mult(player, "tm_eyeforce", 1.4f), 3f);
                }
                elapsed += 0.9f;
                yield return new WaitForSeconds(0.9f);
            }
        }

        // =============================================================
        //  JUGGERNAUT
        // =============================================================

        private static void CastWarCry(Player player, int level)
        {
            float radius = WarCryRadius();
            Effects.TryCastAnimation(player, "emote_challenge", "challenge", "gpower");
            // Blunt damage is multiplied by two separate talent multipliers, jug_warforce and
            // ea_warforce. The returned count chooses which message is shown.
            int hit = DamageEnemiesAround(player, player.transform.position, radius,
                h => h.m_damage.m_blunt = WarCryDamage(level) * TalentSystem.Mult(player, "jug_warforce", 1.4f) * TalentSystem.Mult(player, "ea_warforce", 1.4f), 150f, "vfx_clubhit");
            Effects.TryPlayAt(player.transform.position, 4f, "fx_eikthyr_stomp");
            player.Message(MessageHud.MessageType.Center, hit > 0 ? $"War Cry: {hit} enemies repelled" : "War Cry: no enemies in range");
        }

        private static void CastCharge(Player player, int level)
        {
            Effects.TryCastAnimation(player, "sword_secondary", "unarmed_kick");
            ClassiPlugin.Instance.StartCoroutine(ChargeDash(player, level));
        }

        /// <summary>
        /// Dashes along the horizontal aim for 0.5 s, or 0.75 s with ra_chargelong, damaging
        /// enemies it passes through. It then lands a finisher just ahead of the player.
        /// </summary>
        private static IEnumerator ChargeDash(Player player, int level)
        {
            // The direction is fixed once at the start, so turning the camera mid-dash does not
            // steer the charge.
            Vector3 dir = AimForward(player);
            dir.y = 0f;
            dir = dir.normalized;
            // Enemies are checked on every physics step and stay in range for several steps. The
            // set makes each enemy take only one dash hit, because Add returns false for an enemy
            // already in it.
            HashSet<Character> alreadyHit = new HashSet<Character>();
            float end = Time.time + 0.5f * (TalentSystem.Has(player, "ra_chargelong") ? 1.5f : 1f);
            float damageMult = ChargeDamageMult(player);
            bool pierce = ChargeIsPierce(player);
            bool first = true;
            while (Time.time < end && player != null && !player.IsDead())
            {
                // Waiting for the fixed update applies the velocity and MovePosition writes in
                // step with physics.
                yield return new WaitForFixedUpdate();
                if (player == null || player.IsDead()) yield break;
                Vector3 vel = dir * 16f;
                // Only the first step gives a 3 units/s upward kick to lift off the ground. Later
                // steps keep the body's own vertical velocity so gravity still acts.
                vel.y = first ? 3f : player.m_body.linearVelocity.y;
                player.m_body.linearVelocity = vel;
                player.m_body.MovePosition(player.m_body.position + dir * 16f * Time.fixedDeltaTime);
                // The recorded peak altitude is reset to the current height on every step. This
                // way the height gained during the dash is not later measured as a fall.
                player.m_maxAirAltitude = player.transform.position.y;
                first = false;
                foreach (Character e in EnemiesAround(player.transform.position, 2.5f))
                {
                    if (!alreadyHit.Add(e)) continue;
                    HitData h = new HitData();
                    if (pierce) h.m_damage.m_pierce = ChargeDamage(level) * damageMult;
                    else h.m_damage.m_slash = ChargeDamage(level) * damageMult;
                    h.m_pushForce = 90f;
                    h.m_point = e.transform.position;
                    h.m_dir = dir;
                    h.SetAttacker(player);
                    TalentSystem.ApplyDamageTalents(player, h);
                    e.Damage(h);
                    Effects.TryPlayAt(e.transform.position + Vector3.up, "vfx_HitSparks");
                }
            }
            // The finisher runs only if the player survived the dash.
            if (player == null || player.IsDead()) yield break;
            // thunderclap finisher on arrival
            Effects.TryCastAnimation(player, "sword_secondary", "unarmed_kick");
            Vector3 landPos = player.transform.position + dir * 1.5f;
            // The splash does 1.5 times the per-enemy dash damage. It does not consult alreadyHit,
            // so an enemy struck during the dash can be hit again here.
            int splash = DamageEnemiesAround(player, landPos, 2.5f, hit =>
            {
                if (pierce) hit.m_damage.m_pierce = ChargeDamage(level) * 1.5f * damageMult;
                else hit.m_damage.m_slash = ChargeDamage(level) * 1.5f * damageMult;
            }, 120f, "vfx_clubhit");
            if (splash > 0)
                player.Message(MessageHud.MessageType.Center, Loc.F("ui.cast.charge.finisher", "Charge: finishing blow on {0} enemies", splash));
        }

        // =============================================================
        //  HUNTER
        // =============================================================
        private static void CastSpearThrow(Player player, int level)
        {
            Effects.TryCastAnimation(player, "spear_throw", "throw", "swing_longsword0");
            HitData hit = new HitData();
            // Pierce damage is SpearDamage scaled by the hu_throw talent multiplier. The
            // projectile is then sent along the aim at speed 32, with a second prefab name as a
            // fallback.
            hit.m_damage.m_pierce = SpearDamage(level) * TalentSystem.Mult(player, "hu_throw", 1.2f);
            hit.m_pushForce = 60f;
            hit.SetAttacker(player);
            LaunchProjectile(player, "ancientbarkspear_projectile", AimDirection(player), 32f, hit, "bronzespear_projectile");
        }

        // =============================================================
        //  EARTHMAIL
        // =============================================================

        private static void CastSeismicBlow(Player player, int level)
        {
            float radius = SeismicRadius();
            Effects.TryCastAnimation(player, "swing_sledge", "battleaxe_attack0", "gpower");
            // Stagger grows by 0.5 per rank of ea_stagger. For example, rank 2 gives 1 + 1.0 =
            // 2.0.
            float stagger = 1f + 0.5f * TalentSystem.Rank(player, "ea_stagger");
            int hit = DamageEnemiesAround(player, player.transform.position, radius,
                h =>
                {
                    h.m_damage.m_blunt = SeismicDamage(level) * TalentSystem.Mult(player, "ea_seisforce", 1.4f);
                    h.m_staggerMultiplier = stagger;
                }, 100f, "vfx_clubhit");

            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            Effects.TryPlayAt(player.transform.position, "sfx_gdking_stomp");
            player.Message(MessageHud.MessageType.Center, hit > 0 ? $"Seismic Blow: {hit} enemies hit" : "Seismic Blow: no enemies in range");
        }

        private static void CastFury(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_roar", "roar", "emote_challenge");
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Furia", FuryDuration());
            Effects.TryPlayAt(player.transform.position, "sfx_trollfire_roar");
        }

        private static void CastIronSkin(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_flex", "flex", "gpower");
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Ferro", IronSkinDuration());
            // The level-scaled heal is granted only when the player has jug_ironwill.
            if (TalentSystem.Has(player, "jug_ironwill"))
                player.Heal(Progression.Heal(10f, level), true);
            Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
        }

        // ----- WHIRLWIND / BLOODBATH -----
        private static void CastWhirlwind(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(Whirlwind(player, level, WhirlTicks(), WhirlRadius(), "rv_whirlforce", WhirlwindDamage(level), 0f, "Whirlwind"));
        }

        private static void CastBloodbath(Player player, int level)
        {
            // The heal per enemy hit is scaled by rv_bathheal. For example, rank 2 gives a
            // multiplier of 1 + 0.5 × 2 = 2, doubling Progression.Heal(3, level).
            float heal = Progression.Heal(3f, level) * (1f + 0.5f * TalentSystem.Rank(player, "rv_bathheal"));
            ClassiPlugin.Instance.StartCoroutine(Whirlwind(player, level, BloodbathTicks(), BloodbathRadius(), "rv_bathforce", BloodbathDamage(level), heal, "Bloodbath"));
        }

        /// <summary>
        /// Runs `ticks` sweeps 0.5 s apart. Each sweep slashes everything in the radius and may
        /// heal per enemy hit. The level argument is used only for the rv_bloodwhirl bonus heal.
        /// </summary>
        private static IEnumerator Whirlwind(Player player, int level, int ticks, float radius, string dmgId, int baseDmg, float healPerHit, string name)
        {
            for (int i = 0; i < ticks; i++)
            {
                if (player == null || player.IsDead()) yield break;
                Effects.TryCastAnimation(player, "atgeir_secondary", "battleaxe_attack0", "swing_longsword0", "swing_axe0", "atgeir_attack0", "sword_secondary", "unarmed_attack0");
                int hit = DamageEnemiesAround(player, player.transform.position, radius, h =>
                {
                    // baseDmg is computed once at cast time, so every tick deals the same base
                    // damage. Only the talent multiplier is re-read each tick.
                    h.m_damage.m_slash = baseDmg * TalentSystem.Mult(player, dmgId, 1.4f);
                }, 40f, "vfx_HitSparks");
                float healPer = healPerHit;
                // rv_bloodwhirl adds its own heal per hit, so even plain Whirlwind, whose
                // healPerHit is 0, heals with this talent.
                if (TalentSystem.Has(player, "rv_bloodwhirl")) healPer += Progression.Heal(1.5f, level);
                // The heal scales with the number of enemies struck. For example, healPer 5 with 3
                // enemies hit heals 15; a sweep that hits nothing heals nothing.
                if (hit > 0 && healPer > 0f)
                    player.Heal(healPer * hit, true);
                yield return new WaitForSeconds(0.5f);
            }
        }

        // =============================================================
        //  TITAN
        // =============================================================


        private static void CastTitanicSlam(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(SlamCore(player, level, TalentSystem.Mult(player, "jug_slamforce", 1.4f), false, "Titanic Slam", SlamDamage(level)));
        }

        private static void CastCataclysm(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(SlamCore(player, level, TalentSystem.Mult(player, "ea_cataforce", 1.4f), true, "Cataclysm", CataclysmDamage(level)));
        }

        /// <summary>Leap up, slam back down into a shockwave.</summary>
        private static IEnumerator SlamCore(Player player, int level, float damageMult, bool aftershock, string name, int baseDmg)
        {
            // For 0.25 s of physics steps, the player is driven upward at 14 units/s and forward
            // at 6 units/s along the aim, with the peak altitude kept level with the current
            // height.
            float launchEnd = Time.time + 0.25f;
            while (Time.time < launchEnd && player != null && !player.IsDead())
            {
                yield return new WaitForFixedUpdate();
                if (player == null || player.IsDead()) yield break;
                player.m_body.linearVelocity = AimForward(player) * 6f + Vector3.up * 14f;
                player.m_maxAirAltitude = player.transform.position.y;
            }
            // This pause gives the player time to leave the ground. Without it the IsOnGround
            // check below could pass immediately and the slam would fire at takeoff.
            yield return new WaitForSeconds(0.15f);
            // Waits at most 3 s for landing. If the player is still airborne after that, the
            // shockwave fires at the current position anyway.
            float timeout = Time.time + 3f;
            while (Time.time < timeout && player != null && !player.IsDead() && !player.IsOnGround())
            {
                player.m_maxAirAltitude = player.transform.position.y;
                yield return null;
            }
            if (player == null || player.IsDead()) yield break;
            // togliamo la protezione caduta accumulata
            player.m_maxAirAltitude = player.transform.position.y;

            // shockwave on landing
            float radius = SlamRadius();
            // Damage is computed once, so the aftershock can reuse the same figure.
            float slamDamage = baseDmg * damageMult;
            int hit = DamageEnemiesAround(player, player.transform.position, radius, h =>
            {
                h.m_damage.m_blunt = slamDamage;
            }, 150f, "vfx_clubhit");

            Effects.TryPlayAt(player.transform.position, "fx_fader_meteor_hit");
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            Effects.TryPlayAt(player.transform.position, "sfx_gdking_stomp");
            if (aftershock)
            {
                // The aftershock deals 50% of the slam damage, or 75% with ea_aftershock. For
                // example, a 200-damage slam gives 100 or 150.
                float pct = TalentSystem.Has(player, "ea_aftershock") ? 0.75f : 0.5f;
                // The landing position is captured now, so the aftershock stays where the slam hit
                // even if the player moves on.
                ClassiPlugin.Instance.StartCoroutine(Aftershock(player, player.transform.position, radius, slamDamage * pct));
            }
            player.Message(MessageHud.MessageType.Center, hit > 0 ? $"{name}: {hit} enemies hit" : name + "!");
        }

        // =============================================================
        //  WARRIOR
        // =============================================================

        private static void CastCrushingBlow(Player player, int level)
        {
            Effects.TryCastAnimation(player, "swing_sledge", "battleaxe_attack0", "swing_longsword0", "gpower");
            // The strike centre is 2.5 units ahead along the aim, not on the player.
            Vector3 center = player.transform.position + AimForward(player) * 2.5f;
            // Stagger starts at 1.5 and grows 0.5 per rank of cr_stagger. For example, rank 1
            // gives 2.0.
            float stagger = 1.5f + 0.5f * TalentSystem.Rank(player, "cr_stagger");
            int hit = DamageEnemiesAround(player, center, CrushingBlowRadius(), h =>
            {
                h.m_damage.m_blunt = CrushingBlowDamage(level) * TalentSystem.Mult(player, "cr_force", 1.5f);
                h.m_staggerMultiplier = stagger;
            }, 60f, "vfx_clubhit");

            Effects.TryPlayAt(center, "vfx_gdking_stomp");
            // A message appears only when nothing was hit. A successful blow stays silent.
            if (hit == 0)
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.crushingblow.none", "Crushing Blow: no enemies in range"));
        }

        private static void CastCleave(Player player, int level)
        {
            Effects.TryCastAnimation(player, "swing_axe0", "battleaxe_attack0", "swing_longsword0", "gpower");
            Vector3 center = player.transform.position + AimForward(player) * 2.5f;
            // The rank of re_bleed is read once. It decides whether bleeding happens at all and
            // also how many ticks it lasts.
            int bleedRank = TalentSystem.Rank(player, "re_bleed");
            int hit = DamageEnemiesAround(player, center, CleaveRadius(), h =>
            {
                h.m_damage.m_slash = CleaveDamage(level) * TalentSystem.Mult(player, "re_force", 1.5f);
            }, 30f, "vfx_HitSparks");

            Effects.TryPlayAt(center, "vfx_clubhit");
            // Bleeding is started for every enemy found in the circle after the hit, whatever the
            // hit count. bleedRank is passed as the tick count, so rank 3 gives 3 ticks of 30% of
            // CleaveDamage each.
            if (bleedRank > 0)
            {
                // the cuts keep bleeding for a few seconds
                foreach (Character e in EnemiesAround(center, CleaveRadius()))
                    ClassiPlugin.Instance.StartCoroutine(BleedTarget(player, e, CleaveDamage(level) * 0.3f, bleedRank));
            }
            if (hit == 0)
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.cleave.none", "Cleave: no enemies in range"));
        }

        private static void CastFaultLine(Player player, int level)
        {
            Effects.TryCastAnimation(player, "swing_sledge", "battleaxe_attack0", "gpower");
            Vector3 dir = AimForward(player);
            dir.y = 0f;
            dir = dir.normalized;
            float length = FaultLineLength();
            float stagger = 2f + 0.5f * TalentSystem.Rank(player, "ea_stagger");
            int hit = 0;
            // Strike points are placed every 2.5 units from 2 up to length. For example, length 10
            // gives points at 2, 4.5, 7 and 9.5.
            for (float d = 2f; d <= length; d += 2.5f)
            {
                Vector3 point = player.transform.position + dir * d;
                // Neighbouring 3-unit circles overlap because they are only 2.5 units apart. An
                // enemy between two points is hit by both, so the total counts hits rather than
                // distinct enemies.
                hit += DamageEnemiesAround(player, point, 3f, h =>
                {
                    h.m_damage.m_blunt = FaultLineDamage(level) * TalentSystem.Mult(player, "ea_faultforce", 1.5f);
                    h.m_staggerMultiplier = stagger;
                }, 80f, "vfx_clubhit");
                Effects.TryPlayAt(point, "vfx_gdking_stomp");
            }
            player.Message(MessageHud.MessageType.Center, hit > 0 ? $"Fault Line: {hit} enemies torn" : "Fault Line: no enemies caught");
        }

        private static void CastRupture(Player player, int level)
        {
            Effects.TryCastAnimation(player, "swing_axe0", "knife_secondary", "swing_longsword0", "gpower");
            Vector3 center = player.transform.position + AimForward(player) * 2f;
            // One bleed tick runs per second, so the duration is rounded to a whole tick count.
            // For example, 4.6 s gives 5 ticks.
            int ticks = Mathf.RoundToInt(RuptureBleedDuration());
            // instant cut
            int hit = DamageEnemiesAround(player, center, 3f, h =>
            {
                h.m_damage.m_slash = RuptureDamage(level) * TalentSystem.Mult(player, "rv_ruptforce", 1.5f);
            }, 20f, "vfx_HitSparks");
            // renewed bleeding on everyone caught
            foreach (Character e in EnemiesAround(center, 3f))
                ClassiPlugin.Instance.StartCoroutine(BleedTarget(player, e, RuptureDamage(level) * 0.4f, ticks));
            Effects.TryPlayAt(center, "vfx_HitSparks");
            player.Message(MessageHud.MessageType.Center, hit > 0 ? $"Rend: {hit} enemies bleeding" : "Rend: no enemies in range");
        }

        /// <summary>Repeated slash hits on a target (once per second).</summary>
        private static IEnumerator BleedTarget(Player player, Character target, float perTick, int ticks)
        {
            // Each tick waits 1 s first, so the first damage lands a second after the cast. The
            // loop stops early if the caster or target is gone or the target is dead.
            for (int i = 0; i < ticks; i++)
            {
                yield return new WaitForSeconds(1f);
                if (player == null || target == null || target.IsDead()) yield break;
                HitData h = new HitData();
                h.m_damage.m_slash = perTick;
                // Damage talents are applied to each tick separately, so talent bonuses apply to
                // bleed damage too.
                TalentSystem.ApplyDamageTalents(player, h);
                h.m_point = target.transform.position;
                h.SetAttacker(player);
                target.Damage(h);
                Effects.TryPlayAt(target.transform.position + Vector3.up, "vfx_blood_hit");
            }
        }

        private static void CastExecute(Player player, int level)
        {
            Effects.TryCastAnimation(player, "battleaxe_attack0", "swing_axe0", "swing_longsword0", "gpower");
            Vector3 dir = AimDirection(player);
            // Candidates come from a 4-unit circle 3 units ahead and a 3-unit circle around the
            // player, and the one nearest the player is chosen. An enemy in both circles appears
            // twice, which does not change the pick.
            Character target = EnemiesAround(player.transform.position + dir * 3f, 4f)
                .Concat(EnemiesAround(player.transform.position, 3f))
                .OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position))
                .FirstOrDefault();
            if (target == null)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.execute.none", "Execute: no enemy ahead"));
                return;
            }
            // The missing-health fraction is clamped to 0..1, and Max(1, maxHealth) avoids
            // dividing by zero. For example, a target at 25/100 health gives a missing fraction of
            // 0.75.
            float missing = 1f - Mathf.Clamp01(target.GetHealth() / Mathf.Max(1f, target.GetMaxHealth()));
            // For example, an ExecuteBonusPercent of 100 with 0.75 missing gives a bonus of 1.75,
            // shown as 75% in the message below.
            float bonus = 1f + ExecuteBonusPercent() / 100f * missing;
            HitData hit = new HitData();
            hit.m_damage.m_slash = ExecuteDamage(level) * TalentSystem.Mult(player, "ra_execforce", 1.5f) * bonus;
            hit.m_pushForce = 40f;
            hit.m_point = target.transform.position;
            hit.SetAttacker(player);
            TalentSystem.ApplyDamageTalents(player, hit);
            // Whether the target was alive is captured before the hit, so only a kill made by this
            // blow counts as a killing blow.
            bool alive = !target.IsDead();
            target.Damage(hit);
            Effects.TryPlayAt(target.transform.position + Vector3.up, "vfx_clubhit", "vfx_HitSparks");
            // a killing blow resets this ability
            if (alive && target.IsDead() && TalentSystem.Has(player, "ra_finisher"))
            {
                // Clears the stored cooldown end under the key "Execute".
                CooldownEnd["Execute"] = 0f;
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.execute.refund", "Execute: killing blow - cooldown refunded!"));
            }
            else
                player.Message(MessageHud.MessageType.Center, Loc.F("ui.cast.execute.bonus", "Execute: {0}% bonus", Mathf.RoundToInt(bonus * 100f - 100f)));
        }

        private static void CastRampage(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(Rampage(player, level));
        }

        private static IEnumerator Rampage(Player player, int level)
        {
            // Each swing re-reads the aim and picks the nearest enemy again, so the target can
            // change between swings 0.2 s apart. A swing with no target still plays its animation
            // and uses up one of the hits.
            int hits = RampageHits();
            for (int i = 0; i < hits; i++)
            {
                if (player == null || player.IsDead()) yield break;
                Vector3 dir = AimDirection(player);
                Character target = EnemiesAround(player.transform.position + dir * 2.5f, 4f)
                    .Concat(EnemiesAround(player.transform.position, 3f))
                    .OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position))
                    .FirstOrDefault();
                Effects.TryCastAnimation(player, "swing_longsword0", "swing_axe0", "sword_secondary", "unarmed_attack0");
                if (target != null)
                {
                    HitData hit = new HitData();
                    hit.m_damage.m_slash = RampageDamage(level) * TalentSystem.Mult(player, "ra_rampforce", 1.4f);
                    hit.m_pushForce = 20f;
                    hit.m_point = target.transform.position;
                    hit.SetAttacker(player);
                    TalentSystem.ApplyDamageTalents(player, hit);
                    target.Damage(hit);
                    Effects.TryPlayAt(target.transform.position + Vector3.up, "vfx_HitSparks");
                }
                yield return new WaitForSeconds(0.2f);
            }
        }

        // =============================================================
        //  HUNTER - SCOUT / BOWMASTER / WARDEN
        // =============================================================

        private static void CastSpearBarrage(Player player, int level)
        {
            Effects.TryCastAnimation(player, "spear_throw", "throw", "swing_longsword0");
            Vector3 dir = AimDirection(player);
            int n = SpearVolleyCount();
            float totalSpread = 40f;
            for (int i = 0; i < n; i++)
            {
                // The spears are spread evenly from -40 to +40 degrees. For example, n = 5 gives
                // -40, -20, 0, 20 and 40 degrees, and n = 1 uses t = 0.5, which is a single
                // straight throw.
                float t = n > 1 ? (float)i / (n - 1) : 0.5f;
                float angle = Mathf.Lerp(-totalSpread, totalSpread, t);
                // Rotating around world up turns the spears sideways only and keeps the vertical
                // part of the aim.
                Vector3 d = Quaternion.AngleAxis(angle, Vector3.up) * dir;
                HitData hit = new HitData();
                hit.m_damage.m_pierce = SpearVolleyDamage(level) * TalentSystem.Mult(player, "la_volleyforce", 1.5f);
                hit.m_pushForce = 30f;
                hit.SetAttacker(player);
                LaunchProjectile(player, "ancientbarkspear_projectile", d, 32f, hit, "bronzespear_projectile");
            }
            Effects.TryPlayAt(EyePosition(player), "vfx_spear_hit");
        }

        private static void CastImpale(Player player, int level)
        {
            Effects.TryCastAnimation(player, "spear_throw", "swing_sledge", "gpower");
            Vector3 dir = AimForward(player);
            dir.y = 0f;
            dir = dir.normalized;
            bool pull = TalentSystem.Has(player, "la_impalepull");
            int hit = 0;
            // Points are placed at 2, 4.5, 7, 9.5 and 12 units, with 2.5-unit circles spaced 2.5
            // apart. An enemy near a boundary can be run through more than once, and each time
            // adds to the count.
            for (float d = 2f; d <= 12f; d += 2.5f)
            {
                IEnumerable<Character> enemies = EnemiesAround(player.transform.position + dir * d, 2.5f);
                foreach (Character e in enemies)
                {
                    HitData h = new HitData();
                    h.m_damage.m_pierce = ImpaleDamage(level) * TalentSystem.Mult(player, "la_impaleforce", 1.5f);
                    h.m_point = e.transform.position;
                    if (pull)
                    {
                        // With la_impalepull, the push points from the enemy toward the player and
                        // is stronger, 60 instead of 20, drawing enemies in.
                        h.m_dir = (player.transform.position - e.transform.position).normalized;
                        h.m_pushForce = 60f;
                    }
                    else
                    {
                        h.m_dir = dir;
                        h.m_pushForce = 20f;
                    }
                    h.SetAttacker(player);
                    TalentSystem.ApplyDamageTalents(player, h);
                    e.Damage(h);
                    Effects.TryPlayAt(e.transform.position + Vector3.up, "vfx_spear_hit", "vfx_HitSparks");
                    hit++;
                }
            }
            player.Message(MessageHud.MessageType.Center, hit > 0 ? $"Impale: {hit} enemies run through" : "Impale: no enemies ahead");
        }

        private static void CastSpearStorm(Player player, int level)
        {
            Effects.TryCastAnimation(player, "spear_throw", "gpower");
            ClassiPlugin.Instance.StartCoroutine(SpearStorm(player, level));
        }

        private static IEnumerator SpearStorm(Player player, int level)
        {
            // The impact area is fixed 8 units ahead at cast time and does not follow the player
            // afterwards.
            Vector3 center = player.transform.position + AimForward(player) * 8f;
            int count = SpearStormCount();
            float radius = SpearStormRadius();
            for (int i = 0; i < count; i++)
            {
                if (player == null || player.IsDead()) yield break;
                // Each spear picks a random point within the radius and spawns 20 units straight
                // above it, so its direction is straight down.
                Vector2 offset = UnityEngine.Random.insideUnitCircle * radius;
                Vector3 target = center + new Vector3(offset.x, 0f, offset.y);
                Vector3 spawn = target + new Vector3(0f, 20f, 0f);
                Vector3 d = (target - spawn).normalized;
                HitData hit = new HitData();
                hit.m_damage.m_pierce = SpearStormDamage(level) * TalentSystem.Mult(player, "la_stormforce", 1.4f);
                hit.m_pushForce = 30f;
                hit.SetAttacker(player);
                // Damage talents are applied to the hit before the projectile carries it.
                TalentSystem.ApplyDamageTalents(player, hit);
                GameObject prefab = Effects.FindPrefab("ancientbarkspear_projectile", "bronzespear_projectile");
                // If neither prefab is found, that spear is skipped, but the wait still runs, so
                // the total timing is unchanged.
                if (prefab != null)
                {
                    GameObject proj = UnityEngine.Object.Instantiate(prefab, spawn, Quaternion.LookRotation(d));
                    SetupProjectile(proj, player, d * 30f, hit);
                }
                // Spears fall 0.15 s apart. For example, a count of 10 finishes about 1.5 s after
                // the first.
                yield return new WaitForSeconds(0.15f);
            }
        }
    }
}
