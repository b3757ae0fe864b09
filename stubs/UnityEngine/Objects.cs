// Stand-in for the Unity engine's object model (UnityEngine): GameObjects in a parent/child tree,
// each with a RectTransform, components with Awake on AddComponent, and a frame step that runs
// Update on every active behaviour. Not the engine: nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// The body is empty: Unity keeps the object alive across scene loads, while here nothing
        /// happens.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // Destroying an object takes it, with its children, out of the scene.
        public static void Destroy(Object obj)
        {
            // Unity defers destruction to the end of the frame and also destroys a component
            // passed to it. This stub only takes a GameObject out of its sibling list, at once,
            // and ignores anything else.
            GameObject go = obj as GameObject;
            if (go != null) go.transform.Siblings.Remove(go.transform);
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Transform t in Transform.Roots) found.AddRange(t.gameObject.GetComponentsInChildren<T>(false));
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object here gets a RectTransform, where Unity's constructor gives a plain
            // Transform.
            RectTransform t = new RectTransform();
            t.gameObject = this;
            this.components.Add(t);
            Transform.Roots.Add(t);
            foreach (Type c in components) if (GetComponent(c) == null) AddComponent(c);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only a flag is set; unlike Unity, no OnEnable or OnDisable runs.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Unity also runs OnEnable after Awake and Start before the first Update. This stub
            // runs only Awake, and Step only Update.
            Frame.Call(c, "Awake");
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeSelf) return;
            foreach (Component c in go.components) if (c is T) found.Add((T)(object)c);
            for (int i = 0; i < go.transform.childCount; i++) Collect(go.transform.GetChild(i).gameObject, includeInactive, found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        private bool on = true;
        public bool enabled { get { return on; } set { on = value; } }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal static readonly List<Transform> Roots = new List<Transform>();
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localScale = Vector3.one;

        internal List<Transform> Siblings { get { return parentTransform != null ? parentTransform.children : Roots; } }
        public Transform parent { get { return parentTransform; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>
        /// worldPositionStays is ignored here. In Unity, true keeps the world position by changing
        /// the local one.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Siblings.Remove(this);
            parentTransform = parent;
            Siblings.Add(this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform) if (t == parent) return true;
            return false;
        }

        public void SetAsLastSibling()
        {
            List<Transform> list = Siblings;
            list.Remove(this);
            list.Add(this);
        }
    }

    // Offsets and rect are derived from anchors, pivot, sizeDelta and anchoredPosition as the
    // engine derives them; a root canvas covers the screen at its scale factor.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                Canvas canvas = p == null ? GetComponent<Canvas>() : null;
                Vector2 size = canvas != null ? new Vector2(Screen.width, Screen.height) / canvas.scaleFactor
                    : Vector2.Scale(p != null ? p.rect.size : Vector2.zero, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    // The host's frame step, the part of the engine's player loop that the plug-in meets.
    public static class Frame
    {
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        public static void Step(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            Input.EndFrame();
        }

        internal static void Call(Component c, string method)
        {
            MethodInfo m;
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(c.GetType(), method);
            if (!methods.TryGetValue(key, out m))
                methods[key] = m = key.Key.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) return;
            // An exception in a behaviour is logged and the frame goes on, as in the engine.
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }
    }
}
