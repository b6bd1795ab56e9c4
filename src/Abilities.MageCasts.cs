/*
 * Implements the mage's cast abilities: each Cast method plays a cast animation through Effects,
 * reads tuning values and talent multipliers, then deals damage, launches projectiles, summons
 * minions, lays ground zones or applies timed effects. Multi-hit casts such as the storms, meteor
 * rain, blizzard and the legion run as coroutines started on ClassiPlugin.Instance, and each step
 * first re-checks that the caster still exists and is alive. Domes and ground zones are built
 * locally and also sent through Network with the same arguments, so co-op peers get matching
 * copies. Summons are tracked in the shared FireMinions, MagmaMinions and FireArmy lists, which
 * are pruned of dead or destroyed entries before they are read, capped or healed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// The mage cast abilities.
    /// </summary>
    public static partial class Abilities
    {
        /// <summary>
        /// The dome of runes: the second-wind talent heals the caster, then the
        /// dome rises here and is shipped to co-op peers.
        /// </summary>
        private static void CastRuneShield(Player player, int level)
        {
            // Both values are read once at cast time, so the peer broadcast and the local dome get
            // the same radius and duration.
            float radius = DomeRadius(), duration = DomeDuration();
            Effects.TryCastAnimation(player, "staff_shield", "gpower");

            // The heal comes before the dome is raised, and its amount is Progression.Heal at base
            // 7 scaled by the ability level.
            if (TalentSystem.Has(player, "mage_secondwind"))
                player.Heal(Progression.Heal(7f, level), true);

            Vector3 center = player.transform.position;
            // Peers get the dome through this broadcast and CreateDomeAt builds this client's
            // copy, both from the center captured above, so dropping either call leaves one side
            // without a dome.
            Network.BroadcastDome(center, radius, duration, DomeStyleMage);
            CreateDomeAt(player, center, radius, duration);
            Effects.TryPlayAt(center, 4f, "fx_StaffShield_Hit");
        }

        /// <summary>
        /// A translucent dome — two mirrored spheres around a staff-shield
        /// burst.  Local only: the cast path also ships it to co-op peers.
        /// </summary>
        public static void CreateDomeAt(Player localPlayer, Vector3 center,
                                        float radius, float duration, int style = DomeStyleMage)
        {
            // style: 0 = Rune cast — soft blue shell
            //        1 = Shield rune scroll — warm gold shell
            Color rim  = style == DomeStyleGuardian ? new Color(1f, 0.85f, 0.45f, 0.16f)
                                    : new Color(0.45f, 0.75f, 1f, 0.16f);

            // Any style other than DomeStyleGuardian gets the blue shell, and both colours share
            // alpha 0.16 so the shell stays faint. This root object carries RuneDome and parents
            // the burst and both shells, so destroying it removes all of them.
            var go = new GameObject("cdv_rune_dome");
            go.transform.position = center;
            var dome = go.AddComponent<RuneDome>();
            dome.Owner = localPlayer;
            dome.Radius = radius;
            // EndTime is an absolute Time.time value: a cast at time 100 with a duration of 8
            // stores 108.
            dome.EndTime = Time.time + duration;
            // The status-effect name handed to RuneDome follows the same style test as the colour.
            dome.ShieldEffectName = style == DomeStyleGuardian ? "SE_CDV_Muro" : "SE_CDV_Scudo";

            // The stock staff-shield burst at the dome's heart, stripped of its scripts.
            var burstFx = Effects.FindPrefab("vfx_StaffShield");
            // When the prefab is not found, the dome still rises, just without the burst.
            if (burstFx != null)
            {
                var burst = Effects.InstantiateLocal(burstFx, center,
                                          Quaternion.identity, go.transform);
                // The true argument includes inactive children. Particle systems and renderers are
                // not MonoBehaviours, so the visuals stay while every behaviour script is removed
                // in the same frame.
                foreach (var script in burst.GetComponentsInChildren<MonoBehaviour>(true))
                    UnityEngine.Object.DestroyImmediate(script);
                // Scales the burst with the dome: a 5 m radius gives a uniform scale of 3.5.
                burst.transform.localScale = Vector3.one * (radius * 0.7f);
            }

            // Two spheres around the burst — one plain, the other its mirror.
            CreateDomeShell(go, radius, rim, false);
            CreateDomeShell(go, radius, rim, true);
        }

        /// <summary>
        /// Adds one visual-only sphere under parent; CreateDomeAt calls it once plain and once
        /// mirrored so the shell shows from both outside and inside.
        /// </summary>
        private static void CreateDomeShell(GameObject parent, float radius,
                                            Color color, bool mirrored)
        {
            // A full sphere at the dome's diameter; the mirrored copy has a
            // negative X scale, which flips its winding so it shows from inside.
            // Builds its own see-through material.
            var shell = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The sphere primitive comes with a collider; removing it at once keeps the shell from
            // blocking movement, projectiles or raycasts.
            UnityEngine.Object.DestroyImmediate(shell.GetComponent<Collider>());
            shell.name = mirrored ? "cdv_dome_inner" : "cdv_dome_outer";
            shell.transform.SetParent(parent.transform, false);
            shell.transform.localPosition = Vector3.zero;
            // Unity's sphere primitive is one unit across, so the scale equals the diameter: a 5 m
            // radius gives 10, or (-10, 10, 10) for the mirrored copy.
            float diameter = radius * 2f;
            shell.transform.localScale = mirrored
                ? new Vector3(-diameter, diameter, diameter)
                : new Vector3(diameter, diameter, diameter);

            var renderer = shell.GetComponent<MeshRenderer>();
            // Shadows are off so the translucent shell does not darken the ground it covers.
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            // Sprites/Default already blends by alpha and needs no extra setup; only the Standard
            // fallback below has to be switched to transparent by hand.
            var shader = Shader.Find("Sprites/Default");
            Material mat;
            if (shader != null)
            {
                mat = new Material(shader);
            }
            else
            {
                // The mode value, blend factors, disabled depth writes, keyword and render queue
                // below together put the Standard shader into alpha-blended rendering; without
                // them the 0.16 alpha would draw opaque.
                mat = new Material(Shader.Find("Standard"));
                mat.SetFloat("_Mode", 3); // Transparent
                mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                mat.SetInt("_ZWrite", 0);
                mat.EnableKeyword("_ALPHABLEND_ON");
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            }
            // The main colour carries the rim alpha into whichever shader was picked.
            mat.color = color;
            renderer.material = mat;

        }

        private static void CastLightningStorm(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // The storm runs as a coroutine on the plugin instance, so the bolts keep coming after
            // this method returns.
            ClassiPlugin.Instance.StartCoroutine(LightningStorm(player, level));
        }

        /// <summary>Bolts rain down on random enemies nearby, or on open ground around you.</summary>
        private static IEnumerator<WaitForSeconds> LightningStorm(Player player, int level)
        {
            // The bolt count is read once at the start, so a setting change during the storm does
            // not alter it.
            int bolts = StormBolts();
            for (int i = 0; i < bolts; i++)
            {
                // Checked before every bolt: Unity's null test also catches a destroyed player,
                // and a dead caster ends the storm.
                if (player == null || player.IsDead()) yield break;
                // Targets are re-picked for each bolt around the caster's current position, so the
                // storm follows a moving caster and the same enemy can be struck more than once.
                var enemies = EnemiesAround(player.transform.position, 12f);
                Vector3 point;
                if (enemies.Count > 0)
                    point = enemies[UnityEngine.Random.Range(0, enemies.Count)].transform.position;
                else
                {
                    // With no enemies within 12 m, the bolt lands on a random point up to 8 m away
                    // at the caster's height.
                    Vector2 c = UnityEngine.Random.insideUnitCircle * 8f;
                    point = player.transform.position + new Vector3(c.x, 0f, c.y);
                }
                // Damage is the level-based bolt damage times the overcharge multiplier; the area
                // radius is 3 m times the widenova multiplier.
                SpawnLightningBolt(player, point, StormBoltDamage(level)
                    * TalentSystem.Mult(player, "dst_overcharge", 1.4f),
                    3f * TalentSystem.Mult(player, "mage_widenova", 1.25f));
                // Bolts are half a second apart, so a storm of 6 bolts lasts about 3 seconds.
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>One lightning bolt: the Valheim lightningAOE burst + AoE damage.</summary>
        private static void SpawnLightningBolt(Player player, Vector3 point, float damage, float radius)
        {
            // The stock lightning effect supplies only the visuals; the damage comes from
            // DamageEnemiesAround below.
            var fx = Effects.FindPrefab("lightningAOE");
            if (fx != null)
            {
                var burst = Effects.InstantiateLocal(fx, point, Quaternion.identity);
                // Removing every Aoe component, inactive ones included, keeps the stock burst from
                // dealing its own damage.
                foreach (var aoe in burst.GetComponentsInChildren<Aoe>(true))
                    UnityEngine.Object.DestroyImmediate(aoe); // it also burns
                UnityEngine.Object.Destroy(burst, 4f);        // trees/players in range
            }
            Effects.TryPlayAt(point, 6f, "sfx_thunder");
            // The callback sets only the lightning damage. The 60 fills the push-force slot, the
            // same slot CastAbsoluteZero fills with pushForce, and null sits where other casts
            // pass hit-effect names.
            DamageEnemiesAround(player, point, radius, (HitData hit) =>
            { hit.m_damage.m_lightning = damage; }, 60f, null);            // pure lightning, no freeze/burn rider
        }

        private static void CastMeteorShower(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            ClassiPlugin.Instance.StartCoroutine(MeteorRain(player, level));
        }

        private static IEnumerator<WaitForSeconds> MeteorRain(Player player, int level)
        {
            // The impact center is fixed at cast time, 8 m along the aim, and does not follow the
            // caster afterwards.
            Vector3 center = player.transform.position + AimForward(player) * 8f;
            Effects.TryPlayAt(player.transform.position, "sfx_fader_meteor_start");
            int meteors = MeteorCount();
            // Each scorched-earth rank widens the scatter by 2 m: rank 2 gives a 10 m radius.
            float spread = 6f + 2f * TalentSystem.Rank(player, "pyr_scorchedearth");
            for (int i = 0; i < meteors; i++)
            {
                if (player == null || player.IsDead()) yield break;
                Vector2 c = UnityEngine.Random.insideUnitCircle * spread;
                Vector3 target = center + new Vector3(c.x, 0f, c.y);
                Vector2 drift = UnityEngine.Random.insideUnitCircle * 3f;
                // Each meteor starts 22 m above its target, shifted up to 3 m sideways, so it
                // falls on a slight slant toward the target.
                Vector3 start = target + new Vector3(drift.x, 22f, drift.y);
                Vector3 dir = (target - start).normalized;

                var hit = new HitData();
                // Fire damage stacks the cataclysm and pyre multipliers, blunt is Progression.Dmg
                // at base 2.5, and ApplyDamageTalents is called only after both are set.
                hit.m_damage.m_fire = MeteorDamage(level)
                    * TalentSystem.Mult(player, "mage_cataclysm", 1.4f)
                    * TalentSystem.Mult(player, "dst_pyre", 1.2f);
                hit.m_damage.m_blunt = Progression.Dmg(2.5f, level);
                hit.m_pushForce = 100f;
                hit.SetAttacker(player);
                TalentSystem.ApplyDamageTalents(player, hit);

                // Either of two meteor prefab names may be used. If neither is found this meteor
                // is skipped, but the loop and its delay continue.
                var fx = Effects.FindPrefab("projectile_meteor", "projectile_meteor_fader");
                if (fx != null)
                {
                    GameObject meteor = UnityEngine.Object.Instantiate(
                        fx, start, Quaternion.LookRotation(dir));
                    // The velocity is 28 m/s along the fall direction, and SetupProjectile
                    // receives the hit prepared above.
                    SetupProjectile(meteor, player, dir * 28f, hit);
                }
                yield return new WaitForSeconds(0.35f);
            }
        }

        private static void CastFlameWave(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_fireball1", "gpower");
            Vector3 forward = AimDirection(player);
            // Five fireballs spaced 15 degrees apart across a 60 degree arc centred on the aim.
            foreach (float angle in new[] { -30f, -15f, 0f, 15f, 30f })
            {
                // A rotation about world up turns the aim sideways and keeps its vertical tilt.
                Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * forward;
                // Each projectile gets its own HitData.
                var hit = new HitData();
                hit.m_damage.m_fire = FlameWaveDamage(level)
                    * TalentSystem.Mult(player, "pyr_waverider", 1.5f);
                hit.m_pushForce = 30f;
                hit.SetAttacker(player);
                LaunchProjectile(player, "Imp_fireball_projectile", dir, 18f, hit);
            }
            Effects.TryPlayAt(EyePosition(player), "sfx_imp_fireball_launch");
        }

        private static void CastPillarOfFlame(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_fireball0", "gpower");
            // Enemies are searched within 8 m of a point 8 m ahead but sorted by distance from the
            // caster, so the first pillar hits the one closest to you; with none found it hits the
            // point itself.
            Vector3 point = player.transform.position + AimForward(player) * 8f;
            var nearest = EnemiesAround(point, 8f)
                .OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position)).ToList();
            Vector3 target = nearest.Count > 0 ? nearest[0].transform.position : point;

            DropPillarMeteor(player, target, level);
            // The twin-pillar talent adds a second meteor on the next-closest enemy, but only when
            // at least two were found.
            if (TalentSystem.Has(player, "pyr_twinpillar") && nearest.Count > 1)
                DropPillarMeteor(player, nearest[1].transform.position, level);
            Effects.TryPlayAt(player.transform.position, "sfx_fader_meteor_start");
        }

        private static void DropPillarMeteor(Player player, Vector3 target, int level)
        {
            // A jitter of at most 1.5 m keeps pillar meteors close to vertical.
            Vector2 c = UnityEngine.Random.insideUnitCircle * 1.5f;
            Vector3 start = target + new Vector3(c.x, 22f, c.y);
            Vector3 dir = (target - start).normalized;
            var hit = new HitData();
            hit.m_damage.m_fire = PillarDamage(level)
                * TalentSystem.Mult(player, "pyr_pillarforce", 1.5f);
            hit.m_damage.m_blunt = Progression.Dmg(2.5f, level);
            hit.m_pushForce = 100f;
            hit.SetAttacker(player);
            TalentSystem.ApplyDamageTalents(player, hit);
            var fx = Effects.FindPrefab("projectile_meteor", "projectile_meteor_fader");
            if (fx != null)
            {
                GameObject meteor = UnityEngine.Object.Instantiate(
                    fx, start, Quaternion.LookRotation(dir));
                // Pillar meteors fly at 30 m/s, against 28 m/s in MeteorRain.
                SetupProjectile(meteor, player, dir * 30f, hit);
            }
        }

        private static void CastSummonFireImp(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // A failed spawn leaves the list untouched and counts nothing against the cap.
            var imp = SpawnFireImp(player);
            if (imp == null) return;
            // Pruning first keeps dead or destroyed imps from counting against the cap.
            FireMinions.RemoveAll(m => m == null || m.IsDead());
            FireMinions.Add(imp);
            int cap = FireImpCap();
            // The oldest imps sit at index 0 and go first: with a cap of 3 and three live imps, a
            // fourth summon despawns the first.
            while (FireMinions.Count > cap)
            { DespawnMinion(FireMinions[0]); FireMinions.RemoveAt(0); }
        }

        /// <summary>Summon one Fire Imp at the caster's side — shared by the summon and the Legion.</summary>
        private static Character SpawnFireImp(Player player)
        {
            // Normalising the random vector puts the imp 2 m from the caster in a random
            // horizontal direction, raised 0.2 m.
            Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized * 2f;
            Vector3 pos = player.transform.position + new Vector3(dir.x, 0.2f, dir.y);
            // SpawnMinion can return null; the effects play only for a spawned imp, and callers
            // must check the returned value.
            var imp = SpawnMinion(player, FireImpPrefab, pos);
            if (imp != null)
            {
                // The Valheim summon VFX + an imp's fireball puff.
                Effects.TryPlayAt(pos, "fx_summon_skeleton_spawn", "fx_summon_skeleton");
                Effects.TryPlayAt(pos, "sfx_imp_fireball_launch");
            }
            return imp;
        }

        private static void CastBurningGround(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            Vector3 center = player.transform.position + AimForward(player) * 5f;
            float radius = BurningGroundRadius(), duration = BurningGroundDuration();
            // The per-tick damage, fire damage multiplier included, is fixed at cast time and goes
            // unchanged to both the local zone and the peers.
            float damage = BurningTick(level)
                * TalentSystem.Mult(player, "smn_searingground", 1.32f)
                * TalentSystem.DamageMult(player, "fire");
            // Created locally and broadcast with identical arguments, so every client gets the
            // same fire field.
            SanctuaryZone.CreateAt(center, radius, duration, damage, SanctuaryZone.StyleFire);
            Network.BroadcastGround(center, radius, duration, damage, SanctuaryZone.StyleFire);
            Effects.TryPlayAt(center, "sfx_imp_fireball_launch");

            // Ember pact talent: a one-off local burst-heal for every living
            // fire summon, the legion included.
            if (TalentSystem.Has(player, "smn_emberpact"))
            {
                // Each list is pruned first so Heal never reaches a dead or destroyed minion;
                // ToList takes a snapshot of the combined lists before the loop.
                FireMinions.RemoveAll(m => m == null || m.IsDead());
                MagmaMinions.RemoveAll(m => m == null || m.IsDead());
                FireArmy.RemoveAll(m => m == null || m.IsDead());
                foreach (var imp in FireMinions.Concat(MagmaMinions).Concat(FireArmy).ToList())
                {
                    // Each minion regains a quarter of its maximum health, for example 50 out of
                    // 200.
                    imp.Heal(imp.GetMaxHealth() * 0.25f, true);
                    Effects.TryPlayAt(imp.transform.position, "vfx_Potion_health_medium");
                }
            }
        }

        private static void CastSummonMagmaElemental(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_trollsummon", "staff_summon", "gpower");
            // Only one set of elementals is kept: every live elemental from an earlier cast is
            // despawned and the list is cleared before the new summon.
            MagmaMinions.RemoveAll(m => m == null || m.IsDead());
            foreach (var m in MagmaMinions.ToList()) DespawnMinion(m);
            MagmaMinions.Clear();

            // MagmaPrefabNames holds the candidate names. When none resolves, the caster gets a
            // message and nothing spawns, and the old elementals are already gone by then.
            var prefab = Effects.FindPrefab(MagmaPrefabNames);
            if (prefab == null)
            {
                player.Message(MessageHud.MessageType.TopLeft,
                    Loc.T("ui.cast.summonfailed", "The summon fails... (prefab not found)"));
                return;
            }

            Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized * 2.5f;
            Vector3 pos = player.transform.position + new Vector3(dir.x, 0.2f, dir.y);
            var elemental = SpawnMinion(player, prefab.name, pos);
            if (elemental == null) return;
            // The health multiplier is 1.6 plus 10% per combined rank of magmaborn and moltencore,
            // then 1.5x with the capstone: ranks 2 and 1 give 1.6 × 1.3 = 2.08, or 3.12 with the
            // capstone.
            float hpMult = 1.6f * (1f + 0.1f * (TalentSystem.Rank(player, "smn_magmaborn") + TalentSystem.Rank(player, "smn_moltencore")))
                 * (TalentSystem.Has(player, "smn_capstone") ? 1.5f : 1f);
            // Damage counts magmaborn ranks only: rank 2 gives 1.8 × 1.2 = 2.16.
            float damageMult = 1.8f * (1f + 0.1f * TalentSystem.Rank(player, "smn_magmaborn"));
            BoostMinion(elemental, hpMult, damageMult);
            // The elemental joins the list after it has been boosted.
            MagmaMinions.Add(elemental);
            Effects.TryPlayAt(pos, "fx_summon_start", "fx_summon_skeleton_spawn");
        }

        /// <summary>Legion of Cinders — summon a whole legion of fire imps, one after another.</summary>
        private static void CastLegionOfCinders(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            Effects.TryPlayAt(player.transform.position, "fx_summon_start");
            ClassiPlugin.Instance.StartCoroutine(CinderLegion(player));
        }

        private static IEnumerator<WaitForSeconds> CinderLegion(Player player)
        {
            // The previous legion goes before the new one rises.
            FireArmy.RemoveAll(m => m == null || m.IsDead());
            // The loop runs over a copy and the list is cleared afterwards, so no member of the
            // old legion stays tracked.
            foreach (var m in FireArmy.ToList()) DespawnMinion(m);
            FireArmy.Clear();

            // With a 0.4 s interval a legion of 10 takes about 4 seconds to rise, and it stops
            // early if the caster dies or is destroyed.
            int count = LegionCount();
            const float interval = 0.4f;
            for (int i = 0; i < count; i++)
            {
                if (player == null || player.IsDead()) yield break;
                var imp = SpawnFireImp(player);
                if (imp != null)
                {
                    // Flag it in its ZDO as part of the legion, with its birth time.
                    var nv = imp.GetComponent<ZNetView>();
                    // The tags are written only when the imp has a valid network view, but the imp
                    // is added to FireArmy either way.
                    if (nv != null && nv.IsValid())
                    {
                        var zdo = nv.GetZDO();
                        zdo.Set("cdv_army", 1);
                        if (ZNet.instance != null)
                            zdo.Set("cdv_army_born", (long)ZNet.instance.GetTimeSeconds());
                    }
                    FireArmy.Add(imp);
                }
                yield return new WaitForSeconds(interval);
            }
        }

        private static void CastGlacialSpike(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_fireball1", "gpower");
            var hit = new HitData();
            // Frost is the only damage type, and the spikeforce talent scales it.
            hit.m_damage.m_frost = GlacialSpikeDamage(level)
                * TalentSystem.Mult(player, "cry_spikeforce", 1.4f);
            hit.m_pushForce = 60f;
            hit.SetAttacker(player);
            // The spike flies at 40 m/s.
            var spike = LaunchProjectile(player, "staff_iceshard_projectile",
                AimDirection(player), 40f, hit);
            // LaunchProjectile can return null, so the scaling and glow apply only to a launched
            // spike.
            if (spike != null)
            {
                spike.transform.localScale *= 2f;   // the "big" ice shard
                AddProjectileGlow(spike, new Color(0.6f, 0.85f, 1f));
            }
            Effects.TryPlayAt(EyePosition(player), "fx_iceshard_launch");
        }

        private static void CastBlizzard(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_summon", "gpower");
            // The blizzard stays at this point, 8 m ahead at cast time, even if the caster moves.
            Vector3 center = player.transform.position + AimForward(player) * 8f;
            ClassiPlugin.Instance.StartCoroutine(Blizzard(player, center, level));
        }

        private static IEnumerator<WaitForSeconds> Blizzard(Player player, Vector3 center, int level)
        {
            float radius = BlizzardRadius();
            // BlizzardWaves ticks, one second apart, and each tick hits every enemy within the
            // radius of the fixed center again.
            for (int tick = 0; tick < BlizzardWaves; tick++)
            {
                if (player == null || player.IsDead()) yield break;
                DamageEnemiesAround(player, center, radius, (HitData hit) =>
                { hit.m_damage.m_frost = BlizzardTickDamage(level) * TalentSystem.Mult(player, "cry_blizzforce", 1.5f); }, 10f, new[] { "fx_iceshard_hit" });
                // The nova plays on even ticks only (0, 2, 4, …), scaled to radius over 8, so a 12
                // m radius plays it at 1.5.
                if (tick % 2 == 0)
                    Effects.TryPlayAtScaled(center, radius / 8f, 12f, "fx_fenring_icenova");
                yield return new WaitForSeconds(1f);
            }
        }

        private static void CastAbsoluteZero(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            // The multiplier is computed once before the hit, so every enemy caught gets the same
            // frost damage.
            float dmgMult = TalentSystem.Mult(player, "cry_zeroforce", 1.4f)
                * (TalentSystem.Has(player, "cry_zero") ? 1.25f : 1f);
            // The cry_zero talent doubles the push force from 120 to 240 and adds 25% damage.
            float pushForce = TalentSystem.Has(player, "cry_zero") ? 240f : 120f;
            // The returned value is used as the count of enemies hit, and it chooses which message
            // is shown below.
            int hit = DamageEnemiesAround(player, player.transform.position, AbsoluteZeroRadius,
                (HitData hitData) => { hitData.m_damage.m_frost = AbsoluteZeroDamage(level) * dmgMult; },
                pushForce, new[] { "fx_iceshard_hit" });
            // The nova scale is a fixed 1.25 and does not depend on AbsoluteZeroRadius.
            Effects.TryPlayAtScaled(player.transform.position, 1.25f, 20f, "fx_fenring_icenova");
            player.Message(MessageHud.MessageType.TopLeft,
                hit > 0 ? string.Format("Absolute Zero: {0} enemies frozen", hit)
                        : "Absolute Zero: no enemies in range");
        }

        private static void CastFrostArmor(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            // A timed frost-armour status effect.
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Brina", FrostArmorDuration());
            Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
            Effects.TryPlayAt(player.transform.position, "fx_iceshard_hit");
        }

        private static void CastWintersGrasp(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            Vector3 center = player.transform.position + AimForward(player) * 5f;
            // GraspDuration is read as a value, not called, and the same duration goes to the
            // local zone and the broadcast.
            float radius = GraspRadius();
            // The grasp-force talent makes the whole field hit harder.
            float damage = GraspTickDamage(level)
                * TalentSystem.Mult(player, "fw_graspforce", 1.5f)
                * TalentSystem.DamageMult(player, "frost");
            SanctuaryZone.CreateAt(center, radius, GraspDuration, damage, SanctuaryZone.StyleFrost);
            Network.BroadcastGround(center, radius, GraspDuration, damage, SanctuaryZone.StyleFrost);
            Effects.TryPlayAt(center, "fx_iceshard_launch");
        }

        private static void CastFimbulwinter(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_shield", "gpower");
            Vector3 c = player.transform.position;
            // The dome lasts a fixed 20 s in the mage style; as with the rune shield, it is
            // broadcast first and then built locally.
            float radius = FimbulRadius();
            // THE GREAT WINTER broadcasts like the dome and grasp.
            Network.BroadcastDome(c, radius, 20f, DomeStyleMage);
            CreateDomeAt(player, c, radius, 20f);
            // The fimbul-force talent: the opening blast hits harder.
            int got = DamageEnemiesAround(player, c, radius, (HitData hit) =>
            { hit.m_damage.m_frost = FimbulBlastDamage(level) * TalentSystem.Mult(player, "fw_fimbulforce", 1.5f); }, 100f, new[] { "fx_iceshard_hit" });
            Effects.TryPlayAtScaled(c, radius / 8f, 20f, "fx_fenring_icenova");
            player.Message(MessageHud.MessageType.TopLeft,
                got > 0 ? string.Format("Fimbulwinter: {0} enemies caught in the great winter", got)
                        : "Fimbulwinter: the great winter rises");
        }

        private static void CastChainLightning(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_lightningshot", "gpower");
            Vector3 aim = AimDirection(player);
            // The first target is the enemy nearest the caster among those within 10 m of a point
            // 8 m along the aim and those within 6 m of the caster. An enemy found by both
            // searches appears twice, which FirstOrDefault makes harmless.
            var first = EnemiesAround(player.transform.position + aim * 8f, 10f)
                .Concat(EnemiesAround(player.transform.position, 6f))
                .OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position))
                .FirstOrDefault();
            if (first == null)
            {
                player.Message(MessageHud.MessageType.TopLeft,
                    Loc.T("ui.cast.chainlightning.none", "Chain Lightning: no enemies in range"));
                return;
            }
            Effects.TryPlayAt(EyePosition(player), "vfx_lightningstaff_fire");
            Effects.TryPlayAt(first.transform.position, 6f, "sfx_thunder");

            var visited = new List<Character>();
            Character current = first;
            float damage = ChainDamage(level)
                * TalentSystem.Mult(player, "st_chainforce", 1.4f);
            // The loop runs up to jumps + 1 times, the first strike plus one per jump, and ends
            // early when no unvisited enemy is near.
            int jumps = ChainJumps();
            for (int step = 0; step <= jumps && current != null; step++)
            {
                var hit = new HitData();
                hit.m_damage.m_lightning = damage;
                // Talent bonuses are applied to each link after its decayed lightning value is
                // set.
                TalentSystem.ApplyDamageTalents(player, hit);
                hit.m_pushForce = 40f;
                hit.m_point = current.transform.position;
                hit.SetAttacker(player);
                current.Damage(hit);
                Effects.TryPlayAt(current.transform.position + Vector3.up, "vfx_lightningstaff_fire", "vfx_HitSparks");
                visited.Add(current);
                // Each jump keeps 85% of the damage: 100, 85, 72.25, about 61.4.
                damage *= 0.85f;
                Vector3 from = current.transform.position;
                // The next link is the nearest not-yet-struck enemy within 8 m of the one just
                // hit, so no enemy is struck twice in one chain.
                current = EnemiesAround(from, 8f)
                    .Where(e => !visited.Contains(e))
                    .OrderBy(e => Vector3.Distance(e.transform.position, from))
                    .FirstOrDefault();
            }
            // The reported count is every enemy struck, the first target included.
            player.Message(MessageHud.MessageType.TopLeft,
                Loc.F("ui.cast.chainlightning.hit", "Chain Lightning: {0} enemies struck", visited.Count));
        }

        private static void CastStaticField(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            Vector3 center = player.transform.position + AimForward(player) * 5f;
            float radius = FieldRadius();
            // The field-force talent: the current runs hotter.
            float damage = FieldTickDamage(level)
                * TalentSystem.Mult(player, "st_fieldforce", 1.5f)
                * TalentSystem.DamageMult(player, "lightning");
            // FieldDuration is called separately for the local zone and the broadcast.
            SanctuaryZone.CreateAt(center, radius, FieldDuration(), damage, SanctuaryZone.StyleLightning);
            Network.BroadcastGround(center, radius, FieldDuration(),
                damage, SanctuaryZone.StyleLightning);
            Effects.TryPlayAt(center, "vfx_lightningstaff_fire");
        }

        private static void CastWrathOfThor(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            Effects.TryPlayAt(player.transform.position, 8f, "sfx_thunder");
            ClassiPlugin.Instance.StartCoroutine(WrathOfThor(player, level));
        }

        private static IEnumerator<WaitForSeconds> WrathOfThor(Player player, int level)
        {
            // ThorBolts sets a fixed count. Enemies are searched within 15 m, the fallback point
            // lies within 10 m, and the bolt radius is a flat 4 m with no widening talent.
            for (int i = 0; i < ThorBolts; i++)
            {
                if (player == null || player.IsDead()) yield break;
                var enemies = EnemiesAround(player.transform.position, 15f);
                Vector3 point;
                if (enemies.Count > 0)
                    point = enemies[UnityEngine.Random.Range(0, enemies.Count)].transform.position;
                else
                {
                    Vector2 c = UnityEngine.Random.insideUnitCircle * 10f;
                    point = player.transform.position + new Vector3(c.x, 0f, c.y);
                }
                SpawnLightningBolt(player, point, ThorBoltDamage(level)
                    * TalentSystem.Mult(player, "st_wrathforce", 1.4f), 4f);
                yield return new WaitForSeconds(0.4f);
            }
        }

        private static void CastBlink(Player player, int level)
        {
            Vector3 dir = AimForward(player);
            // Flattening the aim keeps the blink horizontal; the height is settled later by the
            // ground snap.
            dir.y = 0f;
            dir.Normalize();
            float dist = BlinkDistance();

            // Stop short if terrain or a piece is ahead
            Vector3 from = player.transform.position + Vector3.up * 1.0f;
            int mask = LayerMask.GetMask("Default", "static_solid", "piece", "terrain");
            // On a hit the blink stops 1 m short of the obstacle but never under 1.5 m: a wall at
            // 4 m gives 3 m, and a wall at 2 m still gives 1.5 m.
            if (Physics.Raycast(from, dir, out RaycastHit hit, dist, mask))
                dist = Mathf.Max(1.5f, hit.distance - 1.0f);

            Effects.TryPlayAt(player.transform.position, "vfx_odin_despawn");
            Vector3 target = player.transform.position + dir * dist;
            if (ZoneSystem.instance != null)
            {
                // Only snap to ground when the ground height is close to the
                // target's own height.
                float ground = ZoneSystem.instance.GetGroundHeight(target);
                // Within 8 m the target sits 0.3 m above the ground; past that, as over a deep
                // drop, it keeps the caster's height.
                if (Mathf.Abs(ground - target.y) < 8f)
                    target.y = ground + 0.3f;
            }
            player.transform.position = target;
            // The rigidbody is moved too, so the physics body matches the new transform position.
            if (player.m_body != null) player.m_body.position = target;
            player.m_maxAirAltitude = target.y;        // no fall damage on arrival

            Effects.TryPlayAt(target, "vfx_odin_despawn");
            Effects.TryPlayAt(target, "vfx_lightningstaff_fire");
            if (TalentSystem.Has(player, "tm_slipstream"))
                PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Inno", 5f);
        }

        private static void CastStormShroud(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            // The shroud is a named timed status effect whose length comes from ShroudDuration.
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Scariche", ShroudDuration());
            Effects.TryPlayAt(player.transform.position, "vfx_lightningstaff_fire");
            Effects.TryPlayAt(player.transform.position, "fx_StaffShield_Hit");
        }

        private static void CastBallLightning(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_lightningshot", "gpower");
            // Like the other multi-step casts, the ball lightning runs as a coroutine on the
            // plugin instance.
            ClassiPlugin.Instance.StartCoroutine(BallLightning(player, level));
        }
    }
}
