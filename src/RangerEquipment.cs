/*
 * Defines five Ranger crossbow tiers, each with a matching bolt item, and registers them with
 * Jotunn once vanilla prefabs exist. Register only subscribes to the event. The handler walks the
 * static Tiers table. For each tier it clones a vanilla crossbow or bolt prefab, overwrites the
 * clone's shared item data with the tier's stats, tints its materials, passes it to
 * ClassEquipment.Decorate and adds it to ItemManager. Crossbow and bolt creation are tried
 * separately, so one failure leaves out only that item.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor
{
    public static class RangerEquipment
    {
        private const string Prefix = "WotG_Ranger_";
        /// <summary>
        /// Set on the first run of RegisterItems, so a second delivery of the event, such as from
        /// Register being called twice, adds nothing.
        /// </summary>
        private static bool _registered;

        private sealed class Tier
        {
            public string Id,Name,Description,Station;
            public int StationLevel;
            public float WeaponDamage,BoltDamage,Stamina;
            public Color Tint;
            public RequirementConfig[] WeaponRequirements,BoltRequirements;
        }

        /// <summary>
        /// Arguments follow MakeTier's order: Flintlock needs workbench level 1 and has 18 crossbow
        /// pierce, 8 bolt pierce and 14 attack stamina. Each Reqs tuple is item, amount and amount
        /// per quality level. Bolt recipes use 0 per level because bolts have max quality 1.
        /// </summary>
        private static readonly Tier[] Tiers =
        {
            MakeTier("Flintlock","Flint-Latched Crossbow","A crude hunting crossbow held together with hide, wood and a stubborn flint latch.","piece_workbench",1,18,8,14,new Color(0.72f,0.58f,0.38f),Reqs(("Wood",10,5),("LeatherScraps",6,3),("Flint",8,4)),Reqs(("Wood",2,0),("Flint",1,0))),
            MakeTier("BronzeArbalest","Bronze Arbalest","Core wood and bronze turn the hunter's tool into a reliable Black Forest weapon.","forge",1,27,12,16,new Color(0.72f,0.52f,0.28f),Reqs(("RoundLog",10,2),("Bronze",8,4),("DeerHide",4,2)),Reqs(("RoundLog",2,0),("Bronze",1,0))),
            MakeTier("Ironwood","Ironwood Crossbow","Ancient bark and swamp iron give this stock the patience to survive a brutal draw.","forge",2,38,17,18,new Color(0.46f,0.58f,0.35f),Reqs(("ElderBark",12,2),("Iron",10,4),("Root",4,2)),Reqs(("ElderBark",2,0),("Iron",1,0))),
            MakeTier("Froststring","Froststring Crossbow","A silver mechanism and frozen sinew make every mountain shot unnaturally clean.","forge",3,51,23,20,new Color(0.58f,0.76f,0.92f),Reqs(("FineWood",12,2),("Silver",10,4),("WolfPelt",4,2),("Obsidian",6,3)),Reqs(("Obsidian",2,0),("Silver",1,0),("Feathers",1,0))),
            MakeTier("BlackmetalRepeater","Blackmetal Repeater","Linen cables and a black-metal lock cycle heavy bolts with ruthless plains precision.","forge",4,65,30,22,new Color(0.36f,0.58f,0.52f),Reqs(("FineWood",16,3),("BlackMetal",12,4),("LinenThread",10,2),("Needle",4,2)),Reqs(("BlackMetal",1,0),("Needle",1,0),("LinenThread",1,0)))
        };

        public static void Register() { PrefabManager.OnVanillaPrefabsAvailable += RegisterItems; }

        private static void RegisterItems()
        {
            if (_registered) return;
            _registered = true;
            int crossbows=0,bolts=0;
            foreach (Tier tier in Tiers)
            {
                // Each item has its own try, so an exception such as a missing clone source is
                // logged and only that item is left out of the count. The final log then reads,
                // say, 4/5 crossbows.
                try { AddCrossbow(tier); crossbows++; }
                catch (System.Exception ex) { Jotunn.Logger.LogError($"Could not register Ranger crossbow {tier.Name}: {ex}"); }
                try { AddBolts(tier); bolts++; }
                catch (System.Exception ex) { Jotunn.Logger.LogError($"Could not register Ranger bolts for {tier.Name}: {ex}"); }
            }
            // Unsubscribing after the loop stops later firings of the event from reaching this
            // handler.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterItems;
            Jotunn.Logger.LogInfo($"Registered {crossbows}/{Tiers.Length} Ranger crossbows and {bolts}/{Tiers.Length} bolt tiers.");
        }

        private static void AddCrossbow(Tier tier)
        {
            ItemConfig config=Config(tier.Name,tier.Description,tier.Station,tier.StationLevel,1,tier.WeaponRequirements);
            // The prefab name is Prefix plus the tier Id, e.g. WotG_Ranger_Flintlock. The clone
            // source is the first of the two vanilla crossbows that can be found.
            CustomItem item=new CustomItem($"{Prefix}{tier.Id}",ResolveClone("CrossbowArbalest","CrossbowRipper"),config);
            ItemDrop.ItemData.SharedData shared=item.ItemDrop.m_itemData.m_shared;
            shared.m_name=tier.Name;
            shared.m_description=tier.Description;
            shared.m_skillType=Skills.SkillType.Crossbows;
            shared.m_maxQuality=4;
            // Durability scales with damage: Flintlock gets 90 + 18 = 108 and BlackmetalRepeater
            // gets 155, plus 45 per quality level.
            shared.m_maxDurability=90f+tier.WeaponDamage;
            shared.m_durabilityPerLevel=45f;
            // A new DamageTypes replaces the cloned weapon's whole damage spread, so pierce is the
            // only damage left.
            shared.m_damages=new HitData.DamageTypes{m_pierce=tier.WeaponDamage};
            shared.m_attack.m_attackStamina=tier.Stamina;
            Tint(item.ItemPrefab,tier.Tint);
            ClassEquipment.Decorate(item,PlayerClass.Ranger,"crossbow",tier.Tint);
            ItemManager.Instance.AddItem(item);
        }

        private static void AddBolts(Tier tier)
        {
            // Strips the weapon word from the tier name: Flint-Latched Crossbow gives
            // Flint-Latched Bolts and Bronze Arbalest gives Bronze Bolts. Blackmetal Repeater
            // matches neither and gives Blackmetal Repeater Bolts.
            string name=$"{tier.Name.Replace(" Crossbow","").Replace(" Arbalest","")} Bolts";
            string description=$"A bundle of bolts balanced for the {tier.Name}.";
            // One craft yields 20 bolts. The Bolt suffix on the Id keeps this prefab name distinct
            // from the same tier's crossbow.
            ItemConfig config=Config(name,description,tier.Station,tier.StationLevel,20,tier.BoltRequirements);
            CustomItem item=new CustomItem($"{Prefix}{tier.Id}Bolt",ResolveClone("BoltBone","BoltIron","BoltBlackmetal","BoltCarapace"),config);
            ItemDrop.ItemData.SharedData shared=item.ItemDrop.m_itemData.m_shared;
            shared.m_name=name;
            shared.m_description=description;
            shared.m_maxStackSize=100;
            shared.m_maxQuality=1;
            shared.m_damages=new HitData.DamageTypes{m_pierce=tier.BoltDamage};
            Tint(item.ItemPrefab,tier.Tint);
            ClassEquipment.Decorate(item,PlayerClass.Ranger,"bolts",tier.Tint);
            ItemManager.Instance.AddItem(item);
        }

        /// <summary>
        /// Crafting and repair use the same station, and amount is how many items one craft
        /// produces.
        /// </summary>
        private static ItemConfig Config(string name,string description,string station,int stationLevel,int amount,RequirementConfig[] requirements)
        {
            return new ItemConfig
            {
                Name=name,
                Description=description,
                CraftingStation=station,
                RepairStation=station,
                MinStationLevel=stationLevel,
                Amount=amount,
                Requirements=requirements
            };
        }

        private static Tier MakeTier(string id,string name,string description,string station,int level,float weaponDamage,
            float boltDamage,float stamina,Color tint,RequirementConfig[] weaponRequirements,RequirementConfig[] boltRequirements)
        {
            return new Tier
            {
                Id=id,Name=name,Description=description,Station=station,StationLevel=level,
                WeaponDamage=weaponDamage,BoltDamage=boltDamage,Stamina=stamina,Tint=tint,
                WeaponRequirements=weaponRequirements,BoltRequirements=boltRequirements
            };
        }

        private static RequirementConfig[] Reqs(params (string item,int amount,int perLevel)[] values)
        {
            RequirementConfig[] result=new RequirementConfig[values.Length];
            // The final true is passed as Jotunn's recover flag for each requirement.
            for (int i=0;i<values.Length;i++) result[i]=new RequirementConfig(values[i].item,values[i].amount,values[i].perLevel,true);
            return result;
        }

        /// <summary>
        /// Multiplies each material's colour channels by the tint and keeps alpha, so a channel can
        /// only darken or stay the same. A white material under the Flintlock tint becomes (0.72,
        /// 0.58, 0.38). Inactive child renderers are included, and materials without _Color are
        /// skipped.
        /// </summary>
        private static void Tint(GameObject prefab,Color tint)
        {
            if (prefab==null) return;
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
                foreach (Material material in renderer.materials)
                {
                    if (material!=null && material.HasProperty("_Color"))
                    {
                        Color c=material.color;
                        material.color=new Color(c.r*tint.r,c.g*tint.g,c.b*tint.b,c.a);
                    }
                }
        }

        /// <summary>
        /// Returns the first name found, either in Jotunn's prefab cache or, when ObjectDB exists,
        /// among ObjectDB item prefabs. The lookup only proves the prefab exists, and CustomItem
        /// clones by the returned name. The exception thrown when nothing matches is caught per
        /// item in RegisterItems.
        /// </summary>
        private static string ResolveClone(params string[] names)
        {
            foreach (string name in names)
            {
                GameObject prefab=PrefabManager.Instance.GetPrefab(name);
                if (prefab==null && ObjectDB.instance!=null) prefab=ObjectDB.instance.GetItemPrefab(name);
                if (prefab!=null) return name;
            }
            throw new System.InvalidOperationException("No compatible vanilla Ranger equipment prefab is available.");
        }
    }
}
