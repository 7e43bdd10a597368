// Stand-in for the Unity engine's graphics, animation and audio objects: Sprite, Texture, Texture2D,
// RenderTexture, Material, Shader, Mesh, renderers, Camera, Canvas, CanvasGroup, Animator, Animation,
// ParticleSystem, AudioSource, AudioClip. Nothing is drawn or heard; they keep their state, and an
// animation state ends at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[Math.Max(0, width * height)];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
            format = textureFormat;
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public static Texture2D whiteTexture => new Texture2D(4, 4);

        /// <summary>
        /// Out-of-range coordinates are always clamped here, whatever wrapMode says, where Unity
        /// clamps or repeats by the wrap mode; after LoadImage empties the pixels every read gives
        /// Color.clear.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels.Length == 0 ? Color.clear : _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        /// <summary>
        /// Does nothing, so the pixels stay as they were; Unity copies them from the active render
        /// target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
            return true;
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);

        /// <summary>Reads the width and height of a PNG; other data leave the size as it is.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                _pixels = new Color[0];
            }
            return true;
        }

        /// <summary>
        /// Always an empty array here; Unity returns the encoded image bytes.
        /// </summary>
        public byte[] EncodeToPNG() => new byte[0];

        public byte[] EncodeToJPG() => new byte[0];
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Returns true without allocating anything, as Release frees nothing.
        /// </summary>
        public bool Create() => true;

        public void Release()
        {
        }

        /// <summary>
        /// Always a new texture here, where Unity may hand back a pooled one; ReleaseTemporary does
        /// nothing.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
        }

        /// <summary>
        /// Copies nothing here, unlike Unity, which renders the source into the destination.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
    }

    public static class GL
    {
        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// Always centred on zero here, whatever the pivot, unlike Unity, where the pivot moves the
        /// centre; a 200 by 100 rect at 100 pixels per unit gives size (2, 1, 0).
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit);

        /// <summary>
        /// The border argument is dropped here, so border stays zero, unlike Unity, which stores it
        /// on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            Create(texture, rect, pivot, pixelsPerUnit);

        /// <summary>A blank sprite (scene data of fields the scene would fill).</summary>
        public static Sprite Blank(string name) =>
            new Sprite { texture = new Texture2D(2, 2), rect = new Rect(0f, 0f, 2f, 2f), pivot = new Vector2(0.5f, 0.5f), name = name };
    }

    [Serializable]
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        /// <summary>
        /// Gives a new shader for any name, where Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        /// <summary>
        /// IDs here are 1, 2, 3 and so on in the order names are first asked for, and a name keeps
        /// its ID from then on.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
            {
                id = Ids.Count + 1;
                Ids[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            foreach (KeyValuePair<string, object> p in source._properties)
            {
                _properties[p.Key] = p.Value;
            }
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }

        public uint ComputeCRC() => (uint)HashCode.Combine(shader?.name, color, mainTexture);

        public void SetFloat(string name, float value) => _properties[name] = value;
        /// <summary>
        /// A value set by ID is stored under the ID's digits, so GetFloat or HasProperty by name
        /// cannot see it, unlike Unity, where an ID and its name reach the same property.
        /// </summary>
        public void SetFloat(int nameID, float value) => _properties[nameID.ToString()] = value;
        public float GetFloat(string name) => _properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public float GetFloat(int nameID) => GetFloat(nameID.ToString());
        public void SetInt(string name, int value) => _properties[name] = value;
        public void SetColor(string name, Color value) => _properties[name] = value;
        public void SetColor(int nameID, Color value) => _properties[nameID.ToString()] = value;
        public Color GetColor(string name) => _properties.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
        public void SetTexture(string name, Texture value) => _properties[name] = value;
        public void SetTexture(int nameID, Texture value) => _properties[nameID.ToString()] = value;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;
        /// <summary>
        /// True only for names set on this material, where Unity asks whether the shader has the
        /// property.
        /// </summary>
        public bool HasProperty(string name) => _properties.ContainsKey(name);
        public void EnableKeyword(string keyword) => _properties["#" + keyword] = true;
        public void DisableKeyword(string keyword) => _properties.Remove("#" + keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public void SetTexture(int nameID, Texture value) => _values[nameID] = value;
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public void Clear() => _values.Clear();
        public bool isEmpty => _values.Count == 0;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = (Vector3[])value.Clone();
        }

        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount => _vertices.Length;
        public Bounds bounds { get; set; }

        public void Clear()
        {
            _vertices = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
        }

        public Color32[] colors32
        {
            get => colors.Select(c => (Color32)c).ToArray();
            set => colors = value.Select(c => (Color)c).ToArray();
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => _vertices = (Vector3[])inVertices.Clone();
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();
        public void SetUVs(int channel, Vector2[] uvs) => uv = (Vector2[])uvs.Clone();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(Color[] inColors) => colors = (Color[])inColors.Clone();
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = (int[])inTriangles.Clone();

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = _vertices.Aggregate(Vector3.Min);
            Vector3 max = _vertices.Aggregate(Vector3.Max);
            bounds = new Bounds((min + max) / 2f, max - min);
        }

        public void RecalculateNormals()
        {
        }

        public void MarkDynamic()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Gives the shared material itself, where Unity's material getter makes a per-renderer
        /// copy on first use.
        /// </summary>
        public Material material
        {
            get => sharedMaterial;
            set => sharedMaterial = value;
        }
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        /// <summary>
        /// Here this is only the enabled flag and the object being active, where Unity asks whether
        /// any camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        private MaterialPropertyBlock _block;

        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block = properties;

        /// <summary>
        /// Leaves dest unchanged, unlike Unity, which copies the renderer's block into it.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public struct SortingLayer
    {
        private static readonly List<string> Layers = new List<string> { "Default" };

        public int id { get; private set; }
        public string name { get; private set; }
        public int value => Layers.IndexOf(name);

        public static SortingLayer[] layers => Layers.Select((n, i) => new SortingLayer { id = i, name = n }).ToArray();

        public static string IDToName(int id) => id >= 0 && id < Layers.Count ? Layers[id] : "";

        public static int NameToID(string name) => Math.Max(0, Layers.IndexOf(name));

        public static bool IsValid(int id) => id >= 0 && id < Layers.Count;

        public static int GetLayerValueFromID(int id) => id;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        private readonly List<Vector2[]> _paths = new List<Vector2[]> { new Vector2[0] };

        public int pathCount
        {
            get => _paths.Count;
            set
            {
                while (_paths.Count < value)
                {
                    _paths.Add(new Vector2[0]);
                }
                while (_paths.Count > value)
                {
                    _paths.RemoveAt(_paths.Count - 1);
                }
            }
        }

        public Vector2[] points
        {
            get => GetPath(0);
            set => SetPath(0, value);
        }

        public Vector2[] GetPath(int index) => (Vector2[])_paths[index].Clone();

        public void SetPath(int index, Vector2[] points)
        {
            pathCount = Math.Max(pathCount, index + 1);
            _paths[index] = (Vector2[])points.Clone();
        }

        public void SetPath(int index, List<Vector2> points) => SetPath(index, points.ToArray());
    }

    public sealed class Camera : Behaviour
    {
        private static Camera _main;

        /// <summary>
        /// Creates a camera tagged MainCamera the first time none exists, where Unity returns null
        /// if no enabled camera has that tag.
        /// </summary>
        public static Camera main
        {
            get
            {
                if (!_main)
                {
                    _main = new GameObject("Main Camera").AddComponent<Camera>();
                    _main.tag = "MainCamera";
                }
                return _main;
            }
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = Color.black;

        /// <summary>
        /// Both conversions give the position back unchanged, where Unity projects through the
        /// camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 ViewportToWorldPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas[] all = GetComponentsInParent<Canvas>(true);
                return all.Length == 0 ? this : all[all.Length - 1];
            }
        }

        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored here and the screen point is treated as a world point, where Unity
        /// casts it through the camera (or uses it directly when the camera is null).
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = screenPoint;
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            rect.rect.Contains((Vector2)rect.InverseTransformPoint(screenPoint));

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            RectangleContainsScreenPoint(rect, screenPoint);
    }

    // ---- Animation ----

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    /// <summary>
    /// A state machine without clips: a trigger moves the current state along a transition and the state it
    /// reaches ends at once. From "*" means from any state. A trigger with no transition stays set.
    /// </summary>
    public sealed class AnimatorController : RuntimeAnimatorController
    {
        public string DefaultState = "Idle";

        public List<(string from, string trigger, string to)> Transitions = new List<(string, string, string)>();

        public AnimatorController Add(string from, string trigger, string to)
        {
            Transitions.Add((from, trigger, to));
            return this;
        }

        /// <summary>
        /// Unity moves a state machine on its next update, but this lookup moves at once. A
        /// transition from the exact state wins over one from "*", so in Universal "Show" from
        /// "Idle" gives "End", and "End" from "End" gives "Idle".
        /// </summary>
        internal string Next(string state, string trigger) =>
            Transitions.Where(t => t.trigger == trigger && t.from == state).Select(t => t.to).FirstOrDefault()
            ?? Transitions.Where(t => t.trigger == trigger && t.from == "*").Select(t => t.to).FirstOrDefault();

        /// <summary>
        /// Used when an Animator has no controller: the states and triggers the game's files name (popups
        /// Open/Close to Idle/Off, currency animations Show to End and End back to Idle, daily reward days,
        /// unlocks).
        /// </summary>
        public static AnimatorController Universal { get; } = new AnimatorController()
            .Add("*", "Open", "Idle")
            .Add("*", "Close", "Off")
            .Add("Idle", "Show", "End")
            .Add("End", "End", "Idle")
            .Add("*", "Hide", "HideEnd")
            .Add("HideEnd", "End", "Idle")
            .Add("*", "Playback", "DayEnd")
            .Add("*", "Skip", "DayEnd")
            .Add("*", "DayPop", "DayPop")
            .Add("*", "StopDayPop", "Idle")
            .Add("*", "Unlock", "Unlock")
            .Add("*", "UnlockCompleted", "Idle");

        /// <summary>Used when an Animator without a controller sits on a Selectable (the home screen's tab buttons).</summary>
        public static AnimatorController TabButton { get; } = new AnimatorController()
            .Add("Idle", "Show", "ShowEnd")
            .Add("ShowEnd", "End", "ShowEnd")
            .Add("*", "Hide", "HideEnd")
            .Add("HideEnd", "End", "Idle");
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; } = true;
        public float frameRate { get; set; } = 60f;

        /// <summary>The clip's curves: the object (a path under the animation's object), its type, the property animated.</summary>
        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> Curves = new List<(string, Type, string, AnimationCurve)>();

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) => Curves.Add((relativePath, type, propertyName, curve));
    }

    public struct AnimatorStateInfo
    {
        internal int _hash;
        internal string _name;

        public int shortNameHash => _hash;
        public int fullPathHash => _hash;
        public int nameHash => _hash;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        /// <summary>
        /// Speed is always 1, loop always false and IsTag always false here, where Unity reports
        /// the state's own settings.
        /// </summary>
        public float speed => 1f;
        public bool loop => false;

        public bool IsName(string name) => _name == name || Animator.StringToHash(name) == _hash;

        public bool IsTag(string tag) => false;
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    /// <summary>Keeps its parameters and current state; a state played ends at once (normalizedTime 1).</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
        private readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private AnimatorStateInfo _state;
        private readonly HashSet<int> _triggers = new HashSet<int>();
        private string _stateName;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public int layerCount => 1;

        public AnimatorControllerParameter[] parameters =>
            _parameters.Select(p => new AnimatorControllerParameter
            {
                name = _names.TryGetValue(p.Key, out string n) ? n : p.Key.ToString(),
                type = p.Value is bool ? AnimatorControllerParameterType.Bool
                    : p.Value is int ? AnimatorControllerParameterType.Int
                    : p.Value is float ? AnimatorControllerParameterType.Float
                    : AnimatorControllerParameterType.Trigger
            }).ToArray();

        public int parameterCount => _parameters.Count;

        private static readonly Dictionary<int, string> KnownNames = new Dictionary<int, string>();

        /// <summary>
        /// Also records the name for each hash, so later calls made by ID can turn it back into a
        /// name; Unity keeps no such table.
        /// </summary>
        public static int StringToHash(string name)
        {
            int hash = Hash(name);
            lock (KnownNames)
            {
                KnownNames[hash] = name ?? "";
            }
            return hash;
        }

        private static int Hash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name ?? "")
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        private bool TryName(int id, out string name)
        {
            if (_names.TryGetValue(id, out name))
            {
                return true;
            }
            lock (KnownNames)
            {
                return KnownNames.TryGetValue(id, out name);
            }
        }

        private int Key(string name)
        {
            int id = StringToHash(name);
            _names[id] = name;
            return id;
        }

        /// <summary>The triggers set and states played, in order (tests read it).</summary>
        public List<string> History { get; } = new List<string>();

        public void SetTrigger(string name) => SetTrigger(Key(name));

        private AnimatorController Controller =>
            runtimeAnimatorController as AnimatorController
            ?? (gameObject != null && gameObject.GetComponent<UI.Selectable>() != null ? AnimatorController.TabButton : AnimatorController.Universal);

        private string CurrentStateName => _stateName ?? Controller.DefaultState;

        /// <summary>
        /// Unity keeps a trigger set until a transition consumes it on update; here it is consumed
        /// at once when the controller has a transition from the current state.
        /// </summary>
        public void SetTrigger(int id)
        {
            _parameters[id] = "trigger";
            string trigger = TryName(id, out string n) ? n : id.ToString();
            History.Add("trigger:" + trigger);
            string next = Controller.Next(CurrentStateName, trigger);
            if (next != null)
            {
                _parameters.Remove(id);
                SetState(next);
            }
        }

        private void SetState(string stateName)
        {
            _stateName = stateName;
            _state = new AnimatorStateInfo { _hash = StringToHash(stateName), _name = stateName, normalizedTime = 1f };
        }

        public void ResetTrigger(string name) => ResetTrigger(Key(name));

        public void ResetTrigger(int id) => _parameters.Remove(id);

        /// <summary>
        /// Any name makes a new parameter here, where Unity warns that a parameter not in the
        /// controller does not exist.
        /// </summary>
        public void SetBool(string name, bool value) => _parameters[Key(name)] = value;
        public void SetBool(int id, bool value) => _parameters[id] = value;
        public bool GetBool(string name) => GetBool(Key(name));
        public bool GetBool(int id) => _parameters.TryGetValue(id, out object v) && v is bool b && b;
        public void SetInteger(string name, int value) => _parameters[Key(name)] = value;
        public void SetInteger(int id, int value) => _parameters[id] = value;
        public int GetInteger(string name) => GetInteger(Key(name));
        public int GetInteger(int id) => _parameters.TryGetValue(id, out object v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => _parameters[Key(name)] = value;
        public void SetFloat(int id, float value) => _parameters[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(Key(name));
        public float GetFloat(int id) => _parameters.TryGetValue(id, out object v) && v is float f ? f : 0f;

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        /// <summary>
        /// The layer and start time are ignored: the state is entered already at normalizedTime 1.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            SetState(stateName);
            History.Add("play:" + stateName);
        }

        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (TryName(stateNameHash, out string known))
            {
                SetState(known);
            }
            else
            {
                // A hash with no known name leaves the digits as the state's name.
                _stateName = stateNameHash.ToString();
                _state = new AnimatorStateInfo { _hash = stateNameHash, normalizedTime = 1f };
            }
            History.Add("play:" + stateNameHash);
        }

        public void CrossFade(string stateName, float transitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float transitionDuration, int layer) => Play(stateName);
        public void CrossFade(int stateHashName, float transitionDuration) => Play(stateHashName);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Play(stateName);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (_stateName == null)
            {
                SetState(Controller.DefaultState);
            }
            return _state;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        /// <summary>
        /// Always true, where Unity returns false for a state the layer does not have.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => true;

        public void Rebind()
        {
            _stateName = null;
            _parameters.Clear();
        }

        public void Update(float deltaTime)
        {
        }

        public void WriteDefaultValues()
        {
        }
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length => clip != null ? clip.length : 0f;
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    /// <summary>The legacy Animation component: clips by name; playing one ends at once.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField]
        private List<AnimationClip> m_Clips = new List<AnimationClip>();

        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => false;

        /// <summary>The clips played, in order (tests read it).</summary>
        public List<string> History { get; } = new List<string>();

        /// <summary>
        /// An unknown name here makes and keeps a state with an empty clip, where Unity returns
        /// null.
        /// </summary>
        public AnimationState this[string name]
        {
            get
            {
                if (!_states.TryGetValue(name, out AnimationState state))
                {
                    AnimationClip c = m_Clips.FirstOrDefault(x => x != null && x.name == name)
                        ?? (clip != null && clip.name == name ? clip : null);
                    state = new AnimationState { name = name, clip = c ?? new AnimationClip { name = name } };
                    _states[name] = state;
                }
                return state;
            }
        }

        public int GetClipCount() => m_Clips.Count;

        public AnimationClip GetClip(string name) => m_Clips.FirstOrDefault(c => c != null && c.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            m_Clips.Add(clip);
        }

        public void RemoveClip(string clipName) => m_Clips.RemoveAll(c => c != null && c.name == clipName);

        public bool Play() => Play(clip != null ? clip.name : "");

        /// <summary>
        /// Returns true even for a clip it does not have, where Unity returns false. Only
        /// GameObject m_IsActive curves take effect, by their last key: a last value of 1 turns the
        /// child on, 0 turns it off.
        /// </summary>
        public bool Play(string animation)
        {
            History.Add(animation);
            AnimationState state = this[animation];
            state.normalizedTime = 1f;
            state.time = state.length;
            // the clip ends at once: the objects it turns on or off take their last key's state
            foreach (var curve in state.clip.Curves.Where(c => c.type == typeof(GameObject) && c.property == "m_IsActive" && c.curve.length > 0))
            {
                transform.Find(curve.path)?.gameObject.SetActive(curve.curve.keys.Last().value > 0.5f);
            }
            return true;
        }

        public void CrossFade(string animation) => Play(animation);

        public void CrossFade(string animation, float fadeLength) => Play(animation);

        public AnimationState PlayQueued(string animation)
        {
            Play(animation);
            return this[animation];
        }

        public void Stop()
        {
        }

        public void Stop(string name)
        {
        }

        public void Rewind()
        {
        }

        public void Rewind(string name)
        {
        }

        public void Sample()
        {
        }

        public bool IsPlaying(string name) => false;

        public IEnumerator GetEnumerator() => m_Clips.Where(c => c != null).Select(c => this[c.name]).ToList().GetEnumerator();
    }

    // ---- Particles ----

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    /// <summary>Plays and stops; nothing is emitted.</summary>
    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
                mode = ParticleSystemGradientMode.Color;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = Color.white;
                this.gradient = gradient;
                mode = ParticleSystemGradientMode.Gradient;
            }

            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public ParticleSystemGradientMode mode { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        internal sealed class Settings
        {
            public MinMaxGradient StartColor = new MinMaxGradient(Color.white);
            public MinMaxGradient ColorOverLifetime = new MinMaxGradient(Color.white);
            public bool ColorOverLifetimeEnabled;
            public MinMaxCurve StartSize = new MinMaxCurve(1f);
            public MinMaxCurve StartLifetime = new MinMaxCurve(5f);
            public MinMaxCurve StartSpeed = new MinMaxCurve(5f);
            public MinMaxCurve RateOverTime = new MinMaxCurve(10f);
            public bool Loop = true;
            public float Duration = 5f;
            public float SimulationSpeed = 1f;
            public bool PlayOnAwake = true;
            public bool EmissionEnabled = true;
        }

        private readonly Settings _settings = new Settings();

        public struct MainModule
        {
            internal Settings s;
            public MinMaxGradient startColor { get => s.StartColor; set => s.StartColor = value; }
            public MinMaxCurve startSize { get => s.StartSize; set => s.StartSize = value; }
            public MinMaxCurve startLifetime { get => s.StartLifetime; set => s.StartLifetime = value; }
            public MinMaxCurve startSpeed { get => s.StartSpeed; set => s.StartSpeed = value; }
            public bool loop { get => s.Loop; set => s.Loop = value; }
            public float duration { get => s.Duration; set => s.Duration = value; }
            public float simulationSpeed { get => s.SimulationSpeed; set => s.SimulationSpeed = value; }
            public bool playOnAwake { get => s.PlayOnAwake; set => s.PlayOnAwake = value; }
        }

        public struct ColorOverLifetimeModule
        {
            internal Settings s;
            public bool enabled { get => s.ColorOverLifetimeEnabled; set => s.ColorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => s.ColorOverLifetime; set => s.ColorOverLifetime = value; }
        }

        public struct EmissionModule
        {
            internal Settings s;
            public bool enabled { get => s.EmissionEnabled; set => s.EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.RateOverTime; set => s.RateOverTime = value; }
        }

        public MainModule main => new MainModule { s = _settings };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { s = _settings };
        public EmissionModule emission => new EmissionModule { s = _settings };

        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        public bool isPaused { get; private set; }
        public bool isEmitting => isPlaying;
        public int particleCount => 0;
        public float time { get; set; }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            isPlaying = true;
            isPaused = false;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this))
                {
                    child.Play(false);
                }
            }
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            isPlaying = false;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this))
                {
                    child.Stop(false, stopBehavior);
                }
            }
        }

        public void Pause() => Pause(true);

        /// <summary>
        /// Ignores withChildren, so child systems keep playing, unlike Unity, which pauses them
        /// too.
        /// </summary>
        public void Pause(bool withChildren)
        {
            isPaused = true;
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
        }

        public void Simulate(float t) => time = t;

        public void Emit(int count)
        {
        }

        /// <summary>
        /// Follows isPlaying only, where Unity also counts particles still alive after a stop.
        /// </summary>
        public bool IsAlive() => isPlaying;

        public bool IsAlive(bool withChildren) => isPlaying;
    }

    // ---- Audio ----

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; set; }
        public int channels { get; set; } = 2;
        public int frequency { get; set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    /// <summary>Keeps what it is told to play; nothing is heard.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool isPlaying { get; private set; }

        /// <summary>The clips played, in order (tests read it).</summary>
        public List<string> History { get; } = new List<string>();

        public void Play()
        {
            isPlaying = clip != null;
            History.Add(clip != null ? clip.name : "");
        }

        public void Play(ulong delay) => Play();

        /// <summary>
        /// Starts at once here, where Unity waits the delay in seconds first.
        /// </summary>
        public void PlayDelayed(float delay) => Play();

        public void PlayOneShot(AudioClip clip) => History.Add(clip != null ? clip.name : "");

        public void PlayOneShot(AudioClip clip, float volumeScale) => PlayOneShot(clip);

        public void Stop() => isPlaying = false;

        public void Pause() => isPlaying = false;

        public void UnPause() => isPlaying = clip != null;
    }
}
