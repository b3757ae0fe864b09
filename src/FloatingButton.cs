/*
 * Draws the launcher's glow and icon scale each frame and turns left-button pointer events into
 * either a click callback or a move of a target rect. The dragged flag separates the two: a press
 * clears it, a drag start sets it, and a click that arrives after a drag is dropped. Drag deltas
 * are divided by Host.Scale to turn screen pixels into canvas units, and Host then clamps the rect
 * inside the canvas. The button's position is saved when a drag ends, while DragHandle moves the
 * panel the same way but saves nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlanetBookmarks
{
    // The always-visible launcher: a blue/orange glow, click to open the panel,
    // drag to move it anywhere. All input goes through the button's own EventSystem handlers.
    internal class FloatingButton : MonoBehaviour, IPointerDownHandler, IBeginDragHandler,
        IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Action OnClick;
        public Image Glow, Icon;
        public GameObject Tip;
        public RectTransform Target;

        bool dragged, hover;

        void Update()
        {
            if (Glow == null) return;
            bool open = Host.PanelOpen;
            // Glow alpha target: 0.55 while hovered or dragged, 0.35 while the panel is open,
            // otherwise fully transparent.
            float target = hover || dragged ? 0.55f : open ? 0.35f : 0f;
            Color c = open ? Kit.Orange : Kit.Blue;
            // Moves at 3 alpha per second in unscaled time, so a fade from 0 to 0.55 takes about
            // 0.18 s and still runs while game time is paused.
            c.a = Mathf.MoveTowards(Glow.color.a, target, Time.unscaledDeltaTime * 3f);
            Glow.color = c;
            if (Icon != null)
            {
                // The hover pulse grows the icon to 1.08 at 1.5 per second, so it takes about 0.05
                // s to reach full size.
                float s = Mathf.MoveTowards(Icon.rectTransform.localScale.x, hover ? 1.08f : 1f, Time.unscaledDeltaTime * 1.5f);
                Icon.rectTransform.localScale = new Vector3(s, s, 1f);
            }
        }

        public void OnPointerDown(PointerEventData e)
        {
            // Clearing the flag on each press means an earlier drag cannot swallow a later plain
            // click.
            if (e.button == PointerEventData.InputButton.Left) dragged = false;
        }

        public void OnBeginDrag(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left) return;
            // Marks the gesture as a drag so the click EventSystem still raises on release is
            // ignored.
            dragged = true;
            if (Tip != null) Tip.SetActive(false);
        }

        public void OnDrag(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left || Target == null) return;
            // A 20 px pointer move at canvas scale 2 shifts the rect by 10 units.
            Target.anchoredPosition += e.delta / Host.Scale;
            Host.ClampToScreen(Target);
        }

        public void OnEndDrag(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left) return;
            Host.SaveButtonPosition();
        }

        public void OnPointerClick(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left) return;
            // Consumes the drag flag, so only the click that ends this drag is dropped.
            if (dragged) { dragged = false; return; }
            if (OnClick != null) OnClick();
        }

        public void OnPointerEnter(PointerEventData e)
        {
            hover = true;
            if (Tip != null && !dragged) Tip.SetActive(true);
        }

        public void OnPointerExit(PointerEventData e)
        {
            hover = false;
            if (Tip != null) Tip.SetActive(false);
        }
    }

    // A thin strip on the panel's top edge: dragging it moves the whole panel.
    internal class DragHandle : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        public RectTransform Target;

        public void OnBeginDrag(PointerEventData e)
        {
            if (Target != null) Target.SetAsLastSibling(); // bring the panel forward when grabbed
        }

        public void OnDrag(PointerEventData e)
        {
            if (Target == null || e.button != PointerEventData.InputButton.Left) return;
            // Same conversion and clamp as the button.
            Target.anchoredPosition += e.delta / Host.Scale;
            Host.ClampToScreen(Target);
        }
    }
}
