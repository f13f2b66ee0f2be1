// Stand-in for the Unity engine (not the engine itself): objects, game objects and components,
// with Unity's null semantics for destroyed objects. Destroy acts at once instead of at the end
// of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Engine objects are plain managed objects, with every game object held in one static list.
    /// Destroying an object marks it so that Unity-style null checks see it as gone, and then
    /// removes its children and components.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        private static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return this == o as Object; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                obj.destroyed = true;
                obj.OnDestroyed();
            }
        }

        internal virtual void OnDestroyed() { }

        /// <summary>Deep copy of an object's serialized fields, as Unity clones a ScriptableObject.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            T copy = (T)Activator.CreateInstance(original.GetType(), true);
            JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(original), copy);
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Creates the instance without sending Awake or OnEnable, whereas Unity calls both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public Transform transform { get; private set; }
        /// <summary>Game objects are never deactivated here.</summary>
        public bool activeInHierarchy { get { return true; } }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        /// <summary>
        /// Matches the whole name of the first game object created with it, with no hierarchy
        /// paths, whereas Unity reads a name with a slash as a path.
        /// </summary>
        public static GameObject Find(string name) { return all.FirstOrDefault(g => g.name == name); }

        /// <summary>Adds the component; a MonoBehaviour gets Awake at once, as in Unity.</summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            if (component is Transform && transform != null)
            {
                // a RectTransform takes the place of the plain Transform
                components.Remove(transform);
                transform = component as Transform;
            }
            components.Add(component);
            if (component is MonoBehaviour)
            {
                // Only Awake is sent here, whereas Unity also sends OnEnable at once to an enabled
                // behaviour on an active object.
                EngineHost.SendMessage(component as MonoBehaviour, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        internal override void OnDestroyed()
        {
            foreach (GameObject child in all.Where(g => g.transform.parent == transform).ToList()) Destroy(child);
            foreach (Component component in components.ToList()) Destroy(component);
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public new string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public bool CompareTag(string tag) { return gameObject.tag == tag; }

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the coroutine through to its end, nested coroutines included.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator) StartCoroutine((IEnumerator)routine.Current);
            }
            return new Coroutine();
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            EngineHost.SendMessage(this, "OnDestroy");
        }
    }

    public sealed class Coroutine { }

    public class Transform : Component
    {
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// Assigning this plain field keeps the local values, so the world position moves, whereas
        /// Unity's parent setter keeps the world position.
        /// </summary>
        public Transform parent;

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? p : parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parent != null) point = parent.InverseTransformPoint(point);
            Vector3 p = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
    }

    /// <summary>A UI rectangle centred on its position; on an overlay canvas world units are screen pixels.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>Corners in Unity's order: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Vector3 center = position, scale = lossyScale;
            float halfWidth = sizeDelta.x * scale.x / 2, halfHeight = sizeDelta.y * scale.y / 2;
            fourCornersArray[0] = center + new Vector3(-halfWidth, -halfHeight, 0);
            fourCornersArray[1] = center + new Vector3(-halfWidth, halfHeight, 0);
            fourCornersArray[2] = center + new Vector3(halfWidth, halfHeight, 0);
            fourCornersArray[3] = center + new Vector3(halfWidth, -halfHeight, 0);
        }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; private set; }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(System.Type type) { }
    }
}
