/*
 * Keeps one static Level that owns a grid of tile layers and a prerendered layer that composites
 * them. CreateNew tears down any current level, then builds DEFAULT_NUM_LAYERS stacked layer
 * objects and the prerendered layer; tile reads go to the layers, while SetTile writes go through
 * the prerendered layer's RenderTile. SaveLevel turns the layer count, grid size, background
 * colour, background settings and every cell into bytes and hashes them, and DoSave zips them with
 * a rendered thumbnail and an info record. LoadLevel hands the zipped level bytes to an async
 * helper, with CreateNew and fireLevelLoadFinished as callbacks, and m_bLevelLoading holds off
 * per-tile rendering until the finish handler renders all layers once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using System.Linq;
using System.Globalization;

public class Level {
	/// <summary>
	/// Number of layers CreateNew builds; it equals the four ELayer values, so each enum value
	/// indexes one layer.
	/// </summary>
	private const int DEFAULT_NUM_LAYERS = 4;

	/// <summary>
	/// The layer index that GetTile and SetTile take.
	/// </summary>
	public enum ELayer { TERRAIN, DOODAD, STREET, SPECIAL }

	/// <summary>
	/// The current level; CreateNew replaces it and Destroy sets it back to null.
	/// </summary>
	private static Level instance;
	public int TextureWidth { get; private set; }
	public int TextureHeight { get; private set; }
	public int GridWidth { get; private set; }
	public int GridHeight { get; private set; }
	/// <summary>
	/// Recomputed on each read from the grid size, so it always matches GridWidth and GridHeight.
	/// </summary>
	public Vector3 LayerScale { get { return GetLayerScale(GridWidth, GridHeight); } }

	/// <summary>
	/// LEVEL_SCALE (1.28) world units per texel: a 10x8 grid gives a scale of LEVEL_TILE_SIZE*10*LEVEL_SCALE by
	/// LEVEL_TILE_SIZE*8*LEVEL_SCALE, with z left at 1.
	/// </summary>
	private Vector3 GetLayerScale(int sizeX, int sizeY) {
		return new Vector3(Config.LEVEL_TILE_SIZE * sizeX * Config.LEVEL_SCALE, Config.LEVEL_TILE_SIZE * sizeY * Config.LEVEL_SCALE, 1f);
	}

	/// <summary>
	/// Null before createLayers runs and after Destroy; LayerCount reports 0 in that state.
	/// </summary>
	private Layer[] m_arrLayer;
	/// <summary>
	/// Every SetTile call goes through this layer, which was initialised with the whole layer
	/// array.
	/// </summary>
	private PrerenderedLayer m_prerenderedLayer;

	private GameObject m_goLevelLayersParent;
	private LevelBackground m_levelBackground;

	public static event Action OnLevelLoadFinished;
	/// <summary>
	/// Assigned with = in LoadLevel rather than +=, so only the callback from the latest load is
	/// kept.
	/// </summary>
	private static event Action<bool> onLevelLoadCallback;

	/// <summary>
	/// Created lazily in LoadLevel and destroyed in fireLevelLoadFinished; Unity's null check
	/// treats the destroyed helper as null, so the next load builds a new one.
	/// </summary>
	private static LevelLoaderAsync m_asyncLoadingHelper;
	/// <summary>
	/// True from LoadLevel until fireLevelLoadFinished; while it is set, the int SetTile overload
	/// forces render off.
	/// </summary>
	private static bool m_bLevelLoading = false;

	public static string LevelToLoadPath { get; set; }

	public static LevelData LevelData { get; set; }

	// ------------------------------------------------------------------------
	// Properties

	public static Level Instance {
		get { return instance; }
		private set { instance = value; }
	}

	public int LayerCount {
		get { return m_arrLayer == null ? 0 : m_arrLayer.Length; }
	}

	// ------------------------------------------------------------------------
	// Construction

	private Level(int width, int height) {
		// Clears the static checkpoint list and start tile so the new level starts with none
		// registered.
		SPTileCheckpoint.CheckpointTiles = new List<SPTileCheckpoint>();
		SPTileStart.StartTile = null;

		// Texture size is the cell count times LEVEL_TILE_SIZE, so a 10-wide grid gives
		// TextureWidth = 10 * LEVEL_TILE_SIZE.
		TextureWidth = Config.LEVEL_TILE_SIZE * width;
		TextureHeight = Config.LEVEL_TILE_SIZE * height;
		GridWidth = width;
		GridHeight = height;

		Debug.Log("Creating new level with w=" + width + " and h=" + height +
				  ".\nTextures w=" + TextureWidth + " and h=" + TextureHeight);
	}

	/// <summary>
	/// Builds one child object per layer under a shared parent, each scaled to cover the whole
	/// grid, then the prerendered layer; the prerendered layer is built last because its Init takes
	/// the finished layer array.
	/// </summary>
	private void createLayers(int numLayers, GameObject planePrefab) {
		m_goLevelLayersParent = new GameObject("Level Layers");

		// create layers
		Vector3 posOffset = new Vector3(0f, 0f, 0f);

		m_arrLayer = new Layer[numLayers];
		GameObject layerGameObject;

		// base layers
		for (int i = 0; i < m_arrLayer.Length; i++) {
			layerGameObject = new GameObject("Layer " + i);
			layerGameObject.transform.localScale = LayerScale;
			layerGameObject.transform.parent = m_goLevelLayersParent.transform;
			// posOffset accumulates and is added to a fresh position each pass, so the layers land
			// at z = -1, -3, -6 and -10; the prerendered layer gets no offset and stays at z = 0.
			posOffset.z -= i + 1;
			layerGameObject.transform.position += posOffset;

			// The Unity layer "Level" is one of the two layers the culling mask in RenderThumbnail
			// selects.
			layerGameObject.layer = LayerMask.NameToLayer("Level");
			m_arrLayer[i] = layerGameObject.AddComponent<Layer>();
			m_arrLayer[i].ID = i;
			m_arrLayer[i].Init(planePrefab, i);
		}

		// prerender layer
		layerGameObject = new GameObject("Prerendered Layer");
		layerGameObject.transform.localScale = LayerScale;
		layerGameObject.transform.parent = m_goLevelLayersParent.transform;
		layerGameObject.layer = LayerMask.NameToLayer("Level");
		m_prerenderedLayer = layerGameObject.AddComponent<PrerenderedLayer>();
		m_prerenderedLayer.ID = 5;
		m_prerenderedLayer.Init(planePrefab, m_arrLayer);
	}

	public void SetBackground(LevelBackground bg) {
	}

	/// <summary>
	/// Forwards the per-frame update to each layer and does nothing before the layers exist.
	/// </summary>
	public void OnUpdate() {
		if (m_arrLayer != null) {
			for (int i = 0; i < m_arrLayer.Length; i++) {
				m_arrLayer[i].OnUpdate();
			}
		}
	}

	/// <summary>
	/// Tears down the layers, clears the static magnet, portal and start-tile registries, removes
	/// the parent object and nulls LevelData and instance, so Instance returns null afterwards.
	/// </summary>
	public void Destroy() {
		Debug.Log("Destroying Level");

		if (m_arrLayer != null) {
			for (int i = 0; i < m_arrLayer.Length; i++) {
				m_arrLayer[i].Destroy();
				m_arrLayer[i] = null;
			}
		}

		m_arrLayer = null;
		if (DDTileMagnet.AllMagnets != null) DDTileMagnet.AllMagnets.Clear();


		SPTilePortal.NextPortal = null;
		SPTileStart.StartTile = null;

		// DestroyImmediate removes the parent and its child layers at once, so nothing of the old
		// level remains when CreateNew builds the next one straight after.
		if (m_goLevelLayersParent != null)
			GameObject.DestroyImmediate(m_goLevelLayersParent);

		LevelData = null;

		instance = null;
	}

	// -------------------------------------------------------------------------
	// Loading

	public static void CreateNew(int width, int height, GameObject planePrefab) {
		// Destroying the old instance also nulls LevelData; the assignment below covers the case
		// where there was no previous instance.
		if (instance != null) {
			instance.Destroy();
		}

		LevelData = null;

		instance = new Level(width, height);
		instance.createLayers(DEFAULT_NUM_LAYERS, planePrefab);
	}

	public PrerenderedLayer GetPrerenderedLayer() { return m_prerenderedLayer; }

	/// <summary>
	/// Returns null when no layers exist or the index is past the end; a negative index is not
	/// guarded, so callers must pass 0 or more.
	/// </summary>
	public Layer GetLayer(int index) {
		return m_arrLayer != null && index < m_arrLayer.Length ? m_arrLayer[index] : null;
	}

	/// <summary>
	/// The cell is not bounds-checked here; the floored coordinates go straight to the layer.
	/// </summary>
	public Tile GetTile(Layer layer, Vector2 hitPoint) {
		hitPoint = GetGridPositionByPoint(hitPoint);
		return layer.GetTile((int)hitPoint.x, (int)hitPoint.y);
	}

	public Tile GetTile(int layer, Vector2 hitPoint) {
		hitPoint = GetGridPositionByPoint(hitPoint);
		return GetTile(layer, (int)hitPoint.x, (int)hitPoint.y);
	}

	/// <summary>
	/// Returns null when no layers exist or the layer index is at or beyond the layer count.
	/// </summary>
	public Tile GetTile(int layer, int x, int y) {
		if (m_arrLayer == null) return null;
		if (layer < m_arrLayer.Length) {
			return m_arrLayer[layer].GetTile(x, y);
		}
		return null;
	}

	/// <summary>
	/// Recomposites every layer at once, which is what tiles written with render set to false need.
	/// </summary>
	public void UpdateRender() {
		m_prerenderedLayer.RenderLayers();
	}

	/// <summary>
	/// Unlike the int overloads, this one checks no bounds and ignores m_bLevelLoading.
	/// </summary>
	public bool SetTile(Layer layer, Vector2 hitPoint, Tile tile, bool render = true) {
		hitPoint = GetGridPositionByPoint(hitPoint);
		return m_prerenderedLayer.RenderTile((int)hitPoint.x, (int)hitPoint.y, layer, tile, render);
	}

	public bool SetTile(int layer, Vector2 hitPoint, Tile tile, bool render = true) {
		hitPoint = GetGridPositionByPoint(hitPoint);
		// The check runs on floored cell coordinates, so a point slightly left of the origin
		// floors to -1 and is rejected.
		if (hitPoint.x >= 0f && hitPoint.y >= 0f && hitPoint.x < GridWidth && hitPoint.y < GridHeight) {
			return SetTile(layer, (int)hitPoint.x, (int)hitPoint.y, tile, render);
		}
		return false;
	}

	/// <summary>
	/// Needs the layers to exist, because m_arrLayer is read without a null check.
	/// </summary>
	public bool SetTile(int layer, int x, int y, Tile tile, bool render = true) {
		if (layer < m_arrLayer.Length) {
			// While a load is running, tiles are stored without compositing; fireLevelLoadFinished
			// renders all of them once at the end.
			if (m_bLevelLoading) render = false;
			return m_prerenderedLayer.RenderTile(x, y, m_arrLayer[layer], tile, render);
		}
		Debug.LogWarning("Couldn't set layer! Arr= " + m_arrLayer.Length + ", Lay= " + layer);
		return false;
	}

	/// <summary>
	/// Passes the cell under hitPoint to Layer.FillTile without a bounds check.
	/// </summary>
	public void FillWithTile(Layer layer, Vector2 hitPoint, Tile tile) {
		hitPoint = GetGridPositionByPoint(hitPoint);
		layer.FillTile((int)hitPoint.x, (int)hitPoint.y, tile);
	}

	/// <summary>
	/// A null texture returns before any undo state is recorded; the undo snapshot starts before
	/// the terrain changes, and only when an editor exists.
	/// </summary>
	public void FillTerrainWithTexture(Texture2D tx = null) {
		if (tx == null) return;
		if (LevelEditor.Instance != null) LevelEditor.Instance.StartTrackUndoState();
		GetLayer((int)ELayer.TERRAIN).FillWithTexture(tx);
	}

	public void ApplyAllTextures() {
		m_prerenderedLayer.ApplyAllTextures();
	}

	// ------------------------------------------------------------------------
	// Utility

	public Vector2 GetGridPositionByPoint(Vector2 hitPoint) {
		// One cell spans LEVEL_TILE_SIZE * LEVEL_SCALE world units. FloorToInt makes negative
		// points map to negative cells; with cell size s, x = 2.5s gives 2 and x = -0.1s gives -1.
		float gridSize = Config.LEVEL_TILE_SIZE * Config.LEVEL_SCALE;
		hitPoint = new Vector2(Mathf.FloorToInt(hitPoint.x/gridSize), Mathf.FloorToInt(hitPoint.y/gridSize));
		return hitPoint;
	}

	/// <summary>
	/// Returns the cell's lower-left corner in world units; for cell (2, 3) that is (2s, 3s).
	/// </summary>
	public Vector2 GetPositionByGridPoint(int gridX, int gridY) {
		float gridSize = Config.LEVEL_TILE_SIZE * Config.LEVEL_SCALE;
		float resX = gridX*gridSize;
		float resY = gridY*gridSize;
		return new Vector2(resX, resY);
	}

	/// <summary>
	/// Adds half a cell to the corner, so cell (2, 3) has its centre at (2.5s, 3.5s).
	/// </summary>
	public Vector2 GetCenterPositionByGridPoint(int gridX, int gridY) {
		float gridSize = Config.LEVEL_TILE_SIZE * Config.LEVEL_SCALE;
		float resX = gridX*gridSize + gridSize/2f;
		float resY = gridY*gridSize + gridSize/2f;
		return new Vector2(resX, resY);
	}

	// ------------------------------------------------------------------------
	// Saving

	public void SaveLevel(string name, string category = null) {
		// Byte layout: layer count, width and height as single bytes (each must fit 0 to 255),
		// colour bytes, then a background type id with its settings or a lone 0, then every cell.
		List<byte> data = new List<byte>();

		byte layerCount = (byte)m_arrLayer.Length;
		data.Add(layerCount);
		data.Add((byte)GridWidth);
		data.Add((byte)GridHeight);

		// bg color
		Color bgColor = Camera.mainCamera.backgroundColor;
		data.AddRange(Tools.GetBytes(bgColor));

		// level background
		if (m_levelBackground != null) {
			data.Add(TypeMappings.BackgroundMap.Reverse[m_levelBackground.GetType()]);
			// setting count
			data.Add((byte)m_levelBackground.DictSettings.Count);
			foreach (EEditorSettings setting in m_levelBackground.DictSettings.Keys) {
				data.AddRange(Tools.GetBytes(setting, m_levelBackground.GetSetting(setting)));
			}
		} else {
			data.Add((byte)0);
		}

		// layers
		for (byte l = 0; l < layerCount; l++) {
			// grid size
			for (int x = 0; x < GridWidth; x++) {
				for (int y = 0; y < GridHeight; y++) {
					Tile tile = GetTile(l, x, y);
					if (tile == null) {
						// A 0 byte marks an empty cell; a filled cell writes its type id, its
						// settings count and then each setting.
						data.Add((byte)0);
					} else {
						System.Type tileType = tile.GetType();
						data.Add(TypeMappings.TileTypesMap.Reverse[tileType]);
						// setting count
						data.Add((byte)tile.DictSettings.Count);
						foreach (EEditorSettings setting in tile.DictSettings.Keys) {
							data.AddRange(Tools.GetBytes(setting, tile.GetSetting(setting)));
						}
					}
					tile = null;
				}
			}
		}

		string hash;
		// Produces the stored bytes and the hash that goes into the info record; LevelData later
		// re-hashes the "level" entry and compares it with that hash.
		byte[] bytes = Tools.GetHashedBytes(data.ToArray(), out hash);

		DoSave(name, bytes, category, hash);
	}

	private void DoSave(string name, byte[] data, string category, string hash) {
		string folderPath = Config.LEVEL_PATH;
		// The category is appended directly, so it must begin with "/"; "/temp" gives
		// LEVEL_PATH/temp/name.bytes, and no category gives LEVEL_PATH/editor.
		string fullFolderPath = folderPath + (String.IsNullOrEmpty(category)?"/editor":category);
		string path = fullFolderPath + "/" + name + ".bytes";

		if (!Directory.Exists(folderPath)) {
			Directory.CreateDirectory(folderPath);
		}

		if (!Directory.Exists(fullFolderPath)) {
			Directory.CreateDirectory(fullFolderPath);
		}
		// These strings are parsed back by LevelData with int.TryParse, and UploadTime uses the
		// exact format its TryParseExact expects.
		LevelInfo info = new LevelInfo {
			EditFlag = "2",
			Name = name,
			Version = 2.ToString(),
			Hash = hash,
			Author = IdentityHandler.PlayerId.ToString(),
			AuthorName = IdentityHandler.PlayerName,
			UploadTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
		};

		byte[] infoData = Tools.ConstructInfoFile(info);

		
		ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip = Tools.GetZipStream(path, string.Empty);

		// The zip holds three entries, "level", "thumb.png" and "info", which LevelData and
		// LoadLevel read back by name.
		Tools.WriteToZip(ref zip, "level", ref data);
		Tools.WriteToZip(ref zip, "thumb.png", RenderThumbnail());
		Tools.WriteToZip(ref zip, "info", infoData);

		Tools.CloseZipStream(ref zip);
		Debug.Log("Saved " + name + " to " + path);

		LevelDataManager.ResetLevelData(ELevelLocation.EDITOR);
	}

	/// <summary>
	/// Saves the current level to /temp/autosave.bytes, reads the file back and hashes its "level"
	/// entry the same way LevelData's constructor does; the preview comes from a fresh render, not
	/// from the zip.
	/// </summary>
	public LevelData SaveTemporaryLevel(string name, int laps = 1) {
		LevelData dat = new LevelData();
		dat.Name = name;
		dat.Laps = laps;
		dat.Location = ELevelLocation.EDITOR;
		dat.Version = 2;

		dat.Id = 0;
		dat.Author = IdentityHandler.PlayerId;
		dat.AuthorName = IdentityHandler.PlayerName;
		dat.Checkpoints = SPTileCheckpoint.CheckpointTiles.Count;

		Instance.SaveLevel("autosave", "/temp");
		string path = Config.LEVEL_PATH + "/temp/autosave.bytes";
		dat.FilePath = path;

		byte[] bytes = File.ReadAllBytes(path);
		byte[] data = Tools.ReadFromZip(bytes, "level");
		string hash = Tools.GetHash(data, dat.Version >= 2);
		Debug.Log("Upload hash: " + hash);
		dat.Hash = hash;
		Texture2D preview = new Texture2D(256, 256);
		preview.LoadImage(Instance.RenderThumbnail());
		dat.SetPreview(preview);
		return dat;
	}

	// -------------------------------------------------------------------------
	// Load

	public static void LoadLevel(LevelData dat, GameObject planePrefab, Action<bool> callback = null) {
		// Reads the "info" entry only to check that it exists. Any failure hides the loading
		// screen, reports false to the callback and throws again wrapped.
		try {
			if (m_asyncLoadingHelper == null)
				m_asyncLoadingHelper = new GameObject("Level Load Helper").AddComponent<LevelLoaderAsync>();

			onLevelLoadCallback = callback;

			// Load meta data
			var infodata = Tools.ReadFromZip(dat.FilePath, "info");
			if (infodata == null)
				throw new Exception("Unable to get level info.");
			LevelData = dat;

			LoadingScreen.ForceLoading = true;
			m_bLevelLoading = true;
			// The helper gets the raw "level" bytes, CreateNew to build the grid and
			// fireLevelLoadFinished to report the result.
			m_asyncLoadingHelper.LoadLevel(dat,
										   Tools.ReadFromZip(dat.FilePath, "level"),
										   planePrefab,
										   CreateNew,
										   fireLevelLoadFinished,
										   true);

			// ID is incorrect on erroneous load
			LevelData = dat;

		} catch (Exception err) {
			LoadingScreen.ForceLoading = false;
			if (onLevelLoadCallback != null) {
				onLevelLoadCallback(false);
			}
			throw new Exception("Unable to load level", err);
		}
	}

	private static void fireLevelLoadFinished(bool success) {
		// Cleared first so that SetTile renders again. On success, the composite is drawn once,
		// which needs Instance set by CreateNew.
		m_bLevelLoading = false;
		if(success) {
			// LevelEditor sets level data before OnLevelLoad, set it here for InGame only.
			LevelData = (Application.loadedLevelName == "InGame") ?
				LevelDataManager.SelectedLevelData : LevelData;
			
			Instance.m_prerenderedLayer.RenderLayers();
		}

		// Runs the per-load callback, then the static event, and only then hides the loading
		// screen and removes the helper.
		if (onLevelLoadCallback != null) {
			onLevelLoadCallback(success);
		}

		if (OnLevelLoadFinished != null) {
			OnLevelLoadFinished();
		}

		LoadingScreen.ForceLoading = false;
		UnityEngine.Object.Destroy(m_asyncLoadingHelper.gameObject);
	}

	// ------------------------------------------------------------------------
	// Rendering

	public byte[] RenderThumbnail(int width = -1, int height = -1, float quality = 40f) {
		// -1 means the default size of 256.
		if (width == -1) { width = 256; }
		if (height == -1) { height = 256; }

		Camera renderCam = (new GameObject()).AddComponent<Camera>();
		renderCam.clearFlags = CameraClearFlags.Color;

		renderCam.orthographic = true;
		// The camera goes to the level's centre in world units, then back to z = -20, in front of
		// the layers at z = -1 to -10.
		renderCam.gameObject.transform.position = new Vector3(TextureWidth * Config.LEVEL_SCALE / 2f, TextureHeight * Config.LEVEL_SCALE / 2f);
		// move the cam in front of the plane
		renderCam.gameObject.transform.Translate(0, 0, -20);
		// The orthographic size is half the view height, set to half the shorter grid side. For a
		// 10x8 grid a square thumbnail shows 8 cells each way, cropping the wider side around the
		// centre.
		renderCam.orthographicSize = Mathf.Min(GridWidth, GridHeight) * Config.LEVEL_TILE_SIZE * Config.LEVEL_SCALE / 2f;
		renderCam.backgroundColor = Camera.mainCamera.backgroundColor;
		renderCam.cullingMask = (1 << LayerMask.NameToLayer("Level")) | (1 << LayerMask.NameToLayer("FX"));

		Texture2D thumb = new Texture2D(width, height, TextureFormat.RGB24, false);
		RenderTexture rt = new RenderTexture(width, height, 24);
		rt.wrapMode = TextureWrapMode.Clamp;
		renderCam.targetTexture = rt;

		renderCam.Render();
		// ReadPixels copies from RenderTexture.active, so the target has to be made active first.
		RenderTexture.active = rt;

		thumb.ReadPixels(new Rect(0, 0, width, height), 0, 0);

		renderCam.targetTexture = null;
		RenderTexture.active = null;
		GameObject.Destroy(rt);

		JPGEncoder jpgEncoder = new JPGEncoder(thumb, quality);
		// Blocks the calling thread until the encoder reports that it is done.
		while (!jpgEncoder.isDone) { /* Wait for jpgEncoder thread to finnish */ }

		byte[] bytes = jpgEncoder.GetBytes();

		GameObject.Destroy(thumb);
		rt.Release();
		GameObject.Destroy(renderCam.gameObject);

		return bytes;
	}

}

/// <summary>
/// Settings container that SaveLevel serialises; the base constructor does not create
/// m_dictSettings, so a subclass has to.
/// </summary>
public abstract class LevelBackground {
	protected Dictionary<EEditorSettings, object> m_dictSettings;

	public LevelBackground(string path) {
	}

	public Dictionary<EEditorSettings, object> DictSettings { get { return m_dictSettings; } }

	/// <summary>
	/// Returns default(T) for a missing key; a stored value of a different type throws
	/// InvalidCastException when unboxed.
	/// </summary>
	public T GetSetting<T>(EEditorSettings setting) {
		if (m_dictSettings.ContainsKey(setting)) {
			return (T)m_dictSettings[setting];
		}
		return default(T);
	}

	public object GetSetting(EEditorSettings setting) {
		if (m_dictSettings.ContainsKey(setting)) {
			return m_dictSettings[setting];
		}
		return null;
	}
}
