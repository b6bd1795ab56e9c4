// Stand-in for the game's vanilla prefabs: blank placeholders, named as the plug-in looks them up, with the components it reads.
using System;
using System.Collections.Generic;
using UnityEngine;

static class VanillaPrefabs
{
    static Transform _root;

    internal static void Create(Transform root)
    {
        _root = root;
        // The player and the building tool.
        GameObject player = Prefab("Player", typeof(ZNetView), typeof(Rigidbody), typeof(ZSyncAnimation), typeof(Player), typeof(PlayerController));
        new GameObject("Visual").transform.SetParent(player.transform, false);
        player.transform.Find("Visual").gameObject.AddComponent<Animator>();
        Item("Hammer", ItemDrop.ItemData.ItemType.Tool).AddComponent<PieceTable>().name = "_HammerPieceTable";
        Prefab("Player_tombstone", typeof(ZNetView), typeof(Rigidbody), typeof(TombStone));

        // Materials.
        foreach (string m in new[] { "Wood", "Stone", "Coins", "Flint", "Resin", "LeatherScraps", "DeerHide", "BoneFragments", "Copper", "Tin", "Bronze", "Iron", "Silver", "BlackMetal", "FineWood", "RoundLog", "ElderBark", "Crystal", "Obsidian", "Feathers", "GreydwarfEye", "SurtlingCore", "TrollHide", "Guck", "Chain", "LinenThread", "Thunderstone", "FreezeGland", "Ooze", "Entrails", "Root", "AncientSeed", "YggdrasilWood", "Eitr", "BronzeNails", "Honey", "Coal", "Dandelion", "Thistle", "Bloodbag", "Needle", "Raspberry", "Blueberries", "Cloudberry", "BarleyFlour" })
            Item(m, ItemDrop.ItemData.ItemType.Material, stack: 50);
        // Trophies.
        foreach (string t in new[] { "TrophyEikthyr", "TrophyTheElder", "TrophyBonemass", "TrophyDragonQueen", "TrophyGoblinKing", "TrophySeekerQueen", "TrophyFader", "TrophyGreydwarf", "TrophyBoar", "TrophyDeer", "TrophyWolf", "TrophyDraugr" })
            Item(t, ItemDrop.ItemData.ItemType.Trophy, stack: 20);

        // Creatures.
        Creature("Greydwarf", 40f, Character.Faction.ForestMonsters);
        Creature("Draugr", 100f, Character.Faction.Undead);
        Creature("Neck", 5f, Character.Faction.AnimalsVeg);
        Creature("Eikthyr", 500f, Character.Faction.Boss, boss: true);

        // Pieces.
        GameObject ward = Prefab("guard_stone", typeof(ZNetView), typeof(Piece), typeof(PrivateArea));
        GameObject area = new GameObject("AreaMarker");
        area.transform.SetParent(ward.transform, false);
        area.AddComponent<CircleProjector>();
        Prefab("stone_floor_2x2", typeof(ZNetView), typeof(Piece), typeof(MeshRenderer));
        Prefab("stone_pillar", typeof(ZNetView), typeof(Piece), typeof(MeshRenderer));
        Prefab("piece_brazierfloor01", typeof(ZNetView), typeof(Piece), typeof(MeshRenderer), typeof(Light));
        Prefab("odin", typeof(MeshRenderer));

        // Effects played when a path or talent is taken or reset.
        foreach (string e in new[] { "vfx_odin_despawn", "sfx_offering", "vfx_offering" })
            Prefab(e);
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
        shared.m_itemType = type;
        shared.m_maxStackSize = stack;
        shared.m_icons = new[] { Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)) };
        go.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = go;
        ObjectDB.instance.m_items.Add(go);
        return go;
    }

    static GameObject Creature(string name, float health, Character.Faction faction, bool boss = false)
    {
        GameObject go = Prefab(name, typeof(ZNetView), typeof(Rigidbody), typeof(Humanoid), typeof(MonsterAI), typeof(CharacterDrop));
        Humanoid c = go.GetComponent<Humanoid>();
        c.m_name = "$enemy_" + name.ToLowerInvariant();
        c.m_health = health;
        c.m_faction = faction;
        c.m_boss = boss;
        return go;
    }
}
