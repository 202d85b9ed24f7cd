/*
 * Turns the track open in the level editor into a playable lap race, then uploads it to the
 * server. StartTestDrive checks the start and checkpoints and saves the level to a temporary zip,
 * which it hashes. It then builds a LevelData with a preview and swaps the editor UI for the
 * driving UI. OnWelcome strips editor-only tiles and goes straight to driving. After game over,
 * Publish asks for confirmation, then uploadTrack adds the last ghost to the saved zip and sends
 * it. EndTestDrive restores tiles, camera, time settings and the editor. OnGameOver, uploadTrack
 * and EndTestDrive all read m_publishedLevel, which StartTestDrive sets.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;

public class ModeTestDrive : ModeSPLaps
{
	/// <summary>
	/// Camera orthographic size captured before driving, put back by EndTestDrive.
	/// </summary>
	private float m_ortoSize;
	/// <summary>
	/// Created by StartTestDrive and released to null by EndTestDrive.
	/// </summary>
	private LevelData m_publishedLevel;

	#region Publish MessageBoxes
	
	private void ShowPublishInfoMB()
	{
		// Confirming runs uploadTrack; cancelling does nothing.
		UIMessageBox.ShowMessage("EDITOR_MESSAGE_PUBLISH_INFO_HEADER", "EDITOR_MESSAGE_PUBLISH_SIDE_HEADER",
			"EDITOR_MESSAGE_PUBLISH_FIN_BTN_OK", "EDITOR_MESSAGE_EXIT_BTN_CANCEL",
			new System.Action(uploadTrack), new System.Action(() => {}), true);
	}

	private void ShowIncompleteTrackMB()
	{
		UIMessageBox.ShowMessage("EDITOR_MESSAGE_NOSTART_HEADER", "EDITOR_MESSAGE_NOSTART_SIDE_HEADER",
			"EDITOR_MESSAGE_NOSTART_BTN_OK", new System.Action(() => { }), true);
	}

	private void ShowIncompleteTrackCPMB()
	{
		UIMessageBox.ShowMessage("EDITOR_MESSAGE_NOSTART_HEADER_CP", "EDITOR_MESSAGE_NOSTART_SIDE_HEADER",
			"EDITOR_MESSAGE_NOSTART_BTN_OK", new System.Action(() => { }), true);
	}

	private void PublishFinishedMB()
	{
		// Closing this box ends the test drive and returns to the editor.
		UIMessageBox.ShowMessage("EDITOR_MESSAGE_PUBLISH_FIN_HEADER", "EDITOR_MESSAGE_PUBLISH_FIN_SIDE_HEADER", 
			"EDITOR_MESSAGE_PUBLISH_FIN_BTN_OK", new System.Action(EndTestDrive), true);
	}

	private void PublishErrorMB()
	{
		UIMessageBox.ShowMessage("EDITOR_MESSAGE_PUBLISH_ERR_SUBMITTED_HEADER", "EDITOR_MESSAGE_PUBLISH_ERR_SIDE_HEADER",
			"EDITOR_MESSAGE_PUBLISH_ERR_BTN_OK", new System.Action(() => { }), true);
	}

	#endregion
	
	#region Editor Specific

	[SerializeField]
	private GameObject m_goLoadingPublishing;

	[SerializeField]
	private UIRadioBtn[] m_arrEditRads;

	[SerializeField]
	private UITextField m_tfName;

	[SerializeField]
	private CheckpointConnectorMode m_checkpointConnectorMode;

	[SerializeField]
	private MeshRenderer m_mrCPArrow;

	private UIPanelManager m_pmEditor;
	private TopDownCameraController m_cameraController;
	private List<Tile> m_liEditorTiles;

	/// <summary>
	/// With on true it shows the game panels, car, camera follow and checkpoint arrow, and disables
	/// editor input; with false it does the reverse and opens the "01_Editing" panel.
	/// </summary>
	private void SwitchDriveInterface(bool on)
	{
		m_pmEditor.gameObject.SetActive(!on);
		if (!on)
		{
			m_pmEditor.BringIn("01_Editing");
		}
		m_uiPanelManagerMain.gameObject.SetActive(on);
		if(!on) 
			m_mrCPArrow.transform.parent = null;
		m_mrCPArrow.enabled = on;
		RealCarMovementController.Instance.gameObject.SetActive(on);
		m_cameraController.enabled = on;
		LevelEditor.Instance.InputScript.enabled = !on;
	}

	private void hideEditorStuff(bool hide)
	{
		if (hide)
		{
			// A tile can fill several grid cells, so the Contains check deletes and records each
			// tile only once.
			m_liEditorTiles = new List<Tile>();
			for (int i = 0; i < Level.Instance.LayerCount; ++i)
			{
				var layer = Level.Instance.GetLayer(i);
				for (int x = 0; x < layer.AllTiles.GetLength(0); ++x)
				{
					for (int y = 0; y < layer.AllTiles.GetLength(1); ++y)
					{
						var tile = layer.AllTiles[x, y];
						if (tile != null && tile.EditorOnly)
						{
							if (!m_liEditorTiles.Contains(tile))
							{
								m_liEditorTiles.Add(tile);
								
								tile.Delete();

								Level.Instance.SetTile(layer.ID, tile.GridX, tile.GridY, null, true);
								// The tile is written back into this cell after SetTile with null,
								// so the array still holds its reference.
								layer.AllTiles[x, y] = tile;
							}
						}
					}
				}
			}
			LevelEditor.Instance.GridEnabled = false;
		}
		else
		{
			// Each stored tile goes back on the layer matching its type: the cell is first set to
			// null with false, then to the tile with true.
			if (m_liEditorTiles != null && m_liEditorTiles.Count > 0)
			{
				m_liEditorTiles.ForEach(tile =>
				{
					// Tiles of any other type are not put back.
					if (tile is TerrainTile)
					{
						Level.Instance.SetTile((int)Level.ELayer.TERRAIN, tile.GridX, tile.GridY, null, false);
						Level.Instance.SetTile((int)Level.ELayer.TERRAIN, tile.GridX, tile.GridY, tile, true);
					}
					else if (tile is DoodadTile)
					{
						Level.Instance.SetTile((int)Level.ELayer.DOODAD, tile.GridX, tile.GridY, null, false);
						Level.Instance.SetTile((int)Level.ELayer.DOODAD, tile.GridX, tile.GridY, tile, true);
					}
					else if (tile is StreetTile)
					{
						Level.Instance.SetTile((int)Level.ELayer.STREET, tile.GridX, tile.GridY, null, false);
						Level.Instance.SetTile((int)Level.ELayer.STREET, tile.GridX, tile.GridY, tile, true);
					}
					else if (tile is SpecialTile)
					{
						Level.Instance.SetTile((int)Level.ELayer.SPECIAL, tile.GridX, tile.GridY, null, false);
						Level.Instance.SetTile((int)Level.ELayer.SPECIAL, tile.GridX, tile.GridY, tile, true);
					}
				});
			}

			// Emptied so a second restore call finds nothing to add again.
			if (m_liEditorTiles != null)
				m_liEditorTiles.Clear();

			LevelEditor.Instance.GridEnabled = true;
		}
	}
	
	#endregion

	protected override void OnLoad()
	{
		m_locaGoItem = Localization.GetLocalizationItem("INGAME_DRIVE_TXT_GO");

		if (m_pmEditor == null)
		{
			m_pmEditor = GameObject.Find("Interface").GetComponent<UIPanelManager>();
		}

		m_cameraController = Camera.mainCamera.GetComponent<TopDownCameraController>();
		raiseOnLoadEvent();
	}

	protected override void OnWelcome(bool reset = false)
	{
		// The base always gets reset true, whatever was passed, and the welcome state is then
		// skipped straight to DRIVING.
		base.OnWelcome(true);
		hideEditorStuff(true);
		m_goLoadingPublishing.SetActive(false);
		SetState(EGameState.DRIVING, true, true);
	}

	protected override void OnDrivingStart()
	{
		base.OnDrivingStart();
		m_goLoadingPublishing.SetActive(false);
	}

	protected override void OnGameOver()
	{
		base.OnGameOver();

		// Preselects the third radio button; uploadTrack casts the selected index to EditFlags, so
		// this means (EditFlags)2.
		if (m_arrEditRads != null && m_arrEditRads.Length >= 3)
		{
			m_arrEditRads[2].Value = true;
		}

		// Prefills the name field with the test-drive name; uploadTrack reads the name from the
		// field, so the player can still change it.
		m_tfName.Text = m_publishedLevel.Name;
	}

	public void StartTestDrive(string name, int laps)
	{
		// A track needs a start tile and at least one checkpoint.
		if (SPTileStart.StartTile == null || SPTileCheckpoint.CheckpointTiles == null || SPTileCheckpoint.CheckpointTiles.Count < 1)
		{
			ShowIncompleteTrackMB();
			return;
		}

		// A checkpoint whose CP_INDEX setting is still -1 has no place in the order yet.
		if (SPTileCheckpoint.CheckpointTiles.Any(cp => cp.GetSetting<int>(EEditorSettings.CP_INDEX) == -1))
		{
			ShowIncompleteTrackCPMB();
			return;
		}

		m_checkpointConnectorMode.EndEditMode();

		m_publishedLevel = new LevelData();
		m_publishedLevel.Name = name;
		m_publishedLevel.Laps = laps;
		m_publishedLevel.Location = ELevelLocation.EDITOR;
		// Version 2 also picks the hashing mode below, since Version >= 2 passes true to GetHash.
		m_publishedLevel.Version = 2;
		m_publishedLevel.Id = 0;
		m_publishedLevel.Author = IdentityHandler.PlayerId;
		m_publishedLevel.AuthorName = IdentityHandler.PlayerName;
		m_publishedLevel.Checkpoints = SPTileCheckpoint.CheckpointTiles.Count;
		Level.Instance.SaveLevel("publish", "/temp");

		// Same location SaveLevel was told to write to, read back so only the zip's "level" entry
		// is hashed.
		string filePath = Config.LEVEL_PATH + "/temp/publish.bytes";
		m_publishedLevel.FilePath = filePath;

		byte[] rawLevel = File.ReadAllBytes(filePath);

		byte[] level = Tools.ReadFromZip(rawLevel, "level");

		string levelHash = Tools.GetHash(level, m_publishedLevel.Version >= 2);

		Debug.Log("Upload hash: " + levelHash);

		m_publishedLevel.Hash = levelHash;

		var previewTexture = new Texture2D(256, 256);
		// Texture2D.LoadImage resizes the 256x256 texture to the rendered image.
		previewTexture.LoadImage(Level.Instance.RenderThumbnail(-1, -1, 40f));
		m_publishedLevel.SetPreview(previewTexture);

		Level.LevelData = m_publishedLevel;

		// Must be saved before the camera switches to the driving size.
		m_ortoSize = Camera.mainCamera.orthographicSize;
		SwitchDriveInterface(true);
		Camera.mainCamera.orthographicSize = Config.CAMERA_ORTOGRAPHIC_SIZE;
		// stop the UI Music player
		var music = FindObjectOfType(typeof(UISongController)) as UISongController;
		music.GetComponent<UIPanelManager>().DismissImmediate();

		m_goLoadingPublishing.SetActive(false);

		SetState(EGameState.WELCOME, true, true);

		RealCarMovementController.Instance.CameraController.Center();
	}

	public void EndTestDrive()
	{
		// Stops coroutines and clears the game state before tiles are put back.
		StopAllCoroutines();
		SetState(EGameState.NONE, false, false);
		hideEditorStuff(false);
		// Reset tiles once again in case anything is missed during resetting from editor
		Tile.ResetDeletedTiles();
		Time.timeScale = 1f;
		// 1/30 s, that is 30 physics steps per second.
		Time.fixedDeltaTime = 0.033333335f;
		SwitchDriveInterface(false);
		Camera.mainCamera.orthographicSize = m_ortoSize;
		// Frees the preview texture before the level data is dropped.
		m_publishedLevel.DumpPreview();
		m_publishedLevel = null;
		RealCarMovementController.Instance.FXController.StopAllFX();
		// Destroy all FX Objects now
		FindObjectsOfType(typeof(FXVolcanoFireball)).ToList().ForEach(fx => ((FXVolcanoFireball)fx).RemoveThis());
		ResetCar(0f);

		if (SoundSystem.Instance != null)
			SoundSystem.Instance.Mute(false);

		m_checkpointConnectorMode.EndEditMode();
	}

	public void Publish()
	{
		// An empty name silently cancels; uploadTrack checks again because the field can change
		// while the box is open.
		if (string.IsNullOrEmpty(m_tfName.Text))
		{
			return;
		}

		ShowPublishInfoMB();
	}

	private void uploadTrack()
	{
		if (string.IsNullOrEmpty(m_tfName.Text))
		{
			return;
		}

		m_goLoadingPublishing.SetActive(true);
		// Tiles are reset before the track file is read for upload.
		Tile.ResetDeletedTiles();

		string name = m_tfName.Text;
		int laps = m_publishedLevel.Laps;
		int checkpoints = SPTileCheckpoint.CheckpointTiles.Count;
		string filePath = m_publishedLevel.FilePath;
		string hash = m_publishedLevel.Hash;

		// Puts the last ghost recording into the temp zip as "gold.ghost". The file is then read
		// again so the upload includes it. The hash was computed earlier from the "level" entry
		// only, so the ghost does not change it.
		Tools.OverwriteInZip(filePath, "gold.ghost", GhostController.LastGhostData);

		byte[] levelData = File.ReadAllBytes(filePath);

		// FRIENDS is used only when there are no radio buttons. Otherwise the flag is the index of
		// the first selected button, e.g. the third button gives (EditFlags)2.
		EditFlags flags = EditFlags.FRIENDS;
		if (m_arrEditRads != null && m_arrEditRads.Length > 0)
		{
			flags = (EditFlags) m_arrEditRads.ToList().FindIndex(btn => btn.Value);
		}

		// The last lap time and a hashed Base64 form of the ghost go with the track; the callbacks
		// hide the loading overlay.
		MapRequests.UploadTrack(laps, checkpoints, name, levelData, hash, GhostController.LastTime, Tools.GetHashedBase64(GhostController.LastGhostData), flags, PublishDone, publishFailed);
	}

	/// <summary>
	/// The returned id is not used.
	/// </summary>
	private void PublishDone(string strId)
	{
		m_goLoadingPublishing.SetActive(false);
		PublishFinishedMB();

		Statistics.IncreaseSubmittedCount();
	}

	private void publishFailed(string error)
	{
		m_goLoadingPublishing.SetActive(false);
		// Any other error is shown as the server being out of reach.
		if (error == "ERROR_ALREADY_SUBMITTED")
		{
			PublishErrorMB();
		}
		else
		{
			UIMessageBox.ShowMessage("GENERAL_MESSAGE_SERVER_ERROR", "EDITOR_MESSAGE_PUBLISH_ERR_SIDE_HEADER", "GENERAL_BTN_OK", new System.Action(() => { }), true);
		}
	}
}
