// Stand-in for Unity's events and event system (UnityEngine.Events, UnityEngine.EventSystems):
// listeners, the pointer handler interfaces, the selection, and the pointer input module that
// hands the host's mouse actions to the handlers.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
        public Vector2 delta;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        private GameObject selected;

        public GameObject currentSelectedGameObject { get { return selected; } }

        void Awake() { current = this; }

        /// <summary>
        /// Only the old control's Selectable gets OnDeselect. Unity also sends a select event to
        /// the newly selected object, which this stub never does.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            GameObject old = this.selected;
            if (old == selected) return;
            this.selected = selected;
            Selectable s = old != null ? old.GetComponent<Selectable>() : null;
            if (s != null) s.OnDeselect();
        }
    }

    // The pointer input module: the host names the object under the mouse, and each event goes to
    // the nearest object, from it up through its parents, that handles it.
    public static class PointerInput
    {
        public static void Click(GameObject target) { Drag(target, Vector2.zero); }

        // Press, move by delta (a drag when it is not zero), release.
        public static void Drag(GameObject target, Vector2 delta)
        {
            PointerEventData e = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, delta = delta };
            // Pressing on anything but the selected control clears the selection.
            GameObject selectable = Owner<Selectable>(target);
            if (EventSystem.current != null && selectable != EventSystem.current.currentSelectedGameObject)
                EventSystem.current.SetSelectedGameObject(null);
            GameObject clicker = Owner<IPointerClickHandler>(target);
            GameObject press = Owner<IPointerDownHandler>(target) ?? clicker;
            GameObject drag = delta != Vector2.zero ? Owner<IDragHandler>(target) : null;
            foreach (IPointerDownHandler h in Handlers<IPointerDownHandler>(press)) h.OnPointerDown(e);
            foreach (IBeginDragHandler h in Handlers<IBeginDragHandler>(drag)) h.OnBeginDrag(e);
            foreach (IDragHandler h in Handlers<IDragHandler>(drag)) h.OnDrag(e);
            // The release clicks what was pressed, unless another object took the drag.
            if (press == clicker && (drag == null || drag == press))
                foreach (IPointerClickHandler h in Handlers<IPointerClickHandler>(clicker)) h.OnPointerClick(e);
            foreach (IEndDragHandler h in Handlers<IEndDragHandler>(drag)) h.OnEndDrag(e);
        }

        public static void Enter(GameObject target)
        {
            PointerEventData e = new PointerEventData(EventSystem.current);
            for (Transform t = target.transform; t != null; t = t.parent)
                foreach (IPointerEnterHandler h in Handlers<IPointerEnterHandler>(t.gameObject)) h.OnPointerEnter(e);
        }

        public static void Exit(GameObject target)
        {
            PointerEventData e = new PointerEventData(EventSystem.current);
            for (Transform t = target.transform; t != null; t = t.parent)
                foreach (IPointerExitHandler h in Handlers<IPointerExitHandler>(t.gameObject)) h.OnPointerExit(e);
        }

        public static GameObject Owner<T>(GameObject target)
        {
            for (Transform t = target.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        private static List<T> Handlers<T>(GameObject go)
        {
            List<T> found = new List<T>();
            if (go != null)
                foreach (Component c in go.components)
                    if (c is T && (!(c is Behaviour) || ((Behaviour)c).enabled)) found.Add((T)(object)c);
            return found;
        }
    }
}
