/*
 * Draws the local player's class ability bar in an immediate-mode GUI pass. It shows a header line
 * with class, level, XP and status prompts, then a row of spell slots with icons, lock labels,
 * cooldown shades, costs and key labels, a hover tooltip, and a wind-up bar while a spell is
 * channelling. Size and position come from the config scale and offset entries. While the
 * inventory is open, the same pass reads mouse events to move the bar or resize it from its
 * corner, and writes the result straight back to those entries. Styles and textures are built
 * once, while font sizes are rescaled on every draw.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ObleDor
{
    public static class HudOverlay
    {
        /// <summary>
        /// Base slot edge, gap and bottom distance in pixels at scale 1; every drawn size
        /// multiplies these by the current scale.
        /// </summary>
        private const float SlotSize = 52f;
        private const float SlotGap = 6f;
        private const float BottomMargin = 60f;

        /// <summary>
        /// Created together by EnsureStyles on first draw; a non-null _slotStyle is the sign that
        /// all of these and the textures already exist.
        /// </summary>
        private static GUIStyle _slotStyle, _headerStyle, _hoverStyle, _keyStyle, _cooldownStyle, _lockedStyle, _costStyle, _resizeStyle;
        private static Texture2D _slotBg, _overlayTex, _castFillTex;
        /// <summary>
        /// Keyed by item name and also holds null, so a name whose prefab or icon was not found is
        /// not looked up again.
        /// </summary>
        private static readonly Dictionary<string, Sprite> IconCache = new Dictionary<string, Sprite>();
        /// <summary>
        /// Drag state lives across GUI events: the start mouse position and the offsets at
        /// mouse-down let each drag event set the offset from the total movement rather than
        /// summing per-event deltas.
        /// </summary>
        private static bool _dragging;
        private static Vector2 _dragStartMouse, _dragStartOffset;
        /// <summary>
        /// Resize state mirrors the drag state; while _resizing is set a drag cannot start and the
        /// hint label shows the scale percentage instead.
        /// </summary>
        private static bool _resizing;
        private static Vector2 _resizeStartMouse;
        private static float _resizeStartScale;

        public static void Draw()
        {
            Player player = Player.m_localPlayer;
            // Nothing is drawn without a local player or HUD, when the HUD is hidden by the user,
            // or while the talent window is open.
            if (player == null || Hud.instance == null || Hud.instance.m_userHidden || TalentGUI.IsOpen)
            {
                return;
            }

            if (ClassSystem.GetClass(player) == PlayerClass.None && !TrainingHall.IsTraining(player))
            {
                return;
            }

            EnsureStyles();

            SpellDef[] spells = Abilities.GetSpells(player);
            // The configured scale is clamped to 0.65–1.6 and falls back to 1 when the entry is
            // absent.
            float scale = ClassiPlugin.AbilityBarScale != null ? Mathf.Clamp(ClassiPlugin.AbilityBarScale.Value, 0.65f, 1.6f) : 1f;
            // Keep the bar inside the screen: 4 px margin on each side at minimum.
            float unscaledWidth = spells.Length * SlotSize + (spells.Length - 1) * SlotGap;
            // Example: six spells give 6*52 + 5*6 = 342 px unscaled; on a 400 px wide window
            // maxScale = 392/342 ≈ 1.15, so a configured 1.6 is cut to about 1.15, while on 1920
            // px the limit is about 5.6 and never applies. Max(1, …) keeps the divisor positive
            // when the computed width is not.
            float maxScale = (Screen.width - 8f) / Mathf.Max(1f, unscaledWidth);
            scale = Mathf.Min(scale, maxScale);
            // Fonts follow the final scale, after the screen-fit limit has been applied.
            ApplyStyleScale(scale);

            float slotSize = SlotSize * scale;
            float slotGap = SlotGap * scale;
            float totalWidth = spells.Length * slotSize + (spells.Length - 1) * slotGap;
            float startX = (Screen.width - totalWidth) / 2f + ClassiPlugin.HudOffsetX.Value;
            // The bar is centred, then shifted by the saved drag offsets. Example: a 1080 px high
            // screen at scale 1 with zero offset gives barY = 1080 - 60 - 52 = 968.
            float barY = Screen.height - BottomMargin * scale - slotSize + ClassiPlugin.HudOffsetY.Value;
            // Clamp the whole block (header included) so dragging can never lose the bar off-screen.
            startX = Mathf.Clamp(startX, 4f, Screen.width - totalWidth - 4f);
            // The 48*scale top bound leaves room for the header row, which is drawn 44*scale above
            // the slots.
            barY = Mathf.Clamp(barY, 48f * scale, Screen.height - slotSize - 4f);

            // The drag zone covers the header band plus the slots; the resize handle is the
            // bottom-right square of the last slot.
            Rect overlayZone = new Rect(startX, barY - 44f * scale, totalWidth, slotSize + 44f * scale);
            float handleSize = 20f * scale;
            Rect resizeHandle = new Rect(startX + totalWidth - handleSize, barY + slotSize - handleSize, handleSize, handleSize);
            // Move and resize are handled only while the inventory is open. HandleResize runs
            // first and uses a mouse-down on the handle, so HandleDrag then sees a used event and
            // does not also start a drag.
            if (IsInventoryOpen())
            {
                HandleResize(resizeHandle);
                HandleDrag(overlayZone, resizeHandle);
                GUI.Label(new Rect(startX, barY + slotSize + 2f * scale, totalWidth, 16f * scale), _resizing ? "Scale: " + (scale * 100f).ToString("0") + "%" : "< drag to move · corner to resize >", _keyStyle);
            }

            DrawHeader(player, startX, barY - 44f * scale, totalWidth, scale);
            // Set by the slot under the mouse; if no slot is hovered it stays null and no tooltip
            // is drawn.
            string hovered = null;
            for (int i = 0; i < spells.Length; i++)
            {
                SpellDef spell = spells[i];
                Rect slotRect = new Rect(startX + i * (slotSize + slotGap), barY, slotSize, slotSize);
                bool unlocked = Abilities.IsUnlocked(player, spell);
                // During training every spell counts as available whatever the equipment; need
                // carries the reason text shown in the tooltip when it is not.
                bool available = MagicProgression.CanCastWithEquipment(player, spell, out string need) || TrainingHall.IsTraining(player);

                GUI.DrawTexture(slotRect, _slotBg);

                Sprite icon = GetIcon(spell.IconItem);
                if (icon != null)
                {
                    Rect iconRect = new Rect(slotRect.x + 4f * scale, slotRect.y + 4f * scale, slotRect.width - 8f * scale, slotRect.height - 8f * scale);
                    Color orig = GUI.color;
                    // Locked or uncastable spells show their icon at quarter opacity; GUI.color is
                    // restored so later draws are not tinted.
                    GUI.color = (unlocked && available) ? Color.white : new Color(1f, 1f, 1f, 0.25f);
                    DrawSprite(iconRect, icon);
                    GUI.color = orig;
                }

                if (!unlocked)
                {
                    // Padlock hint until the class trial / prerequisite trial for this spell is done.
                    GUI.Label(new Rect(slotRect.x, slotRect.y + slotRect.height - 20f * scale, slotRect.width, 18f * scale), ClassTrialSystem.LockedSlotLabel(player, spell), _lockedStyle);
                }
                else
                {
                    float cooldown = Abilities.GetCooldownRemaining(spell.RawName);
                    if (cooldown > 0f)
                    {
                        // The shade grows up from the bottom in proportion to the remaining
                        // cooldown. Example: 3 s left of a 12 s cooldown on a 52 px slot gives a
                        // 13 px shade, with "3" drawn over it.
                        float overlayHeight = slotRect.height * Mathf.Clamp01(cooldown / spell.Cooldown);
                        GUI.DrawTexture(new Rect(slotRect.x, slotRect.y + slotRect.height - overlayHeight, slotRect.width, overlayHeight), _overlayTex);
                        GUI.Label(slotRect, cooldown.ToString("0"), _cooldownStyle);
                    }

                    // Resource cost, coloured by pool: blue for Eitr, amber otherwise.
                    AbilityResource pool = Abilities.ResourceFor(player, spell);
                    float cost = Abilities.ResourceCostOf(player, spell);
                    Color savedContent = GUI.contentColor;
                    GUI.contentColor = pool == AbilityResource.Eitr ? new Color(0.55f, 0.85f, 1f) : new Color(1f, 0.85f, 0.45f);
                    // Cost number plus the pool's short label, right-aligned at the slot's foot;
                    // the saved content colour is put back afterwards.
                    GUI.Label(new Rect(slotRect.x + 2f * scale, slotRect.y + slotRect.height - 17f * scale, slotRect.width - 4f * scale, 15f * scale), cost.ToString("0") + MagicProgression.ResourceShort(pool), _costStyle);
                    GUI.contentColor = savedContent;
                }

                // The key label for slot index i sits in a strip just above the slot.
                GUI.Label(new Rect(slotRect.x, slotRect.y - 16f * scale, slotRect.width, 16f * scale), ClassiPlugin.GetSpellKeyLabel(i), _keyStyle);

                // Hit-tested with the current event's mouse position; the hovered slot builds the
                // whole tooltip string.
                if (slotRect.Contains(Event.current.mousePosition))
                {
                    // A cast time suffix is added only for spells with a wind-up.
                    string castInfo = spell.CastTime > 0f ? " - " + Loc.F("ui.common.casttime.plain", "cast {0} s", spell.CastTime.ToString("0.#")) : string.Empty;
                    AbilityResource pool = Abilities.ResourceFor(player, spell);
                    string costInfo = " — " + Abilities.ResourceCostOf(player, spell).ToString("0") + " " + MagicProgression.ResourceName(pool);
                    if (unlocked)
                    {
                        string blocked = available ? string.Empty : " — " + need;
                        // The description is built for the current class level; when the spell
                        // cannot be cast, the blocking reason is appended.
                        hovered = spell.Name + ": " + spell.Describe(ClassSystem.GetLevel(player)) + castInfo + costInfo + blocked;
                    }
                    else
                    {
                        hovered = spell.Name + " (" + ClassTrialSystem.UnlockRequirement(player, spell) + ")";
                    }
                }
            }

            if (hovered != null)
            {
                // The tooltip is 300*scale wider than the bar but never wider than the screen less
                // 8 px, centred on the bar and clamped to the edges.
                float tooltipWidth = Mathf.Min(Screen.width - 8f, totalWidth + 300f * scale);
                float tooltipX = Mathf.Clamp(startX + totalWidth / 2f - tooltipWidth / 2f, 4f, Screen.width - tooltipWidth - 4f);
                GUIContent hoverContent = new GUIContent(hovered);
                // Height fits the wrapped text plus padding, kept between 44 and 120 px at scale
                // 1.
                float tooltipHeight = Mathf.Clamp(_hoverStyle.CalcHeight(hoverContent, tooltipWidth) + 8f * scale, 44f * scale, 120f * scale);
                float bottom = barY - SlotSize * scale;
                // The tooltip's bottom edge sits one slot height above the slot row; Max keeps its
                // top at least 4 px below the screen edge.
                float tooltipY = Mathf.Max(4f, bottom - tooltipHeight);
                Rect hoverRect = new Rect(tooltipX, tooltipY, tooltipWidth, tooltipHeight);
                GUI.DrawTexture(hoverRect, _slotBg);
                GUI.Label(hoverRect, hoverContent, _hoverStyle);
            }

            // Drawn after the tooltip, so the cast bar appears on top of it.
            DrawCastBar(startX, barY, totalWidth, scale);

            if (IsInventoryOpen())
            {
                // Drawn last so the handle sits over the last slot's contents.
                GUI.DrawTexture(resizeHandle, _overlayTex);
                GUI.Label(resizeHandle, "◢", _resizeStyle);
            }
        }

        /// Wind-up bar above the ability row while a channeled spell is preparing.
        private static void DrawCastBar(float startX, float barY, float totalWidth, float scale)
        {
            if (!Abilities.IsChanneling)
            {
                return;
            }
            float barWidth = 240f * scale;
            float barHeight = 14f * scale;
            // The bar is 240 px wide at scale 1, centred over the row and 66*scale above the
            // slots, clear of the header at 44*scale. The fill is the progress clamped to 0..1, so
            // 0.5 gives 120 px; the background frame extends 2 px past each side.
            float barX = startX + (totalWidth - barWidth) / 2f;
            float barYPos = barY - 66f * scale;
            GUI.DrawTexture(new Rect(barX - 2f * scale, barYPos - 2f * scale, barWidth + 4f * scale, barHeight + 4f * scale), _slotBg);
            GUI.DrawTexture(new Rect(barX, barYPos, barWidth * Mathf.Clamp01(Abilities.ChannelProgress), barHeight), _castFillTex);
            GUI.Label(new Rect(barX, barYPos - 18f * scale, barWidth, 16f * scale), Abilities.ChannelSpellName, _keyStyle);
        }

        private static bool IsInventoryOpen()
        {
            // Any exception from the inventory query counts as closed, so drawing continues
            // without drag or resize handling.
            try
            {
                return InventoryGui.IsVisible();
            }
            catch
            {
                return false;
            }
        }

        /// Resize the ability bar by dragging its corner while the inventory is open.
        private static void HandleResize(Rect handle)
        {
            Event e = Event.current;
            // A mouse-down on the handle records the start mouse and scale, each drag sets the
            // scale from the total movement, and mouse-up ends it; every handled event is used so
            // no other control reacts.
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (handle.Contains(e.mousePosition))
                    {
                        _resizing = true;
                        _resizeStartMouse = e.mousePosition;
                        _resizeStartScale = ClassiPlugin.AbilityBarScale.Value;
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (_resizing)
                    {
                        Vector2 delta = e.mousePosition - _resizeStartMouse;
                        // Horizontal and vertical motion are averaged, so dragging down-right
                        // enlarges. Each 260 px of averaged motion adds 1.0: moving 52 px right
                        // and 52 px down from 1.0 gives 1.2, clamped to the same 0.65–1.6 range
                        // Draw uses.
                        float grow = (delta.x + delta.y) * 0.5f;
                        ClassiPlugin.AbilityBarScale.Value = Mathf.Clamp(_resizeStartScale + grow / 260f, 0.65f, 1.6f);
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (_resizing)
                    {
                        _resizing = false;
                        e.Use();
                    }
                    break;
            }
        }

        private static void HandleDrag(Rect zone, Rect resizeHandle)
        {
            Event e = Event.current;
            switch (e.type)
            {
                case EventType.MouseDown:
                    // A drag starts only inside the zone and outside the handle, and never while a
                    // resize is in progress.
                    if (!_resizing && zone.Contains(e.mousePosition) && !resizeHandle.Contains(e.mousePosition))
                    {
                        _dragging = true;
                        _dragStartMouse = e.mousePosition;
                        _dragStartOffset = new Vector2(ClassiPlugin.HudOffsetX.Value, ClassiPlugin.HudOffsetY.Value);
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (_dragging)
                    {
                        Vector2 delta = e.mousePosition - _dragStartMouse;
                        // Offsets are stored unclamped; Draw clamps the position on screen every
                        // frame, so an offset past an edge just pins the bar there.
                        ClassiPlugin.HudOffsetX.Value = _dragStartOffset.x + delta.x;
                        ClassiPlugin.HudOffsetY.Value = _dragStartOffset.y + delta.y;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (_dragging)
                    {
                        _dragging = false;
                        e.Use();
                    }
                    break;
            }
        }

        private static void DrawHeader(Player player, float x, float y, float width, float scale)
        {
            int level = ClassSystem.GetLevel(player);
            int xp = ClassSystem.GetXp(player);
            // At the player's maximum level XP reads as "MAX"; otherwise it is current XP over the
            // threshold for the next level.
            string xpLabel = level >= ClassSystem.MaxLevelFor(player)
                                 ? Loc.T("ui.hud.max", "MAX")
                                 : string.Format("{0}/{1}", xp, ClassSystem.XpThreshold(level + 1));
            PlayerClass cls = ClassSystem.GetClass(player);
            string spec = SpecSystem.SpecLabel(player);
            string classLabel = string.IsNullOrEmpty(spec) ? Loc.ClassName(cls) : Loc.ClassName(cls) + " - " + spec;
            // A classless player reaches this only while training, and sees a preview label
            // instead of class and level.
            string label = cls == PlayerClass.None ? "<b>" + Loc.T("ui.hud.preview", "PREVIEW") + "</b>" : Loc.F("ui.hud.header", "<b>{0}</b>  Lv. {1}   XP {2}", classLabel, level, xpLabel);
            if (ExperienceRules.IsGated(player))
            {
                // Say outright why kills are worth nothing, instead of leaving it looking like a bug.
                label += "   <color=#ffa680>" + Loc.F("ui.hud.gated", "LEVEL GATED: {0}", ExperienceRules.GateDescription(player)) + "</color>";
            }
            // Tell the player what a trial or hall session is currently counting.
            string trialStatus = ClassTrialSystem.ActiveHudText(player);
            if (!string.IsNullOrEmpty(trialStatus))
            {
                label += "   <color=#ffb347>" + trialStatus + "</color>";
            }
            string hallStatus = TrainingHall.ActiveHudText();
            if (!string.IsNullOrEmpty(hallStatus))
            {
                label += "   <color=#8fd9ff>" + hallStatus + "</color>";
            }
            if (ClassiPlugin.TalentsEnabled)
            {
                int unspent = TalentSystem.AvailablePoints(player);
                if (unspent > 0)
                {
                    // Picks the singular or plural text by point count.
                    label += "   <color=#ffdd55>★ " + (unspent > 1 ? Loc.F("ui.hud.talentpoints", "{0} talent points!", unspent) : Loc.F("ui.hud.talentpoint", "{0} talent point!", unspent)) + "</color>";
                }
                // The path prompt appears from level 10 for classes with specs while no spec is
                // chosen.
                if (SpecSystem.HasSpecs(cls) && SpecSystem.GetSpec(player) == ClassSpec.None && level >= 10)
                {
                    label += "   <color=#ffdd55>" + Loc.F("ui.hud.choosepath", "Choose your path! ({0})", ClassiPlugin.KeyTalents.Value) + "</color>";
                }
                if (BranchSystem.Has(cls))
                {
                    if (BranchSystem.GetBranch(player) < 0)
                    {
                        // Unchosen element blocks the sub-spec pick: the actionable prompt.
                        label += "   <color=#ffdd55>" + Loc.F("ui.hud.chooseelement", "Choose your element! ({0})", ClassiPlugin.KeyTalents.Value) + "</color>";
                    }
                    else if (BranchSystem.GetSubSpec(player) < 0 && level >= 10 && BranchSystem.CurrentBranch(player).Subs.Length > 0)
                    {
                        label += "   <color=#ffdd55>" + Loc.F("ui.hud.choosecalling", "Choose your calling! ({0})", ClassiPlugin.KeyTalents.Value) + "</color>";
                    }
                }
            }
            // Marks the bar while the debug unlock-all flag is set.
            if (Abilities.DebugUnlockAll)
            {
                label += "   <color=#ffcc00>[DEBUG]</color>";
            }

            // Wide enough that bars with a few active statuses do not clip them, but never wider
            // than the screen: the centred block otherwise hangs off both edges on small windows.
            float headerWidth = Mathf.Min(Screen.width - 8f, 900f * scale);
            // Example: at scale 1 on an 800 px wide window, headerWidth = min(792, 900) = 792, and
            // the clamp places it at x = 4.
            float headerX = Mathf.Clamp(x + width / 2f - headerWidth / 2f, 4f, Screen.width - headerWidth - 4f);
            GUI.Label(new Rect(headerX, y, headerWidth, 20f * scale), label, _headerStyle);
        }

        private static Sprite GetIcon(string itemName)
        {
            // Returns null without caching while the name is empty or the item database is
            // missing, so the lookup is retried once the database exists.
            if (string.IsNullOrEmpty(itemName) || ObjectDB.instance == null)
            {
                return null;
            }
            if (IconCache.TryGetValue(itemName, out Sprite cached))
            {
                return cached;
            }
            Sprite sprite = null;
            try
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(itemName);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop != null)
                {
                    sprite = drop.m_itemData.GetIcon();
                }
            }
            catch
            {
            }
            // Any exception during lookup is swallowed; the result, null included, is cached for
            // this name.
            IconCache[itemName] = sprite;
            return sprite;
        }

        private static void DrawSprite(Rect rect, Sprite sprite)
        {
            Texture2D texture = sprite.texture;
            try
            {
                // Converts the sprite's pixel rectangle within its atlas texture to 0..1
                // coordinates. Example: a 64x64 sprite at (64, 128) in a 512x512 texture gives
                // (0.125, 0.25, 0.125, 0.125).
                Rect coords = sprite.textureRect;
                GUI.DrawTextureWithTexCoords(rect, texture, new Rect(coords.x / texture.width, coords.y / texture.height, coords.width / texture.width, coords.height / texture.height));
            }
            catch
            {
                // If that fails, the whole texture is drawn scaled to fit.
                GUI.DrawTexture(rect, texture, ScaleMode.ScaleToFit);
            }
        }

        private static void EnsureStyles()
        {
            if (_slotStyle != null)
            {
                return;
            }
            _slotBg = MakeTexture(new Color(0f, 0f, 0f, 0.6f));
            _overlayTex = MakeTexture(new Color(0f, 0f, 0f, 0.7f));
            _castFillTex = MakeTexture(new Color(1f, 0.82f, 0.4f, 0.9f));
            _slotStyle = new GUIStyle(GUI.skin.box);
            // No wrapping and overflow clipping let a long status line extend past the label rect
            // instead of being cut off.
            _headerStyle = new GUIStyle(GUI.skin.label) { fontSize = 14, richText = true, alignment = TextAnchor.MiddleCenter, wordWrap = false, clipping = TextClipping.Overflow };
            _headerStyle.normal.textColor = Color.white;
            _hoverStyle = new GUIStyle(GUI.skin.label) { fontSize = 14, richText = true, wordWrap = true, alignment = TextAnchor.LowerCenter };
            _hoverStyle.normal.textColor = Color.white;
            _keyStyle = new GUIStyle(GUI.skin.label) { fontSize = 11, alignment = TextAnchor.MiddleCenter };
            _keyStyle.normal.textColor = new Color(0.85f, 0.85f, 0.85f);
            _cooldownStyle = new GUIStyle(GUI.skin.label) { fontSize = 20, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            _cooldownStyle.normal.textColor = Color.white;
            _lockedStyle = new GUIStyle(GUI.skin.label) { fontSize = 11, alignment = TextAnchor.MiddleCenter };
            _lockedStyle.normal.textColor = new Color(0.7f, 0.7f, 0.7f);
            _costStyle = new GUIStyle(GUI.skin.label) { fontSize = 10, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight };
            _costStyle.normal.textColor = Color.white;
            _resizeStyle = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, alignment = TextAnchor.LowerRight, padding = new RectOffset(0, 1, 0, 0) };
            _resizeStyle.normal.textColor = new Color(1f, 0.85f, 0.45f);
        }

        private static void ApplyStyleScale(float scale)
        {
            // Each base size is multiplied by the scale, rounded, and floored at a minimum.
            // Example at 0.65: header 14*0.65 = 9.1 rounds to 9; key 11*0.65 = 7.15 rounds to 7
            // and is raised to 8.
            _headerStyle.fontSize = Mathf.Max(9, Mathf.RoundToInt(14f * scale));
            _hoverStyle.fontSize = Mathf.Max(9, Mathf.RoundToInt(14f * scale));
            _keyStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(11f * scale));
            _cooldownStyle.fontSize = Mathf.Max(12, Mathf.RoundToInt(20f * scale));
            _lockedStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(11f * scale));
            _costStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(10f * scale));
            _resizeStyle.fontSize = Mathf.Max(12, Mathf.RoundToInt(16f * scale));
        }

        private static Texture2D MakeTexture(Color color)
        {
            // A one-pixel texture that DrawTexture stretches to fill any rect with the flat
            // colour.
            Texture2D tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, color);
            tex.Apply();
            return tex;
        }
    }
}
