/*
 * Builds the talent panel for the local player and redraws it from scratch after every
 * interaction. Build picks one of three layouts from the player's class: the fullscreen
 * constellation for single-tree classes, the tabbed class/spec trees for TreeV2.IsV2 classes, or
 * the legacy grid of tiered three-way choices. Button handlers change player state through
 * TalentSystem, TreeV2, BranchSystem or SpecSystem, or change the static UI state (_pendingKind,
 * _pendingIndex, _v2Selected, _v2Tab), and then call Rebuild. Rebuild destroys the panel and draws
 * it again from that state. The drawing helpers all parent to Content and anchor at the top
 * centre, so most coordinates are x offsets from the centre line and negative y offsets from the
 * top edge. Background art comes from embedded resources and is cached per class and per calling;
 * failed loads are cached as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;

namespace ObleDor
{
    /// <summary>
    /// Talent tree UI: legacy tiered choices, the v2 class/spec trees and the
    /// single-tree constellation with its paths and callings.
    /// </summary>
    public static class TalentGUI
    {
        /// <summary>
        /// Root wood panel. A non-null value means the panel is open. Close and Rebuild destroy it
        /// and replace it, so it never outlives one drawing pass.
        /// </summary>
        private static GameObject _panel;
        /// <summary>
        /// Scaled design-space container. Only the constellation layout creates it; in the other
        /// layouts it stays null and drawing goes straight onto the panel.
        /// </summary>
        private static GameObject _contentRoot;

        public static bool IsOpen => _panel != null;
        /// <summary>
        /// Every draw helper parents to this target. In constellation mode that is the 1780x960
        /// content root, so all positions are in design units and scale with it. Otherwise it is
        /// the panel, whose own localScale was set in Build.
        /// </summary>
        private static Transform Content => _contentRoot != null ? _contentRoot.transform : _panel.transform;

        /// <summary>
        /// Passes the current panel and the Close callback to ControllerSupport. Rebuild replaces
        /// _panel, so each call hands over whichever panel object exists at that moment.
        /// </summary>
        public static void UpdateController() { ControllerSupport.UpdatePanel(_panel, Close); }

        /// <summary>
        /// Either "branch" or "sub" once a choose button has been pressed, otherwise null. It is
        /// static, so it survives Rebuild. The details area reads it to show a confirm button.
        /// Confirming, clicking any node or changing path clears it.
        /// </summary>
        private static string _pendingKind;
        /// <summary>
        /// Index into the class's branch array when the kind is "branch", or into the chosen
        /// branch's Subs when it is "sub". The details code checks it against the array length
        /// before use.
        /// </summary>
        private static int _pendingIndex;

        /// <summary>
        /// Node diameter for full-size stars in the branch and calling trees of the single-tree
        /// layouts.
        /// </summary>
        private const float SingleNode = 48f;
        /// <summary>
        /// Smaller diameter for the unowned branch previews shown before a path is chosen.
        /// </summary>
        private const float PreviewNode = 31f;
        /// <summary>
        /// Vertical spacing between branch rows in the column layout of BuildSingle.
        /// </summary>
        private const float BranchRowStep = 50f;
        /// <summary>
        /// Vertical spacing between calling rows in the column layout; it is tighter than the
        /// branch rows.
        /// </summary>
        private const float SubRowStep = 43f;
        /// <summary>
        /// Shared y of the one-line details/hint text in both single-tree layouts, measured down
        /// from the top of the content.
        /// </summary>
        private const float SingleDetailY = -850f;

        /// <summary>
        /// Entry point. It does nothing unless talents are enabled, a local player and the Jotunn
        /// front canvas exist, and the player has a class with a tree to show.
        /// </summary>
        public static void Open()
        {
            var p = Player.m_localPlayer;
            // Each guard returns silently, so a failed Open leaves no panel and does not block
            // input.
            if (!ClassiPlugin.TalentsEnabled || p == null || GUIManager.Instance == null || GUIManager.CustomGUIFront == null) return;
            var cls = ClassSystem.GetClass(p);
            // A player without a class has no tree in any layout.
            if (cls == PlayerClass.None) return;
            // Single-tree classes are drawn from BranchSystem. Every other class needs an entry in
            // TalentSystem.Trees, which covers both the v2 and the legacy path here.
            if (!TreeV2.IsSingle(cls) && !TalentSystem.Trees.ContainsKey(cls)) return;
            // Input is blocked only after the panel exists. Close releases it.
            Build(p);
            GUIManager.BlockInput(true);
        }

        /// <summary>
        /// Tears down the panel and releases input. The static selection, pending choice and v2 tab
        /// are left as they are, so reopening shows the same tab and the same highlighted node.
        /// </summary>
        public static void Close()
        {
            // Both references are cleared because Content falls back to _panel when _contentRoot
            // is null. A stale root would parent new elements to a destroyed object.
            if (_panel != null) { UnityEngine.Object.Destroy(_panel); _panel = null; _contentRoot = null; }
            GUIManager.BlockInput(false);
        }

        /// <summary>
        /// Redraws after any state change. Unlike Close it leaves input blocked, so the player
        /// stays in the menu.
        /// </summary>
        private static void Rebuild()
        {
            // The old panel goes first, so the new Build writes fresh _panel and _contentRoot
            // values.
            if (_panel != null) { UnityEngine.Object.Destroy(_panel); _panel = null; _contentRoot = null; }
            var p = Player.m_localPlayer;
            // With no local player nothing is rebuilt, and IsOpen then reports false.
            if (p != null) Build(p);
        }

        /// <summary>
        /// Sizes and scales the panel, then hands off to the layout that matches the class. The
        /// legacy tier grid is drawn inline here.
        /// </summary>
        private static void Build(Player player)
        {
            var cls = ClassSystem.GetClass(player);
            // Single-tree classes get the fullscreen constellation and skip the uiScale setting
            // entirely.
            bool single = TreeV2.IsSingle(cls);
            // Fullscreen inside a fixed-resolution canvas scaler. The constellation
            // does its own geometry in unscaled screen space so rows, labels and links
            // stay together at every aspect ratio.
            float designW = single ? 1780f : 920f;
            // Design height for the framed layouts: 780 for v2 trees, 700 for the legacy grid.
            float designH = single ? 960f : (TreeV2.IsV2(cls) ? 780f : 700f);
            var canvas = GUIManager.CustomGUIFront.GetComponent<RectTransform>();
            // Measured canvas size, used to fit the design into the screen.
            var canvasSize = canvas != null ? canvas.rect.size : new Vector2(Screen.width, Screen.height);
            // A zero-sized or collapsed canvas rect would produce tiny scale factors, so it falls
            // back to the raw screen size.
            if (canvasSize.x <= 1f || canvasSize.y <= 1f) canvasSize = new Vector2(Screen.width, Screen.height);
            // The constellation panel fills the whole canvas. The framed layouts use their fixed
            // design size and are scaled afterwards.
            float designPanelW = single ? canvasSize.x : designW;
            float designPanelH = single ? canvasSize.y : designH;
            _panel = GUIManager.Instance.CreateWoodpanel(GUIManager.CustomGUIFront.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, designPanelW, designPanelH, false);
            // A configurable multiplier. It only affects the framed layouts and defaults to 1 when
            // the config entry is missing.
            float uiScale = ClassiPlugin.TalentUiScale != null ? ClassiPlugin.TalentUiScale.Value : 1f;
            if (single)
            {
                // Draw from a fixed 1780x960 fullscreen design space, scaled
                // uniformly to fit the screen.
                float constellationFit = Mathf.Min(
                    Mathf.Max(0.1f, (canvasSize.x - 48f) / 1780f),
                    Mathf.Max(0.1f, (canvasSize.y - 76f) / 960f));
                // Uniform fit that keeps 48 horizontal and 76 vertical units of margin. On a
                // 1920x1080 canvas: (1920-48)/1780 = 1.052 and (1080-76)/960 = 1.046, so the scale
                // is 1.046, height-bound. Each axis is floored at 0.1.
                CreateContentRoot(1780f, 960f, constellationFit);
            }
            else
            {
                // Largest uniform scale that fits the design with a 32-unit margin on each axis,
                // also floored at 0.1.
                float designFit = Mathf.Min(
                    Mathf.Max(0.1f, (canvasSize.x - 32f) / designW),
                    Mathf.Max(0.1f, (canvasSize.y - 32f) / designH));
                // The user scale is clamped to 0.75–1.75 and then capped by the fit. Example, v2
                // on 1920x1080: fit = min(1888/920, 1048/780) = 1.344. A setting of 1.75 gives
                // 1.344, and a setting of 1 stays 1.
                float scale = Mathf.Min(Mathf.Clamp(uiScale, 0.75f, 1.75f), designFit);
                // Scales the panel itself, so every child drawn on it inherits the scale.
                _panel.transform.localScale *= scale;
            }

            // Single-tree classes are tested first, so TreeV2.IsV2 only decides the layout for
            // classes that are not single-tree.
            if (single) { BuildSingleConstellation(player, cls); return; }
            if (TreeV2.IsV2(cls)) { BuildV2(player, cls); return; }
            // From here on is the legacy tiered layout: one pick out of three per tier.
            var tree = TalentSystem.GetTree(player);
            // Indexed by tier. A chosen index is 0–2, and any negative value means nothing has
            // been picked yet; the loop relies on that convention.
            var choices = TalentSystem.GetChoices(player);
            // Tiers below this count are open. Higher tiers are drawn locked with their level
            // requirement.
            int unlocked = TalentSystem.UnlockedTiers(player);
            int available = TalentSystem.AvailablePoints(player);

            // Specs see the path menu until a path is chosen.
            if (SpecSystem.HasSpecs(cls) && SpecSystem.GetSpec(player) == ClassSpec.None)
            {
                // Classes with specs must pick one before the tier grid is shown. This early
                // return replaces the whole grid with the spec menu.
                BuildSpecChoice(player, cls);
                AddButton(Loc.T("ui.common.close", "Close"), new Vector2(0, 28f), 160f, 40f, Close, anchorBottom: true);
                return;
            }

            // y coordinates are relative to the top edge (anchored there).
            string specLabel = SpecSystem.SpecLabel(player);
            // Title. The spec label is included only when SpecLabel returns a non-empty string.
            AddLine(string.IsNullOrEmpty(specLabel)
                ? Loc.F("ui.talents.title.way", "Talents - Way of the {0}", Loc.ClassName(cls))
                : Loc.F("ui.talents.title.spec", "Talents - {0} - {1}", Loc.ClassName(cls), specLabel),
                -32f, 24, GUIManager.Instance.ValheimOrange,
                height: 40f, width: 860f);
            // Highlighted when points remain, greyed when none are left.
            AddLine(available > 0
                ? Loc.F("ui.talents.points.available", "Talent points available: {0} - click a talent to learn it", available)
                : Loc.T("ui.talents.points.none", "No talent points available"),
                -72f, 15, available > 0 ? new Color(1f, 0.87f, 0.33f) : new Color(0.75f, 0.75f, 0.75f),
                height: 30f, width: 860f);
            // One-line summary of the bonuses already granted.
            AddLine(TalentSystem.BuildBonusSummary(player),
                -98f, 12, new Color(0.65f, 0.85f, 1f),
                height: 24f, width: 860f);
            // The synergy line is skipped when the summary is empty, which leaves a gap above the
            // grid.
            string synergy = TalentSystem.BuildSynergySummary(player);
            if (!string.IsNullOrEmpty(synergy))
                AddLine(synergy, -122f, 11, new Color(0.9f, 0.9f, 0.9f),
                    height: 24f, width: 860f);

            // Rows step down 58 units from y=-156. Tier 3 sits at -156-174 = -330.
            for (int tier = 0; tier < TalentSystem.Tiers; tier++)
            {
                float y = -156f - tier * 58f;
                // Locked tiers stay visible but cannot be clicked.
                bool open = tier < unlocked;
                int chosen = choices[tier];
                // Exactly three choices per tier are read from the tree, so each tier row must
                // hold at least three talents.
                for (int c = 0; c < 3; c++)
                {
                    var talent = tree[tier][c];
                    // Columns at -295, 0 and +295 for c = 0, 1, 2.
                    float x = (c - 1) * 295f; // spread the three choices
                    // Mark talents that are part of an active synergy (legend below).
                    var sy = TalentSystem.PoolSynergyFor(player, talent.Id);
                    // Talents that belong to a synergy pool get that synergy's rich-text colour,
                    // which matches the legend at the bottom.
                    string label = sy != null
                        ? "<color=" + sy.Color + ">" + talent.Name + "</color>" : talent.Name;
                    // Open tiers mark the chosen talent with guillemets. Locked tiers show the
                    // unlock level (tier+1)*10, so tier 2 reads "[Lv 30]".
                    string text = open
                        ? (chosen == c ? "» " + label + " «" : label)
                        : string.Format("[Lv {0}] {1}", (tier + 1) * 10, label);

                    // The description goes on a second line inside the same button.
                    var go = GUIManager.Instance.CreateButton(text + "\n" + talent.Description, Content,
                        new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(x, y), 285f, 54f);
                    var t = go.GetComponentInChildren<Text>();
                    if (t != null)
                    {
                        t.fontSize = 12;
                        t.alignment = TextAnchor.MiddleCenter;
                        t.supportRichText = true;
                        // Locked tiers are dark grey, the picked talent green, and the unpicked
                        // siblings of a decided tier mid grey. An open, undecided tier keeps the
                        // default colour.
                        if (!open) t.color = new Color(0.55f, 0.55f, 0.55f);
                        else if (chosen == c) t.color = new Color(0.65f, 0.95f, 0.65f);
                        else if (chosen >= 0) t.color = new Color(0.6f, 0.6f, 0.6f);
                    }
                    var btn = go.GetComponent<Button>();
                    // Clickable only in an open tier with no pick yet, so each tier takes one
                    // choice. Changing it goes through Respec.
                    btn.interactable = open && chosen < 0;
                    if (btn.interactable)
                    {
                        // Loop variables are copied so each listener keeps its own tier and
                        // column.
                        int tierCopy = tier, choiceCopy = c;
                        btn.onClick.AddListener(() =>
                        {
                            var p = Player.m_localPlayer;
                            if (p == null) return;
                            // Counts the active synergies before the pick, so the message loop
                            // below can find the ones just completed.
                            int before = TalentSystem.ActiveSynergies(p).Count();
                            // Records the choice, shows a message, plays effects and, if a synergy
                            // was just completed, announces it.
                            TalentSystem.SetChoice(p, tierCopy, choiceCopy);
                            p.Message(MessageHud.MessageType.Center,
                                Loc.F("ui.talents.learned", "Talent learned: {0}!", talent.Name));
                            Effects.TryPlayAt(p.transform.position, "vfx_odin_despawn");
                            Effects.TryPlayAt(p.transform.position, "sfx_offering");
                            // Celebrate a newly completed colour group.
                            foreach (var newSynergy in TalentSystem.ActiveSynergies(p).Skip(before))
                                p.Message(MessageHud.MessageType.Center,
                                    Loc.F("ui.talents.synergyunlocked", "SYNERGY UNLOCKED: {0} - {1}!", newSynergy.Name, newSynergy.Description));
                            // Redraws so the tier shows as decided and the points line updates.
                            Rebuild();
                        });
                    }
                }
            }

            // Colour legend: the three steps of each synergy mastery.
            var spec = SpecSystem.GetSpec(player);
            // Legend for this class only. Classes with specs show just the current spec's
            // synergies.
            var parts = TalentSystem.Synergies
                .Where(s => s.Class == cls && (!SpecSystem.HasSpecs(cls) || s.Spec == spec))
                .Select(s => "<color=" + s.Color + ">" + s.Name + "</color>");
            // Sits below the last tier row at -616.
            AddLine(Loc.F("ui.talents.synergylegend", "Learn 3 talents of the same colour to unlock its mastery:  {0}", string.Join("   ", parts)),
                -616f, 13, new Color(0.85f, 0.85f, 0.85f), height: 30f, width: 860f);

            // Spec classes get three footer buttons: reset, change path and close. Other classes
            // get reset and close, spaced wider.
            if (SpecSystem.HasSpecs(cls))
            {
                AddButton(Loc.F("ui.talents.reset.short", "Reset talents ({0}c)", TalentSystem.RespecCostCoins), new Vector2(-290f, 28f), 250f, 40f,
                    () => Respec(Player.m_localPlayer), anchorBottom: true);
                AddButton(Loc.F("ui.talents.changepath", "Change path ({0}c)", SpecSystem.ChangeCostCoins), new Vector2(0, 28f), 250f, 40f,
                    () => ChangeSpec(Player.m_localPlayer), anchorBottom: true);
                AddButton(Loc.T("ui.common.close", "Close"), new Vector2(250f, 28f), 160f, 40f, Close, anchorBottom: true);
            }
            else
            {
                AddButton(Loc.F("ui.talents.reset", "Reset talents ({0} coins)", TalentSystem.RespecCostCoins), new Vector2(-180f, 28f), 300f, 40f,
                    () => Respec(Player.m_localPlayer), anchorBottom: true);
                AddButton(Loc.T("ui.common.close", "Close"), new Vector2(180f, 28f), 160f, 40f, Close, anchorBottom: true);
            }
        }

        /// <summary>
        /// Creates the two full-panel children used by the constellation: a dark scrim behind
        /// everything and a fixed-size content root scaled by the fit factor.
        /// </summary>
        private static void CreateContentRoot(float width, float height, float scale)
        {
            // The scrim stretches to the panel's edges via zero offsets and full anchors. It is
            // added first, so it draws beneath the content root.
            var scrim = new GameObject("cdv_talent_fullscreen_scrim", typeof(RectTransform));
            scrim.transform.SetParent(_panel.transform, false);
            var scrimRect = scrim.GetComponent<RectTransform>();
            scrimRect.anchorMin = Vector2.zero;
            scrimRect.anchorMax = Vector2.one;
            scrimRect.offsetMin = Vector2.zero;
            scrimRect.offsetMax = Vector2.zero;
            var scrimImage = scrim.AddComponent<Image>();
            scrimImage.color = new Color(0.018f, 0.026f, 0.040f, 0.72f);
            // Raycasts are disabled so the scrim never swallows clicks meant for nodes.
            scrimImage.raycastTarget = false;

            // The content root is centred with a fixed size, so elements anchored to its top or
            // bottom edge keep their design-space positions at any aspect ratio.
            _contentRoot = new GameObject("cdv_talent_fullscreen_content", typeof(RectTransform));
            _contentRoot.transform.SetParent(_panel.transform, false);
            var rect = _contentRoot.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(width, height);
            // The one uniform scale is applied here, so every node, link and label under Content
            // scales together.
            _contentRoot.transform.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Which tree the v2 layout shows. It persists across Rebuild and Close, so the panel
        /// reopens on the same tab.
        /// </summary>
        private static int _v2Tab; // 0 = class tree, 1 = spec tree
        /// <summary>
        /// Id of the highlighted node, shared by all tree layouts. Node clicks set it. Tab
        /// switches, path or calling choices and ChangeSinglePath clear it. DrawNodeAt compares
        /// every node against it to pick the selection colour.
        /// </summary>
        private static string _v2Selected;
        /// <summary>
        /// Node diameter for the v2 class and spec trees.
        /// </summary>
        private const float NodeSize = 46f;
        /// <summary>
        /// Lazily built by CircleSprite and reused for every round node, hub and dot.
        /// </summary>
        private static Sprite _circleSprite;

        /// <summary>
        /// Column centres for the three element branches: element 0 at -560, 1 at 0, 2 at 560.
        /// </summary>
        private static float ElementX(int element) => -560f + element * 560f;
        /// <summary>
        /// Six calling columns, two per element, 280 apart. Index 0 sits at -700 and index 5 at
        /// +700.
        /// </summary>
        private static float SubX(int subGlobal) => -700f + subGlobal * 280f;

        // Branch constellations use a compact geometry in all three columns so the
        // player can read the three-talent ascent at a glance. Calling rows retain
        // their larger spacing below.
        private static Vector2 BranchNodePos(int element, TalentNode node)
            => new Vector2(ElementX(element) + (node.Col - 1) * 85f, -110 - node.Row * BranchRowStep);

        // Leaf nodes (single-pick rows) are centred; the two-column rows
        // spread around their calling column.
        private static Vector2 SubNodePos(int subGlobal, TalentNode node, TalentNode[] tree)
        {
            // A row holding one node is centred on the calling column. Otherwise Col 0 goes 60
            // left and any other Col 60 right, so only two nodes per row are laid out apart.
            bool single = tree.Count(n => n.Row == node.Row) == 1;
            return new Vector2(SubX(subGlobal) + (single ? 0 : (node.Col == 0 ? -60f : 60f)),
                -370 - node.Row * SubRowStep);
        }

        /// <summary>
        /// The constellation lays a branch out horizontally from the hub: rows advance 92 to the
        /// right starting 130 past the hub, and columns spread 72 vertically around the hub line.
        /// With the hub at (-650,-470), Row 2, Col 0 lands at (-336, -542).
        /// </summary>
        private static Vector2 FullBranchNodePos(Vector2 hub, TalentNode node)
            => new Vector2(hub.x + 130f + node.Row * 92f, hub.y + (node.Col - 1) * 72f);

        /// <summary>
        /// Calling trees also run left to right, but the row step shrinks so the deepest row stays
        /// within 790 units of the origin.
        /// </summary>
        private static Vector2 FullSubNodePos(Vector2 origin, TalentNode node, TalentNode[] tree)
        {
            bool single = tree.Count(n => n.Row == node.Row) == 1;
            // Clamped to at least 1 so a tree with every node on row 0 does not divide by zero.
            // Max throws on an empty tree, so each calling tree needs nodes.
            int maxRow = Mathf.Max(1, tree.Max(n => n.Row));
            // Row step is 92 until the tree is deeper than 8 rows. At maxRow 10 it becomes 79,
            // putting the last row at 790.
            float rowX = Mathf.Min(92f, 790f / maxRow);
            return new Vector2(origin.x + node.Row * rowX,
                origin.y + (single ? 0 : (node.Col == 0 ? -58f : 58f)));
        }

        /// <summary>
        /// Compact vertical preview: 58 between columns and 62 between rows, going downward from
        /// the given centre.
        /// </summary>
        private static Vector2 PreviewBranchNodePos(Vector2 center, TalentNode node)
            => new Vector2(center.x + (node.Col - 1) * 58f, center.y - node.Row * 62f);

        /// <summary>
        /// Returns at most one parent, the node named by Requires. It yields nothing when there is
        /// no requirement or the id is not in this tree, so no link is drawn for cross-tree
        /// requirements.
        /// </summary>
        private static IEnumerable<TalentNode> VisualParents(TalentNode[] tree, TalentNode node)
        {
            if (tree == null || node == null || string.IsNullOrEmpty(node.Requires))
                return Enumerable.Empty<TalentNode>();
            var first = tree.FirstOrDefault(n => n.Id == node.Requires);
            return first == null ? Enumerable.Empty<TalentNode>() : new[] { first };
        }

        // ---------------------------------------------- single 3-tree
        // Fullscreen constellation. Each element gets a distinct full-height
        // field so branch talents are not overlaid by the detail/action/footer
        // regions. All stars derive from branch-local rows/columns rather than
        // from screen quarters.
        private static void BuildSingleConstellation(Player player, PlayerClass cls)
        {
            // Uses the class's branch definitions without checking for a key. Open only reaches
            // this for classes TreeV2.IsSingle accepts. Before a path is chosen, every branch is
            // shown as a preview under a central hub. After the choice, the chosen branch is drawn
            // at full size plus either calling previews or the chosen calling tree. Selection
            // details are collected during drawing and rendered at the end.
            var branches = BranchSystem.Defs[cls];
            // Negative values mean no branch or calling has been chosen. Every indexing below is
            // guarded by those signs.
            int chosenBranch = BranchSystem.GetBranch(player);
            int chosenSub = BranchSystem.GetSubSpec(player);
            int lvl = ClassSystem.GetLevel(player);
            var finalSpec = SpecSystem.SpecLabel(player);

            AddLine(string.IsNullOrEmpty(finalSpec)
                ? Loc.F("ui.talents.constellation.way", "Talent Constellation - Way of the {0}", Loc.ClassName(cls))
                : Loc.F("ui.talents.constellation.path", "Talent Constellation - {0} / {1}", Loc.ClassName(cls), finalSpec),
                -36f, 24, GUIManager.Instance.ValheimOrange, height: 32f, width: 1400f);
            // Picks one of three hints: choose a path, choose a calling (at or after level 10) or
            // wait for level 10, or nothing once the calling is set or the branch has no callings.
            string hints = chosenBranch < 0
                ? "   - " + Loc.T("ui.talents.hint.choosepath", "choose your path: the choice is FINAL (coins undo it)")
                : (chosenSub < 0 && branches[chosenBranch].Subs.Length > 0
                    ? "   - " + (lvl >= 10
                        ? Loc.T("ui.talents.hint.splitnow", "your path splits: choose your calling!")
                        : Loc.T("ui.talents.hint.split10", "your path splits at level 10"))
                    : "");
            // The available count is highlighted inside the translated "points: available/total"
            // string, and the hint is appended after it.
            AddLine(Loc.F("ui.talents.points", "Talent points: {0}/{1}", $"<color=#ffdd55>{TreeV2.SinglePointsAvailable(player)}</color>", TreeV2.SinglePointsTotal(player)) + hints,
                -70f, 14, Color.white, height: 22f, width: 1400f);

            // These four values are filled in while the trees are drawn, whenever a drawn node
            // matches _v2Selected. They tell the details area which tree to validate against and
            // whether the node lies in the player's own path.
            TalentNode[] activeTree = null;
            bool activeIsBranch = false;
            TalentNode selectedNode = null;
            bool selectedOwned = false;

            // Before any path is chosen: three background zones, preview trees, and choose buttons
            // under a central class hub.
            if (chosenBranch < 0)
            {
                var root = new Vector2(0f, -235f);
                // Fixed centres for at most three branches. Any extra branch reuses the last
                // centre through the Mathf.Min clamp below.
                var branchCenters = new[]
                {
                    new Vector2(-560f, -470f), new Vector2(0f, -470f), new Vector2(560f, -470f)
                };
                for (int b = 0; b < branches.Length; b++)
                {
                    // All zones are drawn in their own loop first, so later branch art cannot
                    // cover earlier branches' nodes.
                    DrawConstellationZone(branchCenters[Mathf.Min(b, branchCenters.Length - 1)].x, -350f,
                        420f, 450f, HexColor(branches[b].Color), 0.055f, TalentBackgroundSprite(cls, b), 0.92f);
                }
                for (int b = 0; b < branches.Length; b++)
                {
                    var branch = branches[b];
                    var c = branchCenters[Mathf.Min(b, branchCenters.Length - 1)];
                    // A light preview line from the class hub to each path's first
                    // talent gives players a map before their path has been chosen.
                    var rootNode = branch.Tree.OrderBy(n => n.Row).First();
                    // A dot 52 units above the preview centre forks the link from the class hub to
                    // the branch.
                    var previewStart = new Vector2(c.x, c.y + 52f);
                    DrawPreviewLink(root, previewStart);
                    DrawPreviewLink(previewStart, PreviewBranchNodePos(c, rootNode));
                    DrawPreviewDot(previewStart, HexColor(branch.Color));
                    DrawBranchPreview(player, branch, c, true);
                    // Coming-soon branches still show their preview but get a grey label instead
                    // of a choose button.
                    if (!branch.ComingSoon)
                    {
                        int bc = b;
                        AddLine($"<color={branch.Color}>{branch.Name.ToUpper()}</color>",
                            c.y + 88f, 15, Color.white, height: 30f, width: 280f, x: c.x);
                        AddButton(
                            Loc.F("ui.talents.choosebranch", "Choose {0}", branch.Name),
                            new Vector2(c.x, c.y - 300f), 210f, 38f,
                            () => { _pendingKind = "branch"; _pendingIndex = bc; _v2Selected = null; Rebuild(); });
                    }
                    else
                    {
                        AddLine($"<color=#777777>{branch.Name.ToUpper()} ({Loc.T("ui.talents.comingsoon", "coming soon")})</color>",
                            c.y + 88f, 14, Color.white, height: 30f, width: 280f, x: c.x);
                    }
                    // Preview nodes can still be selected to read their description. selectedOwned
                    // false makes the details show "Embrace a path first" in place of a learn
                    // button.
                    var selectedBranch = branch.Tree.FirstOrDefault(n => n.Id == _v2Selected);
                    if (selectedBranch != null)
                    {
                        selectedNode = selectedBranch;
                        activeTree = branch.Tree;
                        activeIsBranch = true;
                        selectedOwned = false;
                    }
                }
                // The hub is drawn after the links, so as a later sibling it covers their starting
                // ends.
                DrawConstellationHub(root, cls.ToString(), GUIManager.Instance.ValheimOrange, size: 128f);
            }
            else
            {
                // ---- Chosen element constellation ----
                var hub = new Vector2(-650f, -470f);
                var branch = branches[chosenBranch];
                var branchColor = HexColor(branch.Color);
                var branchSprite = TalentBackgroundSprite(cls, chosenBranch);
                // Before a calling is picked, the right side is split into two stacked zones, one
                // per calling, each with its own calling art if that art loads.
                if (chosenSub < 0)
                {
                    // Falls back to the branch art when a calling is missing or its background
                    // resource does not exist.
                    var leftSprite = branch.Subs.Length > 0 ? TalentCallingBackgroundSprite(cls, branch.Subs[0].RawName) : branchSprite;
                    var rightSprite = branch.Subs.Length > 1 ? TalentCallingBackgroundSprite(cls, branch.Subs[1].RawName) : branchSprite;
                    DrawConstellationZone(-455f, -250f, 690f, 500f, new Color(0.58f, 0.62f, 0.67f), 0.045f, branchSprite, 0.78f);
                    DrawConstellationZone(250f, -160f, 520f, 280f, branchColor, 0.06f, leftSprite ?? branchSprite, 0.88f);
                    DrawConstellationZone(250f, -500f, 520f, 280f, branchColor, 0.06f, rightSprite ?? branchSprite, 0.88f);
                }
                else
                {
                    var callingSprite = TalentCallingBackgroundSprite(cls, branch.Subs[chosenSub].RawName);
                    DrawConstellationZone(-455f, -250f, 640f, 470f, new Color(0.58f, 0.62f, 0.67f), 0.045f, branchSprite, 0.74f);
                    DrawConstellationZone(370f, -250f, 980f, 470f, branchColor, 0.055f, callingSprite ?? branchSprite, 0.88f);
                }
                // Names every branch except the chosen one, for the header line.
                var classPath = string.Join("     ", branches.Where((branchDef, index) => index != chosenBranch)
                    .Select(branchDef => branchDef.Name.ToUpper()).ToArray());
                AddLine($"<color=#77828d>{Loc.T("ui.talents.otherpaths", "OTHER PATHS")}  /  {classPath}</color>", -116f,
                    12, Color.white, height: 20f, width: 1100f);
                // The line naming the sealed calling appears only when the branch has two
                // callings. It assumes exactly two, taking the index that is not chosen.
                if (chosenSub >= 0 && branch.Subs.Length > 1)
                {
                    int sealedCalling = chosenSub == 0 ? 1 : 0;
                    AddLine($"<color=#65707b>{Loc.T("ui.talents.sealedcalling", "SEALED CALLING")}  /  {branch.Subs[sealedCalling].Name.ToUpper()}</color>",
                        -140f, 11, Color.white, height: 18f, width: 900f);
                }
                // Points already spent in the branch drive the row gates below.
                int spent = TreeV2.SpentIn(player, branch.Tree);
                var classRoot = branch.Tree.OrderBy(n => n.Row).First();
                // The hub-to-root link is always drawn lit, because the branch is already chosen.
                DrawLink(hub, FullBranchNodePos(hub, classRoot), true);
                AddLine($"<color=#c99545>{Loc.T("ui.talents.classpath", "CLASS PATH")}</color>  /  <color={branch.Color}>{branch.Name.ToUpper()}</color>",
                    -326f, 17, Color.white, height: 30f, width: 360f, x: -350f);
                foreach (var node in branch.Tree)
                    foreach (var parent in VisualParents(branch.Tree, node))
                    {
                        // A link lights up only when the parent is learned and the child's row
                        // gate is met. A row-2 node needs at least 2 × BranchGatePerRow points
                        // spent.
                        bool parentOwned = TreeV2.StoredRank(player, parent.Id) > 0
                            && !(spent < node.Row * TreeV2.BranchGatePerRow);
                        DrawLink(FullBranchNodePos(hub, parent), FullBranchNodePos(hub, node), parentOwned);
                    }
                foreach (var node in branch.Tree)
                {
                    int rank = TreeV2.StoredRank(player, node.Id);
                    // The same gate as the link, plus the Requires node having a rank. This only
                    // controls colouring; learning is still validated by CanLearnSingle.
                    bool reach = spent >= node.Row * TreeV2.BranchGatePerRow
                        && (string.IsNullOrEmpty(node.Requires) || TreeV2.StoredRank(player, node.Requires) > 0);
                    DrawNodeAt(FullBranchNodePos(hub, node), node, rank, reach, SingleNode);
                    // A node matched here is in the player's own path, so it can be learned.
                    if (node.Id == _v2Selected) { selectedNode = node; activeTree = branch.Tree; activeIsBranch = true; selectedOwned = true; }
                }
                // The deepest row is the anchor for the calling links.
                var pathEnd = branch.Tree.OrderByDescending(n => n.Row).First();
                var pathEndPos = FullBranchNodePos(hub, pathEnd);
                // A branch with no callings yet shows its planned calling names as grey
                // coming-soon hubs. Only the first two get distinct positions; the rest stack on
                // the second.
                if (branch.Subs.Length == 0)
                {
                    int planned = branch.PlannedSubNames?.Length ?? 0;
                    for (int s = 0; s < planned; s++)
                    {
                        var calling = new Vector2(100f, s == 0 ? -250f : -690f);
                        DrawPreviewLink(pathEndPos, calling);
                        DrawConstellationHub(calling, branch.PlannedSubNames[s], branchColor, 70f);
                        AddLine($"<color=#777777>{Loc.T("ui.talents.comingsoon", "coming soon")}</color>",
                            calling.y - 55f, 11, Color.white, height: 30f, width: 180f, x: calling.x);
                    }
                }
                else if (chosenSub < 0)
                {
                    // Each calling is drawn as a capstone preview with a title, its role, and
                    // either a choose button or a level-10 notice.
                    for (int s = 0; s < branch.Subs.Length; s++)
                    {
                        var sub = branch.Subs[s];
                        // First calling at y -300, every later one at -640.
                        var callingCenter = new Vector2(250f, s == 0 ? -300f : -640f);
                        DrawPreviewLink(pathEndPos, callingCenter);
                        DrawCallingPreview(player, sub, branch, callingCenter);
                        AddLine($"<color={branch.Color}>{sub.Name.ToUpper()}</color>", callingCenter.y + 104f,
                            17, Color.white, height: 30f, width: 380f, x: callingCenter.x);
                        AddLine($"<color=#aeb8c2>{sub.Role}</color>", callingCenter.y + 78f, 12, Color.white,
                            height: 30f, width: 380f, x: callingCenter.x);
                        int sc = s;
                        // Choosing opens at level 10. Below that only the locked notice shows.
                        if (lvl >= 10)
                        {
                            AddButton(Loc.F("ui.talents.choosecalling", "Choose {0}", sub.Name), new Vector2(callingCenter.x, callingCenter.y - 105f), 250f, 40f,
                                () => { _pendingKind = "sub"; _pendingIndex = sc; _v2Selected = null; Rebuild(); });
                        }
                        else
                        {
                            AddLine($"<color=#8d969f>{Loc.F("ui.talents.unlocksat10", "{0} - unlocks at level 10", sub.Name)}</color>",
                                callingCenter.y - 105f, 13, Color.white,
                                height: 30f, width: 330f, x: callingCenter.x);
                        }
                        // Selecting the capstone preview shows its details. selectedOwned false
                        // blocks learning until the calling is chosen and drawn as a real tree.
                        TalentNode preview = CallingPreviewNode(sub);
                        if (preview != null && preview.Id == _v2Selected)
                        { selectedNode = preview; activeTree = sub.Tree; activeIsBranch = false; selectedOwned = false; }
                    }
                }
                else
                {
                    // Chosen calling: a faint capstone watermark, links from the branch's last
                    // node into the calling's first row, then the calling tree itself.
                    var sub = branch.Subs[chosenSub];
                    var capstone = CallingPreviewNode(sub);
                    if (capstone != null)
                        DrawSpecializationWatermark(new Vector2(370f, -485f), 230f,
                            GetNodeIcon(capstone.Icon), branchColor);
                    var stageRoot = new Vector2(-115f, hub.y);
                    int spentSub = TreeV2.SpentIn(player, sub.Tree);
                    // Min throws on an empty tree, so each calling tree needs at least one node.
                    int firstRow = sub.Tree.Min(n => n.Row);
                    // Links into the calling light up once the branch's deepest node has a rank.
                    foreach (var subRoot in sub.Tree.Where(n => n.Row == firstRow))
                        DrawLink(pathEndPos, FullSubNodePos(stageRoot, subRoot, sub.Tree),
                            TreeV2.StoredRank(player, pathEnd.Id) > 0);
                    AddLine($"<color=#c99545>{Loc.T("ui.talents.calling", "CALLING")}</color>  /  <color={branch.Color}>{sub.Name.ToUpper()}</color>  <color=#aeb8c2>{sub.Role}</color>",
                        -326f, 17, Color.white, height: 30f, width: 780f, x: 330f);
                    foreach (var node in sub.Tree)
                        foreach (var parent in VisualParents(sub.Tree, node))
                        {
                            bool parentOwned = TreeV2.StoredRank(player, parent.Id) > 0
                                && !(spentSub < node.Row * TreeV2.SubGatePerRow);
                            DrawLink(FullSubNodePos(stageRoot, parent, sub.Tree), FullSubNodePos(stageRoot, node, sub.Tree), parentOwned);
                        }
                    foreach (var node in sub.Tree)
                    {
                        int rank = TreeV2.StoredRank(player, node.Id);
                        // Calling rows use their own spend and SubGatePerRow, independent of the
                        // branch spend.
                        bool reach = spentSub >= node.Row * TreeV2.SubGatePerRow
                            && (string.IsNullOrEmpty(node.Requires) || TreeV2.StoredRank(player, node.Requires) > 0);
                        DrawNodeAt(FullSubNodePos(stageRoot, node, sub.Tree), node, rank, reach, SingleNode);
                        if (node.Id == _v2Selected) { selectedNode = node; activeTree = sub.Tree; activeIsBranch = false; selectedOwned = true; }
                    }
                }
                // Drawn last so the hub sits above the link that starts at its centre.
                DrawConstellationHub(hub, cls.ToString(), GUIManager.Instance.ValheimOrange, size: 128f);
            }

            // Renders the bottom area from whatever was selected during drawing.
            BuildConstellationDetails(player, branches, chosenBranch, chosenSub,
                selectedNode, selectedOwned, activeTree, activeIsBranch);
        }

        /// <summary>
        /// Fills the details line and bottom buttons. A pending branch confirmation wins first,
        /// then a pending calling confirmation, then the selected node with a learn button, and
        /// otherwise a hint line. The footer buttons are added in every case.
        /// </summary>
        private static void BuildConstellationDetails(Player player, BranchDef[] defs, int chosenBranch,
            int chosenSub, TalentNode selected, bool selectedOwned, TalentNode[] activeTree, bool activeIsBranch)
        {
            // A pending branch is ignored once a branch is chosen. The index check keeps it within
            // the branch array.
            if (_pendingKind == "branch" && chosenBranch < 0 && _pendingIndex < defs.Length)
            {
                var branch = defs[_pendingIndex];
                AddLine($"<b><color={branch.Color}>{branch.Name}</color></b> - {branch.Description}  " +
                        Loc.F("ui.talents.grants", "Grants: {0}.", "<b>" + branch.BaseSpellHint + "</b>"), SingleDetailY, 13, Color.white,
                    height: 24f, width: 1500f);
                AddButton(
                    Loc.F("ui.talents.confirmbranch", "CONFIRM - Embrace the {0}", branch.Name),
                    new Vector2(180f, 52f), 360f, 40f,
                    () =>
                    {
                        var p = Player.m_localPlayer;
                        // Reads the static _pendingIndex when clicked. Every other choose button
                        // rebuilds first, so it still holds the index shown on this button.
                        if (p != null) BranchSystem.SetBranch(p, _pendingIndex);
                        _pendingKind = null;
                        Rebuild();
                    }, anchorBottom: true);
            }
            else if (_pendingKind == "sub" && chosenBranch >= 0 && chosenSub < 0
                && _pendingIndex < defs[chosenBranch].Subs.Length)
            {
                var sub = defs[chosenBranch].Subs[_pendingIndex];
                AddLine($"<b>{sub.Name}</b> ({sub.Role}) - {sub.Description}  " + Loc.T("ui.talents.othersealed", "The other calling stays sealed."),
                    SingleDetailY, 13, Color.white, height: 24f, width: 1500f);
                AddButton(
                    Loc.F("ui.talents.confirmcalling", "CONFIRM - Become a {0}", sub.Name),
                    new Vector2(180f, 52f), 360f, 40f,
                    () =>
                    {
                        var p = Player.m_localPlayer;
                        if (p != null) BranchSystem.SetSubSpec(p, _pendingIndex);
                        _pendingKind = null;
                        Rebuild();
                    }, anchorBottom: true);
            }
            else if (selected != null)
            {
                int rank = TreeV2.StoredRank(player, selected.Id);
                string reason = null;
                // Only nodes from the player's own trees are checked. CanLearnSingle supplies the
                // reason when learning is refused.
                bool canLearnNow = selectedOwned
                    && TreeV2.CanLearnSingle(player, selected, activeTree, activeIsBranch, out reason);
                // Unowned selections get a fixed reason that depends on whether any path has been
                // chosen.
                if (!selectedOwned)
                    reason = chosenBranch < 0
                        ? Loc.T("ui.talents.reason.nopath", "Embrace a path first")
                        : Loc.T("ui.talents.reason.wrongpath", "This is not your path");
                // Shows rank/max and the description, with the refusal reason appended in orange
                // when learning is not possible.
                AddLine(string.Format("<b>{0}</b> ({1}/{2}) - {3}", selected.Name, rank, selected.MaxRanks,
                    selected.Description) + (canLearnNow ? ""
                        : "   <color=#ffa680>" + reason + "</color>"),
                    SingleDetailY, 13, Color.white, height: 24f, width: 1500f);

                if (canLearnNow)
                {
                    // The current selection is copied into locals so the click acts on this node
                    // and tree, even though the statics change before it runs.
                    var aT = activeTree;
                    bool aB = activeIsBranch;
                    var aN = selected;
                    AddButton(Loc.T("ui.talents.learn", "Learn (+1 rank)"), new Vector2(180f, 52f), 260f, 40f,
                        () =>
                        {
                            var p = Player.m_localPlayer;
                            // LearnSingle decides and applies. Feedback plays only on success, and
                            // the panel is redrawn either way.
                            if (p != null && TreeV2.LearnSingle(p, aN, aT, aB))
                            {
                                p.Message(MessageHud.MessageType.Center, Loc.F("ui.talents.learnedrank", "Talent learned: {0} ({1}/{2})", aN.Name, TreeV2.StoredRank(p, aN.Id), aN.MaxRanks));
                                Effects.TryPlayAt(p.transform.position, "vfx_odin_despawn");
                                Effects.TryPlayAt(p.transform.position, "sfx_offering");
                            }
                            Rebuild();
                        }, anchorBottom: true);
                }
            }
            else
            {
                // The hint follows the input mode and reports both row-gate sizes.
                AddLine(ControllerSupport.ShowControllerLabels
                    ? Loc.T("ui.talents.hint.pad", "D-pad/stick: select a talent. A: spend one point.")
                    : Loc.F("ui.talents.hint.constellation", "Choose a constellation or click a talent for details. Branch rows unlock every {0} points, calling rows every {1}.", TreeV2.BranchGatePerRow, TreeV2.SubGatePerRow),
                    SingleDetailY, 12, new Color(0.75f, 0.78f, 0.82f), height: 24f, width: 1500f);
            }

            // Bottom-left footer controls; selected node details receive the
            // uncluttered centre of the screen.
            AddButton(Loc.F("ui.talents.reset.short", "Reset talents ({0}c)", TalentSystem.RespecCostCoins), new Vector2(-660f, 52f), 240f, 40f,
                () => Respec(Player.m_localPlayer), anchorBottom: true);
            // Changing path only makes sense once a branch is chosen. The reset button is always
            // present.
            if (chosenBranch >= 0)
                AddButton(Loc.F("ui.talents.changepath", "Change path ({0}c)", SpecSystem.ChangeCostCoins), new Vector2(-390f, 52f), 240f, 40f,
                    () => ChangeSinglePath(Player.m_localPlayer), anchorBottom: true);
            AddButton(Loc.T("ui.common.close", "Close"), new Vector2(660f, 52f), 160f, 40f,
                Close, anchorBottom: true);
        }

        /// <summary>
        /// Draws a branch's links and small nodes around a centre. The nodes get reachable false
        /// and no rank label but remain clickable. choicesVisible only switches the calling names
        /// between branch colour and grey.
        /// </summary>
        private static void DrawBranchPreview(Player player, BranchDef branch, Vector2 center, bool choicesVisible)
        {
            foreach (var node in branch.Tree)
                foreach (var parent in VisualParents(branch.Tree, node))
                    DrawPreviewLink(PreviewBranchNodePos(center, parent), PreviewBranchNodePos(center, node));
            foreach (var node in branch.Tree)
                DrawNodeAt(PreviewBranchNodePos(center, node), node, TreeV2.StoredRank(player, node.Id), false, PreviewNode, false);
            // Lists the real callings when they exist, otherwise the planned names. A branch with
            // neither shows no line.
            string callings = branch.Subs.Length > 0
                ? string.Join("   /   ", branch.Subs.Select(s => s.Name).ToArray())
                : string.Join("   /   ", branch.PlannedSubNames ?? new string[0]);
            if (!string.IsNullOrEmpty(callings))
                AddLine($"<color={(choicesVisible ? branch.Color : "#69737d")}>{callings}</color>", center.y - 226f, 11,
                    Color.white, height: 30f, width: 340f, x: center.x);
        }

        /// <summary>
        /// The node named CapstoneId, or failing that the deepest-row node. Returns null for an
        /// empty tree.
        /// </summary>
        private static TalentNode CallingPreviewNode(SubSpecDef sub)
            => sub.Tree.FirstOrDefault(n => n.Id == sub.CapstoneId)
                ?? sub.Tree.OrderByDescending(n => n.Row).FirstOrDefault();

        /// <summary>
        /// A calling shown as a ring hub with its capstone node centred inside. The ring is drawn
        /// even when no capstone exists.
        /// </summary>
        private static void DrawCallingPreview(Player player, SubSpecDef sub, BranchDef branch, Vector2 center)
        {
            var branchColor = HexColor(branch.Color);
            DrawConstellationHub(center, "", branchColor, 68f);
            var capstone = CallingPreviewNode(sub);
            if (capstone == null) return;
            DrawNodeAt(center, capstone, TreeV2.StoredRank(player, capstone.Id), false, 36f, showRank: false);
        }

        /// <summary>
        /// A background rectangle whose yTop is its top edge: the centre is placed half a height
        /// lower. yTop -350 with height 450 puts the centre at -575.
        /// </summary>
        private static void DrawConstellationZone(float centerX, float yTop, float width, float height, Color tint, float alpha, Sprite artwork = null, float artworkAlpha = 0.46f)
        {
            var zone = new GameObject("cdv_constellation_zone", typeof(RectTransform));
            zone.transform.SetParent(Content, false);
            var rect = zone.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 1f); rect.anchorMax = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(centerX, yTop - height / 2f);
            rect.sizeDelta = new Vector2(width, height);
            var image = zone.AddComponent<Image>();
            // With artwork the base is a dim near-black; without it, the zone is a faint wash of
            // the tint at the given alpha.
            image.color = artwork != null ? new Color(0.012f, 0.016f, 0.022f, 0.22f) : new Color(tint.r, tint.g, tint.b, alpha);
            image.raycastTarget = false;
            if (artwork != null)
            {
                // The artwork is cover-fit to the zone, clipped by a mask and
                // darkened by a light shade over the dark UI field.
                zone.AddComponent<RectMask2D>();
                var artworkObject = new GameObject("artwork", typeof(RectTransform));
                artworkObject.transform.SetParent(zone.transform, false);
                var artworkRect = artworkObject.GetComponent<RectTransform>();
                artworkRect.anchorMin = new Vector2(0.5f, 0.5f);
                artworkRect.anchorMax = new Vector2(0.5f, 0.5f);
                artworkRect.anchoredPosition = Vector2.zero;
                // Both aspect divisions are floored at 1 to avoid dividing by zero on degenerate
                // sizes.
                float aspect = artwork.rect.width / Mathf.Max(1f, artwork.rect.height);
                float zoneAspect = width / Mathf.Max(1f, height);
                // Cover fit: the art fills the zone and overflows on one axis. Art 1000x500
                // (aspect 2) in a 420x450 zone (0.933) becomes 900x450, and the mask trims the
                // sides.
                artworkRect.sizeDelta = aspect > zoneAspect
                    ? new Vector2(height * aspect, height)
                    : new Vector2(width, width / aspect);
                var artworkImage = artworkObject.AddComponent<Image>();
                artworkImage.sprite = artwork;
                artworkImage.preserveAspect = true;
                artworkImage.color = new Color(1f, 1f, 1f, artworkAlpha);
                artworkImage.raycastTarget = false;
                // A thin dark shade over the art, added after it so it draws on top.
                var artworkShade = new GameObject("shade", typeof(RectTransform));
                artworkShade.transform.SetParent(zone.transform, false);
                var shadeRect = artworkShade.GetComponent<RectTransform>();
                shadeRect.anchorMin = Vector2.zero; shadeRect.anchorMax = Vector2.one;
                shadeRect.offsetMin = Vector2.zero; shadeRect.offsetMax = Vector2.zero;
                var shade = artworkShade.AddComponent<Image>();
                shade.color = new Color(0.010f, 0.015f, 0.025f, 0.14f);
                shade.raycastTarget = false;
            }

            // A 2-unit tinted strip along the top edge, 10 units narrower than the zone.
            var accent = new GameObject("accent", typeof(RectTransform));
            accent.transform.SetParent(zone.transform, false);
            var accentRect = accent.GetComponent<RectTransform>();
            accentRect.anchorMin = new Vector2(0f, 1f); accentRect.anchorMax = new Vector2(1f, 1f);
            accentRect.pivot = new Vector2(0.5f, 1f);
            accentRect.anchoredPosition = Vector2.zero; accentRect.sizeDelta = new Vector2(-10f, 2f);
            var accentImage = accent.AddComponent<Image>();
            accentImage.color = new Color(tint.r, tint.g, tint.b, 0.48f);
            accentImage.raycastTarget = false;
        }

        /// <summary>
        /// Large faint icon behind the calling tree at 10% of the branch tint. Nothing is drawn
        /// without a sprite.
        /// </summary>
        private static void DrawSpecializationWatermark(Vector2 pos, float size, Sprite sprite, Color tint)
        {
            if (sprite == null) return;
            var o = new GameObject("cdv_calling_watermark", typeof(RectTransform));
            o.transform.SetParent(Content, false);
            var r = o.GetComponent<RectTransform>();
            r.anchorMin = new Vector2(0.5f, 1f); r.anchorMax = new Vector2(0.5f, 1f);
            r.anchoredPosition = pos; r.sizeDelta = new Vector2(size, size);
            var i = o.AddComponent<Image>();
            i.sprite = sprite; i.preserveAspect = true;
            i.color = new Color(tint.r, tint.g, tint.b, 0.10f);
            i.raycastTarget = false;
        }

        /// <summary>
        /// Round hub: a tinted outer disc with an offset outline, a dark inner disc 10 units
        /// smaller, and the label fitted inside it.
        /// </summary>
        private static void DrawConstellationHub(Vector2 pos, string label, Color accent, float size)
        {
            var root = new GameObject("cdv_constellation_hub", typeof(RectTransform));
            root.transform.SetParent(Content, false);
            var rect = root.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 1f); rect.anchorMax = new Vector2(0.5f, 1f);
            rect.anchoredPosition = pos; rect.sizeDelta = new Vector2(size, size);
            var ring = root.AddComponent<Image>();
            ring.sprite = CircleSprite();
            ring.color = new Color(accent.r, accent.g, accent.b, 0.82f);
            ring.raycastTarget = false;
            var highlight = root.AddComponent<Outline>();
            highlight.effectColor = new Color(accent.r, accent.g, accent.b, 0.48f);
            highlight.effectDistance = new Vector2(3f, -3f);
            highlight.useGraphicAlpha = false;

            var inner = new GameObject("inner", typeof(RectTransform));
            inner.transform.SetParent(root.transform, false);
            var innerRect = inner.GetComponent<RectTransform>();
            innerRect.anchorMin = new Vector2(0.5f, 0.5f); innerRect.anchorMax = new Vector2(0.5f, 0.5f);
            innerRect.anchoredPosition = Vector2.zero; innerRect.sizeDelta = new Vector2(size - 10f, size - 10f);
            var disk = inner.AddComponent<Image>();
            disk.sprite = CircleSprite();
            disk.color = new Color(0.025f, 0.040f, 0.055f, 0.98f);
            disk.raycastTarget = false;
            // Labels in hubs of 100 or more use size 12, smaller hubs size 9. Best-fit can shrink
            // either to 7.
            var text = GUIManager.Instance.CreateText(label.ToUpper(), inner.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                GUIManager.Instance.AveriaSerifBold, size >= 100f ? 12 : 9, Color.white, true,
                Color.black, size - 8f, size - 12f, false).GetComponent<Text>();
            if (text != null)
            {
                text.alignment = TextAnchor.MiddleCenter;
                text.raycastTarget = false;
                text.resizeTextForBestFit = true;
                text.resizeTextMinSize = 7;
                text.resizeTextMaxSize = size >= 100f ? 12 : 9;
            }
        }

        /// <summary>
        /// An 18-unit tinted dot marking where a preview link forks toward a branch.
        /// </summary>
        private static void DrawPreviewDot(Vector2 pos, Color tint)
        {
            var root = new GameObject("cdv_preview_dot", typeof(RectTransform));
            root.transform.SetParent(Content, false);
            var rect = root.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 1f); rect.anchorMax = new Vector2(0.5f, 1f);
            rect.anchoredPosition = pos; rect.sizeDelta = new Vector2(18f, 18f);
            var image = root.AddComponent<Image>();
            image.sprite = CircleSprite();
            image.color = new Color(tint.r, tint.g, tint.b, 0.72f);
            image.raycastTarget = false;
        }

        // Three element branches side by side, each splitting into its callings.
        private static void BuildSingle(Player player, PlayerClass cls)
        {
            // Column layout of the single-tree classes: every branch and every calling is drawn
            // side by side, and only the player's own trees are marked reachable. When a selected
            // id occurs in several trees, the one in the player's own path is preferred.
            var branches = BranchSystem.Defs[cls];
            int chosenBranch = BranchSystem.GetBranch(player);
            int chosenSub = BranchSystem.GetSubSpec(player);
            int lvl = ClassSystem.GetLevel(player);

            var finalSpec = SpecSystem.SpecLabel(player);
            AddLine(string.IsNullOrEmpty(finalSpec)
                ? Loc.F("ui.talents.title.way", "Talents - Way of the {0}", Loc.ClassName(cls))
                : Loc.F("ui.talents.title.spec", "Talents - {0} - {1}", Loc.ClassName(cls), finalSpec),
                -18f, 24, GUIManager.Instance.ValheimOrange, height: 32f, width: 1400f);
            string hints = chosenBranch < 0
                ? "   - " + Loc.T("ui.talents.hint.chooseelement", "choose your element: the choice is FINAL (coins undo it)")
                : (chosenSub < 0 && branches[chosenBranch].Subs.Length > 0
                    ? "   - " + (lvl >= 10
                        ? Loc.T("ui.talents.hint.splitnow", "your path splits: choose your calling!")
                        : Loc.T("ui.talents.hint.split10", "your path splits at level 10"))
                    : "");
            AddLine(Loc.F("ui.talents.points", "Talent points: {0}/{1}", $"<color=#ffdd55>{TreeV2.SinglePointsAvailable(player)}</color>", TreeV2.SinglePointsTotal(player)) + hints,
                -45f, 14, Color.white, height: 22f, width: 1400f);

            TalentNode[] activeTree = null;
            bool activeIsBranch = false;
            TalentNode selectedNode = null;
            bool selectedOwned = false;

            // ---- The three element columns ----
            for (int b = 0; b < branches.Length; b++)
            {
                var branch = branches[b];
                bool isMine = b == chosenBranch;
                // Own branch that is not coming soon. Only these nodes can be reachable, lit or
                // learned from here.
                bool yours = isMine && !branch.ComingSoon;
                var bcol = HexColor(branch.Color);

                // Column background panel behind every node in this column.
                DrawColumnBg(ElementX(b), -52f, width: 330f, height: 250f,
                    color: yours ? new Color(bcol.r, bcol.g, bcol.b, 0.18f)
                           : new Color(0f, 0f, 0f, 0.28f),
                    accent: new Color(bcol.r, bcol.g, bcol.b, yours ? 0.95f : (chosenBranch < 0 ? 0.55f : 0.18f)));
                // Names are coloured when the branch is the player's own or no branch is chosen
                // yet, and grey otherwise.
                string nameColor = (isMine || chosenBranch < 0) ? branch.Color : "#8a8a8a";
                // Before any choice, each available branch gets a flat choose button in place of
                // its name.
                if (chosenBranch < 0 && !branch.ComingSoon)
                {
                    int bc = b;
                    AddFlatButton(
                        "<color=" + branch.Color + ">" + branch.Name.ToUpper() + "</color>  <color=#cccccc>- " + Loc.T("ui.talents.choose", "choose") + "</color>",
                        new Vector2(ElementX(b), -74f), 220f, 26f,
                        () => { _pendingKind = "branch"; _pendingIndex = bc; _v2Selected = null; Rebuild(); });
                }
                else
                {
                    AddLine(
                        $"<color={nameColor}>{branch.Name.ToUpper()}</color>" +
                        (branch.ComingSoon ? $"  <color=#777777>({Loc.T("ui.talents.comingsoon", "coming soon")})</color>" : ""),
                        -72f, 15, Color.white, height: 30f, width: 300f, x: ElementX(b));
                }

                int spent = TreeV2.SpentIn(player, branch.Tree);
                // Branch lines and nodes.
                foreach (var node in branch.Tree)
                    foreach (var parent in VisualParents(branch.Tree, node))
                    {
                        // Links of branches the player does not own are never lit, whatever the
                        // stored ranks say.
                        bool parentOwned = yours && TreeV2.StoredRank(player, parent.Id) > 0
                                           && !(spent < node.Row * TreeV2.BranchGatePerRow);
                        DrawLink(BranchNodePos(b, parent), BranchNodePos(b, node), parentOwned);
                    }
                foreach (var node in branch.Tree)
                {
                    int rank = TreeV2.StoredRank(player, node.Id);
                    bool reach = yours && spent >= node.Row * TreeV2.BranchGatePerRow
                        && (string.IsNullOrEmpty(node.Requires) || TreeV2.StoredRank(player, node.Requires) > 0);
                    DrawNodeAt(BranchNodePos(b, node), node, rank, reach, SingleNode);
                    // The first match fills the selection. A later match replaces it only when it
                    // is in the player's own tree and the current one is not, so owned nodes win
                    // over duplicates elsewhere.
                    if (node.Id == _v2Selected)
                    {
                        if (selectedNode == null || (yours && !selectedOwned))
                        { selectedNode = node; activeTree = branch.Tree; activeIsBranch = true; selectedOwned = yours; }
                    }
                }
            }

            // ---- Level-10 split links (chosen branch -> its two options) ----
            float fanOut = -304f;
            // Two horizontal rules leave a 380-unit gap in the centre for the split label.
            DrawLink(new Vector2(-860f, fanOut), new Vector2(-190f, fanOut), false);
            DrawLink(new Vector2( 190f, fanOut), new Vector2( 860f, fanOut), false);
            AddLine($"<color=#ffdd55>{Loc.T("ui.talents.level10split", "LEVEL 10 - YOUR PATH SPLITS")}</color>",
                fanOut + 9f, 12, Color.white, height: 18f, width: 340f);

            for (int b = 0; b < branches.Length; b++)
            {
                var branch = branches[b];
                bool mine = b == chosenBranch;
                var bcol = HexColor(branch.Color);
                // Calling links start 24 below the branch's deepest node.
                var tip = branch.Tree.OrderByDescending(n => n.Row).First();
                var tipPos = BranchNodePos(b, tip) + new Vector2(0, -24f);

                // A branch with no callings gets grey planned names under its two calling columns
                // and skips the rest of the loop.
                if (branch.Subs.Length == 0)
                {
                    // No calling split yet, only a note of what is coming.
                    int planned = branch.PlannedSubNames?.Length ?? 0;
                    for (int m = 0; m < planned; m++)
                    {
                        float plannedX = SubX(b * 2 + m);
                        DrawLink(tipPos, new Vector2(plannedX, -314f), false);
                        AddLine($"<color=#777777>{branch.PlannedSubNames[m]}</color>  " +
                                $"<color=#555555>{Loc.T("ui.talents.comingsoon", "coming soon")}</color>",
                            -330f, 12, Color.white, height: 30f, width: 220f, x: plannedX);
                    }
                    continue;
                }

                for (int m = 0; m < branch.Subs.Length; m++)
                {
                    var sub = branch.Subs[m];
                    // Global calling column: branch b, calling m gives 2b+m. b=1, m=1 is column 3,
                    // which sits at x=140.
                    int subGlobal = b * 2 + m;
                    float sx = SubX(subGlobal);
                    bool thisSub = mine && m == chosenSub;
                    // A calling can be chosen only in the player's branch, before a calling is
                    // set, from level 10.
                    bool canChoose = mine && chosenSub < 0 && lvl >= 10;
                    DrawColumnBg(centerX: sx, yTop: -312f, width: 230f, height: 570f,
                        color: thisSub ? new Color(bcol.r, bcol.g, bcol.b, 0.18f) : new Color(0f, 0f, 0f, 0.28f),
                        accent: new Color(bcol.r, bcol.g, bcol.b, thisSub ? 0.95f : (canChoose ? 0.55f : (mine ? 0.28f : 0.14f))));
                    DrawLink(tipPos, new Vector2(sx, -314f), thisSub);
                    // Calling choice buttons before the split; afterwards a plain
                    // label, marking the other calling as sealed.
                    if (canChoose)
                    {
                        int sc = m;
                        AddFlatButton(
                            "<color=" + branch.Color + ">" + sub.Name + "</color>  <color=#cccccc>- " + Loc.T("ui.talents.choose", "choose") + "</color>",
                            new Vector2(sx, -330f), 210f, 26f,
                            () => { _pendingKind = "sub"; _pendingIndex = sc; _v2Selected = null; Rebuild(); });
                    }
                    else
                    {
                        // The chosen calling shows in branch colour. Once a calling is picked, the
                        // other one in the same branch is grey and tagged sealed. Before the pick,
                        // own callings are light grey and others are grey.
                        string sColor = thisSub ? branch.Color : ((mine && chosenSub >= 0) ? "#777777" : (mine ? "#bbbbbb" : "#777777"));
                        AddLine($"<color={sColor}>{sub.Name}</color>" +
                                (mine && chosenSub >= 0 && !thisSub ? " <color=#555555>(" + Loc.T("ui.talents.sealed", "sealed") + ")</color>" : ""),
                            -330f, 13, Color.white, height: 30f, width: 210f, x: sx);
                    }

                    int spentSub = TreeV2.SpentIn(player, sub.Tree);
                    foreach (var node in sub.Tree)
                        foreach (var parent in VisualParents(sub.Tree, node))
                        {
                            bool parentOwned = thisSub && TreeV2.StoredRank(player, parent.Id) > 0
                                               && !(spentSub < node.Row * TreeV2.SubGatePerRow);
                            DrawLink(SubNodePos(subGlobal, parent, sub.Tree), SubNodePos(subGlobal, node, sub.Tree), parentOwned);
                        }
                    foreach (var node in sub.Tree)
                    {
                        int rank = TreeV2.StoredRank(player, node.Id);
                        bool reach = thisSub && spentSub >= node.Row * TreeV2.SubGatePerRow
                            && (string.IsNullOrEmpty(node.Requires) || TreeV2.StoredRank(player, node.Requires) > 0);
                        DrawNodeAt(SubNodePos(subGlobal, node, sub.Tree), node, rank, reach, SingleNode);
                        if (node.Id == _v2Selected)
                        {
                            // Same precedence as the branch loop: an owned match replaces a
                            // selection found in a tree the player does not own.
                            if (selectedNode == null || (thisSub && !selectedOwned))
                            { selectedNode = node; activeTree = sub.Tree; activeIsBranch = false; selectedOwned = thisSub; }
                        }
                    }
                }
            }

            // Pending element confirmation / spec choice after a tree-node pick.
            if (_pendingKind == "branch" && chosenBranch < 0 && _pendingIndex < branches.Length)
            {
                // Confirm flows match the constellation, but the buttons sit 24 above the bottom
                // instead of 52.
                var branch = branches[_pendingIndex];
                AddLine($"<b><color={branch.Color}>{branch.Name}</color></b> - {branch.Description}  " +
                        Loc.F("ui.talents.grants", "Grants: {0}.", $"<b>{branch.BaseSpellHint}</b>"), SingleDetailY, 13, Color.white,
                    height: 24f, width: 1500f);
                AddButton(
                    Loc.F("ui.talents.confirmbranch", "CONFIRM - Embrace the {0}", branch.Name),
                    new Vector2(180f, 24f), 360f, 40f,
                    () =>
                    {
                        var p = Player.m_localPlayer;
                        if (p != null) BranchSystem.SetBranch(p, _pendingIndex);
                        _pendingKind = null;
                        Rebuild();
                    }, anchorBottom: true);
            }
            else if (_pendingKind == "sub" && chosenBranch >= 0 && chosenSub < 0
                     && _pendingIndex < branches[chosenBranch].Subs.Length)
            {
                var sub = branches[chosenBranch].Subs[_pendingIndex];
                AddLine($"<b>{sub.Name}</b> ({sub.Role}) - {sub.Description}  " + Loc.T("ui.talents.othersealed", "The other calling stays sealed."),
                    SingleDetailY, 13, Color.white, height: 24f, width: 1500f);
                AddButton(
                    Loc.F("ui.talents.confirmcalling", "CONFIRM - Become a {0}", sub.Name),
                    new Vector2(180f, 24f), 360f, 40f,
                    () =>
                    {
                        var p = Player.m_localPlayer;
                        if (p != null) BranchSystem.SetSubSpec(p, _pendingIndex);
                        _pendingKind = null;
                        Rebuild();
                    }, anchorBottom: true);
            }
            else if (selectedNode != null)
            {
                int rank = TreeV2.StoredRank(player, selectedNode.Id);
                string reason = null;
                bool canLearnNow = selectedOwned
                    && TreeV2.CanLearnSingle(player, selectedNode, activeTree, activeIsBranch, out reason);
                // Outside the player's path the reason asks for an element first, or says the path
                // is not theirs.
                if (!selectedOwned)
                    reason = chosenBranch < 0
                        ? Loc.T("ui.talents.reason.noelement", "Embrace an element first")
                        : Loc.T("ui.talents.reason.wrongpath", "This is not your path");
                AddLine(string.Format("<b>{0}</b> ({1}/{2}) — {3}", selectedNode.Name, rank,
                                      selectedNode.MaxRanks, selectedNode.Description)
                        + (canLearnNow ? "" : "   <color=#ffa680>" + reason + "</color>"),
                    SingleDetailY, 13, Color.white, height: 24f, width: 1500f);
                if (canLearnNow)
                {
                    var aT = activeTree;
                    bool aB = activeIsBranch;
                    var aN = selectedNode;
                    AddButton(Loc.T("ui.talents.learn", "Learn (+1 rank)"),
                        new Vector2(180f, 24f), 260f, 40f,
                        () =>
                        {
                            var p = Player.m_localPlayer;
                            if (p != null && TreeV2.LearnSingle(p, aN, aT, aB))
                            {
                                p.Message(MessageHud.MessageType.Center, Loc.F("ui.talents.learnedrank", "Talent learned: {0} ({1}/{2})", aN.Name, TreeV2.StoredRank(p, aN.Id), aN.MaxRanks));
                                Effects.TryPlayAt(p.transform.position, "vfx_odin_despawn");
                                Effects.TryPlayAt(p.transform.position, "sfx_offering");
                            }
                            Rebuild();
                        }, anchorBottom: true);
                }
            }
            else
            {
                AddLine(ControllerSupport.ShowControllerLabels
                    ? Loc.T("ui.talents.hint.pad", "D-pad/stick: select a talent. A: spend one point.")
                    : Loc.F("ui.talents.hint.rows", "Click a talent for details. Branch rows unlock every {0} points spent, calling rows every {1}.", TreeV2.BranchGatePerRow, TreeV2.SubGatePerRow),
                    SingleDetailY, 12, new Color(0.75f, 0.75f, 0.75f), height: 24f, width: 1500f);
            }

            // Bottom footer stays clear of the full-screen content stage.
            AddButton(Loc.F("ui.talents.reset.short", "Reset talents ({0}c)", TalentSystem.RespecCostCoins), new Vector2(-660f, 24f), 240f, 40f,
                () => Respec(Player.m_localPlayer), anchorBottom: true);
            // Footer mirrors the constellation: the reset button always appears, and change path
            // only after a branch choice.
            if (chosenBranch >= 0)
                AddButton(Loc.F("ui.talents.changepath", "Change path ({0}c)", SpecSystem.ChangeCostCoins), new Vector2(-390f, 24f), 240f, 40f,
                    () => ChangeSinglePath(Player.m_localPlayer), anchorBottom: true);
            AddButton(Loc.T("ui.common.close", "Close"), new Vector2(660f, 24f), 160f, 40f,
                Close, anchorBottom: true);
        }

        /// <summary>
        /// Decoded atlas per class, kept for the whole session so later branch crops reuse it.
        /// </summary>
        private static readonly Dictionary<PlayerClass, Texture2D> TalentBackgroundAtlases =
            new Dictionary<PlayerClass, Texture2D>();
        /// <summary>
        /// Branch crops keyed "class:index".
        /// </summary>
        private static readonly Dictionary<string, Sprite> TalentBackgroundSprites =
            new Dictionary<string, Sprite>();
        /// <summary>
        /// Classes whose atlas is missing or fails to decode. It stops the resource lookup from
        /// being retried on every rebuild.
        /// </summary>
        private static readonly HashSet<PlayerClass> MissingTalentBackgrounds = new HashSet<PlayerClass>();
        /// <summary>
        /// Calling textures keyed "class:slug". They are held alongside the sprites built from
        /// them.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> TalentCallingBackgroundTextures =
            new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, Sprite> TalentCallingBackgroundSprites =
            new Dictionary<string, Sprite>();
        /// <summary>
        /// Calling keys with no usable image, cached so failed lookups are not repeated.
        /// </summary>
        private static readonly HashSet<string> MissingTalentCallingBackgrounds = new HashSet<string>();

        // One embedded atlas per class keeps runtime loading small: each branch
        // is a third-width crop of it.
        private static Sprite TalentBackgroundSprite(PlayerClass cls, int branchIndex)
        {
            // Only indexes 0–2 map to a third of the atlas. Other indexes, or a class already
            // known to be missing, return null.
            if (branchIndex < 0 || branchIndex > 2 || MissingTalentBackgrounds.Contains(cls))
                return null;
            string spriteKey = cls + ":" + branchIndex;
            Sprite existingSprite;
            if (TalentBackgroundSprites.TryGetValue(spriteKey, out existingSprite))
                return existingSprite;
            Texture2D atlas;
            if (!TalentBackgroundAtlases.TryGetValue(cls, out atlas))
            {
                // Embedded resource named from the lower-cased class name.
                string resource = "ObleDor.Assets.TalentBackgroundsRuntime."
                    + cls.ToString().ToLowerInvariant() + "-atlas-source.jpg";
                using (var stream = typeof(TalentGUI).Assembly.GetManifestResourceStream(resource))
                {
                    if (stream == null) { MissingTalentBackgrounds.Add(cls); return null; }
                    using (var data = new System.IO.MemoryStream())
                    {
                        stream.CopyTo(data);
                        // A 2x2 placeholder that LoadImage resizes to the decoded image.
                        atlas = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        // A failed decode destroys the texture and marks the class as missing, so
                        // later calls return null at once.
                        if (!LoadEmbeddedTexture(atlas, data.ToArray()))
                        {
                            UnityEngine.Object.Destroy(atlas);
                            MissingTalentBackgrounds.Add(cls);
                            return null;
                        }
                    }
                }
                atlas.name = "cdv_talent_bg_" + cls.ToString().ToLowerInvariant();
                atlas.wrapMode = TextureWrapMode.Clamp;
                atlas.filterMode = FilterMode.Bilinear;
                TalentBackgroundAtlases[cls] = atlas;
            }
            // Each branch takes a third of the atlas width, using integer division. A 3000-wide
            // atlas gives 1000-wide crops, and index 2 starts at x=2000.
            int width = atlas.width / 3;
            var rect = new Rect(branchIndex * width, 0f, width, atlas.height);
            // Centre pivot, 100 pixels per unit.
            var sprite = Sprite.Create(atlas, rect, new Vector2(0.5f, 0.5f), 100f);
            sprite.name = $"cdv_talent_bg_{cls}_{branchIndex}";
            TalentBackgroundSprites[spriteKey] = sprite;
            return sprite;
        }

        /// <summary>
        /// Loads a calling's full-image background, keyed by class and a slug of the calling name.
        /// The slug is lower-cased with spaces turned into hyphens, so "Storm Caller" becomes
        /// "storm-caller". Null or empty names return null.
        /// </summary>
        internal static Sprite TalentCallingBackgroundSprite(PlayerClass cls, string callingName)
        {
            if (string.IsNullOrEmpty(callingName)) return null;
            string callingSlug = callingName.ToLowerInvariant().Replace(" ", "-");
            string cacheKey = cls + ":" + callingSlug;
            // A known-missing key is checked before the sprite cache, so a failed calling never
            // triggers another resource lookup.
            if (MissingTalentCallingBackgrounds.Contains(cacheKey)) return null;
            Sprite cached;
            if (TalentCallingBackgroundSprites.TryGetValue(cacheKey, out cached)) return cached;
            string resource = "ObleDor.Assets.TalentBackgroundsRuntime."
                + cls.ToString().ToLowerInvariant() + "-" + callingSlug + ".jpg";
            using (var stream = typeof(TalentGUI).Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null) { MissingTalentCallingBackgrounds.Add(cacheKey); return null; }
                using (var data = new System.IO.MemoryStream())
                {
                    stream.CopyTo(data);
                    var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    // Same failure handling as the atlas: destroy the placeholder and remember the
                    // key.
                    if (!LoadEmbeddedTexture(texture, data.ToArray()))
                    {
                        UnityEngine.Object.Destroy(texture);
                        MissingTalentCallingBackgrounds.Add(cacheKey);
                        return null;
                    }
                    texture.name = "cdv_talent_calling_bg_" + callingSlug;
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.filterMode = FilterMode.Bilinear;
                    TalentCallingBackgroundTextures[cacheKey] = texture;
                    var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                    sprite.name = "cdv_talent_calling_bg_" + callingSlug;
                    TalentCallingBackgroundSprites[cacheKey] = sprite;
                    return sprite;
                }
            }
        }

        /// <summary>
        /// Decodes image bytes into the texture by calling UnityEngine.ImageConversion.LoadImage
        /// through reflection. The module is looked for among loaded assemblies first, then loaded
        /// by name. Any missing piece or thrown exception yields false. A true result means
        /// LoadImage itself returned true.
        /// </summary>
        internal static bool LoadEmbeddedTexture(Texture2D texture, byte[] data)
        {
            try
            {
                var imageModule = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(candidate => candidate.GetName().Name == "UnityEngine.ImageConversionModule")
                    ?? System.Reflection.Assembly.Load("UnityEngine.ImageConversionModule");
                var conversion = imageModule?.GetType("UnityEngine.ImageConversion");
                var load = conversion?.GetMethod("LoadImage",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public,
                    null, new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) }, null);
                // The last argument is LoadImage's markNonReadable flag. Passing false keeps the
                // pixel data readable on the CPU.
                return load != null && load.Invoke(null, new object[] { texture, data, false }) is bool value && value;
            }
            catch { return false; }
        }

        /// <summary>
        /// Parses an HTML colour string. Unparseable input falls back to white, so a bad branch
        /// colour still renders.
        /// </summary>
        private static Color HexColor(string hex)
        {
            Color color;
            return ColorUtility.TryParseHtmlString(hex, out color) ? color : Color.white;
        }

        /// <summary>
        /// Column background: a filled rectangle with its top edge at yTop, an offset outline, and
        /// a 3-unit accent bar along the top in the accent colour.
        /// </summary>
        private static void DrawColumnBg(float centerX, float yTop, float width, float height,
                                         Color color, Color accent)
        {
            var o = new GameObject("cdv_colbg", typeof(RectTransform));
            o.transform.SetParent(Content, false);
            var r = o.GetComponent<RectTransform>();
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 1f);
            r.anchoredPosition = new Vector2(centerX, yTop - height / 2f);
            r.sizeDelta = new Vector2(width, height);
            var i = o.AddComponent<Image>();
            i.color = color;
            i.raycastTarget = false;
            var outline = o.AddComponent<Outline>();
            outline.effectColor = accent;
            outline.effectDistance = new Vector2(1.5f, -1.5f);
            outline.useGraphicAlpha = false;

            // Runic accent cap at the top edge
            var cap = new GameObject("rune_accent", typeof(RectTransform));
            cap.transform.SetParent(o.transform, false);
            var cr = cap.GetComponent<RectTransform>();
            cr.anchorMin = new Vector2(0, 1); cr.anchorMax = new Vector2(1, 1);
            cr.pivot = new Vector2(0.5f, 1);
            cr.anchoredPosition = Vector2.zero;
            cr.sizeDelta = new Vector2(-8f, 3f);
            var cimg = cap.AddComponent<Image>();
            cimg.color = accent; cimg.raycastTarget = false;
        }

        /// <summary>
        /// Lightweight button with a translucent black image and warm highlight and pressed tints.
        /// It is used for the in-tree choose actions that need to be smaller than a wood button. It
        /// is anchored top-centre like the rest of the content.
        /// </summary>
        private static void AddFlatButton(string text, Vector2 pos, float width, float height,
                                          UnityEngine.Events.UnityAction onClick)
        {
            var go = new GameObject("cdv_flatbtn", typeof(RectTransform));
            go.transform.SetParent(Content, false);
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
            rect.anchoredPosition = pos;
            rect.sizeDelta = new Vector2(width, height);
            var img = go.AddComponent<Image>();
            img.color = new Color(0f, 0f, 0f, 0.45f);
            var btn = go.AddComponent<Button>();
            btn.targetGraphic = img;
            var cols = btn.colors;
            cols.highlightedColor = new Color(0.35f, 0.30f, 0.20f, 0.8f);
            cols.pressedColor = new Color(0.50f, 0.42f, 0.25f, 0.9f);
            btn.colors = cols;
            var t = GUIManager.Instance.CreateText(text, go.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                GUIManager.Instance.AveriaSerifBold, 13, Color.white, true, Color.black,
                width, height, false).GetComponent<Text>();
            if (t != null)
            {
                t.alignment = TextAnchor.MiddleCenter;
                t.supportRichText = true;
                t.raycastTarget = false;
            }
            btn.onClick.AddListener(onClick);
        }

        /// <summary>
        /// Full path reset for single-tree classes. It checks coins, takes them, wipes all TreeV2
        /// ranks, clears the branch and calling choices and the UI selection, then redraws. A
        /// player short of coins only gets a message and nothing changes.
        /// </summary>
        private static void ChangeSinglePath(Player player)
        {
            if (player == null) return;
            var inv = player.GetInventory();
            int cost = SpecSystem.ChangeCostCoins;
            if (inv.CountItems("$item_coins") < cost)
            {
                player.Message(MessageHud.MessageType.Center,
                    Loc.F("ui.talents.needcoins.path", "You need {0} coins to change your path", cost));
                return;
            }
            // A zero cost skips RemoveItem, so a free change never touches the inventory.
            if (cost > 0) inv.RemoveItem("$item_coins", cost);
            TreeV2.ResetAll(player);
            BranchSystem.ClearChoices(player);
            _pendingKind = null;
            _v2Selected = null;
            player.Message(MessageHud.MessageType.Center, Loc.T("ui.talents.newpath", "The gods open a new path before you"));
            Effects.TryPlayAt(player.transform.position, "vfx_offering");
            Effects.TryPlayAt(player.transform.position, "sfx_offering");
            Rebuild();
        }

        // ---------------------------------------------------- v2 trees
        private static void BuildV2(Player player, PlayerClass cls)
        {
            // Looks up the class's v2 definitions without checking for a key. Open lets this run
            // for any class with a TalentSystem tree that is v2. Two tabs share the panel: the
            // class tree and, once a spec is chosen, its spec tree. Each tab is a grid of nodes
            // gated by points spent in that tree.
            var def = TreeV2.Defs[cls];
            var spec = SpecSystem.GetSpec(player);

            // Spec tab without a chosen spec: show the path choice.
            if (_v2Tab == 1 && spec == ClassSpec.None)
            {
                BuildSpecChoice(player, cls);
                AddButton(Loc.T("ui.common.back", "Back"), new Vector2(-120f, 28f), 160f, 40f,
                    () => { _v2Tab = 0; Rebuild(); }, anchorBottom: true);
                AddButton(Loc.T("ui.common.close", "Close"), new Vector2(120f, 28f), 160f, 40f,
                    Close, anchorBottom: true);
                return;
            }

            string specLabel = SpecSystem.SpecLabel(player);
            AddLine(string.IsNullOrEmpty(specLabel)
                ? Loc.F("ui.talents.title.way", "Talents - Way of the {0}", Loc.ClassName(cls))
                : Loc.F("ui.talents.title.spec", "Talents - {0} - {1}", Loc.ClassName(cls), specLabel),
                -28f, 24, GUIManager.Instance.ValheimOrange, height: 40f, width: 860f);

            // Class and spec points are tracked separately. Each tab spends only its own pool.
            int cp = TreeV2.ClassPointsAvailable(player), sp = TreeV2.SpecPointsAvailable(player);
            AddLine($"Class points: <color=#ffdd55>{cp}</color>/{TreeV2.ClassPointsTotal(player)}     " +
                    $"Spec points: <color=#ffdd55>{sp}</color>/{TreeV2.SpecPointsTotal(player)}" +
                    (spec == ClassSpec.None ? "   — choose your path (level 10) to spend spec points" : ""),
                -64f, 14, Color.white, height: 30f, width: 860f);

            // Trees: [Class Tree] [Spec Tree when chosen]
            bool isClassTree = _v2Tab == 0;
            // The active tab is marked with guillemets. Switching tabs clears the selection so no
            // stale node carries over.
            AddTabButton(isClassTree ? "» " + Loc.T("ui.talents.classtree", "Class Tree") + " «" : Loc.T("ui.talents.classtree", "Class Tree"), -150f, () => { _v2Tab = 0; _v2Selected = null; Rebuild(); });
            AddTabButton(spec == ClassSpec.None
                    ? Loc.T("ui.talents.choosepathshort", "Choose your path...")
                    : (isClassTree ? Loc.F("ui.talents.spectree", "{0} Tree", specLabel) : "» " + Loc.F("ui.talents.spectree", "{0} Tree", specLabel) + " «"),
                150f, () => { _v2Tab = 1; _v2Selected = null; Rebuild(); });

            // Classic selects the classic spec tree and every other spec selects the alternative
            // tree.
            var tree = isClassTree
                ? def.ClassTree
                : (spec == ClassSpec.Classic ? def.ClassicSpecTree : def.AlternativeSpecTree);
            // Rows in the current tree unlock every 4 points spent in it.
            int spent = TreeV2.SpentIn(player, tree);

            // Lines first (under nodes)
            foreach (var node in tree)
                if (!string.IsNullOrEmpty(node.Requires))
                {
                    // Links are drawn before nodes so the nodes cover the line ends. A link lights
                    // as soon as its parent has a rank.
                    var parent = tree.FirstOrDefault(n => n.Id == node.Requires);
                    if (parent != null)
                        DrawLink(NodePos(parent), NodePos(node),
                                 TreeV2.StoredRank(player, parent.Id) > 0);
                }

            foreach (var node in tree)
            {
                int rank = TreeV2.StoredRank(player, node.Id);
                // Row gate of 4 points per row: a row-3 node needs 12 spent, plus its Requires
                // node learned. This only affects colouring.
                bool reach = spent >= node.Row * 4
                             && (string.IsNullOrEmpty(node.Requires) || TreeV2.StoredRank(player, node.Requires) > 0);
                DrawNode(node, rank, reach);
            }

            // Row lock hints on the left
            for (int row = 1; row <= 7; row++)
                if (tree.Any(n => n.Row == row))
                {
                    // Rows 1–7 that hold nodes get a tick once unlocked, or the required point
                    // count (row × 4, so "20p" for row 5) in a column at x=-420.
                    bool unlocked = spent >= row * 4;
                    AddLine(unlocked ? "✓" : $"{row * 4}p", NodePos(row, 0).y + 18f, 11,
                        unlocked ? new Color(0.5f, 0.8f, 0.5f) : new Color(0.6f, 0.6f, 0.6f),
                        height: 30f, width: 50f, x: -420f);
                }

            // A selection from another tab is not found here, so the hint line shows instead.
            var selected = tree.FirstOrDefault(n => n.Id == _v2Selected);
            if (selected != null)
            {
                int rank = TreeV2.StoredRank(player, selected.Id);
                AddLine($"<b>{selected.Name}</b> ({rank}/{selected.MaxRanks}) — {selected.Description}",
                    -622f, 13, Color.white, height: 40f, width: 860f);
                // CanLearn produces the refusal reason that is shown when no learn button is
                // offered.
                if (TreeV2.CanLearn(player, selected, tree, isClassTree, out string reason))
                {
                    AddButton(Loc.T("ui.talents.learn", "Learn (+1 rank)"), new Vector2(0, 82f), 220f, 38f, () =>
                    {
                        var p = Player.m_localPlayer;
                        // The lambda captures this Build's tree and tab flag, so the learn targets
                        // the tree the node was shown in.
                        if (p != null && TreeV2.Learn(p, selected, tree, isClassTree))
                        {
                            p.Message(MessageHud.MessageType.Center, Loc.F("ui.talents.learnedrank", "Talent learned: {0} ({1}/{2})", selected.Name, TreeV2.StoredRank(p, selected.Id), selected.MaxRanks));
                            Effects.TryPlayAt(p.transform.position, "vfx_odin_despawn");
                            Effects.TryPlayAt(p.transform.position, "sfx_offering");
                        }
                        Rebuild();
                    }, anchorBottom: true);
                }
                else
                    AddLine(reason, -658f, 12, new Color(1f, 0.65f, 0.5f),
                        height: 30f, width: 860f);
            }
            else
                AddLine(Loc.T("ui.talents.hint.legacyrows", "Click a talent to see its details. Each row unlocks after 4 more points spent in the tree."),
                    -622f, 13, new Color(0.75f, 0.75f, 0.75f), height: 30f, width: 860f);

            AddButton(Loc.F("ui.talents.reset.short", "Reset talents ({0}c)", TalentSystem.RespecCostCoins), new Vector2(-290f, 28f), 250f, 40f,
                () => Respec(Player.m_localPlayer), anchorBottom: true);
            if (spec != ClassSpec.None)
                AddButton(Loc.F("ui.talents.changepath", "Change path ({0}c)", SpecSystem.ChangeCostCoins), new Vector2(0, 28f), 250f, 40f,
                    () => ChangeSpec(Player.m_localPlayer), anchorBottom: true);
            AddButton(Loc.T("ui.common.close", "Close"), new Vector2(290f, 28f), 160f, 40f,
                Close, anchorBottom: true);
        }

        /// <summary>
        /// Tab buttons share one row at y=-98 and differ only in x.
        /// </summary>
        private static void AddTabButton(string label, float x, UnityEngine.Events.UnityAction onClick)
        {
            var go = GUIManager.Instance.CreateButton(label, Content,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(x, -98f), 260f, 34f);
            go.GetComponent<Button>().onClick.AddListener(onClick);
        }

        // Slightly tighter grid for the extra depth rows.
        private static Vector2 NodePos(TalentNode node) => NodePos(node.Row, node.Col);
        /// <summary>
        /// Five-column grid centred on Col 2, 95 apart, rows 52 apart starting at -150. Row 0, Col
        /// 0 is (-190,-150) and Row 7, Col 4 is (190,-514).
        /// </summary>
        private static Vector2 NodePos(int row, int col)
        {
            float gap = 95f;
            float rowGap = 52f;
            return new Vector2((col - 2) * gap, -150f - row * rowGap);
        }

        /// <summary>
        /// Builds one 64x64 white disc with alpha, tinted by each Image that uses it.
        /// </summary>
        private static Sprite CircleSprite()
        {
            if (_circleSprite != null) return _circleSprite;
            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            // Centre 31.5 and radius 31 keep the disc inside the texture.
            float c = 63f / 2f, r = 31f;
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                    // Alpha ramps across one pixel: 1 at distance 30.5, 0.5 at 31, 0 at 31.5 and
                    // beyond.
                    float a = Mathf.Clamp01(r - d + 0.5f); // 1px antialiased edge
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            tex.Apply();
            _circleSprite = Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            return _circleSprite;
        }

        /// <summary>
        /// A link is drawn as stacked bars: an optional wide glow when active, then a dark shadow,
        /// then a thinner core. Later siblings draw on top, so the core stays visible over the
        /// shadow.
        /// </summary>
        private static void DrawLink(Vector2 from, Vector2 to, bool active)
        {
            if (active)
                DrawLinkLayer(from, to, 12f, new Color(1f, 0.68f, 0.16f, 0.18f), "glow");
            DrawLinkLayer(from, to, active ? 8f : 6f,
                new Color(0.02f, 0.015f, 0.010f, active ? 0.9f : 0.78f), "shadow");
            DrawLinkLayer(from, to, active ? 4.5f : 2.75f,
                active ? new Color(1f, 0.82f, 0.32f, 1f) : new Color(0.68f, 0.71f, 0.74f, 0.8f), "core");
        }

        /// <summary>
        /// Thin grey single-layer link for previews and not-yet-reachable connections.
        /// </summary>
        private static void DrawPreviewLink(Vector2 from, Vector2 to)
            => DrawLinkLayer(from, to, 1.75f, new Color(0.58f, 0.64f, 0.69f, 0.58f), "preview");

        /// <summary>
        /// A straight bar between two points: centred at their midpoint, as long as their distance,
        /// and rotated to their angle. From (0,0) to (0,-100) it is 100 long, centred at (0,-50)
        /// and rotated -90°.
        /// </summary>
        private static void DrawLinkLayer(Vector2 from, Vector2 to, float thickness, Color color, string layer)
        {
            var linkObj = new GameObject("cdv_link_" + layer, typeof(RectTransform));
            linkObj.transform.SetParent(Content, false);
            var rt = linkObj.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            var delta = to - from;
            rt.sizeDelta = new Vector2(delta.magnitude, thickness);
            rt.anchoredPosition = (from + to) / 2f;
            rt.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
            var img = linkObj.AddComponent<Image>();
            img.color = color;
            img.raycastTarget = false;
        }

        private static void DrawNode(TalentNode node, int rank, bool reachable)
            => DrawNodeAt(NodePos(node), node, rank, reachable, NodeSize);

        /// <summary>
        /// Draws a clickable talent node. The base colour is chosen in order: selected, maxed,
        /// partly ranked, reachable, locked. Layered on it are an outline, a dark inner disc, an
        /// optional item icon and a rank label. Clicking selects the node and rebuilds. A
        /// controller confirm also tries to learn it.
        /// </summary>
        private static void DrawNodeAt(Vector2 pos, TalentNode node, int rank, bool reachable, float size, bool showRank = true)
        {
            var go = new GameObject("cdv_node_" + node.Id, typeof(RectTransform));
            go.transform.SetParent(Content, false);
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
            rect.anchoredPosition = pos;
            rect.sizeDelta = new Vector2(size, size);

            var img = go.AddComponent<Image>();
            // A node with a Color set keeps a square shape (no circle sprite) and gets a warmer
            // reachable tint.
            bool hasColor = node.Color != null;
            Color c;
            // Selection wins over every rank state, so a selected maxed node shows blue and not
            // green.
            if (_v2Selected == node.Id) c = new Color(0.45f, 0.8f, 1f, 1f);
            else if (rank >= node.MaxRanks) c = new Color(0.4f, 0.85f, 0.4f, 1f);
            else if (rank > 0) c = new Color(1f, 0.82f, 0.4f, 1f);
            else if (reachable) c = hasColor ? new Color(0.95f, 0.78f, 0.45f, 0.9f) : new Color(0.75f, 0.72f, 0.65f, 0.9f);
            else c = new Color(0.28f, 0.26f, 0.24f, 0.9f);
            img.color = c;
            if (!hasColor)
                img.sprite = CircleSprite();

            var outline = go.AddComponent<Outline>();
            // The outline grows stronger with state: 0.8 selected, 0.55 ranked, 0.30 reachable,
            // 0.18 locked.
            outline.effectColor = new Color(c.r, c.g, c.b, _v2Selected == node.Id ? 0.8f
                : (rank > 0 ? 0.55f : (reachable ? 0.30f : 0.18f)));
            outline.effectDistance = new Vector2(2f, -2f);
            outline.useGraphicAlpha = false;

            var innerObject = new GameObject("inner", typeof(RectTransform));
            innerObject.transform.SetParent(go.transform, false);
            var inner = innerObject.GetComponent<RectTransform>();
            inner.anchorMin = inner.anchorMax = new Vector2(0.5f, 0.5f);
            inner.anchoredPosition = Vector2.zero;
            inner.sizeDelta = new Vector2(size - 6f, size - 6f);
            var innerImg = innerObject.AddComponent<Image>();
            innerImg.color = new Color(0.13f, 0.11f, 0.08f, 0.98f);
            if (!hasColor) innerImg.sprite = CircleSprite();
            innerImg.raycastTarget = false;

            // The icon is dimmed unless the node is reachable or already has a rank.
            var icon = GetNodeIcon(node.Icon);
            if (icon != null)
            {
                var iconObject = new GameObject("icon", typeof(RectTransform));
                iconObject.transform.SetParent(go.transform, false);
                var iconRect = iconObject.GetComponent<RectTransform>();
                iconRect.anchorMin = iconRect.anchorMax = new Vector2(0.5f, 0.5f);
                iconRect.anchoredPosition = Vector2.zero;
                iconRect.sizeDelta = new Vector2(size - 12f, size - 12f);
                var iconImg = iconObject.AddComponent<Image>();
                iconImg.sprite = icon;
                iconImg.preserveAspect = true;
                iconImg.color = (reachable || rank > 0) ? Color.white : new Color(0.4f, 0.4f, 0.4f, 0.9f);
                iconImg.raycastTarget = false;
            }

            // Rank text hangs off the bottom-right corner. It uses size 10 on nodes under 42 units
            // and 11 otherwise, and turns green when maxed.
            if (showRank)
            {
                var rankText = GUIManager.Instance.CreateText($"{rank}/{node.MaxRanks}", go.transform,
                    new Vector2(1, 0), new Vector2(1, 0), new Vector2(4f, -2f),
                    GUIManager.Instance.AveriaSerifBold, size < 42f ? 10 : 11,
                    rank >= node.MaxRanks ? new Color(0.6f, 1f, 0.6f) : new Color(1f, 0.9f, 0.6f),
                    true, Color.black, 34f, 14f, false).GetComponent<Text>();
                if (rankText != null) { rankText.alignment = TextAnchor.LowerRight; rankText.raycastTarget = false; }
            }

            // Button tints multiply the base colour, and the 1.25 multiplier brightens highlighted
            // and pressed states.
            var btn = go.AddComponent<Button>();
            btn.targetGraphic = img;
            var cols = btn.colors;
            cols.normalColor = Color.white;
            cols.highlightedColor = new Color(0.55f, 0.88f, 1f, 1f);
            cols.selectedColor = new Color(0.35f, 0.78f, 1f, 1f);
            cols.pressedColor = new Color(0.25f, 0.65f, 0.95f, 1f);
            cols.colorMultiplier = 1.25f;
            btn.colors = cols;
            // Copied so the listener keeps its own node.
            var nodeCopy = node;
            // A click always changes the selection, cancels any pending branch or calling
            // confirmation, and rebuilds.
            btn.onClick.AddListener(() =>
            {
                _v2Selected = nodeCopy.Id;
                _pendingKind = null;
                // Only a controller-triggered click tries to learn. A mouse click just selects,
                // and the learn button in the details area does the rest.
                if (ControllerSupport.InvokingPanelAction && LearnSingleNodeFromController(nodeCopy))
                {
                    var p = Player.m_localPlayer;
                    if (p != null)
                        p.Message(MessageHud.MessageType.Center,
                            Loc.F("ui.talents.learnedrank", "Talent learned: {0} ({1}/{2})",
                                nodeCopy.Name, TreeV2.StoredRank(p, nodeCopy.Id), nodeCopy.MaxRanks));
                    if (p != null)
                    {
                        Effects.TryPlayAt(p.transform.position, "vfx_odin_despawn");
                        Effects.TryPlayAt(p.transform.position, "sfx_offering");
                    }
                }
                Rebuild();
            });
        }

        /// <summary>
        /// Finds which of the player's trees holds the node and learns it there. It checks the
        /// chosen branch first, then the chosen calling. It returns false with no branch, no
        /// calling for a non-branch node, or a node in neither tree, so preview nodes cannot be
        /// learned this way.
        /// </summary>
        private static bool LearnSingleNodeFromController(TalentNode node)
        {
            var player = Player.m_localPlayer;
            BranchDef[] branches;
            if (player == null || node == null || !BranchSystem.Defs.TryGetValue(ClassSystem.GetClass(player), out branches))
                return false;
            int branchIndex = BranchSystem.GetBranch(player);
            if (branchIndex < 0 || branchIndex >= branches.Length) return false;
            var branch = branches[branchIndex];
            if (branch.Tree.Any(candidate => candidate.Id == node.Id))
                return TreeV2.LearnSingle(player, node, branch.Tree, true);
            int subIndex = BranchSystem.GetSubSpec(player);
            if (subIndex < 0 || subIndex >= branch.Subs.Length) return false;
            var subTree = branch.Subs[subIndex].Tree;
            return subTree.Any(candidate => candidate.Id == node.Id)
                && TreeV2.LearnSingle(player, node, subTree, false);
        }

        /// <summary>
        /// Icon names are item prefab names looked up in ObjectDB. The result is null when ObjectDB
        /// is not ready, the prefab has no ItemDrop, or the item has no icons.
        /// </summary>
        private static Sprite GetNodeIcon(string itemName)
        {
            if (string.IsNullOrEmpty(itemName) || ObjectDB.instance == null)
                return null;
            var prefab = ObjectDB.instance.GetItemPrefab(itemName);
            var itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (itemDrop == null || itemDrop.m_itemData.m_shared.m_icons == null ||
                itemDrop.m_itemData.m_shared.m_icons.Length == 0)
            {
                return null;
            }
            return itemDrop.m_itemData.GetIcon();
        }

        // ---------------------------------------------------- spec menu
        private static void BuildSpecChoice(Player player, PlayerClass cls)
        {
            // Two-spec menu. The first spec sits on the left and every later one on the right at
            // x=220, so it lays out two specs. Picking one sets it at once, with no confirm step.
            AddLine(Loc.F("ui.talents.choosepath.title", "Choose your path, {0}", Loc.ClassName(cls)),
                -32f, 24, GUIManager.Instance.ValheimOrange, height: 40f, width: 860f);
            AddLine(Loc.T("ui.talents.splitintro", "From level 10 your way splits in two. The first talent row is shared by both paths;"),
                -84f, 14, Color.white, height: 30f, width: 860f);
            AddLine(Loc.T("ui.talents.splitintro2", "every row beyond belongs to the specialization you choose."),
                -106f, 14, Color.white, height: 30f, width: 860f);

            var specs = SpecSystem.Defs[cls];
            for (int i = 0; i < specs.Length; i++)
            {
                var spec = specs[i];
                float specX = i == 0 ? -220f : 220f;
                AddLine(spec.Name, -180f, 22, GUIManager.Instance.ValheimOrange, height: 30f, width: 400f, x: specX);
                AddLine("— " + spec.Role + " —", -212f, 15, new Color(0.75f, 0.85f, 1f),
                    height: 30f, width: 400f, x: specX);
                AddLine(spec.Description, -244f, 13, Color.white, height: 80f, width: 380f, x: specX);
                var chosen = spec;
                AddButton(Loc.F("ui.talents.walkpath", "Walk the path of the {0}", spec.Name), new Vector2(specX, -380f), 300f, 44f,
                    () =>
                    {
                        var p = Player.m_localPlayer;
                        if (p == null) return;
                        // The spec is applied, and the rebuild then shows the normal tree or tier
                        // layout for it.
                        SpecSystem.SetSpec(p, chosen.Id);
                        Rebuild();
                    });
            }

            AddLine(Loc.F("ui.talents.changelater", "You can change your path later at the temple or here ({0} coins).", SpecSystem.ChangeCostCoins),
                -460f, 13, new Color(0.8f, 0.8f, 0.8f),
                height: 30f, width: 860f);
        }

        /// <summary>
        /// Paid spec reset for the v2 and legacy layouts: same coin check and deduction as
        /// ChangeSinglePath, then SpecSystem.ResetSpec, so the next rebuild shows the spec menu
        /// again.
        /// </summary>
        private static void ChangeSpec(Player player)
        {
            if (player == null) return;
            var inv = player.GetInventory();
            int cost = SpecSystem.ChangeCostCoins;
            if (inv.CountItems("$item_coins") < cost)
            {
                player.Message(MessageHud.MessageType.Center,
                    Loc.F("ui.talents.needcoins.path", "You need {0} coins to change your path", cost));
                return;
            }
            if (cost > 0) inv.RemoveItem("$item_coins", cost);
            SpecSystem.ResetSpec(player);
            player.Message(MessageHud.MessageType.Center, Loc.T("ui.talents.newpath", "The gods open a new path before you"));
            Effects.TryPlayAt(player.transform.position, "vfx_offering");
            Effects.TryPlayAt(player.transform.position, "sfx_offering");
            Rebuild();
        }

        // ------------------------------------------------------- helpers
        private static void Respec(Player player)
        {
            // Paid talent reset used by every layout. Missing coins leave everything unchanged.
            // Otherwise the cost is taken, TalentSystem.ResetTalents runs and the panel is
            // redrawn.
            if (player == null) return;
            var inv = player.GetInventory();
            int cost = TalentSystem.RespecCostCoins;
            if (inv.CountItems("$item_coins") < cost)
            {
                player.Message(MessageHud.MessageType.Center,
                    Loc.F("ui.talents.needcoins.reset", "You need {0} coins to reset your talents", cost));
                return;
            }
            if (cost > 0) inv.RemoveItem("$item_coins", cost);
            TalentSystem.ResetTalents(player);
            player.Message(MessageHud.MessageType.Center, Loc.T("ui.talents.returned", "The gods return your talents"));
            Effects.TryPlayAt(player.transform.position, "vfx_offering");
            Effects.TryPlayAt(player.transform.position, "sfx_offering");
            Rebuild();
        }

        private static void AddLine(string text, float y, int fontSize, Color color,
                                    float height = 30f, float width = 860f, float x = 0f)
        {
            // Centred rich-text label anchored to the top edge of Content, so y is a negative
            // offset from the top and x an offset from the centre line.
            var go = GUIManager.Instance.CreateText(text, Content,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(x, y),
                GUIManager.Instance.AveriaSerifBold, fontSize, color, true, Color.black, width, height, false);
            var t = go.GetComponent<Text>();
            if (t != null) { t.alignment = TextAnchor.MiddleCenter; t.supportRichText = true; }
        }

        private static void AddButton(string text, Vector2 position, float width, float height,
                                      UnityEngine.Events.UnityAction onClick, bool anchorBottom = false)
        {
            // Bottom-anchored buttons measure y up from the bottom edge. This keeps the footer
            // rows at a fixed distance from the bottom whatever the content height.
            Vector2 anchor = anchorBottom ? new Vector2(0.5f, 0f) : new Vector2(0.5f, 1f);
            var go = GUIManager.Instance.CreateButton(text, Content, anchor, anchor, position, width, height);
            go.GetComponent<Button>().onClick.AddListener(onClick);
        }
    }
}
