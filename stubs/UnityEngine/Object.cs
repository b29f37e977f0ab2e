// Stand-in for Unity's engine: objects, game objects, components and the messages sent to behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        // Unity's null: a destroyed object equals null and is false as a bool.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj) => PlayerLoop.destroyQueue.Add(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.parent = null;
            go.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var root in PlayerLoop.roots.ToArray())
            {
                var found = root.Find<T>();
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Clones the tree and its components; references inside the tree point to the clones.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var map = new Dictionary<Object, Object>();
            PlayerLoop.suspend++;
            var clone = Copy(original, map);
            foreach (var pair in map)
                if (pair.Key is Behaviour) CopyFields(pair.Key, pair.Value, map);
            clone.transform.parent = parent;
            PlayerLoop.suspend--;
            PlayerLoop.Awaken(clone);
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name) { activeSelf = original.activeSelf };
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (var c in original.components.Where(c => !(c is Transform)))
                map[c] = clone.Add((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in original.transform.children)
                Copy(child.gameObject, map).transform.parent = clone.transform;
            return clone;
        }

        // Serialized fields only, as Unity copies them; events start empty, runtime listeners are not copied.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(UnityEvent).IsAssignableFrom(f.FieldType)) continue;
                    var value = f.GetValue(from);
                    // Serializable classes, lists and arrays end up shared with the original in
                    // this stub, where Unity gives the clone its own copies.
                    f.SetValue(to, value is Object o && map.TryGetValue(o, out var mapped) ? mapped : value);
                }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public bool activeSelf { get; internal set; } = true;
        public RectTransform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (RectTransform)Add(new RectTransform());
            PlayerLoop.roots.Add(this);
        }

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Activating only sends Awake to behaviours not yet awoken; Unity also sends OnEnable,
            // and sends OnDisable when deactivating.
            activeSelf = value;
            PlayerLoop.Awaken(this);
        }

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = (T)Add(new T());
            PlayerLoop.Awaken(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>As Unity's: only on active objects.</summary>
        public T GetComponentInChildren<T>() => activeInHierarchy ? Find<T>() : default;

        internal T Find<T>()
        {
            if (!activeSelf) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.Find<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public RectTransform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                if (parentTransform is null) PlayerLoop.roots.Remove(gameObject);
                else parentTransform.children.Remove(this);
                parentTransform = value;
                if (value is null) PlayerLoop.roots.Add(gameObject);
                else value.children.Add(this);
                PlayerLoop.Awaken(gameObject);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax;
        public Vector3 anchoredPosition3D;
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends nothing, where Unity's enabled property
        /// sends OnEnable and OnDisable.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Message(methodName));

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            PlayerLoop.invokes.Add(new PlayerLoop.Invocation { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });

        public void CancelInvoke(string methodName) => PlayerLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);

        /// <summary>Calls a message (Awake, Start, Update, ...) by name, private ones too; exceptions are logged as Unity does.</summary>
        internal object Message(string method, params object[] args)
        {
            var m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return m?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
