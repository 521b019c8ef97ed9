// Stand-in for the engine's object model: objects, game objects, components, transforms and the
// scene they live in. No editor, no serialization: a prefab is a game object registered with
// Resources, outside the scene, and Instantiate copies it into the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object && this == (Object)o; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>Copies a game object with its children and components into the scene.</summary>
        public static Object Instantiate(Object original)
        {
            GameObject source = original as GameObject;
            // Only a game object can be copied here. Unity's Instantiate also takes a component or
            // an asset such as a material, but in this stub any such argument throws with the null
            // message.
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
            return Scene.Copy(source);
        }

        /// <summary>Destroys at the end of the current frame, or at once outside a frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) Scene.Destroy(obj);
        }

        /// <summary>The components of that type on active objects of the scene, in an array of that type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            // Only components are searched, so asking for GameObject gives an empty array here,
            // whereas Unity returns the active game objects.
            Component[] found = Scene.Live().Where(type.IsInstanceOfType).ToArray();
            Object[] result = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, result, found.Length);
            return result;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Scene.objects.Add(this);
        }

        /// <summary>A game object with no components, outside the scene: the start of a copy.</summary>
        internal GameObject(string name, bool bare)
        {
            this.name = name;
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            // Only Awake runs, once per component. Unity also sends OnEnable when an object is
            // activated and OnDisable when it is deactivated, and this stub never calls either.
            if (value) Scene.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            RectTransform rect = component as RectTransform;
            if (rect != null)
            {
                rect.TakeOver(transform);
                components[0] = rect;
            }
            else
            {
                components.Add(component);
            }
            Scene.AwakeTree(this);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => c.GetType().Name == type);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }

        /// <summary>A field-for-field copy on another game object, not yet awoken or started.</summary>
        internal virtual Component CopyTo(GameObject owner)
        {
            // Every field is cloned, private and unserialized ones too, and lists and other
            // non-engine references stay shared with the original. Unity's Instantiate copies only
            // serialized fields and gives the copies their own lists.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.awoken = copy.started = false;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(System.Collections.IEnumerator routine)
        {
            Scene.StartCoroutine(this, routine);
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>Setting the parent keeps the local values, so the world pose follows the new parent.</summary>
        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        /// <summary>
        /// Keeps the local values, as Unity's SetParent(parent, false) does. Unity's one-argument
        /// SetParent and its parent setter keep the world pose instead, so a child put under a
        /// moved or turned parent lands elsewhere here.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            children = old.children;
            foreach (Transform child in children) child.parentTransform = this;
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
        }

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

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? p : parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = Quaternion.Inverse(localRotation) * ((parent == null ? point : parent.InverseTransformPoint(point)) - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    /// <summary>A transform with a size; its rect is the size placed around the pivot.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
    }

    /// <summary>The scene: its objects, frame loop and coroutines.</summary>
    static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<Routine> routines = new List<Routine>();
        internal static bool inFrame;
        internal static int frame;

        class Routine
        {
            public MonoBehaviour owner;
            public System.Collections.IEnumerator body;
            public object wait;
            public int frame;
            public float resumeAt;
        }

        internal static void Clear()
        {
            objects.Clear();
            doomed.Clear();
            routines.Clear();
            frame = 0;
        }

        static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
                foreach (GameObject g in Tree(child.gameObject)) yield return g;
        }

        /// <summary>Enabled components on active objects of the scene.</summary>
        internal static IEnumerable<Component> Live()
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList())
                .Where(c => !c.destroyed && !(c is Behaviour && !((Behaviour)c).enabled));
        }

        static void Call(Component c, string method)
        {
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(c, null); }
                catch (TargetInvocationException e) { EngineHost.Report(e.InnerException); }
                return;
            }
        }

        internal static void AwakeTree(GameObject root)
        {
            if (!objects.Contains(root) || !root.activeInHierarchy) return;
            foreach (GameObject g in Tree(root).Where(g => g.activeInHierarchy))
                foreach (MonoBehaviour c in g.components.OfType<MonoBehaviour>().ToList())
                    if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
        }

        internal static GameObject Copy(GameObject source)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, null, map);
            foreach (Component c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(c);
                        Object target;
                        if (value is Object && map.TryGetValue((Object)value, out target)) f.SetValue(c, target);
                        Array array = value as Array;
                        if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                        {
                            Array mapped = (Array)array.Clone();
                            for (int i = 0; i < mapped.Length; i++)
                                if (mapped.GetValue(i) != null && map.TryGetValue((Object)mapped.GetValue(i), out target)) mapped.SetValue(target, i);
                            f.SetValue(c, mapped);
                        }
                    }
            objects.AddRange(Tree(copy));
            AwakeTree(copy);
            return copy;
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false) { tag = source.tag, active = source.active };
            map[source] = copy;
            foreach (Component c in source.components)
            {
                Component k = c.CopyTo(copy);
                map[c] = k;
                copy.components.Add(k);
            }
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = null;
            copy.transform.SetParent(parent);
            foreach (Transform child in source.transform.children) Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        internal static void RemoveTree(GameObject root)
        {
            foreach (GameObject g in Tree(root)) objects.Remove(g);
        }

        internal static void Destroy(Object obj)
        {
            if (inFrame) { doomed.Add(obj); return; }
            GameObject g = obj as GameObject;
            Component c = obj as Component;
            if (g != null)
            {
                // Unity sends OnDestroy to the destroyed components; this stub sends nothing.
                foreach (GameObject d in Tree(g))
                {
                    d.destroyed = true;
                    d.components.ForEach(k => k.destroyed = true);
                    objects.Remove(d);
                }
                g.transform.SetParent(null);
            }
            else if (c != null)
            {
                // A Transform is removed like any other component here, whereas Unity refuses to
                // destroy one.
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        internal static void StartCoroutine(MonoBehaviour owner, System.Collections.IEnumerator body)
        {
            Routine r = new Routine { owner = owner, body = body };
            if (Advance(r)) routines.Add(r);
        }

        static bool Advance(Routine r)
        {
            try
            {
                if (!r.body.MoveNext()) return false;
            }
            catch (Exception e)
            {
                EngineHost.Report(e);
                return false;
            }
            r.wait = r.body.Current;
            r.frame = frame;
            WaitForSeconds seconds = r.wait as WaitForSeconds;
            if (seconds != null) r.resumeAt = Time.time + seconds.seconds;
            return true;
        }

        static bool Ready(Routine r)
        {
            if (r.frame >= frame) return false;
            if (r.wait is WaitForSeconds) return Time.time >= r.resumeAt;
            if (r.wait is WWW) return ((WWW)r.wait).isDone;
            return true;
        }

        internal static void Step()
        {
            frame++;
            inFrame = true;
            // With a VR device loaded, each camera that renders to an eye takes the head pose.
            if (VR.VRSettings.loadedDeviceName != "")
                foreach (Camera eye in Live().OfType<Camera>().Where(c => c.stereoTargetEye != StereoTargetEyeMask.None))
                    eye.transform.localRotation = VR.InputTracking.GetLocalRotation(VR.VRNode.CenterEye);
            // Only Start and Update are called each frame; Unity also sends FixedUpdate,
            // LateUpdate and its other messages, none of which any component gets here.
            List<MonoBehaviour> live = Live().OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour c in live)
                if (!c.started && IsLive(c)) { c.started = true; Call(c, "Start"); }
            foreach (MonoBehaviour c in live)
                if (c.started && IsLive(c)) Call(c, "Update");
            foreach (Routine r in routines.ToList())
            {
                // Disabling the owner ends its coroutines here, while in Unity they keep running
                // until its object is deactivated or it is destroyed.
                if (!IsLive(r.owner)) routines.Remove(r);
                else if (Ready(r) && !Advance(r)) routines.Remove(r);
            }
            inFrame = false;
            foreach (Object o in doomed.ToList()) Destroy(o);
            doomed.Clear();
        }

        static bool IsLive(MonoBehaviour c)
        {
            return c != null && c.enabled && objects.Contains(c.gameObject) && c.gameObject.activeInHierarchy;
        }
    }
}
