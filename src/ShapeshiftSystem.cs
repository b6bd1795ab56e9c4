/*
 * Turns a druid player into a wild form by keeping a per-player FormState. EnterForm clones a
 * creature prefab under an inactive holder, strips it down to meshes, parents it to the player and
 * hides the player's own renderers; ExitForm reverses that and clears the form. The chosen form is
 * written to the player's ZDO so SyncRemote can rebuild the same visuals on other clients, while
 * UpdateLocal keeps the body hidden and drops the form on death or class change. Harmony patches
 * installed by Apply read the form to block attacks in Raven Form and to scale Bear Form health
 * and damage. Raven Form also starts FlyLoop, a coroutine that sets the rigidbody velocity each
 * physics step and charges stamina, and BeastPuppet feeds player speed, flight and attack starts
 * into the clone's Animator.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    /// <summary>Druid wild forms: the player's body is hidden behind a beast model, and each
    /// form has its own combat and movement rules. Entering a different form replaces the
    /// current one.</summary>
    public static class ShapeshiftSystem
    {
        /// <summary>
        /// Per-player record of the active form, the attached model clone (null when no prefab was
        /// found or attaching failed) and the renderers that were switched off, so that exactly
        /// those can be turned back on.
        /// </summary>
        private class FormState
        {
            public WildForm Form;
            public GameObject Model;
            /// <summary>
            /// Only renderers that were enabled at hide time are listed, so renderers that were
            /// already off stay off after RestorePlayerModel.
            /// </summary>
            public readonly List<Renderer> Hidden = new List<Renderer>();
        }

        /// <summary>
        /// Time.time after which Primal Bond may heal each player again; entries are kept after
        /// exiting, so re-entering a form within the cooldown gives no heal.
        /// </summary>
        private static readonly Dictionary<Player, float> NextPrimalBondHeal = new Dictionary<Player, float>();
        /// <summary>
        /// ZDO key holding the form as an int; ExitForm writes WildForm.None, and SyncRemote also
        /// reads None when the key is absent.
        /// </summary>
        private const string FormKey = "cdv_form";

        /// <summary>
        /// Holds both the local player and remote players mirrored by SyncRemote; a player with no
        /// entry is in no form.
        /// </summary>
        private static readonly Dictionary<Player, FormState> States = new Dictionary<Player, FormState>();

        /// <summary>Model prefab candidates per form: signature animal first, then close wild relatives.</summary>
        private static readonly Dictionary<WildForm, string[]> ModelCandidates =
            new Dictionary<WildForm, string[]>
            {
                { WildForm.Wolf, new[] { "Wolf", "Fenring" } },
                // Bjorn is the Viking myth-bear, so it is the Bear Form model; the wild ursine forms are the fallback.
                { WildForm.Bear, new[] { "Bjorn", "Bear", "Lox", "Troll" } },
                { WildForm.Raven, new[] { "Crow", "Hugin", "Munin", "Raven" } }
            };

        /// <summary>Per-form model scale multiplier.</summary>
        private static readonly Dictionary<WildForm, float> ModelScale =
            new Dictionary<WildForm, float>
            {
                { WildForm.Wolf, 1.1f },
                { WildForm.Bear, 1.3f },
                { WildForm.Raven, 1.6f }
            };

        /// <summary>
        /// Reads the local States table rather than the ZDO, so for a remote player it reflects
        /// what SyncRemote has mirrored so far.
        /// </summary>
        public static WildForm LocalForm(Player player)
        {
            return player != null && States.TryGetValue(player, out FormState st) ? st.Form : WildForm.None;
        }

        public static bool IsInForm(Player player) => LocalForm(player) != WildForm.None;

        /// <summary>
        /// Raven Form is the only flying form; StartAttackPrefix uses this to block attacks.
        /// </summary>
        public static bool IsFlying(Player player) => LocalForm(player) == WildForm.Raven;


        // Raven-form combat restriction and Bear-form tank patches.
        public static void Apply(Harmony harmony)
        {
            // The parameter types select the StartAttack(Character, bool) overload; each patch is
            // installed on its own, so a missing target only disables its own feature and logs an
            // error.
            var startAttackMethod = AccessTools.Method(typeof(Humanoid), nameof(Humanoid.StartAttack), new[] { typeof(Character), typeof(bool) });
            if (startAttackMethod != null)
                harmony.Patch(startAttackMethod, prefix: new HarmonyMethod(typeof(ShapeshiftSystem), nameof(StartAttackPrefix)));
            else Jotunn.Logger.LogError("Humanoid.StartAttack not found: Raven combat restriction will not work.");

            var maxMethod = AccessTools.Method(typeof(Player), nameof(Player.GetMaxHealth));
            if (maxMethod != null)
                harmony.Patch(maxMethod, postfix: new HarmonyMethod(typeof(ShapeshiftSystem), nameof(GetMaxHealthPostfix)));
            else Jotunn.Logger.LogError("Player.GetMaxHealth not found: Bear Form health talents will not work.");

            // Patched as a prefix so the Bear Form modifier changes the HitData before
            // Character.Damage processes it.
            var damageMethod = AccessTools.Method(typeof(Character), nameof(Character.Damage), new[] { typeof(HitData) });
            if (damageMethod != null)
                harmony.Patch(damageMethod, prefix: new HarmonyMethod(typeof(ShapeshiftSystem), nameof(DamagePrefix)));
            else Jotunn.Logger.LogError("Character.Damage not found: Avatar of the Bear damage reduction will not work.");
        }

        /// <summary>Raven Form blocks attacks outright (no bow shot either): you can't fight flying.
        /// One message, rate limited.</summary>
        private static float _nextRavenCombatMessage;

        /// <summary>
        /// One static timestamp is shared by all players; calls within 1.5 seconds of the last
        /// shown message are dropped, so holding the attack button shows the message at most once
        /// every 1.5 s.
        /// </summary>
        public static void NotifyRavenCombatBlocked(Player player)
        {
            if (player == null || Time.time < _nextRavenCombatMessage)
                return;
            _nextRavenCombatMessage = Time.time + 1.5f;
            player.Message(MessageHud.MessageType.TopLeft,
                Loc.T("ui.shape.noattack", "You cannot attack in Raven Form - land first"));
        }

        /// <summary>
        /// Harmony prefix: returning true runs the original StartAttack, while returning false
        /// skips it and hands back __result = false, so a flying player's attack never starts.
        /// </summary>
        private static bool StartAttackPrefix(Humanoid __instance, ref bool __result)
        {
            var player = __instance as Player;
            if (player == null || !IsFlying(player))
                return true;
            __result = false;
            NotifyRavenCombatBlocked(player);
            return false;
        }

        /// <summary>Bear Form: 5% more max health per rank of the two health talents.</summary>
        private static void GetMaxHealthPostfix(Player __instance, ref float __result)
        {
            // Example: in Bear Form with talent ranks 2 and 1, pct is 0.15 and a max health of 100
            // becomes 115; zero ranks, other forms and no form leave the result unchanged.
            if (__instance == null || LocalForm(__instance) != WildForm.Bear)
                return;
            float pct = 0.05f * (TalentSystem.Rank(__instance, "wb_health") + TalentSystem.Rank(__instance, "wb_health2"));
            __result *= 1f + pct;
        }

        /// <summary>Avatar of the Bear: 15% less damage taken.</summary>
        private static void DamagePrefix(Character __instance, HitData hit)
        {
            var player = __instance as Player;
            if (player == null || hit == null || LocalForm(player) != WildForm.Bear)
                return;
            // Only a Bear Form player with wb_capstone gets the 0.85 modifier, so a 40 damage hit
            // becomes 34.
            if (TalentSystem.Has(player, "wb_capstone"))
                hit.ApplyModifier(0.85f);
        }

        /// <summary>
        /// FlyLoop multiplies this by Time.fixedDeltaTime: at a 0.02 s physics step one step costs
        /// 0.08 stamina, or 0.16 when encumbered with the multiplier below.
        /// </summary>
        public const float RavenStaminaPerSecond = 4f;
        public const float RavenEncumberedStaminaMultiplier = 2f;
        /// <summary>
        /// Seconds before Primal Bond can heal again on entering a form.
        /// </summary>
        public const float PrimalBondHealCooldown = 6f;

        /// <summary>
        /// Searches under the Visual child when it exists, otherwise the whole player hierarchy,
        /// inactive objects included; only enabled mesh and skinned mesh renderers are disabled and
        /// recorded, and any exception is swallowed so a failed hide does not stop the form from
        /// being entered.
        /// </summary>
        private static void TryHidePlayerModel(Player player, FormState st)
        {
            // Full character overlay: hide the player's visible body while the form model is shown.
            try
            {
                Transform visual = player.transform.Find("Visual");
                var renderers = (visual != null ? visual : player.transform).GetComponentsInChildren<Renderer>(true);
                foreach (var r in renderers)
                {
                    if (r == null || !r.enabled) continue;
                    if (r is SkinnedMeshRenderer || r is MeshRenderer) { r.enabled = false; st.Hidden.Add(r); }
                }
            }
            catch { }
        }

        /// <summary>
        /// Re-enables only the recorded renderers, skipping any destroyed since then, and clears
        /// the list so a second call does nothing.
        /// </summary>
        private static void RestorePlayerModel(FormState st)
        {
            foreach (var r in st.Hidden) if (r != null) r.enabled = true;
            st.Hidden.Clear();
        }

        /// <summary>Hidden off-scene holder: instantiated models must never be active in the loaded scene
        /// (ZNetView.Awake outside a network send stream reads a null ZPackage).</summary>
        private static GameObject _holder;

        /// <summary>
        /// Lazily creates one inactive GameObject that survives scene loads, and recreates it if it
        /// was destroyed. Objects under an inactive parent stay inactive, so their components run
        /// no Awake while parked here.
        /// </summary>
        private static Transform Holder()
        {
            if (_holder == null)
            {
                _holder = new GameObject("CDV_ShapeHolder");
                _holder.SetActive(false);
                Object.DontDestroyOnLoad(_holder);
            }
            return _holder.transform;
        }

        /// <summary>
        /// On any failure Model stays null, which EnterForm and SyncRemote read as a signal not to
        /// hide the player's body; the form still counts as active, just without a model.
        /// </summary>
        private static void TryAttachModel(Player player, FormState st, WildForm form)
        {
            try
            {
                var prefab = FindModelPrefab(form);
                if (prefab == null)
                    return;

                Jotunn.Logger.LogInfo($"[CDV] shapeshift {form}: using prefab '{prefab.name}'");

                // Instantiate under the inactive holder so nothing on the clone wakes up before the strip below.
                var go = Object.Instantiate(prefab, Holder());
                // Stripping happens while the clone is still inactive; only afterwards is it moved
                // under the player and activated.
                StripToVisual(go);
                // Passing false for worldPositionStays keeps the local transform, which is then
                // zeroed so the model sits at the player's origin and faces the player's forward.
                go.transform.SetParent(player.transform, false);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                // Forms with no entry in ModelScale use scale 1.
                var scale = ModelScale.TryGetValue(form, out var s) ? s : 1f;
                go.transform.localScale = Vector3.one * scale;
                go.SetActive(true);
                // Added after activation; Init finds the clone's Animator and caches its parameter
                // names.
                var puppet = go.AddComponent<BeastPuppet>();
                puppet.Init(player, form);
                st.Model = go;
            }
            catch (System.Exception e)
            {
                Jotunn.Logger.LogWarning($"[CDV] shapeshift attach failed ({form}): {e.Message}");
                st.Model = null;
            }
        }

        /// <summary>Remove everything from a creature prefab clone except the visible mesh hierarchy
        /// (BeastPuppet animates transforms only) - no AI/physics/net behaviors.</summary>
        private static void StripToVisual(GameObject go)
        {
            // DestroyImmediate removes components at once, so later GetComponentsInChildren passes
            // no longer return them; exceptions while destroying are ignored and the strip carries
            // on.
            void SafeDestroy(Object o)
            {
                if (o == null) return;
                try { Object.DestroyImmediate(o); } catch { }
            }
            // The first pass skips Character and ZNetView, which the passes below remove
            // separately, followed by colliders and rigidbodies. Renderers, Animators and
            // Transforms remain, since none of them is a MonoBehaviour.
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb == null || mb is BeastPuppet || mb is Character || mb is ZNetView) continue;
                SafeDestroy(mb);
            }
            foreach (var c in go.GetComponentsInChildren<Character>(true)) SafeDestroy(c);
            foreach (var nv in go.GetComponentsInChildren<ZNetView>(true)) SafeDestroy(nv);
            foreach (var col in go.GetComponentsInChildren<Collider>(true)) SafeDestroy(col);
            foreach (var rb in go.GetComponentsInChildren<Rigidbody>(true)) SafeDestroy(rb);
        }

        /// <summary>
        /// Lowercase substrings matched against lowercased prefab names, used only by the
        /// diagnostic log; they have no effect on which model is picked.
        /// </summary>
        private static readonly Dictionary<WildForm, string[]> DiagKeywords = new Dictionary<WildForm, string[]>
        {
            { WildForm.Wolf, new[] { "wolf", "fenring" } },
            { WildForm.Bear, new[] { "bear", "bjorn", "ursa", "grizzly" } },
            { WildForm.Raven, new[] { "crow", "raven", "hugin", "munin" } }
        };
        /// <summary>
        /// HashSet.Add returns false after the first call for a form, so the diagnostic listing
        /// runs once per form while the game runs.
        /// </summary>
        private static readonly HashSet<WildForm> _diagLogged = new HashSet<WildForm>();

        /// <summary>
        /// Returns the first candidate name that ZNetScene resolves, so list order is priority: for
        /// Bear, Bjorn wins over Bear, Lox and Troll when present. Returns null for a form without
        /// candidates, when ZNetScene is not loaded, or when no candidate exists.
        /// </summary>
        private static GameObject FindModelPrefab(WildForm form)
        {
            if (!ModelCandidates.TryGetValue(form, out var names))
                return null;
            // Diagnostics for the first attempt per form: list candidate prefabs in the prefab DB that
            // match this form's keywords, so we can pick a real model if these candidates are wrong.
            if (_diagLogged.Add(form))
                LogMatchingPrefabs(form);
            foreach (var n in names)
            {
                if (ZNetScene.instance == null) break;
                var p = ZNetScene.instance.GetPrefab(n);
                if (p != null) return p;
            }
            return null;
        }

        /// <summary>
        /// Scans every registered prefab and adds each matching name once, thanks to the break; the
        /// warning is written even when a candidate was found, with a placeholder when nothing
        /// matches.
        /// </summary>
        private static void LogMatchingPrefabs(WildForm form)
        {
            if (ZNetScene.instance == null || !DiagKeywords.TryGetValue(form, out var keys))
                return;
            var found = new List<string>();
            foreach (var p in ZNetScene.instance.m_prefabs)
            {
                if (p == null) continue;
                string lower = p.name.ToLowerInvariant();
                foreach (var k in keys)
                    if (lower.Contains(k)) { found.Add(p.name); break; }
            }
            Jotunn.Logger.LogWarning($"[CDV] {form}: nessun prefab candidato trovato. Simili nel gioco: " +
                                      (found.Count > 0 ? string.Join(", ", found) : "(nessuno)"));
        }

        /// <summary>
        /// Only the owner of the player's ZNetView writes the value, so calls for remote players
        /// change local state only and leave the synced form alone.
        /// </summary>
        private static void WriteZdo(Player player, WildForm form)
        {
            var nv = player.m_nview;
            if (nv != null && nv.IsValid() && nv.IsOwner())
                nv.GetZDO().Set(FormKey, (int)form);
        }

        /// <summary>
        /// Asking for the current form again returns the player to true shape; asking for another
        /// form switches directly, because EnterForm exits the old one first.
        /// </summary>
        public static void Toggle(Player player, WildForm form)
        {
            if (player == null || form == WildForm.None)
                return;
            if (LocalForm(player) == form)
                ExitForm(player);
            else
                EnterForm(player, form);
        }

        public static void EnterForm(Player player, WildForm form)
        {
            if (player == null || form == WildForm.None)
                return;

            // Raven Form must start on the ground and outside an attack or bow draw; both checks
            // return before any state changes, so a refused switch from another form keeps that
            // form.
            if (form == WildForm.Raven && !player.IsOnGround())
            {
                player.Message(MessageHud.MessageType.TopLeft, Loc.T("ui.shape.groundonly", "Raven Form can only take flight from the ground"));
                return;
            }

            if (form == WildForm.Raven && (player.InAttack() || player.IsDrawingBow()))
            {
                player.Message(MessageHud.MessageType.TopLeft, Loc.T("ui.shape.finishattack", "Finish your attack before entering Raven Form"));
                return;
            }

            // A silent exit clears the previous form, its model, ZDO value and status effect
            // without the exit effect or message.
            ExitForm(player, silent: true);
            var st = new FormState { Form = form };
            // The state is stored before attaching, so the form counts as active even if no model
            // loads, and GetMaxHealth below already includes the Bear Form bonus.
            States[player] = st;

            TryAttachModel(player, st, form);
            // The body is hidden only when a model exists, so a missing prefab never leaves the
            // player invisible.
            if (st.Model != null)
                TryHidePlayerModel(player, st);
            // ExitForm removes this same SE_CDV_Forma effect through the stable hash of its name.
            PassiveEffects.ApplyTimedEffect(player, "SE_CDV_Forma", ttlOverride: 0f);
            if (TalentSystem.Has(player, "ws_notable"))
            {
                // Example: entering a form at Time.time 100 with 200 max health heals 30 and
                // blocks the heal until 106; switching forms again at 103 gives no heal.
                if (!NextPrimalBondHeal.TryGetValue(player, out float primalBondCooldownEnd) ||
                    Time.time >= primalBondCooldownEnd)
                {
                    player.Heal(player.GetMaxHealth() * 0.15f);
                    NextPrimalBondHeal[player] = Time.time + PrimalBondHealCooldown;
                }
            }
            WriteZdo(player, form);

            Effects.TryPlayAt(player.transform.position, "vfx_odin_transform", "vfx_odin_despawn", "fx_summon_start");
            player.Message(MessageHud.MessageType.Center, FormName(form));

            // Each Raven Form entry starts a new FlyLoop, which stops by itself once the player
            // leaves Raven Form.
            if (form == WildForm.Raven)
                ClassiPlugin.Instance.StartCoroutine(FlyLoop(player));
        }

        /// <summary>
        /// Does nothing and shows nothing for a player with no state.
        /// </summary>
        public static void ExitForm(Player player, bool silent = false)
        {
            if (player == null || !States.TryGetValue(player, out var st))
                return;

            RestorePlayerModel(st);

            if (st.Model != null)
                Object.Destroy(st.Model);
            States.Remove(player);
            WriteZdo(player, WildForm.None);
            player.GetSEMan()?.RemoveStatusEffect("SE_CDV_Forma".GetStableHashCode(), true);
            // Runs after the state is removed, so the Bear Form bonus no longer counts: a player
            // at 115 of 115 is clamped to 100 of 100.
            if (!player.IsDead() && player.GetHealth() > player.GetMaxHealth())
                player.SetHealth(player.GetMaxHealth());

            if (!silent)
            {
                Effects.TryPlayAt(player.transform.position, "vfx_odin_despawn");
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.shape.backtotrue", "Back to your true shape"));
            }
        }

        /// <summary>Local upkeep: keep the player-body renderers hidden while the model is up.</summary>
        public static void UpdateLocal(Player player)
        {
            if (player == null || !States.TryGetValue(player, out var st))
                return;
            // Dying or no longer being a Druid ends the form silently.
            if (player.IsDead() || ClassSystem.GetClass(player) != PlayerClass.Druid)
            {
                ExitForm(player, silent: true);
                return;
            }
            // Re-disables any recorded renderer that was switched back on elsewhere, which is why
            // this has to keep running while a form is active.
            for (int i = 0; i < st.Hidden.Count; i++)
                if (st.Hidden[i] != null && st.Hidden[i].enabled) st.Hidden[i].enabled = false;
        }

        /// <summary>Remote players: mirror the synced form onto their body (visuals only).</summary>
        public static void SyncRemote()
        {
            // Runs only once a local player exists; each remote player's synced value is compared
            // with the mirrored state, and only a difference triggers work.
            if (Player.m_localPlayer == null) return;
            foreach (var p in Player.GetAllPlayers())
            {
                if (p == null || p == Player.m_localPlayer) continue;
                var nv = p.m_nview;
                if (nv == null || !nv.IsValid()) continue;
                // A missing key reads as None.
                WildForm want = (WildForm)nv.GetZDO().GetInt(FormKey, (int)WildForm.None);
                WildForm have = States.TryGetValue(p, out var st) ? st.Form : WildForm.None;
                if (want == have) continue;
                // Remote players get visuals and the transform effect only: no status effect,
                // heal, message or FlyLoop, and a switch between two forms exits the old one
                // first.
                if (want == WildForm.None)
                {
                    ExitForm(p, silent: true);
                    continue;
                }
                ExitForm(p, silent: true);
                var ns = new FormState { Form = want };
                States[p] = ns;
                TryAttachModel(p, ns, want);
                if (ns.Model != null) TryHidePlayerModel(p, ns);
                Effects.TryPlayAt(p.transform.position, "vfx_odin_transform", "fx_summon_start");
            }
        }

        /// <summary>
        /// Runs once per physics step while the player exists, is alive and stays in Raven Form, so
        /// leaving the form any other way ends it on the next step.
        /// </summary>
        private static IEnumerator FlyLoop(Player player)
        {
            bool exhausted = false;
            while (player != null && !player.IsDead() && LocalForm(player) == WildForm.Raven)
            {
                // The conditions are checked again after the wait, in case the form ended or the
                // player was destroyed during the step.
                yield return new WaitForFixedUpdate();
                if (player == null || player.m_body == null || LocalForm(player) != WildForm.Raven)
                    break;

                if (!exhausted)
                {
                    // Stamina is charged per physics step; once a step cannot be paid, exhausted
                    // stays true for the rest of this loop and no more stamina is taken.
                    float cost = RavenStaminaPerSecond * (player.IsEncumbered() ? RavenEncumberedStaminaMultiplier : 1f) * Time.fixedDeltaTime;
                    if (player.HaveStamina(cost))
                    {
                        player.UseStamina(cost);
                    }
                    else
                    {
                        exhausted = true;
                        player.Message(MessageHud.MessageType.Center, Loc.T("ui.shape.exhausted", "Too exhausted - returning to the ground"));
                    }
                }

                // The horizontal velocity is 11 times the flattened move direction; the vertical
                // speed is 6 up, 6 down or 0, with the jump input checked before descend, so
                // holding only a direction key keeps a steady height.
                Vector3 fwd = player.m_moveDir;
                fwd.y = 0f;
                Vector3 v = fwd * 11f;
                // Once exhausted, horizontal control is dropped and the player sinks at 6 per
                // second until grounded, then leaves the form with the normal exit message.
                if (exhausted)
                {
                    // glide down until landed, then drop back to true shape
                    if (player.IsOnGround())
                    {
                        ExitForm(player);
                        break;
                    }
                    v = Vector3.down * 6f;
                }
                else if (Input.GetKey(KeyCode.Space) || ControllerFlightButton("JoyJump"))
                    v.y = 6f;
                else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.C) || ControllerFlightButton("JoyCrouch"))
                    v.y = -6f;
                else
                    v.y = 0f;
                // The velocity is overwritten every step, so other forces such as gravity have no
                // lasting effect while flying.
                player.m_body.linearVelocity = v;
                // keep falling-damage out of the picture: reset the airborne peak each fly frame
                player.m_maxAirAltitude = player.transform.position.y;
            }
        }

        /// <summary>
        /// Controller input counts only when the gamepad is enabled and JoyAltKeys is not held; any
        /// exception from ZInput counts as not pressed.
        /// </summary>
        private static bool ControllerFlightButton(string action)
        {
            try
            {
                return ZInput.IsGamepadEnabled() && !ZInput.GetButton("JoyAltKeys") && ZInput.GetButton(action);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// These names are shown centred on entering a form; None and unknown values give an empty
        /// string.
        /// </summary>
        public static string FormName(WildForm form)
        {
            switch (form)
            {
                case WildForm.Wolf: return "Wolf Form";
                case WildForm.Bear: return "Bear Form";
                case WildForm.Raven: return "Raven Form";
                default: return "";
            }
        }
    }

    /// <summary>
    /// Drives the beast model's own Animator from the player's state: horizontal speed, flight and
    /// the start of an attack are pushed into whichever of the controller's parameters exist.
    /// </summary>
    public class BeastPuppet : MonoBehaviour
    {
        private Player _player;
        private WildForm _form;
        private Animator _anim;
        /// <summary>
        /// InAttack from the previous frame, so an attack trigger fires only when an attack starts
        /// and not on every frame of it.
        /// </summary>
        private bool _wasAttacking;
        /// <summary>
        /// Parameter names sorted by type, filled once in Init, so Update sets only parameters the
        /// controller really has.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<string> _floats = new System.Collections.Generic.HashSet<string>();
        private readonly System.Collections.Generic.HashSet<string> _bools = new System.Collections.Generic.HashSet<string>();
        private readonly System.Collections.Generic.HashSet<string> _triggers = new System.Collections.Generic.HashSet<string>();

        // Parameter name candidates found across common creature animator controllers. Names the
        // controller lacks are skipped silently.
        private static readonly string[] SpeedParams = { "forward_speed", "walk_speed", "run_speed", "speed", "RunSpeed" };
        /// <summary>
        /// Set to true for the whole time the model is in Raven Form, whatever the height.
        /// </summary>
        private static readonly string[] FlyParams = { "flying", "fly", "InAir", "flapping" };
        /// <summary>
        /// Checked in order; only the first trigger the controller has fires for each attack.
        /// </summary>
        private static readonly string[] AttackTriggers =
            { "attack_bite", "bite", "swipe", "swipe_combo", "claws", "attack_swipe", "attack_claws", "attack", "attack1", "attack_stomp", "attack2", "groundslam", "swing" };

        /// <summary>
        /// With no Animator, _anim stays null and Update returns at once, leaving the model in a
        /// static pose.
        /// </summary>
        public void Init(Player player, WildForm form)
        {
            _player = player;
            _form = form;
            _anim = GetComponentInChildren<Animator>();
            if (_anim == null)
            {
                Jotunn.Logger.LogWarning($"[CDV] {form}: no Animator on model (static pose)");
                return;
            }
            // AlwaysAnimate keeps the model animating when off screen, and turning off root motion
            // stops clips from moving the model away from the player.
            _anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            _anim.applyRootMotion = false;
            foreach (var p in _anim.parameters)
            {
                if (p.type == AnimatorControllerParameterType.Float) _floats.Add(p.name);
                else if (p.type == AnimatorControllerParameterType.Bool) _bools.Add(p.name);
                else if (p.type == AnimatorControllerParameterType.Trigger) _triggers.Add(p.name);
            }
            Jotunn.Logger.LogInfo($"[CDV] {form} animator params: {string.Join(", ", System.Linq.Enumerable.Select(_anim.parameters, (p) => p.name + ":" + p.type.ToString()))}");
        }

        private void Update()
        {
            if (_player == null || _anim == null)
                return;

            // Resetting every frame undoes any offset the model picked up and keeps it on the
            // player's origin.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            // Speed is the horizontal rigidbody speed, e.g. a velocity of (3, 5, 4) gives 5, and
            // it is written to every matching float parameter.
            Vector3 v = _player.m_body != null ? _player.m_body.linearVelocity : Vector3.zero;
            v.y = 0f;
            float speed = v.magnitude;
            foreach (var p in SpeedParams)
                if (_floats.Contains(p)) _anim.SetFloat(p, speed);

            bool flying = _form == WildForm.Raven;
            foreach (var p in FlyParams)
                if (_bools.Contains(p)) _anim.SetBool(p, flying);

            bool attacking = false;
            // An exception from InAttack counts as not attacking.
            try { attacking = _player.InAttack(); } catch { }
            if (attacking && !_wasAttacking)
            {
                foreach (var t in AttackTriggers)
                    if (_triggers.Contains(t)) { _anim.SetTrigger(t); break; }
            }
            _wasAttacking = attacking;
        }
    }
}
