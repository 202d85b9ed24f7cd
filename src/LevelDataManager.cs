using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class LevelDataManager {

	// dictionary describing how to order SGL files
	private static Dictionary<string, int> dictOfficialOrder = new Dictionary<string, int> {
		{"First Glimpse", 1},
		{"Changing Season", 2},
		{"L'hiver", 10},
		{"Fire and Ice", 11},
		{"Paradise Islands", 9},
		{"Lawn-mower", 8},
		{"Nightly Park", 7},
		{"PinkPassion", 13},
		{"Pirouette", 14},
		{"Roulette", 18},
		{"Magneto", 15},
		{"Spaceship", 19},
		{"TheBeach", 12},
		{"Poisonous Trap", 17},
		{"BitShifter", 16},
		{"Summer", 0},
		{"Cargo", 3},
		{"Urlaub", 4},
		{"At the pool", 5},
		{"Domingo", 6},
	};

	/// <summary>
	/// Runs once on first use of the class, so old or excess cache files are removed before any
	/// track list is built.
	/// </summary>
	static LevelDataManager() {
		TryFreeCache();
	}

	private static bool officialSelected = false;
	/// <summary>
	/// Determines if the selected track is an official track.
	/// </summary>
	/// <value><c>true</c> if official selected; otherwise, <c>false</c>.</value>
	public static bool OfficialSelected {
		get {
			return selectedLevelData != null && selectedLevelData.Location == ELevelLocation.OFFICIAL;
		}
	}

	private static LevelData selectedLevelData = null;
	/// <summary>
	/// Gets or sets the selected level data.
	/// </summary>
	/// <value>The selected level data.</value>
	public static LevelData SelectedLevelData {
		// Lookup order: official track by saved name when the saved id is -1, then any
		// non-official track by id, then the first official track.
		get {
			if (selectedLevelData == null) {
				// get selected level id
				int selectedLevelId = SaveGame.Instance.MiscData.SelectedLevelId;

				// if we have an official level, we can recognize it by its name
				if (selectedLevelId == -1) {
					var officialTracks = GetLevelData(ELevelLocation.OFFICIAL);

					if (officialTracks != null)
						selectedLevelData = officialTracks.FirstOrDefault(ldat => ldat.Name == SaveGame.Instance.MiscData.SelectedLevelName);
				}

				if (selectedLevelData == null) {
					selectedLevelData = GetTrackOfAnyType(selectedLevelId);
				}

				if (selectedLevelData == null) {
					selectedLevelData = (GetLevelData(ELevelLocation.OFFICIAL)).FirstOrDefault();
				}
			}

			return selectedLevelData;
		}
		set {
			selectedLevelData = value;

			if (selectedLevelData != null) {
				// Editor tracks are never written to the save game, so a restart falls back to the
				// last non-editor selection.
				if (selectedLevelData.Location != ELevelLocation.EDITOR) {
					SaveGame.Instance.MiscData.SelectedLevelId = selectedLevelData.Id;
					SaveGame.Instance.MiscData.SelectedLevelName = selectedLevelData.Name;
				}

			}
		}
	}

	private static Dictionary<ELevelLocation, LevelData[]> dictLevelData;

	/// <summary>
	/// Gets the level data.
	/// </summary>
	/// <returns>The level data.</returns>
	/// <param name="type">The location of the level data.</param>
	/// <param name="reload">If set to <c>true</c> reload.</param>
	public static LevelData[] GetLevelData(ELevelLocation type, bool reload = false) {
		if (dictLevelData == null)
			dictLevelData = new Dictionary<ELevelLocation, LevelData[]>();

		// An empty cached list is reloaded on every call, so a location with no tracks hits the
		// disk each time.
		if (!dictLevelData.ContainsKey(type) || dictLevelData[type].Count() == 0 || reload)
			dictLevelData[type] = LoadLevelData(type);

		LevelData[] levs;

		if (dictLevelData.TryGetValue(type, out levs)) {
			return levs;
		}

		return null;
	}

	/// <summary>
	/// Gets the track.
	/// </summary>
	/// <returns>The track.</returns>
	/// <param name="type">The location of the level data.</param>
	/// <param name="id">Level id.</param>
	public static LevelData GetTrack(ELevelLocation type, int id) {
		LevelData[] ldats = GetLevelData(type);

		if (ldats == null)
			return null;

		return ldats.FirstOrDefault(ld => ld.Id == id);
	}

	/// <summary>
	/// Gets the track of any type.
	/// </summary>
	/// <returns>The track of any type.</returns>
	/// <param name="id">Level id.</param>
	public static LevelData GetTrackOfAnyType(int id) {
		// Official tracks are skipped because they all share id -1 and are found by name instead.
		ELevelLocation[] locs = System.Enum.GetValues(typeof(ELevelLocation)) as ELevelLocation[];

		foreach (ELevelLocation loc in locs) {
			// skip official level type
			if (loc == ELevelLocation.OFFICIAL) continue;
			LevelData ldat = GetTrack(loc, id);

			if (ldat != null) {
				return ldat;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets the tracks of any type.
	/// </summary>
	/// <returns>The tracks of any type.</returns>
	/// <param name="ids">Level ids.</param>
	public static LevelData[] GetTracksOfAnyType(int[] ids) {
		LevelData[] ldats = new LevelData[ids.Length];

		for (int i = 0; i < ids.Length; i++) {
			ldats[i] = GetTrackOfAnyType(ids[i]);
		}

		return ldats;
	}

	private static LevelData[] GetOfficialLevelData() {
		var officialLevels = new List<LevelData>();

		UnityEngine.Object[] textAssets = Resources.LoadAll("Official", typeof(TextAsset));

		if (!Directory.Exists(Config.LEVEL_PATH + "/official")) {
			Directory.CreateDirectory(Config.LEVEL_PATH + "/official");
		}

		for (int i = 0; i < textAssets.Length; i++) {
			try {
				TextAsset mapFile = (TextAsset)textAssets[i];

				string path = Config.LEVEL_PATH + "/official/" + mapFile.name + ".bytes";

				// The saved ghost is read before the bundled file overwrites the track zip, then
				// written back, so replays survive the refresh.
				var ghostData = Tools.ReadFromZip(path, "my.ghost");

				// we overwrite the official mapfile every time
				if (File.Exists(path)) {
					File.Delete(path);
				}

				if (!File.Exists(path) && !Tools.ByteArrayToFile(path, mapFile.bytes)) {
					Debug.Log("Coudn't extract official levels");
				}

				if (ghostData != null) {
					Tools.OverwriteInZip(path, "my.ghost", ghostData);
				}

				var dat = new LevelData(Tools.ReadFromZip(path, "info"), path, ELevelLocation.OFFICIAL);

				// keep only tracks listed in the official order
				if (dictOfficialOrder.ContainsKey(dat.Name)) {
					officialLevels.Add(dat);
				}
			} catch (Exception e) {
				Debug.LogWarning("Err while loading level! " + e);
			}
		}

		// order the list by official order
		officialLevels = officialLevels.OrderBy(ldat => (dictOfficialOrder.ContainsKey(ldat.Name)) ? dictOfficialOrder[ldat.Name] : 0).ToList();

		// unlock first track
		officialLevels[0].Unlocked = true;

		// return array
		return officialLevels.ToArray();
	}

	private static LevelData[] LoadLevelData(ELevelLocation type) {
		var levelsList = new List<LevelData>();

		string path = Config.LEVEL_PATH;

		switch (type) {
			case ELevelLocation.OFFICIAL:
				return GetOfficialLevelData();

			case ELevelLocation.EDITOR:
				path += "/editor";
				break;

			case ELevelLocation.CACHE:
				path += "/cache";
				break;

			default:
				return new LevelData[0];
		}

		// make sure that relevant directory exists
		if (!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		}

		// Cache files are GUID names without an extension, so every file is matched there; other
		// locations need ".bytes".
		string[] pathFiles = Directory.GetFiles(path, "*" + (type == ELevelLocation.CACHE ? string.Empty : ".bytes"), SearchOption.AllDirectories);

		for (int i = 0; i < pathFiles.Length; i++) {
			try {
				levelsList.Add(new LevelData(Tools.ReadFromZip(pathFiles[i], "info"), pathFiles[i], type));
			} catch {
				Debug.LogWarning("Couldn't load level data...");
			}
		}

		return levelsList.ToArray();
	}

	public static void ResetLevelData(ELevelLocation type) {
		if (dictLevelData != null)
			dictLevelData.Remove(type);
	}

	public static void ResetLevelData() {
		if (dictLevelData != null)
			dictLevelData.Clear();
	}

	public static void ClearTextures() {
		if (dictLevelData == null) return;

		// dump level data preview textures
		foreach (LevelData[] ldats in dictLevelData.Values) {
			foreach (LevelData ld in ldats) {
				ld.DumpPreview();
			}
		}
		// clear unused preview textures
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Caches the multiplayer tracks.
	/// </summary>
	/// <param name="tracks">Tracks.</param>
	public static void CacheTracks(byte[][][] tracks) {

		// make sure that cache directory exists
		if (!Directory.Exists(Config.LEVEL_PATH + "/cache"))
			Directory.CreateDirectory(Config.LEVEL_PATH + "/cache");

		DirectoryInfo di = new DirectoryInfo(Config.LEVEL_PATH + "/cache");

		// Each entry is [zip bytes, info, ghost]; the first element is written as the file and the
		// others are placed into that zip.
		foreach (byte[][] track in tracks) {
			var rnd = System.Guid.NewGuid().ToString().Replace("-", string.Empty);
			var path = di.FullName + "/" + rnd;

			// write minimap
			Tools.ByteArrayToFile(path, track[0]);
			// write info
			Tools.OverwriteInZip(path, "info", track[1]);
			// write ghost
			if (track[2] != null)
				Tools.OverwriteInZip(path, "my.ghost", track[2]);
		}

		// Reloads the cache list so the new tracks show up at once.
		GetLevelData(ELevelLocation.CACHE, true);
	}

	/// <summary>
	/// Frees the cache if necessary.
	/// </summary>
	public static void TryFreeCache() {
		// make sure that cache directory exists
		if (!Directory.Exists(Config.LEVEL_PATH + "/cache"))
			Directory.CreateDirectory(Config.LEVEL_PATH + "/cache");

		DirectoryInfo di = new DirectoryInfo(Config.LEVEL_PATH + "/cache");

		// delete files older than 15 days
		int iFiles = 0;
		// Files created more than 15 days ago go; ones that cannot be deleted are skipped and not
		// counted.
		di.GetFiles().Where(fi => fi.CreationTimeUtc.AddDays(15d).CompareTo(DateTime.UtcNow) < 0).ToList().ForEach(fi => {
			try {
				fi.Delete();
				iFiles++;
			} catch {
			}
		});
		Debug.Log("Deleted " + iFiles + " old cache files.");

		// cache limit: 20 MB
		long limit = 20000000;
		// get current cache size
		long cacheSize = CalculateFolderSize(Config.LEVEL_PATH + "/cache");
		// diff
		long diff = limit - cacheSize;

		if (diff > 0) {
			// Integer division, so 999,999 spare bytes logs "0 MB".
			Debug.Log((diff / 1000000) + " MB cache space remaining.");
			// if there's still some space left, do nothing
			return;
		}

		// free some space if the cache size is above limit

		// how much space we freed
		long iFreed = 0;

		// array of files ordered by creation date from oldest to latest
		FileInfo[] fis = di.GetFiles().OrderBy(fi => fi.CreationTimeUtc).ToArray();

		foreach (FileInfo fi in fis) {
			// if we freed enough space
			if (limit - cacheSize > 0) {
				break;
			}

			if (fi == null) continue;

			long size = fi.Length;

			try {
				fi.Delete();
				cacheSize -= size;
				iFreed += size;
			} catch {
			}
		}
		Debug.Log("Cache cleared! Freed " + iFreed / 1000000 + " MB.");
	}

	/// <summary>
	/// Calculates the size of the folder and subfolders.
	/// </summary>
	/// <returns>The folder size.</returns>
	/// <param name="folder">Folder.</param>
	private static long CalculateFolderSize(string folder) {

		long folderSize = 0;
		try {
			//Checks if the path is valid or not
			if (!Directory.Exists(folder))
				return folderSize;
			else {
				try {
					foreach (string file in Directory.GetFiles(folder)) {
						if (File.Exists(file)) {
							folderSize += new FileInfo(file).Length;
						}
					}

					foreach (string dir in Directory.GetDirectories(folder))
						folderSize += CalculateFolderSize(dir);
				} catch {
					return folderSize;
				}
			}
		} catch {
			return folderSize;
		}
		return folderSize;
	}

	/// <summary>
	/// Completely clears the cache.
	/// </summary>
	public static void ClearCache() {
		DirectoryInfo di = new DirectoryInfo(Config.LEVEL_PATH + "/cache");

		foreach (FileInfo file in di.GetFiles()) {
			file.Delete();
		}

		foreach (DirectoryInfo subDir in di.GetDirectories()) {
			subDir.Delete(true);
		}

		// Drops the cached list so the next request rescans the emptied folder.
		ResetLevelData(ELevelLocation.CACHE);
	}
}
