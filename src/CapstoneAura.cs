using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    // Awakened capstones are PERMANENT, and so is a visual tell: while a player
    // holds their class's capstone, an aura sits on the body. It SHOWS rather
    // than DECLARES what the player became — the class, and nothing else.
    // Gameplay bonuses (HasCapstone) are unchanged.
    //
    // Presence is synced: an Auras dictionary holds one child object per
    // player on EVERY client rather than a single global one.
    // Update() writes the local
    // player's aura class to cdv_aura on its ZDO, then for every player
    // decides visibility independently —
    // CapstoneAuraVisibility is per-client presentation only, never synced
    // and never affects what another player sees of this one.
    public static class CapstoneAura
    {
        private const string ZdoKey = "cdv_aura";

        // Roleplay accessibility: renders every aura, hides only this client's
        // own, or hides them all — gameplay bonuses and what other players see
        // are never affected.
        private static ConfigEntry<CapstoneAuraVisibility> Visibility;

        private static readonly Dictionary<Player, GameObject> Auras = new Dictionary<Player, GameObject>();
        private static readonly Dictionary<Player, PlayerClass> AuraClass = new Dictionary<Player, PlayerClass>();

        public static void Update(Player local)
        {
            EnsureConfig();

            if (!ClassiPlugin.TalentsEnabled || local == null)
            {
                // Disabling talents or losing the local player clears every aura on this client,
                // including those of other players.
                RemoveAll();
                return;
            }

            PlayerClass cls = ClassSystem.GetClass(local);
            bool shouldHave = cls != PlayerClass.None && TalentSystem.HasCapstone(local);

            // Sync the local player's eligibility so every other viewer sees the same thing.
            ZNetView nview = local.m_nview;
            if (nview != null && nview.IsValid())
            {
                // Zero means no aura; any positive value is the PlayerClass cast to int, so
                // PlayerClass.None must stay at or below zero for viewers to skip it.
                nview.GetZDO().Set(ZdoKey, shouldHave ? (int)cls : 0);
            }

            // Before the plugin instance exists no config is bound, so every aura is rendered by
            // default.
            CapstoneAuraVisibility vis = Visibility != null ? Visibility.Value : CapstoneAuraVisibility.All;

            if (vis == CapstoneAuraVisibility.Off)
            {
                RemoveAll();
                return;
            }

            HashSet<Player> eligible = new HashSet<Player>();
            foreach (Player player in Player.GetAllPlayers())
            {
                if (player == null) continue;
                // OthersOnly skips the local player before eligibility is recorded, so the sweep
                // below removes any aura already on it.
                if (player == local && vis == CapstoneAuraVisibility.OthersOnly) continue;

                // The local player's code comes from this frame's values rather than its own ZDO,
                // so a just-changed class shows without waiting for a round trip.
                int code = player == local
                    ? (shouldHave ? (int)cls : 0)
                    : (player.m_nview != null && player.m_nview.IsValid() ? player.m_nview.GetZDO().GetInt(ZdoKey, 0) : 0);

                // A missing key reads as 0, so players whose ZDO never carried cdv_aura show
                // nothing.
                if (code <= 0) continue;

                eligible.Add(player);
                Apply(player, (PlayerClass)code);
            }

            // ToList copies the keys because Remove mutates Auras during the loop; a destroyed
            // Player compares equal to null under Unity's overload, so its entry is dropped here
            // too.
            foreach (Player gone in Auras.Keys.ToList())
            {
                if (gone == null || !eligible.Contains(gone)) Remove(gone);
            }
        }

        private static void EnsureConfig()
        {
            if (Visibility != null || ClassiPlugin.Instance == null) return;

            Visibility = ClassiPlugin.Instance.Config.Bind("Accessibility", "CapstoneAuraVisibility", CapstoneAuraVisibility.All,
                "Which permanent capstone aura visuals this client renders: All, OthersOnly (hide your own), or Off. Gameplay bonuses and what other players see are unaffected.");
        }

        private static void Apply(Player player, PlayerClass cls)
        {
            // Reusing the existing object when the class is unchanged keeps Update cheap enough to
            // run every frame.
            if (Auras.TryGetValue(player, out GameObject go) && go != null
                && AuraClass.TryGetValue(player, out PlayerClass currentCls) && currentCls == cls)
            {
                return;
            }

            // The class changed (or no aura exists yet): rebuild this client's view.
            Remove(player);
            // The class is recorded before the object is built so the two dictionaries always hold
            // the same keys.
            AuraClass[player] = cls;

            go = new GameObject("cdv_capstone_aura");
            go.transform.SetParent(player.transform, false);
            // Sits at roughly chest height; the effect offsets below are relative to this point,
            // so a Ranger's -0.7 lands near the feet.
            go.transform.localPosition = new Vector3(0f, 0.9f, 0f);
            Auras[player] = go;

            Light light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.range = 5f;
            light.intensity = 2f;
            // Shadows are off because one light per eligible player is created and all of them are
            // visible to every viewer.
            light.shadows = LightShadows.None;

            switch (cls)
            {
                case PlayerClass.Mage: light.color = new Color(0.45f, 0.65f, 1f); break;
                case PlayerClass.Berserker: light.color = new Color(1f, 0.45f, 0.25f); break;
                case PlayerClass.Einherjar: light.color = new Color(1f, 0.9f, 0.5f); break;
                case PlayerClass.Guardian: light.color = new Color(0.75f, 0.85f, 1f); break;
                case PlayerClass.Druid: light.color = new Color(0.6f, 1f, 0.55f); break;
                case PlayerClass.Ranger: light.color = new Color(0.75f, 0.95f, 0.55f); break;
                default: light.color = new Color(0.45f, 1f, 0.5f); break;
            }

            string vfxName;
            Vector3 offset;
            float scale;
            switch (cls)
            {
                case PlayerClass.Mage: vfxName = "demister_ball"; offset = new Vector3(0.4f, 0.8f, 0f); scale = 0.8f; break;
                case PlayerClass.Berserker: vfxName = "vfx_Burning"; offset = new Vector3(0f, -0.6f, 0f); scale = 0.9f; break;
                case PlayerClass.Einherjar: vfxName = "fx_Lightning"; offset = new Vector3(0f, -0.8f, 0f); scale = 0.35f; break;
                case PlayerClass.Guardian: vfxName = "vfx_StaffShield"; offset = new Vector3(0f, 0.1f, 0f); scale = 0.5f; break;
                case PlayerClass.Druid: vfxName = "demister_ball"; offset = new Vector3(0f, 1.4f, 0f); scale = 0.5f; break;
                case PlayerClass.Ranger: vfxName = "vfx_Dodge"; offset = new Vector3(0f, -0.7f, 0f); scale = 0.7f; break;
                default: vfxName = "vfx_Freezing"; offset = new Vector3(0f, -0.6f, 0f); scale = 1f; break;
            }

            GameObject prefab = Effects.FindPrefab(vfxName);

            // An effect prefab that cannot be found leaves the light alone as the aura.
            if (prefab != null)
            {
                // The effect is parented to the aura object so it follows the player and is
                // destroyed with it.
                GameObject fx = Effects.InstantiateLocal(prefab, go.transform.position, Quaternion.identity, go.transform);
                fx.transform.localPosition = offset;
                fx.transform.localScale = Vector3.one * scale;

                // Every script on the copied effect is destroyed so it stays a static visual;
                // DestroyImmediate removes them before they run in this frame.
                foreach (MonoBehaviour behaviour in fx.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    Object.DestroyImmediate(behaviour);
                }
            }
        }

        private static void Remove(Player player)
        {
            if (Auras.TryGetValue(player, out GameObject go) && go != null)
            {
                // Destroy is deferred to the end of the frame, but the dictionary entries are
                // cleared at once so Apply can rebuild in the same frame.
                Object.Destroy(go);
            }

            Auras.Remove(player);
            AuraClass.Remove(player);
        }

        private static void RemoveAll()
        {
            foreach (GameObject go in Auras.Values)
            {
                if (go != null) Object.Destroy(go);
            }

            Auras.Clear();
            AuraClass.Clear();
        }
    }
}
