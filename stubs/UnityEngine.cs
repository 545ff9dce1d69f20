// UnityEngine::: stand-in for the Unity engine (UnityEngine with its SceneManagement, Events, Rendering, Audio and HDRP parts, and Unity.Collections).
// Objects, transforms, frames, scenes and box physics do their plain work; drawing and sound only keep what they're given: nothing is rendered or heard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Unity.Collections
{
    public enum Allocator { Temp }
}

namespace UnityEngine
{
    // ---- maths ----------------------------------------------------------

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        static Quaternion Axis(Vector3 axis, float deg)
        {
            float h = deg * Mathf.Deg2Rad / 2, s = (float)Math.Sin(h);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
        }
        /// <summary>z degrees about Z first, then x about X, then y about Y, as the engine turns them</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(Vector3.up, y) * Axis(Vector3.right, x) * Axis(Vector3.forward, z);
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            var f = forward.normalized; var r = Vector3.Cross(upwards, f).normalized; var u = Vector3.Cross(f, r);
            // the rotation whose columns are r, u and f, turned into a quaternion
            float m00 = r.x, m11 = u.y, m22 = f.z, tr = m00 + m11 + m22;
            if (tr > 0) { float s = (float)Math.Sqrt(tr + 1) * 2; return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4); }
            if (m00 > m11 && m00 > m22) { float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2; return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
            if (m11 > m22) { float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2; return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s); }
            { float s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2; return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s); }
        }
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z); var t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }
        /// <summary>back to the angles Euler takes, each in 0..360</summary>
        public Vector3 eulerAngles
        {
            get
            {
                var f = this * Vector3.forward; var r = this * Vector3.right; var u = this * Vector3.up;
                float ax = (float)Math.Asin(Mathf.Clamp(-f.y, -1f, 1f)), ay = (float)Math.Atan2(f.x, f.z), az = (float)Math.Atan2(r.y, u.y);
                return new Vector3(Mathf.Repeat(ax * Mathf.Rad2Deg, 360), Mathf.Repeat(ay * Mathf.Rad2Deg, 360), Mathf.Repeat(az * Mathf.Rad2Deg, 360));
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Random
    {
        static System.Random _rng = new System.Random();
        public static void InitState(int seed) => _rng = new System.Random(seed);
        /// <summary>min to max, both included</summary>
        public static float Range(float min, float max) => min + (float)_rng.NextDouble() * (max - min);
        /// <summary>min up to but not including max</summary>
        public static int Range(int min, int max) => max > min ? _rng.Next(min, max) : min;
    }

    // ---- objects ----------------------------------------------------------

    public class Object
    {
        bool _dead;
        public string name { get; set; } = "";

        internal virtual void Kill() => _dead = true;
        static bool Alive(Object o) => (object)o != null && !o._dead;
        /// <summary>the engine's rule: a destroyed object compares equal to null</summary>
        public static bool operator ==(Object a, Object b) => (object)a == null || (object)b == null ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroys at once, so the object compares equal to null straight after the call, unlike
        /// Unity, which destroys it after the current frame's updates.
        /// </summary>
        public static void Destroy(Object o) { if (Alive(o)) o.Kill(); }
        public static void DontDestroyOnLoad(Object target) => (target as GameObject ?? (target as Component)?.gameObject)?.transform.root.gameObject.MoveTo(SceneManager.Kept);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.parts.OfType<T>()).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>a copy of the prefab with all its components and children, under the parent at that place</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copy = Clone(original, parent);
            copy.name = original.name + "(Clone)";
            copy.transform.SetPositionAndRotation(position, rotation);
            return copy;
        }
        static GameObject Clone(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { layer = original.layer, tag = original.tag };
            copy.transform.SetParent(parent, false);
            var t = original.transform;
            copy.transform.localPosition = t.localPosition; copy.transform.localRotation = t.localRotation; copy.transform.localScale = t.localScale;
            foreach (var c in original.parts.Where(c => !(c is Transform)))
            {
                // A shallow copy: fields that point at the original's components or children keep
                // pointing there. A behaviour whose Start has already run stays marked as started,
                // so its copy never gets Start. Unity instead repoints references inside the
                // copied hierarchy and starts every copy.
                var part = (Component)c.MemberwiseClone();
                copy.Attach(part);
                // Awake runs on each copied part even when the copy is inactive, and before its
                // children are copied, unlike Unity, which calls it once the whole copy exists and
                // only on active objects.
                GameObject.Message(part, "Awake");
            }
            foreach (var child in t.children.ToList()) Clone(child.gameObject, copy.transform);
            copy.SetActive(original.activeSelf);
            return copy;
        }
    }

    public enum PrimitiveType { Sphere, Cylinder, Cube }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> parts = new List<Component>();
        bool _active = true;
        Scene _scene;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            _scene = SceneManager.GetActiveScene();
            Live.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Scene scene => transform.parent == null ? _scene : transform.root.gameObject.scene;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only flips the flag: no Awake, OnEnable or OnDisable runs, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => _active = value;
        internal void MoveTo(Scene s) => _scene = s;

        internal void Attach(Component c) { c.gameObject = this; parts.Add(c); }
        /// <summary>adds the component and runs its Awake</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // Awake runs even on an inactive object, unlike Unity, which defers it until the
            // object is active.
            Message(c, "Awake");
            return c;
        }
        public T GetComponent<T>() => parts.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => !includeInactive && !activeInHierarchy ? new T[0]
            : parts.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            return go;
        }

        internal override void Kill()
        {
            base.Kill();
            foreach (var c in transform.children.ToList()) c.gameObject.Kill();
            foreach (var c in parts.ToList()) c.Kill();
            transform.parent?.children.Remove(transform);
            Live.Remove(this);
        }

        // ---- the engine's messages (Awake, Start, Update), found by name as the engine does
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal static void Message(object target, string message)
        {
            var key = (target.GetType(), message);
            if (!Messages.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = m;
            }
            // as in the engine, a message that throws is logged and the frame goes on
            try { m?.Invoke(target, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Error  : Unity] " + e.InnerException); }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        internal override void Kill() { base.Kill(); if (!(this is Transform)) gameObject.parts.Remove(this); }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public sealed class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => _parent;
        public Transform root => _parent == null ? this : _parent.root;
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var pos = position; var rot = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            // Only position and rotation are restored, so localScale stays as it was, unlike
            // Unity, which also adjusts it to keep the world scale.
            if (worldPositionStays) SetPositionAndRotation(pos, rot);
        }
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 TransformPoint(Vector3 p)
        {
            var q = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? q : _parent.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = Quaternion.Inverse(localRotation) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }
    }

    // ---- frames -------------------------------------------------------------

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        /// <summary>one frame as the engine runs it: time moves on, each live behaviour gets Start once, then Update</summary>
        public static void RunFrame(float dt = 0.02f)
        {
            deltaTime = dt; time += dt;
            var live = GameObject.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.parts.OfType<MonoBehaviour>()).ToList();
            foreach (var b in live.Where(b => !b.started)) { b.started = true; GameObject.Message(b, "Start"); }
            foreach (var b in live) if (b != null) GameObject.Message(b, "Update");
        }
    }

    // ---- physics: box colliders only -----------------------------------------

    public enum QueryTriggerInteraction { Ignore }

    /// <summary>
    /// Carries only the point and normal, unlike Unity's, which also gives the distance, the
    /// collider and more.
    /// </summary>
    public struct RaycastHit { public Vector3 point, normal; }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>the box in the world: its centre, its three axes and its half extents along them</summary>
        internal void World(out Vector3 c, out Vector3[] axes, out float[] ext)
        {
            var s = transform.lossyScale;
            c = transform.TransformPoint(center);
            axes = Physics.Axes(transform.rotation);
            ext = new[] { Math.Abs(s.x * size.x) / 2, Math.Abs(s.y * size.y) / 2, Math.Abs(s.z * size.z) / 2 };
        }
        public override Bounds bounds
        {
            get
            {
                World(out var c, out var a, out var e);
                float Span(Func<Vector3, float> k) => 2 * (Math.Abs(k(a[0])) * e[0] + Math.Abs(k(a[1])) * e[1] + Math.Abs(k(a[2])) * e[2]);
                return new Bounds(c, new Vector3(Span(v => v.x), Span(v => v.y), Span(v => v.z)));
            }
        }
    }

    public static class Physics
    {
        internal static Vector3[] Axes(Quaternion r) => new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
        static IEnumerable<BoxCollider> Boxes(int mask, QueryTriggerInteraction q) => Object.FindObjectsOfType<BoxCollider>()
            .Where(c => (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        /// <summary>the nearest box the ray enters within maxDistance; a box the ray starts inside isn't hit</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            hit = default; bool any = false; var d = direction.normalized;
            foreach (var box in Boxes(layerMask, q))
            {
                box.World(out var c, out var ax, out var ext);
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity; Vector3 normal = default;
                for (int i = 0; i < 3; i++)
                {
                    float p = Vector3.Dot(origin - c, ax[i]), v = Vector3.Dot(d, ax[i]);
                    if (Math.Abs(v) < 1e-7f) { if (Math.Abs(p) > ext[i]) exit = -1; continue; }
                    float t0 = (-ext[i] - p) / v, t1 = (ext[i] - p) / v;
                    if (t0 > t1) (t0, t1) = (t1, t0);
                    if (t0 > enter) { enter = t0; normal = ax[i] * (v > 0 ? -1 : 1); }
                    exit = Math.Min(exit, t1);
                }
                if (enter < 0 || enter > exit || enter > maxDistance) continue;
                maxDistance = enter; any = true;
                hit = new RaycastHit { point = origin + d * enter, normal = normal };
            }
            return any;
        }

        /// <summary>whether the turned box overlaps any box collider, by the separating axis test</summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction q)
        {
            var a = Axes(orientation); var ea = new[] { halfExtents.x, halfExtents.y, halfExtents.z };
            float R(Vector3[] ax, float[] e, Vector3 l) => Math.Abs(Vector3.Dot(ax[0], l)) * e[0] + Math.Abs(Vector3.Dot(ax[1], l)) * e[1] + Math.Abs(Vector3.Dot(ax[2], l)) * e[2];
            return Boxes(layerMask, q).Any(box =>
            {
                box.World(out var cb, out var b, out var eb);
                var t = cb - center;
                return a.Concat(b).Concat(a.SelectMany(x => b.Select(y => Vector3.Cross(x, y))))
                    .All(l => l.sqrMagnitude < 1e-10f || Math.Abs(Vector3.Dot(t, l)) < R(a, ea, l) + R(b, eb, l));
            });
        }
    }

    public static class LayerMask
    {
        // the engine's own layers; the game's named layers aren't set up in this stand-in
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
    }

    // ---- drawing: kept, not rendered ------------------------------------------

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; private set; }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        /// <summary>
        /// The channel is ignored and every call writes uv, unlike Unity, where channel 1 and up
        /// fill uv2 and the later sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> u) => uv = u.ToArray();
        /// <summary>
        /// The submesh is ignored, and the bounds stay as they were until RecalculateBounds. Unity
        /// instead sets only that submesh's triangles and recalculates the bounds.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z));
            var max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z));
            bounds = new Bounds((min + max) / 2, max - min);
        }
        /// <summary>each vertex's normal: the sum of its triangles' face normals, normalised</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                var f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader, unlike Unity, which gives null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, object> _values;
        readonly HashSet<string> _keywords;
        public Shader shader { get; }
        public int renderQueue { get; set; } = 2000;
        public Material(Shader shader) { this.shader = shader; _values = new Dictionary<string, object>(); _keywords = new HashSet<string>(); }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            _values = new Dictionary<string, object>(source._values); _keywords = new HashSet<string>(source._keywords);
        }
        /// <summary>the stand-in's shaders take any property they're given</summary>
        public bool HasProperty(string property) => shader != null;
        public void SetColor(string property, Color c) => _values[property] = c;
        public void SetFloat(string property, float f) => _values[property] = f;
        public void SetTexture(string property, Texture t) => _values[property] = t;
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Clamp }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Keeps only the size: the format and mip chain are ignored and no pixels are held.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        /// <summary>takes the PNG's size from its header; false on bytes that aren't a PNG</summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Only PNG is recognised, unlike Unity, which also loads JPG; nothing but the width
            // and height comes from the data.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig)) return false;
            int Int(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            tex.width = Int(16); tex.height = Int(20);
            return true;
        }
    }

    public sealed class Sprite : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    }

    public sealed class MeshRenderer : Renderer { }

    public enum LightType { Point }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear }
    public enum ParticleSystemSimulationSpace { World }
    public enum ParticleSystemShapeType { Cone }
    public enum ParticleSystemRenderMode { Mesh }

    /// <summary>particles aren't simulated: its modules are plain values, and Emit only counts</summary>
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float value) => new MinMaxCurve(value, value);
        }
        public sealed class MainModule
        {
            public bool playOnAwake = true, loop = true, startSize3D, startRotation3D;
            public float duration = 5f, gravityModifier;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime, startSpeed, startSizeX, startSizeY, startSizeZ, startRotationX, startRotationY, startRotationZ;
            public ParticleSystemSimulationSpace simulationSpace;
        }
        public sealed class EmissionModule { public MinMaxCurve rateOverTime; }
        public sealed class ShapeModule { public ParticleSystemShapeType shapeType; public float angle, radius; }
        public sealed class RotationOverLifetimeModule { public bool enabled, separateAxes; public MinMaxCurve x, y, z; }
        public sealed class LimitVelocityOverLifetimeModule { public bool enabled; public MinMaxCurve limit; public float dampen; }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public RotationOverLifetimeModule rotationOverLifetime { get; } = new RotationOverLifetimeModule();
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get; } = new LimitVelocityOverLifetimeModule();
        public int particleCount { get; private set; }

        // the engine gives every particle system its renderer
        void Awake() => gameObject.AddComponent<ParticleSystemRenderer>();
        public void Emit(int count) => particleCount = Math.Min(main.maxParticles, particleCount + count);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => particleCount = 0;
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
    }

    // ---- sound: kept, not heard -----------------------------------------------

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        int _channels;
        float[] _data;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, _channels = channels, _data = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples)
        {
            int at = offsetSamples * _channels;
            Array.Copy(data, 0, _data, at, Math.Min(data.Length, _data.Length - at));
            return true;
        }
    }

    public enum AudioRolloffMode { Linear }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        /// <summary>what it has played, for a run to read back</summary>
        public readonly List<(AudioClip clip, float volume)> played = new List<(AudioClip clip, float volume)>();
        public void PlayOneShot(AudioClip clip, float volumeScale) => played.Add((clip, volumeScale));
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum LightUnit { Lumen }

    public sealed class HDAdditionalLightData : MonoBehaviour
    {
        public LightUnit lightUnit { get; set; }
        public float intensity { get; set; }
        public float range { get; set; }
        public Color color { get; set; }
    }

    public static class HDMaterial
    {
        /// <summary>nothing to rebuild: no renderer is stood in for</summary>
        public static void ValidateMaterial(Material material) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase { }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in _calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        internal int handle;
    }

    public static class SceneManager
    {
        static int _handles;
        static Scene _active = new Scene { name = "Untitled", handle = ++_handles };
        internal static readonly Scene Kept = new Scene { name = "DontDestroyOnLoad", handle = -1 };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => _active;

        /// <summary>makes the scene the active one, where new objects go; Single destroys all that DontDestroyOnLoad doesn't keep</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var g in GameObject.Live.Where(g => g.transform.parent == null && g.scene.handle != Kept.handle).ToList()) Object.Destroy(g);
            // The load happens at once and any name is accepted. An Additive load also becomes the
            // active scene. Unity instead finishes loading on the next frame, fails on a scene not
            // in the build and leaves the active scene alone on an Additive load.
            _active = new Scene { name = sceneName, handle = ++_handles };
            sceneLoaded?.Invoke(_active, mode);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.MoveTo(scene);
    }
}
