using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// The Temple of Classes: a hammer piece cloned from guard_stone, decorated with vanilla parts (stone floor,
    /// altar block, Odin statue, stone pillars, braziers) and lit by an amber spot light.
    /// Interacting opens the class GUI.
    /// </summary>
    public static class Temple
    {
        public const string PieceName = "piece_cdv_tempio";
        private static Piece _piece;

        public static string DisplayName()
        {
            return Loc.T("piece.temple.name", "Temple of Classes");
        }

        private static string DisplayDescription()
        {
            return Loc.T("piece.temple.desc", "A sacred altar where you choose your path and offer sacrifices to the gods.");
        }

        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += CreatePiece;
        }

        public static void RefreshLocalization()
        {
            // _piece stays null until CreatePiece has run, so a language change before the prefabs
            // exist has nothing to update.
            if (_piece == null)
            {
                return;
            }

            _piece.m_name = DisplayName();
            _piece.m_description = DisplayDescription();
        }

        private static void CreatePiece()
        {
            PieceConfig config = new PieceConfig();
            config.Name = DisplayName();
            config.Description = DisplayDescription();
            config.PieceTable = PieceTables.Hammer;
            config.Category = PieceCategories.Misc;
            config.Requirements = new[]
            {
                new RequirementConfig("Wood", 20, 0, true),
                new RequirementConfig("Stone", 20, 0, true)
            };

            // The piece is cloned from guard_stone, so it keeps the base components that the later
            // steps strip or reuse.
            CustomPiece custom = new CustomPiece(PieceName, "guard_stone", config);
            GameObject prefab = custom.PiecePrefab;
            _piece = custom.Piece;

            PrivateArea pa = prefab.GetComponent<PrivateArea>();
            if (pa != null)
            {
                // This removes the ward behaviour inherited from guard_stone. The cloned piece
                // only keeps the guard_stone model, the piece data and the network view.
                Object.DestroyImmediate(pa);
            }

            // Remove the area circle projectors and hide their objects.
            foreach (CircleProjector projector in prefab.GetComponentsInChildren<CircleProjector>(true))
            {
                GameObject go = projector.gameObject;
                // The second argument allows the destroy on a prefab asset. The projector's own
                // object is only hidden when it is a child, because hiding the prefab root would
                // disable the whole piece.
                Object.DestroyImmediate(projector, true);
                if (go != prefab)
                {
                    go.SetActive(false);
                }
            }

            Piece piece = prefab.GetComponent<Piece>();
            if (piece != null)
            {
                // This lets the placement ghost clip through terrain and other pieces. The temple
                // footprint is about 4 m square.
                piece.m_clipEverything = true;
            }

            prefab.AddComponent<TempleInteract>();

            BuildTempleVisual(prefab);

            PieceManager.Instance.AddPiece(custom);

            // The handler runs once. Unsubscribing stops a second vanilla-prefab event from
            // registering a duplicate piece.
            PrefabManager.OnVanillaPrefabsAvailable -= CreatePiece;
        }

        /// <summary>Decorates the temple with vanilla model parts. Everything is cloned through AddVisual which strips
        /// colliders/joints/snap points/behaviours/rigidbodies.</summary>
        private static void BuildTempleVisual(GameObject prefab)
        {
            GameObject root = new GameObject("cdv_tempio_visual");
            root.transform.SetParent(prefab.transform, false);
            root.transform.localPosition = Vector3.zero;

            // Floor: a 2x2 grid of vanilla stone floors centred on the slab.
            foreach (float sx in new[] { -1f, 1f })
            {
                foreach (float sz in new[] { -1f, 1f })
                {
                    // Each tile sits 1 m off centre on x and z. If the tiles are 2 m wide, they
                    // cover a 4 m square, which matches the 4.05 m floor box in
                    // TempleInteract.Start.
                    AddVisual(root.transform, "stone_floor_2x2", new Vector3(sx, 0.05f, sz), Vector3.zero, Vector3.one);
                }
            }

            // Stone altar block at the back.
            AddVisual(root.transform, "stone_pillar", new Vector3(0f, 0.3f, 0.9f), Vector3.zero, new Vector3(1.3f, 0.3f, 1.3f));

            // Odin statue on the altar, facing the player.
            GameObject odin = AddVisual(root.transform, "odin", new Vector3(0f, 0.9f, 0.9f), new Vector3(0f, 180f, 0f), Vector3.one * 1.2f);
            // Fallback statue if Odin is missing.
            if (odin == null)
            {
                // The statue is only swapped in when AddVisual returned null because "odin" was
                // not found.
                AddVisual(root.transform, "StatueEvil", new Vector3(0f, 0.9f, 0.9f), new Vector3(0f, 180f, 0f), Vector3.one * 1.5f);
            }

            // Two stone pillars flanking Odin.
            AddVisual(root.transform, "stone_pillar", new Vector3(-1.5f, 0.3f, 1.5f), Vector3.zero, new Vector3(1f, 1.30f, 1f));
            // The pillars are stretched to 1.30 on y. Their colliders are the 2.4 m tall boxes in
            // TempleInteract.Start.
            AddVisual(root.transform, "stone_pillar", new Vector3(1.5f, 0.3f, 1.5f), Vector3.zero, new Vector3(1f, 1.30f, 1f));

            // Four braziers, fully activated and grounded so their lowest point sits at 0.55 m.
            Vector3[] braziers =
            {
                new Vector3(-1.5f, 0f, -1.5f), new Vector3(1.5f, 0f, -1.5f),
                new Vector3(-0.9f, 0f, 0.9f), new Vector3(0.9f, 0f, 0.9f)
            };
            foreach (Vector3 bp in braziers)
            {
                // The last argument is activateAll = true. It switches on children that start
                // inactive in the vanilla prefab, such as flame effects, so the braziers look lit.
                GameObject brazier = AddVisual(root.transform, "piece_brazierfloor01", bp, Vector3.zero, Vector3.one, true);
                if (brazier != null)
                {
                    // Grounding uses mesh bounds, so the brazier's own pivot offset does not
                    // matter. The braziers end up resting at 0.55 m, the top of the floor box.
                    GroundVisual(brazier, root.transform, 0.55f);
                }
            }

            // Amber spot light above the altar, no shadows.
            GameObject lightGo = new GameObject("cdv_tempio_light");
            lightGo.transform.SetParent(root.transform, false);
            lightGo.transform.localPosition = new Vector3(0f, 2.0f, 0.5f);
            Light spot = lightGo.AddComponent<Light>();
            spot.type = LightType.Spot;
            spot.color = new Color(1f, 0.72f, 0.45f);
            spot.intensity = 1.3f;
            spot.range = 8f;
            spot.shadows = LightShadows.None;

            // Hide the original guard_stone meshes.
            foreach (MeshRenderer renderer in prefab.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Renderers under the visual root are skipped, so only the inherited guard_stone
                // meshes are hidden.
                if (!renderer.transform.IsChildOf(root.transform))
                {
                    renderer.enabled = false;
                }
            }
        }

        /// <summary>Clones a vanilla prefab by name as a passive decorative visual. Returns null if the prefab is
        /// missing (logged). Behaviours, physics, snap points and colliders are stripped.</summary>
        private static GameObject AddVisual(Transform parent, string prefabName, Vector3 localPos, Vector3 localEuler, Vector3 localScale, bool activateAll = false)
        {
            GameObject original = PrefabManager.Instance.GetPrefab(prefabName);
            if (original == null)
            {
                Jotunn.Logger.LogWarning("Temple: prefab '" + prefabName + "' not found, part skipped");
                return null;
            }

            GameObject go = Object.Instantiate(original, parent);
            go.name = "cdv_" + prefabName;
            go.transform.localPosition = localPos;
            go.transform.localEulerAngles = localEuler;
            go.transform.localScale = localScale;

            StripBehaviours(go);
            StripPhysics(go);
            RemoveSnapPoints(go);

            // Decorative only — drop its colliders (solid boxes are added in TempleInteract.Start).
            foreach (Collider collider in go.GetComponentsInChildren<Collider>(true))
            {
                // The cloned parts have no collision of their own. All solid geometry comes from
                // the boxes added to the piece root.
                Object.DestroyImmediate(collider, true);
            }

            if (activateAll)
            {
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject.SetActive(true);
                }
            }

            return go;
        }

        /// <summary>Moves the child vertically so the lowest corner of its mesh bounds (in templeRoot space)
        /// sits at targetY.</summary>
        private static void GroundVisual(GameObject child, Transform templeRoot, float targetY)
        {
            float lowestY = float.MaxValue;
            foreach (MeshFilter filter in child.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }

                Vector3 min = mesh.bounds.min;
                Vector3 max = mesh.bounds.max;
                for (int i = 0; i < 8; i++)
                {
                    // Bits 0, 1 and 2 of i pick min or max on x, y and z, so i = 0..7 visits all
                    // eight box corners. For example, i = 5 (binary 101) gives (max.x, min.y,
                    // max.z).
                    Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    // The corner goes from mesh-local space to world space and then into
                    // templeRoot space. This way the child's own scale and rotation count, and so
                    // does any parent between them.
                    Vector3 inTemple = templeRoot.InverseTransformPoint(filter.transform.TransformPoint(corner));
                    lowestY = Mathf.Min(lowestY, inTemple.y);
                }
            }

            // lowestY stays at float.MaxValue when no filter has a mesh, and the child is then
            // left where it is. For example, a lowest corner of 0.2 with a target of 0.55 raises
            // the child by 0.35.
            if (lowestY < float.MaxValue)
            {
                child.transform.localPosition += new Vector3(0f, targetY - lowestY, 0f);
            }
        }

        /// <summary>Removes every MonoBehaviour from a cloned visual, repeating for up to four passes until none remain.</summary>
        private static void StripBehaviours(GameObject go)
        {
            for (int pass = 0; pass < 4; pass++)
            {
                // GetComponentsInChildren is called again on each pass, so behaviours that were
                // missed or kept alive by a dependency get another try. The filter drops entries
                // whose script is missing, which compare equal to null.
                List<MonoBehaviour> found = go.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b != null).ToList();
                if (found.Count == 0)
                {
                    return;
                }

                foreach (MonoBehaviour b in found)
                {
                    try
                    {
                        Object.DestroyImmediate(b, true);
                    }
                    catch
                    {
                        // a behaviour already torn down by an earlier destroy in this pass
                    }
                }
            }
        }

        /// <summary>Removes Joints and Rigidbodies from a cloned piece so it can't pull connected pieces when moved/destroyed.</summary>
        private static void StripPhysics(GameObject go)
        {
            foreach (Joint joint in go.GetComponentsInChildren<Joint>(true))
            {
                Object.DestroyImmediate(joint, true);
            }

            foreach (Rigidbody rb in go.GetComponentsInChildren<Rigidbody>(true))
            {
                Object.DestroyImmediate(rb, true);
            }
        }

        /// <summary>Immediately destroys every transform tagged "snappoint" in a cloned piece.</summary>
        private static void RemoveSnapPoints(GameObject go)
        {
            // ToList takes a snapshot before any objects are destroyed. A destroyed parent takes
            // its children with it, so the null check skips those children.
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true).ToList())
            {
                if (t != null && t.CompareTag("snappoint"))
                {
                    Object.DestroyImmediate(t.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Interaction for the temple piece ("piece.temple.use"). Start adds solid box colliders matching the visual
    /// (floor, altar block, pillars, braziers). Interact remembers the temple (HallReturn) and toggles the class GUI.
    /// </summary>
    public class TempleInteract : MonoBehaviour, Interactable, Hoverable
    {
        private void Start()
        {
            ZNetView zn = GetComponent<ZNetView>();
            // Ghosts and placement previews have no valid ZNetView, so they get no solid boxes.
            // This keeps the boxes from getting in the way while placing.
            if (zn == null || !zn.IsValid())
            {
                return;
            }

            // Boxes relative to the temple root: floor slab, back altar block, two pillars, four braziers.
            AddSolidBox(new Vector3(0f, 0.25f, 0f), new Vector3(4.05f, 0.55f, 4.05f));
            AddSolidBox(new Vector3(0f, 0.75f, 0.9f), new Vector3(1.5f, 0.5f, 1.5f));
            AddSolidBox(new Vector3(-1.5f, 1.4f, 1.5f), new Vector3(0.9f, 2.4f, 0.9f));
            AddSolidBox(new Vector3(1.5f, 1.4f, 1.5f), new Vector3(0.9f, 2.4f, 0.9f));
            AddSolidBox(new Vector3(-1.5f, 0.75f, -1.5f), new Vector3(0.5f, 1.0f, 0.5f));
            AddSolidBox(new Vector3(1.5f, 0.75f, -1.5f), new Vector3(0.5f, 1.0f, 0.5f));
            AddSolidBox(new Vector3(-0.9f, 0.75f, 0.9f), new Vector3(0.5f, 1.0f, 0.5f));
            AddSolidBox(new Vector3(0.9f, 0.75f, 0.9f), new Vector3(0.5f, 1.0f, 0.5f));
        }

        private void AddSolidBox(Vector3 center, Vector3 size)
        {
            BoxCollider b = gameObject.AddComponent<BoxCollider>();
            b.center = center;
            b.size = size;
        }

        public string GetHoverText()
        {
            string key = Localization.instance.Localize("$KEY_Use");
            return Temple.DisplayName() + "\n[<color=yellow><b>" + key + "</b></color>] " + Loc.T("piece.temple.use", "Pray");
        }

        public string GetHoverName()
        {
            return Temple.DisplayName();
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Held input, non-player users and remote players are all ignored. The GUI is local,
            // so only the local player can open it.
            if (hold || !(user is Player player) || player != Player.m_localPlayer)
            {
                return false;
            }

            // The temple is remembered before the GUI toggles. This means the return spot is set
            // even when the toggle closes the GUI.
            HallReturn.RememberTemple(player);
            ClassGUI.Toggle();
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }
}
