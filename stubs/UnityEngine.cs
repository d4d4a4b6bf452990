// Stand-in for the Unity engine (UnityEngine): only the members that the plugin, the example and the
// tests call. It keeps objects, components and their settings; it renders and simulates nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Unity's bool conversion is also false for an object that has been destroyed; here it
        /// tests only for a null reference.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);

        // Calls the named method on each component, as the engine calls Awake, Start and Update.
        public void SendMessage(string methodName)
        {
            // Components without the method are skipped silently, even when no component has it;
            // Unity's SendMessage by default logs an error when it finds no receiver.
            foreach (Component c in components.ToArray())
                c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(c, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        // Itself, then its children depth-first; an inactive object and what is under it are left
        // out unless includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf) return new T[0];
            return GetComponents<T>()
                .Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public string ToString(string format) => "(" + x.ToString(format) + ", " + y.ToString(format) + ", " + z.ToString(format) + ")";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
    }

    public class Shader : Object { }
    public class Texture : Object { }
    public class Mesh : Object { }

    // Keeps the colours and textures set on it; a property exists once it has been set.
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Shader shader { get; set; }

        /// <summary>
        /// In Unity, HasProperty depends on the material's shader, not on earlier SetColor or
        /// SetTexture calls.
        /// </summary>
        public bool HasProperty(string property) => properties.ContainsKey(property);
        public Color GetColor(string property) => (Color)properties[property];
        public void SetColor(string property, Color value) => properties[property] = value;
        public Texture GetTexture(string property) => properties[property] as Texture;
        public void SetTexture(string property, Texture value) => properties[property] = value;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
    }

    public enum LightType { Spot, Directional, Point, Area }

    public class Light : Component
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = new Color(1, 1, 1);
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
    }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public struct GradientColorKey
    {
        public Color color;
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = new GradientColorKey[0];
    }

    public class ParticleSystem : Component
    {
        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();

        public struct MinMaxCurve
        {
            public float constant;
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient;
        }

        /// <summary>
        /// Here MainModule is a class with public fields, so main.startColor.color = c changes the
        /// stored colour; in Unity it is a struct with properties, and that assignment does not
        /// compile.
        /// </summary>
        public class MainModule
        {
            public bool loop = true;
            public float duration = 5f;
            public MinMaxCurve startLifetime, startSize, startSpeed;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public MinMaxGradient startColor;
        }

        public class EmissionModule
        {
            public float rateOverTimeMultiplier = 10f;
            public int burstCount;
        }
    }
}
