using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class LevelLoaderAsync : MonoBehaviour {
	const int WAIT_TICKS = 32; // the amount of ticks to wait while loading the level

	/// <summary>
	/// Loads the level from the specified data asynchronously
	/// </summary>
	/// <param name="dat">The data instance which is assigned for the loader</param>
	/// <param name="arrLevel">The file content as byte array</param>
	/// <param name="planePrefab">A prefab of a simple plane used for rendering tiles</param>
	/// <param name="firstPass">Start a second pass if loading with current version fails</param>
	public void LoadLevel(LevelData dat, byte[] arrLevel, GameObject planePrefab, Action<int, int, GameObject> onCreateNew, Action<bool> onFinished, bool firstPass = true) {
		StartCoroutine(loadLevelAsync(dat, arrLevel, planePrefab, onCreateNew, onFinished, firstPass));
	}

	private IEnumerator loadLevelAsync(LevelData dat, byte[] arrLevel, GameObject planePrefab, Action<int, int, GameObject> onCreateNew, Action<bool> onFinished, bool firstPass = true) {
		if(arrLevel == null || arrLevel.Length == 0)
			throw new Exception("Level file corrupt. ERR=0");
		
		// The copy is taken before the hash is stripped from arrLevel, so a version 1 retry gets
		// the bytes exactly as they were passed in.
		byte[] arrLevelCopy = new byte[arrLevel.Length];
		Buffer.BlockCopy(arrLevel, 0, arrLevelCopy, 0, arrLevel.Length);

		LevelData lvlData = dat;

		// Only version 2 and later files carry a hash; a version 1 file is read straight from byte
		// 0.
		if(lvlData.Version >= 2) {
			#region Saving/Loading Fail-safe
			if(!Tools.IsHashOK(arrLevel)) {
				Debug.LogWarning("Level file corrupt.");
				// A failed hash may mean an older file, so one retry as version 1 is made;
				// firstPass false stops that retry from looping.
				if(firstPass && lvlData.Version != 1) {
					Debug.Log("Trying loading with file version 1");
					lvlData.Version = 1;
					LoadLevel(dat, arrLevelCopy, planePrefab, onCreateNew, onFinished, false);
					yield break;
				}
				if(onFinished != null)
					onFinished(false);
				yield break;
			}
			// The hash is stripped before parsing so the header reads from index 0.
			Tools.RemoveHash(ref arrLevel);
			#endregion
		}

		float time = Time.realtimeSinceStartup;
		int ticksWaited = 0; // keeps track of how often the times is already equal to WAIT_TICKS
		int count = 0; // measures the current position in arrLevel to be read
		// Header layout: layer count, width, height, one byte each, then the background colour
		// starting at index 3.
		byte bLayers       = arrLevel[count++];
		byte bWidth        = arrLevel[count++];
		byte bHeight       = arrLevel[count++];
		int len = 0; // length
		// set the camera color for the colored alpha to work correctly
		Camera.mainCamera.backgroundColor = Tools.GetColor(ref arrLevel, 3, out len, lvlData.Version);
		// GetColor reports how many bytes it consumed through len, so the read position follows
		// the colour whatever its encoded size.
		count += len;

		// create new level for editor with specified width and height with 
		if(onCreateNew != null) {
			// The level grid must exist before tiles are set on it, so a missing callback aborts
			// the load.
			onCreateNew(bWidth, bHeight, planePrefab);
		} else {
			throw new Exception("Couldn't create new level.");
		}
		if(LevelEditor.Instance != null) {
			LevelEditor.Instance.CreateGrid();
			LevelEditor.Instance.CenterCamera(true);
		}

		#region Loading background
		EEditorSettings key;
		object value;
		if(lvlData.Version >= 2) {
			try {
				// A background type of 0 means no background and no settings bytes follow.
				byte bBackgroundType = arrLevel[count++];
				if(bBackgroundType > 0) {
					Type bgType = TypeMappings.BackgroundMap.Forward[bBackgroundType];
					Debug.Log("Setting background type to " + bgType);
					byte countSettings = arrLevel[count++];
					Dictionary<EEditorSettings, object> dictSettings = new Dictionary<EEditorSettings, object>();
					for(int s = 0; s < countSettings; s++) {
						len = 0;
						Tools.GetSetting(ref arrLevel, count, out len, out key, out value, lvlData.Version);
						count += len;
						dictSettings[key] = value;
					}
					LevelBackground background = (LevelBackground)Activator.CreateInstance(bgType, dictSettings);
					Level.Instance.SetBackground(background);
				}
			} catch(Exception e) {
				Debug.LogWarning(e);
				// Unlike the other retries this one does not check firstPass, but version 1 files
				// skip this block, so a second pass never reaches it.
				if(lvlData.Version != 1) {
					Debug.Log("Trying loading with file version 1");
					lvlData.Version = 1;
					LoadLevel(dat, arrLevelCopy, planePrefab, onCreateNew, onFinished, false);
					yield break;
				}
				if(onFinished != null)
					onFinished(false);
				yield break;
			}
		}
		#endregion

		// Tiles are stored layer by layer, then column by column, then row by row; reading in any
		// other order misaligns count.
		for(byte i = 0; i < bLayers; i++) {
			for(int x = 0; x < bWidth; x++) {
				// iterate over y count
				for(int y = 0; y < bHeight; y++) {
					// construct a Type variable from string we read
					try {
						Type tileType = typeof(Tile);
						if(lvlData.Version <= 1) {
							// Version 1 stores each tile type as a length-prefixed ASCII type
							// name; length 0 marks an empty cell with no settings bytes.
							byte typeLen = arrLevel[count++];
							if(typeLen > 0) {
								byte[] arrType = new byte[typeLen];
								Buffer.BlockCopy(arrLevel, count, arrType, 0, typeLen);
								string strType = System.Text.Encoding.ASCII.GetString(arrType);
								count += typeLen;
								tileType = Type.GetType(strType);
							} else {
								// no tile here, so just continue to next tile
								continue;
							}
						} else if(lvlData.Version >= 2) {
							// get the tile type that should be created
							byte bTileType = arrLevel[count++];
							// basic mechanism to support different types of files
							if(bTileType == 0) {
								// Type 0 marks an empty cell, and no settings count follows it.
								continue;
							}
							tileType = TypeMappings.TileTypesMap.Forward[bTileType];
						}
						// read params
						byte countSettings = arrLevel[count++];
						Dictionary<EEditorSettings, object> dictSettings = new Dictionary<EEditorSettings, object>();
						for(int s = 0; s < countSettings; s++) {
							len = 0;
							Tools.GetSetting(ref arrLevel, count, out len, out key, out value, lvlData.Version);
							count += len;
							dictSettings[key] = value;
						}
	
						// Type.GetType returns null for an unknown name, which is treated like a
						// corrupt file.
						if(tileType != null) {
							Tile tile = (Tile)Activator.CreateInstance(tileType, dictSettings);
							Level.Instance.GetLayer(i).SetTile(x, y, tile);
						} else {
							Debug.LogWarning("Tile type null");
							Resources.UnloadUnusedAssets();
							if(firstPass && lvlData.Version != 1) {
								Debug.Log("Trying loading with file version 1");
								lvlData.Version = 1;
								LoadLevel(dat, arrLevelCopy, planePrefab, onCreateNew, onFinished, false);
								yield break;
							}
							if(onFinished != null)
								onFinished(false);
							yield break;
						}
					} catch(Exception e) {
						Debug.LogWarning(e);
						Resources.UnloadUnusedAssets();
						if(firstPass && lvlData.Version != 1) {
							Debug.Log("Trying loading with file version 1");
							lvlData.Version = 1;
							LoadLevel(dat, arrLevelCopy, planePrefab, onCreateNew, onFinished, false);
							yield break;
						}
						if(onFinished != null)
							onFinished(false);
						yield break;
					}

					ticksWaited++;
					// Yielding every WAIT_TICKS + 1 tiles spreads loading over frames so play
					// keeps rendering.
					if(ticksWaited > WAIT_TICKS) {
						ticksWaited = 0;
						yield return new WaitForEndOfFrame();
					}
				}
			}
		}

		Debug.Log("Level Load Finished! (" + ((Time.realtimeSinceStartup - time) * 1000f).ToString() + "ms)");
		time = Time.realtimeSinceStartup;
		// Waiting here means onFinished only fires after unused assets are released.
		yield return Resources.UnloadUnusedAssets();
		Debug.Log("Unloading unused assets complete. (" + ((Time.realtimeSinceStartup - time) * 1000f).ToString() + "ms)");

		if(onFinished != null)
			onFinished(true);
	}
}
