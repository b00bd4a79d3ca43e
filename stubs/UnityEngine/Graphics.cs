// Stands in for Unity's engine: textures that keep their pixels, materials as named stores, renderers,
// colliders, cameras, lights and Resources. Nothing is drawn.
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class RenderTexture : Texture { }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        static int Wrap(int v, int size) => ((v % size) + size) % size;

        /// <summary>Outside the texture the coordinates wrap around (Repeat).</summary>
        public Color GetPixel(int x, int y) => pixels[Wrap(y, height) * width + Wrap(x, width)];
        public void SetPixel(int x, int y, Color color) => pixels[Wrap(y, height) * width + Wrap(x, width)] = color;

        /// <summary>Row by row from the bottom left.</summary>
        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                System.Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < pixels.Length) throw new System.ArgumentException("SetPixels: too few colours for the texture");
            System.Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new System.ArgumentException("SetPixels: too few colours for the block");
            for (int j = 0; j < blockHeight; j++)
                System.Array.Copy(colors, j * blockWidth, pixels, (y + j) * width + x, blockWidth);
        }

        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > width || y + h > height)
                throw new System.ArgumentException("Texture rectangle is out of bounds");
        }

        /// <summary>
        /// Apply does nothing here, because SetPixel and SetPixels already write the array that
        /// every read uses. Unity's Apply uploads the changed pixels to the GPU, and drawing uses
        /// them only after that.
        /// </summary>
        public void Apply() { }

        /// <summary>PNG bytes, rows flipped since a PNG starts at the top.</summary>
        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    data[i] = Byte(c.r); data[i + 1] = Byte(c.g); data[i + 2] = Byte(c.b); data[i + 3] = Byte(c.a);
                }
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        static byte Byte(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp(f, 0, 1) * 255);

        internal static Texture2D FromPNG(byte[] bytes)
        {
            ImageResult image = ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var tex = new Texture2D(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    tex.pixels[y * image.Width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            return tex;
        }
    }

    public static class Resources
    {
        /// <summary>Reads Application.dataPath/Resources/path.png; other assets answer null.</summary>
        public static Object Load(string path)
        {
            string file = Application.dataPath + "/Resources/" + path + ".png";
            if (!File.Exists(file)) return null;
            Texture2D tex = Texture2D.FromPNG(File.ReadAllBytes(file));
            tex.name = Path.GetFileName(path);
            return tex;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    /// <summary>A named store of a shader's properties.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public int renderQueue = 2000;
        public bool enableInstancing;

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
            keywords = new HashSet<string>(source.keywords);
            renderQueue = source.renderQueue;
            enableInstancing = source.enableInstancing;
        }

        public void SetTexture(string property, Texture texture) => textures[property] = texture;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out var t) ? t : null;
        public void SetColor(string property, Color color) => colors[property] = color;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.clear;
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var f) ? f : 0;
        public void SetTextureOffset(string property, Vector2 offset) => offsets[property] = offset;
        public Vector2 GetTextureOffset(string property) => offsets.TryGetValue(property, out var v) ? v : Vector2.zero;
        public void SetTextureScale(string property, Vector2 scale) => scales[property] = scale;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string property, Color color) => colors[property] = color;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.clear;
    }

    public class Renderer : Component
    {
        Material own;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public bool enabled = true;
        public bool receiveShadows = true;
        public Material sharedMaterial;

        /// <summary>On first read the renderer gets its own copy (a blank one where it has none).</summary>
        public Material material
        {
            get
            {
                if (own == null) own = sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                return own;
            }
            set => own = sharedMaterial = value;
        }

        /// <summary>Keeps a copy of the block's values.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.colors.Clear();
            foreach (var p in properties.colors) block.colors[p.Key] = p.Value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.colors.Clear();
            foreach (var p in block.colors) properties.colors[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider { }

    public class MeshCollider : Collider { }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public static class RenderSettings
    {
        public static float ambientIntensity = 1;
    }

    public static class Graphics
    {
        /// <summary>Counts the draws through a material and keeps the last one's destination; nothing is drawn.</summary>
        public static int BlitCount;
        public static RenderTexture BlitDestination;
        public static void Blit(Texture source, RenderTexture dest, Material mat) { BlitCount++; BlitDestination = dest; }
    }

    public class Sprite : Object { }
}
