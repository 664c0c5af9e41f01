// Stand-in for the Unity engine (UnityEngine): objects, components, a frame loop, keys and time.
// It runs no renderer; EngineLoop.Frame plays one engine frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name = "";
        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) =>
            a is null ? !Alive(b) : b is null ? !Alive(a) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object o) { if (o is not null) EngineLoop.pending.Add(o); }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object =>
            FindObjectsByType(typeof(T), mode).Cast<T>().ToArray();
        /// <summary>
        /// The sort mode is ignored here: results come in object creation order, then component
        /// order, whereas Unity sorts by instance ID when InstanceID is asked for.
        /// </summary>
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode mode) =>
            EngineLoop.objects.Where(g => g && g.activeInHierarchy)
                .SelectMany(g => g.components).Where(c => c && type.IsInstanceOfType(c)).ToArray();
    }

    public enum FindObjectsSortMode { None, InstanceID }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>With typeof(RectTransform) among the components, the transform is a RectTransform.</summary>
        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            EngineLoop.objects.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }
        /// <summary>
        /// Only the flag changes in this stub; Unity also sends OnEnable or OnDisable to the
        /// object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// Only Awake is sent here, even to an inactive object. Unity waits until the object is
        /// active before sending Awake, and it also sends OnEnable and, before the first Update,
        /// Start.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            EngineLoop.Call(component, "Awake");
            return component;
        }
        public T GetComponent<T>() => components.Where(c => c).OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform value)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
        }
        internal IEnumerable<Transform> Children => children;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    public class Rigidbody : Component { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
        public static Color clear => new(0, 0, 0, 0);
        public static Color red => new(1, 0, 0);
        public static Color blue => new(0, 0, 1);
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture2D : Object
    {
        readonly Color[] pixels;
        public int width { get; }
        public int height { get; }
        /// <summary>
        /// The format and mip-chain arguments are ignored here; Unity uses them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Does nothing in this stub; in Unity, Apply uploads the pixels set so far to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored and only the texture is kept, unlike Unity, where they
        /// set the sprite's area and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Equal to time here, since no time scale exists; in Unity it differs from time whenever
        /// Time.timeScale is not 1.
        /// </summary>
        public static float unscaledTime => time;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new();
        public static bool anyKeyDown => down.Count > 0;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>Keys are pressed for one frame, so held is the same as down.</summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);
    }

    /// <summary>Not Unity's: the stand-in's own frame loop, driven by the example and the tests.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Object> pending = new();

        /// <summary>Drops every object and starts time again, as a new game process would.</summary>
        public static void Reset()
        {
            foreach (var o in objects.SelectMany(g => g.components.Prepend<Object>(g))) o.destroyed = true;
            objects.Clear();
            pending.Clear();
            Time.frameCount = 0;
            Time.time = 0;
        }

        /// <summary>One frame: sets its keys and time, runs Update on live, active behaviours, then the pending destroys.</summary>
        public static void Frame(float deltaTime, params KeyCode[] keys)
        {
            Input.down = new HashSet<KeyCode>(keys);
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var behaviour in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                if (behaviour && behaviour.gameObject.activeInHierarchy) Call(behaviour, "Update");
            while (pending.Count > 0)
            {
                var o = pending[0];
                pending.RemoveAt(0);
                Kill(o);
            }
            Input.down = new HashSet<KeyCode>();
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            o.destroyed = true;
            if (o is GameObject g)
            {
                foreach (var child in g.transform.Children.ToArray()) Kill(child.gameObject);
                foreach (var component in g.components.ToArray()) Kill(component);
                g.transform.SetParent(null);
                objects.Remove(g);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                Call(c, "OnDestroy");
            }
        }

        internal static void Call(Component component, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method == null) continue;
                method.Invoke(component, null);
                return;
            }
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }
}
