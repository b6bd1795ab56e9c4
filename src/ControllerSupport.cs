/*
 * Layers gamepad controls over the game's input. While LB is held, the d-pad, bumper and face
 * buttons cast spell slots, Y opens the talent panel and X dismisses permanent minions. Each
 * handled press is reset in ZInput so that later reads see no press. UI panels built from Unity
 * buttons are navigated by picking a start button, stepping to the best-scored button in the
 * pressed direction and clicking on A. All methods read button-down edges, so they depend on being
 * polled every frame, and they share panel selection state through static fields.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObleDor
{
    public static class ControllerSupport
    {
        // Hold LB as a dedicated input layer. Modified buttons are consumed
        // before vanilla gameplay and inventory code can react to them.
        private const string Modifier = "JoyAltKeys";
        /// <summary>
        /// The array index is the spell slot cast. AbilityLabels must keep the same order and
        /// length.
        /// </summary>
        private static readonly string[] AbilityButtons = {
            "JoyDPadUp", "JoyDPadRight", "JoyDPadDown", "JoyDPadLeft",
            "JoyRBumper", "JoyButtonA", "JoyButtonB", "JoyCrouch"
        };
        private static readonly string[] AbilityLabels = { "LB+↑", "LB+→", "LB+↓", "LB+←", "LB+RB", "LB+A", "LB+B", "LB+R3" };
        /// <summary>
        /// Instance ID of the panel last navigated. A different ID forces a fresh initial
        /// selection.
        /// </summary>
        private static int _panelId;
        /// <summary>
        /// True only while UpdatePanel invokes a button's onClick, so code reached from that click
        /// can tell it came from the controller.
        /// </summary>
        public static bool InvokingPanelAction { get; private set; }
        /// <summary>
        /// Name of the last clicked "cdv_node_" button. It is tried first the next time a fresh
        /// selection is needed, then cleared.
        /// </summary>
        private static string _restoreSelectionName;
        /// <summary>
        /// A missing config entry counts as enabled.
        /// </summary>
        public static bool Enabled => ClassiPlugin.ControllerSupportEnabled == null || ClassiPlugin.ControllerSupportEnabled.Value;
        public static bool ShowControllerLabels
        {
            get
            {
                // Any exception from the input layer is treated as no active gamepad.
                try { return Enabled && ZInput.IsGamepadActive(); }
                catch { return false; }
            }
        }
        /// <summary>
        /// Out-of-range indices give an empty label instead of throwing.
        /// </summary>
        public static string AbilityLabel(int index) => index >= 0 && index < AbilityLabels.Length ? AbilityLabels[index] : string.Empty;

        public static bool UpdateGameplay(Player player)
        {
            // Runs before the Enabled check, so the jump prefix gets installed even when support
            // is off. The prefix tests Enabled itself.
            EnsureGameplayPatch();
            if (!Enabled || player == null) return false;
            try
            {
                // Returns true only when a modified press was handled. The first match wins, so
                // one frame triggers at most one action.
                if (!ZInput.IsGamepadEnabled() || !ZInput.GetButton(Modifier)) return false;
                if (ZInput.GetButtonDown("JoyButtonY")) { Consume("JoyButtonY"); TalentGUI.Open(); return true; }
                if (ZInput.GetButtonDown("JoyButtonX")) { Consume("JoyButtonX"); Abilities.DismissPermanentMinions(player); return true; }
                // Only buttons for slots the player has are live. With three spells, LB+↑, LB+→
                // and LB+↓ cast, and the other buttons fall through.
                int count = Abilities.GetSpells(player).Length;
                for (int i = 0; i < AbilityButtons.Length && i < count; i++)
                    if (ZInput.GetButtonDown(AbilityButtons[i])) { ConsumeAbilityButton(i); Abilities.CastSpell(player, i); return true; }
            }
            catch (Exception ex) { Jotunn.Logger.LogWarning("Controller input unavailable: " + ex.Message); }
            return false;
        }

        private static bool _gameplayPatchApplied;
        private static void EnsureGameplayPatch()
        {
            // The flag is set before patching, so a failed patch is never retried.
            if (_gameplayPatchApplied) return; _gameplayPatchApplied = true;
            try
            {
                // Put the modifier guard before vanilla jump detection in
                // PlayerController.FixedUpdate.
                MethodInfo update = AccessTools.Method(typeof(PlayerController), "FixedUpdate");
                MethodInfo prefix = AccessTools.Method(typeof(ControllerSupport), nameof(SuppressModifiedJumpPrefix));
                if (update == null || prefix == null) { Jotunn.Logger.LogError("PlayerController.FixedUpdate not found: LB+A may still trigger jump."); return; }
                new Harmony("evrorio.waysofthegods").Patch(update, prefix: new HarmonyMethod(prefix));
            }
            catch (Exception ex) { Jotunn.Logger.LogWarning("Controller jump suppression unavailable: " + ex.Message); }
        }

        private static void SuppressModifiedJumpPrefix()
        {
            try
            {
                if (!Enabled || !ZInput.IsGamepadEnabled() || !ZInput.GetButton(Modifier)) return;
                // Tests held as well as down states for A and its JoyJump alias. This clears jump
                // on every physics step the combo is held, not only on the first.
                if (ZInput.GetButton("JoyButtonA") || ZInput.GetButtonDown("JoyButtonA") || ZInput.GetButton("JoyJump") || ZInput.GetButtonDown("JoyJump"))
                    Consume("JoyJump", "Jump");
            }
            catch { }
        }

        private static void ConsumeAbilityButton(int index)
        {
            // LB+A casts the sixth ability; "JoyJump" is an alias for JoyButtonA
            // and must not make the character jump. Crouch is an alias too
            // — LB+R3 casts the eighth ability.
            Consume(AbilityButtons[index]);
            // Indices 5 and 7 are JoyButtonA and JoyCrouch in AbilityButtons. Keep them in step if
            // that array is reordered.
            if (index == 5) Consume("JoyJump", "Jump");
            else if (index == 7) Consume("JoyCrouch", "Crouch");
        }

        public static void UpdatePanel(GameObject panel, Action close)
        {
            if (!Enabled || panel == null) return;
            try
            {
                if (!ZInput.IsGamepadEnabled() || !ZInput.IsGamepadActive()) return;
                // Filtering here means navigation and the default choice never land on a hidden or
                // non-interactable button.
                Button[] buttons = panel.GetComponentsInChildren<Button>(true).Where(IsUsable).ToArray();
                if (buttons.Length == 0) return;
                int id = panel.GetInstanceID();
                Button current = CurrentButton(panel);
                // Reselects when the panel changed, nothing in it is selected, or the selection
                // became unusable. Priority is the remembered node name, then a
                // confirm/learn/choose button, then the top-most button with leftmost as tiebreak.
                if (_panelId != id || current == null || !IsUsable(current))
                {
                    _panelId = id;
                    current = !string.IsNullOrEmpty(_restoreSelectionName)
                        ? buttons.FirstOrDefault(b => b.gameObject.name == _restoreSelectionName)
                        : null;
                    _restoreSelectionName = null;
                    current = current ?? buttons.FirstOrDefault(IsPreferredAction) ?? buttons.OrderByDescending(b => b.transform.position.y).ThenBy(b => b.transform.position.x).First();
                    Select(current);
                }
                // B is handled before navigation, so B plus a direction in the same frame only
                // closes.
                if (ZInput.GetButtonDown("JoyButtonB")) { Consume("JoyButtonB"); close?.Invoke(); return; }
                Vector2 direction = ReadNavigationDirection();
                // A direction press ends the frame's handling, so A is not read in that frame.
                if (direction != Vector2.zero)
                {
                    Button next = FindNext(current, buttons, direction);
                    if (next != null) Select(next);
                    return;
                }
                // Only node buttons are remembered for restoring. The flag is reset in finally
                // even if the click handler throws.
                if (ZInput.GetButtonDown("JoyButtonA")) { Consume("JoyButtonA"); _restoreSelectionName = current.gameObject.name.StartsWith("cdv_node_", StringComparison.Ordinal) ? current.gameObject.name : null; InvokingPanelAction = true; try { current.onClick.Invoke(); } finally { InvokingPanelAction = false; } }
            }
            catch (Exception ex) { Jotunn.Logger.LogWarning("Controller UI navigation unavailable: " + ex.Message); }
        }

        /// <summary>
        /// Reports the first lateral press as -1 or +1 and consumes it, so a later UpdatePanel call
        /// in the same frame does not also step sideways.
        /// </summary>
        public static bool TryConsumeHorizontalPanelNavigation(out int direction)
        {
            direction = 0;
            if (!Enabled) return false;
            try
            {
                if (!ZInput.IsGamepadEnabled() || !ZInput.IsGamepadActive()) return false;
                // Plain lateral input advances the class carousel.
                if (Pressed("JoyDPadLeft") || Pressed("JoyLStickLeft")) { direction = -1; return true; }
                if (Pressed("JoyDPadRight") || Pressed("JoyLStickRight")) { direction = 1; return true; }
            }
            catch (Exception ex) { Jotunn.Logger.LogWarning("Controller carousel navigation unavailable: " + ex.Message); }
            return false;
        }

        public static bool TryConsumePanelDetails()
        {
            if (!Enabled) return false;
            try
            {
                if (ZInput.IsGamepadEnabled() && ZInput.IsGamepadActive() && Pressed("JoyButtonY")) return true;
            }
            catch (Exception ex) { Jotunn.Logger.LogWarning("Controller panel details unavailable: " + ex.Message); }
            return false;
        }

        /// <summary>
        /// The order sets priority when several are pressed: up, down, left, right.
        /// Short-circuiting means only the matched button is consumed.
        /// </summary>
        private static Vector2 ReadNavigationDirection()
        {
            if (Pressed("JoyDPadUp") || Pressed("JoyLStickUp")) return Vector2.up;
            if (Pressed("JoyDPadDown") || Pressed("JoyLStickDown")) return Vector2.down;
            if (Pressed("JoyDPadLeft") || Pressed("JoyLStickLeft")) return Vector2.left;
            if (Pressed("JoyDPadRight") || Pressed("JoyLStickRight")) return Vector2.right;
            return Vector2.zero;
        }

        private static bool Pressed(string button)
        {
            if (!ZInput.GetButtonDown(button)) return false;
            Consume(button);
            return true;
        }

        /// <summary>
        /// Scores buttons strictly ahead of the current one as forward distance plus 2.5 times
        /// sideways offset. Pressing right from (0,0), a button at (100,40) scores 200 and one at
        /// (150,0) scores 150, so the aligned one wins. Returns null when nothing lies ahead.
        /// </summary>
        private static Button FindNext(Button current, Button[] buttons, Vector2 direction)
        {
            Vector2 origin = current.transform.position;
            Button best = null;
            float bestScore = float.MaxValue;
            foreach (Button candidate in buttons)
            {
                if (candidate == current) continue;
                Vector2 delta = (Vector2)candidate.transform.position - origin;
                float ahead = Vector2.Dot(delta, direction);
                if (ahead <= 0.01f) continue;
                // For a unit direction, this 2D cross product is the perpendicular distance from
                // the movement line.
                float lateral = Mathf.Abs(delta.x * direction.y - delta.y * direction.x);
                float score = ahead + lateral * 2.5f;
                if (score < bestScore) { bestScore = score; best = candidate; }
            }
            return best;
        }

        private static Button CurrentButton(GameObject panel)
        {
            GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            // Ignores a selection outside this panel so another UI's focus is not treated as
            // current.
            if (selected == null || !selected.transform.IsChildOf(panel.transform)) return null;
            return selected.GetComponent<Button>();
        }

        private static bool IsUsable(Button button) => button != null && button.isActiveAndEnabled && button.interactable && button.gameObject.activeInHierarchy;

        private static bool IsPreferredAction(Button button)
        {
            // Attune/confirm controls appear on more than one current panel.
            Text text = button == null ? null : button.GetComponentInChildren<Text>(true);
            if (text == null || string.IsNullOrEmpty(text.text)) return false;
            // Matches a case-insensitive label prefix or the choose button's object name.
            return text.text.StartsWith("CONFIRM", StringComparison.OrdinalIgnoreCase)
                || text.text.StartsWith("Learn (+1 rank)", StringComparison.OrdinalIgnoreCase)
                || button.gameObject.name == "cdv_class_choose";
        }

        private static void Select(Button button)
        {
            if (button == null) return;
            button.Select();
            // Setting the EventSystem selection as well lets CurrentButton read it back on the
            // next call.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(button.gameObject);
        }

        private static void Consume(params string[] buttons)
        {
            foreach (string button in buttons) ZInput.ResetButtonStatus(button);
        }
    }
}
