/*
 * Runs a timed, single-player preview of a class calling in a private arena placed 1000 units
 * above the trial instance center. TryStart checks BlockReason and builds a roster without sealed
 * abilities. It then snapshots and clears cooldowns, creates the arena and seal, and teleports the
 * local player there; RunSession waits for arrival, spawns pacified dummies and restarts the
 * countdown. Update ends the session on death, timeout, a missing arena or straying, and otherwise
 * tops up the dummies. Leave and AbortForLogout clear the shared static session and roster and
 * restore the cooldown snapshot, with ReturnFromSession teleporting the player back before the
 * arena is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    public static class TrainingHall
    {
        /// <summary>
        /// ZDO int key set to 1 on each spawned dummy; IsDummy tests for exactly that value.
        /// </summary>
        public const string DummyMarker = "cdv_training_dummy";
        /// <summary>
        /// Abilities whose UnlockLevel is at or above this are left out of the preview roster: 69
        /// is kept, 70 is removed.
        /// </summary>
        public const int SealedLevel = 70;

        /// <summary>
        /// Session length in seconds. It is applied once in TryStart and again in RunSession after
        /// the player arrives.
        /// </summary>
        private const float SessionTime = 300f;
        /// <summary>
        /// Update ends the session when the player is more than 58 units from Center while not
        /// teleporting.
        /// </summary>
        private const float MaxDistance = 58f;
        /// <summary>
        /// A hostile within 26 units of the player blocks entry.
        /// </summary>
        private const float SafeRadius = 26f;
        /// <summary>
        /// Dummies are spaced evenly on a circle, so three of them sit 120 degrees apart.
        /// </summary>
        private const int DummyCount = 3;
        /// <summary>
        /// RefreshDummies restores this value whenever health falls below 60% of it, so a dummy can
        /// lose roughly 40% before it is topped up again.
        /// </summary>
        private const float DummyHealth = 100000f;

        /// <summary>
        /// Everything needed to undo a session: the return pose, the cooldown snapshot and the
        /// spawned arena, seal and dummies.
        /// </summary>
        private sealed class Session
        {
            public long PlayerId;
            public PlayerClass Class;
            public int Branch;
            public int Sub;
            public string CallingName;
            public Vector3 Center;
            public Vector3 ReturnPosition;
            public Quaternion ReturnRotation;
            public GameObject Arena;
            public GameObject Seal;
            /// <summary>
            /// Absolute Time.time at which Update ends the session.
            /// </summary>
            public float Deadline;
            /// <summary>
            /// Set once by Leave. Leave, Update and SwitchCalling return early for a session that
            /// has it set.
            /// </summary>
            public bool Leaving;
            /// <summary>
            /// Cooldowns taken before the hall cleared them. Leave and AbortForLogout hand them
            /// back to Abilities.
            /// </summary>
            public Dictionary<string, float> Cooldowns;
            public readonly List<GameObject> Dummies = new List<GameObject>();
        }

        /// <summary>
        /// The single live session; null means no training. Starting another is refused by
        /// BlockReason while this is set.
        /// </summary>
        private static Session _active;
        /// <summary>
        /// Reset to an empty array rather than null whenever a session ends.
        /// </summary>
        private static SpellDef[] _roster = new SpellDef[0];

        public static bool IsActive { get { return _active != null; } }
        public static PlayerClass CurrentClass { get { return _active == null ? PlayerClass.None : _active.Class; } }
        public static int CurrentBranch { get { return _active == null ? -1 : _active.Branch; } }
        public static int CurrentSub { get { return _active == null ? -1 : _active.Sub; } }

        /// <summary>
        /// True only for the local player while any session exists; the session's PlayerId is not
        /// compared here.
        /// </summary>
        public static bool IsTraining(Player player)
        {
            return _active != null && player && player == Player.m_localPlayer;
        }

        /// <summary>
        /// The out value is always assigned, even when the method returns false.
        /// </summary>
        public static bool TryGetRoster(Player player, out SpellDef[] roster)
        {
            roster = _roster;
            return IsTraining(player) && _roster != null && _roster.Length > 0;
        }

        /// <summary>
        /// Casts at the higher of the player level and the spell's unlock level. Level 12 with an
        /// unlock of 40 gives 40, and level 50 gives 50. A missing player counts as level 1.
        /// </summary>
        public static int PreviewCastLevel(Player player, SpellDef spell)
        {
            int level = player ? ClassSystem.GetLevel(player) : 1;
            if (spell == null) return level;
            return Mathf.Max(level, spell.UnlockLevel);
        }

        /// <summary>
        /// Reads the marker from the object's ZDO, so it does not depend on _active or the
        /// session's dummy list.
        /// </summary>
        public static bool IsDummy(Character character)
        {
            ZNetView view = character ? character.GetComponent<ZNetView>() : null;
            return view != null && view.IsValid() && view.GetZDO().GetInt(DummyMarker, 0) == 1;
        }

        /// <summary>
        /// Null when entering the hall is currently allowed; otherwise a
        /// player-facing reason.
        /// </summary>
        public static string BlockReason(Player player)
        {
            // Checks run in order and the first match is returned, so a dead player is reported
            // before an active session.
            if (!player || player.IsDead())
                return Loc.T("ui.hall.cannottrain", "You cannot train right now");
            if (_active != null)
                return Loc.T("ui.hall.alreadyinside", "You are already in the training hall");
            if (ClassTrialSystem.IsActive)
                return Loc.T("ui.ascension.alreadyactive", "An Ascension is already active");
            if (ShapeshiftSystem.IsFlying(player))
                return Loc.T("ui.hall.landfirst", "Land before entering the training hall");
            if (player.IsAttached() || player.IsTeleporting())
                return Loc.T("ui.hall.cannottrain", "You cannot train right now");
            // Any current random event blocks entry.
            if (RandEventSystem.instance && RandEventSystem.instance.GetCurrentRandomEvent() != null)
                return Loc.T("ui.hall.raid", "Not while the gods send a raid");
            if (HostileNearby(player))
                return Loc.T("ui.hall.enemiesclose", "Enemies are too close: clear the area around the Temple first");
            return null;
        }

        public static bool TryStart(Player player, PlayerClass cls, int branch, int sub)
        {
            string blocked = BlockReason(player);
            if (blocked != null)
            {
                if (player) player.Message(MessageHud.MessageType.Center, blocked);
                return false;
            }

            // The roster is built before any state changes, so an empty roster aborts with no
            // session, cooldown change or arena created.
            SpellDef[] roster = BuildPreviewRoster(cls, branch, sub);
            if (roster.Length == 0)
            {
                // player is non-null here because BlockReason already rejected a missing player.
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.hall.noabilities", "This calling has no abilities to preview"));
                return false;
            }

            Vector3 center = TrainingCenter(player);
            // Deadline here is provisional, because RunSession resets it once the player has
            // arrived. SnapshotCooldowns runs inside this initializer, before ClearCooldowns, so
            // the snapshot holds the real cooldowns.
            _active = new Session
            {
                PlayerId = player.GetPlayerID(),
                Class = cls,
                Branch = branch,
                Sub = sub,
                CallingName = CallingName(cls, branch, sub),
                Center = center,
                ReturnPosition = player.transform.position,
                ReturnRotation = player.transform.rotation,
                Deadline = Time.time + SessionTime,
                Cooldowns = Abilities.SnapshotCooldowns()
            };
            _roster = roster;
            Abilities.ClearCooldowns();

            // Reuse the Ascension's own arena and seal prefabs rather than
            // shipping a second pair of 3D assets.
            _active.Arena = ClassTrialSystem.CreateTrialArena(cls, center);
            // Parenting keeps world position, and lets CleanupArena remove both objects through
            // the arena root.
            _active.Seal = ClassTrialSystem.CreateTrialSeal(cls, center);
            if (_active.Seal != null && _active.Arena != null)
                _active.Seal.transform.SetParent(_active.Arena.transform, true);

            // Armed with the return position before the teleport; ReturnFromSession disarms it
            // after the player is back.
            HallReturn.Arm(player, _active.ReturnPosition);
            // Effect at the departure point.
            Effects.TryPlayAt(_active.ReturnPosition, new string[] { "vfx_odin_despawn" });
            player.Message(MessageHud.MessageType.Center, Loc.F("ui.hall.showway", "The gods show you the way of the {0}.", _active.CallingName));
            // Arrives 1.4 units above the center.
            player.TeleportTo(center + Vector3.up * 1.4f, Quaternion.identity, true);
            // The coroutine receives this exact session, so it can detect that the session ended
            // or was replaced by comparing it with _active.
            ClassiPlugin.Instance.StartCoroutine(RunSession(player, _active));
            return true;
        }

        /// <summary>
        /// Only branch, sub, name, roster and cooldowns change. Class, arena, dummies and deadline
        /// carry over. An empty roster for the new calling leaves the current one in place.
        /// </summary>
        public static bool SwitchCalling(Player player, int branch, int sub)
        {
            if (!IsTraining(player) || _active.Leaving) return false;
            SpellDef[] roster = BuildPreviewRoster(_active.Class, branch, sub);
            if (roster.Length == 0) return false;
            _active.Branch = branch;
            _active.Sub = sub;
            _active.CallingName = CallingName(_active.Class, branch, sub);
            _roster = roster;
            // Previewing a different calling begins with a clean bar rather
            // than trying to carry over actions the new calling never had.
            Abilities.ClearCooldowns();
            player.Message(MessageHud.MessageType.Center, Loc.F("ui.hall.nowtraining", "Now training as {0}.", _active.CallingName));
            Effects.TryPlayAt(player.transform.position, new string[] { "vfx_odin_despawn" });
            return true;
        }

        /// <summary>
        /// The session is detached synchronously, so IsActive is false at once while the return
        /// teleport still runs in the coroutine. A second call during that return finds _active
        /// null and does nothing.
        /// </summary>
        public static void Leave(string message = null)
        {
            Session session = _active;
            if (session == null || session.Leaving) return;
            if (message == null)
                message = Loc.T("ui.hall.complete", "Training complete. Nothing was changed.");

            session.Leaving = true;
            _active = null;
            _roster = new SpellDef[0];
            // Cooldowns come back before the player is moved.
            Abilities.RestoreCooldowns(session.Cooldowns);
            // The return targets Player.m_localPlayer, not a player looked up by the session's
            // PlayerId.
            ClassiPlugin.Instance.StartCoroutine(ReturnFromSession(Player.m_localPlayer, session, message));
        }

        /// <summary>
        /// Synchronous cleanup for logout/death/shutdown while still inside the
        /// private hall. The normal coroutine is bypassed and the hall is
        /// removed immediately; the caller receives the return position.
        /// </summary>
        internal static Vector3? AbortForLogout(Player player)
        {
            Session session = _active;
            // Null when no session exists; otherwise the stored return position.
            if (session == null) return null;
            _active = null;
            _roster = new SpellDef[0];
            Abilities.RestoreCooldowns(session.Cooldowns);
            // Dummies go before the arena, mirroring the order in ReturnFromSession, but here
            // nothing waits for a teleport.
            CleanupDummies(session);
            CleanupArena(session);
            return session.ReturnPosition;
        }

        public static string ActiveHudText()
        {
            if (_active == null) return string.Empty;
            // Rounded up and clamped: 12.3 seconds left shows 13, and a passed deadline shows 0.
            int seconds = Mathf.Max(0, Mathf.CeilToInt(_active.Deadline - Time.time));
            return Loc.F("ui.hall.hud", "TRAINING HALL  {0}  {1}s", _active.CallingName, seconds);
        }

        /// <summary>
        /// Each check ends with Leave and return, so at most one exit message is chosen per call.
        /// </summary>
        public static void Update(Player player)
        {
            Session session = _active;
            if (session == null || session.Leaving) return;

            // A different or missing player, death, a vanished arena, the
            // time limit or straying too far all end the session.
            if (player == null || player.GetPlayerID() != session.PlayerId)
            {
                Leave(Loc.T("ui.hall.dissolves", "The training hall dissolves."));
                return;
            }
            if (player.IsDead())
            {
                Leave(Loc.T("ui.hall.left", "You left the training hall."));
                return;
            }
            if (session.Arena == null)
            {
                Leave(Loc.T("ui.hall.dissolved", "The training hall dissolved."));
                return;
            }
            if (Time.time >= session.Deadline)
            {
                Leave(Loc.T("ui.hall.timeover", "Training time is over. Nothing was changed."));
                return;
            }
            // Distance is ignored while a teleport is in progress, so the trip in or out does not
            // count as straying.
            if (!player.IsTeleporting() && Vector3.Distance(player.transform.position, session.Center) > MaxDistance)
            {
                Leave(Loc.T("ui.hall.strayed", "You strayed out of the training hall."));
                return;
            }

            // Reached only while the session stays open.
            RefreshDummies(session);
        }

        /// <summary>
        /// The player has 45 seconds to land within 6 units of Center before the session is
        /// abandoned.
        /// </summary>
        private static IEnumerator RunSession(Player player, Session session)
        {
            // Wait for the teleport to deliver the player to this session's own
            // room. Nothing is spawned until this is true.
            float arrivalDeadline = Time.time + 45f;
            while (player != null && !player.IsDead() &&
                   (player.IsTeleporting() || Vector3.Distance(player.transform.position, session.Center) > 6f))
            {
                // _active differing from this session means it was left or replaced during the
                // wait.
                if (_active != session || Time.time >= arrivalDeadline)
                {
                    Leave(Loc.T("ui.hall.passagefailed", "The passage to the training hall failed."));
                    yield break;
                }
                yield return null;
            }
            // The loop also exits when the player is null or dead, so those cases are checked
            // again before anything spawns.
            if (player == null || player.IsDead() || _active != session)
            {
                Leave(Loc.T("ui.hall.passageinterrupted", "The passage to the training hall was interrupted."));
                yield break;
            }

            // From this point on a live logout or death must fail closed rather
            // than leaving the next login stranded in the private session.
            HallReturn.CleanupStranded(player);

            // Let local chunks and collision settle before the actors appear.
            yield return null;
            // Dummies spawn one frame after arrival.
            SpawnDummies(session);

            // Repeat the pacification on the following frame so the first
            // post-arrival frame cannot animate or target.
            yield return null;
            // Second pacification pass on the next frame.
            foreach (GameObject dummy in session.Dummies) Neutralize(dummy);

            // The countdown starts when the training site is ready, not while
            // the player is still being carried through the delayed teleport.
            session.Deadline = Time.time + SessionTime;
            // Arrival effect at the arena center.
            Effects.TryPlayAt(session.Center, new string[] { "vfx_odin_despawn" });
            // The welcome names the current calling and the configured talent key, which opens the
            // switch or leave choice.
            player.Message(MessageHud.MessageType.Center,
                Loc.F("ui.hall.welcome", "Training hall: the full path of the {0} is yours to cast. Press {1} to switch calling or leave.",
                    session.CallingName, ClassiPlugin.KeyTalents.Value));
        }

        /// <summary>
        /// Dummies are always removed first. The teleport back and the wait happen only for a
        /// living player, and the arena is destroyed last.
        /// </summary>
        private static IEnumerator ReturnFromSession(Player player, Session session, string message)
        {
            // Stays set until the player is back at the return position.
            HallReturn.Busy = true;

            CleanupDummies(session);

            if (player != null && !player.IsDead())
            {
                // Minions are dismissed only when the player is alive to be teleported.
                Abilities.DismissPermanentMinions(player);
                Effects.TryPlayAt(player.transform.position, new string[] { "vfx_odin_despawn" });
                player.TeleportTo(session.ReturnPosition, session.ReturnRotation, true);

                // Wait until the player has truly left the room before the
                // arena that holds them is removed.
                float deadline = Time.time + 90f;
                // Waits up to 90 seconds for the player to be within 6 units of the return
                // position. The arena is removed after that even if they never arrive.
                while (player != null && !player.IsDead() &&
                       (player.IsTeleporting() ||
                        Vector3.Distance(player.transform.position, session.ReturnPosition) > 6f) &&
                       Time.time < deadline)
                    yield return null;
            }

            // For a null or dead player this runs with no wait at all.
            CleanupArena(session);
            HallReturn.Disarm(player);
            // Cleared only after the arena is gone.
            HallReturn.Busy = false;

            if (player != null)
            {
                player.Message(MessageHud.MessageType.Center, message);
            }
        }

        // Full path (every ability precast), minus the same >= 70 "sealed"
        // abilities the other previews withhold per player.
        private static SpellDef[] BuildPreviewRoster(PlayerClass cls, int branch, int sub)
        {
            SpellDef[] all = Abilities.GetPreviewSpells(cls, branch, sub);
            if (all == null || all.Length == 0) return new SpellDef[0];
            var kept = new List<SpellDef>(all.Length);
            foreach (SpellDef def in all)
            {
                // Null entries are dropped along with sealed ones; an ability unlocking at 65 is
                // kept.
                if (def == null || def.UnlockLevel >= SealedLevel) continue;
                kept.Add(def);
            }
            return kept.ToArray();
        }

        /// <summary>
        /// Falls back in steps. An unknown class or out-of-range branch gives cls.ToString(), and a
        /// valid branch with no valid sub gives "Class / Branch". Otherwise the name is "Class /
        /// Branch / Sub".
        /// </summary>
        private static string CallingName(PlayerClass cls, int branch, int sub)
        {
            if (!BranchSystem.Defs.TryGetValue(cls, out BranchDef[] defs) || defs == null ||
                branch < 0 || branch >= defs.Length)
                return cls.ToString();
            BranchDef def = defs[branch];
            SubSpecDef[] subs = def.Subs;
            if (subs == null || sub < 0 || sub >= subs.Length)
                return Loc.ClassName(cls) + " / " + def.Name;
            return Loc.ClassName(cls) + " / " + def.Name + " / " + subs[sub].Name;
        }

        /// <summary>
        /// Players, dead, tamed, mod minions and Players-faction characters are skipped. Any other
        /// character within SafeRadius blocks entry.
        /// </summary>
        private static bool HostileNearby(Player player)
        {
            foreach (Character candidate in Character.GetAllCharacters())
            {
                if (!candidate || candidate.IsPlayer() || candidate.IsDead() || candidate.IsTamed()) continue;
                if (Abilities.IsModMinion(candidate)) continue;
                if (candidate.GetFaction() == Character.Faction.Players) continue;
                if (Vector3.Distance(player.transform.position, candidate.transform.position) <= SafeRadius)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The first prefab found among Greydwarf, Draugr and Neck is used for every dummy. Nothing
        /// spawns without a ZNetScene.
        /// </summary>
        private static void SpawnDummies(Session session)
        {
            if (ZNetScene.instance == null) return;
            GameObject prefab = ZNetScene.instance.GetPrefab("Greydwarf")
                ?? ZNetScene.instance.GetPrefab("Draugr")
                ?? ZNetScene.instance.GetPrefab("Neck");
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("Training hall: no dummy prefab available");
                return;
            }

            for (int i = 0; i < DummyCount; i++)
            {
                // Angles are 0, 120 and 240 degrees on a 7.5 radius. For i = 1 the offset is about
                // (-3.75, 0, 6.5).
                float angle = i * (360f / DummyCount) * Mathf.Deg2Rad;
                Vector3 offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 7.5f;
                Vector3 position = session.Center + offset;
                // Height is pinned to the center plus 0.2 rather than the ground below.
                position.y = session.Center.y + 0.2f;

                GameObject go;
                Character character;
                ZNetView view;
                try
                {
                    // Each dummy faces the center.
                    go = UnityEngine.Object.Instantiate(prefab, position,
                        Quaternion.LookRotation((session.Center - position).normalized));
                }
                catch (Exception ex)
                {
                    Jotunn.Logger.LogWarning("Training hall: could not spawn a dummy: " + ex.Message);
                    continue;
                }
                character = go.GetComponent<Character>();
                view = go.GetComponent<ZNetView>();
                // An instance without a Character or a valid ZNetView is destroyed and skipped, so
                // Dummies can hold fewer than DummyCount entries.
                if (character == null || view == null || !view.IsValid())
                {
                    UnityEngine.Object.Destroy(go);
                    continue;
                }
                // Mark it before full initialization can schedule late
                // behavior, then inert down to its visual model.
                view.GetZDO().Set(DummyMarker, 1);
                Neutralize(go);
                // Max health is set first, then health is filled to that value.
                character.SetMaxHealth(DummyHealth);
                character.SetHealth(DummyHealth);
                session.Dummies.Add(go);
                Effects.TryPlayAt(position, new string[] { "vfx_odin_despawn" });
            }
        }

        // A training double must be purely decorative. It should not attack,
        // bounce around, hit props, or allow equipment/inventory interaction.
        private static void Neutralize(GameObject go)
        {
            if (go == null) return;
            // Any exception is logged, and the remaining steps for that object are skipped.
            try
            {
                Character ch = go.GetComponent<Character>();
                // Moves the dummy to the AnimalsVeg faction.
                if (ch != null) ch.m_faction = Character.Faction.AnimalsVeg;
                MonsterAI ai = go.GetComponent<MonsterAI>();
                if (ai != null)
                {
                    ai.m_targetCreature = null;
                    ai.m_targetStatic = null;
                    ai.m_aggravatable = false;
                    ai.m_attackPlayerObjects = false;
                    ai.m_alertRange = 0f;
                    ai.m_viewRange = 0f;
                    ai.m_hearRange = 0f;
                    ai.SetAlerted(false);
                    // The AI component is disabled after its targets and sensing ranges are
                    // zeroed.
                    ai.enabled = false;
                }
                Humanoid humanoid = go.GetComponent<Humanoid>();
                if (humanoid != null)
                {
                    // Default and random weapon lists are emptied, then everything already
                    // equipped is taken off.
                    humanoid.m_defaultItems = new GameObject[0];
                    humanoid.m_randomWeapon = new GameObject[0];
                    humanoid.UnequipAllItems();
                }
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("Training hall: could not pacify a dummy: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on each Update that keeps the session open. Missing and dead dummies are skipped,
        /// so a dead dummy is never revived.
        /// </summary>
        private static void RefreshDummies(Session session)
        {
            foreach (GameObject dummy in session.Dummies)
            {
                if (dummy == null) continue;
                Character ch = dummy.GetComponent<Character>();
                if (ch == null || ch.IsDead()) continue;
                ZNetView view = dummy.GetComponent<ZNetView>();
                // Ownership of the dummy's ZDO is claimed before its health is written.
                if (view != null && view.IsValid() && !view.IsOwner()) view.ClaimOwnership();
                // AOE splash and adjacent props can still reduce a dummy
                // without targeting it. Keep the training duel infinite.
                if (ch.GetHealth() < DummyHealth * 0.6f) ch.SetHealth(DummyHealth);
                // Pacification is reapplied on every refresh.
                Neutralize(dummy);
            }
        }

        /// <summary>
        /// Dummies with a valid ZNetView are claimed and removed through ZNetScene when it exists.
        /// All others fall back to Object.Destroy, and the list is emptied afterwards.
        /// </summary>
        private static void CleanupDummies(Session session)
        {
            foreach (GameObject dummy in session.Dummies)
            {
                if (dummy == null) continue;
                ZNetView view = dummy.GetComponent<ZNetView>();
                if (view != null && view.IsValid())
                {
                    if (!view.IsOwner()) view.ClaimOwnership();
                    if (ZNetScene.instance != null)
                    {
                        ZNetScene.instance.Destroy(dummy);
                        continue;
                    }
                }
                UnityEngine.Object.Destroy(dummy);
            }
            session.Dummies.Clear();
        }

        private static void CleanupArena(Session session)
        {
            // The seal was reparented under the arena root, so destroying the
            // root takes it along and it must not be destroyed a second time.
            if (session.Arena != null)
            {
                UnityEngine.Object.Destroy(session.Arena);
                session.Arena = null;
                session.Seal = null;
            }
            else if (session.Seal != null)
            {
                // Handles a seal left without an arena.
                UnityEngine.Object.Destroy(session.Seal);
                session.Seal = null;
            }
        }

        // The hall sits well above the trial instance's center.
        internal static Vector3 TrainingCenter(Player player)
        {
            // An instance center at height 30 puts the hall at 1030.
            return ClassTrialSystem.InstanceCenter(player) + new Vector3(0f, 1000f, 0f);
        }
    }
}
