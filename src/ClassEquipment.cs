/*
 * Marks weapons and shields with the player classes they suit, both in item tooltips and as
 * coloured strips baked into item icons. Apply hooks the item tooltip builder so TooltipPostfix
 * can append a class line and a calling line. Decorate tags custom items by name in ModItems,
 * prefixes their description and tints their icon. EnsureMarks then runs MarkRoutine once per
 * ObjectDB, which asks ClassesFor for each item's classes and rebuilds icons through RebuildIcons,
 * Rebuild, Colorize and Stamp. ModItems, AffinityCache and Marked are shared across these paths,
 * so Decorate has to tag an item before ClassesFor first caches that item's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    // Class equipment: item tooltips and icons show which callings a weapon
    // serves, and whether it channels the player's own calling.
    public static class ClassEquipment
    {
        /// <summary>
        /// The order here sets the order of ClassesFor results, and so the order of names in the
        /// tooltip line and of segments in the icon strip; None is deliberately absent.
        /// </summary>
        private static readonly PlayerClass[] AllClasses = new[]
        {
            PlayerClass.Mage, PlayerClass.Berserker, PlayerClass.Necromancer,
            PlayerClass.Einherjar, PlayerClass.Guardian, PlayerClass.Druid, PlayerClass.Ranger
        };

        // Custom items are tagged by item name at registration. Item tooltips
        // are built often, hence the cache.
        private static readonly Dictionary<string, PlayerClass> ModItems = new Dictionary<string,PlayerClass>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds empty arrays as well, so items without affinity are looked up once per name;
        /// entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, PlayerClass[]> AffinityCache = new Dictionary<string,PlayerClass[]>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The ObjectDB instance last handed to MarkRoutine; a different instance allows another
        /// marking pass.
        /// </summary>
        private static ObjectDB _markedDb;
        /// <summary>
        /// True while MarkRoutine runs, and it blocks any new pass, even for a new ObjectDB, until
        /// that routine reaches its end.
        /// </summary>
        private static bool _marking;
        /// <summary>
        /// Limits tooltip failure logging to the first exception, because tooltips are rebuilt
        /// often.
        /// </summary>
        private static bool _tooltipWarned;

        /// <summary>
        /// None and any class not listed fall through to a neutral tan.
        /// </summary>
        public static Color ColorOf(PlayerClass cls)
        {
            switch (cls)
            {
                case PlayerClass.Mage: return new Color(0.45f, 0.72f, 1f);
                case PlayerClass.Berserker: return new Color(1f, 0.4f, 0.3f);
                case PlayerClass.Necromancer: return new Color(0.55f, 0.82f, 0.55f);
                case PlayerClass.Einherjar: return new Color(0.95f, 0.76f, 0.35f);
                case PlayerClass.Ranger: return new Color(0.55f, 0.82f, 0.42f);
                case PlayerClass.Guardian: return new Color(0.48f, 0.7f, 0.95f);
                case PlayerClass.Druid: return new Color(0.42f, 0.82f, 0.55f);
                default: return new Color(0.82f, 0.72f, 0.57f);
            }
        }

        public static void Apply(Harmony harmony)
        {
            // Takes the first static GetTooltip overload with at least three parameters; the
            // postfix binds to that overload's parameter named item and to its return value.
            MethodInfo target = AccessTools.GetDeclaredMethods(typeof(ItemDrop.ItemData)).FirstOrDefault(m => m.Name == "GetTooltip" && m.IsStatic && m.GetParameters().Length >= 3);

            if (target == null)
            {
                Jotunn.Logger.LogWarning("ItemDrop.ItemData.GetTooltip not found: class equipment hints are disabled.");
                return;
            }

            harmony.Patch(original: target, postfix: new HarmonyMethod(typeof(ClassEquipment), nameof(TooltipPostfix)));
        }

        // Tags a registered custom item and gives it its class colours.
        public static void Decorate(CustomItem item, PlayerClass cls, string label, Color tint)
        {
            // Items without drop data are skipped without any message.
            if (item == null || item.ItemDrop == null || item.ItemDrop.m_itemData == null)
            {
                return;
            }

            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;

            if (shared == null)
            {
                return;
            }

            // A nameless item still gets its description and tint but no ModItems entry, so
            // ClassesFor judges it by profile instead.
            if (!string.IsNullOrEmpty(shared.m_name))
            {
                ModItems[shared.m_name] = cls;
            }

            shared.m_description = Tag(cls, label) + "\n" + shared.m_description;
            // Passes a tint but no classes, so the rebuilt sprite stays out of Marked; MarkRoutine
            // later swaps it for a fresh render whenever that render succeeds.
            RebuildIcons(shared, tint, null);
        }

        // The menus draw item icons as-is, so the class colour has to be baked
        // into the sprite itself rather than applied as a UI tint - which would
        // also colour the countless other pieces of UI that draw item sprites.
        private static Sprite RenderIcon(GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }

            try
            {
                // Renders a 128 by 128 isometric view, with Jotunn's render cache allowed to reuse
                // a previous result.
                return RenderManager.Instance.Render(new RenderManager.RenderRequest(prefab)
                {
                    Rotation = RenderManager.IsometricRotation,
                    Width = 128,
                    Height = 128,
                    UseCache = true
                });
            }
            catch (Exception ex)
            {
                // A failed render returns null, so the caller keeps the icon it already has.
                Jotunn.Logger.LogWarning($"Could not render icon for {prefab.name}: {ex.Message}");
                return null;
            }
        }

        // An icons/<prefab>.png in the plugin folder overrides the render.
        private static Sprite LoadCustomIcon(string prefab)
        {
            if (string.IsNullOrEmpty(prefab))
            {
                return null;
            }

            try
            {
                // Icons are looked up beside the plugin's own assembly, not beside the game.
                string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (string.IsNullOrEmpty(pluginDir))
                {
                    return null;
                }

                // For a prefab named Foo this is <plugin folder>/icons/Foo.png; a missing file
                // returns null so the render is used.
                string path = Path.Combine(Path.Combine(pluginDir, "icons"), prefab + ".png");
                return File.Exists(path) ? AssetUtils.LoadSpriteFromFile(path) : null;
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning($"Could not load custom icon for {prefab}: {ex.Message}");
                return null;
            }
        }

        public static string Tag(PlayerClass cls, string label)
        {
            // ToHtmlStringRGB yields six hex digits without a hash, which is why "#" is added
            // before it.
            return "<color=#" + ColorUtility.ToHtmlStringRGB(ColorOf(cls)) + ">" + Loc.F("ui.item.tag", "Way of the Gods - {0} {1}", Loc.ClassName(cls), label) + "</color>";
        }

        // Vanilla and pack items are coloured by affinity at first load. Runs
        // once per ObjectDB instance and spreads its icon work over frames, so
        // it never stalls a load.
        public static void EnsureMarks()
        {
            // Does nothing while a pass is running or when class marks are switched off in config.
            if (_marking || ClassiPlugin.Instance == null || ClassiPlugin.ClassEquipmentMarks == null
                || !ClassiPlugin.ClassEquipmentMarks.Value)
            {
                return;
            }

            ObjectDB db = ObjectDB.instance;

            // The same ObjectDB is never marked twice.
            if (db == null || db == _markedDb || db.m_items == null)
            {
                return;
            }

            // Both fields are set before the coroutine starts, so further calls made before it
            // finishes return early.
            _markedDb = db;
            _marking = true;
            ClassiPlugin.Instance.StartCoroutine(MarkRoutine(db));
        }

        private static IEnumerator MarkRoutine(ObjectDB db)
        {
            int marked = 0;
            int batch = 0;

            // Iterates over a snapshot, so changes to m_items during the yields below do not break
            // the loop.
            foreach (GameObject prefab in db.m_items.ToList())
            {
                if (prefab == null)
                {
                    continue;
                }

                ItemDrop drop = prefab.GetComponent<ItemDrop>();

                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
                {
                    continue;
                }

                PlayerClass[] classes = ClassesFor(drop.m_itemData);

                if (classes.Length == 0)
                {
                    continue;
                }

                ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;

                // Custom pieces are re-rendered from their model instead of
                // keeping their shipped icon.
                Sprite current = shared.m_icons != null && shared.m_icons.Length > 0 ? shared.m_icons[0] : null;

                // For a tagged custom item whose first icon is not already stamped, the icon is
                // replaced with a custom or rendered one; stamped icons from an earlier pass are
                // left alone.
                if (ModItems.ContainsKey(shared.m_name ?? string.Empty) && (current == null || !Marked.Contains(current)))
                {
                    // An icons/<prefab>.png the player drops in beats the render,
                    // which stays as the fallback.
                    Sprite render = LoadCustomIcon(prefab.name) ?? RenderIcon(prefab);

                    if (render != null)
                    {
                        shared.m_icons = new[] { render };
                    }
                }

                // Counts an item only when at least one of its icons was actually rebuilt.
                if (RebuildIcons(shared, null, classes))
                {
                    marked++;
                }

                // Only items that reach this point count toward the batch, so every 12 items with
                // affinity yield one frame.
                if (++batch >= 12)
                {
                    batch = 0;
                    yield return null;
                }
            }

            // Cleared only when the loop finishes; a coroutine stopped early leaves _marking set.
            _marking = false;
            Jotunn.Logger.LogInfo($"Marked {marked} item icons with their class colours.");
        }

        // A tagged custom item belongs to its own class; other weapons and
        // shields fit every class whose profile they match.
        private static PlayerClass[] ClassesFor(ItemDrop.ItemData item)
        {
            // Missing data yields an empty array rather than null, so callers can check Length
            // directly.
            if (item == null || item.m_shared == null)
            {
                return new PlayerClass[0];
            }

            string name = item.m_shared.m_name;

            // A cached array is returned as is, so callers must not modify it.
            if (!string.IsNullOrEmpty(name) && AffinityCache.TryGetValue(name, out PlayerClass[] affinity))
            {
                return affinity;
            }

            PlayerClass[] result;

            // A ModItems tag outranks the profile check: a tagged item belongs to exactly one
            // class.
            if (!string.IsNullOrEmpty(name) && ModItems.TryGetValue(name, out PlayerClass owned))
            {
                result = new[] { owned };
            }
            else if (!IsCombatGear(item))
            {
                result = new PlayerClass[0];
            }
            else
            {
                // Each class whose profile FitsClassProfile accepts is kept, in AllClasses order.
                result = AllClasses.Where(cls => MagicProgression.FitsClassProfile(cls, item)).ToArray();
            }

            // Nameless items are never cached and are recomputed on every call.
            if (!string.IsNullOrEmpty(name))
            {
                AffinityCache[name] = result;
            }

            return result;
        }

        // ---------------------------------------------------------------
        // Tooltip
        // ---------------------------------------------------------------

        private static void TooltipPostfix(ItemDrop.ItemData item, ref string __result)
        {
            // Any exception is swallowed, so a failing hint leaves the game's own tooltip
            // unchanged.
            try
            {
                string addition = ClassLines(Player.m_localPlayer, item);

                if (!string.IsNullOrEmpty(addition))
                {
                    __result = __result + "\n" + addition;
                }
            }
            catch (Exception ex)
            {
                if (!_tooltipWarned)
                {
                    _tooltipWarned = true;
                    Jotunn.Logger.LogWarning($"Class equipment tooltip failed: {ex}");
                }
            }
        }

        private static string ClassLines(Player player, ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null || ClassiPlugin.ClassEquipmentMarks == null
                || !ClassiPlugin.ClassEquipmentMarks.Value)
            {
                return null;
            }

            List<string> lines = new List<string>();

            string name = item.m_shared.m_name;
            // Tagged custom items skip this line because Decorate already put their tag into the
            // description.
            PlayerClass[] classes = !string.IsNullOrEmpty(name) && ModItems.ContainsKey(name) ? new PlayerClass[0] : ClassesFor(item);

            if (classes.Length > 0)
            {
                IEnumerable<string> names = classes.Select(cls => "<color=#" + ColorUtility.ToHtmlStringRGB(ColorOf(cls)) + ">" + Loc.ClassName(cls) + "</color>");
                // With Mage and Druid matching a staff, the line reads like "Way of the Gods -
                // Mage / Druid catalyst", each name in its class colour.
                lines.Add(Loc.F("ui.item.classline", "Way of the Gods - {0} {1}", string.Join(" / ", names.ToArray()), KindOf(item)));
            }

            string affinity = AffinityLine(player, item);

            if (!string.IsNullOrEmpty(affinity))
            {
                lines.Add(affinity);
            }

            // Returns null rather than an empty string when there is nothing to add, so the
            // postfix appends nothing.
            return lines.Count > 0 ? string.Join("\n", lines.ToArray()) : null;
        }

        private static string AffinityLine(Player player, ItemDrop.ItemData item)
        {
            // The calling line only appears when equipment restrictions are active in config.
            if (player == null || ClassiPlugin.EquipmentRestrictions == null
                || ClassiPlugin.EquipmentRestrictions.Value == EquipmentRestrictionMode.Off)
            {
                return null;
            }

            PlayerClass cls = ClassSystem.GetClass(player);

            // Players with no class, and items that are not combat gear, get no calling line.
            if (cls == PlayerClass.None || !IsCombatGear(item))
            {
                return null;
            }

            // Gear that fits the player's calling is named in the player's own class colour.
            if (MagicProgression.ItemFitsCalling(player, item))
            {
                string color = ColorUtility.ToHtmlStringRGB(ColorOf(cls));
                return "<color=#" + color + ">" + Loc.F("ui.item.channels", "Channels your {0} abilities", CallingName(player, cls)) + "</color>";
            }

            // Otherwise the requirement text from MagicProgression is shown in a muted red; an
            // empty requirement shows no line at all.
            string blocked = MagicProgression.CallingRequirement(player);
            return string.IsNullOrEmpty(blocked) ? null : "<color=#c07a70>" + Loc.F("ui.item.tocast", "{0} to cast", blocked) + "</color>";
        }

        private static string CallingName(Player player, PlayerClass cls)
        {
            // With a branch chosen, this produces "<class> - <branch name>"; without one, the
            // class name alone.
            BranchDef branch = BranchSystem.CurrentBranch(player);
            return branch != null ? Loc.ClassName(cls) + " - " + branch.Name : Loc.ClassName(cls);
        }

        private static string KindOf(ItemDrop.ItemData item)
        {
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Bow: return Loc.T("ui.item.kind.ranged", "ranged weapon");
                case ItemDrop.ItemData.ItemType.Shield: return Loc.T("ui.item.kind.shield", "shield");
            }

            // Weapons that train elemental or blood magic are called catalysts; all others are
            // plain weapons.
            return item.m_shared.m_skillType == Skills.SkillType.ElementalMagic || item.m_shared.m_skillType == Skills.SkillType.BloodMagic ? Loc.T("ui.item.kind.catalyst", "catalyst") : Loc.T("ui.item.kind.weapon", "weapon");
        }

        /// <summary>
        /// Only bows, one- and two-handed weapons and shields count; every other item type returns
        /// false.
        /// </summary>
        private static bool IsCombatGear(ItemDrop.ItemData item)
        {
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Shield:
                    return true;
            }

            return false;
        }

        // ---------------------------------------------------------------
        // Icon rebuilding
        //
        // Vanilla sprites live in atlases and cannot be recolored in place.
        // Each distinct source sprite is rebuilt once as its own texture and
        // presented in place of the original.
        // ---------------------------------------------------------------

        private static readonly HashSet<Sprite> Marked = new HashSet<Sprite>();

        private static bool RebuildIcons(ItemDrop.ItemData.SharedData shared, Color? tint, PlayerClass[] classes)
        {
            // Items without icons report no change.
            if (shared.m_icons == null || shared.m_icons.Length == 0)
            {
                return false;
            }

            Sprite[] icons = new Sprite[shared.m_icons.Length];
            bool any = false;

            for (int i = 0; i < shared.m_icons.Length; i++)
            {
                Sprite source = shared.m_icons[i];
                icons[i] = source;

                // Skips sprites that already carry a strip, so running twice never stamps an icon
                // twice.
                if (source == null || Marked.Contains(source))
                {
                    continue;
                }

                Sprite rebuilt = Rebuild(source, tint, classes);

                if (rebuilt == null)
                {
                    continue;
                }

                // Only class-stamped sprites are remembered; tint-only rebuilds stay replaceable.
                if (classes != null && classes.Length > 0)
                {
                    Marked.Add(rebuilt);
                }

                icons[i] = rebuilt;
                any = true;
            }

            // The icon array is swapped only when at least one sprite changed.
            if (any)
            {
                shared.m_icons = icons;
            }

            return any;
        }

        private static Sprite Rebuild(Sprite source, Color? tint, PlayerClass[] classes)
        {
            // Rotated packed sprites are refused, because the copy below assumes an upright
            // rectangle inside the texture.
            if (source == null || source.texture == null || (source.packed && source.packingRotation != SpritePackingRotation.None))
            {
                return null;
            }

            Texture2D texture = source.texture;
            Rect rect = source.textureRect;
            int width = Mathf.RoundToInt(rect.width);
            int height = Mathf.RoundToInt(rect.height);

            if (width <= 0 || height <= 0)
            {
                return null;
            }

            RenderTexture temporary = null;
            RenderTexture previous = RenderTexture.active;

            try
            {
                // Maps the sprite rectangle into normalized texture space: a 1024-wide texture
                // with a sprite at x 256, width 128 gives offset 0.25 and scale 0.125.
                Vector2 scale = new Vector2(rect.width / texture.width, rect.height / texture.height);
                Vector2 offset = new Vector2(rect.x / texture.width, rect.y / texture.height);

                // The temporary target uses Linear read and write, so no sRGB conversion is
                // applied while copying.
                temporary = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
                Graphics.Blit(texture, temporary, scale, offset);
                RenderTexture.active = temporary;

                Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
                result.name = texture.name + "_wotg";
                result.filterMode = texture.filterMode;
                result.wrapMode = TextureWrapMode.Clamp;
                // ReadPixels reads from RenderTexture.active, which is why the temporary was made
                // active first.
                result.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);

                Color[] pixels = result.GetPixels();

                if (tint.HasValue)
                {
                    Colorize(pixels, tint.Value);
                }

                if (classes != null && classes.Length > 0)
                {
                    Stamp(pixels, width, height, classes);
                }

                result.SetPixels(pixels);
                // Uploads the edited pixels without updating mipmaps, leaving the texture
                // readable.
                result.Apply(false, false);

                // The new sprite covers the whole new texture, pivots at its centre and keeps the
                // source's pixels-per-unit so it draws at the same size.
                return Sprite.Create(result, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), source.pixelsPerUnit);
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("Could not rebuild item icon: " + ex.Message);
                return null;
            }
            finally
            {
                // Restores the previous active target and releases the temporary even when the
                // copy fails.
                RenderTexture.active = previous;

                if (temporary != null)
                {
                    RenderTexture.ReleaseTemporary(temporary);
                }
            }
        }

        private static void Colorize(Color[] pixels, Color tint)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                Color pixel = pixels[i];

                // Fully or nearly transparent pixels are left untouched, so the icon outline keeps
                // its shape.
                if (pixel.a <= 0.01f)
                {
                    continue;
                }

                // Standard Rec. 601 luma weights; shade then runs from 0.25 for black up to 1.1
                // for white, so a white pixel with tint red 0.45 becomes 0.495.
                float luminance = 0.299f * pixel.r + 0.587f * pixel.g + 0.114f * pixel.b;
                float shade = 0.25f + 0.85f * luminance;

                pixels[i] = new Color(
                    Mathf.Clamp01(tint.r * shade),
                    Mathf.Clamp01(tint.g * shade),
                    Mathf.Clamp01(tint.b * shade),
                    pixel.a);
            }
        }

        // A narrow strip on the icon's left edge, in each affinity class's
        // colour, so the class reads at a glance without resizing the
        // thumbnail. Dual gear gets two or three stacked segments.
        private static void Stamp(Color[] pixels, int width, int height, PlayerClass[] classes)
        {
            // At most three segments are drawn; a fourth matching class and beyond does not appear
            // in the strip.
            int parts = Mathf.Min(classes.Length, 3);
            // A 128-wide icon gives round(10.24) = 10 stripe columns, and never fewer than 3.
            int right = Mathf.Max(3, Mathf.RoundToInt(width * 0.08f));
            Color frame = new Color(0.04f, 0.05f, 0.06f, 1f);

            for (int row = 0; row < height; row++)
            {
                // GetPixels rows start at the bottom, and indexing from the end puts the first
                // class at the top: at height 128 with two classes, rows 64 to 127 take classes[0]
                // and rows 0 to 63 take classes[1].
                int band = Mathf.Clamp(row * parts / Mathf.Max(1, height), 0, parts - 1);
                Color stripe = ColorOf(classes[parts - 1 - band]);

                for (int column = 0; column < right && column < width; column++)
                {
                    // The dark frame covers the stripe's innermost column and the top and bottom
                    // rows, but not column 0 on the outer edge.
                    bool edge = column == right - 1 || row == 0 || row == height - 1;
                    // Stripe pixels are forced opaque, so the strip shows even where the icon is
                    // transparent.
                    pixels[row * width + column] = edge ? frame : new Color(stripe.r, stripe.g, stripe.b, 1f);
                }
            }
        }
    }
}
