using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;
using static PlayerCommands;

/// <summary>Races, ghosts, results, unlocks, achievements and statistics through the player: InGame built by its scene loader, the car driven by the keyboard axes.</summary>
[Collection("Game")]
public class RaceTests
{
	public RaceTests()
	{
		NewGame(true);
		// The level folder is fixed at the first test's data folder: fresh official tracks (no my.ghost) for each test.
		if (Directory.Exists(Config.LEVEL_PATH)) Directory.Delete(Config.LEVEL_PATH, true);
		LevelDataManager.ResetLevelData();
		LevelDataManager.SelectedLevelData = null;
	}

	private static string text(string name) { return find(name).GetComponent<SpriteText>().Text; }
	private static T field<T>(string name) { return (T)typeof(ModeSPLaps).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameMode.Instance); }
	private static Vector3 car { get { return find("Car").transform.position; } }
	/// <summary>The race clock in seconds (its Stopwatch type is the game's stand-in, which tests cannot name).</summary>
	private static double clock { get { return (double)typeof(Tools).GetMethod("MilliSecondsFromStopwatch").Invoke(null, new[] { typeof(ModeSPLaps).GetField("m_swRaceTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameMode.Instance) }) / 1000.0; } }

	/// <summary>Holds the throttle and steers to the next checkpoint's centre (braking in turns) while the race runs, for at most the given frames.</summary>
	private static void drive(int frames, float duty = 1f)
	{
		for (int i = 0; i < frames && GameMode.Instance.GameState == EGameState.DRIVING; i++)
		{
			Vector2 to = field<Vector2>("m_v2NextCheck") + new Vector2(40.96f, 40.96f) - (Vector2)car, up = find("Car").transform.up;
			float sin = (up.x * to.y - up.y * to.x) / (to.magnitude + 1f);
			bool ahead = Math.Abs(sin) < 0.3f && Vector2.Dot(up, to) > 0f, slow = RealCarMovementController.Instance.Speed < 80f;
			Input.SetAxis("Steering Keyboard", Mathf.Clamp(-sin * 5f, -1f, 1f));
			Input.SetButton("Throttle Keyboard", i % 10 < duty * 10 && (ahead || slow));
			Input.SetButton("Brake Keyboard", !ahead && !slow);
			Commands.Frames(1);
		}
		Input.SetAxis("Steering Keyboard", 0f);
		Input.SetButton("Throttle Keyboard", false);
		Input.SetButton("Brake Keyboard", false);
	}

	/// <summary>From the welcome state: GO, the countdown, the race to game over, the ghost saved once the car stops.</summary>
	private static void race(float duty = 1f)
	{
		run("tap BtnGo", "wait 160");
		Assert.Equal(EGameState.DRIVING, GameMode.Instance.GameState);
		drive(12000, duty);
		Assert.Equal(EGameState.GAMEOVER, GameMode.Instance.GameState);
		run("wait 300");
	}

	[Fact]
	public void WelcomeCountdownCheckpointsResetPauseLapsGameOverRestart()
	{
		Scenes.Start("InGame");
		run("wait 100");
		Assert.Equal("First Glimpse", LevelDataManager.SelectedLevelData.Name);
		Assert.True(find("00_Welcome").activeInHierarchy);
		Vector3 start = car;
		run("tap BtnGo", "axis Throttle Keyboard 1 10");
		Assert.Equal("3", text("Center"));
		Assert.Equal(start, car);
		run("wait 150");
		Assert.Equal(Localization.GetLocalizationItem("INGAME_DRIVE_TXT_GO").Text, text("Center"));
		run("axis Throttle Keyboard 1 20");
		Assert.True(car.x > start.x + 10f);

		// To the first checkpoint, then off the track's right edge: the fall (its 1 s penalty) puts the car back there.
		while (field<int>("m_iCurCheck") == 0) drive(1);
		Vector3 cp = new Vector3(12 * 81.92f + 40.96f, 7 * 81.92f + 40.96f, -90f);
		int fell = Statistics.TimesDied;
		Input.SetAxis("Steering Keyboard", 0f);
		run("axis Throttle Keyboard 1 20");
		while (!field<bool>("m_bEnteredVoid")) run("axis Throttle Keyboard 1 1");
		Assert.Equal(fell + 1, Statistics.TimesDied);
		int frames = 0;
		double t = clock;
		for (; field<bool>("m_bEnteredVoid"); frames++) run("wait 1");
		Assert.InRange(frames, 50, 100);
		Assert.Equal(frames * Time.fixedDeltaTime, clock - t, 2);
		Assert.True(Vector3.Distance(cp, car) < 20f, "back at the checkpoint: " + car);

		// The reset button: a 2 s fall, then the last checkpoint again; the button is off meanwhile.
		run("axis Throttle Keyboard 1 30", "tap BtnResetToLastCP");
		Assert.False(find("BtnResetToLastCP").GetComponent<UIButton>().controlIsEnabled);
		int fall = frames;
		for (frames = 0; field<bool>("m_bEnteredVoid"); frames++) run("wait 1");
		Assert.True(frames > fall + 20, "the reset takes longer than the fall: " + frames + " > " + fall);
		Assert.True(Vector3.Distance(cp, car) < 20f, "back at the checkpoint: " + car);
		Vector3 back = car;

		// Pause stops the clock and the car; continue resumes.
		run("tap 00_MenuButton");
		Assert.True(find("03_EscMenu").activeInHierarchy);
		Assert.Equal(0f, Time.timeScale);
		t = clock;
		run("axis Throttle Keyboard 1 50");
		Assert.Equal(back, car);
		Assert.Equal(t, clock);
		run("tap 00_BtnContinue");
		Assert.Equal(1f, Time.timeScale);
		run("axis Throttle Keyboard 1 20");
		Assert.NotEqual(back, car);

		// Three laps to game over, with the race time on the results screen.
		drive(6000);
		Assert.Equal(EGameState.GAMEOVER, GameMode.Instance.GameState);
		Assert.Equal(4, field<int>("m_iCurLaps"));
		run("wait 300");
		Assert.True(find("02_GameOver").activeInHierarchy);
		Assert.Equal(Tools.GetFormattedTimeInMinutes(GhostController.LastTime / 1000d), text("StScoreOwn"));

		// Restart: the welcome state with the car on the start.
		run("tap 02_GameOver/BtnRestart", "wait 10");
		Assert.Equal(EGameState.WELCOME, GameMode.Instance.GameState);
		Assert.Equal(start, car);

		// A restart from the escape menu and GO again: the game mode and the HUD each listen once; leaving for the main menu drops them.
		run("tap BtnGo", "wait 160", "tap 00_MenuButton", "tap 03_EscMenu/BtnRestart", "wait 10", "tap BtnGo", "wait 160");
		UIIngameController hud = find("Ingame").GetComponent<UIIngameController>();
		GameMode mode = GameMode.Instance;
		Func<Delegate[]> languageSwitch = () => ((Delegate)typeof(UIButtonSwitchLocalization).GetField("OnLanguageSwitch", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.GetInvocationList() ?? new Delegate[0];
		Assert.Single(Tile.Triggered.GetInvocationList(), d => ReferenceEquals(d.Target, mode));
		Assert.Single(languageSwitch(), d => ReferenceEquals(d.Target, hud));
		run("tap 00_MenuButton", "tap 03_EscMenu/BtnMenu", "wait 100");
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.DoesNotContain(Tile.Triggered.GetInvocationList(), d => ReferenceEquals(d.Target, mode));
		Assert.DoesNotContain(languageSwitch(), d => ReferenceEquals(d.Target, hud));
	}

	[Fact]
	public void AJumppadLiftsTheCarABoosterSpeedsItUpAndARockBouncesItBack()
	{
		Scenes.Start("InGame");
		run("wait 100");
		// On First Glimpse's first straight (start 5,3 facing right, corner 12,3, grass to 13,3): a jumppad, a booster, then a rock (its mask a disc).
		Dictionary<EEditorSettings, object> right = new Dictionary<EEditorSettings, object> { { EEditorSettings.ROTATION, ERotation.RIGHT } };
		Assert.True(Level.Instance.SetTile((int)Level.ELayer.SPECIAL, 9, 3, new SPTileJumppad(right)));
		Assert.True(Level.Instance.SetTile((int)Level.ELayer.SPECIAL, 11, 3, new SPTileBooster(right)));
		Assert.True(Level.Instance.SetTile((int)Level.ELayer.DOODAD, 13, 3, new DDTileRock(new Dictionary<EEditorSettings, object> { { EEditorSettings.COLOR, Color.gray } })));
		run("tap BtnGo", "wait 160");
		float lift = 0f, before = 0f, boosted = 0f;
		for (int i = 0; i < 300 && RealCarMovementController.Instance.Velocity.x >= 0f; i++)
		{
			lift = Math.Max(lift, find("Car").transform.localScale.x);
			if (car.x < 11 * 81.92f) before = RealCarMovementController.Instance.Speed;
			else boosted = Math.Max(boosted, RealCarMovementController.Instance.Speed);
			run("axis Throttle Keyboard 1 1");
		}
		Assert.True(lift > 3f * Config.DEFAULT_CAR_SCALE.x, "jumped: " + lift);
		Assert.Equal(Config.DEFAULT_CAR_SCALE, find("Car").transform.localScale);
		Assert.True(boosted > 2f * before, "boosted: " + before + " -> " + boosted);
		Assert.True(RealCarMovementController.Instance.Velocity.x < 0f && car.x < 13 * 81.92f + 20f, "bounced back before the rock: " + car);
		Assert.False(field<bool>("m_bEnteredVoid"));
	}

	[Fact]
	public void TheFinishWritesMyGhostAndTheNextRaceOffersAndReplaysIt()
	{
		Scenes.Start("InGame");
		run("wait 100");
		Assert.True(find("GhostGOLD").activeInHierarchy && find("GhostSILVER").activeInHierarchy && find("GhostBRONZE").activeInHierarchy);
		Assert.False(find("GhostMY").activeInHierarchy);
		race();
		byte[] mine = Tools.ReadFromZip(LevelDataManager.SelectedLevelData.FilePath, "my.ghost");
		Assert.Equal(GhostController.LastGhostData, mine);

		run("tap 02_GameOver/BtnRestart", "wait 10", "tap GhostMY");
		Assert.True(find("GhostMY").activeInHierarchy);
		Assert.Equal(Tools.GetFormattedTimeInMinutes(GhostController.LastTime / 1000d), find("GhostMY").GetComponent<UIRadioBtn>().Text);
		Vector3 ghost = find("Ghost").transform.position;
		run("tap BtnGo", "wait 160");
		drive(100);
		Assert.NotEqual(ghost, find("Ghost").transform.position);
	}

	[Fact]
	public void ASlowerRunKeepsTheFasterGhost()
	{
		Scenes.Start("InGame");
		run("wait 100");
		race();
		byte[] mine = Tools.ReadFromZip(LevelDataManager.SelectedLevelData.FilePath, "my.ghost");
		run("tap 02_GameOver/BtnRestart", "wait 10");
		race(0.5f);
		Assert.NotEqual(mine, GhostController.LastGhostData);
		Assert.Equal(mine, Tools.ReadFromZip(LevelDataManager.SelectedLevelData.FilePath, "my.ghost"));
		Assert.Equal(Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_NO_PERSONAL_BEST").Text, text("StMeComment"));
	}

	/// <summary>A race on First Glimpse (full throttle, as its gold ghost was driven) to the results screen.</summary>
	private static void raceToResults()
	{
		Scenes.Start("InGame");
		run("wait 100");
		race();
		run("wait 300");
	}

	[Fact]
	public void ResultsShowMedalAndPersonalBestAndTheNextOfficialButtonLoadsTheNextTrack()
	{
		raceToResults();
		Assert.Equal(Tools.GetFormattedTimeInMinutes(GhostController.LastTime / 1000d), text("StScoreOwn"));
		Assert.Equal(Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_PERSONAL_BEST").Text, text("StMeComment"));
		Assert.True(LevelDataManager.SelectedLevelData.Ranking >= ELevelRanking.BRONZE);
		Assert.True(find("PmMedalsAuthor/" + LevelDataManager.SelectedLevelData.Ranking).activeInHierarchy);
		run("tap Achieved/BtnNext", "wait 10", "tap BtnNextOfficial", "wait 200");
		Assert.Equal("Changing Season", LevelDataManager.SelectedLevelData.Name);
		Assert.Equal("InGame", Application.loadedLevelName);
		Assert.Equal(EGameState.WELCOME, GameMode.Instance.GameState);
	}

	[Fact]
	public void AMedalUnlocksTheNextTrackAndACarRaisesAchievementsAndStatistics()
	{
		Assert.False(LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL)[1].Unlocked);
		// Unlocked but without a medal (as after a medal on the track before it): no reward for achievements 1 and 2.
		SaveGame.Instance.UnlockTrack("Cargo", true);
		raceToResults();
		Progression.AchievementGalvomex first = Progression.GetAchievements().Single(a => a.ID == "ACHIEVEMENT_ID0");
		Assert.Equal(first.Name, text("AchievementDisplay/StName"));
		run("tap 02_GameOver/BtnRestart", "wait 10");
		Assert.Equal(1, Statistics.TracksRestarted);
		run("tap BtnGo", "wait 160", "tap 00_MenuButton", "tap 03_EscMenu/BtnMenu", "wait 100");
		Assert.Equal("MainMenu", Application.loadedLevelName);

		// Kept in the save, read at a new start.
		NewGame(true, Application.persistentDataPath);
		Scenes.Start("Login");
		Assert.True(LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL)[1].Unlocked);
		Assert.True(CarData.AllCarData.Single(c => c.CarName == "Pimped").Unlocked);
		// The first medal completes achievement 0; the grid shows it.
		Assert.True(Progression.GetAchievements().Single(a => a.ID == "ACHIEVEMENT_ID0").Completed);
		Assert.Equal(Enumerable.Range(0, 20).Where(i => i != 17).Select(i => "ACHIEVEMENT_ID" + i), Progression.GetAchievements().Select(a => a.ID));
		Scenes.Start("MainMenu");
		run("tap BtnAchievements", "wait 5");
		Assert.NotNull(find("Achievement(Clone)/BtnPreview#19"));
		Assert.Equal("", find("Achievement(Clone)/BtnPreview#1").GetComponent<UIRadioBtn>().Text);
		Assert.Equal("10%", find("Achievement(Clone)/BtnPreview#2").GetComponent<UIRadioBtn>().Text);
		// Driven, restarted, fell down, time played and the car, on the statistics page.
		Assert.Equal(1, Statistics.TracksDriven);
		Assert.True(Statistics.TimePlayed > 30f);
		Assert.Equal(CarData.SelectedCar.CarType + "#" + CarData.SelectedCar.gameObject.name, Statistics.FavouriteCar);
		Assert.True(SaveGame.Instance.GetCarDriveCount(CarData.SelectedCar.ID) > 0);
		Assert.Contains(Localization.GetLocalizationItem("MENU_PROFILE_STATS_TRACKS_DRIVEN").Text + ": 1", text("04_Achievements/Stats"));
	}

	[Fact]
	public void TheLastAchievementCompletesTheFinalOne()
	{
		// All but 14 (fell down) and the final one done: the fall completes both.
		for (int i = 0; i < 19; i++)
			if (i != 14) SaveGame.Instance.AchievementProgressAbsolute("ACHIEVEMENT_ID" + i, 100f);
		SaveGame.Instance.SaveToFile();
		NewGame(true, Application.persistentDataPath);
		Scenes.Start("InGame");
		run("wait 100", "tap BtnGo", "wait 160");
		while (field<int>("m_iCurCheck") == 0) drive(1);
		run("axis Throttle Keyboard 1 20");
		while (!field<bool>("m_bEnteredVoid")) run("axis Throttle Keyboard 1 1");
		Assert.True(Progression.GetAchievements().Single(a => a.ID == "ACHIEVEMENT_ID19").Completed);

		// A save with the others done and the final one behind completes it at the start.
		SaveGame.Instance.AchievementProgressAbsolute("ACHIEVEMENT_ID19", 94f);
		SaveGame.Instance.SaveToFile();
		NewGame(true, Application.persistentDataPath);
		Scenes.Start("Login");
		Assert.True(Progression.GetAchievements().Single(a => a.ID == "ACHIEVEMENT_ID19").Completed);
	}

	/// <summary>From a standstill: throttle, then a right turn with a brake-drift; the car's move and turn, in its own frame.</summary>
	private static (Vector3, float) driftRight()
	{
		Transform tr = find("Car").transform;
		Vector3 from = car;
		float rot = tr.eulerAngles.z;
		run("axis Throttle Keyboard 1 25");
		Input.SetAxis("Steering Keyboard", 1f);
		Input.SetButton("Throttle Keyboard", true);
		run("wait 3");
		Input.SetButton("Throttle Keyboard", false);
		Input.SetButton("Brake Keyboard", true);
		run("wait 9");
		return (Quaternion.Euler(0f, 0f, -rot) * (car - from), (tr.eulerAngles.z - rot + 360f) % 360f);
	}

	[Fact]
	public void ADriftTurnsAlikeOnEveryHeadingAndEndsBelowTheDriftSpeed()
	{
		// The touch steering buttons (the default joystick caps the turn per step to the stick), so the car drifts wide.
		PlayerPrefs.SetInt("RAB_SteeringType", (int)ScreenInputController.ETouchSteeringType.BUTTONS);
		Scenes.Start("InGame");
		run("wait 100", "tap BtnGo", "wait 160");
		(Vector3 move, float turn) right = driftRight();
		Assert.Equal(RealCarMovementController.EMovementState.DRIFT, RealCarMovementController.Instance.MovementState);
		// Braking on below the drift speed, then letting go: the drift ends.
		while (RealCarMovementController.Instance.Speed >= RealCarMovementController.Instance.CarSetReadOnly.FMinDriftSpeed) run("wait 1");
		Input.SetAxis("Steering Keyboard", 0f);
		Input.SetButton("Brake Keyboard", false);
		run("wait 2");
		Assert.Equal(RealCarMovementController.EMovementState.STANDARD, RealCarMovementController.Instance.MovementState);

		// The same from the first checkpoint, heading up: the same move and turn.
		while (field<int>("m_iCurCheck") == 0) drive(1);
		run("tap BtnResetToLastCP");
		run("wait 200");
		(Vector3 move, float turn) up = driftRight();
		Assert.True(Vector3.Distance(right.move, up.move) < 0.05f && Math.Abs(right.turn - up.turn) < 0.05f, right + " heading right, " + up + " heading up");
	}
}
