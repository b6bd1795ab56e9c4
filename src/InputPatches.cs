/*
 * Installs Harmony patches on the player class, looked up by method name at runtime. While a class
 * ability hotkey is held, the local player's hotbar use is skipped, and a guardian power
 * activation that follows an animation the mod started is cancelled. Two timestamps decide that:
 * NoteModGuardianAnimation records when the mod played the animation, and the start postfix
 * records a real request. Activation is blocked only when the mod's note is newer and no more than
 * three seconds old. A missing method just logs a warning and leaves that patch out.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ObleDor
{
    public static class InputPatches
    {
        /// <summary>
        /// Both start far in the past so no window is open before either event happens.
        /// </summary>
        private static float _modGuardianAnimation = -999f;
        private static float _realGuardianRequest = -999f;
        private const float ModAnimationWindow = 3f;

        public static void Apply(HarmonyLib.Harmony harmony)
        {
            // Matches only the overload that takes a single int.
            MethodInfo useHotbar = AccessTools.Method(typeof(Player), "UseHotbarItem", new System.Type[] { typeof(int) }, null);
            if (useHotbar != null)
            {
                harmony.Patch(useHotbar, prefix: new HarmonyMethod(typeof(InputPatches), nameof(UseHotbarItemPrefix)));
            }
            else
            {
                Jotunn.Logger.LogWarning("Player.UseHotbarItem not found: ability hotkeys may also use hotbar items.");
            }

            MethodInfo startGuardian = AccessTools.Method(typeof(Player), "StartGuardianPower", null, null);
            MethodInfo activateGuardian = AccessTools.Method(typeof(Player), "ActivateGuardianPower", null, null);
            if (startGuardian != null && activateGuardian != null)
            {
                harmony.Patch(startGuardian, postfix: new HarmonyMethod(typeof(InputPatches), nameof(StartGuardianPowerPostfix)));
                harmony.Patch(activateGuardian, prefix: new HarmonyMethod(typeof(InputPatches), nameof(ActivateGuardianPowerPrefix)));
            }
            else
            {
                Jotunn.Logger.LogWarning("Guardian power methods not found: casts may consume the forsaken power.");
            }
        }

        public static void NoteModGuardianAnimation()
        {
            _modGuardianAnimation = Time.time;
        }

        public static bool AbilityHotkeyActive()
        {
            if (ClassiPlugin.SpellKeys == null)
            {
                return false;
            }
            foreach (var entry in ClassiPlugin.SpellKeys)
            {
                if (entry == null)
                {
                    continue;
                }
                var shortcut = entry.Value;
                // Entries with no main key count as unbound; a key held or just pressed counts as
                // active.
                if (shortcut.MainKey != KeyCode.None && (shortcut.IsPressed() || shortcut.IsDown()))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool UseHotbarItemPrefix(Player __instance)
        {
            // Harmony runs the original when the prefix returns true, so other players and
            // classless players always use hotbar items normally.
            if (__instance == null || __instance != Player.m_localPlayer)
            {
                return true;
            }
            if (ClassSystem.GetClass(__instance) == PlayerClass.None)
            {
                return true;
            }
            return !AbilityHotkeyActive();
        }

        private static void StartGuardianPowerPostfix(bool __result)
        {
            if (__result)
            {
                // Only successful starts count as a real request.
                _realGuardianRequest = Time.time;
            }
        }

        private static bool ActivateGuardianPowerPrefix(ref bool __result)
        {
            // Example: mod note at 10 s, real request at 5 s, activation at 12 s: the activation
            // is skipped and reported false. A real request after the note, or a note older than 3
            // s, lets it run. Resetting the note means one note cancels at most one activation.
            if (_modGuardianAnimation > _realGuardianRequest && Time.time - _modGuardianAnimation <= ModAnimationWindow)
            {
                _modGuardianAnimation = -999f;
                __result = false;
                return false;
            }
            return true;
        }
    }
}
