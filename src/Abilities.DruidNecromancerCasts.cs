/*
 * Casts the druid and necromancer abilities. Each Cast method plays a cast animation and then does
 * one of three things: it buffs or heals allies around a point, it damages enemies around a point
 * through DamageEnemiesAround, or it spawns allied minions. Summoned companions and skeletons
 * share the Minions list, which is capped and evicts its oldest entry first. Wolf packs and
 * skeleton armies share ArmyMinions, which is emptied on each new army cast; IsArmyExpired ages
 * army minions against ArmyLifetime using a birth time kept in each minion's ZDO. Effects that
 * unfold over time run as coroutines on ClassiPlugin.Instance and stop as soon as the caster is
 * null or dead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jotunn.Entities;
using Jotunn.Utils;

namespace ObleDor
{
    public static partial class Abilities
    {
        // E's cast effect. Each one already spends its own mana.

        private static void CastWindsGrace(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_cheer", "gpower");
            float radius = BlessingRadius();
            Vector3 src = player.transform.position;
            // Every area buff here is issued as a pair, BroadcastBuff and then BuffLocalPlayer,
            // with the same center, radius, status name and duration. A change to one call should
            // be mirrored in the other.
            Network.BroadcastBuff(src, radius, "SE_CDV_Corsa", WindsGraceDuration());
            Network.BuffLocalPlayer(src, radius, "SE_CDV_Corsa", WindsGraceDuration());
            Effects.TryPlayAt(src, "vfx_Potion_stamina_medium");
        }

        private static void CastGraspingRoots(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            Vector3 src = player.transform.position;
            float radius = RootsRadius();
            // DamageEnemiesAround returns how many enemies were hit, and the lambda fills in each
            // HitData. With a root damage of 50 and both talent factors (1.3 and 1.2) in effect, d
            // is 50 × 1.3 × 1.2 = 78, so each enemy takes 78 pierce and 39 poison.
            int hit = DamageEnemiesAround(player, src, radius, hitData => {
                float d = RootsDamage(level) * TalentSystem.Mult(player, "dru_deeproots", 1.3f) *
                          TalentSystem.Mult(player, "tw_impale", 1.2f);
                hitData.m_damage.m_pierce = d;
                hitData.m_damage.m_poison = d / 2f;
            }, 100f, "vfx_bush_destroyed", "vfx_HitSparks");
            // Either talent is enough to heal, and owning both does not double it. The heal scales
            // with the number of enemies hit: if Progression.Heal(2, level) gives 10 and three
            // enemies were hit, the caster heals 30.
            if (hit > 0 && (TalentSystem.Has(player, "dru_lifethorns") || TalentSystem.Has(player, "gk_rootheal")))
            {
                player.Heal(Progression.Heal(2f, level) * hit, true);
            }
            Effects.TryPlayAt(src, 10f, "vfx_gdking_rootspawn", "fx_gdking_rootspawn", "vfx_gdking_stomp");
            Effects.TryPlayAt(src, "sfx_gdking_stomp");
            // The message is shown whether or not anything was hit. The {1:0} format rounds the
            // radius to whole meters, so a radius of 7.6 is shown as 8 m.
            player.Message(MessageHud.MessageType.Center,
                hit > 0 ? string.Format("Grasping Roots: {0} enemies torn ({1:0} m)", hit, radius)
                        : string.Format("Grasping Roots: no enemies in range ({0:0} m)", radius));
        }

        private static void CastForestEmbrace(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower", "staff_summon");
            Vector3 src = player.transform.position;
            // In the alternative spec, the heal is replaced by the same Nature's Fury buff,
            // effects and sound that CastNaturesFury gives; only the cast animation list differs.
            if (SpecSystem.IsAlternative(player))
            {
                // alternative spec: Nature's Fury aura
                float radius = NatureFuryRadius();
                Network.BroadcastBuff(src, radius, "SE_CDV_FuriaNatura", NatureFuryDuration());
                Network.BuffLocalPlayer(src, radius, "SE_CDV_FuriaNatura", NatureFuryDuration());
                Effects.TryPlayAt(src, "vfx_bush_destroyed", "vfx_Potion_stamina_medium");
                Effects.TryPlayAt(src, "sfx_offering");
            }
            else
            {
                float radius = BlessingRadius();
                // The instant heal is applied first, then the regeneration buff over
                // EmbraceDuration(), both within the same blessing radius.
                int heal = AdjEmbraceHeal(level);
                Network.BroadcastHeal(src, radius, heal);
                Network.HealLocalPlayer(src, radius, heal);
                Network.BroadcastBuff(src, radius, "SE_CDV_Rigenerazione", EmbraceDuration());
                Network.BuffLocalPlayer(src, radius, "SE_CDV_Rigenerazione", EmbraceDuration());
                Effects.TryPlayAt(src, "vfx_Potion_health_medium");
                Effects.TryPlayAt(src, "sfx_offering");
            }
        }

        private static void CastNaturesFury(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_cheer", "gpower");
            Vector3 src = player.transform.position;
            float radius = NatureFuryRadius();
            // Nature's Fury uses NatureFuryRadius rather than BlessingRadius, so its reach can
            // differ from the other blessings.
            Network.BroadcastBuff(src, radius, "SE_CDV_FuriaNatura", NatureFuryDuration());
            Network.BuffLocalPlayer(src, radius, "SE_CDV_FuriaNatura", NatureFuryDuration());
            Effects.TryPlayAt(src, "vfx_bush_destroyed", "vfx_Potion_stamina_medium");
            Effects.TryPlayAt(src, "sfx_offering");
        }

        private static void CastWarSong(Player player, int level)
        {
            Effects.TryCastAnimation(player, "emote_cheer", "gpower");
            Vector3 src = player.transform.position;
            float radius = WarSongRadius();
            // War Song follows the same broadcast-plus-local buff pattern with its own radius and
            // duration.
            Network.BroadcastBuff(src, radius, "SE_CDV_CantoGuerra", WarSongDuration());
            Network.BuffLocalPlayer(src, radius, "SE_CDV_CantoGuerra", WarSongDuration());
            Effects.TryPlayAt(src, "vfx_Potion_stamina_medium", "fx_summon_start");
            Effects.TryPlayAt(src, "sfx_offering");
        }

        /// <summary>
        /// Spawns a companion, boosts it, and registers it in Minions. Returns null, with nothing
        /// registered and no effects played, when SpawnMinion fails.
        /// </summary>
        private static Character SummonCompanion(Player player, string prefabName, float dmgMult, float hpMult)
        {
            // random spot around the player
            Vector2 r = UnityEngine.Random.insideUnitCircle.normalized * 2f;
            Vector3 spot = player.transform.position + new Vector3(r.x, 0.2f, r.y);
            Character minion = SpawnMinion(player, prefabName, spot);
            if (minion == null) return null;
            BoostMinion(minion, dmgMult, hpMult);
            // Dead or destroyed entries are pruned before adding, so the cap below counts only
            // living minions.
            Minions.RemoveAll(m => m == null || m.IsDead());
            Minions.Add(minion);
            int maxC = MaxCompanions();
            // New minions go to the end of the list, so eviction removes the oldest first. For
            // example, with a cap of 2 and [A, B] present, adding C despawns A. Skeletons live in
            // the same list under MaxSkeletons, so summons of either kind can evict the other.
            while (Minions.Count > maxC)
            {
                DespawnMinion(Minions[0]);
                Minions.RemoveAt(0);
            }
            Effects.TryPlayAt(spot, "fx_summon_start", "fx_summon_skeleton_spawn");
            return minion;
        }

        private static void CastSummonWolf(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // Each rank of bm_wolfpower adds 5% on top of the base companion multiplier; at rank 3
            // the wolf gets 1.15 × the base.
            float wdmg = CompanionBaseDmgMult(player) * (1f + (TalentSystem.Rank(player, "bm_wolfpower") * 0.05f));
            SummonCompanion(player, "Wolf", wdmg, CompanionHpMult(player));
        }

        private static void CastSummonBear(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            float bdmg = CompanionBaseDmgMult(player) * (1f + (TalentSystem.Rank(player, "bm_bearpower") * 0.05f));
            // The bear uses its own talent for damage and gets 1.4 × the normal companion health
            // multiplier.
            SummonCompanion(player, "Bjorn", bdmg, 1.4f * CompanionHpMult(player));
        }

        private static void CastCallOfTheWild(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            Effects.TryPlayAt(player.transform.position, "fx_summon_start");
            // The pack spawns over time in a coroutine hosted by the plugin instance, so this
            // method returns right away.
            ClassiPlugin.Instance.StartCoroutine(WildPack(player, level));
        }

        private static IEnumerator WildPack(Player player, int level)
        {
            int count = WildPackCount();
            // ArmyMinions is shared with the skeleton army, so calling the pack despawns any
            // living army skeletons, and raising an army later despawns the pack.
            ArmyMinions.RemoveAll(m => m == null || m.IsDead());
            foreach (Character m in ArmyMinions.ToList()) DespawnMinion(m);
            ArmyMinions.Clear();
            // pack wolves: damage grows with bm_callpower ranks
            float dmg = CompanionBaseDmgMult(player) * (1f + (TalentSystem.Rank(player, "bm_callpower") * 0.08f));
            for (int i = 0; i < count; i++)
            {
                // Checked on every iteration because the loop spans several frames, and the player
                // can die or be removed between spawns.
                if (player == null || player.IsDead()) yield break;
                Vector2 r = UnityEngine.Random.insideUnitCircle.normalized * 2.5f;
                Vector3 spot = player.transform.position + new Vector3(r.x, 0.2f, r.y);
                Character minion = SpawnMinion(player, "Wolf", spot);
                if (minion != null)
                {
                    BoostMinion(minion, dmg, CompanionHpMult(player));
                    // army minions stay outside the companion cap and carry their own birth time
                    var wnv = minion.GetComponent<ZNetView>();
                    // The army tag and birth time live in the ZDO so the lifetime check can read
                    // them. If ZNet.instance is null, no birth time is written here; IsArmyExpired
                    // stamps one on its first call.
                    if (wnv != null && wnv.IsValid())
                    {
                        var wz = wnv.GetZDO();
                        wz.Set("cdv_army", 1);
                        if (ZNet.instance != null) wz.Set("cdv_army_born", (long)ZNet.instance.GetTimeSeconds());
                    }
                    ArmyMinions.Add(minion);
                    Effects.TryPlayAt(spot, "fx_summon_skeleton_spawn");
                }
                // Spawns are spaced 0.3 s apart, so a pack of 4 finishes spawning after 0.9 s,
                // plus one final wait.
                yield return new WaitForSeconds(0.3f);
            }
        }

        private static void CastTranquility(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower", "staff_summon");
            Vector3 src = player.transform.position;
            float radius = TranquilityRadius();
            // The burst heals everyone in range at once; the zone then keeps healing for zoneTime
            // with the per-tick amount.
            int burst = AdjTranquilityBurst(level);
            Network.BroadcastHeal(src, radius, burst);
            Network.HealLocalPlayer(src, radius, burst);
            // ongoing healing zone
            int tick = AdjTranquilityTick(level);
            float zoneTime = TranquilityDuration();
            // The zone is created locally and also broadcast with the same arguments and style;
            // the two calls must stay in step.
            SanctuaryZone.CreateAt(src, radius, zoneTime, tick, SanctuaryZone.StyleHeal);
            Network.BroadcastGround(src, radius, zoneTime, tick, SanctuaryZone.StyleHeal);
            Effects.TryPlayAt(src, "vfx_Potion_health_medium", "fx_summon_start");
            Effects.TryPlayAt(src, "sfx_offering");
        }

        private static void CastBarkward(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_shield", "gpower");
            Vector3 src = player.transform.position;
            float radius = BarkwardRadius();
            float time = BarkwardDuration();
            Network.BroadcastBuff(src, radius, "SE_CDV_Corteccia", time);
            Network.BuffLocalPlayer(src, radius, "SE_CDV_Corteccia", time);
            // With the Guardian capstone, a regeneration buff of the same duration and radius is
            // added on top of the bark buff.
            if (TalentSystem.Has(player, "gk_capstone"))
            {
                // Guardian capstone: the bark gives the group healing too
                Network.BroadcastBuff(src, radius, "SE_CDV_Rigenerazione", time);
                Network.BuffLocalPlayer(src, radius, "SE_CDV_Rigenerazione", time);
            }
            Effects.TryPlayAt(src, "fx_StaffShield_Hit");
            Effects.TryPlayAt(src, "sfx_offering");
        }

        private static void CastWrathOfYggdrasil(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower", "staff_summon");
            // The heal radius grows by 2 m plus 1 m per rank of lif_yggwide: with a blessing
            // radius of 10 and rank 3, it reaches 15 m.
            float radius = BlessingRadius() + 2f + TalentSystem.Rank(player, "lif_yggwide");
            Vector3 src = player.transform.position;
            int heal = AdjYggdrasilHeal(level);
            Network.BroadcastHeal(src, radius, heal);
            Network.HealLocalPlayer(src, radius, heal);
            Network.BroadcastBuff(src, radius, "SE_CDV_Inno", ForestBlessingDuration());
            Network.BuffLocalPlayer(src, radius, "SE_CDV_Inno", ForestBlessingDuration());
            // The root strike always uses a fixed 10 m radius, independent of the heal radius
            // computed above.
            int hit = DamageEnemiesAround(player, src, 10f, hitData => {
                // Both talent factors multiply the base: with a base of 100 and both active, d is
                // 196 pierce, with 98 poison.
                float d = YggdrasilDamage(level) * TalentSystem.Mult(player, "tw_worldthorn", 1.4f) *
                          TalentSystem.Mult(player, "tw_worldrage", 1.4f);
                hitData.m_damage.m_pierce = d;
                hitData.m_damage.m_poison = d / 2f;
            }, 200f, "vfx_bush_destroyed", "vfx_HitSparks");
            Effects.TryPlayAt(src, 10f, "vfx_gdking_rootspawn", "fx_gdking_rootspawn", "vfx_gdking_stomp");
            Effects.TryPlayAt(src, "vfx_odin_despawn");
            Effects.TryPlayAt(src, "sfx_offering");
            Effects.TryPlayAtScaled(src, 1.5f, 4f, "fx_eikthyr_stomp");
            player.Message(MessageHud.MessageType.Center,
                hit > 0 ? $"Wrath of Yggdrasil: the roots strike {hit} enemies" : "The World Tree stirs...");
        }

        private static void CastLifeDrain(Player player, int level)
        {
            float radius = DrainRadius();
            Effects.TryCastAnimation(player, "gpower");
            int hit = DamageEnemiesAround(player, player.transform.position, radius, hitData => {
                hitData.m_damage.m_spirit = DrainDamage(level) * TalentSystem.Mult(player, "sp_drainforce", 1.3f);
            }, 20f, "vfx_HitSparks");
            // With no enemies hit, the cast ends after the message: no heal and no visual effect.
            if (hit <= 0)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.cast.lifedrain.none", "Life Drain: no enemies in range"));
                return;
            }
            // The heal is per drained enemy; if AdjDrainHeal gives 15 and four enemies are hit,
            // the caster gains 60.
            player.Heal(AdjDrainHeal(level) * hit, true);
            Effects.TryPlayAt(player.transform.position, "vfx_Potion_health_medium");
            player.Message(MessageHud.MessageType.Center, Loc.F("ui.cast.lifedrain.hit", "Life Drain: {0} souls drained", hit));
        }

        // ---- MINOR: RAISE SKELETON ----

        private static void CastSummonSkeleton(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            SummonSkeleton(player, level);
        }

        private static void CastSummonRevenant(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // SummonSkeleton does not boost, so for a Revenant this is the only boost it receives.
            Character minion = SummonSkeleton(player, level);
            if (minion != null)
            {
                // At dk_revenant rank 2 the damage multiplier is 1.6 × 1.2 = 1.92; at dk_bonehp
                // rank 2 health is 1.5 × 1.3 = 1.95 × the base.
                float dmgMult = 1.6f * (1f + 0.1f * TalentSystem.Rank(player, "dk_revenant"));
                float hpMult = 1.5f * (1f + 0.15f * TalentSystem.Rank(player, "dk_bonehp"));
                BoostMinion(minion, dmgMult, hpMult);
            }
        }

        /// <summary>
        /// Spawns a skeleton and registers it in the shared Minions list, capped by
        /// MaxSkeletons(level) with oldest-first eviction. Returns null, with no change to the
        /// list, when the spawn fails.
        /// </summary>
        private static Character SummonSkeleton(Player player, int level)
        {
            Character minion = SpawnSkeleton(player);
            if (minion == null) return null;
            Minions.RemoveAll(m => m == null || m.IsDead());
            Minions.Add(minion);
            int maxS = MaxSkeletons(level);
            while (Minions.Count > maxS)
            {
                DespawnMinion(Minions[0]);
                Minions.RemoveAt(0);
            }
            return minion;
        }

        /// <summary>
        /// Damage boosts compound on the value already stored in the ZDO, which starts from 1. Two
        /// boosts of 1.2 and 1.5 leave a multiplier of 1.8. Health also compounds, because it is
        /// read from the current maximum, and the minion is set to full health at the new maximum.
        /// Without a valid ZNetView, only the health part applies.
        /// </summary>
        private static void BoostMinion(Character minion, float dmgMult, float hpMult)
        {
            var nv = minion.GetComponent<ZNetView>();
            if (nv != null && nv.IsValid())
            {
                var z = nv.GetZDO();
                z.Set("cdv_minion_dmg", z.GetFloat("cdv_minion_dmg", 1f) * dmgMult);
            }
            float hp = minion.GetMaxHealth() * hpMult;
            minion.SetMaxHealth(hp);
            minion.SetHealth(hp);
        }

        private static void CastBonePact(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Ossa", BoneArmorDuration());
            // The minion heal is 30% of maximum health plus 10% per dk_pactheal rank, so rank 2
            // heals 50%.
            float healFrac = 0.3f + 0.1f * TalentSystem.Rank(player, "dk_pactheal");
            // PactBonusPercent is turned into a multiplier: 25 becomes 1.25.
            float pactMult = 1f + PactBonusPercent() / 100f;
            // pactUntil is an absolute time on the ZNet clock. It stays 0 when ZNet.instance is
            // null, and then no pact data is written to any minion, though the heals still happen.
            long pactUntil = ZNet.instance != null ? (long)(ZNet.instance.GetTimeSeconds() + PactDuration()) : 0L;
            Minions.RemoveAll(m => m == null || m.IsDead());
            ArmyMinions.RemoveAll(m => m == null || m.IsDead());
            // Both lists are pruned first and copied with ToList before iterating, so only living
            // minions are healed.
            foreach (Character minion in Minions.Concat(ArmyMinions).ToList())
            {
                minion.Heal(minion.GetMaxHealth() * healFrac, true);
                var nv = minion.GetComponent<ZNetView>();
                if (nv != null && nv.IsValid() && pactUntil > 0L)
                {
                    nv.GetZDO().Set("cdv_pact", pactUntil);
                    nv.GetZDO().Set("cdv_pact_mult", pactMult);
                }
                Effects.TryPlayAt(minion.transform.position, "vfx_Potion_health_medium");
            }
            // The Soulbinder synergy also heals the caster, independent of how many minions exist.
            if (TalentSystem.HasSynergy(player, "syn_soulbinder"))
            {
                player.Heal(Progression.Heal(8f, level), true);
            }
            Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
        }

        /// <summary>
        /// Places a friendly skeleton on a 2 m ring around the player, as SummonCompanion does, and
        /// plays spawn effects only if the spawn succeeded. It does no list bookkeeping; the
        /// callers handle that.
        /// </summary>
        private static Character SpawnSkeleton(Player player)
        {
            // random spot around the player
            Vector2 r = UnityEngine.Random.insideUnitCircle.normalized * 2f;
            Vector3 spot = player.transform.position + new Vector3(r.x, 0.2f, r.y);
            Character minion = SpawnMinion(player, "Skeleton_Friendly", spot);
            if (minion != null)
            {
                Effects.TryPlayAt(spot, "fx_summon_skeleton_spawn", "fx_summon_skeleton");
                Effects.TryPlayAt(spot, "sfx_skull_summon_skeleton");
            }
            return minion;
        }


        private static void CastOozeBomb(Player player, int level)
        {
            Effects.TryCastAnimation(player, "throw_bomb", "spear_throw");
            var hit = new HitData();
            // pl_bombforce = +20% ooze, bli_bombforce = +40% ooze
            hit.m_damage.m_poison = OozeDamage(level) * TalentSystem.Mult(player, "pl_bombforce", 1.2f) *
                                    TalentSystem.Mult(player, "bli_bombforce", 1.4f);
            hit.m_pushForce = 30f;
            hit.SetAttacker(player);
            // The small upward term is added to the aim direction, so the bomb leaves slightly
            // above the aimed line.
            LaunchProjectile(player, "oozebomb_projectile", AimDirection(player) + Vector3.up * 0.15f, 18f, hit);
        }

        private static void CastToxicCloud(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            // The cloud center is fixed 5 m ahead at cast time and is passed into the coroutine,
            // so the cloud does not follow the caster.
            Vector3 center = player.transform.position + AimForward(player) * 5f;
            Effects.TryPlayAt(center, 10f, "fx_Bonemass_aoe_start");
            ClassiPlugin.Instance.StartCoroutine(ToxicCloud(player, center, level));
        }

        private static IEnumerator ToxicCloud(Player player, Vector3 center, int level)
        {
            // One damage pulse per second for the given number of waves; 5 waves last about 5 s.
            int waves = ToxicWaves();
            float radius = ToxicRadius();
            for (int w = 0; w < waves; w++)
            {
                if (player == null || player.IsDead()) yield break;
                // pes_cloudforce and bli_cloudforce each add +40%
                DamageEnemiesAround(player, center, radius, hitData =>
                {
                    // Damage is recalculated on every wave, so it reflects the talents owned at
                    // the time of that wave.
                    hitData.m_damage.m_poison = ToxicTickDamage(level) * TalentSystem.Mult(player, "pes_cloudforce", 1.4f) *
                                                TalentSystem.Mult(player, "bli_cloudforce", 1.4f);
                }, 0f, null);
                yield return new WaitForSeconds(1f);
            }
        }

        // ---- MINOR: SPECTRAL WAVE (BANSHEE) — the Scream with spirit damage ----

        private static void CastSpectralWave(Player player, int level)
        {
            float radius = SpectralWaveRadius();
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // rea_waveforce and ban_waveforce each add +40%
            float dmgMult = TalentSystem.Mult(player, "rea_waveforce", 1.4f) *
                            TalentSystem.Mult(player, "ban_waveforce", 1.4f);
            // The lambda uses the multiplier computed once before the hit. Slash is half the
            // spirit value: with a base of 60 and both factors in effect, each enemy takes 117.6
            // spirit and 58.8 slash.
            int hit = DamageEnemiesAround(player, player.transform.position, radius, hitData => {
                hitData.m_damage.m_spirit = SpectralDamage(level) * dmgMult;
                hitData.m_damage.m_slash = SpectralDamage(level) / 2f * dmgMult; // the shriek cuts a little too
            }, 120f, "fx_charred_summoned_death", "vfx_HitSparks");
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            player.Message(MessageHud.MessageType.Center,
                hit > 0 ? $"Spectral Wave: {hit} enemies hit" : "Spectral Wave: no enemies in range");
        }

        // ---- PILLAR: BONE ARMOR (DEATH KNIGHT) ----

        private static void CastBoneArmor(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            // Only the timed Bone Armor effect; Bone Pact applies the same effect as part of its
            // cast.
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Ossa", BoneArmorDuration());
            Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
        }

        private static void CastPutridRain(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // The bombs fall over time in a coroutine, so the cast returns right away.
            ClassiPlugin.Instance.StartCoroutine(PutridRain(player, level));
        }

        private static IEnumerator PutridRain(Player player, int level)
        {
            // the center sits a few paces ahead along the aim, so the rain lands over
            // the target instead of on the caster's feet
            Vector3 center = player.transform.position + AimForward(player) * 8f;
            int bombs = PutridBombs();
            float spread = 6f;
            for (int i = 0; i < bombs; i++)
            {
                if (player == null || player.IsDead()) yield break;
                // Not normalized, so the ground points spread anywhere inside a 6 m disc around
                // the center.
                Vector2 ring = UnityEngine.Random.insideUnitCircle * spread;
                Vector3 aim = center + new Vector3(ring.x, 0f, ring.y);   // ground point aimed at
                Vector2 jit = UnityEngine.Random.insideUnitCircle * 2f;
                // The 2 m jitter of the launch point tilts each bomb's path slightly away from
                // vertical.
                Vector3 from = aim + new Vector3(jit.x, 18f, jit.y);       // launched from above
                Vector3 shoot = (aim - from).normalized;                   // straight at the ground
                var hit = new HitData();
                // necro_doubletoxin = +30% ooze, plg_pandemic = +20% ooze
                hit.m_damage.m_poison = OozeDamage(level) * TalentSystem.Mult(player, "necro_doubletoxin", 1.3f) *
                                        TalentSystem.Mult(player, "plg_pandemic", 1.2f);
                hit.m_pushForce = 30f;
                hit.SetAttacker(player);
                TalentSystem.ApplyDamageTalents(player, hit);
                var prefab = Effects.FindPrefab("oozebomb_projectile");
                // If the prefab is not found, that bomb is skipped but the 0.35 s wait still runs,
                // so the timing of the rain is unchanged.
                if (prefab != null)
                {
                    var proj = UnityEngine.Object.Instantiate(prefab, from, Quaternion.LookRotation(shoot));
                    // The projectile is given a velocity of 20 along the downward direction.
                    SetupProjectile(proj, player, shoot * 20f, hit);
                }
                yield return new WaitForSeconds(0.35f);
            }
        }

        private static void CastArmyOfTheDead(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            Effects.TryPlayAt(player.transform.position, "fx_summon_start");
            // StartCoroutine runs DeadArmy up to its first yield at once, so the old army is
            // cleared and the first skeleton is spawned before the spirit burst below is dealt.
            ClassiPlugin.Instance.StartCoroutine(DeadArmy(player, level));
            // The burst uses a fixed 10 m radius and the same spirit-plus-half-slash split as
            // Spectral Wave, with no talent multipliers.
            DamageEnemiesAround(player, player.transform.position, 10f, hitData => {
                hitData.m_damage.m_spirit = SpectralDamage(level);
                hitData.m_damage.m_slash = SpectralDamage(level) / 2f;
            }, 120f, "fx_charred_summoned_death", "vfx_HitSparks");
        }

        private static IEnumerator DeadArmy(Player player, int level)
        {
            int count = ArmyCount();
            ArmyMinions.RemoveAll(m => m == null || m.IsDead());
            // recasting replaces the previous army instead of stacking on top of it
            foreach (Character m in ArmyMinions.ToList()) DespawnMinion(m);
            ArmyMinions.Clear();
            for (int i = 0; i < count; i++)
            {
                if (player == null || player.IsDead()) yield break;
                SummonArmySkeleton(player);
                // Skeletons rise 0.4 s apart; an army of 6 finishes rising after 2 s, plus one
                // final wait.
                yield return new WaitForSeconds(0.4f);
            }
        }

        /// <summary>
        /// Army skeletons go only into ArmyMinions, so the skeleton cap in SummonSkeleton never
        /// evicts them, and they receive no BoostMinion call.
        /// </summary>
        private static void SummonArmySkeleton(Player player)
        {
            Character minion = SpawnSkeleton(player);
            if (minion != null)
            {
                // army minions are marked and stamped with their birth time
                var nv = minion.GetComponent<ZNetView>();
                if (nv != null && nv.IsValid())
                {
                    var z = nv.GetZDO();
                    z.Set("cdv_army", 1);
                    if (ZNet.instance != null) z.Set("cdv_army_born", (long)ZNet.instance.GetTimeSeconds());
                }
                ArmyMinions.Add(minion);
            }
        }

        /// <summary>Army minions last 60 s, plus 15 s per rank of bl_armylong,
        /// bm_calllong and her_legionlong.</summary>
        public static float ArmyLifetime =>
            60f + 15f * (TalentSystem.Rank(LP, "bl_armylong") + TalentSystem.Rank(LP, "bm_calllong") + TalentSystem.Rank(LP, "her_legionlong"));

        /// <summary>True once an army minion has outlived its lifetime. Minions without a
        /// valid ZDO never expire; those without a birth time get one now.</summary>
        private static bool IsArmyExpired(Character minion, float lifetime)
        {
            // Both the birth time and the current time come from the ZNet clock in seconds;
            // without ZNet, nothing is treated as expired.
            if (ZNet.instance == null) return false;
            var znv = minion != null ? minion.GetComponent<ZNetView>() : null;
            if (znv == null || !znv.IsValid()) return false;
            long born = znv.GetZDO().GetLong("cdv_army_born", 0L);
            if (born <= 0)
            {
                // no birth time yet: stamp it now
                znv.GetZDO().Set("cdv_army_born", (long)ZNet.instance.GetTimeSeconds());
                return false;
            }
            // The comparison is strict: born at 1000 with a lifetime of 105, the minion expires
            // only once the time is past 1105.
            return ZNet.instance.GetTimeSeconds() - born > lifetime;
        }

        // ---- MINOR: RAISE HORDE (LICH) ----

        private static void CastRaiseHorde(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            ClassiPlugin.Instance.StartCoroutine(RaiseHorde(player, level));
        }

        private static IEnumerator RaiseHorde(Player player, int level)
        {
            // The horde goes through SummonSkeleton, so it counts against MaxSkeletons. If the
            // count is above the cap, the earliest skeletons, including those from this horde, are
            // evicted as new ones arrive.
            int count = RaiseHordeCount();
            for (int i = 0; i < count; i++)
            {
                if (player == null || player.IsDead()) yield break;
                SummonSkeleton(player, level);
                yield return new WaitForSeconds(0.2f);
            }
        }

        // ---- MAJOR: BONE STORM (LICH) — waves of rotating bones around ----

        private static void CastBoneStorm(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            ClassiPlugin.Instance.StartCoroutine(BoneStorm(player, level));
        }

        private static IEnumerator BoneStorm(Player player, int level)
        {
            int waves = BoneStormWaves();
            float radius = BoneStormRadius();
            // bl_stormforce adds +40%
            float dmgMult = TalentSystem.Mult(player, "bl_stormforce", 1.4f);
            for (int w = 0; w < waves; w++)
            {
                if (player == null || player.IsDead()) yield break;
                // The caster's position is read on every wave, so the storm moves with the caster,
                // unlike the fixed toxic cloud.
                DamageEnemiesAround(player, player.transform.position, radius, hitData => {
                    hitData.m_damage.m_slash = BoneStormDamage(level) * dmgMult;
                    hitData.m_damage.m_pierce = BoneStormDamage(level) / 2f * dmgMult;
                }, 15f, "vfx_HitSparks");
                // bone wave: a radial burst of skeletal pieces around the caster
                Effects.TryPlayAtScaled(player.transform.position, radius / 6f, 12f, "fx_summon_skeleton");
                // Waves are 0.5 s apart; 6 waves span about 3 s.
                yield return new WaitForSeconds(0.5f);
            }
        }

        // ---- PILLAR: DEATH PACT (DEATH KNIGHT) ----

        private static void CastDeathPact(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            float radius = DeathPactRadius();
            // dk_pactforce adds +40%
            float dmgMult = TalentSystem.Mult(player, "dk_pactforce", 1.4f);
            // Slash is half the spirit value, and both are scaled by the same talent factor.
            int hit = DamageEnemiesAround(player, player.transform.position, radius, hitData => {
                hitData.m_damage.m_spirit = DeathPactDamage(level) * dmgMult;
                hitData.m_damage.m_slash = DeathPactDamage(level) / 2f * dmgMult;
            }, 40f, "fx_charred_summoned_death", "vfx_HitSparks");
            // the pact binds the undead: everything the player raised is healed in a burst
            Minions.RemoveAll(m => m == null || m.IsDead());
            ArmyMinions.RemoveAll(m => m == null || m.IsDead());
            foreach (Character minion in Minions.Concat(ArmyMinions).ToList())
            {
                // Every living minion in both lists heals 40% of its maximum health, whether or
                // not any enemy was hit.
                minion.Heal(minion.GetMaxHealth() * 0.4f, true);
                Effects.TryPlayAt(minion.transform.position, "vfx_Potion_health_medium");
            }
            // capstone: the caster heals too, scaled by the enemies struck
            if (TalentSystem.Has(player, "dk_capstone"))
            {
                // Mathf.Max(1, hit) guarantees at least one heal unit: 0 hits heal 1 ×, and 4 hits
                // heal 4 × Progression.Heal(10, level).
                player.Heal(Progression.Heal(10f, level) * Mathf.Max(1, hit), true);
            }
            Effects.TryPlayAt(player.transform.position, "vfx_gdking_stomp");
            player.Message(MessageHud.MessageType.Center,
                hit > 0 ? string.Format("Death Pact: {0} enemies struck", hit) : "Death Pact: no enemies in range");
        }

        // ---- PILLAR: WILD FORMS (DRUID) ----

        private static void CastRavenForm(Player player, int level) => ShapeshiftSystem.Toggle(player, WildForm.Raven);
        private static void CastWolfForm(Player player, int level) => ShapeshiftSystem.Toggle(player, WildForm.Wolf);
        private static void CastBearForm(Player player, int level) => ShapeshiftSystem.Toggle(player, WildForm.Bear);
        // ---- MAJOR: SAVAGE POUNCE (SNOW LION — Wolf form) ----

        private static void CastSavagePounce(Player player, int level)
        {
            Effects.TryCastAnimation(player, "unarmed_kick", "sword_secondary", "gpower");
            // The pounce runs as a coroutine on the plugin instance, so it continues after this
            // method returns.
            ClassiPlugin.Instance.StartCoroutine(SavagePounce(player, level));
        }
    }
}
