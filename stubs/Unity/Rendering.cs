// Stand-in for the Unity engine's rendering, physics and animation types: renderers, materials, shaders, lights, textures, colliders and animators as plain data; Physics has no colliders, so raycasts miss.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Plain data stands in for Unity's rendering, texture, animation and physics types, so most
    /// calls only store or return values and nothing reaches a GPU or a physics world.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, Transparent = 3000, Overlay = 4000 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Shader : Object
    {
        /// <summary>
        /// This stub always returns a new shader with the given name, unlike Unity, which returns
        /// null when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = (int)RenderQueue.Geometry;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; foreach (var kv in source._props) _props[kv.Key] = kv.Value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        /// <summary>
        /// This is true only for "_Color" and for properties already set on this material; Unity
        /// answers from the properties the shader declares.
        /// </summary>
        public bool HasProperty(string p) => _props.ContainsKey(p) || p == "_Color";
        public void SetColor(string p, Color c) => _props[p] = c;
        public Color GetColor(string p) => _props.TryGetValue(p, out object v) && v is Color c ? c : Color.white;
        public void SetFloat(string p, float v) => _props[p] = v;
        public float GetFloat(string p) => _props.TryGetValue(p, out object v) && v is float f ? f : 0f;
        public void SetInt(string p, int v) => _props[p] = (float)v;
        public void EnableKeyword(string k) => _props["kw:" + k] = true;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        internal Color[] _pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; _pixels = new Color[Math.Max(0, width * height)];
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
        /// <summary>
        /// Out-of-range coordinates give Color.clear in this stub, unlike Unity, which clamps or
        /// repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? _pixels[y * width + x] : Color.clear;
        public void SetPixels(Color[] colors) { Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length)); }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public Color[] GetPixels(int x, int y, int w, int h)
        {
            Color[] r = new Color[w * h];
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j);
            return r;
        }
        /// <summary>
        /// This does nothing here; Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>Copies from the active render texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < rt.width && sy < rt.height) SetPixel(destX + x, destY + y, rt._pixels[sy * rt.width + sx]);
                }
        }
        public bool Reinitialize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; return true; }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public class RenderTexture : Texture
    {
        internal Color[] _pixels;
        public RenderTexture(int w, int h, int depth) { width = w; height = h; _pixels = new Color[w * h]; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// This stub builds a new render texture on every call, with no pooling, and ignores the
        /// depth, format and read/write arguments; ReleaseTemporary below does nothing.
        /// </summary>
        public static RenderTexture GetTemporary(int w, int h, int depth = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite rw = RenderTextureReadWrite.Default) => new RenderTexture(w, h, depth);
        public static void ReleaseTemporary(RenderTexture t) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);
        /// <summary>Samples the source's region (offset, scale in UV) into the whole destination, nearest pixel.</summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            Texture2D src = source as Texture2D;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    float u = offset.x + (x + 0.5f) / dest.width * scale.x, v = offset.y + (y + 0.5f) / dest.height * scale.y;
                    // Only a Texture2D source is sampled here, and any other texture fills the
                    // destination with Color.clear; Unity blits from any texture.
                    dest._pixels[y * dest.width + x] = src == null ? Color.clear : src.GetPixel((int)(u * src.width), (int)(v * src.height));
                }
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public static class ColorUtility
    {
        static string Hex(float c) => Mathf.RoundToInt(Mathf.Clamp01(c) * 255f).ToString("X2");
        public static string ToHtmlStringRGB(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b);
        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = Color.white;
            if (string.IsNullOrEmpty(s)) return false;
            s = s.TrimStart('#');
            if (s.Length != 6 && s.Length != 8) return false;
            try
            {
                float P(int i) => Convert.ToInt32(s.Substring(i, 2), 16) / 255f;
                color = new Color(P(0), P(2), P(4), s.Length == 8 ? P(6) : 1f);
                return true;
            }
            catch (FormatException) { return false; }
        }
    }

    public enum SpritePackingRotation { None = 0, FlipHorizontal = 1, FlipVertical = 2, Rotate180 = 3, Any = 15 }
    public class Sprite : Object
    {
        public bool packed => false;
        public SpritePackingRotation packingRotation => SpritePackingRotation.None;
        public float pixelsPerUnit { get; private set; } = 100f;
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { Sprite s = Create(texture, rect, pivot); s.pixelsPerUnit = pixelsPerUnit; return s; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } public Mesh mesh { get => sharedMesh; set => sharedMesh = value; } }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get => _materials.FirstOrDefault(); set => _materials = value == null ? new Material[0] : new[] { value }; }
        /// <summary>
        /// This returns the shared material itself; Unity hands each renderer its own copy on first
        /// access.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] materials { get => _materials; set => _materials = value ?? new Material[0]; }
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
    public class LineRenderer : Renderer
    {
        Vector3[] _points = new Vector3[0];
        public int positionCount { get => _points.Length; set => Array.Resize(ref _points, value); }
        public void SetPosition(int i, Vector3 p) => _points[i] = p;
        public Vector3 GetPosition(int i) => _points[i];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
    }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public void Clear() { }
    }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() { }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    /// <summary>Keeps its parameters; a trigger set stays until the next frame's read.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public readonly List<string> Triggers = new List<string>();
        public void SetTrigger(string n) { Triggers.Add(n); _values[n] = true; }
        public void ResetTrigger(string n) { _values.Remove(n); }
        public void SetBool(string n, bool v) => _values[n] = v;
        public bool GetBool(string n) => _values.TryGetValue(n, out object v) && v is bool b && b;
        public void SetFloat(string n, float v) => _values[n] = v;
        public float GetFloat(string n) => _values.TryGetValue(n, out object v) && v is float f ? f : 0f;
        public void Play(string state) { }
        public void Update(float dt) { }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 p) { transform.position = p; }
        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);
        /// <summary>
        /// The Force mode adds f times fixedDeltaTime without dividing by mass, unlike Unity, where
        /// Force and Impulse both divide by mass. Acceleration and every other mode not named here
        /// take that same branch.
        /// </summary>
        public void AddForce(Vector3 f, ForceMode mode) { velocity += mode == ForceMode.VelocityChange || mode == ForceMode.Impulse ? f / (mode == ForceMode.Impulse ? mass : 1f) : f * Time.fixedDeltaTime; }
    }
    public class Joint : Component { }
    public class Collider : Component
    {
        /// <summary>Every collider made, so the world can find the solid ones under a character.</summary>
        internal static readonly List<Collider> Live = new List<Collider>();
        public Collider() { Live.Add(this); }
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }
    public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; }
    public class CapsuleCollider : Collider { public float radius { get; set; } = 0.5f; public float height { get; set; } = 2f; }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit, float maxDistance, int layerMask) { hit = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit, float maxDistance) { hit = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, int layerMask) => false;
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { hit = default; return false; }
        public static Collider[] OverlapSphere(Vector3 p, float r) => new Collider[0];
        public static Collider[] OverlapSphere(Vector3 p, float r, int mask) => new Collider[0];
    }

    public struct LayerMask
    {
        static readonly List<string> Names = new List<string>();
        /// <summary>
        /// An unknown name is given the next free index in this stub, unlike Unity, which returns
        /// -1 for a layer that is not defined.
        /// </summary>
        public static int NameToLayer(string n) { int i = Names.IndexOf(n); if (i < 0) { Names.Add(n); i = Names.Count - 1; } return i; }
        public static int GetMask(params string[] names) { int m = 0; foreach (string n in names) m |= 1 << NameToLayer(n); return m; }
    }

    public static class ImageConversion
    {
        /// <summary>Reads the size from a PNG header or a JPEG frame header; pixels are left blank.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8)
            {
                // JPEG: walk the marker segments to the first start-of-frame (C0..CF but C4, C8, CC).
                for (int i = 2; i + 8 < data.Length && data[i] == 0xFF; i += 2 + ((data[i + 2] << 8) | data[i + 3]))
                {
                    int m = data[i + 1];
                    if (m < 0xC0 || m > 0xCF || m == 0xC4 || m == 0xC8 || m == 0xCC) continue;
                    tex.Reinitialize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                    return true;
                }
                return false;
            }
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            tex.Reinitialize(w, h);
            return true;
        }
    }
}
