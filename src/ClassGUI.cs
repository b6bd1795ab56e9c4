/*
 * Builds and drives one static class panel on Jotunn's front GUI canvas, which shows one of three
 * views: a carousel for picking a class, a codex that previews each calling's abilities, or an
 * info sheet with level, spells and actions for a player who already has a class. Build chooses
 * the view from shared static flags and indexes. Every click or key changes that state and then
 * calls Rebuild, which destroys the whole panel and draws it again, so no widget is ever updated
 * in place. Class artwork is read from embedded resources on first use and cached per class. An
 * offering swaps one boss trophy from the inventory for a fixed amount of class XP.
 */
#pragma warning disable CS0672, CS0618
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;
using Jotunn.Configs;

namespace ObleDor
{
    /// <summary>
    /// Class information panel:
    /// – choose a class if you have not chosen one yet
    /// – shows the spells you know and the levels at which new ones unlock
    /// – offer boss trophies to the gods to gain experience quickly
    /// </summary>
    public static class ClassGUI
    {
        /// <summary>
        /// XP granted per offered trophy. The offer button label is formatted from this same
        /// constant, so the amount shown and the amount granted always match.
        /// </summary>
        private const int BossTrophyXp = 500;

        /// <summary>
        /// Root of the only panel. Non-null means open. Every widget is parented under it, so one
        /// Destroy tears down the whole UI.
        /// </summary>
        private static GameObject _panel;
        /// <summary>
        /// Index into CarouselClasses of the centred card. Close does not reset it, so reopening
        /// the carousel returns to the last class viewed. SelectCarousel wraps every assignment
        /// back into range.
        /// </summary>
        private static int _carouselIndex;
        /// <summary>
        /// Set by Build from whether the player has no class. While set, the codex previews the
        /// carousel's class instead of the player's own, and no calling is marked live.
        /// </summary>
        private static bool _classSelectionOpen;
        /// <summary>
        /// Codex mode flag. Rebuild keeps it, so a refresh stays in the codex. Close and
        /// CloseClassGuide clear it, and so does BuildClassGuide when the class has no carousel
        /// entry.
        /// </summary>
        private static bool _classGuideOpen;
        /// <summary>
        /// Branch and sub-spec shown in the codex. BuildClassGuide clamps them into the current
        /// class's branch list before use. They are also what EnterTrainingHall hands to
        /// TrainingHall.TryStart.
        /// </summary>
        private static int _guideBranch;
        /// <summary>
        /// Read together with _guideBranch; reset to 0 whenever a branch tab is clicked.
        /// </summary>
        private static int _guideSub;

        /// <summary>
        /// Display data for one carousel class. The English texts are stored privately and exposed
        /// only through properties that call Loc.T with a key built from the class, passing the
        /// stored text as the second argument.
        /// </summary>
        private sealed class ClassPresentation
        {
            /// <summary>
            /// Public so FindPresentation, MoveGuideCalling and the carousel code can match an
            /// entry to a PlayerClass.
            /// </summary>
            public readonly PlayerClass Class;
            /// <summary>
            /// Private so callers always go through the Loc.T properties below rather than reading
            /// the raw English text.
            /// </summary>
            private readonly string _role, _description, _equipment, _resource, _previewPath, _previewResource;
            /// <summary>
            /// Used for card borders, accent strips, role text, level badges and selected tabs
            /// wherever this class is drawn.
            /// </summary>
            public readonly Color Accent;

            /// <summary>
            /// The key uses the enum's ToString, so for PlayerClass.Mage this looks up
            /// "class.Mage.role". Renaming an enum member changes every key of that class.
            /// </summary>
            public string Role { get { return Loc.T("class." + Class + ".role", _role); } }
            public string Description { get { return Loc.T("class." + Class + ".desc", _description); } }
            public string Equipment { get { return Loc.T("class." + Class + ".equipment", _equipment); } }
            public string Resource { get { return Loc.T("class." + Class + ".resource", _resource); } }
            public string PreviewPath { get { return Loc.T("class." + Class + ".preview", _previewPath); } }
            /// <summary>
            /// The resource named in the codex header when the class has no branch definitions and
            /// the generic preview is shown.
            /// </summary>
            public string PreviewResource { get { return Loc.T("class." + Class + ".previewresource", _previewResource); } }

            /// <summary>
            /// The constructor only stores its arguments; nothing is localized until a property is
            /// read.
            /// </summary>
            public ClassPresentation(PlayerClass cls, string role, string description,
                                     string equipment, string resource, string previewPath,
                                     string previewResource, Color accent)
            {
                // All readonly fields are assigned here, so an entry cannot change after the
                // static array is built.
                Class = cls; _role = role; _description = description; _equipment = equipment;
                _resource = resource; _previewPath = previewPath;
                _previewResource = previewResource; Accent = accent;
            }
        }

        /// <summary>
        /// Order here is the carousel order. Wrapping in SelectCarousel, neighbour selection and
        /// the dot row all use Length, so entries can be added or reordered without other edits. A
        /// class missing from this array has no presentation, and the codex refuses to open for it.
        /// </summary>
        private static readonly ClassPresentation[] CarouselClasses =
        {
            new ClassPresentation(PlayerClass.Mage, "DAMAGE",
                "Fire, frost and lightning answer your call.",
                "Elemental staves", "Eitr", "FIRE / PYROMANCER", "Eitr", ClassEquipment.ColorOf(PlayerClass.Mage)),
            new ClassPresentation(PlayerClass.Berserker, "DAMAGE",
                "Break enemy lines with charges and devastating heavy blows.",
                "Two-handed melee", "Stamina", "CRUSHING / JUGGERNAUT", "Stamina", ClassEquipment.ColorOf(PlayerClass.Berserker)),
            new ClassPresentation(PlayerClass.Necromancer, "DAMAGE",
                "Spread corruption and command an army beyond death.",
                "Blood magic staves", "Eitr", "PLAGUE / PESTILENT", "Eitr", ClassEquipment.ColorOf(PlayerClass.Necromancer)),
            new ClassPresentation(PlayerClass.Einherjar, "DAMAGE",
                "Fight beneath the storm with radiant spears and Valhalla's glory.",
                "Spears and polearms", "Eitr / Stamina", "STORM / THUNDERER", "Eitr", ClassEquipment.ColorOf(PlayerClass.Einherjar)),
            new ClassPresentation(PlayerClass.Ranger, "DAMAGE",
                "Master bowcraft, precision shots, traps and a wild companion.",
                "Bows and crossbows", "Stamina", "MARKSMANSHIP / DEADEYE", "Stamina", ClassEquipment.ColorOf(PlayerClass.Ranger)),
            new ClassPresentation(PlayerClass.Guardian, "TANK",
                "Stand as the living shield: endure, taunt and protect the clan.",
                "Shield and melee", "Stamina / Eitr", "BULWARK / WARDEN", "Stamina", ClassEquipment.ColorOf(PlayerClass.Guardian)),
            new ClassPresentation(PlayerClass.Druid, "HEALER / HYBRID",
                "Mend allies, bind enemies and assume the forms of the wild.",
                "Nature foci, claws or bare hands", "Stamina / Eitr", "WILD SHAPE / WEREWOLF", "Stamina", ClassEquipment.ColorOf(PlayerClass.Druid))
        };
        /// <summary>
        /// Decoded textures, one per class, kept next to the sprites created from them.
        /// </summary>
        private static readonly Dictionary<PlayerClass, Texture2D> ClassArtworkTextures = new Dictionary<PlayerClass, Texture2D>();
        /// <summary>
        /// Sprites returned by ClassArtworkSprite on every later call for the same class.
        /// </summary>
        private static readonly Dictionary<PlayerClass, Sprite> ClassArtworkSprites = new Dictionary<PlayerClass, Sprite>();
        /// <summary>
        /// Classes whose embedded image was missing or failed to decode. A failure is logged once
        /// and never retried in the same session.
        /// </summary>
        private static readonly HashSet<PlayerClass> MissingClassArtwork = new HashSet<PlayerClass>();
        /// <summary>
        /// Compared with the item's shared name token. IsBossTrophy accepts a match in this set or
        /// in BossTrophyPrefabs.
        /// </summary>
        private static readonly HashSet<string> BossTrophyTokens = new HashSet<string>
        {
            "$item_trophy_eikthyr", "$item_trophy_elder", "$item_trophy_bonemass",
            "$item_trophy_dragonqueen", "$item_trophy_goblinking", "$item_trophy_seekerqueen",
            "$item_trophy_fader"
        };
        /// <summary>
        /// Compared with the drop prefab's object name, the second way a boss trophy is recognised.
        /// </summary>
        private static readonly HashSet<string> BossTrophyPrefabs = new HashSet<string>
        {
            "TrophyEikthyr", "TrophyTheElder", "TrophyBonemass", "TrophyDragonQueen",
            "TrophyGoblinKing", "TrophySeekerQueen", "TrophyFader"
        };

        /// <summary>
        /// Current panel size. Build recomputes both before drawing anything, and every layout
        /// method reads them, so they must be set before content is added.
        /// </summary>
        private static float _panelWidth = 700f;
        private static float _panelHeight = 700f;

        /// <summary>
        /// Open exactly while a panel object exists, so Close and Rebuild are the only places that
        /// end this state.
        /// </summary>
        public static bool IsOpen { get { return _panel != null; } }

        /// <summary>
        /// Tells apart the calling the player really has from one that is only being previewed.
        /// </summary>
        private static string PathLabelPrefix(bool isLive)
        {
            // Both label texts go through Loc.T, so they follow the active language.
            return isLive ? Loc.T("ui.codex.yourpath", "YOUR PATH")
                          : Loc.T("ui.codex.preview", "PREVIEW");
        }

        /// <summary>
        /// Polls the keyboard and controller each time it runs. The codex is checked first, then
        /// the carousel, then the info sheet. Each branch passes ControllerSupport.UpdatePanel the
        /// action to use for "back": CloseClassGuide in the codex, Close elsewhere.
        /// </summary>
        public static void UpdateController()
        {
            // Input is handled for the codex first, because the codex can be open on top of either
            // other view.
            if (_classGuideOpen)
            {
                // Escape and Backspace act as "back" in the codex, while the other views leave
                // them to ControllerSupport.
                if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace))
                {
                    // Inside the training hall the codex is the only view, so "back" closes the
                    // panel instead of returning to a carousel or info sheet.
                    if (TrainingHall.IsActive) Close(); else CloseClassGuide();
                }
                else if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    // Left arrow steps to the previous calling, wrapping from the first to the
                    // last.
                    MoveGuideCalling(-1);
                }
                else if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    // Right arrow steps to the next calling, wrapping from the last to the first.
                    MoveGuideCalling(1);
                }
                else ControllerSupport.UpdatePanel(_panel, CloseClassGuide);
            }
            else if (_classSelectionOpen)
            {
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                    MoveCarousel(-1);
                else if (Input.GetKeyDown(KeyCode.RightArrow))
                    MoveCarousel(1);
                else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                    ChooseCarouselClass();
                else if (Input.GetKeyDown(KeyCode.I) || ControllerSupport.TryConsumePanelDetails())
                    OpenClassGuide();
                else
                {
                    // Filled only when TryConsumeHorizontalPanelNavigation returns true.
                    int direction;
                    // The direction is added to the index by MoveCarousel, which wraps it.
                    if (ControllerSupport.TryConsumeHorizontalPanelNavigation(out direction))
                        MoveCarousel(direction);
                    else ControllerSupport.UpdatePanel(_panel, Close);
                }
            }
            else ControllerSupport.UpdatePanel(_panel, Close);
        }

        /// <summary>
        /// The same call opens a closed panel or closes an open one, judged by IsOpen.
        /// </summary>
        public static void Toggle()
        {
            // Open may still return without opening if the player or GUI is not ready.
            if (IsOpen) Close(); else Open();
        }

        /// <summary>
        /// Does nothing, and blocks no input, unless a local player and Jotunn's GUIManager with
        /// its CustomGUIFront canvas all exist.
        /// </summary>
        public static void Open()
        {
            // The local player is what Build reads class, level and spells from.
            Player player = Player.m_localPlayer;
            if (player == null || GUIManager.Instance == null || GUIManager.CustomGUIFront == null)
                return;

            // The panel is built before input is blocked; Close is what unblocks it.
            Build(player);
            // Input stays blocked until Close runs.
            GUIManager.BlockInput(true);
        }

        /// <summary>
        /// Also clears both mode flags, so the next Open works out its view from the player's
        /// state. The carousel and codex indexes are kept.
        /// </summary>
        public static void Close()
        {
            // Destroying the root removes every card, button and label created under it.
            if (_panel != null) { UnityEngine.Object.Destroy(_panel); _panel = null; }
            // With both flags false, the next Build chooses its view from the player's class
            // again.
            _classSelectionOpen = false;
            _classGuideOpen = false;
            // Pairs with the BlockInput(true) in Open.
            GUIManager.BlockInput(false);
        }

        /// <summary>
        /// Called after every state change. Unlike Close it keeps the mode flags and the input
        /// blocking, so the same view is drawn again from the current state.
        /// </summary>
        private static void Rebuild()
        {
            // The old panel is destroyed first, so two panels never exist at once.
            if (_panel != null) { UnityEngine.Object.Destroy(_panel); _panel = null; }
            Player player = Player.m_localPlayer;
            // With no local player nothing is built and IsOpen becomes false.
            if (player != null) Build(player);
        }

        /// <summary>
        /// Works out the mode and size, creates the wood panel, then fills it with the carousel,
        /// codex or info content. The bottom button row is chosen last, so it reflects any flag
        /// change made while the content was built.
        /// </summary>
        private static void Build(Player player)
        {
            // An active training hall forces the codex and syncs its indexes with the hall's
            // calling. Max(0) keeps a negative hall value from becoming an array index.
            if (TrainingHall.IsActive)
            {
                // Set before the selection flag below, so the codex takes priority over the other
                // views while training.
                _classGuideOpen = true;
                _guideBranch = Mathf.Max(0, TrainingHall.CurrentBranch);
                _guideSub = Mathf.Max(0, TrainingHall.CurrentSub);
            }
            // Recomputed on every build, so choosing a class or clearing one switches the view on
            // the next Rebuild.
            _classSelectionOpen = ClassSystem.GetClass(player) == PlayerClass.None;
            bool enlarged = _classSelectionOpen || _classGuideOpen;
            // Enlarged views fill the screen less a 20 px margin each side, clamped to 560–1380 by
            // 560–820. Example: 1920x1080 gives 1380x820 and 800x600 gives 760x560. The info sheet
            // is always 700x700.
            _panelWidth = enlarged ? Mathf.Max(560f, Mathf.Min(1380f, Screen.width - 40f)) : 700f;
            _panelHeight = enlarged ? Mathf.Max(560f, Mathf.Min(820f, Screen.height - 40f)) : 700f;
            // Centred on the CustomGUIFront canvas at the size just computed.
            _panel = GUIManager.Instance.CreateWoodpanel(
                GUIManager.CustomGUIFront.transform,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                Vector2.zero,
                _panelWidth,
                _panelHeight,
                false);
            _panel.name = _classGuideOpen ? "cdv_class_guide" :
                          _classSelectionOpen ? "cdv_class_carousel" : "cdv_class_info";

            // AddLine anchors to the top centre, so -45 places the title 45 units below the
            // panel's top edge.
            AddLine(Loc.T("ui.temple.title", "Temple of Classes"), -45, 28, GUIManager.Instance.ValheimOrange, 44f, 640f);

            // At most one content builder runs per build. BuildClassGuide may clear
            // _classGuideOpen, which the button row below then sees.
            if (_classGuideOpen) BuildClassGuide(player);
            else if (_classSelectionOpen) { BuildClassSelection(); _panel.AddComponent<ClassCarouselInput>(); }
            else BuildClassInfo(player);

            // AddButton with anchorBottom true measures y up from the bottom edge, so these rows
            // sit 30 units above it.
            if (_classGuideOpen && TrainingHall.IsActive)
            {
                // Leaves the hall first and then closes the panel.
                AddButton(Loc.T("ui.temple.leavehall", "Leave training hall"), new Vector2(-105f, 30f), 250f, 40f,
                    () => { TrainingHall.Leave(null); Close(); }, true, "cdv_training_leave");
                // Closes only the panel; the training session continues.
                AddButton(Loc.T("ui.temple.keeptraining", "Keep training"), new Vector2(125f, 30f), 190f, 40f, Close, true);
            }
            else if (_classGuideOpen)
            {
                // Returns to the carousel or the info sheet, whichever Build chooses from the
                // player's class.
                AddButton(Loc.T("ui.temple.backtoclasses", "Back to classes"), new Vector2(-235f, 30f), 190f, 40f,
                    CloseClassGuide, true, "cdv_class_guide_back");
                // Starts training the calling currently selected in the codex tabs.
                AddButton(Loc.T("ui.temple.traincalling", "Train this calling"), new Vector2(0f, 30f), 230f, 40f,
                    EnterTrainingHall, true, "cdv_training_enter");
                // Third button of the codex row when not training.
                AddButton(Loc.T("ui.common.close", "Close"), new Vector2(235f, 30f), 160f, 40f, Close, true);
            }
            else AddButton(Loc.T("ui.common.close", "Close"), new Vector2(0f, 30f), 160f, 40f, Close, true);
        }

        /// <summary>
        /// Lays out three cards (previous, selected, next) across a vertical band, with side
        /// arrows, a dot row and a hint line. All sizes derive from the panel size. Example for
        /// 1380x820: band 296 to -322, selected card 640x560 centred at y -5, side cards 230x370
        /// centred 462 units left and right.
        /// </summary>
        private static void BuildClassSelection()
        {
            // Prompt line under the title, 78 units from the top.
            AddLine(Loc.T("ui.temple.choosepath", "Choose your path, viking."), -78f, 15, Color.white, 30f, 640f);
            AddLine(Loc.T("ui.temple.nothinglost", "Nothing is lost by changing class: level, talents and callings are kept for every class you play."),
                    -100, 12, new Color(0.75f, 0.78f, 0.82f), 20f, Mathf.Min(880f, _panelWidth - 120f));
            // Position counter such as "3 / 7". The x offset puts it near the panel's right edge.
            AddLine(string.Format("{0} / {1}", _carouselIndex + 1, CarouselClasses.Length), -47f, 13,
                    new Color(0.72f, 0.75f, 0.8f), 30f, 90f, _panelWidth / 2f - 72f);
            // Band runs from 114 below the panel's top to 88 above its bottom, in centre-anchored
            // coordinates.
            float cardTop = _panelHeight / 2f - 114f;
            float cardBottom = -_panelHeight / 2f + 88f;
            float cardHeight = cardTop - cardBottom;
            // The selected card is capped at 560 high so it does not stretch on tall panels.
            float selectedHeight = Mathf.Min(560f, cardHeight);
            float selectedWidth = Mathf.Min(640f, _panelWidth * 0.52f);
            // Side cards take the leftover width split over two, clamped to 145–230. At width
            // 1380: (1380-640-124)/2 = 308, clamped to 230.
            float sideWidth = Mathf.Clamp((_panelWidth - selectedWidth - 124f) / 2f, 145f, 230f);
            float sideHeight = Mathf.Min(370f, selectedHeight * 0.72f);
            float cardCenterY = (cardTop + cardBottom) / 2f + 8f;
            // Distance from the centre to a side card's centre, leaving a 27-unit gap between
            // cards.
            float sideOffset = selectedWidth / 2f + sideWidth / 2f + 27f;
            ClassPresentation selected = CarouselClasses[_carouselIndex];
            // Adding Length before the modulo keeps index 0's neighbour on the last entry rather
            // than going negative.
            int previousIndex = (_carouselIndex - 1 + CarouselClasses.Length) % CarouselClasses.Length;
            int nextIndex = (_carouselIndex + 1) % CarouselClasses.Length;
            // Side cards are clickable and step one place. The selected card gets no click action
            // because its own buttons handle choosing and opening the codex.
            DrawClassCard(CarouselClasses[previousIndex], new Vector2(-sideOffset, cardCenterY),
                          sideWidth, sideHeight, false, "cdv_class_previous", () => MoveCarousel(-1));
            DrawClassCard(selected, new Vector2(0f, cardCenterY),
                          selectedWidth, selectedHeight, true, "cdv_class_selected", null);
            DrawClassCard(CarouselClasses[nextIndex], new Vector2(sideOffset, cardCenterY),
                          sideWidth, sideHeight, false, "cdv_class_next", () => MoveCarousel(1));
            // Arrow buttons sit 34 units inside each side edge, at the height of the card centre.
            AddCarouselButton("<", new Vector2(-_panelWidth / 2f + 34f, cardCenterY), 48f, 48f,
                              "cdv_class_arrow_previous", () => MoveCarousel(-1));
            AddCarouselButton(">", new Vector2(_panelWidth / 2f - 34f, cardCenterY), 48f, 48f,
                              "cdv_class_arrow_next", () => MoveCarousel(1));
            // Dots sit just above the band's lower edge.
            DrawCarouselDots(cardBottom + 5f);
            // -_panelHeight + 60 under a top anchor places the hint 60 units above the bottom
            // edge. Labels follow ControllerSupport.ShowControllerLabels.
            AddLine(ControllerSupport.ShowControllerLabels
                ? Loc.T("ui.temple.hint.pad", "D-pad / stick: browse     Y: abilities     A: choose     B: close")
                : Loc.T("ui.temple.hint.keyboard", "Arrow keys, wheel or side cards: browse     I: abilities     Enter: choose"),
                -_panelHeight + 60f, 12, new Color(0.75f, 0.78f, 0.82f), 30f, Mathf.Min(700f, _panelWidth - 220f));
        }

        /// <summary>
        /// Builds one card by adding children in drawing order: background with outline, artwork,
        /// shade, a bottom info panel, a top accent strip, then text. Later children draw over
        /// earlier ones. RectMask2D clips artwork that is larger than the card.
        /// </summary>
        private static void DrawClassCard(ClassPresentation presentation, Vector2 position,
            float width, float height, bool selected, string objectName, UnityEngine.Events.UnityAction onClick)
        {
            // A new GameObject with a RectTransform, parented under the panel.
            GameObject card = new GameObject(objectName, typeof(RectTransform));
            // Passing false keeps the local layout values set below rather than preserving world
            // position.
            card.transform.SetParent(_panel.transform, false);
            RectTransform rect = card.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            // The background doubles as the button's target graphic on side cards.
            Image background = card.AddComponent<Image>();
            // The selected card is almost opaque; side cards are more see-through.
            background.color = selected ? new Color(0.025f, 0.03f, 0.038f, 0.98f)
                                         : new Color(0.025f, 0.03f, 0.038f, 0.82f);
            // Selected cards get a 2-unit border in the class accent; side cards get a thin
            // neutral one.
            Outline border = card.AddComponent<Outline>();
            border.effectColor = selected
                ? new Color(presentation.Accent.r, presentation.Accent.g, presentation.Accent.b, 0.90f)
                : new Color(0.55f, 0.52f, 0.47f, 0.55f);
            border.effectDistance = selected ? new Vector2(2f, -2f) : new Vector2(1f, -1f);
            // useGraphicAlpha false keeps the border's own alpha instead of multiplying it by the
            // background's.
            border.useGraphicAlpha = false;
            // Clips the cover-scaled artwork to the card's bounds.
            card.AddComponent<RectMask2D>();

            // artHeight is the height of the bottom info panel. On the selected card the artwork
            // fills the area above it. Example: a 560-high card gives 560*0.37 = 207.2, clamped to
            // 190, so the art box is 370 high and centred 95 above the card centre. Side cards use
            // a 76-high info band over full-height art.
            float artHeight = selected ? Mathf.Clamp(height * 0.37f, 164f, 190f) : 76f;
            // Selected cards confine the art box to the area above the info panel; side cards use
            // the full height.
            float artBottom = selected ? height - artHeight : height;
            // May be null, in which case DrawClassArtwork draws nothing.
            Sprite artwork = ClassArtworkSprite(presentation.Class);
            // Side cards draw the art at 0.67 alpha; the selected card draws it fully opaque.
            DrawClassArtwork(card.transform, artwork, width, artBottom, selected ? artHeight / 2f : 0f, selected ? 1f : 0.67f);

            // Full-size dark overlay, heavier on side cards so the selected card stands out.
            GameObject shade = new GameObject("shade", typeof(RectTransform));
            shade.transform.SetParent(card.transform, false);
            RectTransform shadeRect = shade.GetComponent<RectTransform>();
            shadeRect.anchorMin = Vector2.zero; shadeRect.anchorMax = Vector2.one;
            shadeRect.offsetMin = shadeRect.offsetMax = Vector2.zero;
            Image shadeImage = shade.AddComponent<Image>();
            shadeImage.color = selected ? new Color(0f, 0f, 0f, 0.05f) : new Color(0f, 0f, 0f, 0.20f);
            // raycastTarget false lets clicks pass through to the card's Button.
            shadeImage.raycastTarget = false;

            // Info panel stretched across the card's bottom edge, artHeight tall.
            GameObject infoPanel = new GameObject("class_info", typeof(RectTransform));
            infoPanel.transform.SetParent(card.transform, false);
            RectTransform infoRect = infoPanel.GetComponent<RectTransform>();
            infoRect.anchorMin = new Vector2(0f, 0f);
            infoRect.anchorMax = new Vector2(1f, 0f);
            infoRect.pivot = new Vector2(0.5f, 0f);
            infoRect.anchoredPosition = Vector2.zero;
            // Zero width in sizeDelta means exactly the card's width, because the anchors stretch
            // horizontally.
            infoRect.sizeDelta = new Vector2(0f, artHeight);
            Image infoBackground = infoPanel.AddComponent<Image>();
            infoBackground.color = selected ? new Color(0.015f, 0.02f, 0.027f, 0.96f)
                                            : new Color(0.015f, 0.02f, 0.027f, 0.90f);
            // Not a raycast target, so clicks fall through to the card button behind it.
            infoBackground.raycastTarget = false;

            // Added after the info panel so the strip draws over the artwork at the top edge.
            DrawAccentStrip(card.transform, presentation.Accent, width);

            // The selected card shows the full text and two actions; side cards show only role and
            // name.
            if (selected)
            {
                // Text offsets are measured from the info panel's top-left corner, downwards.
                AddCardText(infoPanel.transform, presentation.Role, new Vector2(18f, -14f), width - 36f, 22f, 12,
                            presentation.Accent, TextAnchor.MiddleLeft);
                AddCardText(infoPanel.transform, Loc.ClassName(presentation.Class), new Vector2(18f, -36f), width - 36f, 30f, 25,
                            Color.white, TextAnchor.MiddleLeft);
                AddCardText(infoPanel.transform, presentation.Description, new Vector2(18f, -68f), width - 36f, 34f, 13,
                            new Color(0.86f, 0.88f, 0.91f), TextAnchor.UpperLeft);
                // Placed 64 units above the info panel's bottom: its top is artHeight-64 below the
                // panel's top.
                AddCardText(infoPanel.transform, Loc.F("ui.temple.card.equipment", "{0}   -   Uses {1}", presentation.Equipment, presentation.Resource),
                            new Vector2(18f, -(artHeight - 64f)), width - 36f, 20f, 12, new Color(0.82f, 0.72f, 0.57f), TextAnchor.MiddleLeft);

                // The two buttons share the width, each capped at 238. Example: width 640 gives
                // min(238, 293) = 238, with centres 124 left and right of the middle.
                float actionWidth = Mathf.Min(238f, (width - 54f) / 2f);
                // View abilities opens the codex for the class shown on this card.
                GameObject codexButton = GUIManager.Instance.CreateButton(Loc.T("ui.temple.viewabilities", "View abilities"), infoPanel.transform,
                    new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-actionWidth / 2f - 5f, 23f), actionWidth, 34f);
                codexButton.name = "cdv_class_guide_open";
                codexButton.GetComponent<Button>().onClick.AddListener(OpenClassGuide);
                // Choose sets this class through ChooseCarouselClass.
                GameObject chooseButton = GUIManager.Instance.CreateButton(Loc.F("ui.temple.choose", "Choose {0}", Loc.ClassName(presentation.Class)), infoPanel.transform,
                    new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(actionWidth / 2f + 5f, 23f), actionWidth, 34f);
                chooseButton.name = "cdv_class_choose";
                chooseButton.GetComponent<Button>().onClick.AddListener(ChooseCarouselClass);
            }
            else
            {
                // Side card role and name are centred and smaller than on the selected card.
                AddCardText(infoPanel.transform, presentation.Role, new Vector2(12f, -11f), width - 24f, 20f, 10,
                            presentation.Accent, TextAnchor.MiddleCenter);
                AddCardText(infoPanel.transform, Loc.ClassName(presentation.Class), new Vector2(10f, -32f), width - 20f, 32f, 18, Color.white, TextAnchor.MiddleCenter);

                // Side cards become buttons that run the onClick passed in, which is a carousel
                // step.
                Button button = card.AddComponent<Button>();
                // The background is the button's target graphic, so it receives the button's
                // colour tint.
                button.targetGraphic = background;
                button.onClick.AddListener(onClick);
            }
        }

        /// <summary>
        /// Enters the codex. From the info sheet it starts on the player's live branch and
        /// sub-spec. From the carousel no live calling exists (-1), and Max(0) turns that into
        /// branch 0, sub 0.
        /// </summary>
        private static void OpenClassGuide()
        {
            _classGuideOpen = true;
            Player player = Player.m_localPlayer;
            // The live calling is only read from the info sheet; in the carousel it stays -1.
            int liveBranch = !_classSelectionOpen && player != null ? BranchSystem.GetBranch(player) : -1;
            int liveSub = liveBranch >= 0 ? BranchSystem.GetSubSpec(player) : -1;
            _guideBranch = Mathf.Max(0, liveBranch);
            _guideSub = Mathf.Max(0, liveSub);
            // Rebuild keeps the flag just set, so the codex is drawn.
            Rebuild();
        }

        /// <summary>
        /// Drops the codex flag; Build then shows the carousel or the info sheet according to the
        /// player's class.
        /// </summary>
        private static void CloseClassGuide()
        {
            _classGuideOpen = false;
            Rebuild();
        }

        private static void BuildClassGuide(Player player)
        {
            // The guide follows the carousel: selection previews each class'
            // branch kit without choosing it or disturbing live ability keys.
            PlayerClass cls = TrainingHall.IsActive ? TrainingHall.CurrentClass :
                              _classSelectionOpen ? CarouselClasses[_carouselIndex].Class :
                              ClassSystem.GetClass(player);
            // No carousel entry means no presentation data: the codex flag is dropped, and Build
            // then adds only the single Close button.
            ClassPresentation presentation = FindPresentation(cls);
            if (presentation == null) { _classGuideOpen = false; return; }
            // Null when the class has no branch definitions, which selects the generic preview
            // below.
            BranchDef[] branches = GuideBranches(cls);
            // -1 in the carousel, so no tab matches and none is marked live.
            int liveBranch = _classSelectionOpen ? -1 : BranchSystem.GetBranch(player);
            int liveSub = liveBranch >= 0 ? BranchSystem.GetSubSpec(player) : -1;

            AddLine(Loc.F("ui.codex.title", "Class Codex  -  {0}", Loc.ClassName(presentation.Class)), -78f, 22, GUIManager.Instance.ValheimOrange, 34f, 640f);
            SpellDef[] spells;
            string pathLabel, resource, subSpec;
            float listTop = -124f;
            // Without branches the class's preview spells and preview path are shown, no tabs are
            // drawn, and the list starts at the fixed -124.
            if (branches == null)
            {
                spells = Abilities.GetPreviewSpells(cls);
                pathLabel = Loc.T("ui.codex.pathpreview", "PATH PREVIEW") + "  /  " + presentation.PreviewPath;
                resource = presentation.PreviewResource;
                subSpec = string.Empty;
                AddLine(Loc.T("ui.codex.representative", "A representative calling is shown below. Every branch changes the ability kit."), -108f,
                        12, new Color(0.72f, 0.76f, 0.82f), 24f, Mathf.Min(820f, _panelWidth - 120f));
            }
            else
            {
                // Clamping handles indexes left over from another class. Example: branch 3 carried
                // over to a class with two branches becomes branch 1. GuideBranches guarantees at
                // least one branch here.
                _guideBranch = Mathf.Clamp(_guideBranch, 0, branches.Length - 1);
                BranchDef branch = branches[_guideBranch];
                SubSpecDef[] subs = branch.Subs ?? new SubSpecDef[0];
                // A branch without subs uses sub 0 so later code never indexes an empty array.
                _guideSub = subs.Length == 0 ? 0 : Mathf.Clamp(_guideSub, 0, subs.Length - 1);
                SubSpecDef selectedSub = subs.Length == 0 ? null : subs[_guideSub];
                // Live only when both the branch and the sub match the player's current calling.
                bool isLive = _guideBranch == liveBranch && _guideSub == liveSub;
                // The spells listed are those for this branch and sub.
                spells = Abilities.GetPreviewSpells(cls, _guideBranch, _guideSub);
                // Example label: "PREVIEW  /  <BRANCH>  /  <SUB>", with the branch and sub names
                // upper-cased; the sub part is dropped when the branch has none.
                pathLabel = selectedSub != null
                    ? PathLabelPrefix(isLive) + "  /  " + branch.Name.ToUpperInvariant() + "  /  " + selectedSub.Name.ToUpperInvariant()
                    : PathLabelPrefix(isLive) + "  /  " + branch.Name.ToUpperInvariant();
                // The resource comes from the branch, so different callings of one class can show
                // different resource names.
                resource = MagicProgression.ResourceName(MagicProgression.ResourceFor(cls, _guideBranch));
                subSpec = selectedSub != null ? selectedSub.Role.ToUpperInvariant() + "  -  " + selectedSub.Description : branch.Description;
                // The tab row returns the y where the columns may start, which is -192.
                listTop = DrawCallingSelector(branches, subs, liveBranch, liveSub, presentation.Accent, branch.Description);
            }

            // Summary and ability book form a balanced two-column view on wide
            // panels.
            float columnTop = _panelHeight / 2f + listTop - 8f;
            // columnTop turns the top-anchored listTop into centre coordinates. Example for
            // 1380x820 with tabs: top 410-192-8 = 210, bottom -314, columns 524 high and centred
            // at -52.
            float bottom = -_panelHeight / 2f + 96f;
            float columnHeight = columnTop - bottom;
            // Below 900 units of width the artwork column is dropped and the book takes the whole
            // content width.
            bool useSummaryColumn = _panelWidth >= 900f;
            float summaryGap = useSummaryColumn ? 28f : 0f;
            float contentWidth = _panelWidth - 82f;
            // At width 1380 the content is 1298 wide: summary 441 clamped to 430, gap 28, book
            // 840, starting at -649. The artwork centre lands at -434 and the book centre at 229.
            float summaryWidth = useSummaryColumn ? Mathf.Clamp(contentWidth * 0.34f, 285f, 430f) : 0f;
            float bookWidth = contentWidth - summaryWidth - summaryGap;
            float groupStart = -(summaryWidth + summaryGap + bookWidth) / 2f;
            float columnCenterY = (columnTop + bottom) / 2f;
            if (useSummaryColumn)
            {
                DrawGuideArtwork(presentation,
                    new Vector2(groupStart + summaryWidth / 2f, columnCenterY),
                    summaryWidth, columnHeight);
            }
            DrawGuideSpellbook(presentation, spells, pathLabel, subSpec, resource,
                new Vector2(groupStart + summaryWidth + summaryGap + bookWidth / 2f, columnCenterY),
                bookWidth, columnHeight);

            // The footer sits 66 units above the bottom edge. The training hall notice replaces
            // the browse hint.
            if (TrainingHall.IsActive)
                AddLine(Loc.T("ui.codex.hallnotice", "TRAINING HALL - every path ability is castable here, except the level 70 Ascension ultimate. Nothing you do inside changes your character."),
                        -_panelHeight + 66f, 12, new Color(0.56f, 0.85f, 1f), 30f, Mathf.Min(860f, _panelWidth - 200f));
            else if (branches != null)
                AddLine(ControllerSupport.ShowControllerLabels
                    ? Loc.T("ui.codex.hint.pad", "D-pad + A: browse every calling of this class     B: back")
                    : Loc.T("ui.codex.hint.keyboard", "Left / Right arrows or the tabs above: browse every calling of this class"),
                    -_panelHeight + 66f, 12, new Color(0.75f, 0.78f, 0.82f), 30f, Mathf.Min(760f, _panelWidth - 220f));
        }

        /// <summary>
        /// Returns null when the class has no entry, a null array or an empty one. Every caller
        /// treats null as "no callings".
        /// </summary>
        private static BranchDef[] GuideBranches(PlayerClass cls)
        {
            BranchDef[] branches;
            return BranchSystem.Defs.TryGetValue(cls, out branches)
                && branches != null && branches.Length > 0 ? branches : null;
        }

        private static float DrawCallingSelector(BranchDef[] branches, SubSpecDef[] subs,
                                                 int liveBranch, int liveSub,
                                                 Color accent, string branchDescription)
        {
            // Tab width is the text width less 16, divided by the number of tabs and capped at
            // 236. Example: at width 1380 with four branches it is (880-16)/4 = 216. startX
            // centres the row with 8-unit gaps.
            float tabWidth = Mathf.Min(236f, (Mathf.Min(880f, _panelWidth - 120f) - 16f) / branches.Length);
            float startX = -(branches.Length - 1) * (tabWidth + 8f) / 2f;
            for (int i = 0; i < branches.Length; i++)
            {
                // A for loop shares one variable across iterations, so without this copy every
                // tab's click would read the final value of i.
                int index = i;
                BranchDef branch = branches[i];
                // A branch flagged ComingSoon has "(soon)" added to its tab label.
                AddGuideTab(branch.Name + (branch.ComingSoon ? " " + Loc.T("ui.codex.soon", "(soon)") : string.Empty), new Vector2(startX + i * (tabWidth + 8f), -114f), tabWidth, 28f,
                    i == _guideBranch, i == liveBranch, accent,
                    "cdv_guide_branch_" + i,
                    () => SelectGuideCalling(index, 0));
            }
            // The sub-spec row is drawn only when the selected branch has subs.
            if (subs.Length > 0)
            {
                // Same sizing rule as the branch row, with a 720 cap, 12-unit gaps and at most 268
                // per tab.
                float subWidth = Mathf.Min(268f, (Mathf.Min(720f, _panelWidth - 160f) - 12f) / subs.Length);
                float subStart = -(subs.Length - 1) * (subWidth + 12f) / 2f;
                for (int i = 0; i < subs.Length; i++)
                {
                    // Copied for the click handler for the same reason as index above.
                    int index = i;
                    // A sub is marked live only while the branch being viewed is the player's live
                    // branch.
                    bool isLive = _guideBranch == liveBranch && i == liveSub;
                    AddGuideTab(subs[i].Name + (isLive ? "  " + Loc.T("ui.codex.active", "(active)") : string.Empty),
                        new Vector2(subStart + i * (subWidth + 12f), -146f), subWidth, 28f,
                        i == _guideSub, isLive, accent, "cdv_guide_sub_" + i,
                        () => SelectGuideCalling(_guideBranch, index));
                }
            }
            // The branch description goes under the tab rows, 172 units from the top.
            AddLine(branchDescription, -172f, 11, new Color(0.72f, 0.76f, 0.82f), 20f,
                    Mathf.Min(880f, _panelWidth - 120f));
            // Fixed whether or not a sub row was drawn, so the columns below start at the same
            // height.
            return -192f;
        }

        /// <summary>
        /// Creates a tab anchored at the panel's top centre, so topPosition.y is measured down from
        /// the top. Text colour: accent when selected, a warm tone when live, grey otherwise. Only
        /// the selected tab gets an accent underline.
        /// </summary>
        private static void AddGuideTab(string label, Vector2 topPosition, float width, float height,
                                        bool selected, bool live, Color accent, string objectName,
                                        UnityEngine.Events.UnityAction action)
        {
            GameObject button = GUIManager.Instance.CreateButton(label, _panel.transform,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), topPosition, width, height);
            button.name = objectName;
            button.GetComponent<Button>().onClick.AddListener(action);
            // The label is looked up among the button's children; if none is found the colour and
            // font size stay as GUIManager created them.
            Text text = button.GetComponentInChildren<Text>();
            if (text != null)
            {
                text.color = selected ? accent : (live ? new Color(0.82f, 0.72f, 0.57f) : new Color(0.68f, 0.7f, 0.74f));
                text.fontSize = 13;
            }
            // The underline is added only to the selected tab.
            if (selected)
            {
                // 3-unit accent line just above the tab's bottom edge, 18 units narrower than the
                // tab.
                GameObject tabLine = new GameObject("tab_selected", typeof(RectTransform));
                tabLine.transform.SetParent(button.transform, false);
                RectTransform rect = tabLine.GetComponent<RectTransform>();
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
                rect.pivot = new Vector2(0.5f, 0f);
                rect.anchoredPosition = new Vector2(0f, 2f);
                rect.sizeDelta = new Vector2(width - 18f, 3f);
                Image line = tabLine.AddComponent<Image>();
                line.color = accent;
                line.raycastTarget = false;
            }
        }

        /// <summary>
        /// Inside the hall the hall's calling is switched too, so the castable kit follows the
        /// selected tab.
        /// </summary>
        private static void SelectGuideCalling(int branch, int sub)
        {
            _guideBranch = branch;
            _guideSub = sub;
            if (TrainingHall.IsActive)
                TrainingHall.SwitchCalling(Player.m_localPlayer, branch, sub);
            // Rebuild redraws the tabs and the spell list for the new selection.
            Rebuild();
        }

        /// <summary>
        /// Trains the carousel class while choosing, otherwise the player's own class, using the
        /// codex's current branch and sub. The panel closes only when TryStart reports success.
        /// </summary>
        private static void EnterTrainingHall()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;
            PlayerClass selected = _classSelectionOpen
                ? CarouselClasses[_carouselIndex].Class : ClassSystem.GetClass(player);
            // A class without callings gets a centre message instead of a training attempt.
            if (GuideBranches(selected) == null)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.hall.nocalling", "This class has no calling to train"));
                return;
            }
            // If TryStart fails the panel stays open on the codex.
            if (TrainingHall.TryStart(player, selected, _guideBranch, _guideSub))
                Close();
        }

        /// <summary>
        /// Lists every (branch, sub) pair in order, each branch contributing at least one entry,
        /// and steps with wrap-around. Example: branches with 2, 0 and 3 subs give six entries;
        /// right from (0,1) goes to (1,0), and left from (0,0) wraps to (2,2).
        /// </summary>
        internal static void MoveGuideCalling(int direction)
        {
            Player player = Player.m_localPlayer;
            // The class is picked in the same priority as BuildClassGuide: training hall, then
            // carousel, then the player.
            BranchDef[] branches = GuideBranches(TrainingHall.IsActive ? TrainingHall.CurrentClass :
                                                _classSelectionOpen ? CarouselClasses[_carouselIndex].Class :
                                                player != null ? ClassSystem.GetClass(player) : PlayerClass.None);
            if (branches == null) return;
            List<KeyValuePair<int,int>> options = new List<KeyValuePair<int,int>>();
            int current = 0;
            for (int branchIndex = 0; branchIndex < branches.Length; branchIndex++)
            {
                SubSpecDef[] subs = branches[branchIndex].Subs;
                // A branch without subs still contributes one entry, with sub 0.
                int subCount = subs != null && subs.Length > 0 ? subs.Length : 1;
                for (int subIndex = 0; subIndex < subCount; subIndex++)
                {
                    options.Add(new KeyValuePair<int,int>(branchIndex, subIndex));
                    // If the current indexes match no entry, current stays 0 and the step starts
                    // from the first entry.
                    if (branchIndex == _guideBranch && subIndex == _guideSub) current = options.Count - 1;
                }
            }
            if (options.Count == 0) return;
            // Adding Count keeps a -1 step from the first entry non-negative.
            KeyValuePair<int,int> target = options[(current + direction + options.Count) % options.Count];
            SelectGuideCalling(target.Key, target.Value);
        }

        /// <summary>
        /// Linear search through the carousel list; returns null for a class that has no entry.
        /// </summary>
        private static ClassPresentation FindPresentation(PlayerClass cls)
        {
            foreach (ClassPresentation presentation in CarouselClasses)
                if (presentation.Class == cls) return presentation;
            return null;
        }

        /// <summary>
        /// Fills a frame with the class art, then lays a 158-high dark band across its bottom
        /// holding role, name, description, equipment and resource at fixed offsets from the band's
        /// top.
        /// </summary>
        private static void DrawGuideArtwork(ClassPresentation presentation, Vector2 position,
                                             float width, float height)
        {
            GameObject frame = CreateGuideFrame("cdv_guide_artwork", position, width, height,
                new Color(0.018f, 0.023f, 0.03f, 0.96f), presentation.Accent);
            // Clips the cover-scaled artwork to the frame.
            frame.AddComponent<RectMask2D>();
            DrawClassArtwork(frame.transform, ClassArtworkSprite(presentation.Class), width, height, 0f, 0.88f);
            GameObject infoPanel = new GameObject("guide_art_shade", typeof(RectTransform));
            infoPanel.transform.SetParent(frame.transform, false);
            RectTransform infoRect = infoPanel.GetComponent<RectTransform>();
            infoRect.anchorMin = Vector2.zero;
            infoRect.anchorMax = new Vector2(1f, 0f);
            infoRect.pivot = new Vector2(0.5f, 0f);
            // With anchors spanning the bottom edge, a zero width means the band takes the full
            // frame width.
            infoRect.sizeDelta = new Vector2(0f, 158f);
            Image infoShade = infoPanel.AddComponent<Image>();
            infoShade.color = new Color(0.01f, 0.014f, 0.02f, 0.94f);
            infoShade.raycastTarget = false;
            AddCardText(infoPanel.transform, presentation.Role, new Vector2(18f, -13f), width - 36f, 20f, 11,
                        presentation.Accent, TextAnchor.MiddleLeft);
            AddCardText(infoPanel.transform, Loc.ClassName(presentation.Class), new Vector2(18f, -35f), width - 36f, 30f, 24,
                        Color.white, TextAnchor.MiddleLeft);
            AddCardText(infoPanel.transform, presentation.Description, new Vector2(18f, -68f), width - 36f, 42f, 12,
                        new Color(0.86f, 0.88f, 0.91f), TextAnchor.UpperLeft);
            AddCardText(infoPanel.transform, presentation.Equipment, new Vector2(18f, -116f), width - 36f, 18f, 11,
                        new Color(0.82f, 0.72f, 0.57f), TextAnchor.MiddleLeft);
            AddCardText(infoPanel.transform, Loc.F("ui.codex.resource", "Resource: {0}", presentation.Resource), new Vector2(18f, -135f), width - 36f, 18f, 11,
                        new Color(0.82f, 0.72f, 0.57f), TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Draws a header (path label, unlock-level line, optional subtitle) and then one row per
        /// spell, sized to fill the remaining height and centred vertically.
        /// </summary>
        private static void DrawGuideSpellbook(ClassPresentation presentation, SpellDef[] spells,
                                               string pathLabel, string subtitle, string resource,
                                               Vector2 position, float width, float height)
        {
            GameObject frame = CreateGuideFrame("cdv_guide_spellbook", position, width, height,
                new Color(0.018f, 0.023f, 0.03f, 0.97f), presentation.Accent);
            // The mask clips rows that extend past the frame when there are many spells.
            frame.AddComponent<RectMask2D>();
            // Header and rows fill the column.
            AddCardText(frame.transform, pathLabel, new Vector2(16f, -10f), width - 32f, 22f, 13,
                        presentation.Accent, TextAnchor.MiddleLeft);
            AddCardText(frame.transform, Loc.T("ui.codex.eightabilities", "EIGHT ABILITIES  -  LEVELS 1 / 10 / 20 / 30 / 40 / 50 / 60 / 70 (ASCENSION)"),
                        new Vector2(16f, -31f), width - 32f, 18f, 10, new Color(0.66f, 0.7f, 0.76f), TextAnchor.MiddleLeft);
            // top is the distance from the frame's top at which rows may begin; a subtitle pushes
            // it from 55 to 72.
            float top = 55f;
            if (!string.IsNullOrEmpty(subtitle))
            {
                AddCardText(frame.transform, subtitle, new Vector2(16f, -49f),
                            width - 32f, 18f, 10, new Color(0.82f, 0.72f, 0.57f), TextAnchor.MiddleLeft);
                top = 72f;
            }

            // Max(1) keeps an empty list from dividing by zero. Example: height 524, top 72, eight
            // spells: row (440/8)-3 = 52, content 8*52+7*3 = 437, bookTop 72+(452-437)/2 = 79.5.
            int count = Mathf.Max(1, spells != null ? spells.Length : 0);
            // Rows are clamped to 38–67 high; with many spells the 38 minimum can push rows past
            // the frame, where the mask clips them.
            float rowHeight = Mathf.Clamp((height - top - 12f) / count - 3f, 38f, 67f);
            float contentHeight = count * rowHeight + Mathf.Max(0, count - 1) * 3f;
            float bookTop = top + Mathf.Max(0f, (height - top - contentHeight) / 2f);
            // The message is used instead of rows when no spells are given.
            if (spells == null || spells.Length == 0)
            {
                AddCardText(frame.transform, Loc.T("ui.codex.choosebranch", "Choose a branch to reveal its abilities."),
                            new Vector2(18f, -height / 2f + 15f), width - 36f, 30f, 14,
                            new Color(0.72f, 0.76f, 0.82f), TextAnchor.MiddleCenter);
                return;
            }

            // Each row starts 3 units below the previous one.
            for (int i = 0; i < spells.Length; i++)
                DrawGuideAbilityRow(frame.transform, spells[i], resource, presentation.Accent,
                                    bookTop + i * (rowHeight + 3f), width, rowHeight, i);
        }

        /// <summary>
        /// Creates a centred, non-clickable frame with an accent outline and top strip. It is
        /// returned so the caller can add a mask and content.
        /// </summary>
        private static GameObject CreateGuideFrame(string name, Vector2 position, float width,
                                                   float height, Color background, Color accent)
        {
            // Parented directly under the panel, at the centre-anchored position the caller
            // computed.
            GameObject frame = new GameObject(name, typeof(RectTransform));
            frame.transform.SetParent(_panel.transform, false);
            RectTransform rect = frame.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            Image image = frame.AddComponent<Image>();
            image.color = background;
            // Not a raycast target, so the frame itself never catches clicks.
            image.raycastTarget = false;
            Outline outline = frame.AddComponent<Outline>();
            // Outline in the accent colour at 0.72 alpha, independent of the background's alpha.
            outline.effectColor = new Color(accent.r, accent.g, accent.b, 0.72f);
            outline.effectDistance = new Vector2(1f, -1f);
            outline.useGraphicAlpha = false;
            // The strip is added last so it draws over the frame's top edge.
            DrawAccentStrip(frame.transform, accent, width);
            return frame;
        }

        /// <summary>
        /// Draws one spell row: level badge, icon, then name, cost line and description. top is a
        /// positive distance from the parent's top edge, hence the negated y. Rows alternate two
        /// shades by index.
        /// </summary>
        private static void DrawGuideAbilityRow(Transform parent, SpellDef spell, string resource,
                                                Color accent, float top, float width, float height,
                                                int index)
        {
            GameObject row = new GameObject("cdv_guide_spell_" + index, typeof(RectTransform));
            row.transform.SetParent(parent, false);
            RectTransform rect = row.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0f, 1f); rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            // Negated because the pivot is at the top and y grows upward.
            rect.anchoredPosition = new Vector2(0f, -top);
            // The anchors stretch horizontally, so -16 makes the row 16 narrower than the parent,
            // 8 per side.
            rect.sizeDelta = new Vector2(-16f, height);
            Image image = row.AddComponent<Image>();
            // Even and odd rows use slightly different shades so neighbouring rows stay distinct.
            image.color = index % 2 == 0 ? new Color(0.08f, 0.095f, 0.12f, 0.96f)
                                         : new Color(0.055f, 0.067f, 0.087f, 0.96f);
            image.raycastTarget = false;

            GameObject levelBadge = new GameObject("level_marker", typeof(RectTransform));
            levelBadge.transform.SetParent(row.transform, false);
            RectTransform levelRect = levelBadge.GetComponent<RectTransform>();
            // Badge centre 28 from the left edge and icon centre 73, so text starts at 101.
            levelRect.anchorMin = levelRect.anchorMax = new Vector2(0f, 0.5f);
            levelRect.anchoredPosition = new Vector2(28f, 0f);
            // Badge height follows the row, capped at 40 and 8 less than the row.
            levelRect.sizeDelta = new Vector2(42f, Mathf.Min(40f, height - 8f));
            Image levelImage = levelBadge.AddComponent<Image>();
            levelImage.color = new Color(accent.r, accent.g, accent.b, 0.22f);
            levelImage.raycastTarget = false;
            // Shows the spell's UnlockLevel in the badge.
            AddCenteredText(levelBadge.transform, Loc.F("ui.common.levelshort", "LV {0}", spell.UnlockLevel), 10, accent);

            GameObject iconObject = new GameObject("ability_icon", typeof(RectTransform));
            iconObject.transform.SetParent(row.transform, false);
            RectTransform iconRect = iconObject.GetComponent<RectTransform>();
            iconRect.anchorMin = iconRect.anchorMax = new Vector2(0f, 0.5f);
            iconRect.anchoredPosition = new Vector2(73f, 0f);
            // The icon is square and shrinks with short rows.
            float iconSize = Mathf.Min(40f, height - 8f);
            iconRect.sizeDelta = new Vector2(iconSize, iconSize);
            Image icon = iconObject.AddComponent<Image>();
            icon.sprite = GetItemIcon(spell.IconItem);
            // With no icon sprite the image becomes a faint accent square instead of an empty
            // white box.
            icon.color = icon.sprite != null ? Color.white : new Color(accent.r, accent.g, accent.b, 0.28f);
            icon.preserveAspect = true;
            icon.raycastTarget = false;

            const float textLeft = 101f;
            float rowWidth = width - 16f;
            // The cost column is on the right; the name width subtracts it and 32 units of
            // spacing. Example: width 840 gives row 824, cost column 196, name 495.
            float metadataWidth = Mathf.Min(196f, width * 0.34f);
            AddCardText(row.transform, spell.Name, new Vector2(textLeft, -4f), rowWidth - textLeft - metadataWidth - 22f - 10f, 20f,
                        13, Color.white, TextAnchor.MiddleLeft);
            // The cast suffix appears only for a positive cast time. "0.#" prints 3 as "3" and 2.5
            // as "2.5".
            string cast = spell.CastTime > 0f ? "  -  " + Loc.F("ui.common.casttimeshort", "cast {0}s", spell.CastTime.ToString("0.#")) : string.Empty;
            // The cost figure is labelled with the resource passed in, which comes from the
            // branch.
            AddCardText(row.transform, string.Format("{0:0.#}s CD  -  {1:0.#} {2}{3}", spell.Cooldown,
                        spell.StaminaCost, resource, cast),
                        new Vector2(rowWidth - metadataWidth - 22f, -4f), metadataWidth, 20f, 10, new Color(0.82f, 0.72f, 0.57f), TextAnchor.MiddleRight);
            // The description box is at least 18 high and otherwise fills the row below the name.
            AddCardText(row.transform, DescribeForGuide(spell), new Vector2(textLeft, -23f),
                        rowWidth - textLeft - 22f, Mathf.Max(18f, height - 25f), 10,
                        new Color(0.72f, 0.76f, 0.82f), TextAnchor.UpperLeft);
        }

        /// <summary>
        /// Text centred on its parent; used for the level badge.
        /// </summary>
        private static void AddCenteredText(Transform parent, string text, int size, Color color)
        {
            Text label = GUIManager.Instance.CreateText(text, parent,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                GUIManager.Instance.AveriaSerifBold, size, color, true,
                Color.black, 50f, 22f, false).GetComponent<Text>();
            // Centred and not a raycast target, so it does not block clicks on whatever lies
            // beneath.
            if (label != null) { label.alignment = TextAnchor.MiddleCenter; label.raycastTarget = false; }
        }

        /// <summary>
        /// Returns the description at the unlock level, at least 1. A missing describer gives empty
        /// text, and an exception gives a placeholder sentence instead of breaking the build.
        /// </summary>
        private static string DescribeForGuide(SpellDef spell)
        {
            if (spell == null || spell.Describe == null) return string.Empty;
            // Max(1) keeps an UnlockLevel of 0 or less from being passed to Describe.
            try { return spell.Describe(Mathf.Max(1, spell.UnlockLevel)); }
            catch { return Loc.T("ui.codex.detailslater", "Ability details become available after choosing this path."); }
        }

        /// <summary>
        /// Resolves an icon through the item prefab named by the spell. A missing name, database,
        /// prefab or ItemDrop, or any exception, gives null and the placeholder square.
        /// </summary>
        private static Sprite GetItemIcon(string itemName)
        {
            if (string.IsNullOrEmpty(itemName) || ObjectDB.instance == null) return null;
            try
            {
                // The prefab lookup runs inside the try, so any failure falls through to null.
                GameObject prefab = ObjectDB.instance.GetItemPrefab(itemName);
                ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                return item != null ? item.m_itemData.GetIcon() : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Scales the sprite to cover the box while keeping its aspect ratio, overflowing on one
        /// axis for the parent's mask to clip. Example: 1600x900 art in a 430x524 box is wider, so
        /// it is drawn 524 high and about 932 wide. Max(1) guards against zero sizes.
        /// </summary>
        private static void DrawClassArtwork(Transform parent, Sprite artwork, float width,
                                             float height, float y, float alpha)
        {
            // Null artwork draws nothing, leaving the card's background visible.
            if (artwork == null) return;
            GameObject art = new GameObject("class_artwork", typeof(RectTransform));
            art.transform.SetParent(parent, false);
            RectTransform rect = art.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(0f, y);
            float sourceAspect = artwork.rect.width / Mathf.Max(1f, artwork.rect.height);
            float boxAspect = width / Mathf.Max(1f, height);
            // A source wider than the box matches heights; otherwise widths match and the height
            // overflows.
            rect.sizeDelta = sourceAspect > boxAspect
                ? new Vector2(height * sourceAspect, height) : new Vector2(width, width / sourceAspect);
            Image image = art.AddComponent<Image>();
            image.sprite = artwork;
            image.preserveAspect = true;
            image.color = new Color(1f, 1f, 1f, alpha);
            image.raycastTarget = false;
        }

        /// <summary>
        /// Loads artwork lazily and caches it. Classes that failed before return null at once. The
        /// resource name comes from the lowercased enum name, so each class needs a matching
        /// embedded .jpg.
        /// </summary>
        private static Sprite ClassArtworkSprite(PlayerClass cls)
        {
            // Checked before the cache so a failed class skips both the lookup and the load.
            if (MissingClassArtwork.Contains(cls)) return null;
            Sprite cached;
            if (ClassArtworkSprites.TryGetValue(cls, out cached)) return cached;
            // For PlayerClass.Mage this is "ObleDor.Assets.ClassBackgroundsRuntime.mage.jpg".
            string name = "ObleDor.Assets.ClassBackgroundsRuntime." + cls.ToString().ToLowerInvariant() + ".jpg";
            using (Stream stream = typeof(ClassGUI).Assembly.GetManifestResourceStream(name))
            {
                // A missing resource is recorded so the warning is logged only once.
                if (stream == null)
                {
                    MissingClassArtwork.Add(cls);
                    Jotunn.Logger.LogWarning(string.Format("Missing class-selection artwork for {0}: {1}", cls, name));
                    return null;
                }
                // The stream is copied into memory because the loader takes a byte array.
                using (MemoryStream copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    // A 2x2 starting texture, which the loader replaces with the decoded image.
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (!TalentGUI.LoadEmbeddedTexture(texture, copy.ToArray()))
                    {
                        // The undecoded texture is destroyed so it does not stay in memory, and
                        // the class is marked missing.
                        UnityEngine.Object.Destroy(texture);
                        MissingClassArtwork.Add(cls);
                        Jotunn.Logger.LogWarning(string.Format("Could not decode class-selection artwork for {0}", cls));
                        return null;
                    }
                    texture.name = "cdv_class_art_" + cls.ToString().ToLowerInvariant();
                    // Clamp wrapping keeps the edges from sampling the opposite side when scaled.
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.filterMode = FilterMode.Bilinear;
                    // The texture is cached beside the sprite built from it.
                    ClassArtworkTextures[cls] = texture;
                    // A sprite covering the whole texture, pivot centred, 100 pixels per unit.
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                    sprite.name = texture.name;
                    // Cached so later cards reuse this sprite without decoding again.
                    ClassArtworkSprites[cls] = sprite;
                    return sprite;
                }
            }
        }

        /// <summary>
        /// A 3-unit accent line centred on the parent's top edge, 4 units narrower than the parent.
        /// The default centred pivot places half of it above the edge.
        /// </summary>
        private static void DrawAccentStrip(Transform parent, Color accent, float width)
        {
            GameObject strip = new GameObject("accent", typeof(RectTransform));
            strip.transform.SetParent(parent, false);
            RectTransform rect = strip.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
            rect.anchoredPosition = Vector2.zero;
            // 4 narrower than the parent, so the strip stays inside its outline.
            rect.sizeDelta = new Vector2(width - 4f, 3f);
            Image image = strip.AddComponent<Image>();
            image.color = accent;
            image.raycastTarget = false;
        }

        /// <summary>
        /// Anchors at the parent's top-left and then moves the pivot there too, so topLeft is the
        /// box's top-left corner, with negative y going downward. The text is not a raycast target.
        /// </summary>
        private static void AddCardText(Transform parent, string text, Vector2 topLeft,
                                        float width, float height, int size, Color color,
                                        TextAnchor alignment)
        {
            GameObject obj = GUIManager.Instance.CreateText(text, parent,
                new Vector2(0f, 1f), new Vector2(0f, 1f), topLeft,
                GUIManager.Instance.AveriaSerifBold, size, color, true,
                Color.black, width, height, false);
            Text label = obj.GetComponent<Text>();
            RectTransform rect = obj.GetComponent<RectTransform>();
            // The pivot is changed after creation, so the offset already given is measured from
            // the top-left corner of the box.
            if (rect != null) rect.pivot = new Vector2(0f, 1f);
            if (label != null) { label.alignment = alignment; label.raycastTarget = false; }
        }

        /// <summary>
        /// Creates a centre-anchored button under the panel, used for the two carousel arrows.
        /// </summary>
        private static void AddCarouselButton(string label, Vector2 position, float width,
                                              float height, string objectName, UnityEngine.Events.UnityAction action)
        {
            GameObject button = GUIManager.Instance.CreateButton(label, _panel.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), position, width, height);
            button.name = objectName;
            button.GetComponent<Button>().onClick.AddListener(action);
        }

        /// <summary>
        /// One clickable dot per class, 30 apart and centred. The current one is wider and orange,
        /// and clicking any dot jumps straight to that class.
        /// </summary>
        private static void DrawCarouselDots(float y)
        {
            const float spacing = 30f;
            // Centres the row: with seven entries the dots run from -90 to 90.
            float startX = -(CarouselClasses.Length - 1) * spacing / 2f;
            for (int i = 0; i < CarouselClasses.Length; i++)
            {
                // Copied so each dot's click handler keeps its own index.
                int index = i;
                GameObject dot = new GameObject("cdv_class_dot_" + i, typeof(RectTransform));
                dot.transform.SetParent(_panel.transform, false);
                RectTransform rect = dot.GetComponent<RectTransform>();
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = new Vector2(startX + spacing * i, y);
                // The current dot is 24 wide, the others 14.
                rect.sizeDelta = new Vector2(i == _carouselIndex ? 24f : 14f, 5f);
                Image image = dot.AddComponent<Image>();
                image.color = i == _carouselIndex ? GUIManager.Instance.ValheimOrange
                                                 : new Color(0.42f, 0.44f, 0.47f, 0.8f);
                Button button = dot.AddComponent<Button>();
                button.targetGraphic = image;
                button.onClick.AddListener(() => SelectCarousel(index));
            }
        }

        /// <summary>
        /// Adds the step to the current index; SelectCarousel wraps the result.
        /// </summary>
        internal static void MoveCarousel(int direction)
        {
            SelectCarousel(_carouselIndex + direction);
        }

        /// <summary>
        /// Adding Length before the modulo wraps steps of up to ±Length. Example with seven
        /// entries: 0 + (-1) gives 6.
        /// </summary>
        private static void SelectCarousel(int index)
        {
            _carouselIndex = (index + CarouselClasses.Length) % CarouselClasses.Length;
            Rebuild();
        }

        /// <summary>
        /// Works only while choosing a class. After SetClass, Rebuild sees the class is no longer
        /// None and shows the info sheet.
        /// </summary>
        private static void ChooseCarouselClass()
        {
            Player player = Player.m_localPlayer;
            if (player == null || !_classSelectionOpen) return;
            ClassSystem.SetClass(player, CarouselClasses[_carouselIndex].Class);
            Rebuild();
        }

        /// <summary>
        /// Info sheet for a player with a class: a headline, one line per spell, a key hint, codex
        /// and ascension buttons, the trophy offering, and the talent and change-class actions.
        /// </summary>
        private static void BuildClassInfo(Player player)
        {
            PlayerClass cls = ClassSystem.GetClass(player);
            int level = ClassSystem.GetLevel(player);
            int xp = ClassSystem.GetXp(player);
            // At the level cap shows "MAX LEVEL"; otherwise the current XP against the threshold
            // for the next level.
            string progress = level >= ClassSystem.MaxLevelFor(player)
                ? Loc.T("ui.info.maxlevel", "MAX LEVEL")
                : string.Format("{0} / {1} XP", xp, ClassSystem.XpThreshold(level + 1));
            // When gated, the gate's description is appended to the progress text.
            if (ExperienceRules.IsGated(player))
                progress += " " + Loc.F("ui.info.gated", "(GATED: {0})", ExperienceRules.GateDescription(player));

            // Class + calling headline (calling shown when one is chosen)
            string spec = SpecSystem.SpecLabel(player);   // "Calling - sub spec"
            // Without a calling label the headline falls back to "Way of the <class>".
            string header = string.IsNullOrEmpty(spec) ? Loc.F("ui.info.wayofthe", "Way of the {0}", Loc.ClassName(cls)) : Loc.ClassName(cls) + " - " + spec;
            AddLine(Loc.F("ui.info.headline", "{0}  -  Level {1}  -  {2}", header, level, progress), -85, 18, Color.white, 30f, 640f);

            Color kColor = new Color(0.65f, 0.9f, 0.65f);   // known spells
            Color fColor = new Color(0.6f, 0.6f, 0.6f);     // spells not yet learned
            float y = -116;
            // One line per spell, 33 units apart. Unlocked spells are described at the current
            // level; locked ones at their unlock level, after the unlock requirement in brackets.
            foreach (SpellDef spell in Abilities.GetSpells(player))
            {
                bool unlocked = Abilities.IsUnlocked(player, spell);
                string castStr = spell.CastTime > 0f ? " " + Loc.F("ui.common.casttime", "(cast {0} s)", spell.CastTime.ToString("0.#")) : string.Empty;
                string line = unlocked
                    ? spell.Name + ": " + spell.Describe(level) + castStr
                    : "[" + ClassTrialSystem.UnlockRequirement(player, spell) + "] " + spell.Name + ": " + spell.Describe(spell.UnlockLevel) + castStr;
                AddLine(line, y, 12, unlocked ? kColor : fColor, 30f, 640f);
                y -= 33;
            }
            // The hint covers the first to the last spell key. With no abilities, Max(0) shows key
            // 0 at both ends.
            int abilityCount = Abilities.GetSpells(player).Length;
            int highestKey = Mathf.Max(0, abilityCount - 1);
            AddLine(Loc.F("ui.info.casthint", "Cast abilities with {0} ... {1}", ClassiPlugin.GetSpellKeyLabel(0), ClassiPlugin.GetSpellKeyLabel(highestKey))
                    + (ControllerSupport.ShowControllerLabels ? " " + Loc.T("ui.info.talentspad", "(LB+Y: talents)")
                                                              : " " + Loc.T("ui.info.configurable", "(configurable)")),
                    y - 4f, 13, new Color(0.8f, 0.8f, 0.8f), 30f, 640f);

            // Codex and Ascension are deliberately independent of the offering
            // button so selecting a class never hides the branch/spell overview.
            AddButton(Loc.T("ui.info.opencodex", "Open class codex"), new Vector2(-145f, -438f), 260f, 36f,
                      OpenClassGuide, false, "cdv_class_guide_open");
            // The label and start both come from ClassTrialSystem, and the panel closes only when
            // TryStart succeeds.
            AddButton(ClassTrialSystem.TempleButtonLabel(player), new Vector2(145f, -438f), 260f, 36f,
                      () => { if (ClassTrialSystem.TryStart(Player.m_localPlayer)) Close(); }, false, "cdv_ascension_start");

            // Offering prompt, 478 units below the top.
            AddLine(Loc.T("ui.offer.prompt", "Make an offering to the gods to gain experience:"), -478, 16, GUIManager.Instance.ValheimOrange);
            // Rebuilding after the offering refreshes the XP line, whether or not a trophy was
            // taken.
            AddButton(Loc.F("ui.offer.trophy", "Offer 1 boss trophy (+{0} XP)", BossTrophyXp), new Vector2(0, -518), 360f, 42f, () =>
            {
                OfferTrophy(Player.m_localPlayer);
                Rebuild();
            });

            // With talents enabled two buttons share the row; otherwise one centred button takes
            // it.
            if (ClassiPlugin.TalentsEnabled)
            {
                // The point count is shown in the label only when it is positive.
                int pts = TalentSystem.AvailablePoints(player);
                AddButton(pts > 0 ? Loc.F("ui.info.talentspoints", "Talents ({0} points!)", pts) : Loc.T("ui.info.talents", "Talents"),
                          new Vector2(-170, -568), 300f, 40f, () => { Close(); TalentGUI.Open(); });
                AddButton(Loc.T("ui.info.changeway", "Change your way (progress saved)"), new Vector2(170, -568), 300f, 40f, () =>
                {
                    // The carousel is moved to the current class so selection opens on it.
                    // FindIndex returns -1 for a class not listed, which Max turns into 0.
                    _carouselIndex = Mathf.Max(0, Array.FindIndex(CarouselClasses, item => item.Class == cls));
                    // Clearing the class makes the next Build show the carousel.
                    ClassSystem.SetClass(Player.m_localPlayer, PlayerClass.None);
                    Rebuild();
                });
            }
            else
            {
                // No talent button: keep the visually centered action lane.
                AddButton(Loc.T("ui.info.changeway", "Change your way (progress saved)"), new Vector2(0, -568), 360f, 40f, () =>
                {
                    // Same steps as the talent-enabled variant above: move the carousel to the
                    // current class, clear the class, rebuild.
                    _carouselIndex = Mathf.Max(0, Array.FindIndex(CarouselClasses, item => item.Class == cls));
                    ClassSystem.SetClass(Player.m_localPlayer, PlayerClass.None);
                    Rebuild();
                });
            }
        }

        /// <summary>
        /// Gated players get the gate notice and nothing is consumed. Otherwise the first boss
        /// trophy in inventory order is removed, effects and a message play, and XP is added last.
        /// </summary>
        private static void OfferTrophy(Player player)
        {
            if (ExperienceRules.IsGated(player)) { ExperienceRules.NotifyGate(player); return; }

            Inventory inv = player.GetInventory();
            ItemDrop.ItemData trophy = null;
            // Stops at the first match, so exactly one item is taken even from a stack.
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                // An item must be of type Trophy and also match a boss token or prefab.
                if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy) continue;
                if (!IsBossTrophy(item)) continue;
                trophy = item;
                break;
            }
            if (trophy == null)
            {
                // Without a boss trophy, nothing is removed and no XP is given.
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.offer.notrophy", "You have no boss trophies to offer"));
                return;
            }

            // The name is localised before removal, while the item is still available.
            string name = Localization.instance.Localize(trophy.m_shared.m_name);
            inv.RemoveOneItem(trophy);
            Effects.TryPlayAt(player.transform.position, "vfx_offering");
            Effects.TryPlayAt(player.transform.position, "sfx_offering");
            player.Message(MessageHud.MessageType.Center, Loc.F("ui.offer.accepted", "The gods accept {0}", name));
            // The XP is added after the item has been removed.
            ClassSystem.AddXp(player, BossTrophyXp);
        }

        // Valheim's boss trophies are items of type Trophy; many mods add
        // non-boss trophies, so the token or prefab of the item is checked
        // as well.
        private static bool IsBossTrophy(ItemDrop.ItemData item)
        {
            // Null items or shared data never match. The name token is checked first, then the
            // drop prefab's name.
            if (item == null || item.m_shared == null) return false;
            if (BossTrophyTokens.Contains(item.m_shared.m_name)) return true;
            string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : null;
            // An item without a drop prefab can still match by its token above.
            if (!string.IsNullOrEmpty(prefab) && BossTrophyPrefabs.Contains(prefab)) return true;
            return false;
        }

        /// <summary>
        /// Centred text anchored at the panel's top centre; y is usually negative, measured down
        /// from the top, and x shifts it sideways.
        /// </summary>
        private static void AddLine(string text, float y, int fontSize, Color color,
                                    float height = 30f, float width = 640f, float x = 0f)
        {
            Text label = GUIManager.Instance.CreateText(text, _panel.transform,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(x, y),
                GUIManager.Instance.AveriaSerifBold, fontSize, color, true,
                Color.black, width, height, false).GetComponent<Text>();
            // Alignment is set only when the created object has a Text component.
            if (label != null)
                label.alignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// anchorBottom measures y up from the bottom edge; otherwise y is measured from the top,
        /// which is why info-sheet buttons use negative y. The name is set only when one is given.
        /// </summary>
        private static void AddButton(string text, Vector2 position, float width, float height,
                                      UnityEngine.Events.UnityAction onClick,
                                      bool anchorBottom = false, string objectName = null)
        {
            // The same anchor is used for min and max, so the button keeps its given width and
            // height.
            Vector2 anchor = anchorBottom
                ? new Vector2(0.5f, 0f) : new Vector2(0.5f, 1f);
            GameObject button = GUIManager.Instance.CreateButton(text, _panel.transform,
                anchor, anchor, position, width, height);
            if (!string.IsNullOrEmpty(objectName)) button.name = objectName;
            // onClick is added as the only listener this code gives the button.
            button.GetComponent<Button>().onClick.AddListener(onClick);
        }
    }
}
