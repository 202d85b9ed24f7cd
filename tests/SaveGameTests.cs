/*
 * Checks that the save game written by SaveToFile loads back with LoadLocalFile, and what happens
 * when the file is damaged or locked. The constructor gives each test its own data folder and
 * writes a known save; Dispose deletes the folder afterwards.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The save game (progress, unlocks, ranks, achievements, misc data) written by SaveToFile and read back by LoadLocalFile.</summary>
[Collection("Game")]
public class SaveGameTests : IDisposable
{
	private string m_dir = Directory.CreateTempSubdirectory("game").FullName;
	private SaveGame m_save;

	public SaveGameTests()
	{
		Runtime.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", m_dir);
		// Offline (no player name): the save is local.derp. It starts empty, since a first start without
		// any file migrates PlayerPrefs, which needs the official tracks in Resources.
		File.WriteAllBytes(Application.persistentDataPath + "/local.derp", new byte[0]);
		m_save = SaveGame.Instance;
		m_save.LoadLocalFile();
		// Car 3 is unlocked and driven twice, First Glimpse gets gold, Summer is unlocked without
		// a rank, and an achievement is set to 40; each test checks against these values.
		m_save.UnlockCar(3, true);
		m_save.CarDriven(3);
		m_save.CarDriven(3);
		m_save.TrackRankAchieved("First Glimpse", ELevelRanking.GOLD);
		m_save.UnlockTrack("Summer", true);
		m_save.AchievementProgressAbsolute("ACHIEVEMENT_ID5", 40f);
		m_save.MiscData.SelectedCarName = "Bolt";
		m_save.MiscData.TimePlayed = 12.5f;
		m_save.MiscData.Exploded = 2;
		Assert.True(m_save.SaveToFile());
	}

	public void Dispose() { Directory.Delete(m_dir, true); }

	[Fact]
	public void SavedGameLoadsBack()
	{
		// Unchanged data is not written again.
		Assert.False(m_save.SaveToFile());
		m_save.LoadLocalFile();
		Assert.True(m_save.GetCarUnlocked(3));
		Assert.False(m_save.GetCarUnlocked(4));
		Assert.Equal(2, m_save.GetCarDriveCount(3));
		Assert.Equal(ELevelRanking.GOLD, m_save.GetTrackRanking("First Glimpse"));
		Assert.True(m_save.GetTrackUnlocked("Summer"));
		Assert.Equal(ELevelRanking.NONE, m_save.GetTrackRanking("Summer"));
		Assert.False(m_save.GetTrackUnlocked("Cargo"));
		Assert.Equal(40, m_save.GetAchievementProgress("ACHIEVEMENT_ID5"));
		Assert.Equal("Bolt", m_save.MiscData.SelectedCarName);
		Assert.Equal(12.5f, m_save.MiscData.TimePlayed);
		Assert.Equal(2, m_save.MiscData.Exploded);
		// The selected level name is First Glimpse even though only its rank was set.
		Assert.Equal("First Glimpse", m_save.MiscData.SelectedLevelName);
	}

	[Fact]
	public void DamagedSaveFileLoadsEmpty()
	{
		string path = Application.persistentDataPath + "/local.derp";
		byte[] bytes = File.ReadAllBytes(path);
		// Cutting off the last byte makes the file unreadable, so everything loads as defaults,
		// including the car Rusty Rod.
		File.WriteAllBytes(path, bytes[..^1]);
		m_save.LoadLocalFile();
		Assert.False(m_save.GetCarUnlocked(3));
		Assert.Equal(ELevelRanking.NONE, m_save.GetTrackRanking("First Glimpse"));
		Assert.Equal("Rusty Rod", m_save.MiscData.SelectedCarName);
	}

	[Fact]
	public void SaveFileThatCannotBeReadIsNotOverwritten()
	{
		string path = Application.persistentDataPath + "/local.derp";
		// FileShare.None makes the load fail while the stream is open.
		using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			m_save.LoadLocalFile();
		Assert.False(m_save.GetCarUnlocked(3));
		// After a failed load nothing is saved, so the original file is kept and loads fully
		// afterwards.
		Assert.False(m_save.SaveToFile());
		m_save.LoadLocalFile();
		Assert.True(m_save.GetCarUnlocked(3));
	}
}
