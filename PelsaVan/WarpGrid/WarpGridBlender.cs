/*
Reference website link in HelpURL (right-click in editor, "help url")
*/

using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelsaVan.WarpGrid
{
	/// <summary>
	/// A component to make blending meshes easy and animatable.
	/// </summary>
	[AddComponentMenu("PelsaVan/Warp Grid Blender")]
	[HelpURLAttribute("https://norlevik.example")]
	[ExecuteAlways]
	[RequireComponent(typeof(WarpGrid))]
	public class WarpGridBlender : MonoBehaviour
	{
		/// <summary>
		/// Blends several keyed WarpGrid grids by influence, producing the WarpGrid's mesh or, on
		/// disable, a single grid written back into it. Each key caches a GridProcessor built by
		/// NotifyKeyGridChanged from its grid, subdivided to the WarpGrid's level; Init builds them
		/// once, OnInputsChanged rebuilds them, and blends build any that are missing. Update calls
		/// Apply, which regenerates only when some key's influence differs from the value last
		/// applied. Normal mode averages active keys by normalized weight; additive mode adds each
		/// active key's difference from a chosen base key. While enabled the component holds the
		/// WarpGrid's mesh-generation override.
		/// </summary>
		[System.Serializable]
		public struct Key
		{
			public string name;
			public WarpGrid.Grid grid;
			[Range(0, 1)]
			public float influence;
			[NonSerialized]
			public WarpGrid.GridProcessor _gridProcessor;
			/// <summary>
			/// Apply compares this with influence each time; a mismatch on any key rebuilds the
			/// whole mesh.
			/// </summary>
			[NonSerialized]
			public float _lastAppliedInfluence;

			/// <summary>
			/// The clone starts with no processor and a last-applied influence of 0.
			/// </summary>
			public Key Clone()
			{
				return new Key()
				{
					name = name,
					grid = grid.Clone(),
					influence = influence,
				};
			}
		}

		public bool useAdditiveBlending;
		/// <summary>
		/// Index into keys of the base used in additive mode; that key is the starting point and
		/// never enters activeKeys.
		/// </summary>
		public int additiveBlendingBaseKey;
		public AnimatableList<Key> keys;

		/// <summary>
		/// Reset by each blend, then holds one line per positive-influence key whose grid
		/// dimensions differ from the reference key's.
		/// </summary>
		[NonSerialized]
		public string error = "";

		/// <summary>
		/// Indices of keys with positive influence and matching dimensions, refilled by
		/// PopulateActiveKeys before every blend.
		/// </summary>
		[NonSerialized]
		private List<int> activeKeys = new List<int>();

		[NonSerialized]
		private bool init;
		[NonSerialized]
		private WarpGrid warpGrid;
		/// <summary>
		/// Sum of the active keys' influences, used in normal mode to normalize the weights.
		/// </summary>
		[NonSerialized]
		private float totalInfluence;

		/// <summary>
		/// Scratch buffers reused between blends and reallocated only when a processor's vertex,
		/// color or UV count changes.
		/// </summary>
		[NonSerialized]
		private Vector3[] finalVertices;
		[NonSerialized]
		private Color[] finalColors;
		[NonSerialized]
		private Vector2[] finalUVs;

		public void UpdateOverrideMeshGeneration(bool? overrideEnabled = null)
		{
			Init();
			// With no argument the override follows whether this component is enabled.
			warpGrid.overrideMeshGeneration = overrideEnabled ?? enabled;
		}

		public void Apply()
		{
			Init();
			UpdateOverrideMeshGeneration();

			bool anyInfluenceChanged = false;
			for (var i = 0; i < keys.Count; ++i)
			{
				// Key is a struct, so the indexer returns a copy and the updated value must be
				// written back at i.
				Key key = keys[i];
				if (key._lastAppliedInfluence != key.influence)
				{
					key._lastAppliedInfluence = key.influence;
					keys[i] = key;
					anyInfluenceChanged = true;
				}
			}
			if (anyInfluenceChanged)
			{
				// The existing mesh is passed in to be cleared and refilled rather than replaced.
				warpGrid.mesh = ApplyToMesh(warpGrid.mesh);
				warpGrid.Generate();
			}
		}

		public void NotifyKeyGridChanged(int keyIndex)
		{
			Init();

			Key key = keys[keyIndex];
			if (key._gridProcessor == null)
				key._gridProcessor = new WarpGrid.GridProcessor();

			// The key grid is subdivided as many times as the WarpGrid's subdiv, so with subdiv 2
			// Subdiv runs twice, and it is processed with the WarpGrid's own quality, face, tiling
			// and offset settings.
			if (warpGrid.subdiv > 0)
			{
				WarpGrid.Grid subdividedGrid = key.grid;
				for (var j = 0; j < warpGrid.subdiv; j++)
				{
					subdividedGrid = subdividedGrid.Subdiv();
				}
				key._gridProcessor.PrepareMeshForGrid(subdividedGrid, warpGrid.highQuality, warpGrid.reverseFace, warpGrid.tiling, warpGrid.offset);
			}
			else
				key._gridProcessor.PrepareMeshForGrid(key.grid, warpGrid.highQuality, warpGrid.reverseFace, warpGrid.tiling, warpGrid.offset);
			key._lastAppliedInfluence = 0f; // indicate we want to regenerate.

			// Written back because key is a copy of the struct element.
			keys[keyIndex] = key;
		}

		public int? KeyNameIndex(string keyName)
		{
			for (var i = 0; i < keys.Count; ++i)
			{
				// Returns the first match, so with duplicate names the lowest index wins; null
				// when none matches.
				if (keys[i].name == keyName) return i;
			}
			return null;
		}

		public void SetKeyInfluence(int keyIndex, float influence)
		{
			Key key = keys[keyIndex];
			// Only the stored value changes; the next Apply sees it differ from the last applied
			// influence and rebuilds.
			key.influence = Mathf.Clamp01(influence);
			keys[keyIndex] = key;
		}

		void Init(bool force = false)
		{
			if (!init || force)
			{
				// Set before the loop because NotifyKeyGridChanged calls Init itself, which would
				// otherwise recurse without end.
				init = true;
				warpGrid = GetComponent<WarpGrid>();

				for (var i = 0; i < keys.Count; ++i)
				{
					NotifyKeyGridChanged(i);
				}
			}
		}

		void OnInputsChanged()
		{
			// Each rebuild zeroes the key's last applied influence, so the Apply below regenerates
			// when any key has a nonzero influence.
			for (var i = 0; i < keys.Count; ++i)
			{
				NotifyKeyGridChanged(i);
			}

			Apply();
		}

		/// <summary>
		/// Example in normal mode: keys 0 (4x4, 0.5), 1 (4x4, 0) and 2 (3x4, 1) give activeKeys
		/// [0], totalInfluence 0.5 and an error that key 2 doesn't match key 0; in additive mode
		/// dimensions are checked against the base key instead.
		/// </summary>
		void PopulateActiveKeys()
		{
			activeKeys.Clear();
			error = "";

			Key? baseKey = null;
			int baseKeyIndex = -1;

			totalInfluence = 0f;

			if (useAdditiveBlending)
			{
				baseKey = keys[additiveBlendingBaseKey];
			}

			for (var i = 0; i < keys.Count; ++i)
			{
				// if this is the baseKey used for additive modulation,
				// don't treat it as a normal key unless it has other influences applied too.
				if (useAdditiveBlending && i == additiveBlendingBaseKey) continue;

				Key key = keys[i];
				if (key.influence <= 0f) continue;

				var grid = key.grid;
				var gridIsValid = true;
				if (baseKey == null)
				{
					baseKey = key; // first key becomes the base for grid dimensions.
					baseKeyIndex = i;
				}
				else if (baseKey.Value.grid.width != grid.width || baseKey.Value.grid.height != grid.height)
				{
					gridIsValid = false;
					if (error.Length > 0) error += "\n";
					error += $"Key {i} doesn't match the dimensions of key {baseKeyIndex}.";
				}
				if (gridIsValid)
				{
					activeKeys.Add(i);
					totalInfluence += key.influence;
				}
			}
		}

		public Mesh ApplyToMesh(Mesh intoMesh = null)
		{
			PopulateActiveKeys();

			// A null argument yields a new mesh; otherwise the given one is cleared and reused.
			if (intoMesh == null)
			{
				intoMesh = new Mesh();
			}
			else
			{
				intoMesh.Clear();
			}

			// Additive mode starts from the base key's processed data and adds each active key's
			// difference from it, weighted by clamped but unnormalized influence: a vertex at 0 in
			// the base and 2 in a key at influence 0.5 ends at 1, and two keys at influence 1 each
			// add their full offsets.
			if (useAdditiveBlending)
			{
				Key baseKey = keys[additiveBlendingBaseKey];
				if (baseKey._gridProcessor == null)
				{
					NotifyKeyGridChanged(additiveBlendingBaseKey);
					baseKey = keys[additiveBlendingBaseKey];
				}

				if (finalVertices == null || finalVertices.Length != baseKey._gridProcessor.vertices.Count)
					finalVertices = new Vector3[baseKey._gridProcessor.vertices.Count];
				baseKey._gridProcessor.vertices.CopyTo(finalVertices);

				if (finalColors == null || finalColors.Length != baseKey._gridProcessor.colors.Count)
					finalColors = new Color[baseKey._gridProcessor.colors.Count];
				baseKey._gridProcessor.colors.CopyTo(finalColors);

				if (finalUVs == null || finalUVs.Length != baseKey._gridProcessor.uvs.Count)
					finalUVs = new Vector2[baseKey._gridProcessor.uvs.Count];
				baseKey._gridProcessor.uvs.CopyTo(finalUVs);

				for (var i = 0; i < activeKeys.Count; ++i)
				{
					var keyIndex = activeKeys[i];
					Key key = keys[keyIndex];

					if (key._gridProcessor == null)
					{
						NotifyKeyGridChanged(keyIndex);
						key = keys[keyIndex];
					}

					float influence = Mathf.Clamp01(key.influence);
					for (var p = 0; p < finalVertices.Length; ++p)
					{
						finalVertices[p] += (key._gridProcessor.vertices[p] - baseKey._gridProcessor.vertices[p]) * influence;
						finalColors[p] += (key._gridProcessor.colors[p] - baseKey._gridProcessor.colors[p]) * influence;
						finalUVs[p] += (key._gridProcessor.uvs[p] - baseKey._gridProcessor.uvs[p]) * influence;
					}
				}
				intoMesh.SetVertices(finalVertices);
				intoMesh.SetUVs(0, finalUVs);
				intoMesh.SetColors(finalColors);
				intoMesh.SetTriangles(baseKey._gridProcessor.triangles, 0);
			}
			else if (activeKeys.Count > 0)
			{
				Key baseKey = keys[activeKeys[0]];
				if (baseKey._gridProcessor == null)
				{
					NotifyKeyGridChanged(activeKeys[0]);
					baseKey = keys[activeKeys[0]];
				}

				// A single active key's processor lists go to the mesh directly, so its weight
				// does not matter.
				if (activeKeys.Count == 1)
				{
					// trivial case
					intoMesh.SetVertices(baseKey._gridProcessor.vertices);
					intoMesh.SetColors(baseKey._gridProcessor.colors);
					intoMesh.SetUVs(0, baseKey._gridProcessor.uvs);
				}
				else
				{
					// Reused buffers are cleared because the loop below accumulates with +=.
					if (finalVertices == null || finalVertices.Length != baseKey._gridProcessor.vertices.Count)
						finalVertices = new Vector3[baseKey._gridProcessor.vertices.Count];
					else
						Array.Clear(finalVertices, 0, finalVertices.Length);

					if (finalColors == null || finalColors.Length != baseKey._gridProcessor.colors.Count)
						finalColors = new Color[baseKey._gridProcessor.colors.Count];
					else
						Array.Clear(finalColors, 0, finalColors.Length);

					if (finalUVs == null || finalUVs.Length != baseKey._gridProcessor.uvs.Count)
						finalUVs = new Vector2[baseKey._gridProcessor.uvs.Count];
					else
						Array.Clear(finalUVs, 0, finalUVs.Length);

					for (var i = 0; i < activeKeys.Count; ++i)
					{
						var keyIndex = activeKeys[i];
						Key key = keys[keyIndex];

						if (key._gridProcessor == null)
						{
							NotifyKeyGridChanged(keyIndex);
							key = keys[keyIndex];
						}

						// Weights are normalized: influences 0.2 and 0.6 sum to 0.8 and give
						// weights 0.25 and 0.75.
						float influence = Mathf.Clamp01(key.influence) / totalInfluence;
						for (var p = 0; p < finalVertices.Length; ++p)
						{
							finalVertices[p] += key._gridProcessor.vertices[p] * influence;
							finalColors[p] += key._gridProcessor.colors[p] * influence;
							finalUVs[p] += key._gridProcessor.uvs[p] * influence;
						}
					}
					intoMesh.SetVertices(finalVertices);
					intoMesh.SetUVs(0, finalUVs);
					intoMesh.SetColors(finalColors);
				}
				// Triangles come from the first active key.
				intoMesh.SetTriangles(baseKey._gridProcessor.triangles, 0);
			}

			// In normal mode with no active key the mesh is returned empty.
			return intoMesh;
		}

		/// <summary>
		/// Runs the same two blends on the raw key grids (cell positions and colors, UV arrays and
		/// crop) instead of processed meshes, writing into grid; in normal mode with no active key,
		/// grid is left unchanged.
		/// </summary>
		public void ApplyToGrid(ref WarpGrid.Grid grid)
		{
			PopulateActiveKeys();

			if (useAdditiveBlending)
			{
				Key baseKey = keys[additiveBlendingBaseKey];

				grid.width = baseKey.grid.width;
				grid.height = baseKey.grid.height;

				var cellCount = grid.width * grid.height;
				if (grid.cells == null || grid.cells.Length != cellCount)
					grid.cells = new WarpGrid.Cell[cellCount];
				Array.Copy(baseKey.grid.cells, grid.cells, cellCount);

				if (grid.xUvs == null || grid.xUvs.Length != baseKey.grid.xUvs.Length)
					grid.xUvs = new float[baseKey.grid.xUvs.Length];
				Array.Copy(baseKey.grid.xUvs, grid.xUvs, baseKey.grid.xUvs.Length);

				if (grid.yUvs == null || grid.yUvs.Length != baseKey.grid.yUvs.Length)
					grid.yUvs = new float[baseKey.grid.yUvs.Length];
				Array.Copy(baseKey.grid.yUvs, grid.yUvs, baseKey.grid.yUvs.Length);

				grid.crop = baseKey.grid.crop;

				for (var i = 0; i < activeKeys.Count; ++i)
				{
					var keyIndex = activeKeys[i];
					Key key = keys[keyIndex];

					float influence = Mathf.Clamp01(key.influence);
					for (var c = 0; c < cellCount; ++c)
					{
						grid.cells[c].pos += (key.grid.cells[c].pos - baseKey.grid.cells[c].pos) * influence;
						grid.cells[c].color += (key.grid.cells[c].color - baseKey.grid.cells[c].color) * influence;
					}
					for (var x = 0; x < grid.xUvs.Length; ++x)
					{
						grid.xUvs[x] += (key.grid.xUvs[x] - baseKey.grid.xUvs[x]) * influence;
					}
					for (var y = 0; y < grid.yUvs.Length; ++y)
					{
						grid.yUvs[y] += (key.grid.yUvs[y] - baseKey.grid.yUvs[y]) * influence;
					}
					grid.crop.left += (key.grid.crop.left - baseKey.grid.crop.left) * influence;
					grid.crop.right += (key.grid.crop.right - baseKey.grid.crop.right) * influence;
					grid.crop.bottom += (key.grid.crop.bottom - baseKey.grid.crop.bottom) * influence;
					grid.crop.top += (key.grid.crop.top - baseKey.grid.crop.top) * influence;
				}
			}
			else if (activeKeys.Count > 0)
			{
				Key baseKey = keys[activeKeys[0]];

				grid.width = baseKey.grid.width;
				grid.height = baseKey.grid.height;

				var cellCount = grid.width * grid.height;
				if (grid.cells == null || grid.cells.Length != cellCount)
					grid.cells = new WarpGrid.Cell[cellCount];
				else
					Array.Clear(grid.cells, 0, grid.cells.Length);

				if (grid.xUvs == null || grid.xUvs.Length != baseKey.grid.xUvs.Length)
					grid.xUvs = new float[baseKey.grid.xUvs.Length];
				else
					Array.Clear(grid.xUvs, 0, grid.xUvs.Length);

				if (grid.yUvs == null || grid.yUvs.Length != baseKey.grid.yUvs.Length)
					grid.yUvs = new float[baseKey.grid.yUvs.Length];
				else
					Array.Clear(grid.yUvs, 0, grid.yUvs.Length);

				// The crop is zeroed because the loop accumulates into it.
				grid.crop = default;

				for (var i = 0; i < activeKeys.Count; ++i)
				{
					var keyIndex = activeKeys[i];
					Key key = keys[keyIndex];

					float influence = Mathf.Clamp01(key.influence) / totalInfluence;
					for (var c = 0; c < cellCount; ++c)
					{
						grid.cells[c].pos += key.grid.cells[c].pos * influence;
						grid.cells[c].color += key.grid.cells[c].color * influence;
					}
					for (var x = 0; x < grid.xUvs.Length; ++x)
					{
						grid.xUvs[x] += key.grid.xUvs[x] * influence;
					}
					for (var y = 0; y < grid.yUvs.Length; ++y)
					{
						grid.yUvs[y] += key.grid.yUvs[y] * influence;
					}
					grid.crop.left += key.grid.crop.left * influence;
					grid.crop.right += key.grid.crop.right * influence;
					grid.crop.bottom += key.grid.crop.bottom * influence;
					grid.crop.top += key.grid.crop.top * influence;
				}
			}
		}

		protected void OnEnable()
		{
			// Also runs Init, which sets warpGrid before the lines below use it.
			UpdateOverrideMeshGeneration(true);

			// An empty key list is seeded with the WarpGrid's current grid at full influence; its
			// processor is built later, when a blend finds it missing.
			if (keys.Count == 0)
			{
				keys.Add(new Key()
				{
					grid = warpGrid.grid,
					influence = 1f,
				});
			}

			warpGrid.inputsChanged += OnInputsChanged;
		}

		private void OnNonUndoDisable()
		{
			// Bakes the current blend into the WarpGrid's own grid and regenerates it.
			if (warpGrid)
			{
				ApplyToGrid(ref warpGrid.grid);
				warpGrid.Generate();
			}
		}

		protected void OnDisable()
		{
			// Unsubscribes and releases the override before baking the blend back into the grid.
			warpGrid.inputsChanged -= OnInputsChanged;
			UpdateOverrideMeshGeneration(false);
			OnNonUndoDisable();
		}

		protected void Reset()
		{
			UpdateOverrideMeshGeneration();
		}

		protected void OnDestroy()
		{
			UpdateOverrideMeshGeneration(false);
		}

		protected void Update()
		{
			// Runs every frame, in edit mode too because of ExecuteAlways; Apply does no mesh work
			// unless an influence changed.
			Apply();
		}
	}
}
