// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour and ScriptableObject:
// identity, "destroyed equals null", the object hierarchy, component lookup, activation and cloning.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null while its C# reference lives on.
    /// </summary>
    public class Object
    {
        [NonSerialized] private string _name;
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : _name; }
            set
            {
                if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value;
                else _name = value;
            }
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // The type appears by its short name here, while Unity writes the full type name, as
            // in "Cube (UnityEngine.GameObject)".
            return name + " (" + GetType().Name + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) World.pendingDestroys.Add(obj);
        }

        /// <summary>Destroys the object at once.</summary>
        public static void DestroyImmediate(Object obj)
        {
            World.DestroyNow(obj);
        }

        /// <summary>Every loaded object of type T on an active scene object (prefabs are skipped).</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in World.gameObjects.ToList())
            {
                if (go.destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components)
                {
                    if (!c.destroyed && c is T t) found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }
    }

    /// <summary>
    /// A scene or prefab object: a Transform and a list of components.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfValue = true;
        [NonSerialized] internal bool prefabRoot;
        [NonSerialized] private Transform _transform;

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            World.gameObjects.Add(this);
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            _transform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(_transform);
            foreach (var t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform { get { return _transform; } }

        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parentValue)
                {
                    if (!t.gameObject.activeSelfValue) return false;
                }
                return !destroyed;
            }
        }

        /// <summary>True for a prefab asset and its children: they get no messages and Find* skips them.</summary>
        internal bool IsAsset
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parentValue)
                {
                    if (t.gameObject.prefabRoot) return true;
                }
                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            World.HierarchyChanged(this, was);
        }

        internal void Attach(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
            if (c is MonoBehaviour mb) World.behaviours.Add(mb);
        }

        internal void ReplaceTransform(Transform t)
        {
            Transform old = _transform;
            t.gameObjectValue = this;
            t.CopyFrom(old);
            foreach (var child in old.children.ToList()) child.parentValue = t;
            t.children.AddRange(old.children);
            old.children.Clear();
            if (old.parentValue != null)
            {
                int i = old.parentValue.children.IndexOf(old);
                old.parentValue.children[i] = t;
            }
            components[components.IndexOf(old)] = t;
            old.destroyed = true;
            _transform = t;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform t)
            {
                ReplaceTransform(t);
                return t;
            }
            Attach(c);
            Cloner.FillNulls(c);
            if (c is MonoBehaviour mb && activeInHierarchy && !IsAsset) World.Wake(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (!c.destroyed && c is T t) return t;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            // This object's own component is returned even when the object itself is inactive,
            // unlike Unity, which returns a component only from an active GameObject.
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in _transform.children)
            {
                if (!child.gameObject.activeSelfValue) continue;
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(list);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list)
        {
            foreach (var c in components)
            {
                if (!c.destroyed && c is T t) list.Add(t);
            }
            foreach (var child in _transform.children)
            {
                if (child.gameObject.activeSelfValue) child.gameObject.Collect(list);
            }
        }

        /// <summary>Calls the named method on every behaviour of this active object, as the engine delivers its messages.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy || IsAsset) return;
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
            {
                // A behaviour that lacks the method is skipped silently, and no receiver at all
                // gives no log, unlike Unity, whose default SendMessage logs an error when nothing
                // receives the message.
                if (!mb.destroyed) Messages.Send(mb, methodName, value);
            }
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            return World.gameObjects.FirstOrDefault(g => !g.destroyed && g.tag == tag && !g.IsAsset && g.activeInHierarchy);
        }
    }

    /// <summary>
    /// Base of everything attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectValue;

        public GameObject gameObject { get { return gameObjectValue; } }

        public Transform transform { get { return gameObjectValue.transform; } }

        public string tag
        {
            get { return gameObjectValue.tag; }
            set { gameObjectValue.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObjectValue.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObjectValue.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObjectValue.GetComponentsInChildren<T>();
        }
    }

    /// <summary>
    /// A component that can be enabled and disabled.
    /// </summary>
    public class Behaviour : Component
    {
        [NonSerialized] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy && !gameObject.IsAsset)
                {
                    if (value) World.Enable(mb);
                    else World.Disable(mb, false);
                }
            }
        }
    }

    /// <summary>
    /// A plain data asset.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // The instance is only constructed and its nulls filled; no Awake or OnEnable is sent,
            // unlike Unity, which calls both when a ScriptableObject is created.
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Cloner.FillNulls(so);
            return so;
        }
    }
}
