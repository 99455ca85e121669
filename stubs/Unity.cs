// Stand-in for the Unity engine, the host, which does not run here: the members that the scripts and
// the example call. Engine, at the end, is the host's side: scenes, the frame loop and field setting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        public static implicit operator bool(Object o) => o != null && !o.destroyed;
        /// <summary>
        /// Destroys at once, unlike Unity, where the object lives on until after the current Update
        /// loop.
        /// </summary>
        public static void Destroy(Object o) { if (o) o.Kill(); }
        internal virtual void Kill() => destroyed = true;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// Only flips the flag, unlike Unity: no OnEnable or OnDisable is sent, and Engine.Frame
        /// still runs the scripts of an inactive object.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this, name = name };
            components.Add(c);
            if (!Engine.loading) Engine.Send(c, "Awake");
            return c;
        }

        public T GetComponent<T>() where T : class => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : class => components.Where(c => c).OfType<T>().ToArray();
        /// <summary>
        /// Finds inactive objects too, while Unity's Find returns only active ones.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name);

        internal override void Kill()
        {
            base.Kill();
            Engine.objects.Remove(this);
            foreach (var c in components) c.Kill();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { public bool enabled = true; }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Runs to the first yield at once, as Unity does.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            if (routine.MoveNext()) Engine.coroutines.Add(c);
            return c;
        }

        public void StopCoroutine(Coroutine c) => Engine.coroutines.Remove(c);
        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(c => c.owner == this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool Waiting => routine.Current is WaitForSecondsRealtime w && Time.realtimeSinceStartup < w.until;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float until;
        public WaitForSecondsRealtime(float seconds) => until = Time.realtimeSinceStartup + seconds;
    }

    public class Transform : Component
    {
        // No parent rotation or scale: a child sits at its parent's position plus localPosition.
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion rotation;
        public Vector3 position => parent ? parent.position + localPosition : localPosition;
        public Vector3 eulerAngles => new(0, 0, rotation.z);
        public Vector3 up => new(-Mathf.Sin(rotation.z * Mathf.Deg2Rad), Mathf.Cos(rotation.z * Mathf.Deg2Rad), 0);
        public Vector3 right => new(Mathf.Cos(rotation.z * Mathf.Deg2Rad), Mathf.Sin(rotation.z * Mathf.Deg2Rad), 0);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static Vector2 up => new(0, 1);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        // 2D only: the turn about z, kept from 0 to 360 as Unity reports it.
        internal float z;
        public static Quaternion Euler(float x, float y, float z) => new() { z = (z % 360f + 360f) % 360f };
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public static float Round(float f) => MathF.Round(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sin(float f) => MathF.Sin(f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color green => new(0, 1, 0, 1);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime => Engine.FrameTime * timeScale;
        public static float realtimeSinceStartup => Engine.frames * Engine.FrameTime;
    }

    public enum KeyCode { None, Space, Escape, LeftArrow, RightArrow, A, D, E, F, Q }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new(), before = new();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
        // Only the axis and the button that the scripts read: "Horizontal" and "Jump".
        public static float GetAxisRaw(string axis) =>
            (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
        public static bool GetButton(string button) => GetKey(KeyCode.Space);
        public static bool GetButtonDown(string button) => GetKeyDown(KeyCode.Space);
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new();
        /// <summary>
        /// Uses string.GetHashCode, which .NET randomizes per process, so hashes differ between
        /// runs, unlike Unity's fixed ones; within one run the same name still gives the same hash.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(int id) => bools.GetValueOrDefault(id);
    }

    public class SpriteRenderer : Component { public bool flipX; }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        float speed, lifetime, size;
        public bool isEmitting { get; private set; }
        public MainModule main => new(this);
        public void Play() => isEmitting = true;
        /// <summary>
        /// Both arguments are ignored and nothing is cleared, while Unity's StopEmittingAndClear
        /// also removes the live particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isEmitting = false;

        // Writes through to its system, as Unity's module struct does.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;
            public MinMaxCurve startSpeed { get => system.speed; set => system.speed = value.constant; }
            public MinMaxCurve startLifetime { get => system.lifetime; set => system.lifetime = value.constant; }
            public MinMaxCurve startSize { get => system.size; set => system.size = value.constant; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float f) => new() { constant = f };
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first Camera on any object, with no tag or enabled check, while Unity
        /// returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) => Console.WriteLine($"gizmo: line {from} to {to} {color}");
        public static void DrawWireCube(Vector3 center, Vector3 size) => Console.WriteLine($"gizmo: wire cube at {center} size {size} {color}");
        public static void DrawWireSphere(Vector3 center, float radius) => Console.WriteLine($"gizmo: wire sphere at {center} radius {radius} {color}");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"warning: {message}");
    }

    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// Ignored here: AddComponent adds no required component, unlike Unity.
    /// </summary>
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>The host's side: what Unity itself does with scenes, frames and the inspector.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Coroutine> coroutines = new();
        static readonly Dictionary<string, Action> scenes = new();
        internal static string scene, pendingScene;
        internal static bool loading;
        internal static int frames;
        static double fixedTime;
        const BindingFlags All = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>A scene's build creates its objects and sets their fields, as Unity's serializer does.</summary>
        public static void Register(string name, Action build) => scenes[name] = build;

        public static void Load(string name)
        {
            foreach (var o in objects.ToArray()) o.Kill();
            coroutines.Clear();
            pendingScene = null;
            scene = name;
            loading = true;
            scenes[name]();
            loading = false;
            Broadcast("Awake");
        }

        /// <summary>One frame of 1/60 s of unscaled time with these keys held.</summary>
        public static void Frame(params KeyCode[] keys)
        {
            frames++;
            (Input.before, Input.held) = (Input.held, new HashSet<KeyCode>(keys));
            foreach (var b in Scripts().Where(b => !b.started)) { b.started = true; Send(b, "Start"); }
            for (fixedTime += FrameTime * Time.timeScale; fixedTime >= Time.fixedDeltaTime - 1e-6; fixedTime -= Time.fixedDeltaTime)
            {
                Broadcast("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Broadcast("Update");
            foreach (var c in coroutines.ToArray())
                if (!c.owner || !c.Waiting && coroutines.Contains(c) && !c.routine.MoveNext()) coroutines.Remove(c);
            if (pendingScene != null) Load(pendingScene);
        }

        public static void Broadcast(string message)
        {
            foreach (var b in Scripts()) Send(b, message);
        }

        static MonoBehaviour[] Scripts() => objects.ToArray().SelectMany(o => o.GetComponents<MonoBehaviour>()).Where(b => b.enabled).ToArray();

        // Messages are found by name, private ones included, as Unity does.
        internal static void Send(Component c, string message)
        {
            for (var t = c.GetType(); c && t != null; t = t.BaseType)
                if (t.GetMethod(message, All) is { } m) { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null); return; }
        }

        public static FieldInfo Field(Component c, string name)
        {
            for (var t = c.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, All) is { } f) return f;
            return null;
        }

        /// <summary>Sets a serialized field, private ones included, as the inspector does; a string is parsed.</summary>
        public static void Set(Component c, string field, object value)
        {
            var f = Field(c, field) ?? throw new MissingFieldException(c.GetType().Name, field);
            f.SetValue(c, Convert(value, f.FieldType));
        }

        public static object Convert(object value, Type type) => value is string s && type != typeof(string)
            ? type.IsEnum ? Enum.Parse(type, s) : System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture)
            : value;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        // As in Unity, the load happens at the end of the frame.
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        public static Scene GetActiveScene() => new() { name = Engine.scene };
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        event Action<T0> calls;
        public void AddListener(Action<T0> call) => calls += call;
        public void Invoke(T0 arg) => calls?.Invoke(arg);
    }
}
