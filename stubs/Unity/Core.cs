// Stand-in for the Unity engine's core: objects, components, GameObjects, transforms, scenes and the
// frame loop (messages, coroutines, deferred destroys) that the example host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && IsNull(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>
        /// Destroying in this stub sends no OnDestroy message, unlike Unity.
        /// </summary>
        public static void Destroy(Object o) => Engine.pendingDestroy.Add(o);
        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? ((Component)o).gameObject;
            go.transform.root.gameObject.ownScene = Engine.dontDestroy;
        }

        /// <summary>
        /// Only components are searched in this stub, so asking for GameObject gives nothing;
        /// Unity's search also returns GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live().OfType<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => Engine.Live().OfType<T>().FirstOrDefault();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Rotation is ignored, and the original must be a GameObject; Unity also takes a
            // component, copies its whole GameObject and returns the matching component of the
            // copy.
            var copy = Engine.Clone(original as GameObject, null);
            copy.transform.position = position;
            Engine.AwakeAll(Engine.TreeComponents(copy));
            return copy as T;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing enabled sends no OnEnable or OnDisable message here, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing in this stub, and there is no StopCoroutine; Unity returns a Coroutine
        /// handle.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Engine.coroutines.Add((this, routine));
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownScene;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            ownScene = Engine.makingPrefab ? null : Engine.loadingScene ?? Engine.activeScene;
            Engine.objects.Add(this);
            transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in types.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public Scene scene => transform == null ? ownScene : transform.root.gameObject.ownScene;
        internal bool live => !destroyed && scene != null && scene.loaded;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (var r in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => Engine.Tree(this).SelectMany(o => o.components.OfType<T>()).ToArray();

        /// <summary>
        /// Any tag is accepted in this stub, and an unknown one just gives null; Unity throws for a
        /// tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(o => o.live && o.tag == tag);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var world = position;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        /// <summary>
        /// Only offset and scale are applied here, because this stub has no rotation; Unity's
        /// TransformPoint also rotates.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + Vector3.Scale(localScale, p);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var d = (_parent == null ? p : _parent.InverseTransformPoint(p)) - localPosition;
            return new Vector3(Div(d.x, localScale.x), Div(d.y, localScale.y), Div(d.z, localScale.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 30);
        public Vector2 offsetMax;
        /// <summary>
        /// Built from sizeDelta alone here; in Unity the rect also depends on the anchors.
        /// </summary>
        public Rect rect => new Rect(sizeDelta.x, sizeDelta.y);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public static class Time
    {
        /// <summary>
        /// A constant here, the same as fixedDeltaTime, so every frame advances 0.02 seconds; Unity
        /// measures deltaTime afresh each frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Runs what Unity runs: scene loading, messages, coroutines and destroys, one frame per call.</summary>
    internal static class Engine
    {
        internal static readonly List<(string name, Action build)> buildOrder = new List<(string, Action)>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Scene> scenes = new List<Scene>();
        internal static Scene dontDestroy, activeScene, loadingScene;
        internal static bool makingPrefab;
        static List<Component> awaking;
        internal static Exception lastError;

        internal static void Reset()
        {
            foreach (var o in objects.ToList()) DestroyNow(o);
            objects.Clear(); components.Clear(); started.Clear(); coroutines.Clear(); pendingDestroy.Clear(); scenes.Clear();
            dontDestroy = new Scene("DontDestroyOnLoad", -1);
            scenes.Add(dontDestroy);
            activeScene = loadingScene = null;
            awaking = null;
            lastError = null;
            Input.EndFrame();
            Cursor.current = null;
            Application.quitting = false;
        }

        internal static IEnumerable<Component> Live() => components.Where(c => !c.destroyed && c.gameObject.live).ToList();

        internal static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.SelectMany(c => Tree(c.gameObject)));

        internal static List<Component> TreeComponents(GameObject root) => Tree(root).SelectMany(o => o.components).ToList();

        internal static void Added(Component c)
        {
            components.Add(c);
            if (awaking != null && c.gameObject.ownScene == loadingScene && !makingPrefab) awaking.Add(c);
            else if (c.gameObject.live && !makingPrefab) AwakeAll(new List<Component> { c });
        }

        internal static void AwakeAll(List<Component> list)
        {
            foreach (var c in list.OfType<ISerializationCallbackReceiver>().ToList())
                if ((Component)c) Call(c, "OnAfterDeserialize");
            foreach (var c in list)
                if (c) Call(c, "Awake");
        }

        internal static void LoadScene(string name, bool single)
        {
            int index = buildOrder.FindIndex(s => s.name == name);
            if (index < 0) throw new ArgumentException("Scene '" + name + "' is not in the build order");
            if (single)
                foreach (var s in scenes.Where(s => s != dontDestroy).ToList()) Unload(s);
            var scene = new Scene(name, index);
            scenes.Add(scene);
            if (single || activeScene == null) activeScene = scene;
            var (outerList, outerScene) = (awaking, loadingScene);
            (awaking, loadingScene) = (new List<Component>(), scene);
            try { buildOrder[index].build(); }
            finally
            {
                var list = awaking;
                (awaking, loadingScene) = (outerList, outerScene);
                AwakeAll(list);
            }
        }

        internal static void Unload(Scene scene)
        {
            scene.loaded = false;
            scenes.Remove(scene);
            foreach (var o in objects.Where(o => o.ownScene == scene).ToList()) DestroyNow(o);
            if (activeScene == scene) activeScene = scenes.LastOrDefault(s => s != dontDestroy);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                foreach (var child in Tree(go).ToList())
                {
                    child.destroyed = true;
                    foreach (var c in child.components) c.destroyed = true;
                    objects.Remove(child);
                }
                go.transform.SetParent(null, false);
            }
            else if (o is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            if (o != null) o.destroyed = true;
            components.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(r => r.owner.destroyed);
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            foreach (var c in original.components.Where(c => !(c is Transform)))
            {
                var clone = copy.AddComponentCopy(c);
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                             .Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                    if (f.GetValue(c) is IList list) f.SetValue(clone, Activator.CreateInstance(f.FieldType, list));
            }
            foreach (var child in original.transform.children.ToList()) Clone(child.gameObject, copy.transform);
            return copy;
        }

        static Component AddComponentCopy(this GameObject go, Component c)
        {
            var clone = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
            clone.gameObject = go;
            go.components.Add(clone);
            components.Add(clone);
            return clone;
        }

        static bool Active(Component c) => !c.destroyed && c.gameObject.live && (!(c is Behaviour b) || b.enabled);

        internal static void Call(object target, string name, params object[] args)
        {
            var key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = target.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, args.Select(a => a.GetType()).ToArray(), null);
                methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        /// <summary>As in Unity, an exception in one script is logged and the frame goes on.</summary>
        internal static void Report(Exception e)
        {
            lastError = e;
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace?.Split('\n')[0]);
        }

        internal static void Frame()
        {
            List<Component> waiting;
            while ((waiting = Live().Where(c => !started.Contains(c) && Active(c)).ToList()).Count > 0)
                foreach (var c in waiting)
                    if (started.Add(c) && Active(c)) Call(c, "Start");
            // FixedUpdate runs exactly once per frame, before Update, in this stub, and LateUpdate
            // is never sent; Unity runs FixedUpdate zero or more times per frame on its own fixed
            // clock.
            foreach (var message in new[] { "FixedUpdate", "Update" })
                foreach (var c in Live().Where(started.Contains).ToList())
                    if (Active(c)) Call(c, message);
            foreach (var (owner, routine) in coroutines.ToList())
            {
                if (owner.destroyed) continue;
                bool more;
                // Whatever a step yields, the next step runs on the next frame; unlike Unity,
                // yield instructions such as WaitForSeconds are not waited out.
                try { more = routine.MoveNext(); }
                catch (Exception e) { Report(e); more = false; }
                if (!more) coroutines.Remove((owner, routine));
            }
            foreach (var o in pendingDestroy.ToList()) DestroyNow(o);
            pendingDestroy.Clear();
            Input.EndFrame();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A class here, so a missing scene is null; Unity's Scene is a struct, checked with IsValid
    /// and isLoaded.
    /// </summary>
    public class Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        internal bool loaded = true;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>
        /// The scene is built and awoken before this call returns; Unity completes such a load in
        /// the next frame.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Engine.LoadScene(name, mode == LoadSceneMode.Single);

        public static bool UnloadScene(string name)
        {
            var scene = Engine.scenes.FirstOrDefault(s => s.name == name);
            if (scene != null) Engine.Unload(scene);
            return scene != null;
        }
    }
}
