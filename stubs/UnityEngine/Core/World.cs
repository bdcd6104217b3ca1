// Stand-in for the Unity engine's object world: live objects, activation messages, destruction and Instantiate's
// cloning of a hierarchy with its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Every live object of the stand-in engine, and the rules by which they wake, sleep and die.
    /// </summary>
    internal static class World
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>A behaviour that gets Start, Update and the application messages.</summary>
        internal static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy && !mb.gameObject.IsAsset;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableSent && !mb.destroyed && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            mb.onEnableSent = true;
            Messages.Send(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) StopCoroutines(c => c.owner == mb);
            if (mb.onEnableSent)
            {
                mb.onEnableSent = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void HierarchyChanged(GameObject go, bool was)
        {
            if (go.IsAsset) return;
            bool now = go.activeInHierarchy;
            if (!was && now) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        private static void Activate(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.destroyed && go.activeInHierarchy) Wake(mb);
            }
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelfValue && go.activeInHierarchy) Activate(child.gameObject);
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.destroyed) Disable(mb, true);
            }
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelfValue) Deactivate(child.gameObject);
            }
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(which).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        /// <summary>Destroys an object now: OnDisable, then OnDestroy, children too.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                DestroyTree(go);
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                // Any other object, a ScriptableObject included, is only marked destroyed here and
                // gets no OnDisable or OnDestroy, whereas Unity sends both messages to a
                // ScriptableObject it destroys.
                obj.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToList()) DestroyComponent(c);
            foreach (var child in go.transform.children.ToList())
            {
                DestroyTree(child.gameObject);
            }
            go.destroyed = true;
            gameObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb, true);
                if (mb.awoken && !mb.gameObject.IsAsset) Messages.Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        internal static void DestroyPending()
        {
            while (pendingDestroys.Count > 0)
            {
                var batch = pendingDestroys.ToList();
                pendingDestroys.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        /// <summary>Drops every object without messages (the host's Reset).</summary>
        internal static void Clear()
        {
            foreach (var go in gameObjects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            gameObjects.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }
    }

    /// <summary>
    /// Instantiate's copy: new component instances (field initialisers run), then every serialized field copied
    /// deep, with references inside the cloned hierarchy pointing at their clones.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly _engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var asset = (Object)CreateInstance(original.GetType());
                CopyFields(original, asset, original.GetType(), map);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);
            }
            root.transform.Reparent(parent);
            if (setPose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            if (source.activeSelfValue) root.SetActive(true);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.activeSelfValue = false;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.transform.CopyFrom(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var componentCopy = (Component)CreateInstance(c.GetType());
                if (c is Behaviour b) ((Behaviour)componentCopy).enabled = b.enabled;
                copy.Attach(componentCopy);
                map[c] = componentCopy;
            }
            foreach (var child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.Reparent(copy.transform);
                childCopy.activeSelfValue = child.gameObject.activeSelfValue;
            }
            return copy;
        }

        private static object CreateInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject);
        }

        /// <summary>The fields the engine serializes: public or [SerializeField], not static, readonly, const or [NonSerialized].
        /// The stand-ins' own classes keep their state in private fields, so all of theirs count.</summary>
        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.DeclaringType.Assembly == _engine) return true;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsArray) return false;
            // An array whose element type is itself an array or List passes this check, since only
            // the element's own type is tested, so Instantiate copies such a field; Unity does not
            // serialize nested collections, so its clone does not get them copied.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return IsUserSerializable(t) || t.IsValueType && t.Assembly == _engine;
        }

        /// <summary>A [Serializable] class or struct of the game or of the stand-ins (the runtime's own collections
        /// other than List are not serialized by the engine).</summary>
        private static bool IsUserSerializable(Type t)
        {
            return t.IsSerializable && t.Assembly != typeof(object).Assembly;
        }

        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) f.SetValue(target, CopyValue(f.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object clone) ? clone : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate) return value;
            if (map.TryGetValue(value, out object seen)) return seen;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (IsUserSerializable(t) && !(t.IsValueType && t.Assembly == _engine))
            {
                object copy = CreateInstance(t);
                // Recording each copied class instance keeps shared references shared and cycles
                // finite in the copy; Unity serializes plain [Serializable] classes inline, so
                // after its Instantiate two fields that shared one instance hold separate copies.
                if (!t.IsValueType) map[value] = copy;
                CopyFields(value, copy, t, map);
                return copy;
            }
            return value;
        }

        /// <summary>The engine never leaves a serialized string, list, array or [Serializable] value null.</summary>
        internal static void FillNulls(object target, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = target.GetType(); t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
            {
                if (t.Assembly == _engine) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, string.Empty);
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (!typeof(Object).IsAssignableFrom(ft) && !ft.IsValueType)
                    {
                        object value = CreateInstance(ft);
                        if (ft.Assembly != _engine) FillNulls(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }
    }
}
