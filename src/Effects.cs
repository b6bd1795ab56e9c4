using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ObleDor
{
    /// <summary>Finds vanilla particle effect prefabs. Used to make cast feedback visible.</summary>
    public static class Effects
    {
        // The animator triggers are logged only once.
        private static bool _triggersDumped;

        /// <summary>First existing prefab from the candidate list, or null.</summary>
        public static GameObject FindPrefab(params string[] names)
        {
            if (ZNetScene.instance == null) return null;
            foreach (string name in names)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(name);
                if (prefab != null) return prefab;
            }
            // The warning fires on every call that finds nothing, so a missing prefab is logged
            // each time the effect is played.
            Jotunn.Logger.LogWarning("No prefab found among: " + string.Join(", ", names));
            return null;
        }

        public static void TryPlayAt(Vector3 position, params string[] names)
            => TryPlayAt(position, 30f, names);

        /// <summary>Spawns the effect locally and broadcasts it to the other clients.</summary>
        public static void TryPlayAt(Vector3 position, float maxLifetime, params string[] names)
            => TryPlayAtScaled(position, 1f, maxLifetime, names);

        public static void TryPlayAtScaled(Vector3 position, float scale, float maxLifetime, params string[] names)
        {
            GameObject prefab = FindPrefab(names);
            if (prefab == null) return;
            Spawn(prefab, position, scale, maxLifetime);
            // Other clients get only the prefab name and spawn their own local copy.
            Network.BroadcastFx(prefab.name, position, scale, maxLifetime);
        }

        public static void PlayLocalScaled(Vector3 position, float scale, float maxLifetime, params string[] names)
        {
            GameObject prefab = FindPrefab(names);
            if (prefab != null) Spawn(prefab, position, scale, maxLifetime);
        }

        private static void Spawn(GameObject prefab, Vector3 position, float scale, float maxLifetime)
        {
            GameObject instance = InstantiateLocal(prefab, position, Quaternion.identity);
            // A scale of 1 is left alone, so the prefab's own localScale stays exact.
            if (!Mathf.Approximately(scale, 1f)) instance.transform.localScale *= scale;
            // A lifetime of zero or less keeps the instance alive; the caller must then destroy
            // it.
            if (maxLifetime > 0f) Object.Destroy(instance, maxLifetime);
        }

        /// <summary>Safe for local visuals whose stray ZNetView would trigger ZDO-owner errors.</summary>
        public static GameObject InstantiateLocal(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            // Valheim instantiates prefabs synchronously. Keep a local visual's
            // accidental ZNetView inactive during awake/onEnable, then restore it.
            ZNetView.m_forceDisableInit = true;
            try
            {
                return parent != null ? Object.Instantiate(prefab, position, rotation, parent)
                                      : Object.Instantiate(prefab, position, rotation);
            }
            finally { ZNetView.m_forceDisableInit = false; }
        }

        /// <summary>Plays the first of the given animation triggers that the player's animator has.</summary>
        public static void TryCastAnimation(Player player, params string[] triggerNames)
        {
            Animator animator = player.m_animator;
            ZSyncAnimation zanim = player.m_zanim;
            if (animator == null || zanim == null) return;

            // The animator ignores unknown triggers, so we pick one that exists.
            foreach (string name in triggerNames)
                foreach (AnimatorControllerParameter p in animator.parameters)
                    if (p.type == AnimatorControllerParameterType.Trigger && p.name == name)
                    {
                        // The gpower trigger is also the vanilla guardian-power animation; it is
                        // reported here first so InputPatches can tell the two apart.
                        if (name == "gpower") InputPatches.NoteModGuardianAnimation();
                        // Uses ZSyncAnimation so the trigger also plays for other players, not
                        // only in the local animator.
                        zanim.SetTrigger(name);
                        return;
                    }

            Jotunn.Logger.LogWarning("No animation trigger found among: " + string.Join(", ", triggerNames));
        }

        /// <summary>Lists the player animator triggers once, for choosing the right unarmed attack clip.</summary>
        public static void DumpAnimatorTriggers(Player player)
        {
            // Only the first valid call logs; later calls and calls with no player or animator do
            // nothing.
            if (_triggersDumped || player == null || player.m_animator == null) return;
            _triggersDumped = true;
            var names = player.m_animator.parameters
                .Where(p => p.type == AnimatorControllerParameterType.Trigger)
                .Select(p => p.name).OrderBy(n => n);
            Jotunn.Logger.LogInfo("Player animation triggers: " + string.Join(", ", names));
        }
    }
}
