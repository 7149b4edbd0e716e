// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): meshes, materials, textures, lights and renderers that keep their values and draw nothing, for running the project's code outside Unity.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
    }
}

namespace UnityEngine
{
    /// <summary>Draw calls are accepted and ignored.</summary>
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null,
            int submeshIndex = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On,
            bool receiveShadows = true)
        {
        }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count,
            MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera)
        {
        }
    }

    /// <summary>There are no meshes to merge.</summary>
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }

    /// <summary>Gizmo drawing is accepted and ignored.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }

    /// <summary>
    /// Holds no geometry here, unlike Unity's Mesh, which stores vertices, triangles and other mesh
    /// data.
    /// </summary>
    public class Mesh : Object
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>The same name always gives the same id.</summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids.Add(name, id);
                }
                return id;
            }
        }

        public static Shader Find(string name)
        {
            // Always returns a new shader carrying the given name, even for a name that no shader
            // has; Unity's Shader.Find returns null when no such shader is found.
            return new Shader { name = name };
        }
    }

    /// <summary>Keeps every property value set on it, by name or by Shader.PropertyToID id.</summary>
    public class Material : Object
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy holding the same values.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            enableInstancing = source.enableInstancing;
            floats = new Dictionary<int, float>(source.floats);
            textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public bool enableInstancing { get; set; }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float value) ? value : 0f;

        public void SetTextureOffset(string name, Vector2 value) => textureOffsets[Shader.PropertyToID(name)] = value;

        public Vector2 GetTextureOffset(string name)
        {
            return textureOffsets.TryGetValue(Shader.PropertyToID(name), out Vector2 value) ? value : Vector2.zero;
        }
    }

    /// <summary>Per-draw property overrides; keeps the colours set on it.</summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(string name, Color value) => colors[Shader.PropertyToID(name)] = value;
    }

    public enum TextureFormat
    {
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Keeps its pixels in memory; reading from the screen or a render texture leaves them unchanged.</summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        /// <summary>
        /// The format and mipChain arguments are ignored here, and the texture keeps only its size
        /// and pixels. Unity creates the texture in that format and, when mipChain is true, with
        /// mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            pixels = (Color32[])colors.Clone();
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        /// <summary>The render texture that reads and renders go to; null for the screen.</summary>
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public bool useDynamicScale { get; set; }

        /// <summary>
        /// Does nothing here; in Unity, Release frees the render texture's hardware resources.
        /// </summary>
        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // Keeps only the texture and ignores rect and pivot. In Unity the sprite covers that
            // rect of the texture and is placed around that pivot.
            return new Sprite { texture = texture };
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    /// <summary>
    /// Holds materials. Reading material or materials gives this renderer its own copies the first
    /// time, as in Unity; the shared ones are left untouched.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool hasOwnMaterials;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set
            {
                shared = (Material[])value.Clone();
                hasOwnMaterials = false;
            }
        }

        public Material material
        {
            get
            {
                Material[] own = materials;
                return own.Length > 0 ? own[0] : null;
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (!hasOwnMaterials)
                {
                    // A new array, so a clone of this renderer never sees the copies.
                    var own = new Material[shared.Length];
                    for (int i = 0; i < shared.Length; i++)
                    {
                        own[i] = shared[i] == null ? null : new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    }
                    shared = own;
                    hasOwnMaterials = true;
                }
                return (Material[])shared.Clone();
            }
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }
}
