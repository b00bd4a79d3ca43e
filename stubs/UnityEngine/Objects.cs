// Stands in for Unity's engine: objects, game objects, components, transforms and Instantiate's copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum Space { World, Self }
    public enum PrimitiveType { Quad }

    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    public class Object
    {
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : (o == null && !this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object o) { if (o) EngineHost.QueueDestroy(o); }
        public static void DestroyImmediate(Object o, bool allowDestroyingAssets = false) { if (o) EngineHost.DestroyNow(o); }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);
        /// <summary>
        /// The copy keeps the source's position as a world position. Unity's overload with a parent
        /// instead keeps that position local to the parent, by default.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, position, rotation, parent);

        static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) Serializer.CopyFields(c, (Component)pair.Value, map);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (parent) copy.transform.SetParent(parent);
            EngineHost.Enter(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { tag = source.tag };
            copy.active = source.active;
            map[source] = copy;
            Transform s = source.transform, t = copy.transform;
            map[s] = t;
            t.position = s.position; t.rotation = s.rotation; t.localScale = s.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component cc = copy.Attach(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).isEnabled = b.isEnabled;
                map[c] = cc;
            }
            foreach (Transform child in s)
                CopyTree(child.gameObject, map).transform.SetParent(t);
            return copy;
        }
    }

    /// <summary>Copies serialized fields as Unity's serializer does.</summary>
    internal static class Serializer
    {
        static readonly Dictionary<Type, List<FieldInfo>> Cache = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> Fields(Type type)
        {
            if (Cache.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType))
                        list.Add(f);
            return Cache[type] = list;
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && Serializable(t.GetElementType());
            if (IsList(t)) { Type e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && Serializable(e); }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType) return false;
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute));
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map));
        }

        /// <summary>Gives null serialized lists and arrays an empty one, as the serializer does on load.</summary>
        internal static void FillUnset(Component c)
        {
            foreach (FieldInfo f in Fields(c.GetType()))
                if (f.GetValue(c) == null && (IsList(f.FieldType) || f.FieldType.IsArray))
                    f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), type.GetElementType(), map), i);
                return copy;
            }
            if (IsList(type))
            {
                var copy = (IList)Activator.CreateInstance(type);
                if (value != null)
                    foreach (object item in (IList)value) copy.Add(Copy(item, type.GetGenericArguments()[0], map));
                return copy;
            }
            // A [Serializable] class instance is returned as the same reference, so the original
            // and the copy share it. Unity's serializer gives the copy its own instance.
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool prefab;
        public Transform transform { get; }
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool enter)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (enter) EngineHost.Enter(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            // Deactivating sends no message in this stub, while Unity calls OnDisable on the
            // object's enabled behaviours.
            if (value) EngineHost.Wake(this);
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Attach(typeof(T));
            EngineHost.Added(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components) if (c is T t && c) return t;
            return null;
        }

        public static GameObject Find(string name) => EngineHost.Find(name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// Position is a plain world-space field here, so moving, turning or scaling a parent never
        /// moves its children, unlike Unity, where a child follows its parent's transform.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent { get; private set; }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.World ? translation : rotation * translation;
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Rotate(float x, float y, float z) => rotation = rotation * Quaternion.Euler(x, y, z);

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        internal bool awoken, started;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                // Disabling sends nothing here, while Unity calls OnDisable.
                if (value && awoken && gameObject.activeInHierarchy) EngineHost.Send(this, "OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Routine> coroutines = new List<Routine>();

        public static void print(object message) => Debug.Log(message);

        /// <summary>Runs the named method to its first yield now, then resumes it each frame.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            var routine = (IEnumerator)EngineHost.Method(GetType(), methodName).Invoke(this, null);
            var entry = new Routine { Name = methodName, Body = routine, Frame = EngineHost.FrameCount };
            coroutines.Add(entry);
            if (!routine.MoveNext()) coroutines.Remove(entry);
            return new Coroutine();
        }

        public void StopCoroutine(string methodName) => coroutines.RemoveAll(e => e.Name == methodName);
    }

    internal sealed class Routine { internal string Name; internal IEnumerator Body; internal int Frame; }

    public sealed class Coroutine { }
}
