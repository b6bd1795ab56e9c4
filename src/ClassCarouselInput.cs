/*
 * Turns mouse-wheel scrolls and horizontal drags on this element into single carousel steps via
 * ClassGUI.MoveCarousel: scrolling up or dragging right steps back (-1), the opposite steps
 * forward.
 */
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObleDor
{
    internal sealed class ClassCarouselInput : MonoBehaviour, IScrollHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private Vector2 _dragStart;

        public void OnScroll(PointerEventData eventData)
        {
            // Near-zero wheel deltas are ignored, so no step happens.
            if (Mathf.Abs(eventData.scrollDelta.y) < 0.01f) return;
            ClassGUI.MoveCarousel(eventData.scrollDelta.y > 0f ? -1 : 1);
        }

        public void OnBeginDrag(PointerEventData eventData) { _dragStart = eventData.position; }

        public void OnDrag(PointerEventData eventData) { }

        public void OnEndDrag(PointerEventData eventData)
        {
            float dx = eventData.position.x - _dragStart.x;
            // Only net horizontal travel counts: a 40-pixel swipe does nothing, while dx = -80
            // steps forward (+1).
            if (Mathf.Abs(dx) >= 55f) ClassGUI.MoveCarousel(dx > 0f ? -1 : 1);
        }
    }
}
