/*
 * Draws a one-shot ring that grows outward with a matching point light, both fading over a set
 * lifetime, and then destroys its own GameObject. Initialize adds the LineRenderer and Light and
 * draws the first frame. After that, Update passes Draw a normalised time each frame until that
 * time reaches 1.
 */
using UnityEngine;
namespace ObleDor
{
    // Purely client-side visual. The ring is generated from line segments and a material
    // rather than copied from another prefab.
    internal sealed class AscensionWaveVisual : MonoBehaviour
    {
        private const int Segments = 96;
        private LineRenderer _line;
        private Light _light;
        private Color _color;
        private float _startRadius;
        private float _endRadius;
        private float _lifetime;
        private float _born;

        public void Initialize(Color color, float startRadius, float endRadius, float lifetime)
        {
            _color = color;
            _startRadius = startRadius;
            _endRadius = endRadius;
            _lifetime = lifetime;
            _born = Time.time;

            _line = gameObject.AddComponent<LineRenderer>();
            // Local-space points keep the ring centred on this object and moving with it.
            _line.useWorldSpace = false;
            _line.loop = true;
            _line.positionCount = Segments;
            _line.numCornerVertices = 2;
            _line.numCapVertices = 2;
            _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _line.receiveShadows = false;

            // Sprites/Default is the closest widely available vertex-colour-capable fallback.
            Shader shader = Shader.Find("Sprites/Default");
            if (shader != null) _line.material = new Material(shader);

            _light = gameObject.AddComponent<Light>();
            _light.type = LightType.Point;
            _light.color = color;
            _light.range = Mathf.Max(8f, endRadius);
            _light.shadows = LightShadows.None;

            Draw(0f);
        }

        private void Update()
        {
            // t runs from 0 to 1 across the lifetime, and the 0.01 floor avoids dividing by zero;
            // for example, a lifetime of 0.5 with 0.25 s elapsed gives t of 0.5.
            float t = Mathf.Clamp01((Time.time - _born) / Mathf.Max(0.01f, _lifetime));
            Draw(t);
            // Draw runs first, so the last frame at t of 1 is fully transparent before the object
            // is removed.
            if (t >= 1f) Object.Destroy(gameObject);
        }

        private void Draw(float t)
        {
            if (_line == null) return;
            // SmoothStep eases the growth, so going from 1 to 9 at t of 0.5 gives a radius of 5,
            // while alpha falls linearly with t.
            float radius = Mathf.Lerp(_startRadius, _endRadius, Mathf.SmoothStep(0f, 1f, t));
            float alpha = (1f - t) * _color.a;
            Color c = new Color(_color.r, _color.g, _color.b, alpha);
            _line.startColor = c;
            _line.endColor = c;
            _line.startWidth = Mathf.Lerp(0.34f, 0.05f, t);
            _line.endWidth = _line.startWidth;
            for (int i = 0; i < Segments; i++)
            {
                float angle = i * Mathf.PI * 2f / Segments;
                _line.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius));
            }
            // The light fades from 1.8 to zero in step with the ring's alpha.
            if (_light != null) _light.intensity = (1f - t) * 1.8f;
        }
    }
}
