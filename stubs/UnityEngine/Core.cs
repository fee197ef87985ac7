// Stand-in for Unity's engine (UnityEngine): a plain replacement so the game's scripts run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661
namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Destroys at once, children and components included, and accepts only a GameObject;
        /// Unity's Destroy takes any Object and delays destruction until the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(GameObject obj) => obj.Kill();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (!(go is null) && !(go.transform.parent is null))
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else if (!(go is null))
                go.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Component => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            var source = original.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = source.CloneTree(parent, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    foreach (var f in Serial.Fields(pair.Key.GetType()))
                        if (Serial.IsSerializable(f.FieldType, false))
                            f.SetValue(pair.Value, Serial.Clone(f.GetValue(pair.Key), f.FieldType, map));
            if (copy.activeInHierarchy)
                copy.Propagate(true);
            return (T)map[original];
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            EngineHost.objects.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
                Propagate(!was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.type.IsInstanceOfType))
                    AddComponent(r.type);
            var c = Attach((Component)Activator.CreateInstance(componentType, true));
            if (c is MonoBehaviour b && activeInHierarchy)
                b.Wake();
            return c;
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            return c;
        }

        internal void Propagate(bool on)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed)
                {
                    if (on)
                        b.Wake();
                    else
                        b.Sleep();
                }
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active)
                    child.gameObject.Propagate(on);
        }

        internal void Kill()
        {
            if (destroyed)
                return;
            destroyed = true;
            foreach (var child in transform.children.ToArray())
                child.gameObject.Kill();
            foreach (var c in components.ToArray())
                c.Kill();
            transform.Link(null);
            EngineHost.objects.Remove(this);
        }

        internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name) { active = active };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.euler = transform.euler;
            copy.transform.Link(parent);
            foreach (var c in components)
                if (!(c is Transform))
                    map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in transform.children)
                child.gameObject.CloneTree(copy.transform, map);
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();

        internal virtual void Kill()
        {
            destroyed = true;
            go.components.Remove(this);
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 euler;

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion rotation { set => euler = value.euler; }

        public Vector3 position
        {
            // Sums local positions up the parent chain, ignoring parent rotation and scale, which
            // Unity's world position applies.
            get => parentTransform is null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform is null ? value : value - parentTransform.position;
        }

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            bool was = gameObject.activeInHierarchy;
            Link(parent);
            if (worldPositionStays)
                position = world;
            if (was != gameObject.activeInHierarchy)
                gameObject.Propagate(!was);
        }

        internal void Link(Transform parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// Only offsets by the world position, ignoring rotation and scale, unlike Unity's
        /// TransformPoint.
        /// </summary>
        public Vector3 TransformPoint(Vector3 position) => this.position + position;

        public void Rotate(Vector3 eulers) => euler += eulers;
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy)
                    b.Send(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineHost.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }

        internal void StopAllCoroutines()
        {
            foreach (var c in EngineHost.coroutines)
                if (c.owner == this)
                    c.done = true;
        }

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (isActiveAndEnabled)
                Send("OnEnable");
        }

        internal void Sleep()
        {
            if (awoken && enabled)
                Send("OnDisable");
            StopAllCoroutines();
        }

        internal override void Kill()
        {
            if (destroyed)
                return;
            if (awoken)
            {
                if (isActiveAndEnabled)
                    Send("OnDisable");
                Send("OnDestroy");
            }
            StopAllCoroutines();
            base.Kill();
        }

        internal void Send(string message)
        {
            var type = GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Camera : Behaviour
    {
        private static Camera mainCamera;

        public static Camera main
        {
            get
            {
                // Creates and keeps a camera when none exists, whereas Unity's Camera.main gives
                // null when no camera is tagged MainCamera.
                if (mainCamera == null)
                {
                    var go = new GameObject("Main Camera");
                    DontDestroyOnLoad(go);
                    mainCamera = go.AddComponent<Camera>();
                }
                return mainCamera;
            }
        }

        /// <summary>
        /// No projection here: x and y pass through and z shifts by 10, unlike Unity, which maps
        /// through the camera's view and projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y, position.z - 10);

        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(position.x, position.y, position.z + 10);
    }

    public class BoxCollider2D : Behaviour
    {
        /// <summary>
        /// Always a 1 by 1 box at the transform's position, ignoring the collider's size, offset
        /// and scale, which Unity's bounds include.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, new Vector3(1, 1, 0));
    }
}

namespace UnityEngine.SocialPlatforms
{
}
