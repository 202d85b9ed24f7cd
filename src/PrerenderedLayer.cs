/*
 * Composes several tile layers into one set of chunk textures, so the level is drawn as a grid of
 * textured planes instead of one object per tile. Init records the source layers and chunk counts,
 * then replaces each chunk's texture with one cleared to the camera background colour;
 * createChunks, which must already have run, builds the planes and materials. Every pixel write
 * goes through the two shared colour buffers: RenderLayers and RenderChunk redraw whole chunks,
 * while RenderTile places one tile and can defer the texture upload to ApplyTexture or
 * ApplyAllTextures.
 */
using UnityEngine;

public class PrerenderedLayer : Layer {
	private Layer[] m_arrLayersToRender;
	private bool m_bInitialized = false;
	
	private float m_fChunkFactor;
	
	private Texture2D[,] m_arrRenderedLayerTextures;
	private Material[,] m_arrLayerMaterials;
	
	private Rect m_rTexture;
	
	private int m_iNumChunksX = 0;
	private int m_iNumChunksY = 0;
	
	private int m_iChunkGridSize;

	private Color32[] m_arrColsCache;
	private Color32[] m_arrTileColsCache;

	private Camera m_camMain;
	
	public void Init(GameObject planePrefab, Layer[] layersToRender) {
		this.m_arrLayersToRender = layersToRender;
		this.m_camMain = Camera.mainCamera;
		this.m_fChunkFactor = 327.68f;
		// Each chunk is this many tiles per side; copyTo and the caches only line up with the
		// texture if LEVEL_CHUNK_SIZE equals this value times LEVEL_TILE_SIZE.
		this.m_iChunkGridSize = 4;
		// Integer division, so a remainder of tiles that does not fill a whole chunk gets no
		// chunk.
		this.m_iNumChunksX = Level.Instance.GridWidth * Config.LEVEL_TILE_SIZE / Config.LEVEL_CHUNK_SIZE;
		this.m_iNumChunksY = Level.Instance.GridHeight * Config.LEVEL_TILE_SIZE / Config.LEVEL_CHUNK_SIZE;
		this.m_rTexture = new Rect(0f, 0f, Config.LEVEL_CHUNK_SIZE, Config.LEVEL_CHUNK_SIZE);
		
		base.Init(planePrefab, 5);
		
		foreach(Transform t in gameObject.GetComponentsInChildren<Transform>()) {
			t.gameObject.layer = LayerMask.NameToLayer("Level");
		}
		
		Color32[] arrCol = new Color32[Config.LEVEL_CHUNK_SIZE * Config.LEVEL_CHUNK_SIZE];
		for(int i = 0; i < arrCol.Length; i++) {
			// Colour32 alpha is a byte, so 1 here is 1 out of 255.
			arrCol[i] = m_camMain.backgroundColor;
			arrCol[i].a = 1;
		}
		
		// m_arrLayerMaterials is allocated only in createChunks, so that must have run before this
		// loop indexes it.
		for(int i = 0; i < m_arrLayerMaterials.GetLength(0); i++) {
			for(int j = 0; j < m_arrLayerMaterials.GetLength(1); j++) {
				Texture2D tex = m_arrLayerMaterials[i, j].GetTexture("_MainTex") as Texture2D;
				if(tex != null) {
					DestroyImmediate(tex);
				}
				
				tex = new Texture2D(Config.LEVEL_CHUNK_SIZE, Config.LEVEL_CHUNK_SIZE, TextureFormat.ARGB32, true);
				tex.filterMode = FilterMode.Point;
				tex.wrapMode = TextureWrapMode.Clamp;
				tex.SetPixels32(arrCol);
				tex.Apply();
				
				m_arrLayerMaterials[i, j].SetTexture("_MainTex", tex);
				m_arrRenderedLayerTextures[i, j] = tex;
			}
		}
		
		m_bInitialized = true;
	}
	
	protected override void createChunks(GameObject planePrefab) {
		int numChunksX = Level.Instance.GridWidth * Config.LEVEL_TILE_SIZE / Config.LEVEL_CHUNK_SIZE;
		int numChunksY = Level.Instance.GridHeight * Config.LEVEL_TILE_SIZE / Config.LEVEL_CHUNK_SIZE;
		
		m_arrRenderedLayerTextures = new Texture2D[numChunksX, numChunksY];
		m_arrLayerMaterials = new Material[numChunksX, numChunksY];
		
		// Fraction of the level width one chunk covers; with GridWidth 16, tile size 32 and chunk
		// size 128 this is 0.25, giving 4 planes at x = 0, 0.25, 0.5, 0.75.
		float x = Config.LEVEL_CHUNK_SIZE / ((float)Config.LEVEL_TILE_SIZE * Level.Instance.GridWidth);
		float y = Config.LEVEL_CHUNK_SIZE / ((float)Config.LEVEL_TILE_SIZE * Level.Instance.GridHeight);
		
		Vector3 scale = new Vector3(x, y, 1f);
		
		for(int i = 0; i < numChunksX; i++) {
			for(int j = 0; j < numChunksY; j++) {
				// create plane instance
				GameObject go = Instantiate(planePrefab) as GameObject;
				go.name = i + "," + j;
				Transform t = go.transform;
				t.parent = transform;
				t.localPosition = new Vector3(i*x, j*y);
				t.localScale = scale;
				
				// destroy collider
				if(go.collider != null)
					Destroy(go.collider);
				
				// set up material and texture for renderer
				Renderer r = go.renderer;
				r.material = new Material(Shader.Find("Unlit/Texture"));
				m_arrRenderedLayerTextures[i, j] = new Texture2D(Config.LEVEL_CHUNK_SIZE, Config.LEVEL_CHUNK_SIZE, TextureFormat.RGB24, false);
				m_arrRenderedLayerTextures[i, j].wrapMode = TextureWrapMode.Clamp;
				m_arrRenderedLayerTextures[i, j].filterMode = FilterMode.Point;
				m_arrLayerMaterials[i, j] = r.material;
				
				go.isStatic = true;
			}
		}
	}
	
	public void ApplyAllTextures() {
		for(int i = 0; i < m_arrRenderedLayerTextures.GetLength(0); i++) {
			for(int j = 0; j < m_arrRenderedLayerTextures.GetLength(1); j++) {
				m_arrRenderedLayerTextures[i, j].Apply();
			}
		}
	}

	/// <summary>
	/// Indices at or past the array bounds are ignored instead of throwing.
	/// </summary>
	public void ApplyTexture(int chunkX, int chunkY) {
		if(chunkX >= m_arrRenderedLayerTextures.GetLength(0) || chunkY >= m_arrRenderedLayerTextures.GetLength(1)) {
			return;
		}
		m_arrRenderedLayerTextures[chunkX, chunkY].Apply();
	}

	/// <summary>
	/// Renders the complete layer to multiple textures, saves the textures and displays the level.
	/// </summary>
	public void RenderLayers() {
		if(!m_bInitialized) {
			return;
		}

		Debug.Log("Prerendering all layers");
		float timeElapsed = Time.realtimeSinceStartup;

		// Render a texture for each material (chunk)
		for(int i = 0; i < m_arrLayerMaterials.GetLength(0); i++) {
			for(int j = 0; j < m_arrLayerMaterials.GetLength(1); j++) {
				renderChunk(i, j, m_arrLayerMaterials[i, j]);
			}
		}

		Debug.Log("Rendered complete level in " + (Time.realtimeSinceStartup - timeElapsed) * 1000f + "ms");
	}

	/// <summary>
	/// Maps a tile cell to its chunk by integer division; gridX 9 with 4 tiles per chunk lands in
	/// chunk column 2.
	/// </summary>
	public bool RenderTile(int gridX, int gridY, Layer layer, Tile tile, bool applyTexture = true) {
		int i, j = 0;
			i = Mathf.FloorToInt((float)gridX / m_iChunkGridSize);
			j = Mathf.FloorToInt((float)gridY / m_iChunkGridSize);

		// No initialization check here, which is why renderTile looks the camera up itself when it
		// is missing.
		return renderTile(i, j, m_arrLayerMaterials[i, j], gridX, gridY, layer, tile, applyTexture);
	}

	public void RenderContainingChunk(int gridX, int gridY) {
		if(!m_bInitialized) {
			return;
		}

		int i, j = 0;
		i = Mathf.FloorToInt((float)gridX / m_iChunkGridSize);
		j = Mathf.FloorToInt((float)gridY / m_iChunkGridSize);

		RenderChunk(i, j);
	}

	public void RenderChunk(int chunkX, int chunkY) {
		if(!m_bInitialized) {
			return;
		}
		renderChunk(chunkX, chunkY, m_arrLayerMaterials[chunkX, chunkY]);
	}

	/// <summary>
	/// Builds the chunk in m_arrColsCache one tile at a time and uploads it with a single
	/// SetPixels32 and Apply.
	/// </summary>
	private void renderChunk(int gridChunkX, int gridChunkY, Material mat) {
		Texture2D tex = m_arrRenderedLayerTextures[gridChunkX, gridChunkY];

		// Both buffers are created once and reused by every chunk and tile render, so these calls
		// must not overlap.
		if(m_arrColsCache == null) {
			m_arrColsCache = new Color32[Config.LEVEL_CHUNK_SIZE * Config.LEVEL_CHUNK_SIZE];
		}
		if(m_arrTileColsCache == null) {
			m_arrTileColsCache = new Color32[Config.LEVEL_TILE_SIZE * Config.LEVEL_TILE_SIZE];
		}

		int chunkGridSizeX = m_iChunkGridSize;
		int chunkGridSizeY = m_iChunkGridSize;

		// Render the complete chunk
		for(int i = 0; i < chunkGridSizeX; i++) {
			for(int j = 0; j < chunkGridSizeY; j++) {

					// Each tile starts from an opaque background so that cells no layer paints
					// still show the camera colour.
					for(int k = 0; k < m_arrTileColsCache.Length; k++) {
						m_arrTileColsCache[k] = m_camMain.backgroundColor;
						m_arrTileColsCache[k].a = 255;
					}

					// Layers paint into the same buffer in array order.
					foreach(Layer layer in m_arrLayersToRender) {
						layer.SetTileColors(gridChunkX * chunkGridSizeX + i, gridChunkY * chunkGridSizeY + j, m_arrTileColsCache);
					}

					copyTo(m_arrTileColsCache, m_arrColsCache, i, j);
			}
		}

		tex.SetPixels32(m_arrColsCache);
		tex.Apply();
		mat.SetTexture("_MainTex", tex);
	}

	private bool renderTile(int gridChunkX, int gridChunkY, Material mat, int gridTileX, int gridTileY, Layer layer, Tile tile, bool applyTexture = true) {

		// The tile is stored in the layer first; if the layer refuses it, false is returned and
		// the texture is left untouched.
		if(!layer.SetTile(gridTileX, gridTileY, tile)) {
			return false;
		}

		Texture2D tex = m_arrRenderedLayerTextures[gridChunkX, gridChunkY];

		int chunkGridSizeX = m_iChunkGridSize;

		// Tile position inside its chunk, then converted to a pixel offset: gridX 9 gives 1, then
		// 1 × LEVEL_TILE_SIZE.
		int i = gridTileX % chunkGridSizeX;
		int j = gridTileY % chunkGridSizeX;

		i *= Config.LEVEL_TILE_SIZE;
		j *= Config.LEVEL_TILE_SIZE;

		if(m_arrTileColsCache == null) {
			m_arrTileColsCache = new Color32[Config.LEVEL_TILE_SIZE * Config.LEVEL_TILE_SIZE];
		}
		
		if(m_camMain == null) {
			m_camMain = Camera.main;
		}
		
		for(int k = 0; k < Config.LEVEL_TILE_SIZE * Config.LEVEL_TILE_SIZE; k++) {
			m_arrTileColsCache[k] = m_camMain.backgroundColor;
			m_arrTileColsCache[k].a = 255;
		}
		
		// Unlike renderChunk, only layers that hold a tile at this cell paint; the rest leave the
		// background.
		foreach(Layer l in m_arrLayersToRender) {
			if(l.GetTile(gridTileX, gridTileY) == null)
				continue;
			l.SetTileColors(gridTileX, gridTileY, m_arrTileColsCache);
		}
		
		// SetPixels with a sub-rectangle takes Color rather than Color32, so the cache is
		// converted.
		Color[] cols = new Color[m_arrTileColsCache.Length];
		for(int k = 0; k < cols.Length; k++) {
			cols[k] = m_arrTileColsCache[k];
		}
		
		tex.SetPixels(i, j, Config.LEVEL_TILE_SIZE, Config.LEVEL_TILE_SIZE, cols);
		
		// Passing false lets a caller place many tiles and upload once through ApplyTexture or
		// ApplyAllTextures, since Apply is what makes the changes visible.
		if(applyTexture) {
			tex.Apply();
			mat.SetTexture("_MainTex", tex);
		}
		return true;
	}
	
	/// <summary>
	/// Both buffers are row-major: the tile buffer is LEVEL_TILE_SIZE wide and the chunk buffer
	/// chunkPixelWidth wide.
	/// </summary>
	private void copyTo(Color32[] tileColors, Color32[] chunkColors, int tileChunkOffsetX, int tileChunkOffsetY) {
		tileChunkOffsetX *= Config.LEVEL_TILE_SIZE;
		tileChunkOffsetY *= Config.LEVEL_TILE_SIZE;
		int chunkPixelWidth = m_iChunkGridSize * Config.LEVEL_TILE_SIZE;

		Color color;
		for(int i = 0; i < Config.LEVEL_TILE_SIZE; i++) { // x tile pixel
			for(int j = 0; j < Config.LEVEL_TILE_SIZE; j++) { // y tile pixel
				color = tileColors[Config.LEVEL_TILE_SIZE * j + i]; // get one pixel from tile
				// With tile size 32 and 4 tiles per chunk, pixel (0,0) of tile (1,2) goes to 128 ×
				// 64 + 32 = 8224.
				chunkColors[chunkPixelWidth * (tileChunkOffsetY + j) + (tileChunkOffsetX + i)] = color;
			}
		}
	}
}
