/*
 * Implements the cast logic for a set of shapeshift, plague, bile and spirit abilities, plus the
 * helpers that spawn, recognise and remove summoned minions. Each cast plays an animation, then
 * scales damage from a level-based helper, a form multiplier where one applies, and talent ranks.
 * It delivers that damage in one of four ways: an area sweep through DamageEnemiesAround, a
 * hand-built HitData on the nearest enemy, a launched projectile, or a coroutine started on
 * ClassiPlugin.Instance that runs per physics step or per second. Minions carry the ZDO keys
 * cdv_minion, cdv_owner, cdv_army and cdv_minion_dmg, and the cleanup helpers read these keys
 * before emptying the static minion lists.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObleDor
{
    public static partial class Abilities
    {
        // Werewolf
        private static IEnumerator SavagePounce(Player player, int level)
        {
            // The aim is flattened and renormalised so the leap stays level whatever the camera
            // pitch. If the aim points straight up or down, the flattened vector is zero and the
            // pounce has no horizontal motion.
            Vector3 dir = AimForward(player);
            dir.y = 0f;
            dir = dir.normalized;
            // Moving pounce: carry forward for a leap, brief control
            float end = Time.time + 0.4f + 0.06f * TalentSystem.Rank(player, "ww_pouncefar");
            // Each pass waits for a physics step, so the push is applied at the fixed timestep
            // rather than once per rendered frame.
            while (Time.time < end && player != null && !player.IsDead())
            {
                yield return new WaitForFixedUpdate();
                if (player == null || player.m_body == null) break;
                // Velocity and position are both set every step, giving 18 units/s forward with a
                // slight lift. Over the base 0.4 s that is about 7.2 m.
                player.m_body.linearVelocity = dir * 18f + Vector3.up * 3f;
                player.m_body.MovePosition(player.m_body.position + dir * 18f * Time.fixedDeltaTime);
                // The recorded peak air height is pinned to the current height during the leap, so
                // the rise of the arc does not build up as height fallen once the player lands.
                player.m_maxAirAltitude = player.transform.position.y;
            }
            // The loop can also end through the break when the body is gone, yet the landing
            // strike still runs as long as the player exists and is alive.
            if (player == null || player.IsDead())
                yield break;

            player.m_maxAirAltitude = player.transform.position.y;
            // The landing strike is a 3 m burst around wherever the leap ended, with push 40. Its
            // returned count decides whether the miss message is shown.
            int hit = DamageEnemiesAround(player, player.transform.position, 3f,
                h => h.m_damage.m_slash = SavagePounceDamage(level) * WolfMult() * TalentSystem.Mult(player, "ww_pounceforce", 1.5f), 40f, "vfx_blood_hit", "vfx_HitSparks");
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            if (hit == 0)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.savagepounce.missed", "Savage Pounce: missed"));
            }
        }

        private static void CastSavageRend(Player player, int level)
        {
            Effects.TryCastAnimation(player, "swing_axe0", "sword_secondary", "unarmed_attack0", "gpower");
            // Picks the closest enemy within 4 m of the player in any direction, sorted by
            // distance. Facing is not checked.
            Character target = EnemiesAround(player.transform.position, 4f)
                .OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position))
                .FirstOrDefault();
            if (target == null)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.savagerend.none", "Savage Rend: no foe ahead"));
                return;
            }

            // The hit is built by hand, so talent damage effects are applied through
            // ApplyDamageTalents before Damage rather than by the area helper.
            HitData hit = new HitData();
            hit.m_damage.m_slash = SavageRendHit(level) * WolfMult() * TalentSystem.Mult(player, "ww_rendforce", 1.5f);
            hit.m_pushForce = 20f;
            hit.m_point = target.transform.position;
            hit.SetAttacker(player);
            TalentSystem.ApplyDamageTalents(player, hit);
            target.Damage(hit);
            Effects.TryPlayAt(target.transform.position + Vector3.up, "vfx_blood_hit");

            // The bleed uses the same form and talent multipliers as the opening hit. BleedTarget
            // is given the per-tick value and the tick count from RendTicks.
            float perTick = RendTickDamage(level) * WolfMult() * TalentSystem.Mult(player, "ww_rendforce", 1.5f);
            ClassiPlugin.Instance.StartCoroutine(BleedTarget(player, target, perTick, RendTicks()));
            if (TalentSystem.Has(player, "ww_bloodheal"))
                player.Heal(Progression.Heal(4f, level) * TalentSystem.Rank(player, "ww_bloodheal"), true);
        }

        private static void CastBloodMoon(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_challenge", "roar", "gpower");
            Vector3 c = player.transform.position;
            // The caster always receives the Blood Moon effect. Only the ww_packlead talent adds
            // the area blessing.
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_LunaSangue", BloodMoonDuration());
            if (TalentSystem.Has(player, "ww_packlead"))
            {
                // The blessing goes out through both a network broadcast and a direct call for the
                // local player, each with the same centre, radius and duration.
                Network.BroadcastBuff(c, BlessingRadius(), "SE_CDV_Blessing", BloodMoonDuration());
                Network.BuffLocalPlayer(c, BlessingRadius(), "SE_CDV_Blessing", BloodMoonDuration());
            }
            Effects.TryPlayAt(c, "vfx_gdking_stomp");
            Effects.TryPlayAt(c, "sfx_offering");
        }

        // Bear
        private static void CastMaul(Player player, int level)
        {
            Effects.TryCastAnimation(player, "swing_sledge", "battleaxe_attack0", "unarmed_attack0", "gpower");
            // The maul lands 2 m in front of the player, so foes directly behind are outside the
            // circle unless the radius covers them.
            Vector3 c = player.transform.position + AimForward(player) * 2f;
            float r = MaulRadius();
            int n = DamageEnemiesAround(player, c, r,
                h => h.m_damage.m_blunt = MaulDamage(level) * BearMult() * TalentSystem.Mult(player, "wb_maulforce", 1.5f), 60f, "fx_crystal_break", "vfx_HitSparks");
            Effects.TryPlayAt(c, "vfx_gdking_stomp");
            if (n == 0)
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.maul.missed", "Maul: missed"));
        }

        private static void CastThunderousRoar(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_roar", "roar", "emote_challenge", "gpower");
            float r = RoarRadius();
            float push = 90f;

            int affected = DamageEnemiesAround(player, player.transform.position, r,
                h => h.m_damage.m_blunt = RoarDamage(level) * BearMult() * TalentSystem.Mult(player, "wb_roarforce", 1.5f), push, "vfx_gdking_stomp", "vfx_HitSparks");
            // The effect is scaled by r/6, so the visual matches the damage radius. For example, a
            // 9 m roar plays the effect at 1.5x.
            Effects.TryPlayAtScaled(player.transform.position, r / 6f, 12f, "fx_Bonemass_aoe_start");
            player.Message(MessageHud.MessageType.Center, affected > 0 ? $"Thunderous Roar: {affected} foes staggered" : "Thunderous Roar: no enemies in range");
        }

        private static void CastFeralCharge(Player player, int level)
        {
            Effects.TryCastAnimation(player, "swing_sledge", "battleaxe_attack0", "gpower");
            // Only the animation runs here. Movement and hits happen in the coroutine over the
            // following physics steps.
            ClassiPlugin.Instance.StartCoroutine(FeralCharge(player, level));
        }

        private static IEnumerator FeralCharge(Player player, int level)
        {
            Vector3 dir = AimForward(player);
            dir.y = 0f;
            dir = dir.normalized;
            // Records every enemy already struck, so each foe takes damage at most once per charge
            // even though it stays in range for several steps.
            HashSet<Character> hitOnce = new HashSet<Character>();
            // Charge length is 0.5 s plus 0.05 s per rank. At rank 2, 0.6 s at 16 units/s covers
            // roughly 9.6 m.
            float end = Time.time + 0.5f + 0.05f * TalentSystem.Rank(player, "wb_rampfar");
            float charge = 16f;
            float push = 50f;
            // The wb_rampstun talent replaces the push of 50 with 90 rather than adding to it.
            if (TalentSystem.Has(player, "wb_rampstun")) push = 90f;
            while (Time.time < end && player != null && !player.IsDead())
            {
                yield return new WaitForFixedUpdate();
                if (player == null || player.m_body == null) break;
                player.m_body.linearVelocity = dir * charge + Vector3.up * 1.5f;
                player.m_body.MovePosition(player.m_body.position + dir * charge * Time.fixedDeltaTime);
                player.m_maxAirAltitude = player.transform.position.y;
                // Enemies within 2.5 m of the player's current position are scanned on every
                // physics step along the path.
                foreach (Character e in EnemiesAround(player.transform.position, 2.5f))
                {
                    // HashSet.Add returns false for a character it already holds, which skips
                    // repeat hits.
                    if (!hitOnce.Add(e)) continue;
                    HitData hit = new HitData();
                    hit.m_damage.m_blunt = FeralChargeDamage(level) * BearMult() * TalentSystem.Mult(player, "wb_rampforce", 1.4f);
                    hit.m_pushForce = push;
                    hit.m_point = e.transform.position;
                    hit.m_dir = dir;
                    hit.SetAttacker(player);
                    TalentSystem.ApplyDamageTalents(player, hit);
                    e.Damage(hit);
                    Effects.TryPlayAt(e.transform.position + Vector3.up, "vfx_gdking_stomp", "vfx_HitSparks");
                }
            }
            // Pins the peak air height once more after the charge, because the last step may have
            // left the player above ground.
            if (player != null && !player.IsDead())
                player.m_maxAirAltitude = player.transform.position.y;
        }

        // Plague
        private static void CastPlagueNova(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            float r = PlagueNovaRadius();
            int affected = DamageEnemiesAround(player, player.transform.position, r,
                h => h.m_damage.m_poison = PlagueNovaDamage(level) * TalentSystem.Mult(player, "pes_novaforce", 1.5f), 30f, "vfx_blob_death", "vfx_HitSparks");
            Effects.TryPlayAtScaled(player.transform.position, r / 6f, 12f, "fx_Bonemass_aoe_start");
            player.Message(MessageHud.MessageType.Center, affected > 0 ? $"Plague Nova: {affected} enemies infected" : "Plague Nova: no enemies in range");
        }

        private static void CastPandemic(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // The plague zone is centred 5 m ahead along the aim.
            Vector3 c = player.transform.position + AimForward(player) * 5f;
            float r = PandemicRadius();
            float dur = PandemicDuration();
            // The poison damage multiplier is folded into the stored tick value here, on top of
            // the pes_panforce talent.
            float d = PandemicTickDamage(level) * TalentSystem.Mult(player, "pes_panforce", 1.4f) * TalentSystem.DamageMult(player, "poison");
            // The zone is created locally and also broadcast with identical centre, radius,
            // duration, damage and style.
            SanctuaryZone.CreateAt(c, r, dur, d, SanctuaryZone.StylePoison);
            Network.BroadcastGround(c, r, dur, d, SanctuaryZone.StylePoison);
            Effects.TryPlayAt(c, 10f, "fx_Bonemass_aoe_start");
        }

        // Bile
        private static void CastPlagueBolt(Player player, int level)
        {
            Effects.TryCastAnimation(player, "throw_bomb", "spear_throw", "staff_fireball0");
            // No impact point is set here. The hit is handed to LaunchProjectile, which carries it
            // to whatever the bolt strikes.
            HitData hit = new HitData();
            hit.m_damage.m_poison = PlagueBoltDamage(level) * TalentSystem.Mult(player, "bli_boltforce", 1.4f);
            hit.m_pushForce = 20f;
            hit.SetAttacker(player);
            GameObject proj = LaunchProjectile(player, "oozebomb_projectile", AimDirection(player), 30f, hit);
            // A glow is only added when a projectile object was actually created.
            if (proj != null) AddProjectileGlow(proj, new Color(0.55f, 0.85f, 0.3f));
        }

        private static void CastCorrode(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            Vector3 dir = AimDirection(player);
            // The search pool merges enemies within 5 m of a point 4 m along the aim with enemies
            // within 3 m of the player. An enemy found by both searches may appear twice, but only
            // the closest one is used.
            Character target = EnemiesAround(player.transform.position + dir * 4f, 5f)
                .Concat(EnemiesAround(player.transform.position, 3f))
                .OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position))
                .FirstOrDefault();
            if (target == null)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.corrode.none", "Corrode: no enemy ahead"));
                return;
            }
            // The duration is rounded to whole one-second ticks. For example, 6.4 gives 6 ticks
            // and 6.5 gives 6 under banker's rounding.
            int ticks = Mathf.RoundToInt(CorrodeDuration());
            // The bli_venomlord talent multiplies the tick by a flat 1.3 on top of the
            // bli_corrodeforce multiplier.
            float perTick = CorrodeTickDamage(level) * TalentSystem.Mult(player, "bli_corrodeforce", 1.5f) * (TalentSystem.Has(player, "bli_venomlord") ? 1.3f : 1f);
            ClassiPlugin.Instance.StartCoroutine(PoisonTarget(player, target, perTick, ticks));
            if (TalentSystem.Has(player, "bli_notable"))
            {
                // With the bli_notable talent, the enemy nearest the first target within 6 m,
                // excluding that target, receives an identical, separate poison run.
                Character second = EnemiesAround(target.transform.position, 6f).Where(e => e != target)
                    .OrderBy(e => Vector3.Distance(e.transform.position, target.transform.position)).FirstOrDefault();
                if (second != null) ClassiPlugin.Instance.StartCoroutine(PoisonTarget(player, second, perTick, ticks));
            }
            player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.corrode.hit", "Corrode: the flesh rots"));
        }

        /// <summary>
        /// Deals perTick poison once per second for the given number of ticks. The wait comes
        /// first, so the opening tick lands one second after the cast.
        /// </summary>
        private static IEnumerator PoisonTarget(Player player, Character target, float perTick, int ticks)
        {
            for (int i = 0; i < ticks; i++)
            {
                yield return new WaitForSeconds(1f);
                // Ends early once the caster or target object is destroyed or the target has died,
                // so later ticks never hit a corpse.
                if (player == null || target == null || target.IsDead()) yield break;
                HitData hit = new HitData();
                hit.m_damage.m_poison = perTick;
                TalentSystem.ApplyDamageTalents(player, hit);
                hit.m_point = target.transform.position;
                hit.SetAttacker(player);
                target.Damage(hit);
                Effects.TryPlayAt(target.transform.position + Vector3.up, "vfx_blob_death");
            }
        }

        // Soul Reaper
        private static void CastSoulRip(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_lightningshot", "staff_summon", "gpower");
            HitData hit = new HitData();
            hit.m_damage.m_spirit = SoulRipDamage(level) * TalentSystem.Mult(player, "rea_ripforce", 1.5f);
            hit.m_pushForce = 30f;
            hit.SetAttacker(player);
            // The extra prefab name is passed on to LaunchProjectile along with the speed of 34
            // and the prepared hit.
            GameObject proj = LaunchProjectile(player, "staff_lightning_projectile", AimDirection(player), 34f, hit, "oozebomb_projectile");
            if (proj != null) AddProjectileGlow(proj, new Color(0.6f, 0.9f, 0.8f));
            // The self-heal happens at cast time, whether or not the bolt ever connects.
            player.Heal(SoulRipHeal(level), true);
            Effects.TryPlayAt(player.transform.position, "vfx_Potion_health_medium");
        }

        private static void CastDeathCoil(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            float r = DeathCoilRadius();
            int hit = DamageEnemiesAround(player, player.transform.position, r,
                h => h.m_damage.m_spirit = DeathCoilDamage(level) * TalentSystem.Mult(player, "rea_coilforce", 1.4f), 60f, "fx_charred_summoned_death", "vfx_HitSparks");
            // The heal starts from a level-scaled base of 6 and gains 20% per rea_coilheal rank.
            // With rea_coillife, it also gains a level-scaled 3 for each enemy hit. For example,
            // at rank 2 with 3 enemies hit, the heal is 1.4×Heal(6) + 3×Heal(3).
            float heal = Progression.Heal(6f, level) * (1f + 0.2f * TalentSystem.Rank(player, "rea_coilheal"));
            if (TalentSystem.Has(player, "rea_coillife")) heal += Progression.Heal(3f, level) * hit;
            player.Heal(heal, true);
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            Effects.TryPlayAt(player.transform.position, "vfx_Potion_health_medium");
            player.Message(MessageHud.MessageType.Center, hit > 0 ? $"Death Coil: {hit} souls torn" : "Death Coil!");
        }

        private static void CastWail(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "emote_challenge", "gpower");
            float r = WailRadius();
            // The push is 150 plus 50 per ban_wailfear rank. For example, rank 2 gives 250.
            float push = 150f + 50f * TalentSystem.Rank(player, "ban_wailfear");
            int hit = DamageEnemiesAround(player, player.transform.position, r,
                h => h.m_damage.m_spirit = WailDamage(level) * TalentSystem.Mult(player, "ban_wailforce", 1.5f), push, "fx_charred_summoned_death", "vfx_HitSparks");
            Effects.TryPlayAt(player.transform.position, 6f, "sfx_wraith_alerted");
            player.Message(MessageHud.MessageType.Center, hit > 0 ? $"Wail: {hit} enemies hurled back" : "Wail: no enemies in range");
        }

        private static void CastSpiritNova(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            float r = SpiritNovaRadius();
            int affected = DamageEnemiesAround(player, player.transform.position, r,
                h => h.m_damage.m_spirit = SpiritNovaDamage(level) * TalentSystem.Mult(player, "ban_novaforce", 1.5f), 40f, "fx_charred_summoned_death", "vfx_HitSparks");
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            player.Message(MessageHud.MessageType.Center, affected > 0 ? $"Spirit Nova: {affected} enemies struck" : "Spirit Nova: no enemies in range");
        }

        private static void CastSpectralStorm(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            ClassiPlugin.Instance.StartCoroutine(SpectralStorm(player, level));
        }

        private static IEnumerator SpectralStorm(Player player, int level)
        {
            // The storm centre is fixed 8 m ahead at cast time, so strikes do not follow the
            // player afterwards.
            Vector3 center = player.transform.position + AimForward(player) * 8f;
            int strikes = SpectralStormCount();
            float r = SpectralStormRadius();
            for (int i = 0; i < strikes; i++)
            {
                if (player == null || player.IsDead()) yield break;
                // Each strike lands at a random point within radius r on the horizontal plane at
                // the centre's height, and hits everything within 3 m of that point.
                Vector2 off = UnityEngine.Random.insideUnitCircle * r;
                Vector3 point = center + new Vector3(off.x, 0f, off.y);
                DamageEnemiesAround(player, point, 3f,
                    h => h.m_damage.m_spirit = SpectralStormDamage(level) * TalentSystem.Mult(player, "ban_stormforce", 1.4f), 30f, "fx_charred_summoned_death", "vfx_HitSparks");
                Effects.TryPlayAt(point, "fx_charred_summoned_death");
                // The first strike is immediate and later ones follow every 0.15 s. For example, 8
                // strikes span 7 × 0.15 = 1.05 s.
                yield return new WaitForSeconds(0.15f);
            }
        }

        // -------------- Helpers --------------

        public static void DespawnAllMinions()
        {
            // With no local player, mine is 0. Any minion whose stored owner is non-zero is then
            // skipped as belonging to someone else.
            long mine = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
            // A copy of the character collection is iterated, so despawning inside the loop does
            // not change the sequence being walked.
            List<Character> all = Character.GetAllCharacters().ToList();
            foreach (Character c in all)
            {
                // Wolf and Bjorn prefixes are tracked separately because such creatures can also
                // be tamed without a summon. Those are filtered out below by the cdv_minion flag.
                bool wolfLike = c != null && (c.name.StartsWith("Wolf") || c.name.StartsWith("Bjorn"));
                // Only living characters that are tamed or belong to the Players faction are
                // considered.
                if (c == null || c.IsDead() || (!c.IsTamed() && c.GetFaction() != Character.Faction.Players)) continue;
                if (!c.name.StartsWith("Skeleton_Friendly") && !c.name.StartsWith("Charred_Twitcher_Summoned") && !c.name.StartsWith(FireImpPrefab) && !c.name.StartsWith("BlobLava") && !c.name.StartsWith("Hatchling") && !c.name.StartsWith("Charred_Melee") && !wolfLike) continue;
                ZNetView view = c.GetComponent<ZNetView>();
                var zdo = view != null && view.IsValid() ? view.GetZDO() : null;
                // An owner of 0 means no owner was stored, and such minions are treated as the
                // local player's.
                long owner = zdo != null ? zdo.GetLong("cdv_owner", 0) : 0;
                if (owner != 0 && owner != mine) continue; // someone else's minion
                if (wolfLike && (zdo == null || zdo.GetInt("cdv_minion", 0) != 1)) continue; // naturally tamed creature
                DespawnMinion(c);
            }
            // Every tracking list is emptied, including the army lists, after the world sweep.
            Minions.Clear();
            ArmyMinions.Clear();
            SpiritMinions.Clear();
            FireMinions.Clear();
            MagmaMinions.Clear();
            FireArmy.Clear();
        }

        // Dismiss ONLY permanent (non-army) summons, keeping any raised army. Returns how many went.
        public static int DismissPermanentMinions(Player player)
        {
            if (player == null) return 0;
            long mine = player.GetPlayerID();
            int despawned = 0;
            List<Character> all = Character.GetAllCharacters().ToList();
            foreach (Character c in all)
            {
                // Only characters flagged with cdv_minion count. This makes the check stricter
                // than the name-based sweep in DespawnAllMinions.
                if (!IsModMinion(c) || c.IsDead()) continue;
                ZNetView view = c.GetComponent<ZNetView>();
                var zdo = view != null && view.IsValid() ? view.GetZDO() : null;
                // Minions with no valid ZDO, and those marked cdv_army, are left untouched.
                if (zdo == null || zdo.GetInt("cdv_army", 0) == 1) continue; // spare the army
                long owner = zdo.GetLong("cdv_owner", 0);
                if (owner != 0 && owner != mine) continue;
                DespawnMinion(c);
                despawned++;
            }
            // ArmyMinions and FireArmy are not cleared here, so the tracking of a raised army is
            // kept.
            Minions.Clear();
            SpiritMinions.Clear();
            FireMinions.Clear();
            MagmaMinions.Clear();
            // Pluralises the count, so 1 reads "summon" and any other count reads "summons".
            player.Message(MessageHud.MessageType.Center, despawned > 0
                ? $"Dismissed {despawned} permanent summon{(despawned == 1 ? "" : "s")}."
                : "You have no permanent summons to dismiss.");
            return despawned;
        }

        public static bool IsModMinion(Character character)
        {
            if (character == null) return false;
            ZNetView znv = character.GetComponent<ZNetView>();
            // Reads the ZDO flag with a default of 0. An unsynced or invalid view therefore counts
            // as not a minion.
            return znv != null && znv.IsValid() && znv.GetZDO().GetInt("cdv_minion", 0) == 1;
        }

        private static bool IsArmyMinion(Character minion)
        {
            if (minion == null) return false;
            ZNetView znv = minion.GetComponent<ZNetView>();
            return znv != null && znv.IsValid() && znv.GetZDO().GetInt("cdv_army", 0) == 1;
        }

        private static Character SpawnMinion(Player player, string prefabName, Vector3 position)
        {
            // If the prefab name cannot be resolved, the player is told and null is returned
            // before anything is instantiated.
            GameObject prefab = Effects.FindPrefab(prefabName);
            if (prefab == null)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.summonfailed", "The summon fails... (prefab not found)"));
                return null;
            }
            Vector3 facing = AimForward(player);
            GameObject obj = UnityEngine.Object.Instantiate(prefab, position, Quaternion.LookRotation(facing));
            var drop = obj.GetComponent<CharacterDrop>();
            // Drops are disabled and the drop list is emptied, so a killed summon leaves no loot.
            if (drop != null) { drop.SetDropsEnabled(false); drop.m_drops.Clear(); }
            float dmg = Progression.MinionPower(ClassSystem.GetLevel(player));
            // The health value starts equal to the power value. It is later used as a multiplier
            // on the prefab's own max health, not as an absolute figure.
            float newHp = dmg;
            if (ClassSystem.GetClass(player) == PlayerClass.Necromancer && BranchSystem.GetBranch(player) == 2)
            {
                dmg *= NecroBoneMinionMult(player);                              // talents make the skeletons hit harder...
                // For example, power 1.5 with bl_vitality rank 2 and dk_vitality rank 1 gives a
                // health factor of 1.5 × 1.12 = 1.68.
                newHp *= 1f + 0.04f * TalentSystem.Rank(player, "bl_vitality") + 0.04f * TalentSystem.Rank(player, "dk_vitality"); // ...and tougher
            }
            if (ClassSystem.GetClass(player) == PlayerClass.Mage && BranchSystem.GetSubSpec(player) == 1)
            {
                dmg *= (1f + 0.06f * TalentSystem.Rank(player, "smn_stokeforge") + 0.08f * TalentSystem.Rank(player, "smn_impfury")) * (TalentSystem.Has(player, "smn_capstone") ? 1.2f : 1f); // talents make the imps sting harder
                newHp *= 1f + 0.1f * TalentSystem.Rank(player, "smn_sturdyimps") + 0.08f * TalentSystem.Rank(player, "smn_overseer");  // ...and the flames sturdier
            }
            Character mc = obj.GetComponent<Character>();
            if (mc != null)
            {
                mc.m_faction = Character.Faction.Players; // runtime-only, not persisted
                mc.SetTamed(true);                        // persisted as tamed
                // Continuing the example, a prefab with 100 max health ends up at 168. Health is
                // set to the same value, so the minion spawns at full health.
                newHp = mc.GetMaxHealth() * newHp;
                mc.SetMaxHealth(newHp);
                mc.SetHealth(newHp);
            }
            ZNetView znv = obj.GetComponent<ZNetView>();
            if (znv != null && znv.IsValid())
            {
                var zdo = znv.GetZDO();
                zdo.Set("cdv_minion", 1);                     // persisted: marks it as our minion
                zdo.Set("cdv_owner", player.GetPlayerID());   // persists who summoned it (for logout cleanup)
                // The damage factor is stored on the ZDO, while health is applied directly to the
                // character.
                zdo.Set("cdv_minion_dmg", dmg);               // persists damage for reboot
            }
            MonsterAI ai = obj.GetComponent<MonsterAI>();
            if (ai != null)
            {
                // The minion follows its summoner and notices threats within 30 m.
                ai.m_alertRange = 30f;
                ai.SetFollowTarget(player.gameObject);
            }
            // Returns null when the prefab has no Character component, even though the object was
            // still instantiated and may have been flagged above.
            return mc;
        }
    }
}
