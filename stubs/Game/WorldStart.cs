// Stand-in for the game's start of a world: the managers, the vanilla prefab placeholders, the local player and building a piece.
using System;
using System.Linq;
using UnityEngine;

public static class World
{
    /// <summary>Raised once the vanilla prefabs exist (the libraries hook it).</summary>
    public static event Action PrefabsReady;
    public static GameObject Root { get; private set; }
    public const long LocalPeerId = 7001;

    /// <summary>Creates the managers of a single-player world and its vanilla prefabs, then says the prefabs are ready.</summary>
    public static void Start()
    {
        if (Root != null) return;
        Root = new GameObject("_GameMain");
        foreach (Type t in new[] { typeof(ZNet), typeof(ZNetScene), typeof(ObjectDB), typeof(Game), typeof(ZoneSystem), typeof(EnvMan), typeof(RandEventSystem), typeof(MessageHud), typeof(Hud), typeof(Minimap), typeof(InventoryGui), typeof(Menu), typeof(Chat), typeof(Console), typeof(TextInput) })
            Root.AddComponent(t);
        new GameObject("Main Camera").AddComponent<GameCamera>();
        ZRoutedRpc.instance = new ZRoutedRpc(LocalPeerId);
        GameObject prefabRoot = new GameObject("_VanillaPrefabs");
        prefabRoot.SetActive(false);
        VanillaPrefabs.Create(prefabRoot.transform);
        PrefabsReady?.Invoke();
    }

    /// <summary>Spawns the local player at the point and reads the player saved in the profile, if any.</summary>
    public static Player SpawnPlayer(Vector3 at)
    {
        GameObject go = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), at, Quaternion.identity);
        go.name = "Player";
        Player player = go.GetComponent<Player>();
        player.SetLocalPlayer();
        player.SetPlayerID(LocalPeerId, "Viking");
        ZPackage saved = Game.instance != null ? Game.instance.GetPlayerProfile().SavedPlayer : null;
        if (saved != null) { saved.SetPos(0); player.Load(saved); }
        return player;
    }

    /// <summary>Places a piece of the hammer's table at the point, paying its resources from the builder's inventory.</summary>
    public static GameObject PlacePiece(Player builder, string pieceName, Vector3 at)
    {
        PieceTable table = ObjectDB.instance.GetItemPrefab("Hammer")?.GetComponentInChildren<PieceTable>(true);
        GameObject prefab = table?.m_pieces.FirstOrDefault(p => p.name == pieceName);
        if (prefab == null) { builder.Message(MessageHud.MessageType.Center, "Unknown piece: " + pieceName); return null; }
        Piece piece = prefab.GetComponent<Piece>();
        Inventory inv = builder.GetInventory();
        foreach (Piece.Requirement r in piece.m_resources)
            if (inv.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount) { builder.Message(MessageHud.MessageType.Center, "$msg_missingrequirement"); return null; }
        foreach (Piece.Requirement r in piece.m_resources) inv.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.m_amount);
        GameObject placed = UnityEngine.Object.Instantiate(prefab, at, builder.transform.rotation);
        placed.name = pieceName;
        return placed;
    }
}
