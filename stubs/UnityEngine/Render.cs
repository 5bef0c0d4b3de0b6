// Stand-in for the game engine's render data: Shader, Material, renderers, meshes, textures (real PNG) and Camera; no pixels are drawn (plain stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        internal readonly HashSet<string> properties;
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        static readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>
        {
            ["Diffuse"] = new[] { "_Color", "_MainTex" },
            ["Sprites/Default"] = new[] { "_Color", "_MainTex" },
            ["Unlit/Color"] = new[] { "_Color" },
            ["Standard"] = new[] { "_Color", "_MainTex", "_EmissionColor" },
        };

        internal Shader(string name, IEnumerable<string> props) { this.name = name; properties = new HashSet<string>(props); }

        /// <summary>One of the built-in names (Diffuse, Sprites/Default, Unlit/Color, Standard), else null.</summary>
        public static Shader Find(string name)
        {
            // Only these four names are known here, so any other name gives null, whereas Unity's
            // Shader.Find also finds any other shader included in the build.
            if (name == null || !table.TryGetValue(name, out var props)) return null;
            if (!known.TryGetValue(name, out var s) || !s) known[name] = s = new Shader(name, props);
            return s;
        }
    }

    /// <summary>Shader plus named property values; color is "_Color".</summary>
    public partial class Material : Object
    {
        Shader shaderField;
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            shaderField = shader;
            if (shader != null && shader.properties.Contains("_Color")) colors["_Color"] = Color.white;
            if (shader != null && shader.properties.Contains("_EmissionColor")) colors["_EmissionColor"] = Color.black;
        }
        public Material(Material source)
        {
            shaderField = source.shaderField;
            colors = new Dictionary<string, Color>(source.colors);
            name = source.name;
        }

        public Shader shader { get => shaderField; set => shaderField = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>True when the shader declares the property.</summary>
        public bool HasProperty(string name) => shaderField != null && shaderField.properties.Contains(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.clear;

        internal override Object CloneAsset() => new Material(this);
    }

    /// <summary>Draws nothing; holds materials and reports bounds.</summary>
    public partial class Renderer : Component
    {
        public bool enabled = true;
        public bool receiveShadows = true;
        internal Material[] mats = new Material[0];
        [NonSerialized] readonly HashSet<Material> owned = new HashSet<Material>(ReferenceEqualityComparer.Instance);

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set => mats = value != null ? (Material[])value.Clone() : new Material[0];
        }

        /// <summary>This renderer's own copy of the first material (made on first use).</summary>
        public Material material
        {
            get { Own(0); return sharedMaterial; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); }
            set { sharedMaterials = value; foreach (var m in mats) if (m is not null) owned.Add(m); }
        }

        void Own(int i)
        {
            if (i >= mats.Length || !mats[i] || owned.Contains(mats[i])) return;
            var copy = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
            mats[i] = copy;
            owned.Add(copy);
        }

        /// <summary>World bounds: the MeshFilter's mesh bounds scaled and moved to the transform, else a
        /// unit box around the transform.</summary>
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var mesh = mf ? mf.sharedMesh : null;
                var s = transform.lossyScale;
                var abs = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
                // Only position and lossy scale are applied; the transform's rotation is ignored,
                // unlike Unity, whose world bounds enclose the rotated mesh. A mesh of size (1, 2,
                // 1) turned 90 degrees about x still reports size (1, 2, 1) here, where Unity
                // would give (1, 1, 2).
                if (mesh) return new Bounds(transform.position + Vector3.Scale(mesh.bounds.center, s), Vector3.Scale(mesh.bounds.size, abs));
                return new Bounds(transform.position, Vector3.one);
            }
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public partial class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f;
        Vector3[] points = new Vector3[0];

        public int positionCount
        {
            get => points.Length;
            set { var p = points; Array.Resize(ref p, Math.Max(0, value)); points = p; }
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        public Vector3 GetPosition(int index) => points[index];
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] Mesh ownMesh;

        /// <summary>This filter's own copy of the mesh (made on first use).</summary>
        public Mesh mesh
        {
            get
            {
                if (!sharedMesh) { sharedMesh = ownMesh = new Mesh(); return sharedMesh; }
                if (!ReferenceEquals(sharedMesh, ownMesh)) { ownMesh = (Mesh)sharedMesh.CloneAsset(); ownMesh.name = sharedMesh.name + " Instance"; sharedMesh = ownMesh; }
                return sharedMesh;
            }
            set { sharedMesh = value; ownMesh = value; }
        }
    }

    public partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        int[] tris = new int[0];

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])(value ?? new int[0]).Clone(); }
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        internal override Object CloneAsset()
        {
            var m = new Mesh { verts = (Vector3[])verts.Clone(), norms = (Vector3[])norms.Clone(), tris = (int[])tris.Clone(), bounds = bounds };
            m.name = name;
            return m;
        }
    }

    public partial class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
    }

    /// <summary>Pixels kept as colours, y = 0 at the bottom; EncodeToPNG writes a real PNG.</summary>
    public partial class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;

        public Texture2D(int width, int height)
        {
            w = Math.Max(1, width); h = Math.Max(1, height);
            pixels = new Color[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
        }

        public override int width => w;
        public override int height => h;

        static Texture2D white;
        public static Texture2D whiteTexture { get { if (!white) { white = new Texture2D(4, 4) { name = "UnityWhite" }; } return white; } }

        int Index(int x, int y) => Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1);
        public void SetPixels(Color[] colors)
        {
            if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }
        /// <summary>
        /// Empty here because pixels are read straight from the colour array; in Unity, Apply
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>A real RGBA PNG (top row first, so the image is upright).</summary>
        public byte[] EncodeToPNG()
        {
            var rgba = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = pixels[(h - 1 - y) * w + x];
                    int o = (y * w + x) * 4;
                    rgba[o] = Png.Byte(c.r); rgba[o + 1] = Png.Byte(c.g); rgba[o + 2] = Png.Byte(c.b); rgba[o + 3] = Png.Byte(c.a);
                }
            return Png.Encode(w, h, rgba);
        }

        internal override Object CloneAsset()
        {
            var t = (Texture2D)base.CloneAsset();
            t.pixels = (Color[])pixels.Clone();
            return t;
        }
    }

    /// <summary>Minimal PNG writer: RGBA 8-bit, no filtering, zlib via System.IO.Compression.</summary>
    internal static partial class Png
    {
        static readonly uint[] crcTable = MakeTable();
        static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        internal static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        /// <summary>rgba: width*height*4 bytes, top row first.</summary>
        internal static byte[] Encode(int w, int h, byte[] rgba)
        {
            var raw = new byte[(w * 4 + 1) * h];
            for (int y = 0; y < h; y++)
            {
                raw[y * (w * 4 + 1)] = 0;
                Buffer.BlockCopy(rgba, y * w * 4, raw, y * (w * 4 + 1) + 1, w * 4);
            }
            byte[] z;
            using (var ms = new MemoryStream())
            {
                using (var zs = new ZLibStream(ms, CompressionLevel.Fastest, true)) zs.Write(raw, 0, raw.Length);
                z = ms.ToArray();
            }
            using var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w); BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8; ihdr[9] = 6; ihdr[10] = 0; ihdr[11] = 0; ihdr[12] = 0;
            Chunk(o, "IHDR", ihdr);
            Chunk(o, "IDAT", z);
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; BigEndian(len, 0, (uint)data.Length);
            s.Write(len);
            var td = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, td, 4, data.Length);
            s.Write(td);
            uint c = 0xFFFFFFFFu;
            foreach (var b in td) c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            var crc = new byte[4]; BigEndian(crc, 0, c ^ 0xFFFFFFFFu);
            s.Write(crc);
        }
    }

    /// <summary>A side-view camera: it looks along -x; screen x grows with world z and screen y with world y,
    /// at Screen.height / (2 * orthographicSize) pixels per unit, centred on the camera.</summary>
    public partial class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>The first live enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Engine.Cameras)
                    if (!c.destroyed && c.enabledField && c.gameObject.activeInHierarchy && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>z is the distance in front of the camera (positive when p.x is below the camera's x).</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            float k = Screen.height / (2f * Math.Max(1e-4f, orthographicSize));
            // The camera's rotation, projection mode and field of view are all ignored, unlike
            // Unity, which projects through the camera's real view. With Screen.height 1080 and
            // orthographicSize 5, k is 108, so a point 1 unit further along z than the camera
            // lands 108 pixels right of centre.
            return new Vector3(Screen.width * 0.5f + (p.z - c.z) * k, Screen.height * 0.5f + (p.y - c.y) * k, c.x - p.x);
        }
    }
}
