/*
 * Round-trips a level through the editor's file format without the player. The constructor points
 * the data path at a temporary folder and creates the main camera and plane that Level is given.
 * saveLevel builds a 4x4 level, saves it and destroys it, and load reopens it by stepping Runtime
 * until the load callback answers. One test checks that tiles, settings and the background colour
 * survive the round trip; the other damages the stored level entry and expects the load to fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The editor's level file, written by Level.SaveLevel and read back as the editor loads it.</summary>
[Collection("Game")]
public class LevelFileTests : IDisposable
{
	private GameObject m_plane;
	/// <summary>
	/// A fresh temporary folder for each test instance, handed to the game through GAME_DATA_PATH.
	/// </summary>
	private string m_dir = Directory.CreateTempSubdirectory("game").FullName;

	public LevelFileTests()
	{
		Runtime.Reset();
		// Set after Runtime.Reset and before any level code reads the path.
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", m_dir);
		GameObject cam = new GameObject("Main Camera");
		// Camera.mainCamera finds the camera by the MainCamera tag; saving and the asserts read
		// the background colour through it.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		m_plane = new GameObject("Plane");
		m_plane.AddComponent<MeshRenderer>();
	}

	/// <summary>Config.LEVEL_PATH keeps the data folder of the first test that used it, so that one goes too.</summary>
	public void Dispose()
	{
		// LEVEL_PATH lies inside a data folder, so its parent is that folder. Only paths under the
		// system temp folder are deleted.
		string first = Path.GetDirectoryName(Config.LEVEL_PATH);
		foreach (string dir in new[] { m_dir, first })
			if (dir.StartsWith(Path.GetTempPath()) && Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	/// <summary>
	/// Builds a settings map from key, value pairs. A repeated key keeps its last value, and an odd
	/// count throws on kv[i + 1].
	/// </summary>
	private static Dictionary<EEditorSettings, object> settings(params object[] kv)
	{
		Dictionary<EEditorSettings, object> d = new Dictionary<EEditorSettings, object>();
		for (int i = 0; i < kv.Length; i += 2)
			d[(EEditorSettings)kv[i]] = kv[i + 1];
		return d;
	}

	/// <summary>Saves a 4x4 level with tiles on all four layers under a fresh name (not all ASCII) and returns the editor's LevelData of it.</summary>
	private LevelData saveLevel()
	{
		Level.CreateNew(4, 4, m_plane);
		// Set before saving, so the file carries the colour the tests compare after loading.
		Camera.mainCamera.backgroundColor = new Color32(10, 20, 30, 255);
		Level lv = Level.Instance;
		Assert.True(lv.SetTile((int)Level.ELayer.TERRAIN, 0, 0, new TRTileRect(settings(EEditorSettings.COLOR, (Color)new Color32(200, 100, 50, 255)))));
		Assert.True(lv.SetTile((int)Level.ELayer.DOODAD, 3, 3, new DDTileTree(settings(EEditorSettings.COLOR, Color.green))));
		Assert.True(lv.SetTile((int)Level.ELayer.STREET, 1, 1, new STTileStraight(settings(EEditorSettings.ROTATION, ERotation.RIGHT))));
		Assert.True(lv.SetTile((int)Level.ELayer.STREET, 1, 2, new STTileStraight(settings(EEditorSettings.ROTATION, ERotation.TOP))));
		// The checkpoint sits on the street turned RIGHT. Only INT_FIELD is given here, yet the
		// test expects it to load with that rotation.
		Assert.True(lv.SetTile((int)Level.ELayer.SPECIAL, 1, 1, new SPTileCheckpoint(settings(EEditorSettings.INT_FIELD, 3))));
		Assert.True(lv.SetTile((int)Level.ELayer.SPECIAL, 1, 2, new SPTileText(settings(EEditorSettings.TEXT, "Hello", EEditorSettings.COLOR, Color.gray))));
		string name = "Straße" + Guid.NewGuid().ToString("N");
		// Destroying the level after saving means load starts with no level open; Single must find
		// the new name exactly once.
		lv.SaveLevel(name);
		lv.Destroy();
		return LevelDataManager.GetLevelData(ELevelLocation.EDITOR, true).Single(d => d.Name == name);
	}

	private bool load(LevelData dat)
	{
		bool? result = null;
		// The load reports through a callback. Runtime is stepped up to 100 times until it
		// answers, and a load that never answers fails the NotNull.
		Level.LoadLevel(dat, m_plane, ok => result = ok);
		for (int i = 0; i < 100 && result == null; i++)
			Runtime.Step();
		Assert.NotNull(result);
		return result.Value;
	}

	[Fact]
	public void SavedLevelLoadsWithTilesSettingsAndBackground()
	{
		LevelData dat = saveLevel();
		Assert.EndsWith("/levels/editor/" + dat.Name + ".bytes", dat.FilePath);
		Assert.NotNull(Tools.ReadFromZip(dat.FilePath, "thumb.png"));
		// Reset to white, so only the load can bring back 10, 20, 30.
		Camera.mainCamera.backgroundColor = Color.white;

		Assert.True(load(dat));
		Level lv = Level.Instance;
		Assert.Equal(4, lv.GridWidth);
		Assert.Equal(new Color32(10, 20, 30, 255), (Color32)Camera.mainCamera.backgroundColor);
		Assert.Equal(new Color32(200, 100, 50, 255), (Color32)lv.GetTile((int)Level.ELayer.TERRAIN, 0, 0).GetSetting<Color>(EEditorSettings.COLOR));
		Assert.IsType<DDTileTree>(lv.GetTile((int)Level.ELayer.DOODAD, 3, 3));
		Assert.Equal(ERotation.RIGHT, lv.GetTile((int)Level.ELayer.STREET, 1, 1).GetSetting<ERotation>(EEditorSettings.ROTATION));
		Tile cp = lv.GetTile((int)Level.ELayer.SPECIAL, 1, 1);
		Assert.IsType<SPTileCheckpoint>(cp);
		Assert.Equal(3, cp.GetSetting<int>(EEditorSettings.INT_FIELD));
		Assert.Equal(ERotation.RIGHT, cp.GetSetting<ERotation>(EEditorSettings.ROTATION));
		Assert.Equal("Hello", lv.GetTile((int)Level.ELayer.SPECIAL, 1, 2).GetSetting<string>(EEditorSettings.TEXT));
		Assert.Equal((Color32)Color.gray, (Color32)lv.GetTile((int)Level.ELayer.SPECIAL, 1, 2).GetSetting<Color>(EEditorSettings.COLOR));
		Assert.Null(lv.GetTile((int)Level.ELayer.SPECIAL, 0, 0));
		// CheckpointTiles holds only the loaded checkpoint.
		Assert.Equal(new[] { cp }, SPTileCheckpoint.CheckpointTiles);

		// Loaded again over the open level, a listener hears of the finished load.
		int finished = 0;
		Action onFinished = () => finished++;
		Level.OnLevelLoadFinished += onFinished;
		Assert.True(load(dat));
		Level.OnLevelLoadFinished -= onFinished;
		Assert.Equal(1, finished);
	}

	[Fact]
	public void LevelWithDamagedHashTrailerIsRejected()
	{
		LevelData dat = saveLevel();
		byte[] level = Tools.ReadFromZip(dat.FilePath, "level");
		// Flips every bit of the level entry's last byte; the load must then report false.
		level[level.Length - 1] ^= 0xFF;
		Tools.OverwriteInZip(dat.FilePath, "level", level);

		Assert.False(load(dat));
	}
}
