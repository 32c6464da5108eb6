// Stand-in for Unity's rendering and immediate-mode GUI (UnityEngine), with no pixels: meshes,
// materials and textures keep their data, and GUI records what each Repaint would draw.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [field: SerializeField] public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        [field: SerializeField] public Vector3[] vertices { get; set; } = new Vector3[0];
        [field: SerializeField] public Color32[] colors32 { get; set; } = new Color32[0];
        public int vertexCount => vertices.Length;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Texture mainTexture { get; set; }

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var v) ? v : 0f;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
    }

    public class GUIStyle
    {
        public int fontSize;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
    }

    public class GUISkin : Object
    {
        public readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
        public GUIStyle GetStyle(string styleName) => styles[styleName];
    }

    public static class GUI
    {
        /// <summary>Host-facing: what the last Repaint drew, each with GUI.color at the time.</summary>
        public static readonly List<(Rect rect, Texture texture, string text, Color color)> drawn = new List<(Rect, Texture, string, Color)>();
        public static GUISkin skin { get; set; }
        public static Color color { get; set; } = Color.white;

        public static void DrawTexture(Rect position, Texture image) => Record(position, image, null);
        /// <summary>
        /// The style is ignored, so no font size reaches the record; Unity draws the text with that
        /// style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Record(position, null, text);

        private static void Record(Rect position, Texture image, string text)
        {
            if (Event.current.type == EventType.Repaint) drawn.Add((position, image, text, color));
        }
    }
}
