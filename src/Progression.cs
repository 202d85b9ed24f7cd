using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

// holds implementation of the achievement system (the enum, each achiev description etc.)

public class Progression {

	// this class is galvomex's equivalent to Google Play's Achievement interface
	public class AchievementGalvomex {

		public string ID { get; private set; }
		public string Name {
			get {
				return Localization.GetLocalizationItem(ID).Text;
			}
		}
		public string Description {
			get {
				return Localization.GetLocalizationItem(ID).Tooltip;
			}
		}
		public bool Hidden { get; private set; }

		private double m_dPercentComplete;

		/// <summary>
		/// Clamped to 0..100 on every write.
		/// </summary>
		public double PercentComplete {
			get { return m_dPercentComplete; }
			set {
				if (value > 100)
					m_dPercentComplete = 100;
				else if (value < 0)
					m_dPercentComplete = 0;
				else
					m_dPercentComplete = value;
			}
		}

		private bool m_bCompleted = false;

		public bool Completed {
			get { return m_bCompleted; }
			// Setting true unlocks rewards, shows the alert only on the first change, and
			// refreshes the all-achievements progress.
			private set {
				string unlockDescription = string.Empty;
				// Set before the checks below, so they count this achievement as completed.
				bool wasCompleted = m_bCompleted;
				m_bCompleted = value;

				// unlocks anything related to the achievement
				if (value)
					unlockDescription = checkForUnlocks();

				// display an alert if just got the achievement
				if (!wasCompleted && value) {

					UIAchievementDisplay display = (UIAchievementDisplay)UnityEngine.Object.FindObjectOfType(typeof(UIAchievementDisplay));

					if (display != null)
						display.Show(this, unlockDescription);
				}

				// update progress to max just in case
				if (value) {
					SaveGame.Instance.AchievementProgressAbsolute(ID, 100.0f);
				}

				// if all achievements, but the all obtained one are complete, unlock the all obtained one ofc!
				if (value && ID != "ACHIEVEMENT_ID19") {
					// The divisor excludes ID19 itself; with 19 achievements, 18 others completed
					// gives 100.
					ReportAchievementProgressAbsolute("ACHIEVEMENT_ID19", 100.0f * (m_liAchievements.Count(ach => ach.Completed)) / (m_liAchievements.Count - 1));
				}
			}
		}

		public Texture2D LockedGraphic {
			get {
				if (Hidden)
					return Resources.Load("Achievements/Hidden") as Texture2D;

				// IDs must have the form "ACHIEVEMENT_IDn"; the part after the underscore picks
				// the image.
				string file = ID.Split('_')[1];

				return Resources.Load("Achievements/Unlocked/" + file) as Texture2D;
			}
		}

		public Texture2D UnlockedGraphic {
			get {
				string file = ID.Split('_')[1];

				return Resources.Load("Achievements/Unlocked/" + file) as Texture2D;
			}
		}

		public AchievementGalvomex() {

		}

		public AchievementGalvomex(string id, bool hidden) {
			ID = id;
			m_bCompleted = SaveGame.Instance.GetAchievementCompleted(id);
			m_dPercentComplete = SaveGame.Instance.GetAchievementProgress(id);
			Hidden = hidden;
		}

		public void ReportProgress(Action<bool> callback) {

			// update achievements in save game
			SaveGame.Instance.AchievementProgressAbsolute(ID, (float)PercentComplete);

			if (m_dPercentComplete >= 100)
				Completed = true;

			if (callback != null)
				callback(true);
		}

		/// <summary>
		/// Returns the unlocked car's "type skin" text for the alert, or empty when the achievement
		/// grants no car.
		/// </summary>
		private string checkForUnlocks() {
			string shortId = ID.Split('_')[1];

			string unlock = string.Empty;

			switch (shortId) {

				case "ID0":
					unlock = unlockNewCar("Standard", "Pimped");
					break;

				case "ID1":
					unlock = unlockNewCar("Tank", "Camouflage");
					break;

				case "ID2":
					unlock = unlockNewCar("Dirt", "Racedriver");
					break;

				case "ID3":
					unlock = unlockNewCar("F1", "Gold");
					break;

				case "ID4":
					unlock = unlockNewCar("Tank", "Tank Friends");
					break;

				case "ID5":
					// no car for this achievement
					break;

				case "ID6":
					unlock = unlockNewCar("Buggy", "20 Percent Cooler");
					break;

				case "ID7":
					unlock = unlockNewCar("Buggy", "Mad");
					break;

				case "ID8":
					unlock = unlockNewCar("Speedy", "Relaxed");
					break;

				case "ID9":
					// no car for joystick achievement
					break;

				case "ID10":
					unlock = unlockNewCar("Dirt", "Grid");
					break;

				case "ID11":
					// no car for you, sir!
					break;

				case "ID12":
					unlock = unlockNewCar("F1", "Winner");
					break;

				case "ID13":
					unlock = unlockNewCar("Cookie", "Crumbs");
					break;

				case "ID14":
					// clocks are cool, no car for you
					break;

				case "ID15":
					// haha, you lost - no car for you
					break;

				case "ID16":
					unlock = unlockNewCar("Air Racer", "Red Thunder");
					break;

				case "ID17":
					// no car for this achievement
					break;

				case "ID18":
					unlock = unlockNewCar("Hot Rod", "Hot");
					break;

				case "ID19":
					unlock = unlockNewCar("Boss", "Evil");
					break;

			}

			// we have all the other ones unlocked, so we can unlock this achievement
			if (m_liAchievements.Count(ach => ach.Completed) == m_liAchievements.Count - 1) {
				ReportAchievementProgressAbsolute("ACHIEVEMENT_ID19", 100.0d);
			}

			return unlock;
		}

		// for debugging
		public override string ToString() {
			return ID + ": " + Name + "(" + (Hidden ? "hidden)" : "visible)") + m_dPercentComplete;
		}
	}

	private static List<AchievementGalvomex> m_liAchievements;
	private static Action<bool, List<AchievementGalvomex>> m_aOnAchievementsCreated = null;

	public static void CreateAchievements() {
		// Built aside: the first read of the save loads it, which builds the list itself.
		List<AchievementGalvomex> achievements = new List<AchievementGalvomex>();

		bool hidden = false;
		// Indices 14 and 15 are hidden until earned.
		for (int i = 0; i < 20; i++) {
			hidden = (i == 14 || i == 15);

			achievements.Add(new AchievementGalvomex("ACHIEVEMENT_ID" + i, hidden));
		}

		// remove the achievement at index 17
		achievements.RemoveAt(17);
		m_liAchievements = achievements;

		// make sure that progress for final achievement is set correctly when we get the achievement list upon initialization
		ReportAchievementProgressAbsolute("ACHIEVEMENT_ID19", 100.0f * (m_liAchievements.Count(ach => ach.Completed)) / (m_liAchievements.Count - 1));
	}

	public static void ReportAchievementProgress(string id, double deltaProgress, Action<bool> callback = null) {
		if (m_liAchievements == null) {
			CreateAchievements();
		}

		AchievementGalvomex ach = m_liAchievements.FirstOrDefault(achievement => achievement.ID == id);

		if (ach != null) {
			if (ach.PercentComplete + deltaProgress >= 100) {
				ach.PercentComplete = 100;
			}
			else {
				ach.PercentComplete += deltaProgress;
			}

			ach.ReportProgress(callback);
		}
	}

	public static void ReportAchievementProgressAbsolute(string id, double progress, Action<bool> callback = null) {
		if (m_liAchievements == null) {
			CreateAchievements();
		}

		AchievementGalvomex ach = m_liAchievements.FirstOrDefault(achievement => achievement.ID == id);

		if (ach != null) {
			progress = Mathf.Clamp((float)progress, 0.0f, 100.0f);
			ach.PercentComplete = progress;

			ach.ReportProgress(callback);
		}
	}

	public static List<AchievementGalvomex> GetAchievements(Action<bool, List<AchievementGalvomex>> onAchievementsCreated = null) {
		m_aOnAchievementsCreated = onAchievementsCreated;

		if (m_liAchievements == null) {
			CreateAchievements();
		}

		return m_liAchievements;
	}

	public static Localization.XML.Item GetCarUnlockText(string carType, string carName) {

		// get id
		string prefix = "ACHIEVEMENT_";

		switch (carType + "_" + carName) {

			case "Standard_Pimped":
				return Localization.GetLocalizationItem(prefix + "ID0");

			case "Tank_Camouflage":
				return Localization.GetLocalizationItem(prefix + "ID1");

			case "Dirt_Racedriver":
				return Localization.GetLocalizationItem(prefix + "ID2");

			case "F1_Gold":
				return Localization.GetLocalizationItem(prefix + "ID3");

			case "Tank_Tank Friends":
				return Localization.GetLocalizationItem(prefix + "ID4");

			case "Buggy_20 Percent Cooler":
				return Localization.GetLocalizationItem(prefix + "ID6");

			case "Buggy_Mad":
				return Localization.GetLocalizationItem(prefix + "ID7");

			case "Speedy_Relaxed":
				return Localization.GetLocalizationItem(prefix + "ID8");

			case "Dirt_Grid":
				return Localization.GetLocalizationItem(prefix + "ID10");

			case "F1_Winner":
				return Localization.GetLocalizationItem(prefix + "ID12");

			case "Cookie_Crumbs":
				return Localization.GetLocalizationItem(prefix + "ID13");

			case "Air Racer_Red Thunder":
				return Localization.GetLocalizationItem(prefix + "ID16");

			case "Hot Rod_Hot":
				return Localization.GetLocalizationItem(prefix + "ID18");

			case "Boss_Evil":
				return Localization.GetLocalizationItem(prefix + "ID19");

			default:
				return null;

		}
	}

	public static LevelData UnlockNextOfficialTrack(LevelData lvl, ELevelRanking rank) {

		// Only official tracks (id -1) with a bronze to gold rank advance progression.
		if (lvl.Id == -1 && rank >= ELevelRanking.BRONZE && rank <= ELevelRanking.GOLD) {
			// get all official levels
			var officialLevels = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL);

			int index = officialLevels.ToList().FindIndex(x => x.Name == lvl.Name);

			// set rank
			lvl.Ranking = rank;

			// track progress achievements
			if (rank >= ELevelRanking.BRONZE) {
				ReportAchievementProgress("ACHIEVEMENT_ID0", 100.0f);

				int countAnyReward = 0;
				int countGold = 0;

				foreach (LevelData level in officialLevels) {
					if (level.Ranking >= ELevelRanking.BRONZE) {
						countAnyReward++;

						if (level.Ranking == ELevelRanking.GOLD) {
							countGold++;
						}
					}
				}

				// Counts tracks with a medal out of 20; ID1 is doubled, so it completes at 10 tracks
				// while ID2 needs all 20.
				float progress = 100.0f * countAnyReward / Config.INIT_VERSION_OFFICIAL_LEVEL_COUNT;

				ReportAchievementProgressAbsolute("ACHIEVEMENT_ID1", progress * 2.0f);
				ReportAchievementProgressAbsolute("ACHIEVEMENT_ID2", progress);

				progress = 100.0f * countGold / Config.INIT_VERSION_OFFICIAL_LEVEL_COUNT;

				ReportAchievementProgressAbsolute("ACHIEVEMENT_ID3", progress);
			}

			// A track not found gives index -1, which unlocks and returns the first official
			// track.
			if (index + 1 < officialLevels.Length) {
				checkAndUnlockTrack(officialLevels[index + 1]);
				return officialLevels[index + 1];
			}
		}

		return null;
	}

	private static void checkAndUnlockTrack(LevelData lvl) {
		if (lvl.Id == -1 && lvl.Location == ELevelLocation.OFFICIAL) {
			lvl.Unlocked = true;
		}
	}

	private static string unlockNewCar(string type, string skin) {
		foreach (var cd in CarData.AllCarData) {
			if (cd.CarType == type && cd.CarName == skin) {
				cd.Unlocked = true;
			}
		}

		// Returns the text even when no car matched, so the alert can name a car that was not
		// unlocked.
		return type + " " + skin;
	}
}
