// Stand-in for the Unity engine's uGUI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): RectTransform, Text, Image, Button with a working onClick, and the event system's selection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>The pivot's place in the parent: the anchors' reference point in the parent's rect, plus anchoredPosition.</summary>
        public override Vector3 localPosition
        {
            get { Vector2 p = AnchorPoint() + anchoredPosition; return new Vector3(p.x, p.y, base.localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y) - AnchorPoint(); base.localPosition = new Vector3(0f, 0f, value.z); }
        }
        Vector2 AnchorPoint()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return new Vector2(r.x + anchor.x * r.width, r.y + anchor.y * r.height);
        }
        public Vector2 offsetMin { get => anchoredPosition - Vector2.Scale(sizeDelta, pivot); set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); } }
        public Vector2 offsetMax { get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); } }
        /// <summary>The size: the anchors' span of the parent's rect plus sizeDelta (a root spans the screen).</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
                Vector2 size = Vector2.Scale(anchorMax - anchorMin, parentSize) + sizeDelta;
                return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
            }
        }
    }

}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => _listeners.Add(a);
        public void RemoveListener(UnityAction a) => _listeners.Remove(a);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
    }

}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public Vector2 position;
        public Vector2 delta;
        public Vector2 scrollDelta;
        public InputButton button;
    }
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData e); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData e); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData e); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData e); }

    public class EventSystem : UIBehaviour
    {
        static EventSystem _current;
        /// <summary>
        /// EventSystem.current creates an EventSystem GameObject on first read when none is set, so
        /// it is never null here, unlike Unity, where it is null until an EventSystem is active.
        /// </summary>
        public static EventSystem current { get { if (_current == null) _current = new GameObject("EventSystem").AddComponent<EventSystem>(); return _current; } set => _current = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// This stub only stores the selection, unlike Unity, which also sends deselect and select
        /// events to the previous and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject go) { currentSelectedGameObject = go; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
    }

    public class Font : Object { public Font() { } public Font(string name) { this.name = name; } }
    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        /// <summary>
        /// Highlighted, pressed and selected are plain white and disabled is opaque gray here,
        /// where Unity's default block tints them grey and makes disabled partly transparent.
        /// </summary>
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, disabledColor = Color.gray, colorMultiplier = 1, fadeDuration = 0.1f };
    }
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        /// <summary>
        /// A new Selectable's navigation defaults to mode None here, where Unity's Selectable
        /// starts with Automatic.
        /// </summary>
        public Navigation navigation { get; set; }
        public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = Color.black;
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
        public bool useGraphicAlpha { get; set; } = true;
    }
    public class Outline : Shadow { }
    public class RectMask2D : UIBehaviour { }
}
