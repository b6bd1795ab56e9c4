/*
 * Pulls a player out of the high-altitude trial and training halls and tidies up after them.
 * Return points are stored in the player's custom data as a world id plus coordinates. Arm and
 * RememberTemple write these points, and HomePoint reads them, falling back in turn to the temple
 * spot, the custom spawn point, the start temple and finally a fixed point. Update pulls back a
 * player found inside a hall when no trial, training session or intentional move is running. The
 * Harmony patches installed by Apply turn lethal damage inside a hall into a defeat, move
 * tombstones out of a hall, and abort any running hall before logout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace ObleDor
{
    public static class HallReturn
    {
        /// <summary>
        /// These are the custom-data keys for the pending return point set by Arm and the fallback
        /// point set by RememberTemple.
        /// </summary>
        private const string AnchorKey = "cdv_hall_return";
        private const string TempleKey = "cdv_temple_spot";
        /// <summary>
        /// Any position at or above this height counts as hall altitude. IsStranded also requires
        /// the player to be within HallRadius of a hall center, measured horizontally.
        /// </summary>
        private const float HallAltitude = 3000f;
        private const float HallRadius = 120f;
        /// <summary>
        /// Radius, measured as 3D distance around the player, used to find echoes, dummies, item
        /// drops, tombstones and death markers to clear or move.
        /// </summary>
        private const float CleanupRadius = 120f;

        // True while an intentional trial/training return is in progress, so the recovery
        // watcher does not fight a move performed by the trial itself.
        internal static bool Busy;

        // Record "return to this point once this hall is left".
        public static void Arm(Player player, Vector3 returnPosition)
        {
            // Replaces any earlier anchor. Update removes it once the player is below hall
            // altitude and not stranded, and LogoutPrefix removes it too.
            WritePoint(player, AnchorKey, returnPosition);
        }

        public static void RememberTemple(Player player)
        {
            if (player != null)
            {
                // The temple point is stored under its own key, so Disarm leaves it in place as a
                // fallback for SafePlace.
                WritePoint(player, TempleKey, player.transform.position);
            }
        }

        private static void WritePoint(Player player, string key, Vector3 point)
        {
            if (player == null || player.m_customData == null)
            {
                return;
            }
            // The world id is 0 when no network instance exists, and TryReadPoint accepts a stored
            // 0 on any world.
            long world = ZNet.instance != null ? ZNet.instance.GetWorldUID() : 0L;
            // Stored as world;x;y;z using the invariant culture, so the separators and decimal
            // point parse the same on every locale. The R format keeps the floats round-trippable.
            player.m_customData[key] = string.Join(";", new string[]
            {
                world.ToString(CultureInfo.InvariantCulture),
                point.x.ToString("R", CultureInfo.InvariantCulture),
                point.y.ToString("R", CultureInfo.InvariantCulture),
                point.z.ToString("R", CultureInfo.InvariantCulture),
            });
        }

        public static void Disarm(Player player)
        {
            if (player != null && player.m_customData != null)
            {
                player.m_customData.Remove(AnchorKey);
            }
        }

        public static void Update(Player player)
        {
            // No recovery runs during a deliberate move, a teleport or death, or while either hall
            // is active. Only a player left in a hall with nothing running is pulled out.
            if (player == null || player.IsDead() || player.IsTeleporting()
                || Busy || TrainingHall.IsActive || ClassTrialSystem.IsActive)
            {
                return;
            }

            // Outside a hall the anchor is cleared only below hall altitude, so a player who is
            // high up but away from every hall center keeps it.
            if (!IsStranded(player))
            {
                // A normal return from Valheim altitude should not leave a hidden pending point.
                if (player.transform.position.y < HallAltitude)
                {
                    Disarm(player);
                }
                return;
            }

            // Home is read before Disarm, because Disarm deletes the anchor that HomePoint would
            // read. Cleanup runs before the teleport because it searches around the player's
            // current position.
            Vector3 home = HomePoint(player);
            CleanupStranded(player);
            Disarm(player);
            Effects.TryPlayAt(player.transform.position, "vfx_odin_despawn");
            player.TeleportTo(home, player.transform.rotation, true);
            player.Message(MessageHud.MessageType.Center, "The gods pulled you out of an unfinished hall.");
            Logger.LogInfo("Hall recovery: player pulled back to " + home);
        }

        private static bool IsStranded(Player player)
        {
            Vector3 point = player.transform.position;
            if (point.y < HallAltitude)
            {
                return false;
            }
            // Distances use only x and z, so any height inside a hall counts.
            Vector3 trial = ClassTrialSystem.InstanceCenter(player);
            Vector3 training = TrainingHall.TrainingCenter(player);
            return HorizontalDistance(point, trial) <= HallRadius
                || HorizontalDistance(point, training) <= HallRadius;
        }

        private static float HorizontalDistance(Vector3 a, Vector3 b)
        {
            return new Vector2(a.x - b.x, a.z - b.z).magnitude;
        }

        private static bool TryReadPoint(Player player, string key, out Vector3 anchor)
        {
            // The anchor stays at zero whenever false is returned.
            anchor = Vector3.zero;
            string raw;
            if (player == null || player.m_customData == null
                || !player.m_customData.TryGetValue(key, out raw)
                || string.IsNullOrEmpty(raw))
            {
                return false;
            }

            string[] parts = raw.Split(';');
            long world;
            float x, y, z;
            // Missing, empty or malformed entries, including any field count other than four,
            // count as having no point.
            if (parts.Length != 4
                || !long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out world)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                || !float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
            {
                return false;
            }
            // A return point from another world is meaningless on this save.
            if (ZNet.instance != null && world != 0L && ZNet.instance.GetWorldUID() != world)
            {
                return false;
            }

            anchor = new Vector3(x, y, z);
            return true;
        }

        internal static Vector3 HomePoint(Player player)
        {
            Vector3 anchor;
            // A valid anchor from this world wins; otherwise SafePlace picks a fallback.
            return TryReadPoint(player, AnchorKey, out anchor) ? anchor : SafePlace(player);
        }

        private static Vector3 SafePlace(Player player)
        {
            Vector3 temple;
            // The fallback order is the temple spot, then the profile's custom spawn point, then
            // the StartTemple map icon, then a fixed point at height 40 above the world origin.
            if (TryReadPoint(player, TempleKey, out temple))
            {
                return temple;
            }

            try
            {
                PlayerProfile profile = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
                if (profile != null && profile.HaveCustomSpawnPoint())
                {
                    return profile.GetCustomSpawnPoint();
                }

                Vector3 icon;
                if (ZoneSystem.instance != null && ZoneSystem.instance.GetLocationIcon("StartTemple", out icon))
                {
                    return icon;
                }
            }
            catch (Exception ex)
            {
                // An exception here skips the remaining fallbacks and drops through to the fixed
                // point.
                Logger.LogWarning("Hall recovery: no spawn point available (" + ex.Message + ")");
            }

            return new Vector3(0f, 40f, 0f);
        }

        public static void CleanupStranded(Player player)
        {
            if (player == null)
            {
                return;
            }
            Vector3 origin = player.transform.position;
            // Iterating over a copy keeps the loop independent of any changes to the live
            // character list while characters are destroyed.
            Character[] everyone = Character.GetAllCharacters().ToArray();
            for (int i = 0; i < everyone.Length; i++)
            {
                Character candidate = everyone[i];
                if (candidate == null || candidate.IsPlayer()
                    || Vector3.Distance(origin, candidate.transform.position) > CleanupRadius)
                {
                    continue;
                }
                // Only our own echoes and dummies — never a native creature that could have
                // wandered next to a hall.
                if (ClassTrialSystem.IsTrialEcho(candidate) || TrainingHall.IsDummy(candidate))
                {
                    Destroy(candidate.gameObject);
                }
            }
        }

        public static void ClearHallLeftovers(Player player, Vector3 home)
        {
            if (player == null)
            {
                return;
            }
            Vector3 origin = player.transform.position;
            try
            {
                // Every item drop within the radius is removed, whatever its origin. An error here
                // is logged, and the tombstone move below still runs.
                ItemDrop[] drops = UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None);
                for (int i = 0; i < drops.Length; i++)
                {
                    ItemDrop drop = drops[i];
                    if (drop != null && Vector3.Distance(origin, drop.transform.position) <= CleanupRadius)
                    {
                        Destroy(drop.gameObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Could not clear hall leftovers: " + ex.Message);
            }
            // Tombstones are searched around the same player position that the drop sweep used.
            RelocateTombstones(player, origin, home);
        }

        internal static int RelocateTombstones(Player player, Vector3 around, Vector3 target)
        {
            int moved = 0;
            try
            {
                TombStone[] tombstones = UnityEngine.Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None);
                for (int i = 0; i < tombstones.Length; i++)
                {
                    TombStone stone = tombstones[i];
                    if (stone == null || Vector3.Distance(around, stone.transform.position) > CleanupRadius)
                    {
                        continue;
                    }

                    // Ownership is claimed and the networked object data is moved along with the
                    // transform, so the new position is recorded in the synced data and not only
                    // locally.
                    ZNetView zview = stone.GetComponent<ZNetView>();
                    if (zview != null && zview.IsValid())
                    {
                        if (!zview.IsOwner())
                        {
                            zview.ClaimOwnership();
                        }
                        zview.GetZDO().SetPosition(target);
                    }

                    // Zeroing the velocities stops physics from carrying the stone away from the
                    // target after the move.
                    Rigidbody body = stone.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        body.linearVelocity = Vector3.zero;
                        body.angularVelocity = Vector3.zero;
                    }
                    stone.transform.position = target;
                    moved++;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Could not move a hall tombstone: " + ex.Message);
                // After an error, stones already moved stay moved, but the death marker is not
                // retargeted.
                return moved;
            }

            if (moved > 0)
            {
                // Death markers move only when a stone did, and they are matched by distance from
                // the same point the stones were searched around.
                RetargetDeathPoint(player, around, target);
                Logger.LogInfo($"Hall death: {moved} tombstone(s) moved to {target}");
            }
            return moved;
        }

        private static void RetargetDeathPoint(Player player, Vector3 deathPoint, Vector3 target)
        {
            try
            {
                PlayerProfile profile = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
                // Only a recorded death point within CleanupRadius of the hall death point is
                // replaced, so a death point further away is left alone.
                if (profile != null && profile.HaveDeathPoint() && Vector3.Distance(profile.GetDeathPoint(), deathPoint) <= CleanupRadius)
                {
                    profile.SetDeathPoint(target);
                }

                Minimap map = Minimap.instance;
                if (map == null || map.m_pins == null)
                {
                    return;
                }
                // Minimap death pins within the same radius are moved as well, so the map points
                // at the relocated stone.
                foreach (Minimap.PinData pin in map.m_pins)
                {
                    if (pin != null && pin.m_type == Minimap.PinType.Death && Vector3.Distance(pin.m_pos, deathPoint) <= CleanupRadius)
                    {
                        pin.m_pos = target;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Could not move the hall death marker: " + ex.Message);
            }
        }

        internal static void Destroy(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            // Networked objects are destroyed through ZNetScene after claiming ownership. Objects
            // without a valid network view, or with no scene instance, fall back to a plain Unity
            // destroy.
            ZNetView zview = go.GetComponent<ZNetView>();
            if (zview != null && zview.IsValid())
            {
                if (!zview.IsOwner())
                {
                    zview.ClaimOwnership();
                }
                if (ZNetScene.instance != null)
                {
                    ZNetScene.instance.Destroy(go);
                    return;
                }
            }
            UnityEngine.Object.Destroy(go);
        }

        public static void Apply(Harmony harmony)
        {
            // Returning here when Logout is missing also leaves SetHealth and OnDeath unpatched.
            MethodInfo logout = AccessTools.Method(typeof(Game), "Logout");
            if (logout == null)
            {
                Logger.LogWarning("Game.Logout not found: hall cleanup will rely on the recovery check only.");
                return;
            }
            harmony.Patch(logout, prefix: new HarmonyMethod(typeof(HallReturn), nameof(LogoutPrefix)));

            // Only the single-float overload is patched; its prefix can rewrite the health value
            // before the original applies it.
            MethodInfo setHealth = AccessTools.Method(typeof(Character), "SetHealth", new[] { typeof(float) });
            if (setHealth == null)
            {
                Logger.LogWarning("Character.SetHealth not found: dying inside a hall will drop a tombstone there.");
            }
            else
            {
                harmony.Patch(setHealth,
                    prefix: new HarmonyMethod(typeof(HallReturn), nameof(SetHealthPrefix)));
            }

            MethodInfo onDeath = AccessTools.Method(typeof(Player), "OnDeath", null, null);
            if (onDeath == null)
            {
                Logger.LogWarning("Player.OnDeath not found: tombstones dropped inside a hall cannot be recovered.");
                return;
            }
            // The prefix may cancel the death, and the postfix moves any tombstones near the
            // player to the home point.
            harmony.Patch(onDeath,
                prefix: new HarmonyMethod(typeof(HallReturn), nameof(OnDeathPrefix)),
                postfix: new HarmonyMethod(typeof(HallReturn), nameof(OnDeathPostfix)));
        }

        private static bool OnDeathPrefix(Player __instance)
        {
            try
            {
                // Only the local player inside a hall is guarded; everyone else dies normally.
                if (__instance == null || __instance != Player.m_localPlayer || !IsStranded(__instance))
                {
                    return true;
                }
                // Health is restored to a quarter of the maximum, at least 1, and returning false
                // makes Harmony skip the original OnDeath.
                __instance.SetHealth(Mathf.Max(1f, __instance.GetMaxHealth() * 0.25f));
                ClassTrialSystem.ReportDefeat();
                Logger.LogInfo("Hall death cancelled: the challenger is defeated, not killed.");
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Hall death guard failed: " + ex.Message);
                // If the guard itself throws, returning true lets the normal death run.
                return true;
            }
        }

        private static void SetHealthPrefix(Character __instance, ref float health)
        {
            try
            {
                // Because health is a ref parameter, setting it to 1 below replaces the lethal
                // value the original method receives. Non-lethal updates and other characters pass
                // through unchanged.
                if (health > 0f || __instance == null || __instance != Player.m_localPlayer)
                {
                    return;
                }
                Player player = Player.m_localPlayer;
                // A player who is already dead, or one outside a hall, is left alone.
                if (player.IsDead() || !IsStranded(player))
                {
                    return;
                }
                health = 1f;
                ClassTrialSystem.ReportDefeat();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Hall death guard failed: " + ex.Message);
            }
        }

        private static void OnDeathPostfix(Player __instance)
        {
            try
            {
                if (__instance == null || __instance != Player.m_localPlayer || !IsStranded(__instance))
                {
                    return;
                }
                // Tombstones are searched around the death position and sent to the anchor, or to
                // the fallback from HomePoint.
                RelocateTombstones(__instance, __instance.transform.position, HomePoint(__instance));
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Could not recover a tombstone from a hall: " + ex.Message);
            }
        }

        private static void LogoutPrefix()
        {
            try
            {
                Player player = Player.m_localPlayer;
                // There is nothing to do unless a training session or a trial is running.
                if (player == null || (!TrainingHall.IsActive && !ClassTrialSystem.IsActive))
                {
                    return;
                }
                CleanupStranded(player);
                // Both systems are aborted even when the first returns a point. When both return
                // one, the training point is preferred.
                Vector3? fromTraining = TrainingHall.AbortForLogout(player);
                Vector3? fromTrial = ClassTrialSystem.AbortForLogout(player);
                Vector3? home = fromTraining ?? fromTrial;
                if (home.HasValue)
                {
                    // The transform is set directly rather than through a teleport, since logout
                    // carries on right after this prefix.
                    player.transform.position = home.Value;
                }
                // The anchor is cleared so no pending return point remains after logout.
                Disarm(player);
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Hall cleanup on logout failed: " + ex.Message);
            }
        }
    }
}
