/*
 * Defines five tiers of craftable claw weapons and registers them with Jotunn once vanilla prefabs
 * are available. Register only subscribes. RegisterItems then builds each tier by cloning a
 * vanilla claw prefab, overriding its shared item data, tinting its materials and passing it to
 * ClassEquipment and ItemManager. A tier that throws is logged and skipped while the rest
 * continue. The handler unsubscribes after its run.
 */
using System;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Craftable Druid claws using the Unarmed skill.
    /// Every tier is cloned from the same vanilla claw prefab.
    /// </summary>
    public static class DruidEquipment
    {
        /// <summary>
        /// Joined with each tier Id to form the prefab name, e.g. WotG_Druid_ThornboundClaws.
        /// </summary>
        private const string Prefix = "WotG_Druid_";
        private static bool _registered;

        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += RegisterItems;
        }

        private static void RegisterItems()
        {
            // If Register ran more than once, the handler is subscribed several times. The single
            // unsubscribe removes only one, so this flag keeps items from being added twice.
            if (_registered) return;
            _registered = true;
            int count = 0;
            foreach (Tier tier in Tiers)
            {
                try { AddClaws(tier); count++; }
                catch (Exception ex) { Jotunn.Logger.LogError($"Could not register Druid claws {tier.Name}: {ex}"); }
            }
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterItems;
            // Counts successes only, so "4/5" means one tier threw.
            Jotunn.Logger.LogInfo($"Registered {count}/{Tiers.Length} Druid claw tiers.");
        }

        private static void AddClaws(Tier tier)
        {
            var config = new ItemConfig
            {
                Name = tier.Name,
                Description = tier.Description,
                CraftingStation = tier.Station,
                RepairStation = tier.Station,
                MinStationLevel = tier.StationLevel,
                Amount = 1,
                Requirements = tier.Requirements,
            };
            // Each tier gets its own CustomItem cloned from the named prefab. ResolveClone throws
            // if it is absent, which fails just this tier.
            var item = new CustomItem(Prefix + tier.Id, ResolveClone("FistFenrirClaw"), config);
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_name = tier.Name;
            shared.m_description = tier.Description;
            shared.m_skillType = Skills.SkillType.Unarmed;
            shared.m_maxQuality = 4;
            // Durability scales with the blunt value: Thornbound starts at 92 and Wildfang at 120,
            // each gaining 40 per quality level up to quality 4.
            shared.m_maxDurability = 80f + tier.Blunt;
            shared.m_durabilityPerLevel = 40f;
            shared.m_damages = tier.Damage;
            shared.m_attack.m_attackStamina = tier.Stamina;
            Tint(item.ItemPrefab, tier.Tint);
            // Runs after tinting, using the same tint colour.
            ClassEquipment.Decorate(item, PlayerClass.Druid, "claws", tier.Tint);
            ItemManager.Instance.AddItem(item);
        }

        private static Tier MakeTier(string id, string name, string description, string station, int stationLevel,
            float blunt, float nature, DamageKind kind, float stamina, Color tint, RequirementConfig[] requirements)
        {
            // Every tier deals blunt plus one secondary type chosen by kind. Pierce takes the
            // default branch.
            var damage = new HitData.DamageTypes { m_blunt = blunt };
            switch (kind)
            {
                case DamageKind.Poison: damage.m_poison = nature; break;
                case DamageKind.Frost: damage.m_frost = nature; break;
                default: damage.m_pierce = nature; break;
            }
            return new Tier
            {
                Id = id, Name = name, Description = description, Station = station, StationLevel = stationLevel,
                Blunt = blunt, Damage = damage, Stamina = stamina, Tint = tint, Requirements = requirements,
            };
        }

        private static RequirementConfig[] Reqs(params (string item, int amount, int perLevel)[] values)
        {
            var result = new RequirementConfig[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = new RequirementConfig(values[i].item, values[i].amount, values[i].perLevel, recover: true);
            return result;
        }

        private static void Tint(GameObject prefab, Color tint)
        {
            if (prefab == null) return;
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
                foreach (Material material in renderer.materials)
                    if (material != null && material.HasProperty("_Color"))
                    {
                        Color c = material.color;
                        // Multiplies each channel by the tint and keeps alpha. Every tint here has
                        // channels at or below 1, so the result is never brighter than the base.
                        material.color = new Color(c.r * tint.r, c.g * tint.g, c.b * tint.b, c.a);
                    }
        }

        /// <summary>
        /// Returns the first name found in Jotunn's prefab cache or ObjectDB, which allows callers
        /// to list fallbacks. It returns the name, not the object, because CustomItem clones by
        /// name.
        /// </summary>
        private static string ResolveClone(params string[] names)
        {
            foreach (string name in names)
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(name);
                if (prefab == null && ObjectDB.instance != null) prefab = ObjectDB.instance.GetItemPrefab(name);
                if (prefab != null) return name;
            }
            throw new InvalidOperationException("No compatible vanilla unarmed prefab is available.");
        }

        private enum DamageKind { Pierce, Poison, Frost }
        /// <summary>
        /// Plain data holder, filled only through MakeTier.
        /// </summary>
        private sealed class Tier
        {
            public string Id, Name, Description, Station;
            public int StationLevel;
            public float Blunt, Stamina;
            public HitData.DamageTypes Damage;
            public Color Tint;
            public RequirementConfig[] Requirements;
        }

        /// <summary>
        /// Ordered by progression: station goes from workbench level 1 to forge level 4, blunt from
        /// 12 to 40, and stamina from 6 to 8. Each Reqs tuple is item, base amount and extra amount
        /// per quality level.
        /// </summary>
        private static readonly Tier[] Tiers =
        {
            MakeTier("ThornboundClaws", "Thornbound Claws", "Hide straps and meadow thorns turn bare hands into a hunter's first weapon.", "piece_workbench", 1, 12f, 4f, DamageKind.Pierce, 6f, new Color(0.62f, 0.78f, 0.42f), Reqs(("Wood", 10, 5), ("LeatherScraps", 8, 4), ("Flint", 6, 3))),
            MakeTier("GreydwarfTalons", "Greydwarf Talons", "Forest eyes set in core wood: the wild lends its spite to your grip.", "forge", 1, 18f, 6f, DamageKind.Pierce, 6f, new Color(0.45f, 0.70f, 0.35f), Reqs(("RoundLog", 10, 2), ("GreydwarfEye", 10, 5), ("DeerHide", 4, 2))),
            MakeTier("RootboundTalons", "Rootbound Talons", "Living root grows through the knuckles and weeps swamp venom.", "forge", 2, 24f, 8f, DamageKind.Poison, 7f, new Color(0.35f, 0.62f, 0.30f), Reqs(("ElderBark", 12, 2), ("Root", 6, 3), ("Guck", 8, 4))),
            MakeTier("FrostfangClaws", "Frostfang Claws", "Wolf fang and silver keep the mountain's bite locked in every strike.", "forge", 3, 32f, 10f, DamageKind.Frost, 7f, new Color(0.55f, 0.78f, 0.68f), Reqs(("FineWood", 12, 2), ("WolfFang", 8, 4), ("Silver", 6, 3))),
            MakeTier("WildfangTalons", "Wildfang Talons", "Lox hide and plains fibre bind claws that answer to nothing but the wild.", "forge", 4, 40f, 14f, DamageKind.Poison, 8f, new Color(0.72f, 0.76f, 0.34f), Reqs(("FineWood", 16, 3), ("LinenThread", 10, 2), ("LoxPelt", 4, 2))),
        };
    }
}
