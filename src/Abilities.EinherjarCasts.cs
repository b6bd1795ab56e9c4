/*
 * Implements the cast handlers for a set of spear, lightning, protection and summoning abilities,
 * each taking the caster and an ability level. Instant abilities play an animation, build a
 * HitData or apply a timed effect, and finish at once. Abilities that play out over time start a
 * coroutine on ClassiPlugin.Instance, because this class is static. Those coroutines check again
 * after every yield whether the player is gone or dead. Base damage comes from per-ability helpers
 * and is multiplied by TalentSystem.Mult factors. Area buffs pair a Network broadcast with the
 * matching local-player call, and the shared SpiritMinions and ArmyMinions lists are pruned of
 * null or dead entries before use.
 */
using System;
using System.Collections;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor
{
    public static partial class Abilities
    {
        // ------------------------------------------------------------ Jarl — spears
        private static void CastPounce(Player player, int level)
        {
            // Sorts enemies within PounceRange() by distance and takes the closest. FirstOrDefault
            // gives null when the range is empty, and that case is handled below.
            Character target = EnemiesAround(player.transform.position, PounceRange())
                .OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position))
                .FirstOrDefault();
            // With no target the cast ends after the message, so no animation plays and no dash
            // starts.
            if (target == null)
            {
                player.Message(MessageHud.MessageType.TopLeft, Loc.T("ui.cast.pounce.none", "Pounce: no enemy in range"), 0, null);
                return;
            }
            Effects.TryCastAnimation(player, "unarmed_kick", "sword_secondary");
            ClassiPlugin.Instance.StartCoroutine(Pounce(player, level, target));
        }

        /// <summary>
        /// Dashes horizontally toward the target for at most half a second, then damages whatever
        /// is around the spot where the dash ended.
        /// </summary>
        private static IEnumerator Pounce(Player player, int level, Character target)
        {
            // The deadline ends the dash even if the target keeps out of reach. The loop also ends
            // early if either side dies.
            float end = Time.time + 0.5f;
            while (Time.time < end && player != null && !player.IsDead() && target != null && !target.IsDead())
            {
                // The movement happens after each physics step, so the velocity and MovePosition
                // below work with the rigidbody simulation.
                yield return new WaitForFixedUpdate();
                if (player == null || player.IsDead() || target == null) break;
                Vector3 d = target.transform.position - player.transform.position;
                // Flattening the offset keeps the dash horizontal. The only lift is the fixed
                // upward 4 added below.
                d.y = 0f;
                Vector3 dir = d.normalized;
                player.m_body.linearVelocity = dir * 18f + Vector3.up * 4f;
                // Setting the velocity and also moving the body by one step's worth of it makes
                // the dash close distance on that frame as well.
                player.m_body.MovePosition(player.m_body.position + dir * 18f * Time.fixedDeltaTime);
                // Keeps the recorded peak height at the current height during the hop, so the
                // upward push is not later measured as a fall from a greater height.
                player.m_maxAirAltitude = player.transform.position.y;
                // Stopping at 2.5 m on the flat plane leaves the target inside the 3 m damage
                // radius used after the loop.
                if (d.magnitude < 2.5f) break;
            }
            // A caster who died during the dash deals no damage.
            if (player == null || player.IsDead()) yield break;
            player.m_maxAirAltitude = player.transform.position.y;
            // The lambda sets pierce to PounceDamage times the wh_pounceforce multiplier. 40 fills
            // the same argument that Aegis fills with its pushback value, and the returned hit
            // count drives the miss message.
            int hit = DamageEnemiesAround(player, player.transform.position, 3f,
                h => h.m_damage.m_pierce = PounceDamage(level) * TalentSystem.Mult(player, "wh_pounceforce", 1.4f), 40f,
                "vfx_spear_hit", "vfx_HitSparks");
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            // Only a miss is reported. A successful pounce shows no message.
            if (hit == 0) player.Message(MessageHud.MessageType.TopLeft, Loc.T("ui.cast.pounce.missed", "Pounce: missed"), 0, null);
        }

        private static void CastRapidThrow(Player player, int level)
        {
            // No animation here, because each throw in the coroutine plays its own.
            ClassiPlugin.Instance.StartCoroutine(RapidThrow(player, level));
        }

        /// <summary>
        /// Fires RapidThrowCount() spears, 0.15 s apart. For example, with 5 spears the last one
        /// leaves about 0.6 s after the first.
        /// </summary>
        private static IEnumerator RapidThrow(Player player, int level)
        {
            int count = RapidThrowCount();
            for (int i = 0; i < count; i++)
            {
                // Checked before every throw, so the barrage stops at once if the caster dies
                // partway through.
                if (player == null || player.IsDead()) yield break;
                Effects.TryCastAnimation(player, "spear_throw", "throw");
                // Each throw gets its own HitData with the same pierce, push force and attacker.
                HitData hit = new HitData();
                hit.m_damage.m_pierce = RapidThrowDamage(level) * TalentSystem.Mult(player, "wh_rapidforce", 1.5f);
                hit.m_pushForce = 25f;
                hit.SetAttacker(player);
                // Aims each spear along the current aim direction, so turning during the barrage
                // spreads the throws. The second prefab name goes to LaunchProjectile together
                // with the first.
                LaunchProjectile(player, "ancientbarkspear_projectile", AimDirection(player), 34f, hit, "bronzespear_projectile");
                yield return new WaitForSeconds(0.15f);
            }
        }

        private static void CastWildHunt(Player player, int level)
        {
            // The effect is only a timed status on the caster plus an animation and a sound. There
            // is no damage or targeting.
            Effects.TryCastAnimation(player, "emote_roar", "roar", "emote_challenge");
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Caccia", WildHuntDuration());
            Effects.TryPlayAt(player.transform.position, "sfx_wolf_howl", "sfx_trollfire_roar");
        }

        // ------------------------------------------------------------ Thor — lightning
        private static void CastSpearOfTheGods(Player player, int level)
        {
            Effects.TryCastAnimation(player, "spear_throw", "throw_bomb");
            HitData hit = new HitData();
            // The two talent factors multiply. For example, if each returns its 1.3, the pierce is
            // 1.69 times GodSpearPierce(level).
            hit.m_damage.m_pierce = GodSpearPierce(level) * TalentSystem.Mult(player, "einh_heavypoint", 1.3f) * TalentSystem.Mult(player, "stc_sharpspears", 1.3f);
            // The lightning part gets no talent multipliers, unlike the pierce part.
            hit.m_damage.m_lightning = GodSpearLightning(level);
            hit.m_pushForce = 60f;
            hit.SetAttacker(player);
            GameObject spear = LaunchProjectile(player, "GoblinSpear_projectile", AimDirection(player), 34f, hit, "ancientbarkspear_projectile", "bronzespear_projectile");
            // Gives the launched spear a warm gold glow, the same color used by Spear Volley and
            // Skyfall.
            AddProjectileGlow(spear, new Color(1f, 0.9f, 0.55f));
            Effects.TryPlayAt(EyePosition(player), "vfx_lightningstaff_fire");
        }

        private static void CastSkyDive(Player player, int level)
        {
            ClassiPlugin.Instance.StartCoroutine(SkyDive(player, level));
        }

        /// <summary>
        /// Runs in three phases: a 0.25 s launch forward and up, a short pause, then waiting to
        /// land for up to 3 s. After that it slams the area around the landing point.
        /// </summary>
        private static IEnumerator SkyDive(Player player, int level)
        {
            Vector3 dir = AimForward(player);
            dir.y = 0f;
            dir = dir.normalized;
            // Example: base 12 times an einh_longflight factor of 1.5 gives 18. Two divefar ranks
            // across the three keys add 20%, giving 21.6 m/s.
            float speed = 12f * TalentSystem.Mult(player, "einh_longflight", 1.5f)
                          * (1f + 0.1f * (TalentSystem.Rank(player, "thu_divefar") + TalentSystem.Rank(player, "spm_divefar") + TalentSystem.Rank(player, "vk_divefar")));
            float launchEnd = Time.time + 0.25f;
            while (Time.time < launchEnd && player != null && !player.IsDead())
            {
                yield return new WaitForFixedUpdate();
                if (player == null || player.IsDead()) yield break;
                // The velocity is set again on every physics step of the launch, so gravity and
                // drag cannot cut the launch short.
                player.m_body.linearVelocity = dir * speed + Vector3.up * 9f;
                player.m_maxAirAltitude = player.transform.position.y;
            }
            // The pause lets the player leave the ground first. Without it, the IsOnGround check
            // below could pass at once and the slam would happen at the start point.
            yield return new WaitForSeconds(0.15f);
            // The 3 s timeout makes sure the slam still happens if landing is never detected.
            float timeout = Time.time + 3f;
            while (Time.time < timeout && player != null && !player.IsDead() && !player.IsOnGround())
            {
                // Resetting the peak height every frame while airborne keeps the dive from being
                // measured as a long fall on landing.
                player.m_maxAirAltitude = player.transform.position.y;
                yield return null;
            }
            if (player == null || player.IsDead()) yield break;
            player.m_maxAirAltitude = player.transform.position.y;
            // Blunt damage stacks five talent factors multiplicatively, with push 100. The count
            // returned by DamageEnemiesAround is used for the message.
            int hit = DamageEnemiesAround(player, player.transform.position, SkyDiveRadius(),
                h => h.m_damage.m_blunt = SkyDiveDamage(level) * TalentSystem.Mult(player, "einh_crashdive", 1.4f) * TalentSystem.Mult(player, "stc_skyhunter", 1.3f) * TalentSystem.Mult(player, "thu_diveforce", 1.4f) * TalentSystem.Mult(player, "spm_diveforce", 1.4f) * TalentSystem.Mult(player, "vk_diveforce", 1.4f), 100f, "vfx_HitSparks");
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            Effects.TryPlayAt(player.transform.position, "sfx_gdking_stomp");
            // With vk_capstone, landing also grants the Blessing effect.
            if (TalentSystem.Has(player, "vk_capstone"))
                PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Blessing", BlessingDuration());
            // Only a dive that hits something is reported, together with the hit count.
            if (hit > 0) player.Message(MessageHud.MessageType.TopLeft, Loc.F("ui.cast.skydive.hit", "Sky Dive: {0} enemies hit", hit), 0, null);
        }

        private static void CastBattleBlessing(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_cheer", "gpower");
            // Computed once, so the caster and any allies get the same duration.
            float duration = BlessingDuration();
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Blessing", duration);
            
            // Einherjar Valkyrie branch - also blesses nearby allies
            if (ClassSystem.GetClass(player) == PlayerClass.Einherjar && (SpecSystem.IsAlternative(player) || BranchSystem.GetBranch(player) == 2))
            {
                // Condition: the Einherjar class with either the alternative spec or branch 2,
                // with no sub-spec check, unlike Aegis and Call the Fallen. The reach is at least
                // 10 m, because the bonus never drops below 2.
                float reach = 8f + ValkyrieReachBonus(player);
                Vector3 here = player.transform.position;
                // The broadcast and the local-player call are issued as a pair, as for every area
                // buff in this class.
                Network.BroadcastBuff(here, reach, "SE_CDV_Blessing", duration);
                Network.BuffLocalPlayer(here, reach, "SE_CDV_Blessing", duration);
                player.Message(MessageHud.MessageType.TopLeft, $"Valkyrie's Blessing: allies within {reach:0} m are blessed", 0, null);
            }
            Effects.TryPlayAt(player.transform.position, "vfx_Potion_stamina_medium");
        }

        //Valkyrie range scales with her talents.
        private static float ValkyrieReachBonus(Player player)
        {
            // Adds flat bonuses to a base of 2. For example, cv_farreach rank 2 plus cv_capstone
            // gives 2 + 2 + 2 = 6, for a blessing reach of 14 m.
            return 2f + TalentSystem.Rank(player, "cv_farreach")
                   + (TalentSystem.Has(player, "cv_capstone") ? 2f : 0f)
                   + (TalentSystem.HasSynergy(player, "syn_lightbringer") ? 1f : 0f)
                   + TalentSystem.Rank(player, "val_reach")
                   + TalentSystem.Rank(player, "vlk_reach")
                   + (TalentSystem.Has(player, "vlk_capstone") ? 3f : 0f);
        }

        private static void CastJudgement(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_lightningshot", "gpower");
            // The default point is 15 m ahead of the player.
            Vector3 point = player.transform.position + AimForward(player) * 15f;
            // The ray starts from the camera rather than the player, so the strike lands where the
            // view is aimed. Any collider within 40 m counts, and with no hit the default point
            // stays.
            if (GameCamera.instance != null && Physics.Raycast(new Ray(GameCamera.instance.transform.position, GameCamera.instance.transform.forward), out RaycastHit rayHit, 40f))
                point = rayHit.point;
            ClassiPlugin.Instance.StartCoroutine(JudgementStrikesRoutine(player, point, level));
        }

        /// <summary>
        /// Drops JudgementStrikes() bolts on one fixed point, 0.4 s apart. The first does full
        /// damage and the rest 60%. For example, 100 becomes 100, 60, 60.
        /// </summary>
        private static IEnumerator JudgementStrikesRoutine(Player player, Vector3 point, int level)
        {
            for (int s = 0; s < JudgementStrikes(); s++)
            {
                if (player == null || player.IsDead()) yield break;
                // Only the stc_maim factor scales the damage here. The per-strike fraction is
                // applied after it.
                float damage = JudgementDamage(level) * TalentSystem.Mult(player, "stc_maim", 1.3f) * (s == 0 ? 1f : 0.6f);
                SpawnLightningBolt(player, point, damage, JudgementRadius());
                yield return new WaitForSeconds(0.4f);
            }
        }

        private static void CastSpearVolley(Player player, int level)
        {
            Effects.TryCastAnimation(player, "spear_throw", "throw_bomb");
            Vector3 aim = AimDirection(player);
            // A count of exactly 7 gives seven spears from −30° to 30° in 10° steps. Any other
            // count gives the five-spear fan from −20° to 20°.
            float[] angles = VolleyCount() == 7
                ? new[] { -30f, -20f, -10f, 0f, 10f, 20f, 30f }
                : new[] { -20f, -10f, 0f, 10f, 20f };
            foreach (float angle in angles)
            {
                // Rotates around world up, so each spear keeps the pitch of the aim and only its
                // heading changes.
                Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * aim;
                HitData hit = new HitData();
                // Every spear carries the full volley damage, so a hit target can take several.
                hit.m_damage.m_pierce = VolleyDamage(level) * TalentSystem.Mult(player, "einh_piercingvolley", 1.3f) * TalentSystem.Mult(player, "stc_volleymaster", 1.3f);
                hit.m_pushForce = 40f;
                hit.SetAttacker(player);
                GameObject spear = LaunchProjectile(player, "GoblinSpear_projectile", dir, 32f, hit, "ancientbarkspear_projectile", "bronzespear_projectile");
                AddProjectileGlow(spear, new Color(1f, 0.9f, 0.55f));
            }
            Effects.TryPlayAt(EyePosition(player), "vfx_lightningstaff_fire");
        }

        private static void CastThunderbolt(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_lightningshot", "gpower");
            HitData hit = new HitData();
            hit.m_damage.m_lightning = ThunderboltDamage(level) * TalentSystem.Mult(player, "thu_boltforce", 1.4f);
            hit.m_pushForce = 30f;
            hit.SetAttacker(player);
            // The lightning bolt is launched with one prefab name and no further names. Its glow
            // is only added if it exists.
            GameObject bolt = LaunchProjectile(player, "staff_lightning_projectile", AimDirection(player), 38f, hit);
            if (bolt != null) AddProjectileGlow(bolt, new Color(0.6f, 0.8f, 1f));
            // The storm notable and the Thor capstone arc lightning to one other nearby enemy.
            if (TalentSystem.Has(player, "sto_notable") || TalentSystem.Has(player, "thu_capstone"))
            {
                Vector3 ahead = AimDirection(player);
                Character extra = EnemiesAround(player.transform.position + ahead * 6f, 8f)
                    .OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position))
                    .FirstOrDefault();
                if (extra != null) SpawnLightningBolt(player, extra.transform.position, ThunderboltDamage(level) * 0.6f, 2.5f);
            }
        }

        private static void CastThunderclap(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_lightningshot", "gpower");
            // The same radius sets the damage area and the effect scale. For example, a radius of
            // 9 gives a scale of 1.5.
            float radius = ThunderclapRadius();
            int hit = DamageEnemiesAround(player, player.transform.position, radius,
                h => h.m_damage.m_lightning = ThunderclapDamage(level) * TalentSystem.Mult(player, "thu_clapforce", 1.5f), 40f, "vfx_HitSparks", "fx_StaffShield_Hit");
            Effects.TryPlayAtScaled(player.transform.position, radius / 6f, 12f, "vfx_lightningstaff_fire");
            // Shows the number of foes struck, or just the ability name when nothing was hit.
            player.Message(MessageHud.MessageType.TopLeft, hit > 0 ? $"Thunderclap: {hit} foes struck" : "Thunderclap!", 0, null);
        }

        private static void CastThunderstorm(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_lightningshot", "gpower");
            // The zone is placed 5 m ahead along the aim at cast time and stays there.
            Vector3 center = player.transform.position + AimForward(player) * 5f;
            float radius = ThunderstormRadius();
            float duration = ThunderstormDuration();
            // Per-tick damage is multiplied by two factors and rounded to a whole number. For
            // example, 7.4 × 1.5 × 1 = 11.1 becomes 11.
            int tick = Mathf.RoundToInt(ThunderstormTick(level) * TalentSystem.Mult(player, "shr_stormforce", 1.5f) * TalentSystem.DamageMult(player, "lightning"));
            SanctuaryZone.CreateAt(center, radius, duration, tick, SanctuaryZone.StyleLightning);
            // The same center, radius, duration, tick and style go to the local zone and to the
            // broadcast.
            Network.BroadcastGround(center, radius, duration, tick, SanctuaryZone.StyleLightning);
            Effects.TryPlayAt(center, 10f, "vfx_lightningstaff_fire");
        }
        
        // ------------------------------------------------------------ Heimdall — hunting
        private static void CastSkyfallSpears(Player player, int level)
        {
            Effects.TryCastAnimation(player, "spear_throw", "throw_bomb");
            ClassiPlugin.Instance.StartCoroutine(SkyfallSpears(player, level));
        }

        private static IEnumerator SkyfallSpears(Player player, int level)
        {
            // The center is fixed when the cast starts, so spears keep falling there even if the
            // caster moves.
            Vector3 center = player.transform.position + AimForward(player) * 8f;
            int count = SkyfallCount();
            float spread = SkyfallRadius();
            for (int i = 0; i < count; i++)
            {
                if (player == null || player.IsDead()) yield break;
                // Each impact point is random within the spread radius around the center.
                Vector2 off = UnityEngine.Random.insideUnitCircle * spread;
                Vector3 impact = center + new Vector3(off.x, 0f, off.y);
                Vector2 sky = UnityEngine.Random.insideUnitCircle * 1.5f;
                // Each spear starts 20 m up with at most 1.5 m of sideways offset, so it falls
                // almost straight down onto its impact point.
                Vector3 origin = impact + new Vector3(sky.x, 20f, sky.y);
                Vector3 dir = (impact - origin).normalized;
                HitData hit = new HitData();
                hit.m_damage.m_pierce = SkyfallDamage(level) * TalentSystem.Mult(player, "spm_skyforce", 1.4f);
                hit.m_pushForce = 20f;
                hit.SetAttacker(player);
                // This spear is built with SetupProjectile rather than LaunchProjectile, and the
                // damage talents are applied to its hit here.
                TalentSystem.ApplyDamageTalents(player, hit);
                GameObject prefab = Effects.FindPrefab("ancientbarkspear_projectile", "bronzespear_projectile", "GoblinSpear_projectile");
                // If no prefab is found, the iteration still waits, so the timing stays the same
                // but nothing falls.
                if (prefab != null)
                {
                    GameObject proj = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.LookRotation(dir));
                    SetupProjectile(proj, player, dir * 30f, hit);
                    AddProjectileGlow(proj, new Color(1f, 0.9f, 0.55f));
                }
                yield return new WaitForSeconds(0.12f);
            }
        }
        
        // ------------------------------------------------------------ Freyja — sanctuary
        private static void CastAegis(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_shield", "gpower");
            float duration = AegisDuration();
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Aegis", duration);
            // The einh_repel talent doubles the knockback from 120 to 240.
            float pushback = TalentSystem.Has(player, "einh_repel") ? 240f : 120f;
            DamageEnemiesAround(player, player.transform.position, 5f,
                h => h.m_damage.m_spirit = Progression.Dmg(0.6f, level), pushback, "vfx_HitSparks");
            Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
            
            // Einherjar Host branch - Aegis becomes a protective bubble for allies
            if (ClassSystem.GetClass(player) == PlayerClass.Einherjar &&
                (SpecSystem.IsAlternative(player) || (BranchSystem.GetBranch(player) == 2 &&
                                                      BranchSystem.GetSubSpec(player) == 0)))
            {
                float reach = 8f + ValkyrieReachBonus(player);
                Vector3 here = player.transform.position;
                // Allies in reach get both Aegis and Blessing for the caster's Aegis duration.
                Network.BroadcastBuff(here, reach, "SE_CDV_Aegis", duration);
                Network.BuffLocalPlayer(here, reach, "SE_CDV_Aegis", duration);
                Network.BroadcastBuff(here, reach, "SE_CDV_Blessing", duration);
                Network.BuffLocalPlayer(here, reach, "SE_CDV_Blessing", duration);
                player.Message(MessageHud.MessageType.TopLeft, $"Aegis of the Host: {reach:0} m of divine protection", 0, null);
            }
            GameObject shield = Effects.FindPrefab("vfx_StaffShield");
            if (shield != null)
            {
                // The shield visual is parented to the player, so it follows the player for as
                // long as it lasts.
                GameObject fx = Effects.InstantiateLocal(shield, player.transform.position + Vector3.up, Quaternion.identity, player.transform);
                // Every script on the instance is removed immediately, so the copy is only a
                // visual and runs none of its own logic.
                foreach (MonoBehaviour mb in fx.GetComponentsInChildren<MonoBehaviour>(true)) UnityEngine.Object.DestroyImmediate(mb);
                fx.transform.localPosition = new Vector3(0f, 1f, 0f);
                fx.transform.localScale = Vector3.one * 1.3f;
                // Destroyed after the Aegis duration, so the bubble disappears when the buff ends.
                UnityEngine.Object.Destroy(fx, AegisDuration());
            }
        }

        private static void CastCallTheFallen(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // Dead or destroyed spirits are pruned first, so they do not count against the cap.
            SpiritMinions.RemoveAll(m => m == null || m.IsDead());
            // At most two per cast, limited by free slots. For example, a cap of 5 with 4 alive
            // gives 1. A cap of 3 with 3 alive gives 0 and shows the message.
            int summons = Mathf.Min(2, SpiritCap() - SpiritMinions.Count);
            if (summons <= 0) player.Message(MessageHud.MessageType.TopLeft, $"The fallen already answer your call (max {SpiritCap()})", 0, null);
            // The loop does not run when summons is zero or negative.
            for (int i = 0; i < summons; i++) SummonSpirit(player);
            if (TalentSystem.Has(player, "einh_rally"))
                PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Blessing", BlessingDuration());
            if (TalentSystem.Has(player, "einh_spiritbond"))
                player.Heal(Progression.Heal(10f, level), true);
			
            // Einherjar alternative branch: the spirit call also hastens nearby allies
            if (ClassSystem.GetClass(player) == PlayerClass.Einherjar &&
                (SpecSystem.IsAlternative(player) || (BranchSystem.GetBranch(player) == 2 &&
                                                      BranchSystem.GetSubSpec(player) == 0)))
            {
                // The base reach is 6 m here instead of 8. The duration grows 5 s per cv_honorbond
                // rank, so rank 2 gives 25 s.
                float reach = 6f + ValkyrieReachBonus(player);
                float duration = 15f + 5f * TalentSystem.Rank(player, "cv_honorbond");
                Vector3 here = player.transform.position;
                Network.BroadcastBuff(here, reach, "SE_CDV_Corsa", duration);
                Network.BuffLocalPlayer(here, reach, "SE_CDV_Corsa", duration);
            }
        }

        private static void SummonSpirit(Player player)
        {
            // Normalizing puts the spirit on a 2 m ring around the player, in a random direction
            // and raised 0.2 m.
            Vector2 off = UnityEngine.Random.insideUnitCircle.normalized * 2f;
            Vector3 at = player.transform.position + new Vector3(off.x, 0.2f, off.y);
            Character minion = SpawnMinion(player, "Charred_Twitcher_Summoned", at);
            // A failed spawn records nothing and plays no spawn effect.
            if (minion == null) return;
            // Example: ranks 1 and 2 give 1.3, plus her_capstone gives 1.5. The boost is only
            // applied above 1.
            float boost = 1f + 0.1f * (TalentSystem.Rank(player, "her_fallenforce") + TalentSystem.Rank(player, "vlk_honorforce")) + (TalentSystem.Has(player, "her_capstone") ? 0.2f : 0f);
            if (boost > 1f)
                BoostMinion(minion, boost, boost);
            SpiritMinions.RemoveAll(m => m == null || m.IsDead());
            SpiritMinions.Add(minion);
            // The list keeps summon order, so exceeding the cap despawns the oldest spirits first.
            while (SpiritMinions.Count > SpiritCap())
            {
                DespawnMinion(SpiritMinions[0]);
                SpiritMinions.RemoveAt(0);
            }
            Effects.TryPlayAt(at, "fx_summon_twitcher_spawn", "fx_summon_start");
        }

        // ------------------------------------------------ Heimdall — Valhalla's Grace
        private static void CastValhallaGrace(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_cheer", "gpower");
            Vector3 point = player.transform.position;
            float radius = GraceRadius();
            int heal = AdjGraceHeal(level);
            Network.BroadcastHeal(point, radius, heal);
            Network.HealLocalPlayer(point, radius, heal);
            Network.BroadcastBuff(point, radius, "SE_CDV_Rigenerazione", GraceDuration());
            Network.BuffLocalPlayer(point, radius, "SE_CDV_Rigenerazione", GraceDuration());
            Effects.TryPlayAt(point, "vfx_Potion_health_medium");
            Effects.TryPlayAt(point, "sfx_offering");
        }

        private static void CastSoulSpear(Player player, int level)
        {
            Effects.TryCastAnimation(player, "spear_throw", "throw_bomb", "staff_lightningshot");
            // Spear of the Dead — a spectral javelin that tears souls.
            HitData hit = new HitData();
            hit.m_damage.m_spirit = SoulSpearDamage(level) * TalentSystem.Mult(player, "her_spearforce", 1.5f);
            hit.m_pushForce = 30f;
            hit.SetAttacker(player);
            GameObject spear = LaunchProjectile(player, "GoblinSpear_projectile", AimDirection(player), 34f, hit, "ancientbarkspear_projectile", "bronzespear_projectile");
            if (spear != null) AddProjectileGlow(spear, new Color(0.6f, 0.9f, 0.8f));
        }

        private static void CastWailOfTheFallen(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower", "staff_summon");
            float radius = SoulWailRadius();
            int hit = DamageEnemiesAround(player, player.transform.position, radius,
                h => h.m_damage.m_spirit = SoulWailDamage(level) * TalentSystem.Mult(player, "her_wailforce", 1.5f),
                60f, "fx_charred_summoned_death", "vfx_HitSparks");
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            player.Message(MessageHud.MessageType.TopLeft, hit > 0 ? $"Wail of the Fallen: {hit} souls torn" : "Wail of the Fallen!", 0, null);
        }

        private static void CastLegionOfValhalla(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            Effects.TryPlayAt(player.transform.position, "fx_summon_start");
            ClassiPlugin.Instance.StartCoroutine(LegionOfValhalla(player, level));
        }

        private static IEnumerator LegionOfValhalla(Player player, int level)
        {
            int count = HeraldLegionCount();
            // Recasting replaces the legion: every living army minion is despawned before new ones
            // spawn.
            ArmyMinions.RemoveAll(m => m == null || m.IsDead());
            foreach (Character old in ArmyMinions.ToList()) DespawnMinion(old);
            ArmyMinions.Clear();
            // Each her_legionforce rank adds 8%. Unlike spirits, the boost is always applied, even
            // when it equals 1.
            float boost = 1f + 0.08f * TalentSystem.Rank(player, "her_legionforce") + (TalentSystem.Has(player, "her_capstone") ? 0.2f : 0f);
            for (int i = 0; i < count; i++)
            {
                if (player == null || player.IsDead()) yield break;
                // Minions are placed on a 2.5 m ring around the player's current position, so they
                // follow a moving caster.
                Vector2 off = UnityEngine.Random.insideUnitCircle.normalized * 2.5f;
                Vector3 at = player.transform.position + new Vector3(off.x, 0.2f, off.y);
                Character minion = SpawnMinion(player, "Charred_Twitcher_Summoned", at);
                if (minion != null)
                {
                    BoostMinion(minion, boost, boost);
                    // Tag army minions and record when they were summoned.
                    ZNetView armyView = minion.GetComponent<ZNetView>();
                    if (armyView != null && armyView.IsValid())
                    {
                        ZDO z = armyView.GetZDO();
                        z.Set("cdv_army", 1);
                        // The summon time is only written when a network instance exists. The flag
                        // only needs a valid view.
                        if (ZNet.instance != null) z.Set("cdv_army_born", (long)ZNet.instance.GetTimeSeconds());
                    }
                    ArmyMinions.Add(minion);
                    Effects.TryPlayAt(at, "fx_summon_twitcher_spawn");
                }
                // The 0.3 s gap is kept even when a spawn fails.
                yield return new WaitForSeconds(0.3f);
            }
        }

        private static void CastRagnarok(Player player, int level)
        {
            // Like the other timed abilities, the work runs as a coroutine on the plugin instance.
            ClassiPlugin.Instance.StartCoroutine(Ragnarok(player, level));
        }
    }
}
