using UnityEngine;
using System.Collections;

/// <summary>
/// Base layer.
/// </summary>
public class Layer : MonoBehaviour
{
	// PAPA
	public int ID { get; set; }
	public Tile[,] AllTiles {
		get { return m_arrTiles; }
	}
	public Renderer[,] AllRenderer { get; private set; }
	
	// MOMMA
	private Tile[,] m_arrTiles;
	
	// FLAGS
	private int m_iCoroutines;
	
	// METHODS
	public void Init(GameObject planePrefab, int id)
	{
		ID = id;
		
		// The layer's own collider is removed.
		if (gameObject.collider != null) {
			Destroy(gameObject.collider);
		}
		
		createChunks(planePrefab);
		// The tile grid is sized to Level.Instance, so the Level must exist before Init.
		resetTiles();
	}
	
	public void OnUpdate()
	{
		for (int w = 0; w < m_arrTiles.GetLength(0); w++)
		{
			for (int h = 0; h < m_arrTiles.GetLength(1); h++)
			{
				if (m_arrTiles[w, h] != null)
				{
					m_arrTiles[w, h].OnTick();
				}
			}
		}
	}
	
	public void Destroy()
	{
		// Cleanup tiles
		for (int w = 0; w < m_arrTiles.GetLength(0); w++)
		{
			for (int h = 0; h < m_arrTiles.GetLength(1); h++)
			{
				if (m_arrTiles[w, h] != null) {
					// Delete runs before Destroy on each tile, and each cell is nulled afterwards.
					m_arrTiles[w, h].Delete();
					m_arrTiles[w, h].Destroy();
				}
				m_arrTiles[w, h] = null;
			}
		}
		
		m_arrTiles = null;
	}
	
	// OVERRIDE
	protected virtual void createChunks(GameObject planePrefab) {}
	private void resetTiles()
	{
		m_arrTiles = new Tile[Level.Instance.GridWidth, Level.Instance.GridHeight];
	}
	
	// GETTERS
	public Tile GetTile(int gridX, int gridY)
	{
		// Returns null outside the grid, which flood fill treats like an empty cell.
		if (gridX < 0 || gridY < 0 || gridX >= m_arrTiles.GetLength(0) || gridY >= m_arrTiles.GetLength(1)) {
			return null;
		}
		
		return m_arrTiles[gridX, gridY];
	}
	
	// SETTERS
	public void SetTileColors(int gridX, int gridY, Color32[] tileColors)
	{
		// Not in bounds, skip.
		if (gridX >= m_arrTiles.GetLength(0) ||
			gridY >= m_arrTiles.GetLength(1) || 
			m_arrTiles[gridX, gridY] == null)
		{
			return;
		}
		
		// Draw
		drawTile(gridX, gridY, m_arrTiles[gridX, gridY], ref tileColors);
	}
	
	public bool SetTile(int gridX, int gridY, Tile tile)
	{
		// Bounds check
		if (gridX >= m_arrTiles.GetLength(0) ||
			gridY >= m_arrTiles.GetLength(1))
		{
			return false;
		}
		
		// Do not draw to same tile.
		if (m_arrTiles[gridX, gridY] != null && m_arrTiles[gridX, gridY].IsSameType(tile)) {
			return false;
		}
		
		// Control for tiles in special layers (Ex: Magnet)
		deleteDependencies(gridX, gridY);
		
		// Set settings of new tile.
		if (tile != null) {
			tile.Setup(gridX, gridY);
		}
		
		// Draw it!
		Color32[] tileColors = new Color32[4096];
		if (drawTile(gridX, gridY, tile, ref tileColors)) {
		
			// If succeeds in drawing, then save the tile settings.
			m_arrTiles[gridX, gridY] = tile;
			tileColors = null;
			return true;
			
		} else {
			tileColors = null;	
		}
		
		return false;
	}
	
	public void FillTile(int gridX, int gridY, Tile tile)
	{
		Tile orig = GetTile(gridX, gridY);
		floodFillLayer(orig, tile, gridX, gridY);
	}
	
	// Copies all color data from texture, and generates tiles.
	// If 32 pix blockX = 20 blockY = 18, it crops to 18. To defeat this please change it.
	public void FillWithTexture(Texture2D tx)
	{
		StartCoroutine(fillTextureSlow(tx));
	}
	
	
	// FUNCTIONS
	private void deleteDependencies(int gridX, int gridY)
	{
		// Deleted tiles with Layer.Magnets, when inserting Layer.Inert.
		if (ID == (int)Level.ELayer.DOODAD) {
			// On the magnet layer the tile being replaced is deleted and dropped from the magnet
			// list.
			Tile toDelete = Level.Instance.GetTile((int)Level.ELayer.DOODAD, gridX, gridY);
			
			if (toDelete != null) {
				toDelete.Delete();
			}
			
			// Remove from list.
			if (toDelete is DDTileMagnet) {
				DDTileMagnet.AllMagnets.Remove((DDTileMagnet)toDelete);
			}
			
			toDelete = null;
		}
		
		if (ID == (int)Level.ELayer.STREET)
		{
			Tile toDelete = Level.Instance.GetTile((int)Level.ELayer.SPECIAL, gridX, gridY);
			
			if (toDelete != null)
			{
				// Placing on the inert-interactive layer clears the boost tile at the same cell.
				Level.Instance.SetTile((int)Level.ELayer.SPECIAL, gridX, gridY, null, true);
			}
		}
		
		if (ID == (int)Level.ELayer.SPECIAL)
		{
			Tile toDelete = Level.Instance.GetTile((int)Level.ELayer.SPECIAL, gridX, gridY);
			
			if (toDelete != null) {
				toDelete.Delete();
			}
			
			// Remove from list.
			if (toDelete is SPTileCheckpoint) {
				// Keeps the checkpoint list and start tile matching what is on the grid.
				SPTileCheckpoint.CheckpointTiles.Remove((SPTileCheckpoint)toDelete);
			} else if (toDelete is SPTileStart) {
				SPTileStart.StartTile = null;
			}
			
			toDelete = null;
		}
	}
	
	private bool drawTile(int gridX, int gridY, Tile tile, ref Color32[] colors)
	{
		bool draw = true;
		
		if (tile != null && tile.Graphics != null)
		{
			draw = tile.DrawTile(gridX, gridY, ref colors);
		}
		
		// Draw base colors, if calling setTile with null = erase it.
		if (tile == null)
		{
			// Passing null erases the old tile and always counts as a successful draw.
			if (m_arrTiles[gridX, gridY] != null)
			{
				m_arrTiles[gridX, gridY].Delete();
			}
			draw = true;
		}
		
		return draw;
	}
	
	
	
	// Flood Fill COROUTINES
	
	private void floodFillLayer(Tile orig, Tile dest, int gridX, int gridY)
	{
		StartCoroutine(floodFillLayerSlow(orig, dest, gridX, gridY));
	}
	
	private IEnumerator floodFillLayerSlow(Tile orig, Tile dest, int gridX, int gridY)
	{
		bool bBreak = false;
		Tile tile = GetTile(gridX, gridY);
		// Counts live fill coroutines, so the undo state is closed only when the last one ends.
		m_iCoroutines++;
		
		// If is same we return.
		if (tile != null) {
			if (tile.IsSameType(dest)) {
				bBreak = true;
			}
			if (!tile.IsSameType(orig)) {
				bBreak = true;
			}
		} else if (orig == null && tile == null) {
			bBreak = false;
		} else {
			bBreak = true;
		}
		
		if (bBreak == false) {
		
			// Each cell gets its own copy of the tile, with its own settings dictionary.
			dest = (Tile)System.Activator.CreateInstance(dest.GetType(), 
				new System.Collections.Generic.Dictionary<EEditorSettings, object>(dest.DictSettings));
			
			// Attempt to draw, a check occurs before it.
			if (Level.Instance.SetTile(ID, gridX, gridY, dest, true)) {
				
				// Waits a frame before spreading, so the fill grows visibly and does not overflow
				// the stack.
				yield return new WaitForEndOfFrame();
				
				//Recursion
				if (gridX + 1 < Level.Instance.GridWidth) {
					StartCoroutine(floodFillLayerSlow(orig, dest, gridX + 1, gridY));
				}
				if (gridX - 1 >= 0) {
					StartCoroutine(floodFillLayerSlow(orig, dest, gridX - 1, gridY));
				}
				if (gridY + 1 < Level.Instance.GridHeight) {
					StartCoroutine(floodFillLayerSlow(orig, dest, gridX, gridY + 1));
				}
				if (gridY - 1 >= 0) {
					StartCoroutine(floodFillLayerSlow(orig, dest, gridX, gridY - 1));
				}
			}
		}
		
		// Last coroutine, Flush.
		m_iCoroutines--;
		
		if (m_iCoroutines <= 0) {
			Debug.Log("Finished fill " + m_iCoroutines);
			
			if (LevelEditor.Instance != null) {
				LevelEditor.Instance.EndTrackUndoState();
			}
			
			m_iCoroutines = 0;
		}
	}
	
	private IEnumerator fillTextureSlow(Texture2D tx)
	{
		// Mathf.FloorToInt avoids black pixels at the border.
		int blockX = Mathf.FloorToInt(tx.width / (float)Level.Instance.GridWidth);
		int blockY = Mathf.FloorToInt(tx.height / (float)Level.Instance.GridHeight);
		// Square blocks of the smaller side: a 640 × 576 texture on a 20 × 18 grid gives 32 × 32.
		int blockSize = blockX <= blockY ? blockX : blockY;
		bool crop = true;
		
		for (int x = 0; x < Level.Instance.GridWidth; x++)
		{
			for (int y = 0; y < Level.Instance.GridHeight; y++)
			{
				// Setup a Rect, that has all the settings we need for drawing.
				Tile tile = new TRTileRect(new System.Collections.Generic.Dictionary<EEditorSettings, object>());
				Color color = Color.clear;
				
		        Color[] colors;
		        
		        if (crop) {
				 	colors = tx.GetPixels(x * blockSize, y * blockSize, blockSize, blockSize);
				} else {
					colors = tx.GetPixels(x * blockX, y * blockY, blockX, blockY);
				}

				foreach (Color col in colors)
				{
					color += col;   
				}
				// Averages the block's pixels into one color.
				color /= colors.Length;

				color.a = 0.75f;
					
				tile.SetSetting(EEditorSettings.COLOR_00, color);
					
				// Pass it to SetTile, so we can draw it.
				Level.Instance.SetTile((int)Level.ELayer.TERRAIN, x, y, tile, true);
			}
			
			// Yields once per column so a large import spreads over several frames.
			yield return 0;
		}
		
		if (LevelEditor.Instance != null) {
			LevelEditor.Instance.EndTrackUndoState();
		}
		// The imported texture is destroyed here, so callers must not use it afterwards.
		Destroy(tx);
	}
}
