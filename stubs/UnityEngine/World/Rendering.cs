// Stand-in for Unity's rendering side: Renderer/MeshRenderer/TrailRenderer, Material, Texture,
// Texture2D, Sprite, Mesh, Shader globals, Light, Camera (real projection), GeometryUtility,
// TextMesh, GUIElement/GUIText, Terrain, ParticleSystem, ParticleEmitter. Nothing is drawn; each
// holds its state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] int m_Width = 64;
        [SerializeField] int m_Height = 64;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot };
        }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] Bounds m_Bounds = new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This stub ignores both arguments and stores nothing, unlike Unity, which sets the named
        /// float for every shader.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
    }

    // Colours and textures by property name; color is "_Color", mainTexture is "_MainTex".
    public class Material : Object
    {
        [NonSerialized] Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        [NonSerialized] Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : Color.white; }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [NonSerialized] Material[] m_Own;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// Here visibility is only the enabled flag plus the object's active state. In Unity,
        /// isVisible is true only while some camera actually renders the renderer, so an enabled
        /// renderer out of every camera's view reads false there.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }
        // Reading material(s) gives this renderer its own copies, made once, as Unity does.
        public Material material
        {
            get { return Own(0); }
            set { sharedMaterial = value; Array.Resize(ref m_Own, m_Materials.Length); m_Own[0] = value; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Own = (Material[])m_Materials.Clone(); }
        }
        Material Own(int i)
        {
            if (m_Own == null || m_Own.Length != m_Materials.Length) Array.Resize(ref m_Own, m_Materials.Length);
            if (i >= m_Materials.Length) return null;
            Material m = m_Materials[i];
            if (m != null && !ReferenceEquals(m_Own[i], m))
            {
                m = new Material(m) { name = m.name + " (Instance)" };
                m_Materials[i] = m_Own[i] = m;
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f;
        public float time { get { return m_Time; } set { m_Time = value; } }
    }

    // Unity's built-in halo light component, looked up by its type name ("Halo"); keeps its enabled state.
    public sealed class Halo : Behaviour { }

    public sealed class Light : Behaviour { }
    public sealed class Terrain : Behaviour { }

    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value; } }
    }

    public class GUIElement : Behaviour { }
    public sealed class GUIText : GUIElement
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Material m_Material;
        public string text { get { return m_Text; } set { m_Text = value; } }
        public Material material
        {
            get { if (m_Material == null) m_Material = new Material { name = "Font Material" }; return m_Material; }
            set { m_Material = value; }
        }
    }

    // Projection for a camera at the transform looking down its +z, over the whole screen.
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] float m_Depth;

        public Camera() { s_All.Add(this); }

        // The first enabled, active camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c == null);
                foreach (Camera c in s_All)
                    if (c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
        void HalfSize(out float hw, out float hh)
        {
            hh = m_Orthographic ? m_OrthographicSize : Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            hw = hh * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hw, hh;
            HalfSize(out hw, out hh);
            float s = m_Orthographic ? 1f : (Mathf.Abs(p.z) > 1E-06f ? p.z : 1E-06f);
            return new Vector3(0.5f + 0.5f * p.x / (hw * s), 0.5f + 0.5f * p.y / (hh * s), p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hw, hh;
            HalfSize(out hw, out hh);
            float s = m_Orthographic ? 1f : position.z;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * hw * s, (position.y - 0.5f) * 2f * hh * s, position.z);
            return transform.position + transform.rotation * local;
        }
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 a = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 b = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane + 1f));
            return new Ray(a, b - a);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 0f));
        }
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; normals point into the view.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 f = t.forward, r = t.right, u = t.up, o = t.position;
            Vector3 near = o + f * camera.nearClipPlane, far = o + f * camera.farClipPlane;
            Vector3 c00 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, 1f)), c11 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, 1f));
            Vector3 c01 = camera.ViewportToWorldPoint(new Vector3(0f, 1f, 1f)), c10 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, 1f));
            if (camera.orthographic)
                return new[]
                {
                    new Plane(r, c00), new Plane(-r, c11), new Plane(u, c00), new Plane(-u, c11),
                    new Plane(f, near), new Plane(-f, far)
                };
            return new[]
            {
                new Plane(Vector3.Cross(c01 - o, c00 - o), o), new Plane(Vector3.Cross(c10 - o, c11 - o), o),
                new Plane(Vector3.Cross(c00 - o, c10 - o), o), new Plane(Vector3.Cross(c11 - o, c01 - o), o),
                new Plane(f, near), new Plane(-f, far)
            };
        }

        // False when the box lies wholly behind any plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 min = bounds.min, max = bounds.max;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                Vector3 far = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
                if (Vector3.Dot(n, far) + p.distance < 0f) return false;
            }
            return true;
        }
    }

    // Particles are counted, not simulated: emitted ones live their start lifetime.
    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 5f;
        [SerializeField] float m_StartLifetime = 5f;
        [SerializeField] bool m_Loop = true;
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_PlayTime, m_LastEmit = float.NegativeInfinity;
        [NonSerialized] int m_Count;

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool isPlaying { get { return m_Playing && (m_Loop || Time.time - m_PlayTime < m_Duration); } }
        public int particleCount { get { return Time.time - m_LastEmit < m_StartLifetime ? m_Count : 0; } }

        /// <summary>
        /// Play here always counts exactly one emitted particle. In Unity, what Play emits comes
        /// from the system's emission settings.
        /// </summary>
        public void Play() { m_Playing = true; m_PlayTime = Time.time; Emit(1); }
        public void Stop() { m_Playing = false; }
        public void Emit(int count)
        {
            // All counted particles share one expiry, start lifetime after the latest Emit, so
            // each call also renews the particles already counted. For example, with a lifetime of
            // 5, Emit(1) at time 0 and Emit(1) at time 4 keep both counted until time 9. In Unity
            // each particle dies on its own lifetime.
            m_Count = particleCount + count;
            m_LastEmit = Time.time;
        }
        public bool IsAlive() { return isPlaying || particleCount > 0; }
    }

    public class ParticleEmitter : Component
    {
        [SerializeField] bool m_Emit = true;
        [SerializeField] Vector3 m_WorldVelocity;
        public bool emit { get { return m_Emit; } set { m_Emit = value; } }
        public Vector3 worldVelocity { get { return m_WorldVelocity; } set { m_WorldVelocity = value; } }
    }
}
