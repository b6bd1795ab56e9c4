using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ObleDor
{
    // XP from kills. Character.OnDeath is patched with a prefix and a postfix;
    // the postfix reads base XP and native tier off the dying character,
    // broadcasts the kill and then awards the local player's XP.
    public static class XpPatches
    {
        private const float MaxXpRange = 64f;

        /// <summary>
        /// Carried from prefix to postfix through Harmony's __state.
        /// </summary>
        private struct DeathState
        {
            public bool IsTrialEcho;
            public long TrialOwner;
            public int TrialLevel;
            public Vector3 Position;
            public int InstanceId;
        }

        public static void Apply(Harmony harmony)
        {
            // Every declared overload named OnDeath is patched, since the signature is not fixed
            // here.
            System.Collections.Generic.List<System.Reflection.MethodInfo> methods = AccessTools.GetDeclaredMethods(typeof(Character)).Where(m => m.Name == "OnDeath").ToList();
            if (methods.Count == 0)
            {
                Jotunn.Logger.LogError("Character.OnDeath not found: kill XP will not work.");
                return;
            }

            foreach (System.Reflection.MethodInfo method in methods)
            {
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(XpPatches), "OnDeathPrefix"), postfix: new HarmonyMethod(typeof(XpPatches), "OnDeathPostfix"));
            }
        }

        // Captures position, instance id and trial-echo data before the death runs.
        private static void OnDeathPrefix(Character __instance, out DeathState __state)
        {
            __state = new DeathState {
                Position = (__instance != null) ? __instance.transform.position : Vector3.zero,
                InstanceId = (__instance != null) ? __instance.GetInstanceID() : 0,
            };
            // For a trial echo, the position is overwritten by the value captured by the trial
            // system.
            __state.IsTrialEcho = ClassTrialSystem.TryCaptureEchoDeath(__instance, out __state.TrialOwner, out __state.TrialLevel, out __state.Position);
        }

        private static void OnDeathPostfix(Character __instance, DeathState __state)
        {
            if (__state.IsTrialEcho)
            {
                // Echo deaths are guarded by the same once-per-instance set, so a repeated OnDeath
                // triggers the trial reward only once.
                if (TryMarkRewarded(__state.InstanceId))
                {
                    ClassTrialSystem.OnEchoDeath(__state.TrialOwner, __state.TrialLevel, __state.Position);
                }
                return;
            }

            // Players, mod minions, tamed creatures and training dummies give no XP.
            Character victim = __instance;
            if (victim == null || victim.IsPlayer() || Abilities.IsModMinion(victim) || victim.IsTamed() || TrainingHall.IsDummy(victim))
            {
                return;
            }

            // Each instance is rewarded only once.
            if (!TryMarkRewarded(victim.GetInstanceID()))
            {
                return;
            }

            int baseXp = ExperienceRules.BaseKillXp(victim);
            int nativeTier = ExperienceRules.NativeBiomeTier(victim);
            Vector3 position = victim.transform.position;
            // Nearby clients receive the kill through the broadcast, while the local player is
            // awarded directly here.
            Network.BroadcastKillXp(position, baseXp, nativeTier);
            AwardLocalXp(position, baseXp, nativeTier);
        }

        private static readonly HashSet<int> Rewarded = new HashSet<int>();

        // Only the first reward for an instance counts; the set is cleared
        // once it grows past 512 entries.
        private static bool TryMarkRewarded(int id)
        {
            // Instance id 0 marks a missing character from the prefix and never counts as
            // rewarded.
            if (id == 0 || !Rewarded.Add(id))
            {
                return false;
            }
            if (Rewarded.Count > 512)
            {
                // Clearing keeps memory bounded; the current id is re-added so it stays marked,
                // but ids cleared earlier could be rewarded again.
                Rewarded.Clear();
                Rewarded.Add(id);
            }
            return true;
        }

        public static void AwardLocalXp(Vector3 position, int baseXp, int nativeTier)
        {
            Player player = Player.m_localPlayer;
            // Only a local player within 64 units of the death position gets XP.
            if (player == null || Vector3.Distance(player.transform.position, position) > MaxXpRange)
            {
                return;
            }

            ClassSystem.AddXp(player, ExperienceRules.KillXpForPlayer(player, baseXp, nativeTier));
        }
    }
}
