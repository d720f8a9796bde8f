// Stand-in for the Unity engine: meshes, materials, textures, fonts, text and renderers. Nothing is
// drawn: these keep what is assigned and answer with it. Written from the callers in src/, not
// from Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
    /// <summary>Whether a renderer casts shadows.</summary>
    public enum ShadowCastingMode { Off, On }
    /// <summary>Whether a renderer uses reflection probes.</summary>
    public enum ReflectionProbeUsage { Off }
    /// <summary>Whether a renderer uses light probes.</summary>
    public enum LightProbeUsage { Off }
}

namespace UnityEngine {
    /// <summary>Which point of the text sits on the object.</summary>
    public enum TextAnchor { UpperLeft, MiddleCenter }
    /// <summary>How the lines of a text line up.</summary>
    public enum TextAlignment { Left, Center }
    /// <summary>The style of a font.</summary>
    public enum FontStyle { Normal }

    /// <summary>
    /// An axis-aligned box.
    /// </summary>
    public struct Bounds {
        internal Vector3 center;

        internal Bounds(Vector3 center, Vector3 size) {
            this.center = center;
            this.size = size;
        }

        /// <summary>The whole width, height and depth.</summary>
        public Vector3 size { get; }
        /// <summary>Half the size.</summary>
        public Vector3 extents { get { return size * 0.5f; } }

        internal static Bounds Enclosing(IEnumerable<Vector3> points) {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = -min;
            foreach (Vector3 p in points) {
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = Vector3.Max(max, p);
            }
            return min.x > max.x ? new Bounds() : new Bounds((min + max) * 0.5f, max - min);
        }
    }

    /// <summary>
    /// A shader, known by its name.
    /// </summary>
    public class Shader : Object {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

        private Shader() {
        }

        /// <summary>The shader of that name; the same object for the same name.</summary>
        public static Shader Find(string name) {
            if (!found.TryGetValue(name, out Shader shader)) {
                found[name] = shader = new Shader { name = name };
            }
            return shader;
        }

        /// <summary>Sets a float that every shader can read.</summary>
        public static void SetGlobalFloat(string name, float value) {
            globalFloats[name] = value;
        }
    }

    /// <summary>
    /// A shader and the named colours, floats and textures given to it.
    /// </summary>
    public class Material : Object {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        /// <summary>Creates a material on a shader.</summary>
        public Material(Shader shader) {
            this.shader = shader;
        }

        internal Material(Material source) {
            shader = source.shader;
            name = source.name + " (Instance)";
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture2D>(source.textures);
        }

        /// <summary>The shader.</summary>
        public Shader shader { get; set; }
        /// <summary>The colour named "_Color".</summary>
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        /// <summary>Sets a named colour.</summary>
        public void SetColor(string name, Color value) { colors[name] = value; }
        /// <summary>A named colour; clear when never set.</summary>
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color value) ? value : new Color(); }
        /// <summary>Sets a named float.</summary>
        public void SetFloat(string name, float value) { floats[name] = value; }
        /// <summary>A named float; 0 when never set.</summary>
        public float GetFloat(string name) { return floats.TryGetValue(name, out float value) ? value : 0; }
        /// <summary>Sets a named texture.</summary>
        public void SetTexture(string name, Texture2D value) { textures[name] = value; }
    }

    /// <summary>
    /// A picture of width x height pixels, kept row by row from the bottom.
    /// </summary>
    public class Texture2D : Object {
        private Color32[] pixels;

        /// <summary>Creates a clear texture.</summary>
        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        /// <summary>The width in pixels.</summary>
        public int width { get; }
        /// <summary>The height in pixels.</summary>
        public int height { get; }

        /// <summary>A copy of the pixels.</summary>
        public Color32[] GetPixels32() { return GetPixels32(0); }

        /// <summary>A copy of the pixels; the stand-in keeps one level, so every level reads it.</summary>
        public Color32[] GetPixels32(int miplevel) { return (Color32[])pixels.Clone(); }

        /// <summary>Replaces the pixels with a copy of colors.</summary>
        public void SetPixels32(Color32[] colors) {
            pixels = (Color32[])colors.Clone();
        }
    }

    /// <summary>
    /// A font and the material that its text is drawn with.
    /// </summary>
    public class Font : Object {
        /// <summary>Creates a named font.</summary>
        public Font(string name) {
            this.name = name;
        }

        /// <summary>The font's material.</summary>
        public Material material { get; set; }
    }

    /// <summary>
    /// Triangles over vertices. Arrays are copied in and out, so a change reaches the mesh only
    /// when assigned.
    /// </summary>
    public class Mesh : Object {
        private Vector3[] meshVertices = new Vector3[0];
        private Vector3[] meshNormals = new Vector3[0];
        private int[] meshTriangles = new int[0];
        private Vector2[] meshUv = new Vector2[0];

        /// <summary>The corners.</summary>
        public Vector3[] vertices { get { return (Vector3[])meshVertices.Clone(); } set { meshVertices = (Vector3[])value.Clone(); } }
        /// <summary>One normal a vertex.</summary>
        public Vector3[] normals { get { return (Vector3[])meshNormals.Clone(); } set { meshNormals = (Vector3[])value.Clone(); } }
        /// <summary>One texture coordinate a vertex.</summary>
        public Vector2[] uv { get { return (Vector2[])meshUv.Clone(); } set { meshUv = (Vector2[])value.Clone(); } }

        /// <summary>Three vertex indices a triangle; assigning them recalculates the bounds.</summary>
        public int[] triangles {
            get { return (int[])meshTriangles.Clone(); }
            set {
                meshTriangles = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        /// <summary>The local box around the vertices, as last recalculated.</summary>
        public Bounds bounds { get; private set; }

        /// <summary>Fits the bounds to the vertices.</summary>
        public void RecalculateBounds() {
            bounds = Bounds.Enclosing(meshVertices);
        }

        /// <summary>Sets each vertex normal to the mean of its triangles' normals.</summary>
        public void RecalculateNormals() {
            Vector3[] sums = new Vector3[meshVertices.Length];
            for (int i = 0; i + 2 < meshTriangles.Length; i += 3) {
                int a = meshTriangles[i], b = meshTriangles[i + 1], c = meshTriangles[i + 2];
                Vector3 face = Vector3.Cross(meshVertices[b] - meshVertices[a], meshVertices[c] - meshVertices[a]);
                sums[a] = sums[a] + face;
                sums[b] = sums[b] + face;
                sums[c] = sums[c] + face;
            }
            for (int i = 0; i < sums.Length; i++) {
                sums[i] = sums[i].normalized;
            }
            meshNormals = sums;
        }

        /// <summary>A hint for a renderer that updates the mesh often; nothing is drawn here.</summary>
        public void MarkDynamic() {
        }
    }

    /// <summary>
    /// Holds the mesh a renderer shows.
    /// </summary>
    public class MeshFilter : Component {
        /// <summary>The mesh.</summary>
        public Mesh mesh { get; set; }
    }

    /// <summary>
    /// Shows the object with a material. Nothing is drawn.
    /// </summary>
    public class Renderer : Component {
        private Material current;
        private bool isInstance;

        /// <summary>
        /// The material. The first read after an assignment hands out a copy that belongs to this
        /// renderer, so its changes leave the assigned material alone.
        /// </summary>
        public Material material {
            get {
                if (!isInstance && current != null) {
                    current = new Material(current);
                    isInstance = true;
                }
                return current;
            }
            set {
                current = value;
                isInstance = false;
            }
        }

        /// <summary>Whether it casts shadows.</summary>
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        /// <summary>Whether it uses reflection probes.</summary>
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }
        /// <summary>Whether it receives shadows.</summary>
        public bool receiveShadows { get; set; } = true;
        /// <summary>Whether it uses light probes.</summary>
        public LightProbeUsage lightProbeUsage { get; set; }

        /// <summary>
        /// The world-space box around what it shows: the TextMesh's text, or else the MeshFilter's
        /// mesh.
        /// </summary>
        public Bounds bounds {
            get {
                TextMesh text = GetComponent<TextMesh>();
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = text ? text.LocalBounds() : filter && filter.mesh ? filter.mesh.bounds : new Bounds();
                Vector3 min = local.center - local.extents, size = local.size;
                List<Vector3> corners = new List<Vector3>();
                for (int i = 0; i < 8; i++) {
                    Vector3 corner = min + Vector3.Scale(size, new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1));
                    corners.Add(transform.TransformPoint(corner));
                }
                return Bounds.Enclosing(corners);
            }
        }
    }

    /// <summary>
    /// The renderer of meshes and text.
    /// </summary>
    public class MeshRenderer : Renderer {
    }

    /// <summary>
    /// A box-shaped collider.
    /// </summary>
    public class BoxCollider : Component {
        /// <summary>The box's size.</summary>
        public Vector3 size { get; set; } = Vector3.one;
    }

    /// <summary>
    /// A camera.
    /// </summary>
    public class Camera : Component {
        /// <summary>The first active camera tagged "MainCamera", or null.</summary>
        public static Camera main {
            get {
                foreach (GameObject gameObject in Host.objects) {
                    Camera camera = gameObject.GetComponent<Camera>();
                    if (camera && gameObject.tag == "MainCamera" && gameObject.activeInHierarchy) {
                        return camera;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Text in the scene. Its bounds lay the text out in square cells of characterSize x fontSize / 10,
    /// one row a line times lineSpacing, centred on the object.
    /// </summary>
    public class TextMesh : Component {
        /// <summary>The text.</summary>
        public string text { get; set; } = "";
        /// <summary>The text's colour.</summary>
        public Color color { get; set; } = Color.white;
        /// <summary>Which point of the text sits on the object.</summary>
        public TextAnchor anchor { get; set; }
        /// <summary>How lines line up.</summary>
        public TextAlignment alignment { get; set; }
        /// <summary>The scale of a character.</summary>
        public float characterSize { get; set; } = 1;
        /// <summary>The font size.</summary>
        public int fontSize { get; set; }
        /// <summary>The font.</summary>
        public Font font { get; set; }
        /// <summary>The distance between lines, in lines.</summary>
        public float lineSpacing { get; set; } = 1;
        /// <summary>The depth offset when drawn.</summary>
        public float offsetZ { get; set; }
        /// <summary>The width of a tab, in spaces.</summary>
        public float tabSize { get; set; } = 4;
        /// <summary>The font style.</summary>
        public FontStyle fontStyle { get; set; }
        /// <summary>Whether markup tags are read.</summary>
        public bool richText { get; set; } = true;

        internal Bounds LocalBounds() {
            if (string.IsNullOrEmpty(text)) {
                return new Bounds();
            }
            string[] lines = text.Split('\n');
            int columns = 0;
            foreach (string line in lines) {
                columns = Math.Max(columns, line.Length);
            }
            float cell = characterSize * fontSize / 10f;
            return new Bounds(Vector3.zero, new Vector3(columns * cell, lines.Length * cell * lineSpacing, 0));
        }
    }
}
