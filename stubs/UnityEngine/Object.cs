// Part of the stand-in for the Unity engine (not Unity's code): Object, Component, Behaviour,
// MonoBehaviour, GameObject and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }
    // Stand-in only: a field of an engine type that Instantiate must not copy (runtime state).
    [AttributeUsage(AttributeTargets.Field)] internal sealed class NoCloneAttribute : Attribute { }

    public class Object
    {
        [NoClone] internal bool mDestroyed;
        [NoClone] string mName = "";

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return mName; }
        internal virtual void SetName(string pName) { mName = pName; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.mDestroyed; }
        // A destroyed object equals null.
        public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (ReferenceEquals(a, null) ? !IsAlive(b) : ReferenceEquals(b, null) && !IsAlive(a)); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return IsAlive(o); }

        public static void Destroy(Object obj) { if (IsAlive(obj)) PlayerLoop.sDestroys.Add(obj); }
        public static void DestroyImmediate(Object obj) { PlayerLoop.DestroyNow(obj); }
        /// <summary>
        /// The flag is set on a child object too; Unity accepts only root objects (or components on
        /// them) and only logs a warning otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { ((target as Component)?.gameObject ?? (GameObject)target).mDontDestroy = true; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, position, rotation); }

        public static T FindObjectOfType<T>() where T : Object { return (T)(Object)FindAll(typeof(T)).FirstOrDefault(); }
        // The components of that type on active objects, in creation order.
        internal static IEnumerable<Component> FindAll(Type type)
        {
            return Registry.Objects.Where(g => !g.mDestroyed && g.activeInHierarchy).SelectMany(g => g.mComponents).Where(type.IsInstanceOfType);
        }
    }

    public class Component : Object
    {
        [NoClone] internal GameObject mGameObject;

        /// <summary>
        /// A destroyed component still returns its object here, where Unity throws
        /// MissingReferenceException.
        /// </summary>
        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.mTransform; } }
        internal override string GetName() { return mGameObject.name; }
        internal override void SetName(string pName) { mGameObject.name = pName; }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.Collect<T>(true, false, includeInactive); }
        public T GetComponentInParent<T>() { return mGameObject.Collect<T>(false, true, false).FirstOrDefault(); }
    }

    public class Behaviour : Component
    {
        bool mEnabled = true;
        [NoClone] internal bool mAwoken, mStarted, mEnabledCalled;

        public bool enabled { get { return mEnabled; } set { if (mEnabled != value) { mEnabled = value; PlayerLoop.RefreshEnabled(this); } } }
        public bool isActiveAndEnabled { get { return mEnabled && mGameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }
        public void StopCoroutine(Coroutine routine) { PlayerLoop.StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() { PlayerLoop.StopCoroutines(this, c => true); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal Transform mTransform;
        internal bool mActiveSelf = true, mDontDestroy;
        internal bool mInScene;      // false for the views that Resources.Load returns (prefabs)
        /// <summary>
        /// A plain field, so any int is kept; Unity's layer property accepts only 0 to 31 and logs
        /// an error otherwise.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string pName, bool pInScene)
        {
            name = pName;
            mInScene = pInScene;
            mTransform = new Transform { mGameObject = this };
            mComponents.Add(mTransform);
            if (pInScene)
            {
                Registry.Objects.Add(this);
                Registry.Roots.Add(mTransform);
            }
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return mActiveSelf; } }
        public bool activeInHierarchy { get { return mActiveSelf && (mTransform.mParent == null || mTransform.mParent.mGameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            bool before = activeInHierarchy;
            mActiveSelf = value;
            if (before != activeInHierarchy) PlayerLoop.HierarchyActivationChanged(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform)) return Transform.MakeRect(this);
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.mGameObject = this;
            mComponents.Add(c);
            if (mInScene) PlayerLoop.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type) { return mComponents.Find(c => !c.mDestroyed && type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponents<T>() { return Collect<T>(false, false, true); }
        public T GetComponentInChildren<T>() { return Collect<T>(true, false, false).FirstOrDefault(); }

        // Components of this object, then (depth first) of its children or of its parents; inactive objects only when asked.
        internal T[] Collect<T>(bool children, bool parents, bool includeInactive)
        {
            List<T> result = new List<T>();
            Stack<Transform> todo = new Stack<Transform>();
            todo.Push(mTransform);
            while (todo.Count > 0)
            {
                Transform t = todo.Pop();
                if (includeInactive || t.mGameObject.activeInHierarchy)
                    foreach (Component c in t.mGameObject.mComponents)
                        if (!c.mDestroyed && c is T) result.Add((T)(object)c);
                if (children) for (int i = t.mChildren.Count - 1; i >= 0; i--) todo.Push(t.mChildren[i]);
                if (parents && t.mParent != null) todo.Push(t.mParent);
            }
            return result.ToArray();
        }

        // An active object by name, or by a path whose first part names it.
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in Registry.Objects)
                if (!go.mDestroyed && go.name == parts[0] && go.activeInHierarchy)
                {
                    Transform t = parts.Length == 1 ? go.mTransform : go.mTransform.Find(parts[1]);
                    if (t != null && t.mGameObject.activeInHierarchy) return t.mGameObject;
                }
            return null;
        }

        // The stand-in's primitives collide as boxes (a plane as a flat 10 x 10 one).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // The filter gets no mesh in this stub, unlike Unity, which gives each primitive its
            // built-in mesh.
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            go.AddComponent<BoxCollider>().size = type == PrimitiveType.Plane ? new Vector3(10, 0, 10) : Vector3.one;
            return go;
        }
    }

    // Scene bookkeeping of the stand-in: every object in the scene (creation order), the root transforms, the behaviours.
    internal static class Registry
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Transform> Roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
    }
}
