// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform. Instantiate copies as Unity's serializer does: public
// and [SerializeField] fields, with references into the copied hierarchy pointing at the copies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        /// <summary>As in Unity, a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives the bare name, where Unity appends the type in parentheses, as in name (Type).
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, true);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var go = original is Component c ? c.gameObject : original as GameObject;
            GameObject root = go?.Clone(map);
            if (go == null) map[original] = (Object)Activator.CreateInstance(original.GetType(), true);
            foreach (var pair in map) CopyFields(pair.Key, pair.Value, map);
            (root ?? map[original]).name = original.name + "(Clone)";
            if (root != null)
            {
                if (worldPositionStays)
                {
                    root.transform.localPosition = go.transform.position;
                    root.transform.localRotation = go.transform.rotation;
                    root.transform.localScale = go.transform.lossyScale;
                }
                root.transform.SetParent(parent, worldPositionStays);
            }
            return (T)map[original];
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            to.name = from.name;
            for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
            // Only arrays are copied element by element; a List or other serialised class in a
            // field keeps pointing at the original's object, whereas Unity's serializer gives the
            // copy its own.
            if (!(value is Array a)) return value;
            var array = (Array)a.Clone();
            for (int i = 0; i < array.Length; i++) array.SetValue(Remap(a.GetValue(i), map), i);
            return array;
        }

        /// <summary>Takes effect at once; OnDestroy runs on each MonoBehaviour that goes.</summary>
        public static void Destroy(Object obj)
        {
            // Unity defers destruction to the end of the frame and refuses to destroy a Transform
            // with an error; here a Transform stays on its GameObject but is still marked
            // destroyed, so it then equals null.
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c && !(c is Transform)) c.gameObject.RemoveComponent(c);
            obj.destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        [SerializeField] private bool active = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, true) { }
        private GameObject(string name, bool withTransform)
        {
            this.name = name;
            all.Add(this);
            if (withTransform) AddComponent<Transform>();
        }

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only flips the flag: no OnEnable or OnDisable runs, as it would in Unity.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                // A RectTransform takes the place of the Transform.
                if (transform is null) components.Add(t);
                else { t.TakePlaceOf(transform); components[components.IndexOf(transform)] = t; }
                transform = t;
            }
            else components.Add(c);
            c.OnAdd();
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T found) return found;
            return default;
        }

        /// <summary>Self first, then the children depth first, inactive ones too.</summary>
        public T GetComponentInChildren<T>()
        {
            // Unity's one-argument GetComponentInChildren skips inactive GameObjects; this one
            // does not.
            var found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.children.Count; i++)
                found = transform.children[i].gameObject.GetComponentInChildren<T>();
            return found;
        }

        /// <summary>Calls the method, private ones too, on every MonoBehaviour here and in the children.</summary>
        public void BroadcastMessage(string methodName)
        {
            foreach (var c in components.ToArray()) (c as MonoBehaviour)?.Call(methodName);
            foreach (var child in transform.children.ToArray()) child.gameObject.BroadcastMessage(methodName);
        }

        internal GameObject Clone(Dictionary<Object, Object> map)
        {
            var go = new GameObject(name, false);
            map[this] = go;
            foreach (var c in components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = copy;
                go.Attach(copy);
            }
            foreach (var child in transform.children) child.gameObject.Clone(map).transform.SetParent(go.transform, false);
            return go;
        }

        internal void RemoveComponent(Component c)
        {
            components.Remove(c);
            c.destroyed = true;
            c.OnRemove();
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            transform.SetParent(null, false);
            foreach (var c in components.ToArray()) RemoveComponent(c);
            all.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        /// <summary>
        /// A component keeps its own name, null after AddComponent, while in Unity a component's
        /// name is its GameObject's name.
        /// </summary>
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        internal virtual void OnAdd() { }
        internal virtual void OnRemove() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: setting it runs no OnEnable or OnDisable, unlike Unity's property.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, started;

        internal override void OnAdd() => PlayerLoop.behaviours.Add(this);
        internal override void OnRemove()
        {
            PlayerLoop.behaviours.Remove(this);
            if (awoken) Call("OnDestroy");
        }

        /// <summary>Calls a method without parameters by name; an exception in it is logged, as Unity does.</summary>
        internal void Call(string name)
        {
            var key = (GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            try { m?.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        [field: SerializeField] public Vector3 localPosition { get; set; }
        [field: SerializeField] public Quaternion localRotation { get; set; } = Quaternion.identity;
        [field: SerializeField] public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent is null ? value : Divide(Quaternion.Inverse(parent.rotation) * (value - parent.position), parent.lossyScale);
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            var rot = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            localScale = newParent is null ? scale : Divide(scale, newParent.lossyScale);
        }

        internal void TakePlaceOf(Transform old)
        {
            parent = old.parent;
            if (parent != null) parent.children[parent.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var child in children) child.parent = this;
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
        }

        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition, sizeDelta;
    }
}
