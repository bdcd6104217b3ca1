// Stand-in for Unity's rendering, physics, animation, particle and audio components and assets; they hold values and draw nothing.
using System;
using System.Collections.Generic;
using SysV3 = System.Numerics.Vector3;
using SysQ = System.Numerics.Quaternion;

namespace UnityEngine
{
    /// <summary>A perspective camera; nothing is rendered.</summary>
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }

        /// <summary>The enabled camera on an active object tagged "MainCamera", else the first enabled one; null if none.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled) continue;
                    if (c.gameObject.tag == "MainCamera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        /// <summary>
        /// Pixel coordinates of a world point (origin bottom-left, Screen.width by Screen.height);
        /// z is the depth along the camera's forward axis, negative behind the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            SysV3 local = SysV3.Transform(position.ToSys() - transform.position.ToSys(), SysQ.Inverse(transform.rotation.ToSys()));
            float depth = local.Z;
            float w = Math.Abs(depth) < 1e-6f ? (depth < 0f ? -1e-6f : 1e-6f) : depth;
            float width = Screen.width, height = Screen.height;
            float halfHeight = (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * w;
            float halfWidth = halfHeight * (height > 0f ? width / height : 1f);
            return new Vector3((local.X / halfWidth * 0.5f + 0.5f) * width, (local.Y / halfHeight * 0.5f + 0.5f) * height, depth);
        }
    }

    /// <summary>A material asset; only its main colour is kept.</summary>
    public class Material : Object
    {
        [SerializeField] private Color m_Color = Color.white;

        public Material() { }

        /// <summary>A copy of source, named "&lt;name&gt; (Instance)" as Unity names per-renderer copies.</summary>
        public Material(Material source)
        {
            m_Color = source.m_Color;
            name = source.name + " (Instance)";
        }

        public Color color { get => m_Color; set => m_Color = value; }
    }

    /// <summary>Base of the renderers; draws nothing.</summary>
    public class Renderer : Component
    {
        [SerializeField] private Material m_Material;
        [NonSerialized] private bool m_OwnsMaterial;

        /// <summary>This renderer's own material: the first access replaces the shared one with a copy (a new white material if none).</summary>
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial || m_Material == null)
                {
                    m_Material = m_Material == null ? new Material { name = "Default-Material (Instance)" } : new Material(m_Material);
                    m_OwnsMaterial = true;
                }
                return m_Material;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A body without physics: its position is the transform's.</summary>
    public class Rigidbody : Component
    {
        public Vector3 position => transform.position;

        public void MovePosition(Vector3 position) => transform.position = position;
    }

    /// <summary>A collider shape; only its enabled flag is kept.</summary>
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    /// <summary>What OnCollisionEnter receives; the host builds it with the other object.</summary>
    public class Collision
    {
        public Collision(GameObject gameObject) { this.gameObject = gameObject; }

        public GameObject gameObject { get; }
    }

    /// <summary>An animator that records the triggers it is given; no state machine runs.</summary>
    public class Animator : Behaviour
    {
        [SerializeField] private float m_Speed = 1f;
        [NonSerialized] internal readonly List<string> triggers = new List<string>();

        public float speed { get => m_Speed; set => m_Speed = value; }

        public void SetTrigger(string name) => triggers.Add(name);
    }

    /// <summary>A particle system that emits nothing; its modules are handles onto its stored settings.</summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private float m_SimulationSpeed = 1f;
        [SerializeField] private Gradient m_ColorOverLifetime = new Gradient();

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        /// <summary>Writes go straight to the particle system, even through a copy of the struct.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }

            public float simulationSpeed { get => _ps.m_SimulationSpeed; set => _ps.m_SimulationSpeed = value; }
        }

        /// <summary>Reading color gives a copy of the stored gradient; setting it stores a copy.</summary>
        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem _ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { _ps = ps; }

            public MinMaxGradient color
            {
                get => new MinMaxGradient(Copy(_ps.m_ColorOverLifetime));
                set => _ps.m_ColorOverLifetime = Copy(value.gradient);
            }

            private static Gradient Copy(Gradient g)
            {
                var copy = new Gradient();
                if (g != null) copy.SetKeys(g.colorKeys, g.alphaKeys);
                return copy;
            }
        }

        /// <summary>A gradient-mode colour setting.</summary>
        public struct MinMaxGradient
        {
            private readonly Gradient m_Gradient;

            public MinMaxGradient(Gradient gradient) { m_Gradient = gradient; }

            public Gradient gradient => m_Gradient;

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }

    /// <summary>An opaque sprite asset.</summary>
    public class Sprite : Object { }

    /// <summary>An opaque font asset.</summary>
    public class Font : Object { }

    /// <summary>An opaque audio clip asset.</summary>
    public class AudioClip : Object { }

    /// <summary>An audio source that plays nothing: Play marks it playing, and it stays so while its object is active and it is enabled.</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [NonSerialized] private bool m_Played;

        /// <summary>Setting a clip stops the current one.</summary>
        public AudioClip clip { get => m_Clip; set { m_Clip = value; m_Played = false; } }

        public void Play() => m_Played = m_Clip != null;

        public bool isPlaying => m_Played && enabled && gameObject.activeInHierarchy;
    }
}
