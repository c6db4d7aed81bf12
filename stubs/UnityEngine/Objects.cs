// A plain stand-in for the Unity engine: objects, game objects, components and their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = ++lastId;
        internal bool destroyed;

        public virtual string name { get; set; } = "";
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => id;
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it keeps the object from being destroyed when a new
        /// scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is GameObject g)
            {
                if (!g.destroying)
                {
                    g.destroying = true;
                    g.Refresh();
                    g.DestroyTree();
                    g.transform.parent?.children.Remove(g.transform);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component of '" + obj.name + "' is not allowed.");
            }
            else if (obj is Component c)
            {
                c.Discard();
                c.gameObject?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var clone = (Object)original.MemberwiseClone();
                clone.id = ++lastId;
                return (T)clone;
            }
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(source, null, copies);
            foreach (var pair in new List<KeyValuePair<object, object>>(copies))
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, c.GetType(), copies);
                }
            }
            root.transform.SetParent(parent, false);
            return (T)copies[original];
        }

        static GameObject CopyTree(GameObject from, Transform parent, Dictionary<object, object> copies)
        {
            // The clone keeps the source name unchanged, whereas Unity's Instantiate gives the
            // returned root object the source name with "(Clone)" appended.
            var to = new GameObject(from.name, false) { activeSelf = from.activeSelf };
            Transform t = to.transform, f = from.transform;
            copies[from] = to;
            copies[f] = t;
            (t.localPosition, t.localRotation, t.localScale, t.parentTransform) = (f.localPosition, f.localRotation, f.localScale, parent);
            parent?.children.Add(t);
            foreach (Component c in from.components)
            {
                if (!(c is Transform))
                {
                    copies[c] = to.Attach(c.GetType());
                }
            }
            foreach (Transform child in f.children)
            {
                CopyTree(child.gameObject, t, copies);
            }
            return to;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> copies)
        {
            for (; type != typeof(Object) && type != typeof(Component) && type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                // Every instance field is copied here, public or private, serialized or not;
                // Unity's Instantiate carries over only serialized fields, so other fields in a
                // Unity clone keep the values their initializers give.
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(to, CopyValue(f.GetValue(from), copies));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> copies)
        {
            Type type = value?.GetType();
            if (value == null || type.IsValueType || value is string || value is Delegate)
            {
                return value;
            }
            if (copies.TryGetValue(value, out object known) || value is Object)
            {
                return known ?? value;
            }
            if (value is Events.UnityEventBase)
            {
                // The clone gets a fresh event with no listeners, while Unity's Instantiate copies
                // the persistent listeners that were set up in the editor.
                return Activator.CreateInstance(type);
            }
            object copy;
            if (value is Array array && array.Rank == 1)
            {
                copies[value] = copy = array.Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    ((Array)copy).SetValue(CopyValue(array.GetValue(i), copies), i);
                }
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                copies[value] = copy = Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    ((IList)copy).Add(CopyValue(item, copies));
                }
            }
            else if (type.IsDefined(typeof(SerializableAttribute), false) && !type.Assembly.GetName().Name.StartsWith("System"))
            {
                copies[value] = copy = RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, type, copies);
            }
            else
            {
                copy = value;
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject building;
        internal readonly List<Component> components = new List<Component>();
        internal bool destroying, wasActive;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool refresh)
        {
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
            Engine.objects.Add(this);
            if (refresh)
            {
                Refresh();
            }
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && !destroying && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf != value && !destroyed)
            {
                activeSelf = value;
                Refresh();
            }
        }

        internal Component Attach(Type type)
        {
            GameObject saved = building;
            building = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                components.Add(c);
                if (c is MonoBehaviour b)
                {
                    Engine.behaviours.Add(b);
                }
                return c;
            }
            finally
            {
                building = saved;
            }
        }

        internal void Refresh()
        {
            bool active = activeInHierarchy;
            if (wasActive && !active)
            {
                components.ForEach(c => (c as MonoBehaviour)?.StopAllCoroutines());
            }
            wasActive = active;
            foreach (Component c in components.ToArray())
            {
                (c as MonoBehaviour)?.Sync();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Refresh();
            }
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component c in components.ToArray())
            {
                c.Discard();
            }
            destroyed = true;
            Engine.objects.Remove(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = Attach(componentType);
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        public T GetComponent<T>()
        {
            T[] all = GetComponents<T>(false);
            return all.Length > 0 ? all[0] : default;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>() => GetComponents<T>(false);

        T[] GetComponents<T>(bool children, bool includeInactive = true)
        {
            var found = new List<T>();
            var pending = new List<GameObject> { this };
            for (int i = 0; i < pending.Count; i++)
            {
                if (includeInactive || pending[i].activeInHierarchy)
                {
                    found.AddRange(pending[i].components.FindAll(c => c is T).ConvertAll(c => (T)(object)c));
                }
                if (children)
                {
                    pending.InsertRange(i + 1, pending[i].transform.children.ConvertAll(c => c.gameObject));
                }
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        readonly GameObject owner = GameObject.building;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        internal virtual void Discard() => destroyed = true;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    (this as MonoBehaviour)?.Sync();
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, live, started, startQueued;

        internal MethodInfo Method(string name)
        {
            if (!methods.TryGetValue((GetType(), name), out MethodInfo method))
            {
                methods[(GetType(), name)] = method = FindMethod(GetType(), name, 0);
            }
            return method;
        }

        static MethodInfo FindMethod(Type type, string name, int maxParameters)
        {
            for (; type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= maxParameters && !m.IsGenericMethodDefinition)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        internal object Call(string name) => Call(Method(name), null);

        object Call(MethodInfo method, object arg)
        {
            try
            {
                return method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal void Sync()
        {
            if (destroyed || gameObject == null)
            {
                return;
            }
            if (!awoken && gameObject.activeInHierarchy)
            {
                awoken = true;
                Call("Awake");
            }
            bool should = !destroyed && enabled && gameObject.activeInHierarchy;
            if (should && !live)
            {
                live = true;
                Call("OnEnable");
                if (!started && !startQueued)
                {
                    startQueued = true;
                    Engine.pendingStarts.Add(this);
                }
            }
            else if (!should && live)
            {
                live = false;
                Call("OnDisable");
            }
        }

        internal override void Discard()
        {
            if (!destroyed)
            {
                StopAllCoroutines();
                if (live)
                {
                    live = false;
                    Call("OnDisable");
                }
                if (awoken)
                {
                    Call("OnDestroy");
                }
                destroyed = true;
                Engine.behaviours.Remove(this);
            }
        }

        bool Refuses()
        {
            if (gameObject != null && !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return true;
            }
            return false;
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Refuses() ? null : Coroutines.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = FindMethod(GetType(), methodName, 1);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return !Refuses() && Call(method, value) is IEnumerator routine ? Coroutines.Start(this, routine, methodName) : null;
        }

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        Vector3 Scale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.Scale, localScale);

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (Transform t = p; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself.");
                    return;
                }
            }
            (Vector3 worldPosition, Quaternion worldRotation) = (position, rotation);
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            // Only world position and rotation are restored here; Unity's SetParent with
            // worldPositionStays also adjusts local scale to keep the world scale.
            if (worldPositionStays)
            {
                (position, rotation) = (worldPosition, worldRotation);
            }
            gameObject.Refresh();
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current?.children.Find(c => c.name == part);
            }
            return current;
        }

        public Vector3 position
        {
            get
            {
                Transform p = parentTransform;
                return p == null ? localPosition : p.position + p.rotation * Vector3.Scale(p.Scale, localPosition);
            }
            set
            {
                Transform p = parentTransform;
                Vector3 local = p == null ? value : Quaternion.Inverse(p.rotation) * (value - p.position), s = p == null ? Vector3.one : p.Scale;
                localPosition = new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
    }
}
