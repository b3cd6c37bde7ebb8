// Part of the stand-in for the Unity engine: renderer, materials, camera, audio and GUI as plain state holders; physics (rays and triggers over collider geometry) and the host-driven mouse.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material shared;
        [NonSerialized] bool ownsMaterial;
        MaterialPropertyBlock block = new MaterialPropertyBlock();

        // .material gives this renderer's own copy of the shared material, made on first use (then shared too).
        public Material material
        {
            get
            {
                if (!ownsMaterial) shared = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                ownsMaterial = true;
                return shared;
            }
            set
            {
                shared = value;
                ownsMaterial = true;
            }
        }

        public Material sharedMaterial
        {
            get => shared ??= new Material { name = "Default-Material" };
            set
            {
                shared = value;
                ownsMaterial = false;
            }
        }

        /// <summary>
        /// Unity keeps one material per sub-mesh, but this stub holds only one: the getter gives a
        /// one-element array, and the setter keeps only the first element, or sets the material to
        /// null when the array is null.
        /// </summary>
        public Material[] materials { get => new[] { material }; set => material = value?.FirstOrDefault(); }
        public Material[] sharedMaterials { get => new[] { sharedMaterial }; set => sharedMaterial = value?.FirstOrDefault(); }
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unlike Unity, where a renderer's bounds enclose its drawn geometry in world space, this
        /// stub always gives a zero-size box at the object's position.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public string sortingLayerName { get; set; } = "Default";

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties?.Copy() ?? new MaterialPropertyBlock();
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.colors = new Dictionary<string, Color>(block.colors);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        float startWidth = 1f, endWidth = 1f;
        Color startColor = Color.white, endColor = Color.white;

        public void SetVertexCount(int count) => Array.Resize(ref positions, Math.Max(0, count));
        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    // A prefab declares a mesh by its vertices and triangles (see Prefabs.ParseElement); colliders hit its triangles.
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        internal Material() { }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            shader = source.shader;
            props = new Dictionary<string, object>(source.props);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => props.TryGetValue("_MainTex", out var t) ? t as Texture : null; set => props["_MainTex"] = value; }

        public void SetColor(string propertyName, Color color) => props[propertyName] = color;
        public Color GetColor(string propertyName) => props.TryGetValue(propertyName, out var c) && c is Color col ? col : propertyName == "_Color" ? Color.white : default;
        public void SetFloat(string propertyName, float value) => props[propertyName] = value;
        public void SetInt(string propertyName, int value) => props[propertyName] = (float)value;
        public void SetTexture(string propertyName, Texture texture) => props[propertyName] = texture;
        public void SetVector(string propertyName, Vector4 vector) => props[propertyName] = vector;
        public Vector4 GetVector(string propertyName) => props.TryGetValue(propertyName, out var v) && v is Vector4 vec ? vec : default;
        public void SetMatrix(string propertyName, Matrix4x4 matrix) => props[propertyName] = matrix;

        // No shader source exists: a property is known once set, plus the common colour and main texture.
        public bool HasProperty(string propertyName) => props.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex";
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void AddColor(string name, Color value) => colors[name] = value;
        public void Clear() => colors.Clear();
        internal MaterialPropertyBlock Copy() => new MaterialPropertyBlock { colors = new Dictionary<string, Color>(colors) };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, Texture> globals = new Dictionary<string, Texture>();

        // Shaders are not compiled here: each name gives one named shader object.
        public static Shader Find(string name)
        {
            // Unity's Shader.Find gives null for a name it does not know, but this stub makes a
            // shader for any name and then keeps giving back that same object until it is
            // destroyed.
            if (!shaders.TryGetValue(name, out var s) || !s) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalTexture(string propertyName, Texture tex) => globals[propertyName] = tex;
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height) { }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// The mip level is ignored here. Unity gives the smaller pixel array of the requested
        /// level, but this stub always gives a copy of the full-size pixels.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            colors.CopyTo(pixels, 0);
        }

        public void Apply()
        {
            // Nothing to upload: there is no graphics device.
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object { }

    public sealed class Font : Object { }

    public enum TextAnchor
    {
        UpperCenter = 1
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    // A pinhole camera over Screen's size: enough for world/screen/viewport conversions.
    public class Camera : Behaviour
    {
        public static Camera main => allCameras.FirstOrDefault(c => c.tag == "MainCamera");
        public static Camera[] allCameras => Engine.FindLive(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray();
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool isOrthoGraphic { get; set; }
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);
        /// <summary>
        /// Unity lets each camera set its orthographic size, but this stub has no such property, so
        /// an orthographic camera always spans 5 units above and below its centre.
        /// </summary>
        const float OrthoSize = 5f;

        float Aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;
        float HalfHeight(float z) => isOrthoGraphic ? OrthoSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (h * Aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * h * Aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));

        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public enum FogMode { }

    public sealed class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
        public static Material skybox { get; set; }
    }

    // Rays and triggers over the enabled colliders of active objects. Rays hit trigger colliders too (Unity 4's
    // raycastsHitTriggers). The trigger step, run by the frame loop before Update, pairs a trigger with another
    // collider on another object when one of them belongs to a Rigidbody (on its object or a parent) and their
    // world bounds overlap; both objects' scripts get OnTriggerEnter, OnTriggerStay and OnTriggerExit(Collider other).
    public static class Physics
    {
        internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool any = false;
            foreach (Collider c in Engine.FindLive(typeof(Collider)))
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out var hit, maxDistance) && (!any || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    any = true;
                }
            return any;
        }

        static Rigidbody Body(Collider c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<Rigidbody>() is Rigidbody r) return r;
            return null;
        }

        static bool Overlap(Bounds a, Bounds b) => a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y
            && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;

        internal static void Step()
        {
            var live = Engine.FindLive(typeof(Collider)).Cast<Collider>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            if (live.Any(c => c.isTrigger))
            {
                var shapes = live.Select(c => (c, b: c.WorldBounds(), body: Body(c))).Where(x => x.b != null).ToList();
                foreach (var t in shapes.Where(x => x.c.isTrigger))
                    foreach (var o in shapes)
                        if (o.c.gameObject != t.c.gameObject && (t.body != null || o.body != null) && t.body != o.body && Overlap(t.b.Value, o.b.Value))
                            now.Add(t.c.instanceId < o.c.instanceId ? (t.c, o.c) : (o.c, t.c));
            }
            foreach (var p in touching.Where(p => !now.Contains(p)).ToList()) Notify(p, "OnTriggerExit");
            foreach (var p in now) Notify(p, touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            touching = now;
        }

        // Objects that are gone or inactive get nothing (Engine.Send skips them).
        static void Notify((Collider a, Collider b) p, string message)
        {
            Engine.Send(p.a.gameObject, message, p.b);
            Engine.Send(p.b.gameObject, message, p.a);
        }
    }

    // A plain body: it only makes its colliders (and its children's) take part in triggers; nothing is simulated.
    public class Rigidbody : Component { }

    // Geometry in the object's world transform. A ray starting inside a box or sphere does not hit it, and a mesh
    // is hit on the front of its triangles only (the side Cross(b - a, c - a) points to), as in Unity.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.live || !Hit(ray, out float d) || d > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this };
            return true;
        }

        // The distance along the ray to the surface, if it is hit.
        internal virtual bool Hit(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }

        // The world-aligned box around the collider; null when it has no geometry.
        internal virtual Bounds? WorldBounds() => null;

        public Bounds bounds => WorldBounds() ?? new Bounds(transform.position, Vector3.zero);

        // The ray in local space; its parameter stays the world distance, as the world direction has length 1.
        internal (Vector3 o, Vector3 d) Local(Ray ray)
        {
            var o = transform.InverseTransformPoint(ray.origin);
            return (o, transform.InverseTransformPoint(ray.origin + ray.direction) - o);
        }

        internal Bounds? Enclose(IEnumerable<Vector3> localPoints)
        {
            var w = localPoints.Select(transform.TransformPoint).ToList();
            if (w.Count == 0) return null;
            var lo = new Vector3(w.Min(p => p.x), w.Min(p => p.y), w.Min(p => p.z));
            var hi = new Vector3(w.Max(p => p.x), w.Max(p => p.y), w.Max(p => p.z));
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Hit(Ray ray, out float distance)
        {
            static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
            var (o, d) = Local(ray);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = At(o, i), di = At(d, i), lo = At(center, i) - Math.Abs(At(size, i)) * 0.5f, hi = lo + Math.Abs(At(size, i));
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near >= 0f && near <= far;
        }

        internal override Bounds? WorldBounds()
        {
            var h = size * 0.5f;
            return Enclose(from x in new[] { -h.x, h.x } from y in new[] { -h.y, h.y } from z in new[] { -h.z, h.z } select center + new Vector3(x, y, z));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        // Unity scales the radius by the largest axis of the object's scale.
        float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override bool Hit(Ray ray, out float distance)
        {
            float r = WorldRadius;
            var m = ray.origin - transform.TransformPoint(center);
            float b = Vector3.Dot(m, ray.direction), c = m.sqrMagnitude - r * r, disc = b * b - c;
            distance = -b - (float)Math.Sqrt(Math.Max(0f, disc));
            return c > 0f && b < 0f && disc >= 0f;
        }

        internal override Bounds? WorldBounds() => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // Nearest front-facing triangle (Moller-Trumbore, in local space).
        internal override bool Hit(Ray ray, out float distance)
        {
            distance = float.PositiveInfinity;
            if (sharedMesh == null) return false;
            var (o, d) = Local(ray);
            var v = sharedMesh.vertices;
            var tri = sharedMesh.triangles;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (det < 1e-12f) continue;
                var s = o - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                var q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(d, q) / det, t = Vector3.Dot(e2, q) / det;
                if (w >= 0f && u + w <= 1f && t >= 0f && t < distance) distance = t;
            }
            return distance < float.PositiveInfinity;
        }

        internal override Bounds? WorldBounds() => sharedMesh == null ? null : Enclose(sharedMesh.vertices);
    }

    // No simulation: forces are not integrated.
    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public bool isKinematic { get; set; }

        public void AddTorque(float torque) { }

        public void AddRelativeForce(Vector2 relativeForce) { }
    }

    public class Collider2D : Behaviour
    {
        public PhysicsMaterial2D sharedMaterial { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
        public Vector2 center { get; set; }
    }

    public sealed class PhysicsMaterial2D : Object { }

    public class ParticleSystem : Component
    {
        bool playing;

        public bool isPlaying => playing;
        public float time { get; set; }
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public int maxParticles { get; set; } = 1000;

        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Clear() => time = 0f;

        public void Emit(int count)
        {
            // No particles are simulated.
        }

        public void Simulate(float t) => time = t;
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// A real clip reports its duration in seconds, but here the length is always 0. As a
        /// result, isPlaying goes false for a non-looping clip at once: just after Play, Time.timeD
        /// - started is 0, and 0 &lt; 0 is false.
        /// </summary>
        public float length => 0f;
    }

    // Plays nothing: isPlaying stays true while a looping or not yet finished clip "plays".
    public sealed class AudioSource : Behaviour
    {
        bool playing;
        double started;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => playing && clip != null && (loop || Time.timeD - started < clip.length);
        public bool bypassListenerEffects { get; set; }

        public void Play()
        {
            playing = true;
            started = Time.timeD;
        }

        /// <summary>
        /// Unlike Unity, this stub plays nothing and does not make isPlaying true.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public void Stop() => playing = false;
        public void Pause() => playing = false;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public sealed class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public enum AudioReverbPreset
    {
        Drugged = 23,
        User = 27
    }

    public sealed class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User;
        public float reverbLevel { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public sealed class GUIStyle
    {
        internal string styleName = "";

        public GUIStyle() { }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }

        public static implicit operator GUIStyle(string str) => new GUIStyle { styleName = str };
    }

    // Immediate-mode GUI draws nothing and no button is ever pressed (there is no input device).
    // Immediate-mode GUI: nothing is drawn. A text field takes what the host typed (EngineHost.GuiType) and a button
    // is pressed when the host pressed the button of that text (EngineHost.GuiPress), in the next OnGUI pass that draws it.
    public class GUI
    {
        internal static string typed, pressed;

        public static Color backgroundColor { get; set; } = Color.white;

        public static void Label(Rect position, string text) { }

        public static string TextField(Rect position, string text)
        {
            if (typed == null) return text;
            text = typed;
            typed = null;
            return text;
        }

        public static bool Button(Rect position, string text) => Pressed(text);
        public static bool Button(Rect position, string text, GUIStyle style) => Pressed(text);

        internal static bool Pressed(string text)
        {
            if (pressed == null || pressed != text) return false;
            pressed = null;
            return true;
        }
        /// <summary>
        /// Unity gives back the scroll position after the user drags or scrolls, but this stub
        /// always gives back the position it was passed.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;

        public static void EndScrollView() { }
    }

    public sealed class GUILayoutOption { }

    public class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }

        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Pressed(text);
        /// <summary>
        /// Unity gives back the text after the user edits it, but this stub always gives it back
        /// unchanged. Text the host typed reaches GUI.TextField only.
        /// </summary>
        public static string TextArea(string text, params GUILayoutOption[] options) => text;

        public static void BeginArea(Rect screenRect) { }

        public static void EndArea() { }

        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption();
    }

    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97,
        B = 98,
        F = 102,
        H = 104,
        P = 112,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
    }

    // The mouse is where the host puts it, and its buttons change as the host asks (EngineHost.MousePosition,
    // MouseButton, MouseClick): at most one change per button at each frame's start. A key is down for the frame after
    // the host presses it (EngineHost.KeyPress) and up in the frame after that.
    public static class Input
    {
        internal static Vector3 mouse;
        internal static readonly List<(int button, bool pressed)> pending = new List<(int, bool)>();
        internal static readonly List<KeyCode> pendingKeys = new List<KeyCode>();
        static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        static readonly List<KeyCode> keysDown = new List<KeyCode>(), keysUp = new List<KeyCode>();

        public static Vector3 mousePosition => mouse;
        // A key or a mouse button went down this frame.
        public static bool anyKeyDown => keysDown.Count > 0 || Array.IndexOf(down, true) >= 0;

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        // By Unity's key name, e.g. "space" or "a".
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode key) && GetKeyDown(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        /// <summary>
        /// Unity gives the current value of the named input axis, but this stub gives 0 for every
        /// name. Code that moves by GetAxis therefore never moves.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;

        internal static void NextFrame()
        {
            keysUp.Clear();
            keysUp.AddRange(keysDown);
            keysDown.Clear();
            keysDown.AddRange(pendingKeys);
            pendingKeys.Clear();
            for (int b = 0; b < held.Length; b++)
            {
                down[b] = up[b] = false;
                int i = pending.FindIndex(p => p.button == b);
                if (i < 0) continue;
                bool pressed = pending[i].pressed;
                pending.RemoveAt(i);
                if (pressed == held[b]) continue;
                held[b] = pressed;
                down[b] = pressed;
                up[b] = !pressed;
            }
        }

        internal static void Reset()
        {
            mouse = Vector3.zero;
            pending.Clear();
            pendingKeys.Clear();
            keysDown.Clear();
            keysUp.Clear();
            Array.Clear(held);
            Array.Clear(down);
            Array.Clear(up);
        }
    }
}
