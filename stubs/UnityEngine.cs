// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.SceneManagement):
// a plain stand-in, not a rebuilt engine. It holds the members the scripts call, and PlayerLoop,
// through which a host (the example, the tests) runs frames and clears the scene. Renderers,
// physics bodies, audio sources and animators only keep what they were told.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a null reference is false here; Unity's operator also gives false for a destroyed
        /// object.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Checks only each object's own active flag and includes every component, whereas Unity
        /// also leaves out objects under an inactive parent and disabled behaviours.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, whereas Unity's CreateInstance also calls the new instance's
        /// Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            // As Unity's serializer does, no serialized string, list or array is left null.
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = field.FieldType;
                if (field.GetValue(component) != null) continue;
                if (type == typeof(string)) field.SetValue(component, "");
                else if (type.IsArray) field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(component, Activator.CreateInstance(type));
            }
            components.Add(component);
            if (activeSelf) component.Enable();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Switches only this object's components and its children keep running, whereas in Unity
        /// an inactive parent deactivates its whole hierarchy.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            activeSelf = value;
            foreach (var component in components.ToList())
            {
                if (value) component.Enable();
                else component.Message("OnDisable");
            }
            // Unity stops the coroutines of an object that is turned off.
            if (!value) PlayerLoop.routines.RemoveAll(r => r.owner.gameObject == this);
        }

        /// <summary>Calls the named method on every component, as Unity does.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // When no component has the method nothing happens, whereas Unity's SendMessage logs
            // an error by default for a message with no receiver.
            foreach (var component in components.ToList()) component.Message(methodName, value);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() =>
            transform.SelfAndDescendants().Where(t => t.gameObject.activeSelf)
                .SelectMany(t => t.gameObject.components).OfType<T>().ToArray();
        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Message("Awake");
            }
            Message("OnEnable");
        }

        /// <summary>Calls a message method if the script has one; an exception is logged, as in Unity.</summary>
        internal void Message(string method, object value = null)
        {
            var info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info == null) return;
            try
            {
                info.Invoke(this, BindingFlags.DoNotWrapExceptions, null,
                    info.GetParameters().Length == 0 ? null : new[] { value }, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Starts even on an inactive object and returns nothing. Unity refuses with an error on an
        /// inactive object, and returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain world position: moving a parent does not move its children, unlike Unity, where
        /// a child's position follows its parent.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = new(1, 1, 1);
        private readonly List<Transform> children = new();
        private Transform parent;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        internal IEnumerable<Transform> SelfAndDescendants() =>
            children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? new(x / magnitude, y / magnitude) : zero;
        public static Vector2 operator *(Vector2 v, float d) => new(v.x * d, v.y * d);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 right => new(1, 0, 0);
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 v, float d) => new(v.x * d, v.y * d, v.z * d);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public readonly record struct Color(float r, float g, float b, float a)
    {
        public static Color white => new(1, 1, 1, 1);
    }

    public readonly record struct Color32(byte r, byte g, byte b, byte a)
    {
        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class Mathf
    {
        public static float Abs(float f) => MathF.Abs(f);
        public static float Repeat(float t, float length) => Math.Clamp(t - MathF.Floor(t / length) * length, 0, length);
    }

    public static class Random
    {
        private static readonly System.Random generator = new();
        public static float value => (float)generator.NextDouble();
        /// <summary>max is exclusive, as in Unity's int overload.</summary>
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => LogError(exception.GetType().Name + ": " + exception.Message);
    }

    public enum KeyCode { A, D, E, S, W, Escape }

    public static class Input
    {
        /// <summary>Set by the host: keys held down, and keys pressed in this frame.</summary>
        public static readonly HashSet<KeyCode> held = new(), pressed = new();
        public static bool GetKey(KeyCode key) => held.Contains(key) || pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public static class Application
    {
        /// <summary>Set by Quit; the host ends when it sees it.</summary>
        public static bool quitRequested { get; internal set; }
        /// <summary>
        /// Only sets the flag, whereas Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    public class RequireComponentAttribute : Attribute { public RequireComponentAttribute(Type requiredComponent) { } }

    /// <summary>Kept in a file in the working folder, so a value survives a restart.</summary>
    public static class PlayerPrefs
    {
        private const string FilePath = "PlayerPrefs.json";
        public static void SetInt(string key, int value) => KeyFile.Write(FilePath, key, value);
        public static int GetInt(string key) => KeyFile.Read(FilePath).TryGetValue(key, out var v) ? v.GetInt32() : 0;
        public static bool HasKey(string key) => KeyFile.Read(FilePath).ContainsKey(key);
        /// <summary>SetInt already writes the file.</summary>
        public static void Save() { }
    }

    /// <summary>A JSON file of values by key, read and written whole; PlayerPrefs and ES3 keep theirs so.</summary>
    internal static class KeyFile
    {
        public static Dictionary<string, JsonElement> Read(string path) => File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
            : new();

        public static void Write<T>(string path, string key, T value)
        {
            var values = Read(path);
            values[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }

    /// <summary>
    /// No gravity or collisions: the velocity is only added to the position in RunFrame, while
    /// Unity's Rigidbody2D falls under gravity by default.
    /// </summary>
    public class Rigidbody2D : Component { public Vector2 velocity; }
    public class Collider2D : Component { }
    public class Sprite : Object { }
    public class SpriteRenderer : Component { public Sprite sprite; }
    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip lastPlayed { get; private set; }
        public void PlayOneShot(AudioClip clip) => lastPlayed = clip;
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, bool> bools = new();
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    /// <summary>
    /// The stand-in's own player loop. RunFrame runs one frame: Start where due, FixedUpdate,
    /// bodies moved by their velocity, Update, then coroutines resumed.
    /// </summary>
    public static class PlayerLoop
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new();
            public int frame;
            public Func<bool> ready;
        }

        internal static readonly List<Routine> routines = new();
        private static double scaledTime, realTime;
        private static int frame;

        /// <summary>Runs at once up to the first yield, as in Unity.</summary>
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
        }

        private static void Step(Routine r)
        {
            while (r.stack.Count > 0)
            {
                bool more;
                try { more = r.stack.Peek().MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    r.stack.Pop();
                    continue;
                }
                r.frame = frame;
                switch (r.stack.Peek().Current)
                {
                    case IEnumerator nested:
                        r.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        double until = scaledTime + wait.seconds - 1e-6;
                        r.ready = () => scaledTime >= until;
                        return;
                    case WaitForSecondsRealtime wait:
                        double realUntil = realTime + wait.seconds - 1e-6;
                        r.ready = () => realTime >= realUntil;
                        return;
                    default:
                        r.ready = null;
                        return;
                }
            }
            routines.Remove(r);
        }

        /// <summary>
        /// Runs one FixedUpdate per call whatever the frame's length, whereas Unity runs
        /// FixedUpdate on its own fixed step, zero or several times a frame.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            frame++;
            realTime += seconds;
            scaledTime += seconds * Time.timeScale;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time = (float)scaledTime;

            foreach (var c in ActiveComponents().Where(c => !c.started))
            {
                c.started = true;
                c.Message("Start");
            }
            if (Time.deltaTime > 0)
            {
                Send("FixedUpdate");
                foreach (var body in ActiveComponents().OfType<Rigidbody2D>())
                    body.transform.position += body.velocity * Time.deltaTime;
            }
            Send("Update");
            foreach (var r in routines.ToList())
            {
                if (routines.Contains(r) && r.frame < frame && (r.ready == null || r.ready())) Step(r);
            }
            Input.pressed.Clear();
        }

        private static void Send(string message)
        {
            foreach (var c in ActiveComponents().Where(c => c.started)) c.Message(message);
        }

        private static IEnumerable<Component> ActiveComponents() =>
            GameObject.all.ToList().SelectMany(g => g.components.ToList()).Where(c => c.gameObject.activeSelf && c.awoken);

        /// <summary>Empties the scene and resets time, input, loaded scenes and the packages' states, for tests.</summary>
        public static void Clear()
        {
            GameObject.all.Clear();
            routines.Clear();
            Input.held.Clear();
            Input.pressed.Clear();
            scaledTime = realTime = frame = 0;
            Time.time = Time.deltaTime = 0;
            Time.timeScale = 1;
            Application.quitRequested = false;
            Cursor.visible = true;
            AddressableAssets.Addressables.loadedScenes.Clear();
            AddressableAssets.Addressables.sceneBuilders.Clear();
            Lean.Localization.LeanLocalization.CurrentLanguage = null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public class UnityEvent
    {
        private UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
}
