/*
 * Casts class abilities and defines their effects and talent-scaled numbers. CastSpell checks the
 * request in order (slot index, raven flight, unlock, cooldown, then equipment and resource
 * outside the training hall). It then either calls Resolve at once or starts the ChannelCast
 * coroutine, which tracks progress, watches for interruption, checks equipment and resource again
 * and only then calls Resolve. Resolve is the only step that pays the resource and writes the
 * cooldown, so a failed or interrupted cast costs nothing. Cooldowns are absolute Time.time end
 * stamps kept in the shared CooldownEnd dictionary. The remaining methods are spell bodies and
 * accessors that multiply a Progression base value by talent factors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Active class abilities: per-class spell lists, cooldowns, resource costs, channelled casts and the spell effects.
    /// </summary>
    public static partial class Abilities
    {
        // ---------------- activation: per-class spell list and casting ----------------

        public static IEnumerable<string> GetUnlockedAt(Player player, int level) =>
            GetSpells(player).Where(s => s.UnlockLevel == level).Select(s => s.Name);

        /// <summary>
        /// Derives the remaining time from the stored end stamp: an end of 12.5 read at Time.time
        /// 10 gives 2.5, read at 13 gives 0 after clamping. An unknown spell name also gives 0, so
        /// it counts as ready.
        /// </summary>
        public static float GetCooldownRemaining(string spellName) =>
            CooldownEnd.TryGetValue(spellName, out float end) ? Mathf.Max(0f, end - Time.time) : 0f;

        /// <summary>
        /// Empties the whole shared table, so every spell is ready again at once.
        /// </summary>
        public static void ClearCooldowns() => CooldownEnd.Clear();

        // ---------------- cooldown snapshot for saving and restoring ----------------

        public static Dictionary<string, float> SnapshotCooldowns() => new Dictionary<string, float>(CooldownEnd);

        /// <summary>
        /// Replaces the table rather than merging into it, so spells missing from the snapshot end
        /// up with no cooldown. Values are copied as stored, and they are end stamps on the
        /// Time.time clock, not durations.
        /// </summary>
        public static void RestoreCooldowns(Dictionary<string, float> snapshot)
        {
            // Clearing runs before the null check, so passing null still wipes all current
            // cooldowns.
            CooldownEnd.Clear();
            // A null snapshot leaves the table empty.
            if (snapshot == null) return;
            foreach (var entry in snapshot)
                CooldownEnd[entry.Key] = entry.Value;
        }

        /// <summary>
        /// Inside the training hall every spell counts as unlocked; outside it, the class trial
        /// system decides.
        /// </summary>
        public static bool IsUnlocked(Player player, SpellDef spell) => TrainingHall.IsTraining(player) || ClassTrialSystem.IsAbilityUnlocked(player, spell);

        /// <summary>
        /// Entry point for a cast from a spell slot. Each failed check posts a message and returns
        /// before anything is spent or any cooldown starts. Paying and starting the cooldown happen
        /// only in Resolve.
        /// </summary>
        public static void CastSpell(Player player, int index)
        {
            var spells = GetSpells(player);
            // An index outside the class spell list is ignored without any message.
            if (index < 0 || index >= spells.Length) return;
            SpellDef spell = spells[index];
            // while flying in raven form, only the raven form spell itself can be cast
            if (ShapeshiftSystem.IsFlying(player) && spell.RawName != DruidRavenForm.RawName)
            {
                ShapeshiftSystem.NotifyRavenCombatBlocked(player);
                return;
            }
            // The level is fixed here and passed on unchanged, so a channelled spell uses the
            // level from the moment it started. In training it uses the hall's preview level
            // instead of the class level.
            int level = TrainingHall.IsTraining(player) ? TrainingHall.PreviewCastLevel(player, spell) : ClassSystem.GetLevel(player);
            // The unlock check comes before the cooldown check, so a locked spell always shows its
            // unlock requirement, never a cooldown.
            if (!IsUnlocked(player, spell))
            {
                player.Message(MessageHud.MessageType.TopLeft, $"{spell.Name}: {ClassTrialSystem.UnlockRequirement(player, spell)}");
                return;
            }
            // The lookup uses RawName, the same key Resolve writes, while the messages show the
            // display Name.
            float remaining = GetCooldownRemaining(spell.RawName);
            if (remaining > 0f)
            {
                // The "0" format prints whole seconds, so 2.4 s remaining is shown as "2".
                player.Message(MessageHud.MessageType.TopLeft, Loc.F("ui.cast.cooldown", "{0} on cooldown ({1}s)", spell.Name, remaining.ToString("0")));
                return;
            }
            // In the training hall, equipment and resource checks are skipped entirely, matching
            // Resolve, which also skips paying there.
            if (!TrainingHall.IsTraining(player))
            {
                if (!MagicProgression.CanCastWithEquipment(player, spell, out var armorBlock))
                {
                    player.Message(MessageHud.MessageType.TopLeft, armorBlock);
                    return;
                }
                var resource = ResourceFor(player, spell);
                // At this point the cost is only checked against the pool; nothing is taken until
                // Resolve.
                float cost = ResourceCostOf(player, spell);
                if (!MagicProgression.HasResource(player, resource, cost))
                {
                    player.Message(MessageHud.MessageType.TopLeft, "Not enough " + MagicProgression.ResourceName(resource));
                    return;
                }
            }
            // Any positive CastTime goes through the channel; zero or negative resolves in the
            // same frame.
            if (spell.CastTime > 0f)
            {
                // IsChanneling is a single static flag, so only one channel can run at a time.
                // Instant spells skip this check and can still be cast during a channel.
                if (IsChanneling)
                {
                    player.Message(MessageHud.MessageType.TopLeft, Loc.F("ui.cast.alreadycasting", "Already casting {0}...", ChannelSpellName));
                    return;
                }
                // The coroutine runs on the plugin's MonoBehaviour instance, since a static class
                // cannot start coroutines itself.
                ClassiPlugin.Instance.StartCoroutine(ChannelCast(player, spell, level));
            }
            else
            {
                // Instant casts resolve with no second check, because the checks above ran in this
                // same call.
                Resolve(player, spell, level);
            }
        }

        /// <summary>Resource a spell draws on; in the training hall it follows the trained class and branch.</summary>
        public static AbilityResource ResourceFor(Player player, SpellDef spell)
        {
            // In the hall, the resource follows the class and branch currently being trained, not
            // the player's own.
            if (TrainingHall.IsTraining(player))
                return MagicProgression.ResourceFor(TrainingHall.CurrentClass, TrainingHall.CurrentBranch);
            return MagicProgression.ResourceFor(player);
        }

        /// <summary>Talent-adjusted resource cost of a spell.</summary>
        public static float ResourceCostOf(Player player, SpellDef spell)
        {
            // Special case: Challenge costs nothing once the player has the blw_capstone talent,
            // and the multipliers below are skipped.
            if (spell.RawName == "Challenge" && TalentSystem.Has(player, "blw_capstone")) return 0f;
            // The base comes from StaminaCost whatever the resource is. For example, a cost of 20
            // with a talent multiplier of 0.9 and an ascendant multiplier of 1 costs 18.
            return spell.StaminaCost * TalentSystem.StaminaCostMultiplier(player) * AscendantStaminaMultiplier(player, spell);
        }

        /// <summary>Finishes a cast: pays the resource and fires the spell. Reached immediately for instant casts or after the cast time for channelled spells.</summary>
        private static void Resolve(Player player, SpellDef spell, int level)
        {
            // Training casts never take any resource but still get a cooldown below.
            if (!TrainingHall.IsTraining(player))
            {
                var resource = ResourceFor(player, spell);
                MagicProgression.UseResource(player, resource, ResourceCostOf(player, spell));
            }
            // The flat reduction is subtracted before the multiplier is applied: a 10 s cooldown
            // minus 2, times 0.9, gives 7.2 s.
            float cd = (spell.Cooldown - TalentSystem.FlatCooldownReduction(player, spell.RawName)) * TalentSystem.CooldownMultiplier(player);
            // The cooldown is floored at one second, so a result of 0.4 or below zero still locks
            // the spell for 1 s.
            CooldownEnd[spell.RawName] = Time.time + Mathf.Max(1f, cd);
            // The cast action runs after the cooldown is written, so a spell that refunds its own
            // cooldown (Execute's killing blow) keeps the refund.
            spell.CastAction(player, level);
        }

        /// <summary>Whether an ability is being channelled right now (for the cast bar).</summary>
        public static bool IsChanneling { get; private set; }

        /// <summary>0..1 progress of the current channel (for the cast bar).</summary>
        public static float ChannelProgress { get; private set; }

        /// <summary>Name of the spell being channelled (for the cast bar).</summary>
        public static string ChannelSpellName { get; private set; }

        /// <summary>Channels a spell's CastTime: plays the cast animation and fires the spell unless it's interrupted (taking
        /// damage, moving, staggering, or dying), in which case it fails — cooldown not applied, the resource not spent.</summary>
        private static IEnumerator ChannelCast(Player player, SpellDef spell, int level)
        {
            // Sets the state the cast bar reads. It is reset in the finally block below, while
            // ChannelSpellName keeps the last name.
            IsChanneling = true;
            ChannelSpellName = spell.Name;
            ChannelProgress = 0f;
            bool interrupted = false;
            // The lambda captures the local flag, so a hit during the channel marks it
            // interrupted. Zero-damage hits are ignored.
            Action<float, Character> onDamaged = (damage, attacker) => { if (damage > 0f) interrupted = true; };
            Effects.TryCastAnimation(player, "gpower");
            // The start position is the reference point for the 0.4-unit movement tolerance
            // checked every frame.
            Vector3 startPos = player.transform.position;
            // The handler is added before the loop and removed in finally, so it lives no longer
            // than this channel.
            player.m_onDamaged += onDamaged;
            try
            {
                float elapsed = 0f;
                while (elapsed < spell.CastTime)
                {
                    // The checks are re-run every frame. The null check comes first so the later
                    // calls never run on a missing player. Damage flagged by the handler does not
                    // break the loop early; it is acted on after the channel time runs out.
                    if (player == null || player.IsDead() || player.IsStaggering() || Vector3.Distance(player.transform.position, startPos) > 0.4f)
                    {
                        interrupted = true;
                        break;
                    }
                    elapsed += Time.deltaTime;
                    // Progress is elapsed over CastTime. On the last frame elapsed can pass
                    // CastTime, so the value can go slightly past 1 just before the loop ends.
                    ChannelProgress = elapsed / spell.CastTime;
                    yield return null;
                }
            }
            finally
            {
                // Runs whether the loop completes or breaks, so the damage handler is removed and
                // the cast bar flag cleared on both paths.
                if (player != null) player.m_onDamaged -= onDamaged;
                IsChanneling = false;
            }
            // Returning here skips Resolve, so no resource is paid and no cooldown is written; the
            // spell can be retried at once.
            if (interrupted)
            {
                // No interrupt message is shown for a missing or dead player.
                if (player != null && !player.IsDead())
                    player.Message(MessageHud.MessageType.Center, Loc.F("ui.cast.interrupted", "{0} interrupted!", spell.Name));
                yield break;
            }
            // re-check before resolving: equipment and resource may have changed while channelling
            if (!TrainingHall.IsTraining(player))
            {
                if (!MagicProgression.CanCastWithEquipment(player, spell, out var armorBlock))
                {
                    player.Message(MessageHud.MessageType.TopLeft, armorBlock);
                    yield break;
                }
                var resource = ResourceFor(player, spell);
                if (!MagicProgression.HasResource(player, resource, ResourceCostOf(player, spell)))
                {
                    player.Message(MessageHud.MessageType.TopLeft, "Not enough " + MagicProgression.ResourceName(resource));
                    yield break;
                }
            }
            // Same Resolve as instant casts, using the level captured when the cast began.
            Resolve(player, spell, level);
        }

        // ---------------- spell effects ----------------

        // launches a fireball projectile
        private static void CastFireball(Player player, int level)
        {
            Effects.TryCastAnimation(player, "throw_bomb", "throw", "spear_throw", "staff_fireball0", "gpower");
            var hit = new HitData();
            // Fire damage is the level-scaled base times the dst_burn talent factor. Push force
            // and attacker are set on the same HitData passed to the projectile.
            hit.m_damage.m_fire = FireballDamage(level) * TalentSystem.Mult(player, "dst_burn", 1.2f);
            hit.m_pushForce = 40f;
            hit.SetAttacker(player);
            LaunchProjectile(player, "Imp_fireball_projectile", AimDirection(player), 25f, hit);
            Effects.TryPlayAt(EyePosition(player), "sfx_imp_fireball_launch");
        }

        // frost damage to every enemy around the caster
        private static void CastFrostNova(Player player, int level)
        {
            float radius = FrostNovaRadius();
            Effects.TryCastAnimation(player, "gpower");
            // DamageEnemiesAround applies the damage lambda to each enemy within the radius and
            // returns how many were hit, which selects between the two messages below.
            int hits = DamageEnemiesAround(player, player.transform.position, radius,
                hit => hit.m_damage.m_frost = FrostNovaDamage(level) * TalentSystem.Mult(player, "mg_frostbite", 1.4f),
                80f, "fx_iceshard_hit");
            // The visual scales with the radius relative to 8: an 8 m nova plays at 1, a 12 m nova
            // at 1.5.
            Effects.TryPlayAtScaled(player.transform.position, radius / 8f, 15f, "fx_fenring_icenova");
            player.Message(MessageHud.MessageType.TopLeft, hits > 0
                ? $"Frost Nova ({radius:0} m): {hits} enemies hit"
                : $"Frost Nova ({radius:0} m): no enemies in range");
        }

        // fan of ice shard projectiles (five, or seven with the talent)
        private static void CastIceShards(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_fireball1", "gpower");
            Vector3 aim = AimDirection(player);
            // Any count other than 7 gives the five-shard fan: 10° steps spanning ±20°. Seven
            // shards span ±30°.
            float[] angles = IceShardCount() == 7
                ? new[] { -30f, -20f, -10f, 0f, 10f, 20f, 30f }
                : new[] { -20f, -10f, 0f, 10f, 20f };
            foreach (float angle in angles)
            {
                // Each shard direction is the aim turned about the world up axis, so the fan
                // spreads horizontally around the aim.
                Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * aim;
                var hit = new HitData();
                hit.m_damage.m_frost = IceShardDamage(level) * TalentSystem.Mult(player, "dst_shards", 1.2f);
                hit.m_pushForce = 20f;
                hit.SetAttacker(player);
                LaunchProjectile(player, "staff_iceshard_projectile", dir, 30f, hit);
            }
            Effects.TryPlayAt(EyePosition(player), "fx_iceshard_launch");
        }

        private static void CastLightningBolt(Player player, int level)
        {
            Effects.TryCastAnimation(player, "staff_lightningshot", "gpower");
            var hit = new HitData();
            hit.m_damage.m_lightning = LightningBoltDamage(level) * TalentSystem.Mult(player, "mage_stormlance", 1.3f)
                * TalentSystem.Mult(player, "dst_boltmastery", 1.2f);
            hit.m_pushForce = 60f;
            hit.SetAttacker(player);
            LaunchProjectile(player, "staff_lightning_projectile", AimDirection(player), 35f, hit);
            Effects.TryPlayAt(EyePosition(player), "vfx_lightningstaff_fire");
        }

        // fireballs launched in a ring around the caster; the cauterize talent heals first
        private static void CastRingOfFire(Player player, int level)
        {
            Effects.TryCastAnimation(player, "gpower");
            // The heal before the ring scales with the talent rank: rank 2 heals twice the
            // level-scaled base of 4.
            int cauterize = TalentSystem.Rank(player, "pyr_cauterize");
            if (cauterize > 0)
            {
                player.Heal(Progression.Heal(4f, level) * cauterize, true);
                Effects.TryPlayAt(player.transform.position, "vfx_Potion_health_medium");
            }
            int count = RingCount();
            Vector3 forward = AimForward(player);
            for (int i = 0; i < count; i++)
            {
                // Fireballs are spaced evenly starting from the aim direction: a count of 8 gives
                // 45° steps, covering the full circle.
                Vector3 dir = Quaternion.AngleAxis(i * 360f / count, Vector3.up) * forward;
                var hit = new HitData();
                hit.m_damage.m_fire = RingFireDamage(level) * TalentSystem.Mult(player, "mage_blazing", 1.32f);
                hit.m_pushForce = 40f;
                hit.SetAttacker(player);
                LaunchProjectile(player, "Imp_fireball_projectile", dir, 20f, hit);
            }
            Effects.TryPlayAt(player.transform.position, "sfx_imp_fireball_launch");
        }

        // ---------------- talent-scaled values ----------------

        private static int AdjRampageDamage(int lvl)
        {
            // Same pattern as the Adj methods below: level-scaled base, times one or more talent
            // factors, times the damage-type multiplier, rounded to an int.
            return Mathf.RoundToInt(RampageDamage(lvl) * TalentSystem.Mult(LP, "ra_rampforce", 1.4f)
                * TalentSystem.DamageMult(LP, "slash"));
        }

        private static int SpearVolleyDamage(int lvl) => Progression.DmgInt(12, lvl);

        /// <summary>
        /// Each rank of la_volleycount adds one spear: rank 2 gives 7.
        /// </summary>
        private static int SpearVolleyCount() => 5 + TalentSystem.Rank(LP, "la_volleycount");

        private static int AdjSpearVolleyDamage(int lvl)
        {
            return Mathf.RoundToInt(SpearVolleyDamage(lvl) * TalentSystem.Mult(LP, "la_volleyforce", 1.5f)
                * TalentSystem.DamageMult(LP, "pierce"));
        }

        private static int ImpaleDamage(int lvl) => Progression.DmgInt(22, lvl);

        private static int AdjImpaleDamage(int lvl)
        {
            return Mathf.RoundToInt(ImpaleDamage(lvl) * TalentSystem.Mult(LP, "la_impaleforce", 1.5f)
                * TalentSystem.DamageMult(LP, "pierce"));
        }

        private static int SpearStormDamage(int lvl) => Progression.DmgInt(16, lvl);

        /// <summary>
        /// A yes-or-no talent, so the count is either 10 or 14.
        /// </summary>
        private static int SpearStormCount() => 10 + (TalentSystem.Has(LP, "la_stormcount") ? 4 : 0);

        private static float SpearStormRadius() => 6f + TalentSystem.Rank(LP, "la_stormwide");

        private static int AdjSpearStormDamage(int lvl)
        {
            return Mathf.RoundToInt(SpearStormDamage(lvl) * TalentSystem.Mult(LP, "la_stormforce", 1.4f)
                * TalentSystem.DamageMult(LP, "pierce"));
        }

        private static int PounceDamage(int lvl) => Progression.DmgInt(18, lvl);

        /// <summary>
        /// Each rank adds 2 m: rank 3 gives 14 m.
        /// </summary>
        private static float PounceRange() => 8f + 2f * TalentSystem.Rank(LP, "wh_pouncerange");

        private static int AdjPounceDamage(int lvl)
        {
            return Mathf.RoundToInt(PounceDamage(lvl) * TalentSystem.Mult(LP, "wh_pounceforce", 1.4f)
                * TalentSystem.DamageMult(LP, "pierce"));
        }

        private static int RapidThrowDamage(int lvl) => Progression.DmgInt(11, lvl);

        private static int RapidThrowCount() => 4 + TalentSystem.Rank(LP, "wh_rapidcount");

        private static int AdjRapidThrowDamage(int lvl)
        {
            return Mathf.RoundToInt(RapidThrowDamage(lvl) * TalentSystem.Mult(LP, "wh_rapidforce", 1.5f)
                * TalentSystem.DamageMult(LP, "pierce"));
        }

        /// <summary>
        /// Base 25 percent plus 5 per rank: rank 2 gives 35.
        /// </summary>
        private static int WildHuntPercent() => 25 + 5 * TalentSystem.Rank(LP, "wh_huntforce");

        private static float WildHuntDuration() => 15f + 3f * TalentSystem.Rank(LP, "wh_huntlong");

        // ---------------- drain, ooze and toxic cloud ----------------

        private static float DrainRadius()
            => 6f + TalentSystem.Rank(LP, "rea_drainwide") + (TalentSystem.Has(LP, "rea_notable") ? 2f : 0f);

        /// <summary>
        /// Combines sp_drainforce with the spirit damage-type multiplier.
        /// </summary>
        private static int AdjDrainDamage(int lvl)
        {
            return Mathf.RoundToInt(DrainDamage(lvl) * TalentSystem.Mult(LP, "sp_drainforce", 1.3f)
                * TalentSystem.DamageMult(LP, "spirit"));
        }

        /// <summary>
        /// Both heal talents multiply together, so holding both stacks multiplicatively.
        /// </summary>
        private static int AdjDrainHeal(int lvl)
        {
            return Mathf.RoundToInt(DrainHeal(lvl) * TalentSystem.Mult(LP, "sp_drainheal", 1.45f)
                * TalentSystem.Mult(LP, "rea_drainheal", 1.45f));
        }

        private static int AdjOozeDamage(int lvl)
        {
            return Mathf.RoundToInt(OozeDamage(lvl) * TalentSystem.Mult(LP, "pl_bombforce", 1.2f)
                * TalentSystem.Mult(LP, "bli_bombforce", 1.4f) * TalentSystem.DamageMult(LP, "poison"));
        }

        /// <summary>
        /// Six waves plus one per rank, plus one more with pes_notable: rank 2 with the notable
        /// gives 9.
        /// </summary>
        private static int ToxicWaves() => 6 + TalentSystem.Rank(LP, "pes_cloudwaves")
            + (TalentSystem.Has(LP, "pes_notable") ? 1 : 0);

        private static float ToxicRadius() => 6f + TalentSystem.Rank(LP, "pes_cloudwide");

        private static int AdjToxicTick(int lvl)
        {
            return Mathf.RoundToInt(ToxicTickDamage(lvl) * TalentSystem.Mult(LP, "pes_cloudforce", 1.4f)
                * TalentSystem.Mult(LP, "bli_cloudforce", 1.4f) * TalentSystem.DamageMult(LP, "poison"));
        }

        private static int AdjSpectralDamage(int lvl)
        {
            return Mathf.RoundToInt(SpectralDamage(lvl) * TalentSystem.Mult(LP, "rea_waveforce", 1.4f)
                * TalentSystem.Mult(LP, "ban_waveforce", 1.4f) * TalentSystem.DamageMult(LP, "spirit"));
        }

        private static float SpectralWaveRadius() => 8f + TalentSystem.Rank(LP, "ban_wavewide");

        /// <summary>
        /// Any one of the three bonelong talents adds the same 10 s; holding more than one does not
        /// add more, so the value is 20 or 30.
        /// </summary>
        private static float BoneArmorDuration() => 20f + (
            (TalentSystem.Has(LP, "rea_bonelong") || TalentSystem.Has(LP, "bl_bonelong")
                || TalentSystem.Has(LP, "dk_bonelong")) ? 10f : 0f);

        // ---------------- putrid rain / plague nova ----------------

        private static int PutridBombs() => 8 + TalentSystem.Rank(LP, "bli_rainbombs");

        /// <summary>
        /// Reuses the OozeDamage base, with its own pair of rain talents plus the poison
        /// multiplier.
        /// </summary>
        private static int AdjPutridDamage(int lvl)
        {
            return Mathf.RoundToInt(OozeDamage(lvl) * TalentSystem.Mult(LP, "pes_rainforce", 1.5f)
                * TalentSystem.Mult(LP, "bli_rainforce", 1.4f) * TalentSystem.DamageMult(LP, "poison"));
        }

        private static int PlagueNovaDamage(int lvl) => Progression.DmgInt(16, lvl);

        private static float PlagueNovaRadius() => 6f + TalentSystem.Rank(LP, "pes_novawide");

        private static int AdjPlagueNovaDamage(int lvl)
        {
            return Mathf.RoundToInt(PlagueNovaDamage(lvl) * TalentSystem.Mult(LP, "pes_novaforce", 1.5f)
                * TalentSystem.DamageMult(LP, "poison"));
        }

        // ---------------- pandemic ----------------

        private static float PandemicTickDamage(int lvl) => Progression.Dmg(6f, lvl);

        private static float PandemicRadius() => 8f + TalentSystem.Rank(LP, "pes_panwide");

        private static float PandemicDuration() => 12f + (TalentSystem.Has(LP, "pes_panlong") ? 5f : 0f);

        private static int AdjPandemicTick(int lvl)
        {
            return Mathf.RoundToInt(PandemicTickDamage(lvl) * TalentSystem.Mult(LP, "pes_panforce", 1.4f)
                * TalentSystem.DamageMult(LP, "poison"));
        }

        // ---------------- plague bolt / corrode ----------------

        private static int PlagueBoltDamage(int lvl) => Progression.DmgInt(18, lvl);

        /// <summary>
        /// Starts at 1 and rises one per bli_boltpierce rank.
        /// </summary>
        private static int PlagueBoltPierce() => 1 + TalentSystem.Rank(LP, "bli_boltpierce");

        private static int AdjPlagueBoltDamage(int lvl)
        {
            return Mathf.RoundToInt(PlagueBoltDamage(lvl) * TalentSystem.Mult(LP, "bli_boltforce", 1.4f)
                * TalentSystem.DamageMult(LP, "poison"));
        }

        private static float CorrodeTickDamage(int lvl) => Progression.Dmg(6f, lvl);

        /// <summary>
        /// Each rank adds 2 s: rank 1 gives 7 s.
        /// </summary>
        private static float CorrodeDuration() => 5f + 2f * TalentSystem.Rank(LP, "bli_corrodelong");

        private static int AdjCorrodeDamage(int lvl)
        {
            // Returns a total rather than a per-tick value: tick damage times duration in seconds,
            // scaled by the force talent, by 1.3 with bli_venomlord, and by the poison multiplier.
            return Mathf.RoundToInt(CorrodeTickDamage(lvl) * CorrodeDuration() * TalentSystem.Mult(LP, "bli_corrodeforce", 1.5f)
                * (TalentSystem.Has(LP, "bli_venomlord") ? 1.3f : 1f) * TalentSystem.DamageMult(LP, "poison"));
        }

        // ---------------- soul rip / death coil / wail ----------------

        private static int SoulRipDamage(int lvl) => Progression.DmgInt(18, lvl);

        /// <summary>
        /// Each rank adds 20 percent to the level-scaled heal of 8: rank 3 gives 1.6 times the
        /// base.
        /// </summary>
        private static int SoulRipHeal(int lvl)
            => Mathf.RoundToInt(Progression.Heal(8f, lvl) * (1f + 0.2f * TalentSystem.Rank(LP, "rea_ripheal")));

        private static int AdjSoulRipDamage(int lvl)
        {
            return Mathf.RoundToInt(SoulRipDamage(lvl) * TalentSystem.Mult(LP, "rea_ripforce", 1.5f)
                * TalentSystem.DamageMult(LP, "spirit"));
        }

        private static int DeathCoilDamage(int lvl) => Progression.DmgInt(24, lvl);

        private static float DeathCoilRadius() => 8f;

        private static int AdjDeathCoilDamage(int lvl)
        {
            return Mathf.RoundToInt(DeathCoilDamage(lvl) * TalentSystem.Mult(LP, "rea_coilforce", 1.4f)
                * TalentSystem.DamageMult(LP, "spirit"));
        }

        private static int WailDamage(int lvl) => Progression.DmgInt(14, lvl);

        private static float WailRadius() => 8f;

        private static int AdjWailDamage(int lvl)
            => Mathf.RoundToInt(WailDamage(lvl) * TalentSystem.Mult(LP, "ban_wailforce", 1.5f)
                * TalentSystem.DamageMult(LP, "spirit"));

        // ---------------- spirit nova ----------------

        private static int SpiritNovaDamage(int lvl) => Progression.DmgInt(16, lvl);

        private static float SpiritNovaRadius() => 6f + TalentSystem.Rank(LP, "ban_novawide");

        private static int AdjSpiritNovaDamage(int lvl)
        {
            return Mathf.RoundToInt(SpiritNovaDamage(lvl) * TalentSystem.Mult(LP, "ban_novaforce", 1.5f)
                * TalentSystem.DamageMult(LP, "spirit"));
        }

        // ---------------- spectral storm ----------------

        private static int SpectralStormDamage(int lvl) => Progression.DmgInt(15, lvl);

        private static int SpectralStormCount() => 10 + (TalentSystem.Has(LP, "ban_stormcount") ? 4 : 0);

        private static float SpectralStormRadius() => 6f + TalentSystem.Rank(LP, "ban_stormwide");

        private static int AdjSpectralStormDamage(int lvl)
        {
            return Mathf.RoundToInt(SpectralStormDamage(lvl) * TalentSystem.Mult(LP, "ban_stormforce", 1.4f)
                * TalentSystem.DamageMult(LP, "spirit"));
        }

        // ---------------- minions ----------------

        private static int ArmyCount() => 4 + TalentSystem.Rank(LP, "bl_endless");

        // pact, horde, bone storm and death pact (and their talent accessors)
        private static float PactDuration() => 15f;

        /// <summary>
        /// Base 20 percent plus 5 per dk_pactfury rank.
        /// </summary>
        private static int PactBonusPercent() => 20 + 5 * TalentSystem.Rank(LP, "dk_pactfury");

        private static int RaiseHordeCount() => 3 + TalentSystem.Rank(LP, "bl_hordeforce");

        private static int BoneStormDamage(int lvl) => Progression.DmgInt(12, lvl);

        /// <summary>
        /// The wave count is fixed at 5; no talent changes it.
        /// </summary>
        private static int BoneStormWaves() => 5;

        private static float BoneStormRadius() => 6f + TalentSystem.Rank(LP, "bl_stormwide");

        /// <summary>
        /// Scaled only by bl_stormforce, with no damage-type multiplier.
        /// </summary>
        private static int AdjBoneStormDamage(int lvl)
            => Mathf.RoundToInt(BoneStormDamage(lvl) * TalentSystem.Mult(LP, "bl_stormforce", 1.4f));

        private static int DeathPactDamage(int lvl) => Progression.DmgInt(22, lvl);

        private static float DeathPactRadius() => 8f + TalentSystem.Rank(LP, "dk_pactwide");

        private static int AdjDeathPactDamage(int lvl)
        {
            return Mathf.RoundToInt(DeathPactDamage(lvl) * TalentSystem.Mult(LP, "dk_pactforce", 1.4f)
                * TalentSystem.DamageMult(LP, "spirit"));
        }

        // bone minion multiplier from the minion talents of both branches
        private static float NecroBoneMinionMult(Player player)
            => (1f + 0.05f * TalentSystem.Rank(player, "bn_mastery")
                + (TalentSystem.Has(player, "bn_notable") ? 0.1f : 0f))
               * (1f + 0.03f * TalentSystem.Rank(player, "bl_command")
                + 0.03f * TalentSystem.Rank(player, "bl_might")
                + (TalentSystem.Has(player, "bl_notable") ? 0.1f : 0f))
               * (TalentSystem.Has(player, "bl_capstone") ? 1.2f : 1f)
               * (1f + 0.03f * TalentSystem.Rank(player, "dk_might") + 0.04f * TalentSystem.Rank(player, "dk_elite")
                + (TalentSystem.Has(player, "dk_notable") ? 0.1f : 0f))
               * (TalentSystem.Has(player, "dk_capstone") ? 1.2f : 1f);

        // ---------------- wolf and bear forms ----------------

        // form multipliers from the shapeshifting talents
        private static float WolfMult() => (1f + 0.04f * TalentSystem.Rank(LP, "ws_wild"))
                                           * (TalentSystem.Has(LP, "ws_notable") ? 1.1f : 1f)
                                           * (TalentSystem.Has(LP, "ww_notable") ? 1.1f : 1f)
                                           * (TalentSystem.Has(LP, "ww_capstone") ? 1.2f : 1f);

        /// <summary>
        /// Shares ws_wild and ws_notable with WolfMult and differs only in the two bear talents.
        /// With ws_wild rank 5, both notables and the capstone, the result is 1.2 × 1.1 × 1.1 × 1.2
        /// ≈ 1.74.
        /// </summary>
        private static float BearMult() => (1f + 0.04f * TalentSystem.Rank(LP, "ws_wild"))
                                           * (TalentSystem.Has(LP, "ws_notable") ? 1.1f : 1f)
                                           * (TalentSystem.Has(LP, "wb_notable") ? 1.1f : 1f)
                                           * (TalentSystem.Has(LP, "wb_capstone") ? 1.2f : 1f);

        private static int SavagePounceDamage(int lvl) => Progression.DmgInt(20, lvl);

        private static float SavagePounceRange() => 6f + 2f * TalentSystem.Rank(LP, "ww_pouncefar");

        /// <summary>
        /// The wolf-form multiplier applies on top of the pounce force talent.
        /// </summary>
        private static int AdjSavagePounceDamage(int lvl)
            => Mathf.RoundToInt(SavagePounceDamage(lvl) * WolfMult() * TalentSystem.Mult(LP, "ww_pounceforce", 1.5f));

        private static int SavageRendHit(int lvl) => Progression.DmgInt(16, lvl);

        private static int AdjSavageRendHit(int lvl)
            => Mathf.RoundToInt(SavageRendHit(lvl) * WolfMult() * TalentSystem.Mult(LP, "ww_rendforce", 1.5f));

        private static float RendTickDamage(int lvl) => Progression.Dmg(6f, lvl);

        /// <summary>
        /// Four ticks plus one per ww_rendlong rank.
        /// </summary>
        private static int RendTicks() => 4 + TalentSystem.Rank(LP, "ww_rendlong");

        /// <summary>
        /// Ticks use the same ww_rendforce talent as the opening hit, so that talent scales both
        /// parts of the rend.
        /// </summary>
        private static int AdjRendTick(int lvl)
            => Mathf.RoundToInt(RendTickDamage(lvl) * WolfMult() * TalentSystem.Mult(LP, "ww_rendforce", 1.5f));

        private static int BloodMoonAttack()
            => 15 + 5 * TalentSystem.Rank(LP, "ww_moonforce");

        private static float BloodMoonDuration() => 15f + 3f * TalentSystem.Rank(LP, "ww_moonlong");

        private static int MaulDamage(int lvl) => Progression.DmgInt(24, lvl);

        /// <summary>
        /// Base 4 m plus one per wb_maulwide rank.
        /// </summary>
        private static float MaulRadius() => 4f + TalentSystem.Rank(LP, "wb_maulwide");

        private static int AdjMaulDamage(int lvl)
            => Mathf.RoundToInt(MaulDamage(lvl) * BearMult() * TalentSystem.Mult(LP, "wb_maulforce", 1.5f));

        private static int RoarDamage(int lvl) => Progression.DmgInt(14, lvl);

        private static float RoarRadius() => 6f + TalentSystem.Rank(LP, "wb_roarwide");

        private static int AdjRoarDamage(int lvl)
            => Mathf.RoundToInt(RoarDamage(lvl) * BearMult() * TalentSystem.Mult(LP, "wb_roarforce", 1.5f));

        private static int FeralChargeDamage(int lvl) => Progression.DmgInt(26, lvl);

        private static float FeralChargeRange() => 10f + 2f * TalentSystem.Rank(LP, "wb_rampfar");

        private static int AdjFeralChargeDamage(int lvl)
            => Mathf.RoundToInt(FeralChargeDamage(lvl) * BearMult() * TalentSystem.Mult(LP, "wb_rampforce", 1.4f));

        // ---------------- buffs (war song / nature's fury) ----------------

        private static float BuffDurationMult() => 1f
            + 0.05f * TalentSystem.Rank(LP, "wd_wisdom") + 0.03f * TalentSystem.Rank(LP, "sk_voice")
            + (TalentSystem.Has(LP, "wd_notable") ? 0.15f : 0f) + (TalentSystem.Has(LP, "sk_notable") ? 0.1f : 0f);

        /// <summary>
        /// A flat bonus of 0 to 45, added to both the Nature's Fury and War Song attack values
        /// below.
        /// </summary>
        private static int WardenBuffBonus() => (TalentSystem.Has(LP, "wd_notable") ? 15 : 0)
            + (TalentSystem.Has(LP, "sk_notable") ? 10 : 0)
            + (TalentSystem.Has(LP, "sk_capstone") ? 20 : 0);

        /// <summary>
        /// Base 15, plus 3 per sk_furyforce rank, plus the flat warden bonus.
        /// </summary>
        private static int NatureFuryAttack() => 15 + 3 * TalentSystem.Rank(LP, "sk_furyforce") + WardenBuffBonus();

        /// <summary>
        /// Built on the shared blessing radius, so changes there also move this radius.
        /// </summary>
        private static float WarSongRadius() => BlessingRadius() + TalentSystem.Rank(LP, "sk_warwide");

        private static int WarSongAttack() => 10 + 2 * TalentSystem.Rank(LP, "sk_warforce") + WardenBuffBonus();

        private static int WarSongArmor() => 15 + 3 * TalentSystem.Rank(LP, "sk_warforce");

        /// <summary>
        /// The 8 s from sk_warlong is added before the duration multiplier: with a multiplier of
        /// 1.25, the result is 25 s without the talent or 35 s with it.
        /// </summary>
        private static float WarSongDuration() => (20f + (TalentSystem.Has(LP, "sk_warlong") ? 8f : 0f))
            * BuffDurationMult();

        // ---------------- wolf companions ----------------

        // companion cap: two, raised by the companion talents
        private static int MaxCompanions()
        {
            // With no player the cap falls back to the base of two.
            Player p = LP;
            if (p == null) return 2;
            // The notable, each wolfcount rank and the capstone each add one: notable, rank 2 and
            // capstone give 6.
            return 2 + (TalentSystem.Has(p, "bm_notable") ? 1 : 0)
                 + TalentSystem.Rank(p, "bm_wolfcount")
                 + (TalentSystem.Has(p, "bm_capstone") ? 1 : 0);
        }

        // companion damage multiplier from the companion talents
        private static float CompanionBaseDmgMult(Player p)
        {
            // The additive talents are summed first, then the capstone scales that sum by 1.2:
            // kinship 2 and might 1 give 1.12, and with the capstone 1.344.
            return (1f + 0.04f * TalentSystem.Rank(p, "bm_kinship")
                       + 0.04f * TalentSystem.Rank(p, "bm_might")
                       + (TalentSystem.Has(p, "bm_notable") ? 0.1f : 0f))
                 * (TalentSystem.Has(p, "bm_capstone") ? 1.2f : 1f);
        }

        /// <summary>
        /// Each bm_beasthp rank adds 10 percent companion health.
        /// </summary>
        private static float CompanionHpMult(Player p) => 1f + 0.1f * TalentSystem.Rank(p, "bm_beasthp");

        private static int WildPackCount() => 3 + TalentSystem.Rank(LP, "bm_callcount");

        // ---------------- tranquility / barkward ----------------

        private static int TranquilityBurst(int lvl) => Progression.HealInt(20, lvl);

        private static float TranquilityRadius() => BlessingRadius();

        /// <summary>
        /// Base 8 s, scaled by the shared buff duration multiplier.
        /// </summary>
        private static float TranquilityDuration() => 8f * BuffDurationMult();

        private static int AdjTranquilityBurst(int lvl)
            => Mathf.RoundToInt(TranquilityBurst(lvl) * (1f + 0.1f * TalentSystem.Rank(LP, "lif_tranforce"))
                * TalentSystem.HealMult(LP));

        /// <summary>
        /// The tick is clamped to at least 1, so it always heals something even at low levels or
        /// multipliers.
        /// </summary>
        private static int AdjTranquilityTick(int lvl)
            => Mathf.Max(1, Mathf.RoundToInt(Progression.Heal(6f, lvl) * (1f + 0.1f * TalentSystem.Rank(LP, "lif_tranforce"))
                * TalentSystem.HealMult(LP)));

        /// <summary>
        /// Built on the blessing radius plus one metre per gk_barkwide rank.
        /// </summary>
        private static float BarkwardRadius() => BlessingRadius() + TalentSystem.Rank(LP, "gk_barkwide");

        private static int BarkwardArmor() => 20 + 5 * TalentSystem.Rank(LP, "gk_barkforce");

        /// <summary>
        /// 20 s times BuffDurationMult: wd_wisdom rank 2 with wd_notable gives 1.25, so 25 s.
        /// </summary>
        private static float BarkwardDuration() => 20f * BuffDurationMult();
    }
}
