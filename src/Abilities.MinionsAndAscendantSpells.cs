/*
 * Tracks the player's summoned creatures in per-kind static lists and supplies the shared casting
 * helpers and the ascendant spell roster. UpdateMinions prunes dead entries, despawns expired army
 * members, adopts friendly creatures found by name prefix and networked ownership markers, then
 * points idle minions at the nearest enemy. Spells reach damage through two paths:
 * LaunchProjectile spawns a prefab and wires it up through SetupProjectile, while
 * DamageEnemiesAround hits everything EnemiesAround returns. A five-spell roster is expanded into
 * eight and cached per ascendant key. Casting an ascendant spell fixes a center once, then hits
 * immediately or runs a pulsing coroutine, scaled by talent ranks under the prefix taken from the
 * current subspecialization's capstone id.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;


namespace ObleDor
{
    public static partial class Abilities
    {
        /// <summary>
        /// Maintains the shared static minion lists for this player, so each step works on whatever
        /// earlier calls left behind. Pruning runs first, expiry second and the world scan third,
        /// so Contains checks never see dead entries and expired army members are gone before the
        /// scan.
        /// </summary>
        public static void UpdateMinions(Player player)
        {
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // also drops minions whose GameObject was destroyed elsewhere.
            Minions.RemoveAll(m => m == null || m.IsDead());
            ArmyMinions.RemoveAll(m => m == null || m.IsDead());
            SpiritMinions.RemoveAll(m => m == null || m.IsDead());
            FireMinions.RemoveAll(m => m == null || m.IsDead());
            MagmaMinions.RemoveAll(m => m == null || m.IsDead());
            FireArmy.RemoveAll(m => m == null || m.IsDead());

            // Loops over a ToList copy because entries are removed inside the loop, and changing a
            // List while enumerating it directly throws InvalidOperationException.
            foreach (Character army in ArmyMinions.ToList())
            {
                if (IsArmyExpired(army, ArmyLifetime))
                {
                    DespawnMinion(army);
                    ArmyMinions.Remove(army);
                }
            }
            // The fire legion is timed against LegionLifetime() rather than the fixed ArmyLifetime
            // used above.
            foreach (Character army in FireArmy.ToList())
            {
                if (IsArmyExpired(army, LegionLifetime()))
                {
                    DespawnMinion(army);
                    FireArmy.Remove(army);
                }
            }
            // Scans every character in the world so friendly creatures not yet in any list get
            // adopted.
            foreach (Character c in Character.GetAllCharacters())
            {
                if (c == null || c.IsDead())
                    continue;
                // Wolf and Bjorn prefixes also match ordinary creatures, so these count only with
                // the cdv_minion marker. The other prefixes qualify by name, subject to the
                // faction and owner checks below.
                bool wolfLike = c.name.StartsWith("Wolf") || c.name.StartsWith("Bjorn");
                if (!(c.name.StartsWith("Skeleton_Friendly") || c.name.StartsWith("Charred_Twitcher_Summoned")
                     || c.name.StartsWith(FireImpPrefab) || c.name.StartsWith("BlobLava") || c.name.StartsWith("Charred_Melee")
                     || wolfLike))
                    continue;
                ZNetView? minionViewForCheck = c.GetComponent<ZNetView>();
                ZDO? minionZDO = minionViewForCheck != null && minionViewForCheck.IsValid()
                    ? minionViewForCheck.GetZDO()
                    : null;
                // Stays false when the creature has no ZNetView or its view is invalid, since
                // there is then no ZDO to read.
                bool mine = minionZDO != null && minionZDO.GetInt("cdv_minion", 0) == 1;
                // Wolf conversions keep vanilla creature identity, so ownership is not prefix-proof.
                if (wolfLike && !mine)
                    continue;
                // Marked or tamed creatures are pulled into the Players faction. A tamed skeleton
                // with no marker is therefore still adopted, while a tamed wolf was already
                // skipped above.
                if ((mine || c.IsTamed()) && c.m_faction != Character.Faction.Players)
                    c.m_faction = Character.Faction.Players;
                if (c.GetFaction() != Character.Faction.Players)
                    continue;

                // OWNERSHIP: another player's minion is left alone; only track our own (or unclaimed).
                long minionOwner = minionZDO != null ? minionZDO.GetLong("cdv_owner", 0L) : 0L;
                if (minionOwner != 0 && minionOwner != player.GetPlayerID())
                    continue;

                // Each branch first checks every list the creature could already be in, so a
                // creature is recorded at most once. IsArmyMinion picks the army list or the
                // personal list.
                if (c.name.StartsWith("Skeleton_Friendly"))
                {
                    if (Minions.Contains(c) || ArmyMinions.Contains(c))
                        continue;
                    (IsArmyMinion(c) ? ArmyMinions : Minions).Add(c);
                }
                else if (c.name.StartsWith(FireImpPrefab))
                {
                    if (FireMinions.Contains(c) || FireArmy.Contains(c))
                        continue;
                    (IsArmyMinion(c) ? FireArmy : FireMinions).Add(c);
                }
                else if (c.name.StartsWith("BlobLava") || c.name.StartsWith("Charred_Melee"))
                {
                    // Lava blobs and charred melee have no army variant, so they always go to
                    // MagmaMinions.
                    if (MagmaMinions.Contains(c))
                        continue;
                    MagmaMinions.Add(c);
                }
                else if (wolfLike)
                {
                    List<Character> target = IsArmyMinion(c) ? ArmyMinions : Minions;
                    if (target.Contains(c))
                        continue;
                    target.Add(c);
                }
                else
                {
                    // Only Charred_Twitcher_Summoned reaches this branch, because every other
                    // accepted prefix is handled above.
                    if (SpiritMinions.Contains(c) || ArmyMinions.Contains(c))
                        continue;
                    (IsArmyMinion(c) ? ArmyMinions : SpiritMinions).Add(c);
                }

                // Reached only when the creature was just added, since already-tracked ones hit a
                // continue. A follow target is therefore set once, at adoption, and only if it had
                // none.
                MonsterAI? ai = c.GetComponent<MonsterAI>();
                if (ai != null && ai.GetFollowTarget() == null)
                    ai.SetFollowTarget(player.gameObject);
            }

            // Minions attack whatever enemy is nearest to THEM — which, as the
            // player walks, is generally *not* the player. If a minion's current
            // target is gone or dead, snap it onto the closest live enemy nearby
            // so it actually engages.
            foreach (Character minion in Minions.Concat(ArmyMinions).Concat(SpiritMinions).Concat(FireMinions).Concat(MagmaMinions).Concat(FireArmy))
            {
                if (minion == null || minion.IsDead())
                    continue;
                MonsterAI? ai = minion.GetComponent<MonsterAI>();
                if (ai == null)
                    continue;
                Character? cur = ai.m_targetCreature;
                if (cur != null && !cur.IsDead())
                    continue;   // keep fighting whatever it's already on
                // The 25 m search is centred on the minion, not the player, so minions that
                // strayed still find fights near themselves.
                List<Character> enemies = EnemiesAround(minion.transform.position, 25f);
                if (enemies.Count == 0)
                    continue;
                // OrderBy is a stable sort, so when two enemies are equally close the one listed
                // first by EnemiesAround wins.
                Character nearest = enemies.OrderBy(e =>
                    Vector3.Distance(e.transform.position, minion.transform.position)).First();
                ai.m_targetCreature = nearest;
                // Alerting the AI makes it act on the new target at once rather than waiting to
                // notice it.
                ai.SetAlerted(true);
            }
        }

        // Same despawn style as a minion expiring: a smoke puff, then destroy.
        private static void DespawnMinion(Character minion)
        {
            // A null or destroyed minion is ignored, so callers need no check of their own.
            if (minion == null)
                return;
            Effects.TryPlayAt(minion.transform.position, 5f,
                "fx_charred_summoned_death", "vfx_odin_despawn");
            if (ZNetScene.instance != null)
            {
                ZNetView? minionNet = minion.GetComponent<ZNetView>();
                // When another peer owns the network object, ownership is claimed first and the
                // object is then destroyed through the net scene.
                if (minionNet != null && minionNet.IsValid() && !minionNet.IsOwner())
                    minionNet.ClaimOwnership();
                ZNetScene.instance.Destroy(minion.gameObject);
            }
            else
                UnityEngine.Object.Destroy(minion.gameObject);
        }

        // Full 3D aim direction (pitch + yaw) — where the crosshair ray points
        private static Vector3 AimDirection(Player player)
        {
            // The camera's forward carries pitch as well as yaw. The player's facing is the
            // fallback when no camera exists.
            return GameCamera.instance != null
                ? GameCamera.instance.transform.forward
                : player.transform.forward;
        }

        // Horizontal forward, for AoE that should fan around rather than follow aim pitch
        private static Vector3 AimForward(Player player)
        {
            // Projecting onto the ground plane drops the vertical part. When aiming straight up or
            // down, such as (0,1,0), the flat vector is about zero, so the player's facing is used
            // instead of normalizing a near-zero vector.
            Vector3 flat = Vector3.ProjectOnPlane(AimDirection(player), Vector3.up);
            return flat.sqrMagnitude > 0.001f
                ? flat.normalized
                : player.transform.forward;
        }

        /// <summary>
        /// Treats a point 1.6 m above the player's feet as the eye height for spawning projectiles.
        /// </summary>
        private static Vector3 EyePosition(Player player) => player.transform.position + Vector3.up * 1.6f;
    
        /// <summary>
        /// Spawns a projectile from the first prefab FindPrefab resolves among prefabName and then
        /// fallbackNames, in that order. On failure it messages the player and returns null before
        /// any talent is applied.
        /// </summary>
        private static GameObject? LaunchProjectile(Player player, string prefabName, Vector3 dir, float speed, HitData hit,
                                                    params string[] fallbackNames)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string> { prefabName };
            names.AddRange(fallbackNames);
            GameObject prefab = Effects.FindPrefab(names.ToArray());
            if (prefab == null)
            {
                player.Message(MessageHud.MessageType.TopLeft, Loc.T("ui.cast.abilityfailed", "The ability fails... (prefab not found)"));
                return null;
            }
            // Talents change the HitData before it is handed to the projectile, so the damage the
            // projectile carries already includes them.
            TalentSystem.ApplyDamageTalents(player, hit);
            speed *= TalentSystem.Mult(player, "mage_velocity", 1.3f);
            // Spawns 0.7 m along the shot direction from eye height and faces the prefab along
            // dir.
            Vector3 pos = EyePosition(player) + dir * 0.7f;
            GameObject go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.LookRotation(dir));
            // The final speed passed here already includes the talent velocity multiplier.
            SetupProjectile(go, player, dir * speed, hit);
            return go;
        }

        // Pumps up a fired projectile so it actually reads as a bolt of damage:
        // switches its renderers back on and adds a bright coloured point light
        // + a short fading trail. Purely cosmetic.
        private static void AddProjectileGlow(GameObject projectile, Color color)
        {
            // Safe to call with the null that LaunchProjectile returns on failure.
            if (projectile == null)
                return;
            // The true argument includes inactive children, so renderers that start hidden are
            // switched on as well.
            foreach (Renderer r in projectile.GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = true;
                r.gameObject.SetActive(true);
            }
            // worldPositionStays is false, so the glow child sits exactly at the projectile's
            // origin and moves with it.
            GameObject halo = new GameObject("cdv_glow");
            halo.transform.SetParent(projectile.transform, false);
            Light light = halo.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.range = 6f;
            light.intensity = 3f;
            light.shadows = LightShadows.None;
            TrailRenderer trail = halo.AddComponent<TrailRenderer>();
            trail.time = 0.35f;
            trail.startWidth = 0.28f;
            trail.endWidth = 0f;
            trail.numCapVertices = 4;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
            // If the shader is not found, the trail keeps its default material and is still drawn.
            Shader? shader = Shader.Find("Sprites/Default");
            if (shader != null)
                trail.material = new Material(shader);
            trail.startColor = color;
            // The end colour keeps the hue with alpha 0, so the trail fades out along its length.
            trail.endColor = new Color(color.r, color.g, color.b, 0f);
        }

        /// <summary>
        /// Builds a new list of living, untamed, non-player characters outside the Players faction
        /// within radius. The radius test uses full 3D distance and includes the boundary. Returns
        /// an empty list when none qualify.
        /// </summary>
        private static List<Character> EnemiesAround(Vector3 center, float radius)
        {
            return Character.GetAllCharacters()
                .Where(c => c != null && !c.IsPlayer() && !c.IsTamed() && !c.IsDead()
                            && c.GetFaction() != Character.Faction.Players
                            && Vector3.Distance(center, c.transform.position) <= radius)
                .ToList();
        }

        /// <summary>
        /// Returns how many enemies were hit. Each target gets a fresh HitData: setDamage fills the
        /// damage types, talents adjust them, and push force, hit point, direction and attacker are
        /// set last, so pushForce overrides any push set earlier.
        /// </summary>
        private static int DamageEnemiesAround(Player player, Vector3 center, float radius,
                                               System.Action<HitData> setDamage, float pushForce, params string[] perTargetVfx)
        {
            int hit = 0;
            foreach (Character target in EnemiesAround(center, radius))
            {
                HitData data = new HitData();
                setDamage(data);
                TalentSystem.ApplyDamageTalents(player, data);
                data.m_pushForce = pushForce;
                data.m_point = target.transform.position;
                // Pushes away from the centre. A target exactly at the centre gets a zero
                // direction, since normalizing a zero vector in Unity yields zero.
                data.m_dir = (target.transform.position - center).normalized;
                data.SetAttacker(player);
                target.Damage(data);
                // A params array is empty rather than null when no effects are passed, so this
                // check only matters for an explicit null.
                if (perTargetVfx != null)
                    Effects.TryPlayAt(target.transform.position + Vector3.up, perTargetVfx);
                hit++;
            }
            return hit;
        }

        /// <summary>
        /// Calls Projectile's Setup by reflection, taking the first method of that name at any
        /// access level and filling each argument by its type. Character-compatible parameters get
        /// the owner, every Vector3 gets the velocity, HitData gets hit, floats get 10 if their
        /// name contains noise and 1 otherwise, other value types get defaults and references get
        /// null.
        /// </summary>
        private static void SetupProjectile(GameObject go, Player owner, Vector3 velocity, HitData hit)
        {
            Projectile? projectile = go.GetComponent<Projectile>();
            // Prefabs without a Projectile component are spawned but left unconfigured.
            if (projectile == null)
                return;
            System.Reflection.MethodInfo? setup = typeof(Projectile).GetMethods(AccessTools.all)
                .FirstOrDefault(m => m.Name == "Setup");
            if (setup == null)
            {
                Jotunn.Logger.LogWarning("Projectile.Setup not found"); return;
            }
            System.Reflection.ParameterInfo[] parameters = setup.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                System.Type t = parameters[i].ParameterType;
                if (typeof(Character).IsAssignableFrom(t)) args[i] = owner;
                else if (t == typeof(Vector3)) args[i] = velocity;
                else if (t == typeof(HitData)) args[i] = hit;
                else if (t == typeof(float))
                    args[i] = parameters[i].Name.ToLowerInvariant().Contains("noise") ? 10f : 1f;
                else args[i] = t.IsValueType ? System.Activator.CreateInstance(t) : null;
            }
            setup.Invoke(projectile, args);
        }

        // ============================================================
        // ASCENDANT BRANCHES
        //
        // A five-spell single-subspecialization roster is expanded with an
        // omen spell at level 30, a mythic spell at level 50 and the
        // ascension ultimate.
        // ============================================================
        private static SpellDef[] ExpandSingleTreeRoster(Player player, PlayerClass cls, int branch, int sub, SpellDef[] original)
        {
            // Only rosters of exactly five spells are expanded. Null becomes an empty array, and
            // any other length is returned unchanged.
            if (original == null || original.Length != 5)
                return original ?? new SpellDef[0];
            string key = AscendantKey(cls, branch, sub);
            if (!AscendantPaths.TryGetValue(key, out AscendantPath path))
                return original;
            // The cache is keyed only by class, branch and subspecialization. Once built, the
            // first roster is returned even if a later call passes a different original.
            if (ExpandedRosterCache.TryGetValue(key, out SpellDef[]? cached))
                return cached;
            // The order gives unlock levels 1, 10, 20, omen 30, 40, mythic 50 and 60, followed by
            // the ascension ultimate. The original spells keep their order in slots 1, 2, 3, 5 and
            // 7.
            SpellDef[] roster =
            {
                CloneAtLevel(original[0], 1),
                CloneAtLevel(original[1], 10),
                CloneAtLevel(original[2], 20),
                CreateAscendantSpell(path, false),
                CloneAtLevel(original[3], 40),
                CreateAscendantSpell(path, true),
                CloneAtLevel(original[4], 60),
                CreateAscensionUltimate(cls)
            };
            ExpandedRosterCache[key] = roster;
            return roster;
        }

        /// <summary>
        /// Copies the spell with a new unlock level. The cast and describe delegates are shared,
        /// not copied, and the name comes from RawName.
        /// </summary>
        private static SpellDef CloneAtLevel(SpellDef source, int level)
        {
            return new SpellDef
            {
                Name = source.RawName,
                UnlockLevel = level,
                Cooldown = source.Cooldown,
                StaminaCost = source.StaminaCost,
                IconItem = source.IconItem,
                CastAction = source.CastAction,
                Describe = source.Describe,
                CastTime = source.CastTime
            };
        }

        /// <summary>
        /// The omen unlocks at 30 with a 24 s cooldown, 40 stamina and an instant cast. The mythic
        /// unlocks at 50 with 55 s, 65 stamina and a 1.5 s cast. Both lambdas capture path and
        /// mythic, so each SpellDef stays bound to its own path.
        /// </summary>
        private static SpellDef CreateAscendantSpell(AscendantPath path, bool mythic)
        {
            return new SpellDef
            {
                Name = mythic ? path.MythicName : path.OmenName,
                UnlockLevel = mythic ? 50 : 30,
                Cooldown = mythic ? 55f : 24f,
                StaminaCost = mythic ? 65f : 40f,
                IconItem = mythic ? path.MythicIcon : path.OmenIcon,
                CastTime = mythic ? 1.5f : 0f,
                CastAction = (player, level) => CastAscendant(player, level, path, mythic),
                Describe = level => DescribeAscendant(level, path, mythic)
            };
        }

        /// <summary>
        /// Builds the tooltip from the same numbers the cast uses, read from the local player. With
        /// a focus rank of 2, the mythic shows 7 pulses and a radius of 6.5 + 0.35 × 2 = 7.2 m,
        /// which is the radius of the first pulse only, since the cast grows it each pulse.
        /// </summary>
        private static string DescribeAscendant(int level, AscendantPath path, bool mythic)
        {
            Player? player = Player.m_localPlayer;
            AscendantMode mode = mythic ? path.MythicMode : path.OmenMode;
            string name = mythic ? path.MythicName : path.OmenName;
            string flavor = Loc.T("spell." + Loc.Slug(name) + ".flavor",
                mythic ? path.MythicFlavor : path.OmenFlavor);
            float mult = player != null
                ? AscendantPowerMultiplier(player, mythic)
                : 1f;
            int pulses = mythic
                ? 5 + (player != null ? TalentSystem.Rank(player, CurrentAscendantPrefix(player) + "_mythicfocus") : 0)
                : mode == AscendantMode.Field ? 3 : 1;
            // An omen's radius is 5.5 m plus 0.5 m per reach rank, so 2 ranks give 6.5 m, matching
            // CastAscendantOmen.
            float radius = mythic
                ? 6.5f + 0.35f * Mathf.Max(0, pulses - 5)
                : 5.5f + (player != null ? AscendantRadiusBonus(player) : 0f);
            // Ward and Companion are centred on the caster. Other modes land 4 m ahead for an omen
            // and 5 m ahead for a mythic, as in CastAscendant.
            string where = mode == AscendantMode.Ward || mode == AscendantMode.Companion
                ? Loc.T("spell.ascendant.around", "around you")
                : Loc.F("spell.ascendant.ahead", "{0} m ahead", mythic ? 5 : 4);
            string element = ElementName(path.Element);
            string shape = Loc.F("spell.ascendant.shape", "{0}, {1:0.#} m", where, radius);
            string repeated = pulses > 1 ? Loc.F("spell.ascendant.pulses", ", {0} pulses", pulses) : string.Empty;
            string effect;
            switch (mode)
            {
                case AscendantMode.Ward:
                    // Base heal is 18 for an omen and 6 for a mythic, and the foe blast uses 35%
                    // of it, as ApplyAscendantWard does. With mult 1.09 on an omen, the heal
                    // rounds to 20 and the blast rounds from 6.867 to 7, both before level
                    // scaling.
                    int heal = Progression.HealInt(Mathf.RoundToInt((mythic ? 6f : 18f) * mult), level);
                    int ward = Progression.DmgInt(Mathf.RoundToInt((mythic ? 6f : 18f) * 0.35f * mult), level);
                    effect = Loc.F("spell.ascendant.effect.ward", "heals allies for {0} and blasts foes for {1} {2}",
                        heal, ward, element);
                    break;
                case AscendantMode.Drain:
                    int drain = Progression.DmgInt(Mathf.RoundToInt((mythic ? 11f : 22f) * mult), level);
                    // Life per enemy uses bases 4 and 2, matching the Heal bases in the omen and
                    // mythic drain casts.
                    int lifePerHit = Progression.HealInt(mythic ? 2 : 4, level);
                    effect = Loc.F("spell.ascendant.effect.drain", "{0} {1} damage and {2} life stolen per enemy hit",
                        drain, element, lifePerHit);
                    break;
                case AscendantMode.Companion:
                    int companionDamage = Progression.DmgInt(Mathf.RoundToInt((mythic ? 9f : 14f) * mult), level);
                    effect = Loc.F("spell.ascendant.effect.companion", "{0} {1} damage and mends your summons",
                        companionDamage, element);
                    break;
                case AscendantMode.Field:
                    // A Field omen shows 12 per pulse. A mythic can only reach this case if its
                    // mode is Field, and the cast sends that through its default branch at 11,
                    // which this value matches.
                    effect = Loc.F("spell.ascendant.effect.field", "{0} {1} damage per pulse",
                        Progression.DmgInt(Mathf.RoundToInt((mythic ? 11f : 12f) * mult), level), element);
                    break;
                default:
                    int hit = Progression.DmgInt(Mathf.RoundToInt((mythic ? 11f : 22f) * mult), level);
                    effect = pulses > 1
                        ? Loc.F("spell.ascendant.effect.burstpulse", "{0} {1} damage per pulse", hit, element)
                        : Loc.F("spell.ascendant.effect.burst", "{0} {1} damage", hit, element);
                    break;
            }
            return Loc.F("spell.ascendant.sentence", "{0}. Erupts {1}{2}: {3}", flavor, shape, repeated, effect);
        }

        /// <summary>
        /// Mixed elements name their blend, and Earth and Blood are shown as their damage types,
        /// blunt and slash. Any element not listed falls to holy, whose damage split is the default
        /// branch of SetAscendantDamage.
        /// </summary>
        private static string ElementName(AscendantElement element)
        {
            switch (element)
            {
                case AscendantElement.Fire: return Loc.T("element.fire", "fire");
                case AscendantElement.Frost: return Loc.T("element.frost", "frost");
                case AscendantElement.Lightning: return Loc.T("element.lightning", "lightning");
                case AscendantElement.Earth: return Loc.T("element.blunt", "blunt");
                case AscendantElement.Blood: return Loc.T("element.slash", "slash");
                case AscendantElement.Pierce: return Loc.T("element.pierce", "pierce");
                case AscendantElement.Poison: return Loc.T("element.poison", "poison");
                case AscendantElement.Spirit: return Loc.T("element.spirit", "spirit");
                case AscendantElement.Bone: return Loc.T("element.bone", "bone (blunt and spirit)");
                case AscendantElement.Wild: return Loc.T("element.wild", "wild (slash and blunt)");
                case AscendantElement.Nature: return Loc.T("element.nature", "nature");
                default: return Loc.T("element.holy", "holy");
            }
        }

        /// <summary>
        /// The centre is fixed at cast time and stays put if the player moves. Mythic casts run as
        /// a coroutine on the plugin instance, while omens resolve at once, except that a Field
        /// omen starts its own coroutine.
        /// </summary>
        private static void CastAscendant(Player player, int level, AscendantPath path, bool mythic)
        {
            if (player == null)
                return;
            Effects.TryCastAnimation(player, mythic
                ? new[] { "gpower", "staff_summon" }
                : new[] { "gpower", "staff_fireball0", "battleaxe_attack" });
            AscendantMode mode = mythic ? path.MythicMode : path.OmenMode;
            Vector3 forward = AimForward(player);
            Vector3 center = mode == AscendantMode.Ward || mode == AscendantMode.Companion
                ? player.transform.position
                : player.transform.position + forward * (mythic ? 5f : 4f);
            if (mythic)
                ClassiPlugin.Instance.StartCoroutine(AscendantMythic(player, level, path, center));
            else
                CastAscendantOmen(player, level, path, center);
        }

        /// <summary>
        /// Radius is 5.5 m plus the reach bonus, and the effect scale is radius / 6. Drain heals
        /// the caster Heal(4, level) × enemies hit × mult, so three enemies triple the heal and
        /// missing everything heals nothing.
        /// </summary>
        private static void CastAscendantOmen(Player player, int level, AscendantPath path, Vector3 center)
        {
            float radius = 5.5f + AscendantRadiusBonus(player);
            float mult = AscendantPowerMultiplier(player, false);
            PlayAscendantFx(path.Element, center, radius / 6f);
            switch (path.OmenMode)
            {
                case AscendantMode.Field:
                    ClassiPlugin.Instance.StartCoroutine(AscendantField(
                        player, level, path.Element, center, radius, mult));
                    break;
                case AscendantMode.Ward:
                    ApplyAscendantWard(player, level, path.Element, center, radius, 18f * mult, 12f);
                    break;
                case AscendantMode.Drain:
                {
                    int stricken = AscendantDamage(player, level, path.Element, center, radius, 22f * mult);
                    if (stricken > 0)
                    {
                        player.Heal(Progression.Heal(4f, level) * stricken * mult);
                        Effects.TryPlayAt(player.transform.position, "vfx_Potion_health_medium");
                    }
                    break;
                }
                case AscendantMode.Companion:
                    AscendantDamage(player, level, path.Element, center, radius, 14f * mult);
                    MendOwnedMinions(player, 0.30f);
                    break;
                default:
                    AscendantDamage(player, level, path.Element, center, radius, 22f * mult);
                    break;
            }
        }

        /// <summary>
        /// Runs three pulses 0.65 s apart at the same centre and radius. The first lands
        /// immediately, and the loop stops early if the caster dies or is gone.
        /// </summary>
        private static System.Collections.IEnumerator AscendantField(
            Player player, int level, AscendantElement element,
            Vector3 center, float radius, float multiplier)
        {
            for (int pulse = 0; pulse < 3; pulse++)
            {
                if (player == null || player.IsDead())
                    yield break;
                AscendantDamage(player, level, element, center, radius, 12f * multiplier);
                PlayAscendantFx(element, center, radius / 7f);
                yield return new WaitForSeconds(0.65f);
            }
        }

        /// <summary>
        /// Rank and power are read once at the start, so talent changes mid-cast have no effect.
        /// Each pulse adds 0.35 m of radius: with focus 1 there are 6 pulses from 6.85 m up to 8.6
        /// m.
        /// </summary>
        private static System.Collections.IEnumerator AscendantMythic(
            Player player, int level, AscendantPath path, Vector3 center)
        {
            string prefix = CurrentAscendantPrefix(player);
            int focus = string.IsNullOrEmpty(prefix) ? 0 : TalentSystem.Rank(player, prefix + "_mythicfocus");
            int pulses = 5 + focus;
            float baseRadius = 6.5f + 0.35f * focus;
            float multiplier = AscendantPowerMultiplier(player, true);
            for (int pulse = 0; pulse < pulses; pulse++)
            {
                // Checked on every pulse because the coroutine keeps running across frames after
                // the cast.
                if (player == null || player.IsDead())
                    yield break;
                float radius = baseRadius + pulse * 0.35f;
                switch (path.MythicMode)
                {
                    case AscendantMode.Ward:
                        // The buff lasts 2 s plus 0.5 s per pulse, so 5 s with 6 pulses, and it is
                        // reapplied on every pulse.
                        ApplyAscendantWard(player, level, path.Element, center, radius, 6f * multiplier, 2f + pulses * 0.5f);
                        break;
                    case AscendantMode.Drain:
                        int stricken = AscendantDamage(player, level, path.Element, center, radius, 11f * multiplier);
                        if (stricken > 0)
                            player.Heal(Progression.Heal(2f, level) * stricken * multiplier);
                        break;
                    case AscendantMode.Companion:
                        AscendantDamage(player, level, path.Element, center, radius, 9f * multiplier);
                        // Mends 8% of max health per pulse, so five pulses restore about 40% in
                        // total.
                        MendOwnedMinions(player, 0.08f);
                        break;
                    default:
                        AscendantDamage(player, level, path.Element, center, radius, 11f * multiplier);
                        break;
                }
                PlayAscendantFx(path.Element, center, radius / 7f);
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Scales the base power by level once, then hits every enemy in range with it. Earth
        /// pushes with 180 and every other element with 45. Returns the number of enemies hit.
        /// </summary>
        private static int AscendantDamage(
            Player player, int level, AscendantElement element, Vector3 center,
            float radius, float basePower)
        {
            float dmg = Progression.Dmg(basePower, level);
            return DamageEnemiesAround(player, center, radius,
                hit => SetAscendantDamage(hit, element, dmg),
                element == AscendantElement.Earth ? 180f : 45f,
                AscendantHitFx(element));
        }

        /// <summary>
        /// Each HitData is fresh, so single elements fill one damage type and leave the rest at
        /// zero. Blends split the total, so Bone at 100 becomes 70 blunt and 30 spirit.
        /// </summary>
        private static void SetAscendantDamage(HitData hit, AscendantElement element, float damage)
        {
            switch (element)
            {
                case AscendantElement.Fire: hit.m_damage.m_fire = damage; break;
                case AscendantElement.Frost: hit.m_damage.m_frost = damage; break;
                case AscendantElement.Lightning: hit.m_damage.m_lightning = damage; break;
                case AscendantElement.Earth: hit.m_damage.m_blunt = damage; break;
                case AscendantElement.Blood: hit.m_damage.m_slash = damage; break;
                case AscendantElement.Pierce: hit.m_damage.m_pierce = damage; break;
                case AscendantElement.Poison: hit.m_damage.m_poison = damage; break;
                case AscendantElement.Spirit: hit.m_damage.m_spirit = damage; break;
                case AscendantElement.Bone:
                    hit.m_damage.m_blunt = damage * 0.7f;
                    hit.m_damage.m_spirit = damage * 0.3f;
                    break;
                case AscendantElement.Wild:
                    hit.m_damage.m_slash = damage * 0.75f;
                    hit.m_damage.m_blunt = damage * 0.25f;
                    break;
                case AscendantElement.Nature:
                    hit.m_damage.m_pierce = damage * 0.65f;
                    hit.m_damage.m_poison = damage * 0.35f;
                    break;
                default:
                    hit.m_damage.m_spirit = damage * 0.75f;
                    hit.m_damage.m_lightning = damage * 0.25f;
                    break;
            }
        }

        /// <summary>
        /// The heal and buff go to other players through broadcast and to the local player
        /// directly. The blast then uses 35% of the pre-level heal base, which AscendantDamage
        /// scales by level again.
        /// </summary>
        private static void ApplyAscendantWard(
            Player player, int level, AscendantElement element, Vector3 center,
            float radius, float baseHeal, float duration)
        {
            float amount = Progression.Heal(baseHeal, level);
            Network.BroadcastHeal(center, radius, amount);
            Network.HealLocalPlayer(center, radius, amount);
            string buff = AscendantWardEffect(element);
            Network.BroadcastBuff(center, radius, buff, duration);
            Network.BuffLocalPlayer(center, radius, buff, duration);
            AscendantDamage(player, level, element, center, radius, baseHeal * 0.35f);
        }

        /// <summary>
        /// Heals every mod minion that is unclaimed or owned by this player by a share of its own
        /// max health, such as 0.30 × 200 = 60. Minions without a valid ZDO are skipped.
        /// </summary>
        private static void MendOwnedMinions(Player player, float fraction)
        {
            long owner = player.GetPlayerID();
            foreach (Character c in Character.GetAllCharacters().Where(IsModMinion).ToList())
            {
                ZNetView? view = c.GetComponent<ZNetView>();
                ZDO? zdo = view != null && view.IsValid() ? view.GetZDO() : null;
                if (zdo == null)
                    continue;
                long minionOwner = zdo.GetLong("cdv_owner", 0L);
                if (minionOwner == 0L || minionOwner == owner)
                {
                    c.Heal(c.GetMaxHealth() * fraction);
                    Effects.TryPlayAt(c.transform.position, "vfx_Potion_health_medium");
                }
            }
        }

        /// <summary>
        /// Returns 1 + 0.06 per force rank + 0.03 per vigor rank, so force 3 and vigor 2 give 1.24.
        /// It is 1 when the player has no ascendant prefix.
        /// </summary>
        private static float AscendantPowerMultiplier(Player player, bool mythic)
        {
            string prefix = CurrentAscendantPrefix(player);
            if (string.IsNullOrEmpty(prefix))
                return 1f;
            int force = TalentSystem.Rank(player, prefix + (mythic ? "_mythicforce" : "_omenforce"));
            int vigor = TalentSystem.Rank(player, prefix + "_asc_vigor");
            return 1f + force * 0.06f + vigor * 0.03f;
        }

        /// <summary>
        /// Adds 0.5 m of omen radius per reach rank, and nothing without a prefix.
        /// </summary>
        private static float AscendantRadiusBonus(Player player)
        {
            string prefix = CurrentAscendantPrefix(player);
            return string.IsNullOrEmpty(prefix) ? 0f : TalentSystem.Rank(player, prefix + "_omenreach") * 0.5f;
        }

        /// <summary>
        /// Only spells unlocked at 30 or 50, the omen and mythic slots, are discounted, identified
        /// by unlock level alone. Each efficiency rank takes off 3%, floored at half cost: rank 16
        /// gives 0.52 and rank 17 clamps 0.49 up to 0.5.
        /// </summary>
        private static float AscendantStaminaMultiplier(Player player, SpellDef? spell)
        {
            if (spell == null || (spell.UnlockLevel != 30 && spell.UnlockLevel != 50))
                return 1f;
            string prefix = CurrentAscendantPrefix(player);
            int efficiency = string.IsNullOrEmpty(prefix)
                ? 0
                : TalentSystem.Rank(player, prefix + "_asc_efficiency");
            return Mathf.Max(0.5f, 1f - efficiency * 0.03f);
        }

        /// <summary>
        /// The prefix is the capstone id with every "_capstone" removed, so "abc_capstone" becomes
        /// "abc". It is empty when there is no subspecialization or its capstone id is empty, and
        /// callers then fall back to base values.
        /// </summary>
        private static string CurrentAscendantPrefix(Player player)
        {
            SubSpecDef? sub = BranchSystem.CurrentSub(player);
            return sub != null && !string.IsNullOrEmpty(sub.CapstoneId)
                ? sub.CapstoneId.Replace("_capstone", "")
                : string.Empty;
        }
    }
}
