// Stand-in for the engine's built-in components and assets: cameras, renderers, materials,
// colliders, canvases, text meshes, textures and sprites. Nothing is drawn; what the scripts set
// is kept, and a collider answers a ray against its box.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main { get { return Scene.Live().OfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); } }
        public static Camera[] allCameras { get { return Scene.Live().OfType<Camera>().ToArray(); } }

        public Rect rect = new Rect(0, 0, 1, 1);
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f, fieldOfView = 60f;
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        bool projectionSet;
        Matrix4x4 projection;

        /// <summary>A perspective from the field of view and the viewport's aspect, until one is set.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projectionSet) return projection;
                float aspect = rect.width * Screen.width / (rect.height * Screen.height);
                if (!(aspect > 0) || float.IsInfinity(aspect)) aspect = 1;
                float f = 1 / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
                return new Matrix4x4
                {
                    m00 = f / aspect, m11 = f, m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane),
                    m23 = -2 * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane), m32 = -1
                };
            }
            set { projection = value; projectionSet = true; }
        }
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        public Texture mainTexture { get; set; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { float v; return floats.TryGetValue(property, out v) ? v : 0; }

        internal Material Copy()
        {
            Material copy = (Material)MemberwiseClone();
            copy.floats = new Dictionary<string, float>(floats);
            return copy;
        }
    }

    /// <summary>Has a material of its own; its bounds are a box of its lossy scale around its position.</summary>
    public class Renderer : Component
    {
        Material own;
        public Material material { get { return own ?? (own = new Material()); } set { own = value; } }
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

        internal override Component CopyTo(GameObject owner)
        {
            Renderer copy = (Renderer)base.CopyTo(owner);
            copy.own = own == null ? null : own.Copy();
            return copy;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = new Color(1, 1, 1, 1);
        public Sprite sprite;
    }

    /// <summary>A unit box in the object's own space, scaled, turned and placed with it.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>False when disabled or inactive, or when the ray misses, starts inside or hits beyond maxDistance.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (Math.Abs(os[i]) > 0.5f) return false;
                    continue;
                }
                float t1 = (-0.5f - os[i]) / ds[i], t2 = (0.5f - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || near < 0 || near > maxDistance) return false;
            hitInfo.point = ray.origin + ray.direction * near;
            return true;
        }
    }

    public class BoxCollider : Collider { }

    public class Canvas : Behaviour { }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from a PNG header; other data gives the engine's 8x8 error texture.</summary>
        internal static Texture2D FromPng(byte[] data)
        {
            bool png = data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            return png ? new Texture2D(BigEndian(data, 16), BigEndian(data, 20)) : new Texture2D(8, 8);
        }

        static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
    }

    public class RenderTexture : Texture { }

    public class Sprite : Object { }
}
