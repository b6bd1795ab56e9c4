// Stand-in for the game's vanilla prefabs: blank placeholders, named as the plug-in looks them up, with the components it reads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds blank placeholder prefabs under one root and registers each with ZNetScene. Items are
/// also added to ObjectDB.m_items and given a localization word. Creatures get a Humanoid with
/// health, faction and boss flag, plus a visual child with an animator. Create calls
/// ZNetScene.instance, ObjectDB.instance and Localization.instance without null checks, so all
/// three must exist before it runs.
/// </summary>
static class VanillaPrefabs
{
    static Transform _root;

    internal static void Create(Transform root)
    {
        _root = root;
        // The player and the building tool.
        GameObject player = Prefab("Player", typeof(ZNetView), typeof(Rigidbody), typeof(ZSyncAnimation), typeof(Player), typeof(PlayerController));
        new GameObject("Visual").transform.SetParent(player.transform, false);
        player.transform.Find("Visual").gameObject.AddComponent<SkinnedMeshRenderer>();
        Animator animator = player.transform.Find("Visual").gameObject.AddComponent<Animator>();
        // In Unity, Animator.parameters has no setter and comes from an animator controller. This
        // stub lets the trigger list be assigned directly, with no controller.
        animator.parameters = new[] { "atgeir_attack0", "atgeir_secondary", "battleaxe_attack0", "bow_fire", "crossbow_fire", "emote_challenge", "emote_cheer", "emote_flex", "emote_roar", "gpower", "knife_secondary", "spear_throw", "staff_fireball0", "staff_fireball1", "staff_lightningshot", "staff_shield", "staff_summon", "staff_trollsummon", "swing_axe0", "swing_longsword0", "swing_sledge", "sword_secondary", "throw_bomb", "unarmed_attack0", "unarmed_kick" }
            .Select(n => new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Trigger }).ToArray();
        new GameObject("_HammerPieceTable", typeof(PieceTable)).transform.SetParent(Item("Hammer", ItemDrop.ItemData.ItemType.Tool).transform, false);
        Prefab("Player_tombstone", typeof(ZNetView), typeof(Rigidbody), typeof(TombStone));

        // Materials, food and trophies.
        foreach (string m in new[] { "Wood", "Stone", "Coins", "Flint", "Resin", "LeatherScraps", "DeerHide", "BoneFragments", "Copper", "Tin", "Bronze", "Iron", "Silver", "BlackMetal", "FineWood", "RoundLog", "ElderBark", "Crystal", "Obsidian", "Feathers", "GreydwarfEye", "SurtlingCore", "TrollHide", "Guck", "Chain", "LinenThread", "Thunderstone", "FreezeGland", "Ooze", "Entrails", "Root", "AncientSeed", "YggdrasilWood", "Eitr", "BronzeNails", "Honey", "Coal", "Dandelion", "Thistle", "Bloodbag", "Needle", "Blueberries", "Cloudberry", "BarleyFlour", "Tar", "Wisp", "WolfFang", "WolfPelt", "LoxPelt", "WitheredBone", "Turnip", "DewKissedBerries", "GoblinTotem", "FlametalNew" })
            Item(m, ItemDrop.ItemData.ItemType.Material, stack: 50);
        foreach (string t in new[] { "TrophyEikthyr", "TrophyTheElder", "TrophyBonemass", "TrophyDragonQueen", "TrophyGoblinKing", "TrophySeekerQueen", "TrophyFader", "TrophyGreydwarf", "TrophyBoar", "TrophyDeer", "TrophyWolf", "TrophyDraugr", "TrophyDraugrElite", "TrophyAbomination", "TrophyBlob", "TrophyDeathsquito", "TrophyFenring", "TrophyGjall", "TrophyLox", "TrophySGolem", "TrophySerpent", "TrophySkeleton", "TrophySkeletonPoison", "TrophySurtling", "TrophyValkyrie", "TrophyWraith", "TrophyHare", "TrophyHatchling", "TrophySeeker", "TrophyGoblinShaman", "TrophyBear", "TrophyGoblinBrute", "TrophyUlv" })
            Item(t, ItemDrop.ItemData.ItemType.Trophy, stack: 20);
        Food("Raspberry", 7f, 20f, 0f); Food("QueensJam", 14f, 40f, 44f); Food("TurnipStew", 18f, 55f, 0f); Food("Eyescream", 21f, 65f, 0f); Food("BloodPudding", 25f, 75f, 0f);
        foreach (string m in new[] { "MeadHealthMinor", "MeadHealthMedium", "MeadStaminaMinor", "MeadStaminaMedium", "TankardOdin", "BombOoze" })
            Item(m, ItemDrop.ItemData.ItemType.Consumable, stack: 10);

        // Weapons, shields and armour, with the skill each trains.
        Weapon("Club", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Clubs, blunt: 12f);
        Weapon("MaceBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Clubs, blunt: 35f);
        Weapon("MaceIron", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Clubs, blunt: 55f);
        Weapon("SledgeIron", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Clubs, blunt: 80f);
        Weapon("SledgeStagbreaker", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Clubs, blunt: 20f);
        Weapon("SledgeDemolisher", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Clubs, blunt: 140f);
        Weapon("SwordIron", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords, slash: 55f);
        Weapon("AxeIron", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Axes, slash: 42f);
        Weapon("AxeBlackMetal", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Axes, slash: 62f);
        Weapon("KnifeBlackMetal", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Knives, slash: 42f);
        Weapon("SpearBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Spears, pierce: 35f);
        Weapon("SpearChitin", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Spears, pierce: 30f);
        Weapon("AtgeirBlackmetal", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Polearms, pierce: 95f);
        Weapon("Torch", ItemDrop.ItemData.ItemType.Torch, Skills.SkillType.Clubs, fire: 19f);
        Weapon("FistFenrirClaw", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Unarmed, slash: 75f);
        Weapon("BowFineWood", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows, pierce: 32f);
        Weapon("BowHuntsman", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows, pierce: 42f);
        Weapon("BowDraugrFang", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows, pierce: 47f);
        Weapon("BowSpineSnap", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows, pierce: 62f);
        Weapon("CrossbowArbalest", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Crossbows, pierce: 130f);
        Weapon("CrossbowRipper", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Crossbows, pierce: 150f);
        Weapon("StaffFireball", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, fire: 60f, eitr: 35f);
        Weapon("StaffClusterbomb", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, fire: 60f, eitr: 50f);
        Weapon("StaffIceShards", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, frost: 10f, eitr: 5f);
        Weapon("StaffLightning", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, lightning: 40f, eitr: 15f);
        Weapon("StaffShield", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.BloodMagic, eitr: 60f);
        Weapon("StaffGreenRoots", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, poison: 20f, eitr: 30f);
        foreach (string b in new[] { "BoltBone", "BoltIron", "BoltBlackmetal", "BoltCarapace", "ArrowBronze", "ArrowWood", "ArrowSilver", "ArrowCarapace" })
            Item(b, ItemDrop.ItemData.ItemType.Ammo, stack: 100).GetComponent<ItemDrop>().m_itemData.m_shared.m_damages.m_pierce = 30f;
        foreach (string sh in new[] { "ShieldWood", "ShieldBronzeBuckler", "ShieldBanded", "ShieldIronSquare", "ShieldIronTower", "ShieldSerpentscale", "ShieldSilver", "ShieldCarapaceBuckler" })
            Item(sh, ItemDrop.ItemData.ItemType.Shield).GetComponent<ItemDrop>().m_itemData.m_shared.m_skillType = Skills.SkillType.Blocking;
        foreach (string a in new[] { "ArmorLeatherChest", "ArmorBronzeChest", "ArmorIronChest", "ArmorWolfChest", "ArmorPaddedCuirass" })
            Item(a, ItemDrop.ItemData.ItemType.Chest).GetComponent<ItemDrop>().m_itemData.m_shared.m_armor = 20f;
        Item("ArmorIronLegs", ItemDrop.ItemData.ItemType.Legs).GetComponent<ItemDrop>().m_itemData.m_shared.m_armor = 20f;

        // Creatures: health, faction, and bosses.
        foreach (var (name, health, faction) in new[] {
            ("Greydwarf", 40f, Character.Faction.ForestMonsters), ("Greydwarf_Elite", 150f, Character.Faction.ForestMonsters), ("Greydwarf_Shaman", 60f, Character.Faction.ForestMonsters),
            ("Troll", 600f, Character.Faction.ForestMonsters), ("Neck", 5f, Character.Faction.AnimalsVeg), ("Boar", 10f, Character.Faction.AnimalsVeg), ("Deer", 10f, Character.Faction.AnimalsVeg),
            ("Draugr", 100f, Character.Faction.Undead), ("Draugr_Elite", 200f, Character.Faction.Undead), ("Blob", 50f, Character.Faction.Undead), ("Wraith", 100f, Character.Faction.Undead),
            ("Abomination", 800f, Character.Faction.Undead), ("Skeleton_Friendly", 40f, Character.Faction.Undead), ("Wolf", 80f, Character.Faction.MountainMonsters),
            ("Fenring", 150f, Character.Faction.MountainMonsters), ("StoneGolem", 800f, Character.Faction.MountainMonsters), ("Hatchling", 100f, Character.Faction.MountainMonsters),
            ("Bjorn", 400f, Character.Faction.AnimalsVeg), ("Lox", 1000f, Character.Faction.AnimalsVeg), ("Crow", 5f, Character.Faction.AnimalsVeg), ("Surtling", 20f, Character.Faction.Demon),
            ("Goblin", 175f, Character.Faction.PlainsMonsters), ("GoblinBrute", 800f, Character.Faction.PlainsMonsters), ("GoblinShaman", 100f, Character.Faction.PlainsMonsters), ("Deathsquito", 10f, Character.Faction.PlainsMonsters),
            ("Seeker", 200f, Character.Faction.MistlandsMonsters), ("SeekerBrute", 1200f, Character.Faction.MistlandsMonsters), ("Gjall", 1200f, Character.Faction.MistlandsMonsters), ("Tick", 20f, Character.Faction.MistlandsMonsters),
            ("Charred_Melee", 700f, Character.Faction.Undead), ("Charred_Archer", 500f, Character.Faction.Undead), ("Charred_Mage", 600f, Character.Faction.Undead), ("Charred_Twitcher_Summoned", 30f, Character.Faction.Undead),
            ("Morgen", 2500f, Character.Faction.Demon), ("Asksvin", 500f, Character.Faction.AnimalsVeg), ("FallenValkyrie", 3000f, Character.Faction.Undead), ("BlobLava", 300f, Character.Faction.Demon) })
            Creature(name, health, faction);
        // Bosses: each death sets its world key.
        foreach (var (name, health, key) in new[] { ("Eikthyr", 500f, "defeated_eikthyr"), ("gd_king", 2500f, "defeated_gdking"), ("Bonemass", 5000f, "defeated_bonemass"), ("Dragon", 7500f, "defeated_dragon"),
            ("GoblinKing", 10000f, "defeated_goblinking"), ("SeekerQueen", 12500f, "defeated_queen"), ("Fader", 20000f, "defeated_fader") })
            Creature(name, health, Character.Faction.Boss, boss: true).GetComponent<Character>().m_defeatSetGlobalKey = key;

        // Projectiles and effects.
        foreach (string pr in new[] { "ancientbarkspear_projectile", "bronzespear_projectile", "staff_lightning_projectile", "oozebomb_projectile", "GoblinSpear_projectile", "Imp_fireball_projectile", "staff_iceshard_projectile", "projectile_meteor_fader", "projectile_meteor", "arrow_wood_projectile", "bolt_carapace_projectile", "staff_fireball_projectile" })
            Prefab(pr, typeof(Projectile));
        // A thrown bomb falls as it flies.
        ZNetScene.instance.GetPrefab("oozebomb_projectile").GetComponent<Projectile>().m_gravity = 9.81f;
        foreach (string fx in new[] { "vfx_HitSparks", "sfx_offering", "vfx_odin_despawn", "vfx_gdking_stomp", "vfx_Potion_health_medium", "vfx_clubhit", "fx_StaffShield_Hit", "vfx_lightningstaff_fire", "fx_summon_start", "fx_charred_summoned_death", "vfx_Potion_stamina_medium", "fx_eikthyr_stomp", "vfx_blood_hit", "sfx_gdking_stomp", "vfx_bush_destroyed", "sfx_thunder", "fx_iceshard_hit", "sfx_imp_fireball_launch", "fx_summon_skeleton_spawn", "vfx_spear_hit", "vfx_offering", "vfx_Hatchling_death", "vfx_Dodge", "fx_fenring_icenova", "fx_fader_meteor_hit", "vfx_gdking_rootspawn", "vfx_StaffShield", "fx_Bonemass_aoe_start", "vfx_rock_destroyed", "vfx_blob_attack", "sfx_trollfire_roar", "sfx_fader_meteor_start", "fx_summon_skeleton", "fx_iceshard_launch", "vfx_skeleton_hit", "vfx_poison", "vfx_odin_transform", "vfx_blob_death", "vfx_arrowhit", "sfx_wolf_howl", "fx_summon_twitcher_spawn", "fx_gdking_rootspawn", "fx_crystal_break", "vfx_goblin_meteor_hit", "vfx_blobdeath", "vfx_Place_bed", "vfx_Freezing", "vfx_Burning", "sfx_wraith_alerted", "sfx_trap_arm", "sfx_skull_summon_skeleton", "sfx_goblin_bomb", "sfx_build_hammer_wood", "sfx_bow_fire", "sfx_blocked", "sfx_blob_attack", "fx_eikthyr_forwardshockwave", "fx_Lightning", "lightningAOE", "demister_ball" })
            Prefab(fx, typeof(ParticleSystem));

        // Pieces and crafting stations.
        GameObject ward = Prefab("guard_stone", typeof(ZNetView), typeof(Piece), typeof(PrivateArea), typeof(MeshRenderer));
        GameObject area = new GameObject("AreaMarker");
        area.transform.SetParent(ward.transform, false);
        area.AddComponent<CircleProjector>();
        foreach (string piece in new[] { "stone_floor_2x2", "stone_pillar", "blackmarble_floor" })
            Prefab(piece, typeof(ZNetView), typeof(Piece), typeof(MeshRenderer), typeof(BoxCollider));
        Prefab("piece_brazierfloor01", typeof(ZNetView), typeof(Piece), typeof(MeshRenderer), typeof(Light));
        Prefab("odin", typeof(MeshRenderer), typeof(Animator));
        foreach (string station in new[] { "piece_workbench", "forge", "piece_cauldron" })
            Prefab(station, typeof(ZNetView), typeof(Piece), typeof(CraftingStation)).GetComponent<CraftingStation>().m_name = "$piece_" + station;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(_root, false);
        foreach (Type t in components) go.AddComponent(t);
        ZNetScene.instance.AddPrefab(go);
        return go;
    }

    static GameObject Item(string name, ItemDrop.ItemData.ItemType type, int stack = 1)
    {
        GameObject go = Prefab(name, typeof(ZNetView), typeof(ItemDrop));
        ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        Localization.instance.AddWord("item_" + name.ToLowerInvariant(), name);
        shared.m_itemType = type;
        shared.m_maxStackSize = stack;
        // Each icon is a blank 64 by 64 texture named after the item, not game art.
        shared.m_icons = new[] { Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)) };
        go.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = go;
        ObjectDB.instance.m_items.Add(go);
        return go;
    }

    static void Food(string name, float health, float stamina, float eitr)
    {
        ItemDrop.ItemData.SharedData shared = Item(name, ItemDrop.ItemData.ItemType.Consumable, stack: 20).GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_food = health; shared.m_foodStamina = stamina; shared.m_foodEitr = eitr; shared.m_foodBurnTime = 1200f; shared.m_foodRegen = 2f;
    }

    static void Weapon(string name, ItemDrop.ItemData.ItemType type, Skills.SkillType skill, float blunt = 0f, float slash = 0f, float pierce = 0f, float fire = 0f, float frost = 0f, float lightning = 0f, float poison = 0f, float eitr = 0f)
    {
        ItemDrop.ItemData.SharedData shared = Item(name, type).GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_skillType = skill;
        HitData.DamageTypes d = shared.m_damages;
        d.m_blunt = blunt; d.m_slash = slash; d.m_pierce = pierce; d.m_fire = fire; d.m_frost = frost; d.m_lightning = lightning; d.m_poison = poison;
        shared.m_attack.m_attackEitr = eitr;
        shared.m_attack.m_attackStamina = eitr > 0f ? 0f : 10f;
    }

    static GameObject Creature(string name, float health, Character.Faction faction, bool boss = false)
    {
        GameObject go = Prefab(name, typeof(ZNetView), typeof(Rigidbody), typeof(Humanoid), typeof(MonsterAI), typeof(CharacterDrop));
        GameObject visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        visual.AddComponent<SkinnedMeshRenderer>();
        // Every creature gets only these two animator parameters, forward_speed and attack.
        visual.AddComponent<Animator>().parameters = new[] { new AnimatorControllerParameter { name = "forward_speed", type = AnimatorControllerParameterType.Float }, new AnimatorControllerParameter { name = "attack", type = AnimatorControllerParameterType.Trigger } };
        Humanoid c = go.GetComponent<Humanoid>();
        c.m_name = "$enemy_" + name.ToLowerInvariant();
        Localization.instance.AddWord("enemy_" + name.ToLowerInvariant(), name);
        c.m_health = health;
        c.m_faction = faction;
        c.m_boss = boss;
        return go;
    }
}
