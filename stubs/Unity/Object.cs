// Stand-in for UnityEngine's Object, GameObject and components (Component, Behaviour, MonoBehaviour,
// Transform, RectTransform): a hierarchy held in memory; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        static int _lastId;
        int _id = System.Threading.Interlocked.Increment(ref _lastId);
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public int GetInstanceID() => _id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => _id;

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        // Immediate, where Unity waits for the end of the frame.
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }

        internal virtual void DestroyNow() => destroyed = true;

        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object to instantiate is null.");
            if (original is Component c) return (T)(Object)Clone(c.gameObject).GetComponent(c.GetType());
            if (original is GameObject go) return (T)(Object)Clone(go);
            var copy = (T)original.MemberwiseClone();
            copy._id = new Object()._id;
            copy.name += "(Clone)";
            return copy;
        }

        // A new instance of each component type, so each clone's Awake runs.
        static GameObject Clone(GameObject source)
        {
            var types = source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            // Only the root is copied: children are left out and each component is a fresh
            // instance with default field values, where Unity's Instantiate copies the whole
            // hierarchy and the components' serialized values.
            var clone = new GameObject(source.name + "(Clone)", types) { layer = source.layer };
            foreach (var c in source.GetComponents<Component>())
                if (!(c is Transform)) clone.AddComponent(c.GetType());
            clone.SetActive(source.activeSelf);
            return clone;
        }

        // Calls a Unity message such as Awake or OnDestroy, public or private.
        internal static void CallMessage(object target, string method)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, flags, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> _components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            _components.Add(transform);
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy
            => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes and no OnEnable or OnDisable is sent, unlike Unity, which sends
        /// those messages to the MonoBehaviours whose active state in the hierarchy changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            // Awake runs at once even on an inactive GameObject and OnEnable never follows, where
            // Unity holds Awake back until the object is first activated.
            if (component is MonoBehaviour) CallMessage(component, "Awake");
            return component;
        }

        public Component GetComponent(Type type) => _components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in _components) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            found.AddRange(t.gameObject.GetComponents<T>());
            for (int i = 0; i < t.childCount; i++)
                if (includeInactive || t.GetChild(i).gameObject.activeSelf)
                    Collect(t.GetChild(i), includeInactive, found);
        }

        internal void Remove(Component component) => _components.Remove(component);

        internal override void DestroyNow()
        {
            destroyed = true;
            while (transform.childCount > 0) Destroy(transform.GetChild(transform.childCount - 1).gameObject);
            foreach (var c in _components.ToArray()) if (!(c is Transform)) Destroy(c);
            transform.SetParent(null, false);
            transform.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (this is Transform) return; // as in Unity, only its GameObject can go
            destroyed = true;
            if (this is MonoBehaviour) CallMessage(this, "OnDestroy");
            gameObject.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        readonly List<Transform> _children = new List<Transform>();

        internal Transform() { }

        public Transform parent { get; private set; }
        public int childCount => _children.Count;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// worldPositionStays is ignored and no local value changes, where Unity, given true,
        /// adjusts the local position, rotation and scale to keep the world ones.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?._children.Remove(this);
            this.parent = parent;
            parent?._children.Add(this);
        }

        public Transform GetChild(int index) => _children[index];
        /// <summary>
        /// Only direct children are matched, by exact name, unlike Unity's Find, which also takes a
        /// path such as "a/b" to reach deeper descendants.
        /// </summary>
        public Transform Find(string name) => _children.Find(c => c.name == name);
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // Nothing is laid out: the corners come from the rect's own values, in screen pixels.
        public void GetWorldCorners(Vector3[] corners)
        {
            float w = sizeDelta.x * localScale.x, h = sizeDelta.y * localScale.y;
            float x = anchoredPosition.x - pivot.x * w, y = anchoredPosition.y - pivot.y * h;
            corners[0] = new Vector3(x, y, 0f);
            corners[1] = new Vector3(x, y + h, 0f);
            corners[2] = new Vector3(x + w, y + h, 0f);
            corners[3] = new Vector3(x + w, y, 0f);
        }
    }
}
