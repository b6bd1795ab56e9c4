/*
 * Runs one ascension trial at a time for the local player and stores its result in the player's
 * custom data. TryStart checks eligibility, builds an arena and seal at a per-player point far
 * above the world, teleports the player there and starts RunTrial, which spawns the ten waves in
 * order and waits for kills. Echo deaths are traced back through tags on each echo's ZDO and
 * counted by AwardLocalKill. The static _active trial is shared by every method; coroutines stop
 * once it no longer matches their own trial, and both success and failure end in ReturnFromTrial.
 */
using System.Collections.Generic;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Ascension is completed at the Temple once the class reaches the ascension level:
    /// the player is sent to a private arena and must survive ten waves of echoes.
    /// </summary>
    public static class ClassTrialSystem
    {
        /// <summary>
        /// Custom-data key holding the completion mask as an integer string; any nonzero parsed
        /// value counts as ascended.
        /// </summary>
        public const string KeyCompleted = "cdv_ascension";
        /// <summary>
        /// ZDO key set to 1 on every spawned echo; IsTrialEcho and TryCaptureEchoDeath test for it.
        /// </summary>
        public const string EchoMarker = "cdv_trial_echo";
        /// <summary>
        /// ZDO keys carrying the owning player's ID and the trial level, which AwardLocalKill must
        /// match before it counts a kill.
        /// </summary>
        private const string EchoOwner = "cdv_trial_owner";
        private const string EchoLevel = "cdv_trial_level";
        /// <summary>
        /// The only trial level: NextTrialLevel returns it until the mask is set, and spells
        /// unlocking at this level or above also need the completion.
        /// </summary>
        private const int AscensionLevel = 70;
        /// <summary>
        /// The arena floor has a radius of 15, so this allows wide movement beyond the walls before
        /// ValidateActive fails the trial.
        /// </summary>
        private const float MaxDistance = 58f;
        /// <summary>
        /// Seconds allowed for the fight; RunTrial resets the deadline after arrival so the passage
        /// and sweep do not consume it.
        /// </summary>
        private const float TimeLimit = 900f;
        /// <summary>
        /// Window after arrival during which stranded objects are swept every 0.4 s, about 13
        /// passes.
        /// </summary>
        private const float ArrivalSweepSeconds = 5f;
        /// <summary>
        /// Seconds the player stays in the arena after the last wave before the return teleport.
        /// </summary>
        private const float VictoryGrace = 10f;
        /// <summary>
        /// The one running trial; null when idle. Every coroutine compares it with its own trial
        /// reference to detect cancellation.
        /// </summary>
        private static ActiveTrial _active;
        /// <summary>
        /// Set by ReportDefeat and read by ValidateActive; FailTrial uses it to pick the
        /// returned-whole message and to restore health.
        /// </summary>
        private static bool _defeated;
        /// <summary>
        /// Waves run in array order; each entry is a display name, a value passed to
        /// Character.SetLevel, and prefab names spawned one per entry. If every prefab resolves,
        /// the ten waves total 49 echoes.
        /// </summary>
        private static readonly WaveDef[] AscensionWaves = new WaveDef[]
        {
            new WaveDef("Whispers of the Meadows", 1,
                "Greydwarf", "Greydwarf", "Greydwarf", "Greydwarf"),
            new WaveDef("Wrath of the Black Forest", 2,
                "Greydwarf_Elite", "Greydwarf_Shaman", "Greydwarf_Elite", "Greydwarf"),
            new WaveDef("The Drowned Host", 2,
                "Draugr", "Draugr", "Draugr_Elite", "Blob", "Wraith"),
            new WaveDef("Howl of the Mountain", 2,
                "Wolf", "Wolf", "Wolf", "Fenring", "Fenring"),
            new WaveDef("Warband of the Plains", 2,
                "Goblin", "Goblin", "Goblin", "GoblinBrute", "GoblinShaman", "Deathsquito"),
            new WaveDef("Hunger of the Mist", 2,
                "Seeker", "Seeker", "Seeker", "SeekerBrute", "Tick", "Gjall"),
            new WaveDef("Ashen Legion", 2,
                "Charred_Melee", "Charred_Melee", "Charred_Archer", "Charred_Archer", "Charred_Mage", "Asksvin"),
            new WaveDef("The Ancient Champions", 2,
                "Troll", "Abomination", "StoneGolem", "Lox"),
            new WaveDef("Host of the End Times", 3,
                "SeekerBrute", "Gjall", "Charred_Melee", "Charred_Archer", "Morgen", "FallenValkyrie"),
            new WaveDef("The Godslayer's Reckoning", 3,
                "FallenValkyrie", "Morgen", "Charred_Mage")
        };

        /// <summary>
        /// True while any trial runs, whichever player it belongs to.
        /// </summary>
        public static bool IsActive { get { return _active != null; } }

        internal static void ReportDefeat()
        {
            // Only flags a defeat while a trial runs, so a death outside a trial leaves no flag
            // for the next start.
            if (_active != null)
                _defeated = true;
        }

        /// <summary>
        /// Cancels this player's running trial first, then removes the completion key so the new
        /// class has to ascend again.
        /// </summary>
        public static void ResetForNewClass(Player player)
        {
            if (player == null || player.m_customData == null) return;
            CancelForClassChange(player);
            player.m_customData.Remove(KeyCompleted);
        }

        /// <summary>
        /// Only fails the trial if it belongs to this player; FailTrial clears _active and
        /// schedules the return.
        /// </summary>
        public static void CancelForClassChange(Player player)
        {
            if (_active != null && player != null && _active.PlayerId == player.GetPlayerID())
                FailTrial(player, Loc.T("ui.ascension.fail.classchanged", "Your class changed. The rite dissolves."));
        }

        /// <summary>
        /// Order of checks: debug override, then real level, then abilities below the ascension
        /// level unlock by level alone. Example: a spell unlocking at 70 with real level 72 stays
        /// locked until the mask is nonzero; one unlocking at 40 is open at level 45.
        /// </summary>
        public static bool IsAbilityUnlocked(Player player, SpellDef spell)
        {
            if (player == null || spell == null) return false;
            if (Abilities.DebugUnlockAll) return true;
            if (ClassSystem.GetRealLevel(player) < spell.UnlockLevel) return false;
            if (spell.UnlockLevel < AscensionLevel) return true;
            return CompletedMask(player) != 0;
        }

        /// <summary>
        /// Mirrors IsAbilityUnlocked but returns the reason text; an empty string means nothing
        /// beyond level is required, and the debug override is not consulted here.
        /// </summary>
        public static string UnlockRequirement(Player player, SpellDef spell)
        {
            if (player == null || spell == null) return "";
            if (ClassSystem.GetRealLevel(player) < spell.UnlockLevel)
                return Loc.F("ui.ascension.unlocksat", "Unlocks at level {0}", spell.UnlockLevel);
            if (spell.UnlockLevel < AscensionLevel) return "";
            return Loc.T("ui.ascension.completeattemple", "Complete the Ascension at the Temple");
        }

        public static string LockedSlotLabel(Player player, SpellDef spell)
        {
            // With a null player or spell the label falls back to the spell's unlock level, or 1
            // when the spell itself is null.
            if (!(player != null) || !(spell != null)) return $"lv{(spell?.UnlockLevel ?? 1)}";
            // Below the spell's level, or for spells under the ascension level, the label is the
            // level; a reached ascension-gated spell shows ASCEND instead.
            if (ClassSystem.GetRealLevel(player) < spell.UnlockLevel || spell.UnlockLevel < AscensionLevel)
                return $"lv{spell.UnlockLevel}";
            return "ASCEND";
        }

        /// <summary>
        /// Returns 0 once the mask is nonzero, otherwise the ascension level; callers treat 0 as
        /// nothing left to attempt.
        /// </summary>
        public static int NextTrialLevel(Player player)
        {
            if (CompletedMask(player) != 0) return 0;
            return AscensionLevel;
        }

        /// <summary>
        /// A trial owned by this player takes priority and shows its wave counter; otherwise
        /// completion, debug override, level gate and ready state are checked in that order.
        /// </summary>
        public static string TempleButtonLabel(Player player)
        {
            if (_active != null && player != null && _active.PlayerId == player.GetPlayerID())
                return Loc.F("ui.ascension.wave", "Ascension: wave {0}/{1}", _active.CurrentWave, AscensionWaves.Length);
            int level = NextTrialLevel(player);
            if (level == 0) return Loc.T("ui.ascension.complete", "Ascension complete");
            if (Abilities.DebugUnlockAll) return Loc.T("ui.ascension.test", "TEST Ascension");
            if (ClassSystem.GetRealLevel(player) < level)
                return Loc.F("ui.ascension.unlocksatlevel", "Ascension unlocks at level {0}", level);
            return Loc.T("ui.ascension.begin", "Begin Ascension");
        }

        /// <summary>
        /// Clearing _active first makes RunTrial stop at its next identity check; echoes and arena
        /// are removed here directly and the saved return position is handed back, or null if no
        /// trial was running.
        /// </summary>
        internal static Vector3? AbortForLogout(Player player)
        {
            ActiveTrial trial = _active;
            if (trial == null) return null;
            _active = null;
            CleanupEchoes(trial);
            CleanupArena(trial);
            return trial.ReturnPosition;
        }

        /// <summary>
        /// Empty unless this player owns the running trial. Remaining seconds round up and never go
        /// negative: 123.2 s left shows 124, a passed deadline shows 0. Kills and ExpectedKills are
        /// cumulative across waves.
        /// </summary>
        public static string ActiveHudText(Player player)
        {
            if (_active == null || player == null || _active.PlayerId != player.GetPlayerID()) return "";
            int remaining = Mathf.Max(0, Mathf.CeilToInt(_active.Deadline - Time.time));
            return Loc.F("ui.ascension.hud", "ASCENSION  WAVE {0}/{1}  {2}/{3}  {4}s", _active.CurrentWave, AscensionWaves.Length, _active.Kills, _active.ExpectedKills, remaining);
        }

        /// <summary>
        /// Returns true only when the trial was built and started; each refusal after the basic
        /// player checks also shows the player a centred message.
        /// </summary>
        public static bool TryStart(Player player)
        {
            if (player == null || player.IsDead() || ClassSystem.GetClass(player) == PlayerClass.None)
                return false;
            if (_active != null)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.ascension.alreadyactive", "An Ascension is already active"));
                return false;
            }
            if (TrainingHall.IsActive)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.ascension.leavehallfirst", "Leave the training hall first"));
                return false;
            }
            int level = NextTrialLevel(player);
            if (level == 0)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.ascension.alreadyascended", "Your class has already ascended"));
                return false;
            }
            if (!Abilities.DebugUnlockAll && ClassSystem.GetRealLevel(player) < level)
            {
                player.Message(MessageHud.MessageType.Center, Loc.F("ui.ascension.reachlevel", "Reach class level {0} first", level));
                return false;
            }
            // Clears any defeat flag left from before so ValidateActive does not fail the first
            // wave.
            _defeated = false;
            // Position and rotation are captured before teleporting; ReturnFromTrial sends the
            // player back to them.
            Vector3 returnPosition = player.transform.position;
            Quaternion returnRotation = player.transform.rotation;
            Vector3 center = InstanceCenter(player);
            _active = new ActiveTrial
            {
                Class = ClassSystem.GetClass(player),
                PlayerId = player.GetPlayerID(),
                Level = level,
                Center = center,
                ReturnPosition = returnPosition,
                ReturnRotation = returnRotation,
                Deadline = Time.time + TimeLimit
            };
            // The seal is parented to the arena with its world position kept, so destroying the
            // arena in CleanupArena also removes the seal.
            _active.Arena = CreateTrialArena(_active.Class, center);
            _active.Seal = CreateTrialSeal(_active.Class, _active.Center);
            if (_active.Seal != null && _active.Arena != null)
                _active.Seal.transform.SetParent(_active.Arena.transform, true);
            // arm BEFORE the transfer so the home-floor watch is already live
            HallReturn.Arm(player, returnPosition);
            Effects.TryPlayAt(returnPosition, "vfx_odin_despawn");
            player.Message(MessageHud.MessageType.Center, Loc.F("ui.ascension.calls", "{0} calls you to the Hall of Ascension.", AscensionName(_active.Class)));
            // Arrival is 1.4 units above the floor's top surface, which sits at the center height.
            player.TeleportTo(center + Vector3.up * 1.4f, Quaternion.identity, true);
            // The coroutine runs on the plugin instance and receives this trial object, which it
            // compares with _active throughout.
            ClassiPlugin.Instance.StartCoroutine(RunTrial(player, _active));
            return true;
        }

        /// <summary>
        /// Three phases: wait for arrival, sweep leftovers, then run the waves. Each wave must
        /// finish before the next spawns, and a failed check at any point goes through FailTrial.
        /// </summary>
        private static System.Collections.IEnumerator RunTrial(Player player, ActiveTrial trial)
        {
            // The player must be within 6 units of the center and no longer teleporting within 45
            // s, or the passage fails.
            float arrivalDeadline = Time.time + 45f;
            while (player != null && !player.IsDead() && (player.IsTeleporting() || Vector3.Distance(player.transform.position, trial.Center) > 6f))
            {
                if (_active != trial || Time.time >= arrivalDeadline)
                {
                    FailTrial(player, Loc.T("ui.ascension.fail.passage", "The passage to the Hall of Ascension failed"));
                    yield break;
                }
                yield return null;
            }
            // The wait loop also ends when the player dies or becomes null, which is reported
            // separately from a timeout.
            if (player == null || player.IsDead())
            {
                FailTrial(player, Loc.T("ui.ascension.fail.interruptedpassage", "The passage to the Hall of Ascension was interrupted"));
                yield break;
            }
            // Repeated cleanup during the first seconds in the arena; the loop exits quietly if
            // the trial was replaced or cancelled meanwhile.
            float sweepDeadline = Time.time + ArrivalSweepSeconds;
            while (Time.time < sweepDeadline)
            {
                if (_active != trial) yield break;
                HallReturn.CleanupStranded(player);
                yield return new WaitForSeconds(0.4f);
            }
            HallReturn.CleanupStranded(player);
            HallReturn.ClearHallLeftovers(player, trial.ReturnPosition);
            yield return null;
            // The time limit restarts here so up to 45 s of passage and 5 s of sweep are not
            // charged to the fight.
            trial.Deadline = Time.time + TimeLimit;
            Effects.TryPlayAt(trial.Center, "vfx_odin_despawn");
            player.Message(MessageHud.MessageType.Center, Loc.F("ui.ascension.begins", "{0} begins! Survive ten waves and become Ascendant.", AscensionName(trial.Class)));
            yield return new WaitForSeconds(1.2f);

            // Kills and ExpectedKills are running totals: after wave 1 spawns 4 and wave 2 spawns
            // 4, the loop waits for 8 kills in all. A 2 s pause separates waves.
            for (int wave = 0; wave < AscensionWaves.Length; wave++)
            {
                string failure;
                if (!ValidateActive(player, trial, out failure))
                {
                    FailTrial(player, failure);
                    yield break;
                }
                // Removes echoes or dummies near the center that this trial did not spawn, before
                // the new wave appears.
                SweepForeignEchoes(trial);
                WaveDef wd = AscensionWaves[wave];
                trial.CurrentWave = wave + 1;
                int spawned = SpawnWave(player, wd, trial, wave);
                // A wave with no spawned echoes would have nothing to kill, so it ends the trial
                // instead.
                if (spawned <= 0)
                {
                    FailTrial(player, Loc.T("ui.ascension.fail.noechoes", "The gods could not summon the Ascension echoes"));
                    yield break;
                }
                trial.ExpectedKills += spawned;
                // Forced refresh right after spawning, bypassing the 0.35 s throttle.
                MaintainEchoAggro(player, trial, true);
                player.Message(MessageHud.MessageType.TopLeft, Loc.F("ui.ascension.wavestart", "Ascension {0}/{1} - {2}: defeat {3} echoes", wave + 1, AscensionWaves.Length, wd.Name, spawned));
                // Also exits when _active changes because FailTrial or AbortForLogout ran
                // elsewhere; the check after the loop then stops the coroutine without completing.
                while (_active == trial && trial.Kills < trial.ExpectedKills)
                {
                    MaintainEchoAggro(player, trial);
                    if (!ValidateActive(player, trial, out failure))
                    {
                        FailTrial(player, failure);
                        yield break;
                    }
                    yield return null;
                }
                if (_active != trial) yield break;
                yield return new WaitForSeconds(2f);
            }
            CompleteTrial(player, trial);
        }

        /// <summary>
        /// Spawns one echo per entry in a ring around the center and returns how many succeeded;
        /// entries that fail are skipped, so the result can be lower than the wave size.
        /// </summary>
        private static int SpawnWave(Player player, WaveDef def, ActiveTrial trial, int wave)
        {
            if (ZNetScene.instance == null) return 0;
            int count = def.Enemies != null ? def.Enemies.Length : 0;
            int spawned = 0;
            for (int i = 0; i < count; i++)
            {
                string prefabName = def.Enemies[i];
                // A missing prefab name falls back to the first found of three fixed prefabs; the
                // warning fires only when all are missing and names the original entry.
                GameObject prefab = ZNetScene.instance.GetPrefab(prefabName)
                    ?? ZNetScene.instance.GetPrefab("Charred_Melee")
                    ?? ZNetScene.instance.GetPrefab("Seeker")
                    ?? ZNetScene.instance.GetPrefab("Goblin");
                if (prefab == null) { Jotunn.Logger.LogWarning("Ascension echo prefab missing: " + prefabName); continue; }
                // Echoes are spread evenly and the ring rotates 113 degrees per wave. Example:
                // wave index 1 with 4 enemies puts entry 2 at 113 + 180 = 293 degrees and radius
                // 8.8 + 1 × 1.15 = 9.95. Radius cycles 8.8, 9.95, 11.1, staying inside the walls
                // at 14.6.
                float angle = ((wave * 113f) + (i * (360f / count))) * Mathf.Deg2Rad;
                float radius = 8.8f + (wave % 3) * 1.15f;
                Vector3 pos = trial.Center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
                pos.y = trial.Center.y + 0.2f;
                GameObject go;
                try
                {
                    // Each echo faces the arena center.
                    go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.LookRotation((trial.Center - pos).normalized));
                }
                catch (System.Exception ex)
                {
                    Jotunn.Logger.LogWarning("Could not summon Ascension echo: " + ex.Message);
                    continue;
                }
                Character character = go.GetComponent<Character>();
                ZNetView view = go.GetComponent<ZNetView>();
                // An object without a Character or a valid network view cannot be tagged or
                // counted, so it is destroyed and skipped.
                if (character == null || view == null || !view.IsValid())
                {
                    UnityEngine.Object.Destroy(go);
                    continue;
                }
                character.SetLevel(def.StarLevel);
                ZDO zdo = view.GetZDO();
                // These tags let death handling on any peer identify the echo, its owner and the
                // trial level.
                zdo.Set(EchoMarker, 1);
                zdo.Set(EchoOwner, trial.PlayerId);
                zdo.Set(EchoLevel, trial.Level);
                // The pursuit component and the tracked list entry are added before counting;
                // CleanupEchoes uses the list to remove survivors.
                var pursuit = go.AddComponent<ClassTrialEchoPursuit>();
                pursuit.Initialize(player);
                trial.Echoes.Add(go);
                spawned++;
                MonsterAI ai = go.GetComponent<MonsterAI>();
                if (ai != null) { ai.m_targetCreature = player; ai.SetAlerted(true); }
                Effects.TryPlayAt(pos, "vfx_odin_despawn");
            }
            return spawned;
        }

        /// <summary>
        /// Retargets every living echo on the player at most once per 0.35 s unless forced. Echoes
        /// owned by another peer are claimed first.
        /// </summary>
        private static void MaintainEchoAggro(Player player, ActiveTrial trial, bool force = false)
        {
            if (player == null || trial == null || _active != trial) return;
            if (!force && Time.time < trial.NextAggroRefresh)
                return;
            trial.NextAggroRefresh = Time.time + 0.35f;
            foreach (GameObject go in trial.Echoes)
            {
                if (go == null) continue;
                Character character = go.GetComponent<Character>();
                if (character == null || character.IsDead()) continue;
                ZNetView view = go.GetComponent<ZNetView>();
                if (view != null && view.IsValid() && !view.IsOwner()) view.ClaimOwnership();
                MonsterAI ai = go.GetComponent<MonsterAI>();
                if (ai == null) continue;
                ai.m_targetCreature = player;
                ai.SetAlerted(true);
            }
        }

        /// <summary>
        /// Radius 78 covers the arena and beyond; the loop runs over a copied array so destroying
        /// characters does not touch the collection being enumerated.
        /// </summary>
        private static void SweepForeignEchoes(ActiveTrial trial)
        {
            Character[] all = Character.GetAllCharacters().ToArray();
            foreach (Character c in all)
            {
                if (c == null || c.IsPlayer()) continue;
                if (Vector3.Distance(c.transform.position, trial.Center) > 78f) continue;
                if (trial.Echoes.Contains(c.gameObject)) continue;
                if (IsTrialEcho(c) || TrainingHall.IsDummy(c))
                    HallReturn.Destroy(c.gameObject);
            }
        }

        /// <summary>
        /// Null characters and invalid views return false.
        /// </summary>
        public static bool IsTrialEcho(Character character)
        {
            ZNetView view = character != null ? character.GetComponent<ZNetView>() : null;
            return view != null && view.IsValid() && view.GetZDO().GetInt(EchoMarker, 0) == 1;
        }

        /// <summary>
        /// Entry point for an echo's death: reads the tags and, if they are complete, reports the
        /// kill.
        /// </summary>
        public static void OnEchoDeath(Character character)
        {
            long owner;
            int level;
            Vector3 pos;
            if (!TryCaptureEchoDeath(character, out owner, out level, out pos)) return;
            OnEchoDeath(owner, level, pos);
        }

        /// <summary>
        /// Position is filled even when false is returned. True only when the marker is 1, the
        /// owner ID is nonzero and the level is positive.
        /// </summary>
        public static bool TryCaptureEchoDeath(Character character, out long owner, out int level, out Vector3 position)
        {
            owner = 0L; level = 0;
            position = character != null ? character.transform.position : Vector3.zero;
            ZNetView view = character != null ? character.GetComponent<ZNetView>() : null;
            if (view == null || !view.IsValid()) return false;
            ZDO z = view.GetZDO();
            if (z == null || z.GetInt(EchoMarker, 0) != 1) return false;
            owner = z.GetLong(EchoOwner, 0L);
            level = z.GetInt(EchoLevel, 0);
            return owner != 0L && level > 0;
        }

        /// <summary>
        /// Broadcasts the kill to other peers and also awards it here, since AwardLocalKill counts
        /// only when the local player owns the running trial.
        /// </summary>
        public static void OnEchoDeath(long owner, int level, Vector3 position)
        {
            Network.BroadcastTrialKill(owner, level, position);
            AwardLocalKill(owner, level, position);
        }

        /// <summary>
        /// Counts only if the local player owns the active trial, the level matches and the death
        /// was within 73 units of the center. Kills are capped at ExpectedKills, so an extra report
        /// past the total cannot push the counter over.
        /// </summary>
        public static void AwardLocalKill(long owner, int level, Vector3 position)
        {
            Player local = Player.m_localPlayer;
            if (_active == null || local == null || _active.PlayerId != owner || local.GetPlayerID() != owner || _active.Level != level || Vector3.Distance(position, _active.Center) > 73f) return;
            _active.Kills = Mathf.Min(_active.Kills + 1, _active.ExpectedKills);
            local.Message(MessageHud.MessageType.TopLeft, Loc.F("ui.ascension.progress", "Ascension: {0}/{1} echoes defeated", _active.Kills, _active.ExpectedKills));
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure supplies the message; interruption is
        /// tested first so a replaced trial is never reported as a defeat.
        /// </summary>
        private static bool ValidateActive(Player player, ActiveTrial trial, out string reason)
        {
            reason = "";
            if (_active != trial || player == null || player.GetPlayerID() != trial.PlayerId)
            {
                reason = Loc.T("ui.ascension.fail.interrupted", "The rite was interrupted");
                return false;
            }
            if (_defeated || player.IsDead())
            { reason = Loc.T("ui.ascension.fail.fell", "You fell before the echoes"); return false; }
            if (ClassSystem.GetClass(player) != trial.Class)
            { reason = Loc.T("ui.ascension.fail.classchanged", "Your class changed. The rite dissolves."); return false; }
            if (Vector3.Distance(player.transform.position, trial.Center) > MaxDistance)
            { reason = Loc.T("ui.ascension.fail.strayed", "You strayed too far from the Ascension arena"); return false; }
            if (trial.Arena == null)
            { reason = Loc.T("ui.ascension.fail.dissolved", "The Hall of Ascension dissolved"); return false; }
            if (Time.time >= trial.Deadline)
            { reason = Loc.T("ui.ascension.fail.expired", "The Ascension expired"); return false; }
            return true;
        }

        /// <summary>
        /// Writes the completion mask before clearing _active, then names the first spell returned
        /// for the player that unlocks at the trial level, falling back to a generic phrase.
        /// </summary>
        private static void CompleteTrial(Player player, ActiveTrial trial)
        {
            if (_active != trial || player == null) return;
            SetCompletedMask(player, 1);
            _active = null;
            string newAbility = Loc.T("ui.ascension.anewability", "a new ability");
            foreach (SpellDef sd in Abilities.GetSpells(player))
                if (sd.UnlockLevel == trial.Level) { newAbility = sd.Name; break; }
            // Success returns only after the victory grace period.
            ClassiPlugin.Instance.StartCoroutine(ReturnFromTrial(player, trial, Loc.F("ui.ascension.victory", "Ascension complete! {0} is now unlocked.", newAbility), true, VictoryGrace));
        }

        /// <summary>
        /// Snapshots and clears both static fields before scheduling the return, so a new trial can
        /// start while the old one is unwound. With no trial running, only the message is shown.
        /// </summary>
        private static void FailTrial(Player player, string reason)
        {
            ActiveTrial trial = _active;
            bool wasDefeat = _defeated;
            _active = null;
            _defeated = false;
            // Defeat gets a different suffix and, through the last argument, full health after the
            // return.
            string suffix = wasDefeat ? " " + Loc.T("ui.ascension.fail.whole", "The gods return you whole - nothing was lost. Ascension can be attempted again.") : " " + Loc.T("ui.ascension.fail.retry", "Ascension can be attempted again.");
            if (trial != null)
                ClassiPlugin.Instance.StartCoroutine(ReturnFromTrial(player, trial, reason + "." + suffix, false, 0f, wasDefeat));
            else if (player != null)
                player.Message(MessageHud.MessageType.Center, reason + "." + suffix);
        }

        /// <summary>
        /// Shared exit for success and failure: removes echoes, optionally waits the grace period,
        /// teleports back, waits up to 90 s for arrival within 6 units, then removes the arena and
        /// disarms HallReturn. A dead player is not teleported, but the arena is still cleaned up.
        /// </summary>
        private static System.Collections.IEnumerator ReturnFromTrial(Player player, ActiveTrial trial, string message, bool success, float grace, bool restore = false)
        {
            // Busy stays raised through the whole return and is cleared only after cleanup.
            HallReturn.Busy = true;
            CleanupEchoes(trial);
            if (grace > 0f && player != null && !player.IsDead())
            {
                Effects.TryPlayAt(player.transform.position, "vfx_Potion_stamina_medium");
                player.Message(MessageHud.MessageType.Center, Loc.F("ui.ascension.grace", "The last echo falls. Take what is yours - the gods return you in {0} seconds.", Mathf.RoundToInt(grace)));
                yield return new WaitForSeconds(grace);
            }
            if (player != null && !player.IsDead())
            {
                if (success) Effects.TryPlayAt(player.transform.position, "vfx_Potion_stamina_medium");
                // cover the return flash so the destination fade doesn't play over the arena
                Effects.TryPlayAt(player.transform.position, "vfx_odin_despawn");
                player.TeleportTo(trial.ReturnPosition, trial.ReturnRotation, true);
                float deadline = Time.time + 90f;
                while (player != null && !player.IsDead() && (player.IsTeleporting() || Vector3.Distance(player.transform.position, trial.ReturnPosition) > 6f) && Time.time < deadline)
                    yield return null;
            }
            CleanupArena(trial);
            HallReturn.Disarm(player);
            HallReturn.Busy = false;
            // Health is restored only after arriving home, and only for a defeat with a living
            // player.
            if (restore && player != null && !player.IsDead())
                player.SetHealth(player.GetMaxHealth());
            if (player != null)
            {
                player.Message(MessageHud.MessageType.Center, message);
                if (success && !player.IsDead())
                    Effects.TryPlayAt(player.transform.position, "vfx_odin_despawn");
            }
        }

        /// <summary>
        /// Dead echoes are left in place; living ones are claimed if owned elsewhere, then
        /// destroyed through ZNetScene when their view is valid or as a plain object otherwise. The
        /// list is emptied at the end.
        /// </summary>
        private static void CleanupEchoes(ActiveTrial trial)
        {
            foreach (GameObject go in trial.Echoes)
            {
                if (go == null) continue;
                Character character = go.GetComponent<Character>();
                if (character != null && character.IsDead()) continue;
                ZNetView view = go.GetComponent<ZNetView>();
                if (view != null && view.IsValid() && !view.IsOwner()) view.ClaimOwnership();
                if (ZNetScene.instance != null && view != null && view.IsValid())
                    ZNetScene.instance.Destroy(go);
                else
                    UnityEngine.Object.Destroy(go);
            }
            trial.Echoes.Clear();
        }

        /// <summary>
        /// The seal is a child of the arena when both exist, so destroying the arena suffices; the
        /// seal is destroyed on its own only when no arena remains.
        /// </summary>
        private static void CleanupArena(ActiveTrial trial)
        {
            if (trial.Arena != null)
            {
                UnityEngine.Object.Destroy(trial.Arena);
                trial.Arena = null;
                trial.Seal = null;
                return;
            }
            if (trial.Seal != null)
            {
                UnityEngine.Object.Destroy(trial.Seal);
                trial.Seal = null;
            }
        }

        /// <summary>
        /// Derives a fixed arena position from the player ID so different players get different
        /// spots. The 64-bit ID is folded into a non-negative int, whose remainder by 3600 gives
        /// the angle in tenths of a degree and whose quotient picks one of five radii. Example:
        /// folded 7300 gives 10 degrees and radius 8200 + 2 × 170 = 8540; radii run 8200 to 8880,
        /// all at height 6500.
        /// </summary>
        internal static Vector3 InstanceCenter(Player player)
        {
            long id = player != null ? player.GetPlayerID() : 0L;
            int folded = unchecked((int)((id ^ (id >> 32)) & 0x7fffffff));
            float angle = (folded % 3600) * 0.1f * Mathf.Deg2Rad;
            float radius = 8200f + ((folded / 3600) % 5) * 170f;
            return new Vector3(Mathf.Cos(angle) * radius, 6500f, Mathf.Sin(angle) * radius);
        }

        /// <summary>
        /// Builds the arena under one root at the center: a floor disc, a ring of 20 wall segments
        /// and four lit pillars. Every piece is a child of the root, so destroying the root removes
        /// them all.
        /// </summary>
        internal static GameObject CreateTrialArena(PlayerClass cls, Vector3 center)
        {
            GameObject root = new GameObject("cdv_class_trial_instance");
            root.transform.position = center;
            Material stone = FindArenaMaterial();

            GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            floor.name = "hall_of_echoes_floor";
            floor.transform.SetParent(root.transform, false);
            floor.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            // Unity's cylinder primitive is 1 wide and 2 tall, so this gives a disc of radius 15
            // and thickness 1 whose top sits at the center height.
            floor.transform.localScale = new Vector3(30f, 0.5f, 30f);
            ApplyArenaMaterial(floor, stone, new Color(0.16f, 0.17f, 0.2f));
            // The primitive's default collider is replaced by a mesh collider built from the
            // cylinder mesh, so the collision surface follows the disc.
            Collider floorPrimitiveCollider = floor.GetComponent<Collider>();
            if (floorPrimitiveCollider != null) UnityEngine.Object.Destroy(floorPrimitiveCollider);
            MeshFilter floorFilter = floor.GetComponent<MeshFilter>();
            MeshCollider floorCollider = floor.AddComponent<MeshCollider>();
            floorCollider.sharedMesh = floorFilter != null ? floorFilter.sharedMesh : null;

            const float wallRadius = 14.6f;
            const float segmentLength = 4.9367256f;
            // Segments sit at radius 14.6, inside the floor's radius of 15, each turned to lie
            // along the ring; centered at 1.55 with height 3.2 they rise from just below the floor
            // to 3.15.
            for (int i = 0; i < 20; i++)
            {
                float angle = i * Mathf.PI * 2f / 20f;
                GameObject segment = GameObject.CreatePrimitive(PrimitiveType.Cube);
                segment.name = "hall_of_echoes_wall";
                segment.transform.SetParent(root.transform, false);
                segment.transform.localPosition = new Vector3(Mathf.Cos(angle) * wallRadius, 1.55f, Mathf.Sin(angle) * wallRadius);
                segment.transform.localRotation = Quaternion.Euler(0f, -angle * Mathf.Rad2Deg + 90f, 0f);
                segment.transform.localScale = new Vector3(segmentLength, 3.2f, 0.85f);
                ApplyArenaMaterial(segment, stone, new Color(0.12f, 0.13f, 0.16f));
            }

            // Pillars stand at 45, 135, 225 and 315 degrees, 12.7 from the center, 6 tall from the
            // floor, each with a class-coloured point light.
            for (int i = 0; i < 4; i++)
            {
                float angle = (45f + i * 90f) * Mathf.Deg2Rad;
                GameObject pillar = GameObject.CreatePrimitive(PrimitiveType.Cube);
                pillar.name = "hall_of_echoes_pillar";
                pillar.transform.SetParent(root.transform, false);
                pillar.transform.localPosition = new Vector3(Mathf.Cos(angle) * 12.7f, 3f, Mathf.Sin(angle) * 12.7f);
                pillar.transform.localScale = new Vector3(1.35f, 6f, 1.35f);
                ApplyArenaMaterial(pillar, stone, new Color(0.1f, 0.11f, 0.14f));
                Light glow = pillar.AddComponent<Light>();
                glow.type = LightType.Point;
                glow.color = TrialColor(cls);
                glow.range = 10f;
                glow.intensity = 1.4f;
                glow.shadows = LightShadows.None;
            }
            return root;
        }

        /// <summary>
        /// Borrows the material of a built piece prefab, trying two names; null when neither prefab
        /// nor a renderer is found.
        /// </summary>
        private static Material FindArenaMaterial()
        {
            if (ZNetScene.instance == null) return null;
            GameObject prefab = ZNetScene.instance.GetPrefab("blackmarble_floor")
                ?? ZNetScene.instance.GetPrefab("stone_floor_2x2");
            MeshRenderer renderer = prefab != null ? prefab.GetComponentInChildren<MeshRenderer>(true) : null;
            return renderer != null ? renderer.sharedMaterial : null;
        }

        /// <summary>
        /// With no borrowed material, the fallback colour is set on the renderer's own material
        /// instance.
        /// </summary>
        private static void ApplyArenaMaterial(GameObject go, Material material, Color fallback)
        {
            MeshRenderer renderer = go != null ? go.GetComponent<MeshRenderer>() : null;
            if (renderer == null) return;
            if (material != null) renderer.sharedMaterial = material;
            else renderer.material.color = fallback;
        }

        /// <summary>
        /// Two flat rings at radii 7.5 and 11.5 plus a point light; the outer ring is thinner, more
        /// transparent and raised 0.06. A ClassTrialSealPulse component is added to the root.
        /// </summary>
        internal static GameObject CreateTrialSeal(PlayerClass cls, Vector3 center)
        {
            GameObject root = new GameObject("cdv_class_trial_seal") { transform = { position = center } };
            Color color = TrialColor(cls);
            AddSealRing(root.transform, 7.5f, 0.10f, color, 0f);
            AddSealRing(root.transform, 11.5f, 0.06f, new Color(color.r, color.g, color.b, 0.55f), 0.06f);
            Light light = root.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.range = 13f;
            light.intensity = 1.2f;
            light.shadows = LightShadows.None;
            root.AddComponent<ClassTrialSealPulse>();
            return root;
        }

        /// <summary>
        /// Draws a closed circle of 96 points in the parent's local space; without the shader the
        /// ring keeps its default material.
        /// </summary>
        private static void AddSealRing(Transform parent, float radius, float width, Color color, float y)
        {
            GameObject ringObject = new GameObject("trial_ring");
            ringObject.transform.SetParent(parent, false);
            LineRenderer ring = ringObject.AddComponent<LineRenderer>();
            ring.useWorldSpace = false;
            ring.loop = true;
            ring.positionCount = 96;
            ring.startWidth = width;
            ring.endWidth = width;
            ring.startColor = color;
            ring.endColor = color;
            ring.numCornerVertices = 2;
            ring.numCapVertices = 2;
            Shader shader = Shader.Find("Sprites/Default");
            if (shader != null) ring.material = new Material(shader);
            for (int i = 0; i < 96; i++)
            {
                float angle = i * Mathf.PI * 2f / 96f;
                ring.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, y, Mathf.Sin(angle) * radius));
            }
        }

        /// <summary>
        /// Alpha is 0.9 for every class; classes not listed, including None, use the gold default.
        /// </summary>
        private static Color TrialColor(PlayerClass cls)
        {
            switch (cls)
            {
                case PlayerClass.Mage: return new Color(0.35f, 0.68f, 1f, 0.9f);
                case PlayerClass.Berserker: return new Color(1f, 0.28f, 0.18f, 0.9f);
                case PlayerClass.Necromancer: return new Color(0.35f, 0.9f, 0.48f, 0.9f);
                case PlayerClass.Einherjar: return new Color(1f, 0.76f, 0.25f, 0.9f);
                case PlayerClass.Ranger: return new Color(0.42f, 0.86f, 0.3f, 0.9f);
                case PlayerClass.Guardian: return new Color(0.38f, 0.66f, 1f, 0.9f);
                case PlayerClass.Druid: return new Color(0.35f, 0.82f, 0.55f, 0.9f);
                default: return new Color(1f, 0.7f, 0.25f, 0.9f);
            }
        }

        /// <summary>
        /// A missing key or a value that does not parse as an int reads as 0, meaning not ascended.
        /// </summary>
        private static int CompletedMask(Player player)
        {
            string raw;
            int mask;
            if (player != null && player.m_customData != null && player.m_customData.TryGetValue(KeyCompleted, out raw) && int.TryParse(raw, out mask))
                return mask;
            return 0;
        }

        /// <summary>
        /// Stored as a decimal string; CompleteTrial passes 1.
        /// </summary>
        private static void SetCompletedMask(Player player, int mask)
        {
            if (player != null && player.m_customData != null)
                player.m_customData[KeyCompleted] = mask.ToString();
        }

        /// <summary>
        /// Classes without a case fall back to the generic name.
        /// </summary>
        private static string AscensionName(PlayerClass cls)
        {
            switch (cls)
            {
                case PlayerClass.Mage: return Loc.T("ui.ascension.name.Mage", "The Ascension of Arcane Dominion");
                case PlayerClass.Berserker: return Loc.T("ui.ascension.name.Berserker", "The Ascension of the Unbroken");
                case PlayerClass.Necromancer: return Loc.T("ui.ascension.name.Necromancer", "The Ascension Beyond the Veil");
                case PlayerClass.Einherjar: return Loc.T("ui.ascension.name.Einherjar", "The Ascension of Valhalla");
                case PlayerClass.Ranger: return Loc.T("ui.ascension.name.Ranger", "The Ascension of the Eternal Hunt");
                case PlayerClass.Guardian: return Loc.T("ui.ascension.name.Guardian", "The Ascension of the Aegis");
                case PlayerClass.Druid: return Loc.T("ui.ascension.name.Druid", "The Ascension of the World Tree");
                default: return Loc.T("ui.ascension.name.default", "The Ascension");
            }
        }

        /// <summary>
        /// One wave: localized name, star level for SetLevel, and prefab names in spawn order.
        /// </summary>
        private sealed class WaveDef
        {
            public string RawName;
            /// <summary>
            /// The localization key is built from a slug of the raw name, and the raw name is the
            /// fallback text.
            /// </summary>
            public string Name { get { return Loc.T("wave." + Loc.Slug(RawName) + ".name", RawName); } }
            public int StarLevel;
            public string[] Enemies;
            public WaveDef(string name, int starLevel, params string[] enemies)
            { RawName = name; StarLevel = starLevel; Enemies = enemies; }
        }

        /// <summary>
        /// Mutable state of one run, shared by reference between RunTrial, the kill handlers and
        /// cleanup.
        /// </summary>
        private sealed class ActiveTrial
        {
            public PlayerClass Class;
            public long PlayerId;
            public int Level;
            public int Kills;
            public int ExpectedKills;
            public int CurrentWave;
            public float Deadline;
            public float NextAggroRefresh;
            public Vector3 Center;
            public Vector3 ReturnPosition;
            public Quaternion ReturnRotation;
            public GameObject Arena;
            public GameObject Seal;
            /// <summary>
            /// Every echo this run spawned, in spawn order; entries can become null once destroyed
            /// and are skipped by the loops that read them.
            /// </summary>
            public readonly List<GameObject> Echoes = new List<GameObject>();
        }
    }
}
