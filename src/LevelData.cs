/*
 * Holds the metadata for one level file plus a thumbnail that is loaded lazily. The info-file
 * constructor parses string fields with TryParse, defaults a missing version to 2, then hashes the
 * zip's "level" entry again and throws IOException on a mismatch or a missing info record. Ranking
 * goes through SaveGame for Id -1, and Unlocked goes through SaveGame for LOCAL levels.
 */
using System;
using UnityEngine;
using System.IO;
using System.Globalization;


public class LevelData {

	public int Id;
	public float Rating;
	public int RatingCount;
	public int Playcount;
	private ELevelRanking ranking;
	public int Laps;
	public int Author;
	public string AuthorName;
	public double AuthorTime;
	public EditFlags EditFlag;
	public int Checkpoints;
	public string FilePath = string.Empty;
	public DateTime UploadTime;
	public string Name = "MyLevel";
	public string Hash;
	public int Version;
	public double MyTime;
	public DateTime LastPlayed;
	public ELevelLocation Location;
	private Texture2D m_preview;
	
	/// <summary>
	/// Version 2 matches the version DoSave writes.
	/// </summary>
	public LevelData() {
		Version = 2;
	}

	public LevelData(byte[] infoData, string path, ELevelLocation loc) {
		
		// Get the info file first
		LevelInfo info = Tools.GetInfoFile(ref infoData);
		
		if (info == null) {
			Debug.LogWarning("Wrong or nolevel info for a level in " + loc);
			throw new IOException();
		}
		
		// A failed TryParse leaves the field at 0, so a missing Id reads as 0.
		int.TryParse(info.Id, out Id);
		Name = info.Name;
		int.TryParse(info.Author, out Author);
		AuthorName = info.AuthorName;
		int editFlag;
		int.TryParse(info.EditFlag, out editFlag);
		EditFlag = (EditFlags)editFlag;
		int.TryParse(info.Laps, out Laps);
		int.TryParse(info.Checkpoints, out Checkpoints);
		int.TryParse(info.Version, out Version);
		if(Version == 0) Version = 2; // First released version doesn't include version!
		FilePath = path;
		Location = loc;
		double.TryParse(info.AuthorTime, NumberStyles.Float, CultureInfo.InvariantCulture, out AuthorTime);
		
		// Check hash with level content for integrity
		byte[] data = Tools.ReadFromZip(path, "level");
		// Version must already be parsed, because it picks the hashing mode, just as in
		// SaveTemporaryLevel.
		Hash = Tools.GetHash(data, Version >= 2);
		if (Hash != info.Hash) {
			Debug.LogWarning("Wrong level info for " + Name + ": " + Hash + " vs. " + info.Hash);
			throw new IOException();
		}
		
		// Uses the same format DoSave writes; if parsing fails, UploadTime becomes
		// default(DateTime).
		DateTime.TryParseExact(info.UploadTime,
							   "yyyy-MM-dd HH:mm:ss",
							   CultureInfo.InvariantCulture,
							   DateTimeStyles.AssumeUniversal,
							   out UploadTime);
	}

	// ------------------------------------------------------------------------
	// Properties

	public ELevelRanking Ranking {
		// For Id -1 the save game is the source; the setter stores only values at or above the
		// saved rank, so the saved rank never drops.
		get {
			if (Id == -1)
				ranking = SaveGame.Instance.GetTrackRanking(Name);
			return ranking;
		}
		set {
			if (Id == -1) {
				ELevelRanking savedRank = SaveGame.Instance.GetTrackRanking(Name);
				if (value >= savedRank) {
					SaveGame.Instance.TrackRankAchieved(Name, value);
				}
			}
			ranking = value;
		}
	}

	/// <summary>
	/// Levels that are not LOCAL always read as unlocked, and the setter ignores them.
	/// </summary>
	public bool Unlocked {
		get {
			if (Location == ELevelLocation.LOCAL) {
				return SaveGame.Instance.GetTrackUnlocked(Name);
			} else return true;
		}
		set {
			if (Location == ELevelLocation.LOCAL) {
				SaveGame.Instance.UnlockTrack(Name, value);
			}
		}
	}

	/// <summary>
	/// Decodes "thumb.png" once. If decoding fails the texture is kept anyway; if an exception is
	/// thrown it is set to null, so the next read tries again.
	/// </summary>
	public Texture2D Preview {
		get {
			if (m_preview == null) {
				try {
					m_preview = new Texture2D(256, 256);
					byte[] bytes = File.ReadAllBytes(FilePath);
					if (!m_preview.LoadImage(Tools.ReadFromZip(bytes, "thumb.png"))) {
						Debug.LogWarning("Couldn't load thumbnail from " + Path.GetFileNameWithoutExtension(FilePath));
					}
				} catch (Exception e) {
					Debug.LogWarning("Couldn't load thumbnail from " + Path.GetFileNameWithoutExtension(FilePath) + ", Err: " + e);
					m_preview = null;
				}
			}
			return m_preview;
		}
	}

	public void SetPreview(Texture2D tx) { m_preview = tx; }

	/// <summary>
	/// Dropping the cache makes the next Preview read the file again.
	/// </summary>
	public void DumpPreview() {
		if (m_preview != null) {
			m_preview = null;
		}
	}

	/// <summary>
	/// Returns the file's creation time in UTC ticks.
	/// </summary>
	public long GetCreationDate() {
		return File.GetCreationTimeUtc(FilePath).Ticks;
	}
}
