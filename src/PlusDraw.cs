/*
 * Builds and caches flat two-sided decoration meshes from triangles, makes tinted material copies,
 * assembles a renderable object from a shape and a material, and gives a time-based rainbow
 * colour. Shape is the only entry point to the geometry helpers: it creates the shared vertex and
 * index lists, the helpers append triangles to them, and Shape then bakes them into a Mesh, clears
 * them and caches the result by name. Piece ties the mesh cache to a MeshFilter and MeshRenderer,
 * while Copy and Tint prepare the material passed in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StickFightPlus
{
    // Geometry maker for the decoration pieces. Every shape is a flat 2D card built
    // from triangles, cached by name.
    internal static class PlusDraw
    {
        /// <summary>
        /// Scratch vertex list shared by all geometry helpers; it is non-null only while Shape is
        /// building a mesh, so the helpers must never be called outside Shape.
        /// </summary>
        private static List<Vector3> v;
        /// <summary>
        /// Scratch index list filled in step with v; each index points into v.
        /// </summary>
        private static List<int> t;

        /// <summary>
        /// Built meshes keyed by shape name, including unknown names, which are stored with the
        /// default square.
        /// </summary>
        private static readonly Dictionary<string, Mesh> Cache = new Dictionary<string, Mesh>();

        public static Mesh Shape(string name)
        {
            // The "&& m" uses Unity's object truth test, so a cached mesh that has since been
            // destroyed is rebuilt rather than returned.
            if (Cache.TryGetValue(name, out var m) && m) return m;
            v = new List<Vector3>();
            t = new List<int>();

            switch (name)
            {
                case "tophat":
                    Rect(0, 0.05f, 1.55f, 0.14f);
                    Rect(0, 0.42f, 0.95f, 0.72f);
                    break;
                case "wizardhat":
                    Rect(0, 0.05f, 1.75f, 0.13f);
                    Tri(new Vector2(-0.62f, 0.08f), new Vector2(0.62f, 0.08f), new Vector2(0.10f, 0.95f));
                    Tri(new Vector2(0, 0.75f), new Vector2(0.28f, 0.84f), new Vector2(0.34f, 1.45f));
                    break;
                case "crown":
                    Rect(0, 0.14f, 1.1f, 0.28f);
                    // Four spikes sit on the band with x = -0.41, -0.135, 0.14 and 0.415, each
                    // 0.24 wide at the base and peaking at y 0.72.
                    for (int i = 0; i < 4; i++)
                    {
                        float x = -0.41f + i * 0.275f;
                        Tri(new Vector2(x - 0.12f, 0.26f), new Vector2(x + 0.12f, 0.26f), new Vector2(x, 0.72f));
                    }
                    break;
                case "horns":
                    Tri(new Vector2(-0.52f, 0.0f), new Vector2(-0.16f, 0.06f), new Vector2(-0.78f, 0.78f));
                    Tri(new Vector2(0.52f, 0.0f), new Vector2(0.16f, 0.06f), new Vector2(0.78f, 0.78f));
                    break;
                case "halo":
                    Ring(0.60f, 0.11f, 26);
                    break;
                case "visor":
                    Quad(new Vector2(-0.78f, 0.16f), new Vector2(0.84f, 0.30f), new Vector2(0.84f, -0.02f), new Vector2(-0.78f, -0.14f));
                    break;
                case "hardhat":
                    Fan(Vector2.zero, 0.74f, 0f, 180f, 14);
                    Rect(0, -0.02f, 1.9f, 0.14f);
                    break;
                case "antenna":
                    Rect(0, 0.38f, 0.10f, 0.76f);
                    Fan(new Vector2(0, 0.84f), 0.17f, 0f, 360f, 12);
                    break;
                case "star":
                    Tri(new Vector2(0, 0.5f), new Vector2(0.22f, 0f), new Vector2(-0.22f, 0f));
                    Tri(new Vector2(0, -0.5f), new Vector2(-0.22f, 0f), new Vector2(0.22f, 0f));
                    break;
                case "flame":
                    Tri(new Vector2(-0.3f, -0.1f), new Vector2(0.3f, -0.1f), new Vector2(0, 0.85f));
                    Fan(new Vector2(0, -0.1f), 0.3f, 180f, 360f, 10);
                    break;
                case "wave":
                    Arc(0.9f, 0.2f, -70f, 70f, 16);
                    break;
                case "ringburst":
                    Ring(0.9f, 0.16f, 22);
                    break;
                case "headband":
                    Rect(0, 0, 1.6f, 0.22f);
                    Tri(new Vector2(-0.7f, 0.08f), new Vector2(-0.7f, -0.08f), new Vector2(-1.35f, 0.22f));
                    Tri(new Vector2(-0.7f, 0.02f), new Vector2(-0.7f, -0.1f), new Vector2(-1.25f, -0.25f));
                    break;
                case "helmet":
                    Fan(new Vector2(0f, 0.1f), 0.80f, 0f, 180f, 16);
                    Rect(0.05f, -0.35f, 1.5f, 0.34f);
                    Tri(new Vector2(-0.15f, 0.85f), new Vector2(0.15f, 0.85f), new Vector2(-0.70f, 1.40f));
                    break;
                case "pirate":
                    Rect(0, 0.05f, 1.9f, 0.16f);
                    Fan(new Vector2(0, 0.12f), 0.6f, 0f, 180f, 12);
                    Tri(new Vector2(0.45f, 0.12f), new Vector2(0.95f, 0.12f), new Vector2(0.95f, 0.55f));
                    Tri(new Vector2(-0.45f, 0.12f), new Vector2(-0.95f, 0.12f), new Vector2(-0.95f, 0.55f));
                    break;
                case "spark":
                    Tri(new Vector2(0, 0.6f), new Vector2(0.14f, 0f), new Vector2(-0.14f, 0f));
                    Tri(new Vector2(0, -0.6f), new Vector2(-0.14f, 0f), new Vector2(0.14f, 0f));
                    Tri(new Vector2(0.6f, 0f), new Vector2(0f, -0.14f), new Vector2(0f, 0.14f));
                    Tri(new Vector2(-0.6f, 0f), new Vector2(0f, 0.14f), new Vector2(0f, -0.14f));
                    break;
                case "orb":
                    Fan(Vector2.zero, 0.5f, 0f, 360f, 18);
                    break;
                case "bolt":
                    Quad(new Vector2(-0.1f, 0.6f), new Vector2(0.25f, 0.6f), new Vector2(0.05f, 0.05f), new Vector2(-0.3f, 0.05f));
                    Quad(new Vector2(-0.3f, 0.12f), new Vector2(0.3f, 0.12f), new Vector2(0.3f, -0.02f), new Vector2(-0.3f, -0.02f));
                    Tri(new Vector2(-0.05f, 0.05f), new Vector2(0.3f, 0.05f), new Vector2(-0.2f, -0.65f));
                    break;
                case "staffhead":
                    Rect(0, -0.2f, 0.12f, 0.9f);
                    Quad(new Vector2(0, 0.55f), new Vector2(0.22f, 0.3f), new Vector2(0, 0.05f), new Vector2(-0.22f, 0.3f));
                    break;
                default:
                    // Any unrecognised name yields a 0.5 by 0.5 square centred on the origin.
                    Rect(0, 0, 0.5f, 0.5f);
                    break;
            }

            var mesh = new Mesh { name = "plus-" + name };
            mesh.vertices = v.ToArray();
            mesh.triangles = t.ToArray();
            // Every vertex gets the same normal along +z, which suits these flat cards lying in
            // the XY plane.
            var normals = new Vector3[v.Count];
            for (int i = 0; i < normals.Length; i++) normals[i] = Vector3.forward;
            mesh.normals = normals;
            mesh.RecalculateBounds();
            // Clearing the scratch lists means a stray helper call outside Shape fails at once
            // instead of adding to an old mesh.
            v = null;
            t = null;
            Cache[name] = mesh;
            return mesh;
        }

        /// <summary>
        /// Axis-aligned rectangle given by its centre and full size; for example Rect(0, 0.05f,
        /// 1.55f, 0.14f) spans x from -0.775 to 0.775 and y from -0.02 to 0.12.
        /// </summary>
        private static void Rect(float cx, float cy, float w, float h)
        {
            float hw = w * 0.5f, hh = h * 0.5f;
            Quad(new Vector2(cx - hw, cy + hh), new Vector2(cx + hw, cy + hh), new Vector2(cx + hw, cy - hh), new Vector2(cx - hw, cy - hh));
        }

        /// <summary>
        /// Corners must be given in order around the outline; the quad is split along the a–c
        /// diagonal, so a concave outline may fold wrongly.
        /// </summary>
        private static void Quad(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            Tri(a, b, c);
            Tri(a, c, d);
        }

        /// <summary>
        /// Adds three new vertices and six indices, so vertices are never shared between triangles;
        /// the second, reversed winding makes the face visible from both sides without a two-sided
        /// shader.
        /// </summary>
        private static void Tri(Vector2 a, Vector2 b, Vector2 c)
        {
            int i = v.Count;
            v.Add(a); v.Add(b); v.Add(c);
            t.Add(i); t.Add(i + 1); t.Add(i + 2);
            t.Add(i); t.Add(i + 2); t.Add(i + 1); // back-facing copy too
        }

        /// <summary>
        /// Pie slices from centre c, with angles in degrees measured anticlockwise from +x; the
        /// hardhat's 0 to 180 in 14 segments gives steps of about 12.86°, forming a half disc above
        /// c.
        /// </summary>
        private static void Fan(Vector2 c, float r, float fromDeg, float toDeg, int segs)
        {
            float step = (toDeg - fromDeg) / segs;
            for (int i = 0; i < segs; i++)
            {
                float a0 = (fromDeg + i * step) * Mathf.Deg2Rad;
                float a1 = (fromDeg + (i + 1) * step) * Mathf.Deg2Rad;
                Tri(c, c + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * r, c + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * r);
            }
        }

        /// <summary>
        /// A full closed band; the first and last segments meet at 0° and 360°.
        /// </summary>
        private static void Ring(float r, float thick, int segs)
        {
            Arc(r, thick, 0f, 360f, segs);
        }

        /// <summary>
        /// A band between radius r minus and plus half of thick, built from one quad per segment;
        /// the halo's 0.60 and 0.11 give radii of 0.545 and 0.655, and the wave's -70 to 70 in 16
        /// steps gives 8.75° segments.
        /// </summary>
        private static void Arc(float r, float thick, float fromDeg, float toDeg, int segs)
        {
            float step = (toDeg - fromDeg) / segs;
            float inner = r - thick * 0.5f, outer = r + thick * 0.5f;
            for (int i = 0; i < segs; i++)
            {
                float a0 = (fromDeg + i * step) * Mathf.Deg2Rad;
                float a1 = (fromDeg + (i + 1) * step) * Mathf.Deg2Rad;
                Vector2 d0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0));
                Vector2 d1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1));
                Quad(d0 * outer, d1 * outer, d1 * inner, d0 * inner);
            }
        }

        // Copies the given material, or builds one from the first shader found, and tints it.
        public static Material Copy(Material from, Color c)
        {
            Material m = null;
            if (from)
            {
                m = new Material(from);
            }
            else
            {
                // Shaders are tried in this order, and the first one Shader.Find returns is used.
                foreach (var name in new[] { "Diffuse", "Sprites/Default", "Unlit/Color", "Standard" })
                {
                    var sh = Shader.Find(name);
                    if (sh) { m = new Material(sh); break; }
                }
                // If none of the listed shaders exists, the caller receives null and must handle
                // it.
                if (!m) return null;
            }
            m.name = "PlusMat";
            Tint(m, c);
            return m;
        }

        public static void Tint(Material m, Color c)
        {
            if (!m) return;
            // Only properties that the shader declares are set, so one call can tint different
            // shader types.
            if (m.HasProperty("_Color")) m.color = c;
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", c);
            // Emission is set to 35% of the tint; the multiply also scales alpha.
            if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", c * 0.35f);
        }

        public static GameObject Piece(string shape, Material mat, int layer)
        {
            var go = new GameObject("PlusDeco_" + shape) { layer = layer };
            // The mesh comes from the shared cache, so every piece with the same shape uses one
            // Mesh instance, and editing it would change them all.
            go.AddComponent<MeshFilter>().sharedMesh = Shape(shape);
            var mr = go.AddComponent<MeshRenderer>();
            // The material is assigned as given, not copied, so pieces given the same material
            // share later tint changes.
            mr.sharedMaterial = mat;
            mr.receiveShadows = false;
            return go;
        }

        public static Color Rainbow(float speed, float offset)
        {
            // The hue wraps into the range 0 to 1; for example, a time of 3.2 with speed 0.5 and
            // offset 0.1 gives 1.7, which wraps to a hue of 0.7, at saturation 0.9 and full
            // brightness.
            return Color.HSVToRGB(Mathf.Repeat(Time.time * speed + offset, 1f), 0.9f, 1f);
        }
    }
}
