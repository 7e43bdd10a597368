/*
 * Builds and renders a warped, textured mesh from a deformable grid of control points. The
 * serializable Grid struct stores cell positions and colours in row-major order, plus per-column
 * and per-row UV widths (xUvs, yUvs) and a crop. Its methods edit that structure (cut, delete,
 * resample, subdivide) and map between UV space and fractional cell indices. Generate subdivides a
 * copy of the grid, has the shared GridProcessor turn it into vertices, UVs, colours and
 * triangles, then UpdateFakeRenderer puts the mesh and material on hidden MeshFilter and
 * MeshRenderer components. Texture and colour reach the shader through a MaterialPropertyBlock
 * that OnWillRenderObject rebuilds only after MarkMaterialAsDirty has flagged it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PelsaVan.WarpGrid {
    /// <summary>
    /// Runs lifecycle methods in edit mode too, so OnEnable and Reset regenerate the mesh in the
    /// editor without entering play mode.
    /// </summary>
    [ExecuteAlways]
    [AddComponentMenu("PelsaVan/Warp Grid")]
    [HelpURL("https://docs.example")]
    public class WarpGrid : MonoBehaviour {
        /// <summary>
        /// The unsubdivided control grid read by Generate, Resample and GenerateCollider. Generate
        /// replaces it with a 2x2 resample when it has fewer than two columns or rows.
        /// </summary>
        public Grid grid;
        [Tooltip("The texture to warp, passed as _MainTex to the shader.")]
        [SerializeField]
        private Texture _texture;
        [Tooltip("An overall tint colour, passed as _Color to the shader.")]
        [SerializeField]
        private Color _color = Color.white;

        [Tooltip("Use four traingles per grid cell quad instead of two, resulting in a much cleaner warp.")]
        public bool highQuality = true;
        [Tooltip("Make triangles in the mesh point backwards. This is important for shaders that only support single-sided rendering.")]
        public bool reverseFace = false;
        [Tooltip("The number of times to tile/repeat the texture on each axis within the grid. The texture asset must have \"Wrap Mode\" set to \"Repeat\" for this to work correctly.")]
        public Vector2 tiling = new Vector2(1, 1);
        [Tooltip("The offset UV position of the bottom left corner of the warp grid.")]
        public Vector2 offset = new Vector2(0, 0);
        /// <summary>
        /// Each level turns w columns into 2w-1 (and likewise for rows) when Generate builds the
        /// mesh.
        /// </summary>
        [Tooltip("The number of levels of subdivision to apply to the warp grid before generating the mesh.")]
        [Range(0, 4)]
        public int subdiv;

        /// <summary>
        /// Editing-tool state kept on the component, starting from ToolSettings.Default.
        /// </summary>
        public ToolSettings toolSettings = ToolSettings.Default;

        [Tooltip("The Renderer's sorting layer ID.")]
        [SerializeField]
        [SortingLayer]
        private int _sortingLayerID;
        [Tooltip("The Renderer's sorting order.")]
        [SerializeField]
        private int _sortingOrder;

        /// <summary>
        /// Backing field for spriteDefaultMaterial, shared by every WarpGrid instance and created
        /// on first use.
        /// </summary>
        private static Material _spriteDefaultMaterial;

        [Tooltip("The material to render the mesh with. Sprites-Default is used when not set.")]
        [SerializeField]
        private Material _material;
        /// <summary>
        /// The _material value that localMaterial was copied from. The material getter compares it
        /// with _material to notice that the assigned material changed and the copy is stale.
        /// </summary>
        [NonSerialized]
        private Material localMaterialSource;
        /// <summary>
        /// Per-instance material copy made by the material getter; while set, sharedMaterial
        /// returns it ahead of _material.
        /// </summary>
        [NonSerialized]
        private Material localMaterial;

        /// <summary>
        /// The generated mesh. Generate passes it back to the processor, so once it exists the same
        /// Mesh object is refilled rather than replaced.
        /// </summary>
        [NonSerialized]
        public Mesh mesh;

        /// <summary>
        /// When true, Generate leaves mesh untouched and only refreshes the renderer and material,
        /// so other code can supply its own mesh.
        /// </summary>
        [NonSerialized]
        public bool overrideMeshGeneration;
        [NonSerialized]
        public string overrideMeshGenerationMessage;

        /// <summary>
        /// One processor shared by every WarpGrid. Its lists are cleared and refilled on each call,
        /// so each result must be copied into a Mesh or collider before the next call.
        /// </summary>
        private static GridProcessor internalGridProcessor = new GridProcessor();
        /// <summary>
        /// Shader property IDs cached lazily by mainTexId and colorId; -1 means not yet looked up.
        /// </summary>
        private int _mainTexId = -1;
        private int _colorId = -1;
        private int _defaultSortingLayer;
        /// <summary>
        /// Hidden companion components found or created by UpdateFakeRenderer. They are not
        /// serialized, so they are looked up again when the references are empty.
        /// </summary>
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        /// <summary>
        /// Set whenever texture, colour or the mesh changes. OnWillRenderObject rebuilds the
        /// property block only while it is true, and starting true makes the first render push the
        /// values.
        /// </summary>
        [NonSerialized]
        private bool dirtyMaterialBlock = true;
        [NonSerialized]
        private MaterialPropertyBlock materialProps;

        /// <summary>
        /// Changing the texture only flags the property block; the renderer sees it at the next
        /// OnWillRenderObject. Assigning the same texture does nothing.
        /// </summary>
        public Texture texture {
            get => _texture;
            set {
                if (_texture != value) {
                    _texture = value;
                    MarkMaterialAsDirty();
                }
            }
        }
        public Color color {
            get => _color;
            set {
                if (_color != value) {
                    _color = value;
                    MarkMaterialAsDirty();
                }
            }
        }
        /// <summary>
        /// Setting the layer pushes it to the renderer at once, unlike texture and colour, which
        /// wait for the next render.
        /// </summary>
        public int sortingLayerID {
            get => _sortingLayerID;
            set {
                _sortingLayerID = value;
                UpdateFakeRenderer();
            }
        }
        /// <summary>
        /// Name-based view of sortingLayerID, converted through Unity's SortingLayer lookup on
        /// every get and set.
        /// </summary>
        public string sortingLayerName {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }
        public int sortingOrder {
            get => _sortingOrder;
            set {
                _sortingOrder = value;
                UpdateFakeRenderer();
            }
        }

        /// <summary>
        /// Creates one material from the Sprites/Default shader on first use. Because Unity's
        /// object test treats a destroyed material as false, a destroyed material is also recreated
        /// here.
        /// </summary>
        public static Material spriteDefaultMaterial {
            get {
                if (!_spriteDefaultMaterial) {
                    _spriteDefaultMaterial = new Material(Shader.Find("Sprites/Default"));
                }
                return _spriteDefaultMaterial;
            }
        }
        /// <summary>
        /// Resolves the material to render with in this order: the local copy if one exists, then
        /// the assigned _material, then the shared default. Setting a different material drops the
        /// local copy so it cannot shadow the new one.
        /// </summary>
        public Material sharedMaterial {
            get { return localMaterial ? localMaterial : (_material ? _material : spriteDefaultMaterial); }
            set {
                if (_material != value) {
                    localMaterial = null;
                    _material = value;
                }
            }
        }
        /// <summary>
        /// Returns a per-instance copy, created on first access and again whenever _material has
        /// changed since the copy was made. Assigning it installs the value as the local copy
        /// without touching localMaterialSource, so a later get replaces it if localMaterialSource
        /// no longer matches _material.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Material material {
            get {
                if (localMaterial == null || localMaterialSource != _material) {
                    if (sharedMaterial != null) {
                        localMaterialSource = _material;
                        // Copies the assigned material, or the default when none is assigned. In
                        // the latter case localMaterialSource is null, matching the null
                        // _material, so later reads reuse the copy.
                        localMaterial = new Material(_material ? _material : spriteDefaultMaterial);
                    } else {
                        localMaterialSource = new Material(spriteDefaultMaterial);
                        localMaterial = localMaterialSource;
                    }
                    localMaterial.name = "Local " + localMaterial.name;
                }
                return localMaterial;
            }
            set {
                localMaterial = value;
            }
        }
        /// <summary>
        /// Raised only through TriggerInputsChanged; nothing in this class calls that method
        /// itself.
        /// </summary>
        public event Action inputsChanged;

        /// <summary>
        /// Builds a 2x2 grid at the corners of the area Tools.ScaleToFitRect returns for the square
        /// from -1 to 1 and the texture's pixel size. The corners go bottom-left, bottom-right,
        /// top-left, top-right, the row-major order Index expects, and Validate then fills uniform
        /// UV widths. It reads texture.width and height, so it needs a texture.
        /// </summary>
        public Grid DefaultGrid() {
            Grid result = new Grid();
            var area = Tools.ScaleToFitRect(new Rect(-1, -1, 2, 2), new Vector2(texture.width, texture.height));
            result.cells = new Cell[] {
                new Cell(new Vector2(area.xMin, area.yMin)),
                new Cell(new Vector2(area.xMax, area.yMin)),
                new Cell(new Vector2(area.xMin, area.yMax)),
                new Cell(new Vector2(area.xMax, area.yMax))
            };
            result.width = 2;
            result.height = 2;
            result.Validate();
            return result;
        }
        /// <summary>
        /// Resamples the current grid to the new size, returning it unchanged when there is no
        /// texture or the size already matches. A grid with fewer than two columns or rows has
        /// nothing to interpolate, so the default 2x2 grid is used as the source instead.
        /// </summary>
        public Grid Resample(int newWidth, int newHeight) {
            if (!texture) { return grid; }

            if (grid.width == newWidth && grid.height == newHeight) { return grid; }

            Grid sourceGrid = grid;
            if (sourceGrid.width < 2 || sourceGrid.height < 2) {
                sourceGrid = DefaultGrid();
            }
            return sourceGrid.Resample(newWidth, newHeight);
        }
        /// <summary>
        /// Rebuilds the mesh from grid. Subdiv returns new grids, so the stored grid keeps its
        /// control points; two columns become 3, 5, 9 and 17 at levels 1 to 4. The renderer refresh
        /// is optional, but the material block is always flagged so texture and colour reach the
        /// new mesh at the next render.
        /// </summary>
        public void Generate(bool updateFakeRenderer = true) {
            if (!overrideMeshGeneration) {
                if (grid.width < 2 || grid.height < 2) {
                    grid = Resample(2, 2);
                }

                Grid gridToUse = grid;
                for (int i = 0; i < subdiv; ++i) {
                    gridToUse = gridToUse.Subdiv();
                }

                // Passing mesh back lets the processor refill the existing Mesh; on the first call
                // it is null and a new one is made.
                mesh = internalGridProcessor.PopulateMeshForGrid(gridToUse, highQuality, reverseFace, tiling, offset, mesh);
            }

            if (updateFakeRenderer) {
                UpdateFakeRenderer();
            }
            MarkMaterialAsDirty();
        }
        /// <summary>
        /// Builds the collider outline only from the border cells of the unsubdivided grid.
        /// </summary>
        public void GenerateCollider(PolygonCollider2D collider) {
            internalGridProcessor.PopulateCollider(grid, collider);
        }
        public void TriggerInputsChanged() {
            if (inputsChanged != null) {
                inputsChanged();
            }
        }
        /// <summary>
        /// Caches the shader property ID on first use so later renders skip the string lookup.
        /// </summary>
        private int mainTexId {
            get {
                if (_mainTexId < 0) {
                    _mainTexId = Shader.PropertyToID("_MainTex");
                }
                return _mainTexId;
            }
        }
        private int colorId {
            get {
                if (_colorId < 0) {
                    _colorId = Shader.PropertyToID("_Color");
                }
                return _colorId;
            }
        }
        /// <summary>
        /// Caches the ID of the layer named Default, used when the stored sorting layer is no
        /// longer valid.
        /// </summary>
        private int defaultSortingLayer {
            get {
                if (_defaultSortingLayer == 0) {
                    _defaultSortingLayer = SortingLayer.NameToID("Default");
                }
                return _defaultSortingLayer;
            }
        }
        /// <summary>
        /// Makes sure the mesh is shown. It finds or adds the MeshFilter and MeshRenderer and marks
        /// them DontSave and HideInInspector, so they are neither saved with the scene nor shown in
        /// the inspector. It then syncs mesh, material and sorting.
        /// </summary>
        private void UpdateFakeRenderer() {
            if (!meshFilter || !meshRenderer) {
                meshFilter = Tools.GetOrAddComponent<MeshFilter>(gameObject);
                meshRenderer = Tools.GetOrAddComponent<MeshRenderer>(gameObject);
                HideFlags hideFlags = HideFlags.DontSave | HideFlags.HideInInspector;
                meshFilter.hideFlags = hideFlags;
                meshRenderer.hideFlags = hideFlags;
            }
            if (meshFilter.sharedMesh != mesh) {
                meshFilter.sharedMesh = mesh;
            }
            // Assigns the resolved material only when it differs both by reference and by Unity's
            // content CRC, so an equivalent material already on the renderer is left in place.
            if (meshRenderer.sharedMaterial != sharedMaterial && (meshRenderer.sharedMaterial == null || meshRenderer.sharedMaterial.ComputeCRC() != sharedMaterial.ComputeCRC())) {
                if (sharedMaterial != null) {
                    meshRenderer.sharedMaterial = sharedMaterial;
                }
            }
            // An invalid layer is replaced with Default through the property setter, which calls
            // this method once more. That inner call sees a valid layer and finishes before this
            // one continues.
            if (!SortingLayer.IsValid(sortingLayerID)) {
                sortingLayerID = defaultSortingLayer;
            }
            meshRenderer.sortingLayerID = sortingLayerID;
            meshRenderer.sortingOrder = sortingOrder;

            // Turns back on the renderer that OnDisable switched off.
            meshRenderer.enabled = true;
        }

        /// <summary>
        /// Only sets the flag; the work happens in OnWillRenderObject, so several changes before a
        /// render cost one update.
        /// </summary>
        public void MarkMaterialAsDirty() {
            dirtyMaterialBlock = true;
        }

        /// <summary>
        /// Unity calls this before the renderer draws. It pushes texture and colour through a
        /// MaterialPropertyBlock, so the material asset itself is not edited. It relies on
        /// meshRenderer having been set by UpdateFakeRenderer.
        /// </summary>
        protected void OnWillRenderObject() {
            if (dirtyMaterialBlock) {
                if (materialProps == null) {
                    materialProps = new MaterialPropertyBlock();
                }
                // Without a texture the block is cleared, so an earlier _MainTex no longer
                // overrides the material's own. The colour is set after the clear so it is always
                // applied.
                if (texture) {
                    materialProps.SetTexture(mainTexId, texture);
                } else {
                    materialProps.Clear();
                }
                materialProps.SetColor(colorId, color);
                meshRenderer.SetPropertyBlock(materialProps);
                dirtyMaterialBlock = false;
            }
        }

        /// <summary>
        /// Each enable rebuilds the mesh and renderer, so the component redraws after loading or
        /// being switched back on.
        /// </summary>
        protected void OnEnable() {
            Generate();
        }
        protected void OnDisable() {
            // Handle the game being closed by disabling our MeshRenderer
            //   (it shows in the game window until quit otherwise)
            if (!meshRenderer) {
                // The cached reference may be empty here, so the renderer is fetched directly
                // before disabling it.
                meshRenderer = GetComponent<MeshRenderer>();
            }
            if (meshRenderer) {
                meshRenderer.enabled = false;
            }
        }
        /// <summary>
        /// Removes the companion renderer and filter along with this component. Destroy defers
        /// removal and is for play mode; in edit mode Unity needs DestroyImmediate.
        /// </summary>
        protected void OnDestroy() {
            MeshRenderer attachedRenderer = GetComponent<MeshRenderer>();
            MeshFilter attachedFilter = GetComponent<MeshFilter>();
            void DestroyComponents() {
                if (attachedRenderer) {
                    if (Application.isPlaying) {
                        Destroy(attachedRenderer);
                    } else {
                        DestroyImmediate(attachedRenderer);
                    }
                }
                if (attachedFilter) {
                    if (Application.isPlaying) {
                        Destroy(attachedFilter);
                    } else {
                        DestroyImmediate(attachedFilter);
                    }
                }
            }
            DestroyComponents();
        }
        /// <summary>
        /// Unity calls Reset when the component is added or reset from the inspector; regenerating
        /// gives the fresh component a mesh.
        /// </summary>
        protected void Reset() {
            Generate();
        }

        /// <summary>
        /// Editing-tool options; the Uses... properties tell which options matter for the current
        /// tool mode.
        /// </summary>
        [Serializable]
        public struct ToolSettings {
            [Tooltip("The colour to paint vertices in the grid.")]
            public Color paintColor;
            [Tooltip("When checked, painting will also affect the alpha of the grid's vertices.")]
            public bool paintAlpha;
            /// <summary>
            /// Lower bound of the brushStrength slider, keeping strength above zero.
            /// </summary>
            public const float minBrushStrength = 0.01f;
            [Tooltip("The rate to apply changes to vertices in the grid.")]
            [Range(minBrushStrength, 1)]
            public float brushStrength;
            [Tooltip("The radius of the brush.")]
            public float brushRadius;
            [Tooltip("The currently selected editing tool.")]
            public ToolMode toolMode;
            [Tooltip("The brush type.")]
            public BrushMode brushMode;
            [Tooltip("The grid interval to snap vertices to when holding shift.")]
            public float snapInterval;

            /// <summary>
            /// Starting values for a new component; fields not listed keep their defaults, so
            /// paintAlpha starts false.
            /// </summary>
            public static ToolSettings Default => new ToolSettings() {
                paintColor = Color.white,
                brushStrength = 0.22f,
                brushRadius = 0.3f,
                toolMode = ToolMode.Drag,
                brushMode = BrushMode.Circle,
                snapInterval = 0.2f,
            };

            /// <summary>
            /// Only Drag and Paint use a brush shape, only Smooth and Paint use strength, and
            /// snapping applies only when dragging single points.
            /// </summary>
            public bool UsesBrushMode {
                get { return toolMode == ToolMode.Drag || toolMode == ToolMode.Paint; }
            }
            public bool UsesBrushStrength {
                get { return toolMode == ToolMode.Smooth || toolMode == ToolMode.Paint; }
            }
            public bool UsesSnapInterval {
                get { return toolMode == ToolMode.Drag && brushMode == BrushMode.Point; }
            }
            /// <summary>
            /// The brush shape actually in effect: the chosen mode for Drag and Paint, always
            /// Circle for Smooth, and null for Cut, Delete and Nudge, which have no brush.
            /// </summary>
            public BrushMode? EffectiveBrushMode {
                get {
                    if (UsesBrushMode) {
                        return brushMode;
                    } else if (toolMode == ToolMode.Smooth) {
                        return BrushMode.Circle;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Turns a Grid into mesh data and collider points. The four public lists hold the most
        /// recently prepared mesh and are reused between calls instead of being reallocated.
        /// </summary>
        public class GridProcessor {
            public List<Vector3> vertices = new List<Vector3>();
            public List<Vector2> uvs = new List<Vector2>();
            public List<Color> colors = new List<Color>();
            public List<int> triangles = new List<int>();

            private List<Vector2> colliderPoints = new List<Vector2>();

            /// <summary>
            /// Fills the lists from the grid, then copies them into a mesh in one step.
            /// </summary>
            public Mesh PopulateMeshForGrid(Grid grid, bool highQuality, bool reverseFace, Vector2 tiling, Vector2 offset, Mesh intoMesh = null) {
                PrepareMeshForGrid(grid, highQuality, reverseFace, tiling, offset);
                return PopulateMesh(intoMesh);
            }
            /// <summary>
            /// Adds one vertex per grid cell in row-major order, so vertex indices match
            /// grid.Index. It then adds triangles for each cell quad and, in high quality, one
            /// extra centre vertex per quad.
            /// </summary>
            public void PrepareMeshForGrid(Grid grid, bool highQuality, bool reverseFace, Vector2 tiling, Vector2 offset) {
                vertices.Clear();
                uvs.Clear();
                colors.Clear();
                triangles.Clear();
                // v and u add up the row and column UV widths, so each cell's UV is the sum of the
                // widths before it; xUvs {0.25, 0.75} gives u values 0, 0.25 and 1 across three
                // columns.
                float v = 0;
                for (int y = 0; y < grid.height; ++y) {
                    if (y > 0) {
                        v += grid.yUvs[y - 1];
                    }
                    float u = 0;
                    for (int x = 0; x < grid.width; ++x) {
                        if (x > 0) {
                            u += grid.xUvs[x - 1];
                        }
                        Cell cell = grid.Get(x, y);
                        vertices.Add(cell.pos);
                        // UVs pass through the grid's crop first, then tiling scales and offset
                        // shifts them; u 0.5 with tiling 2 and offset 0.25 becomes 0.75.
                        var uv = grid.TransformUV(new Vector2(u, v));
                        uv.x *= tiling.x;
                        uv.y *= tiling.y;
                        uv.x -= offset.x;
                        uv.y -= offset.y;
                        uvs.Add(uv);
                        colors.Add(cell.color);
                    }
                }

                // Each quad spans cells a (x-1,y-1), b (x-1,y), c (x,y-1) and d (x,y):
                // left-bottom, left-top, right-bottom, right-top.
                for (int y = 1; y < grid.height; ++y) {
                    for (int x = 1; x < grid.width; ++x) {
                        int aIndex = grid.Index(x - 1, y - 1);
                        int bIndex = grid.Index(x - 1, y);
                        int cIndex = grid.Index(x, y - 1);
                        int dIndex = grid.Index(x, y);
                        if (highQuality) {
                            // The centre vertex goes after every grid vertex, so its index is the
                            // current count. Its position, UV and colour are the plain average of
                            // the quad's four corners.
                            int eIndex = vertices.Count;
                            var a = vertices[aIndex];
                            var b = vertices[bIndex];
                            var c = vertices[dIndex];
                            var d = vertices[cIndex];
                            Vector3 e = new Vector3((a.x + b.x + c.x + d.x) / 4, (a.y + b.y + c.y + d.y) / 4, (a.z + b.z + c.z + d.z) / 4);
                            vertices.Add(e);

                            var auv = uvs[aIndex];
                            var buv = uvs[bIndex];
                            var cuv = uvs[dIndex];
                            var duv = uvs[cIndex];
                            Vector2 euv = (Vector2)new Vector3((auv.x + buv.x + cuv.x + duv.x) / 4, (auv.y + buv.y + cuv.y + duv.y) / 4);
                            uvs.Add(euv);

                            var acolor = colors[aIndex];
                            var bcolor = colors[bIndex];
                            var ccolor = colors[dIndex];
                            var dcolor = colors[cIndex];
                            Color ecolor = new Color((acolor.r + bcolor.r + ccolor.r + dcolor.r) / 4, (acolor.g + bcolor.g + ccolor.g + dcolor.g) / 4, (acolor.b + bcolor.b + ccolor.b + dcolor.b) / 4, (acolor.a + bcolor.a + ccolor.a + dcolor.a) / 4);
                            colors.Add(ecolor);

                            // Four triangles fan around the centre in the order a, b, d, c.
                            // reverseFace swaps the order inside each triangle, which flips the
                            // winding and so the side that faces front.
                            if (reverseFace) {
                                triangles.Add(aIndex);
                                triangles.Add(eIndex);
                                triangles.Add(bIndex);

                                triangles.Add(bIndex);
                                triangles.Add(eIndex);
                                triangles.Add(dIndex);

                                triangles.Add(dIndex);
                                triangles.Add(eIndex);
                                triangles.Add(cIndex);

                                triangles.Add(cIndex);
                                triangles.Add(eIndex);
                                triangles.Add(aIndex);
                            } else {
                                triangles.Add(aIndex);
                                triangles.Add(bIndex);
                                triangles.Add(eIndex);

                                triangles.Add(bIndex);
                                triangles.Add(dIndex);
                                triangles.Add(eIndex);
                                
                                triangles.Add(dIndex);
                                triangles.Add(cIndex);
                                triangles.Add(eIndex);

                                triangles.Add(cIndex);
                                triangles.Add(aIndex);
                                triangles.Add(eIndex);
                            }
                        } else {
                            // Two triangles per quad, split along the b–c diagonal. reverseFace
                            // swaps the last two indices of each to flip the winding.
                            if (reverseFace) {
                                triangles.Add(aIndex);
                                triangles.Add(cIndex);
                                triangles.Add(bIndex);
                                triangles.Add(cIndex);
                                triangles.Add(dIndex);
                                triangles.Add(bIndex);
                            } else {
                                triangles.Add(aIndex);
                                triangles.Add(bIndex);
                                triangles.Add(cIndex);
                                triangles.Add(cIndex);
                                triangles.Add(bIndex);
                                triangles.Add(dIndex);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Copies the prepared lists into the given mesh or a new one. Clearing first drops the
            /// old triangles before the vertex list changes size, so they cannot point past the new
            /// vertices.
            /// </summary>
            public Mesh PopulateMesh(Mesh intoMesh = null) {
                if (intoMesh != null) {
                    intoMesh.Clear();
                } else {
                    intoMesh = new Mesh();
                }
                intoMesh.SetVertices(vertices);
                intoMesh.SetUVs(0, uvs);
                intoMesh.SetColors(colors);
                intoMesh.SetTriangles(triangles, 0);
                return intoMesh;
            }

            /// <summary>
            /// Lists border cell positions in this order: bottom row left to right from the second
            /// column, right column upward from the second row, top row right to left, then left
            /// column top to bottom back to the origin cell.
            /// </summary>
            public void PopulateCollider(Grid grid, PolygonCollider2D collider) {
                colliderPoints.Clear();
                for (int x = 1; x < grid.width; ++x) {
                    colliderPoints.Add(grid.Get(x, 0).pos);
                }
                for (int y = 1; y < grid.height; ++y) {
                    colliderPoints.Add(grid.Get(grid.width - 1, y).pos);
                }
                for (int x = grid.width - 1; x >= 0; --x) {
                    colliderPoints.Add(grid.Get(x, grid.height - 1).pos);
                }
                for (int y = grid.height - 1; y >= 0; --y) {
                    colliderPoints.Add(grid.Get(0, y).pos);
                }
                collider.points = colliderPoints.ToArray();
            }
        }

        /// <summary>
        /// One grid control point: its local position and vertex colour.
        /// </summary>
        [Serializable]
        public struct Cell {
            public Vector2 pos;
            public Color color;

            /// <summary>
            /// New cells start opaque white, whereas a default-constructed Cell has an all-zero
            /// colour.
            /// </summary>
            public Cell(Vector2 pos) {
                this.pos = pos;
                this.color = new Color(1, 1, 1, 1);
            }
        }
        /// <summary>
        /// Deformable grid stored row-major as cells[x + width*y], where row y=0 gets V 0. xUvs has
        /// width-1 entries, each giving the share of the UV range covered by one column gap; yUvs
        /// does the same per row gap. Validate keeps each list summing to 1, and crop trims the
        /// texture before those UVs are applied.
        /// </summary>
        [Serializable]
        public struct Grid {
            public int width;
            public int height;
            public Cell[] cells;
            public float[] xUvs;
            public float[] yUvs;
            public BorderOffsets crop;

            /// <summary>
            /// Fraction of the texture left after cropping on each axis. The Min keeps the total
            /// removed at most 1: left 0.1 and right 0.2 leave 0.7, while left 0.7 and right 0.5
            /// leave 0.
            /// </summary>
            public Vector2 CroppedSize {
                get {
                    return new Vector2(1 - (crop.left + Mathf.Min(crop.right, 1 - crop.left)), 1 - (crop.bottom + Mathf.Min(crop.top, 1 - crop.bottom)));
                }
            }

            /// <summary>
            /// Maps a grid UV in 0..1 into the cropped region by scaling with the cropped size and
            /// shifting by the left or bottom crop; with left 0.1 and right 0.2, u 0 maps to 0.1
            /// and u 1 to 0.8.
            /// </summary>
            public Vector2 TransformUV(Vector2 uv) {
                var cropped = CroppedSize;
                return new Vector2(uv.x * cropped.x + Mathf.Min(crop.left, 1 - crop.right), uv.y * cropped.y + Mathf.Min(crop.bottom, 1 - crop.top));
            }

            /// <summary>
            /// Fills every cell with copies of the given cell and spaces columns and rows evenly;
            /// width 5 gives four xUvs of 0.25.
            /// </summary>
            public Grid(int width, int height, Cell cell) {
                this.width = width;
                this.height = height;
                this.cells = Enumerable.Repeat(cell, width * height).ToArray();
                this.xUvs = Enumerable.Repeat(1f / (width - 1), width - 1).ToArray();
                this.yUvs = Enumerable.Repeat(1f / (height - 1), height - 1).ToArray();
                this.crop = new BorderOffsets();
            }

            /// <summary>
            /// Copying the struct copies only the array references, so the arrays are duplicated to
            /// keep edits on the clone from changing the original. crop is a struct and is copied
            /// by value.
            /// </summary>
            public Grid Clone() {
                Grid result = this;
                result.cells = new Cell[this.cells.Length];
                Array.Copy(this.cells, result.cells, this.cells.Length);
                result.xUvs = new float[this.xUvs.Length];
                Array.Copy(this.xUvs, result.xUvs, this.xUvs.Length);
                result.yUvs = new float[this.yUvs.Length];
                Array.Copy(this.yUvs, result.yUvs, this.yUvs.Length);
                return result;
            }

            /// <summary>
            /// Repairs the grid. A cell array that doesn't match width*height empties the grid
            /// entirely, and UV lists of the wrong length become uniform. Otherwise the lists are
            /// rescaled to sum to 1, so {1, 3} becomes {0.25, 0.75}; sums under 0.001 are left
            /// alone to avoid huge multipliers. Crop values are clamped to 0..1.
            /// </summary>
            public void Validate() {
                if (cells == null || cells.Length != width * height) {
                    width = 0;
                    height = 0;
                    cells = new Cell[0];
                    xUvs = null;
                    yUvs = null;
                }

                if (width > 0 && height > 0) {
                    if (xUvs == null || xUvs.Length != width - 1) {
                        xUvs = Enumerable.Repeat(1f / (width - 1), width - 1).ToArray();
                    } else {
                        float totalX = xUvs.Sum();
                        if (!Mathf.Approximately(totalX, 1) && totalX >= 0.001f) {
                            float xMul = 1f / totalX;
                            for (int i = 0; i < xUvs.Length; ++i) {
                                xUvs[i] *= xMul;
                            }
                        }
                    }

                    if (yUvs == null || yUvs.Length != height - 1) {
                        yUvs = Enumerable.Repeat(1f / (height - 1), height - 1).ToArray();
                    } else {
                        float totalY = yUvs.Sum();
                        if (!Mathf.Approximately(totalY, 1) && totalY >= 0.001) {
                            float yMul = 1f / totalY;
                            for (int i = 0; i < yUvs.Length; ++i) {
                                yUvs[i] *= yMul;
                            }
                        }
                    }
                }

                crop.left = Mathf.Clamp01(crop.left);
                crop.right = Mathf.Clamp01(crop.right);
                crop.top = Mathf.Clamp01(crop.top);
                crop.bottom = Mathf.Clamp01(crop.bottom);
            }

            /// <summary>
            /// A unit square centred on the origin, as a 2x2 grid with one full UV span per axis
            /// and no crop.
            /// </summary>
            public static Grid Square => new Grid() {
                width = 2,
                height = 2,
                cells = new Cell[] {
                    new Cell(new Vector2(-0.5f, -0.5f)),
                    new Cell(new Vector2(0.5f, -0.5f)),
                    new Cell(new Vector2(-0.5f, 0.5f)),
                    new Cell(new Vector2(0.5f, 0.5f))
                },
                xUvs = new float[] { 1f },
                yUvs = new float[] { 1f },
            };

            /// <summary>
            /// Samples the grid at a UV position by first turning it into fractional cell indices.
            /// </summary>
            public Cell InterpUVCell(Vector2 uvPos) {
                Vector2 indexPos;
                GetUVIndices(uvPos, out indexPos);
                return InterpIndexCell(indexPos);
            }
            /// <summary>
            /// Bilinear interpolation of position and colour between the four cells around a
            /// fractional index; (1.25, 0.5) blends columns 1 and 2 at 25% and rows 0 and 1 at 50%.
            /// Indices are clamped into the grid, so past the last column both sides are the same
            /// cell. Lerps are unclamped, so indices below 0 extrapolate.
            /// </summary>
            public Cell InterpIndexCell(Vector2 indexPos) {
                int leftIndex = (int)Mathf.Clamp(Mathf.Floor(indexPos.x), 0, width - 1);
                int rightIndex = Mathf.Clamp(leftIndex + 1, 0, width - 1);
                int bottomIndex = (int)Mathf.Clamp(Mathf.Floor(indexPos.y), 0, height - 1);
                int topIndex = Mathf.Clamp(bottomIndex + 1, 0, height - 1);
                float leftWeight = indexPos.x - leftIndex;
                float bottomWeight = indexPos.y - bottomIndex;
                // Blends along x on the bottom and top rows, then between those results along y.
                // leftWeight is how far the index lies from the left column toward the right one.
                float DoInterp(float lba, float lta, float rba, float rta) {
                    var ba = Mathf.LerpUnclamped(lba, rba, leftWeight);
                    var ta = Mathf.LerpUnclamped(lta, rta, leftWeight);
                    return Mathf.LerpUnclamped(ba, ta, bottomWeight);
                }

                var lbCell = Get(leftIndex, bottomIndex);
                var ltCell = Get(leftIndex, topIndex);
                var rbCell = Get(rightIndex, bottomIndex);
                var rtCell = Get(rightIndex, topIndex);

                var cell = new Cell();
                cell.pos.x = DoInterp(lbCell.pos.x, ltCell.pos.x, rbCell.pos.x, rtCell.pos.x);
                cell.pos.y = DoInterp(lbCell.pos.y, ltCell.pos.y, rbCell.pos.y, rtCell.pos.y);
                cell.color.r = DoInterp(lbCell.color.r, ltCell.color.r, rbCell.color.r, rtCell.color.r);
                cell.color.g = DoInterp(lbCell.color.g, ltCell.color.g, rbCell.color.g, rtCell.color.g);
                cell.color.b = DoInterp(lbCell.color.b, ltCell.color.b, rbCell.color.b, rtCell.color.b);
                cell.color.a = DoInterp(lbCell.color.a, ltCell.color.a, rbCell.color.a, rtCell.color.a);
                return cell;
            }

            /// <summary>
            /// Walks the running total of UV widths to find the gap holding the UV and how far into
            /// it the UV lies; xUvs {0.25, 0.75} and u 0.5 give 1 + 0.25/0.75, about 1.33. UVs at
            /// or past the end map to the last index, and negative UVs give a negative fraction in
            /// the first gap.
            /// </summary>
            public void GetUVIndices(Vector2 uvPos, out Vector2 indexPos) {
                indexPos.x = width - 1;
                float u = 0;
                for (int x = 0; x < xUvs.Length; ++x) {
                    float v = u + xUvs[x];
                    if (uvPos.x < v) {
                        indexPos.x = x + ((uvPos.x - u) / (v - u));
                        break;
                    }
                    u = v;
                }

                indexPos.y = height - 1;
                float u2 = 0;
                for (int y = 0; y < yUvs.Length; ++y) {
                    float v = u2 + yUvs[y];
                    if (uvPos.y < v) {
                        indexPos.y = y + ((uvPos.y - u2) / (v - u2));
                        break;
                    }
                    u2 = v;
                }
            }
            /// <summary>
            /// For any cell index, return it's UV
            /// </summary>
            public float GetXIndexUV(float indexX) {
                // Inverse of GetUVIndices on one axis: it adds the widths of whole gaps before the
                // index, then the fraction of the next gap; xUvs {0.25, 0.75} and index 1.5 give
                // 0.25 + 0.375 = 0.625. The cast truncates toward zero, so only indices of -1 or
                // below return 0; indices past the last gap give the full sum.
                float total = 0;

                int previousIndexX = (int)indexX;
                if (previousIndexX < 0) { return total; }
                for (int x = 0; x < previousIndexX; ++x) {
                    if (x >= xUvs.Length) { break; }

                    total += xUvs[x];
                }

                if (previousIndexX < xUvs.Length) {
                    total += xUvs[previousIndexX] * (indexX - previousIndexX);
                }
                return total;
            }
            /// <summary>
            /// For any cell index, return it's UV
            /// </summary>
            public float GetYIndexUV(float indexY) {
                // Same walk as GetXIndexUV, applied to yUvs.
                float total = 0;

                int previousIndex = (int)indexY;
                if (previousIndex < 0) { return total; }
                for (int y = 0; y < previousIndex; ++y) {
                    if (y >= yUvs.Length) { break; }

                    total += yUvs[y];
                }
                if (previousIndex < yUvs.Length) {
                    total += yUvs[previousIndex] * (indexY - previousIndex);
                }
                return total;
            }
            /// <summary>
            /// For any cell index, return it's UV
            /// </summary>
            public Vector2 GetIndexUVs(Vector2 indexPos) {
                return new Vector2(
                    GetXIndexUV(indexPos.x),
                    GetYIndexUV(indexPos.y));
            }
            /// <summary>
            /// Inverse of Index for row-major storage; width 3 and index 7 give x 1, y 2.
            /// </summary>
            public void GetPos(int index, out int x, out int y) {
                x = index % width;
                y = index / width;
            }
            /// <summary>
            /// UV of a cell's own grid corner, found from its flat index.
            /// </summary>
            public Vector2 GetUVPos(int index) {
                GetPos(index, out int x, out int y);
                return GetIndexUVs(new Vector2(x, y));
            }
            public int Index(int x, int y) {
                return x + width * y;
            }
            public Cell Get(int x, int y) {
                return cells[Index(x, y)];
            }
            public void Set(int x, int y, Cell cell) {
                cells[Index(x, y)] = cell;
            }
            /// <summary>
            /// Draws each column as a polyline from bottom to top, then each row from left to
            /// right.
            /// </summary>
            public void Draw(Color color, Draw draw) {
                Vector3[] temp = new Vector3[height];
                for (int x = 0; x < width; ++x) {
                    for (int y = 0; y < height; ++y) {
                        temp[y] = Get(x, y).pos;
                    }
                    draw.Polyline(temp, color);
                }
                Vector3[] temp2 = new Vector3[width];
                for (int y = 0; y < height; ++y) {
                    for (int x = 0; x < width; ++x) {
                        temp2[x] = Get(x, y).pos;
                    }
                    draw.Polyline(temp2, color);
                }
            }
            /// <summary>
            /// Names a grid edge by its lower or left cell: vertical edges run from (x,y) to
            /// (x,y+1), horizontal ones from (x,y) to (x+1,y). closePoint and fracAlongLine record
            /// where the query point landed on it.
            /// </summary>
            public struct EdgeDesc {
                public int x;
                public int y;
                public bool vertical;
                public Vector2 closePoint;
                public Vector2 start;
                public Vector2 end;
                public float fracAlongLine;
            }
            /// <summary>
            /// Highlights the whole grid line through the edge: all of column x for a vertical
            /// edge, all of row y otherwise.
            /// </summary>
            public void DrawEdge(EdgeDesc edgeDesc, Color color, Draw draw) {
                if (edgeDesc.vertical) {
                    for (int y = 0; y < height - 1; ++y) {
                        Vector2 start = Get(edgeDesc.x, y).pos;
                        Vector2 end = Get(edgeDesc.x, y + 1).pos;
                        draw.Line(start, end, color);
                    }
                } else {
                    for (int x = 0; x < width - 1; ++x) {
                        Vector2 start = Get(x, edgeDesc.y).pos;
                        Vector2 end = Get(x + 1, edgeDesc.y).pos;
                        draw.Line(start, end, color);
                    }
                }
            }
            /// <summary>
            /// Tests each cell's right and upper edge against the point and keeps the nearest. The
            /// top-right cell has neither and is skipped. On a tie the first edge found wins,
            /// because only a strictly smaller distance replaces it. Returns null only when the
            /// grid has no edges.
            /// </summary>
            public EdgeDesc? ClosestEdge(Vector2 localPos) {
                EdgeDesc? result = null;
                float closeDist = 0;

                void AddEdge(int x, int y, bool vertical, Vector2 start, Vector2 end) {
                    Vector2 closePoint = Tools.ClosestPointOnLineSegmentToLine2D(start, end, localPos);
                    float dist = Vector2.Distance(closePoint, localPos);
                    if (!result.HasValue || closeDist > dist) {
                        closeDist = dist;
                        result = new EdgeDesc() { x = x, y = y, vertical = vertical, closePoint = closePoint, start = start, end = end, fracAlongLine = Tools.FractionAlongLineSegment2D(start, end, closePoint) };
                    }
                }
                for (int y = 0; y < height; ++y) {
                    for (int x = 0; x < width; ++x) {
                        Vector3 pos = Get(x, y).pos;
                        if (x == width - 1 && y == height - 1) { continue; }

                        if (x != width - 1) {
                            Vector2 end = Get(x + 1, y).pos;
                            AddEdge(x, y, false, pos, end);
                        }
                        if (y != height - 1) {
                            Vector2 end = Get(x, y + 1).pos;
                            AddEdge(x, y, true, pos, end);
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Position along the edge's own axis: a V from y plus the fraction for a vertical
            /// edge, a U from x plus the fraction otherwise.
            /// </summary>
            public float EdgeUV(EdgeDesc edgeDesc) {
                if (edgeDesc.vertical) {
                    return GetYIndexUV(edgeDesc.y + edgeDesc.fracAlongLine);
                } else {
                    return GetXIndexUV(edgeDesc.x + edgeDesc.fracAlongLine);
                }
            }

            public struct CellIter {
                public int x;
                public int y;
                public int index;
                public Cell cell;
            }
            /// <summary>
            /// Yields cells row by row with their coordinates. Cell is a struct, so changing a
            /// yielded cell leaves the grid unchanged; Set writes back.
            /// </summary>
            public IEnumerable<CellIter> IterCells() {
                for (int y = 0; y < height; ++y) {
                    for (int x = 0; x < width; ++x) {
                        int index = Index(x, y);
                        Cell cell = cells[index];
                        yield return new CellIter() { x = x, y = y, index = index, cell = cell };
                    }
                }
            }

            /// <summary>
            /// Removes the whole column (vertical edge) or row (horizontal edge) holding the edge's
            /// start cell while keeping the texture mapping of the rest. Removing an outer column
            /// or row moves its UV span into the crop; removing an inner one merges its span into
            /// the previous gap.
            /// </summary>
            public void DeleteEdge(EdgeDesc edgeDesc) {
                List<Cell> cellList = new List<Cell>();
                cellList.AddRange(cells);

                if (edgeDesc.vertical) {
                    // Removing a cell shifts later ones left by one, so the same column in the
                    // next row sits width-1 further on. With width 3 and x 1, indices 1, 3 and 5
                    // of the shrinking list are removed, which were 1, 4 and 7 at the start.
                    int index = Index(edgeDesc.x, 0);
                    for (int y = 0; y < height; ++y) {
                        cellList.RemoveAt(index);
                        index += width - 1;
                    }

                    List<float> xList = new List<float>();
                    xList.AddRange(xUvs);
                    if (edgeDesc.x == 0) {
                        // CroppedSize is read before the new left crop is stored, so the removed
                        // span is scaled by the old visible width. With crop 0 and xUvs {0.5,
                        // 0.5}, crop.left becomes 0.5 and, after Validate, xUvs becomes {1}.
                        crop.left += xList[0] * CroppedSize.x;
                        xList.RemoveAt(0);
                    } else if (edgeDesc.x == width - 1) {
                        crop.right += xList[width - 2] * CroppedSize.x;
                        xList.RemoveAt(width - 2);
                    } else {
                        xList[edgeDesc.x - 1] += xList[edgeDesc.x];
                        xList.RemoveAt(edgeDesc.x);
                    }
                    xUvs = xList.ToArray();
                    width--;
                } else {
                    int index = Index(0, edgeDesc.y);
                    // A row is one contiguous block in row-major storage, so a single range
                    // removal drops it.
                    cellList.RemoveRange(index, width);

                    List<float> yList = new List<float>();
                    yList.AddRange(yUvs);
                    if (edgeDesc.y == 0) {
                        crop.bottom += yList[0] * CroppedSize.y;
                        yList.RemoveAt(0);
                    } else if (edgeDesc.y == height - 1) {
                        crop.top += yList[height - 2] * CroppedSize.y;
                        yList.RemoveAt(height - 2);
                    } else {
                        yList[edgeDesc.y - 1] += yList[edgeDesc.y];
                        yList.RemoveAt(edgeDesc.y);
                    }
                    yUvs = yList.ToArray();
                    height--;
                }

                cells = cellList.ToArray();
                // Renormalises the shortened UV list and clamps the crop after the edit.
                Validate();
            }
            /// <summary>
            /// A pending cut: the edge it came from and the new cells, one per column for a
            /// vertical edge or one per row for a horizontal edge.
            /// </summary>
            public struct CutInfo {
                public EdgeDesc edgeDesc;
                public List<Cell> newCells;

                /// <summary>
                /// Previews the cut as a polyline through the new cells.
                /// </summary>
                public void Draw(Color color, Draw draw) {
                    for (int i = 1; i < newCells.Count; ++i) {
                        var prev = newCells[i - 1];
                        var next = newCells[i];
                        draw.Line(prev.pos, next.pos, color);
                    }
                }
            }
            /// <summary>
            /// Plans a cut across the nearest edge. The new line crosses at the UV where the point
            /// landed on that edge, and each new cell is sampled from the grid at the UVs of the
            /// existing columns (vertical edge) or rows. Nothing changes until ApplyCutInfo.
            /// </summary>
            public CutInfo? MakeCutInfo(Vector2 localPos) {
                CutInfo? result = null;
                EdgeDesc? edgeDescMaybe = ClosestEdge(localPos);
                if (edgeDescMaybe != null) {
                    CutInfo cutInfo = new CutInfo();
                    cutInfo.edgeDesc = edgeDescMaybe.Value;
                    cutInfo.newCells = new List<Cell>();
                    float edgeUV = EdgeUV(edgeDescMaybe.Value);
                    if (edgeDescMaybe.Value.vertical) {
                        float x = 0;
                        for (int i = 0; i < width; ++i) {
                            if (i > 0) {
                                x += xUvs[i - 1];
                            }
                            Cell cell = InterpUVCell(new Vector2(x, edgeUV));
                            cutInfo.newCells.Add(cell);
                        }
                    } else {
                        float y = 0;
                        for (int i = 0; i < height; ++i) {
                            if (i > 0) {
                                y += yUvs[i - 1];
                            }
                            Cell cell = InterpUVCell(new Vector2(edgeUV, y));
                            cutInfo.newCells.Add(cell);
                        }
                    }
                    result = cutInfo;
                }
                return result;
            }
            /// <summary>
            /// Inserts the planned cells as a new row (vertical edge) or column and splits the cut
            /// gap's UV width by fracAlongLine, so existing cells keep their UVs; a gap of 0.5 cut
            /// at 0.3 becomes 0.15 and 0.35.
            /// </summary>
            public void ApplyCutInfo(CutInfo cutInfo) {
                List<Cell> cellList = new List<Cell>();
                cellList.AddRange(cells);
                if (cutInfo.edgeDesc.vertical) {
                    // The new row goes right after row y, between the edge's two cells.
                    int index = Index(0, cutInfo.edgeDesc.y + 1);
                    cellList.InsertRange(index, cutInfo.newCells);

                    List<float> yList = new List<float>();
                    yList.AddRange(yUvs);
                    yList.Insert(cutInfo.edgeDesc.y, yList[cutInfo.edgeDesc.y]);
                    yList[cutInfo.edgeDesc.y] *= cutInfo.edgeDesc.fracAlongLine;
                    yList[cutInfo.edgeDesc.y + 1] *= 1 - cutInfo.edgeDesc.fracAlongLine;
                    yUvs = yList.ToArray();
                    height++;
                } else {
                    // Each insertion shifts later cells by one, so with the new column counted,
                    // the next row's slot is width+1 further on.
                    int index = Index(cutInfo.edgeDesc.x + 1, 0);
                    for (int i = 0; i < cutInfo.newCells.Count; ++i) {
                        cellList.Insert(index, cutInfo.newCells[i]);
                        index += width + 1;
                    }

                    List<float> xList = new List<float>();
                    xList.AddRange(xUvs);
                    xList.Insert(cutInfo.edgeDesc.x, xList[cutInfo.edgeDesc.x]);
                    xList[cutInfo.edgeDesc.x] *= cutInfo.edgeDesc.fracAlongLine;
                    xList[cutInfo.edgeDesc.x + 1] *= 1 - cutInfo.edgeDesc.fracAlongLine;
                    xUvs = xList.ToArray();
                    width++;
                }
                cells = cellList.ToArray();
                Validate();
            }
            /// <summary>
            /// Makes a grid of the new size with evenly spaced UVs, samples each cell from this
            /// grid at the matching UV and keeps the crop. The old UV widths are not carried over,
            /// so uneven spacing becomes even.
            /// </summary>
            public Grid Resample(int newWidth, int newHeight) {
                Grid result = new Grid(newWidth, newHeight, new Cell(new Vector2(0, 0)));
                result.crop = crop;

                for (int y = 0; y < newHeight; ++y) {
                    for (int x = 0; x < newWidth; ++x) {
                        Cell cell = InterpUVCell(new Vector2(x / (float)(newWidth - 1), y / (float)(newHeight - 1)));
                        int index = result.Index(x, y);
                        result.cells[index] = cell;
                    }
                }

                return result;
            }

            /// <summary>
            /// Turns each axis count n into 2n-1, so 3x2 becomes 5x3. Every UV gap is halved and
            /// every new cell is sampled from this grid at its UV, so original cells keep their
            /// positions and new ones land at bilinear midpoints.
            /// </summary>
            public Grid Subdiv() {
                int newWidth = width * 2 - 1;
                int newHeight = height * 2 - 1;
                Grid newGrid = new Grid(newWidth, newHeight, new Cell(new Vector2(0, 0)));
                newGrid.crop = crop;
                for (int i = 0; i < width - 1; ++i) {
                    float w = xUvs[i] / 2;
                    newGrid.xUvs[i * 2] = w;
                    newGrid.xUvs[i * 2 + 1] = w;
                }
                for (int i = 0; i < height - 1; ++i) {
                    float w = yUvs[i] / 2;
                    newGrid.yUvs[i * 2] = w;
                    newGrid.yUvs[i * 2 + 1] = w;
                }

                // Here u sums the row widths and v the column widths, so InterpUVCell receives (v,
                // u) as (x, y).
                float u = 0;
                for (int y = 0; y < newHeight; ++y) {
                    if (y != 0) {
                        u += newGrid.yUvs[y - 1];
                    }
                    float v = 0;
                    for (int x = 0; x < newWidth; ++x) {
                        if (x != 0) {
                            v += newGrid.xUvs[x - 1];
                        }
                        int index = newGrid.Index(x, y);
                        newGrid.cells[index] = InterpUVCell(new Vector2(v, u));
                    }
                }
                return newGrid;
            }

            /// <summary>
            /// Yields border positions in the same order PopulateCollider uses; an empty grid
            /// yields nothing.
            /// </summary>
            public IEnumerable<Vector2> IterEdgePositions() {
                if (width > 0 && height > 0) {
                    for (int x = 1; x < width; ++x) {
                        yield return Get(x, 0).pos;
                    }
                    for (int y = 1; y < height; ++y) {
                        yield return Get(width - 1, y).pos;
                    }
                    for (int x = width - 1; x >= 0; --x) {
                        yield return Get(x, height - 1).pos;
                    }
                    for (int y = height - 1; y >= 0; --y) {
                        yield return Get(0, y).pos;
                    }
                }
            }

            /// <summary>
            /// Treats a negative signed area of the border outline, as Tools.PolygonArea reports
            /// it, as a flipped grid.
            /// </summary>
            public bool IsFlipped() {
                return Tools.PolygonArea(IterEdgePositions()) < 0;
            }
        }

        /// <summary>
        /// Fractions of the texture trimmed from each side before grid UVs are mapped;
        /// Grid.Validate clamps each to 0..1.
        /// </summary>
        [Serializable]
        public struct BorderOffsets {
            [Range(0, 1)]
            public float left;
            [Range(0, 1)]
            public float right;
            [Range(0, 1)]
            public float bottom;
            [Range(0, 1)]
            public float top;
        }
        /// <summary>
        /// Brush shapes; ToolSettings.EffectiveBrushMode picks which one applies.
        /// </summary>
        public enum BrushMode {
            Circle,
            Point,
            Edge,
        }
        /// <summary>
        /// Editing tools; ToolSettings uses the current one to decide which brush settings apply.
        /// </summary>
        public enum ToolMode {
            Drag,
            Smooth,
            Cut,
            Delete,
            Nudge,
            Paint
        }
    }
}
