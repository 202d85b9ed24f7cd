/*
 * Drives the options screens, sound, reset, cache, credits, quit and event logging through
 * scripted taps and asserts on scene state, stored settings and log output. Every test starts a
 * fresh game with NewGame(true). Log checks go through logged, which captures everything written
 * to the console while the commands run, and offlineToMenu, which returns the log of a first
 * offline start. Several tests reset the runtime partway through so that settings have to come
 * back from PlayerPrefs or the save file.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;
using static PlayerCommands;

/// <summary>Options, sound and the rest through the player.</summary>
[Collection("Game")]
public class OptionsTests
{
	public OptionsTests()
	{
		NewGame(true);
	}


	[Fact]
	public void ControlsAreChosenCompatiblyMovedScaledTestDrivenSavedShownAndRaced()
	{
		Scenes.Start("ConfigControls");
		// Choosing a slider for steering switches throttle to buttons; Reset puts both back to
		// joystick and screen.
		run("wait 20", "tap OptionsSteering/BtnRight");
		Assert.Equal("Slider", find("OptionsSteering/BtnDisplay").GetComponent<UIStateToggleBtn>().Text);
		Assert.Equal("Buttons", find("OptionsThrottle/BtnDisplay").GetComponent<UIStateToggleBtn>().Text);
		run("tap BtnReset");
		Assert.Equal("Joystick", find("OptionsSteering/BtnDisplay").GetComponent<UIStateToggleBtn>().Text);
		Assert.Equal("Screen", find("OptionsThrottle/BtnDisplay").GetComponent<UIStateToggleBtn>().Text);
		// Back and Next again: one tap still locks or unlocks, and each box has one collider.
		run("tap OptionsSteering/BtnLeft", "tap BtnNext", "tap BtnBack", "tap BtnNext");
		Assert.Single(find("00_BtnContainerSteer").GetComponents<Collider>());
		run("drag 280 360 380 410", "tap 00_BtnContainerSteer/ScaleButton");
		Vector3 moved = find("00_BtnContainerSteer").transform.localPosition;
		// The drag above moves the steering box to this position, checked to two decimals.
		Assert.Equal(-3.61f, moved.x, 2);
		Assert.Equal(0.69f, moved.y, 2);
		float scale = find("00_BtnContainerSteer").transform.localScale.x;
		Assert.NotEqual(1f, scale);
		run("tap 00_BtnContainerSteer/LockButton");
		// Tapping lock on the box unlocks its buttons, so each can be dragged on its own.
		Assert.False(find("SteerLeft").GetComponent<UIScreenSteerInput>().Locked);
		// Both buttons moved left of the box's centre: relocked, the frame's move icon sits midway between them.
		run("drag 380 410 310 410", "drag 380 410 240 410", "tap SteerLeft/ScaleButton", "tap SteerLeft/LockButton");
		Assert.True(find("SteerLeft").GetComponent<UIScreenSteerInput>().Locked);
		// The move icon's x is the average of the two buttons' x, within three decimals.
		Assert.Equal((find("SteerLeft").transform.localPosition.x + find("SteerRight").transform.localPosition.x) / 2f, find("00_BtnContainerSteer/MoveIcon").transform.localPosition.x, 3);
		Assert.True(find("00_BtnContainerSteer/LockButton").activeInHierarchy);
		float own = find("SteerLeft").transform.localScale.x;
		Assert.NotEqual(0.6f, own);
		Vector3 start = find("Car").transform.position;
		// A test drive with keyboard throttle held for 30 frames must move the car from where it
		// started.
		run("tap BtnTest", "axis Throttle Keyboard 1 30");
		Assert.NotEqual(start, find("Car").transform.position);
		run("tap BtnBack", "tap BtnQuit", "wait 150", "tap BtnOptions");
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// The box's scale is stored under this key; 0 as the default makes a missing key fail the
		// check.
		Assert.Equal(scale, PlayerPrefs.GetFloat("RAB_UIScale_SteerParent_LEFT_OR_THROTTLE", 0f));
		Assert.Equal("SteerButtons", find("Steering/UiBtnSteering").GetComponent<UIStateToggleBtn>().StateName);
		Assert.Equal("ThrottleButtons", find("Steering/UiBtnThrottle").GetComponent<UIStateToggleBtn>().StateName);

		Runtime.Reset();
		Scenes.Start("ConfigControls");
		run("wait 20");
		// After a reset the layout comes back from PlayerPrefs: the same position and the same
		// button scale.
		Assert.Equal(moved, find("00_BtnContainerSteer").transform.localPosition);
		Assert.Equal(own, find("SteerLeft").transform.localScale.x);

		Runtime.Reset();
		Scenes.Start("InGame");
		run("wait 20");
		// In a race the button layout is used and the joystick is hidden.
		Assert.True(find("00_BtnContainerSteer/SteerLeft").activeInHierarchy);
		Assert.False(find("SteerJoystick/Drag").activeInHierarchy);
	}

	[Fact]
	public void VolumesChangeAndStayMusicIsShownEffectsPlayPauseMutes()
	{
		IdentityHandler.StayOffline = false;
		Scenes.Start("Login");
		run("tap en", "tap BtnOffline", "tap BtnOk", "tap BtnCancel", "wait 150");
		Assert.Equal("race.hard", find("StSongName").GetComponent<SpriteText>().Text);
		AudioSource music = SoundSystem.Instance.GetComponent<AudioSource>();
		Assert.Equal("race.hard", music.clip.name);
		run("tap BtnOptions", "type MasterSlider 0.5", "type MusicSlider 0.8", "type SfxSlider 0.3");
		// Music volume is master times music: 0.5 × 0.8 = 0.4.
		Assert.Equal(0.4f, music.volume, 3);
		// PlayerPrefs holds the slider's own value (0.8), not the product.
		Assert.Equal(0.8f, PlayerPrefs.GetFloat("RAB_MusicVolume", 1f));
		SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.CHECKPOINT);
		// The checkpoint sound plays on the last AudioSource, whose volume is 0.5 × 0.3 = 0.15.
		AudioSource sfx = SoundSystem.Instance.GetComponents<AudioSource>().Last();
		Assert.Equal("sfx_special_checkpoint", sfx.clip.name);
		Assert.Equal(0.15f, sfx.volume, 3);

		Runtime.Reset();
		Scenes.Start("InGame");
		// Opening the race menu pauses the game and sets the master volume to 0; going back to the
		// main menu restores 0.5.
		run("wait 100", "tap BtnGo", "wait 300", "tap 00_MenuButton");
		Assert.Equal(0f, SoundSystem.Instance.MasterVolume);
		Assert.Equal(0f, SoundSystem.Instance.GetComponent<AudioSource>().volume);
		run("tap 03_EscMenu/BtnMenu", "wait 150", "tap BtnOptions");
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Equal(0.5f, SoundSystem.Instance.MasterVolume);
		Assert.Equal(0.5f, find("MasterSlider").GetComponent<UISlider>().Value);

		// A song named without "Artist," is skipped; race.hard still plays.
		string res = Directory.CreateTempSubdirectory("res").FullName;
		// The new resource folder links every folder except Music, and Music gets the race.hard
		// prefab plus a Demo prefab whose name has no comma.
		foreach (string dir in Directory.GetDirectories(Resources.Folder).Where(d => Path.GetFileName(d) != "Music")) Directory.CreateSymbolicLink(Path.Combine(res, Path.GetFileName(dir)), dir);
		Directory.CreateDirectory(Path.Combine(res, "Music"));
		File.Copy(Path.Combine(Resources.Folder, "Music", "Galvomex,race.hard.prefab"), Path.Combine(res, "Music", "Galvomex,race.hard.prefab"));
		File.WriteAllText(Path.Combine(res, "Music", "Demo.prefab"), "object Demo\ncomponent AudioSource\nset clip res:Music/Demo\n");
		// The environment variable is cleared in finally so later tests load the normal resources.
		Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", res);
		try
		{
			Runtime.Reset();
			Scenes.Start("MainMenu");
			run("wait 10");
			Assert.Equal("race.hard", SoundSystem.Instance.GetComponent<AudioSource>().clip.name);
		}
		finally { Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", null); }
	}

	[Fact]
	public void ResetSettingsAfterTwoConfirmationsOnly()
	{
		Scenes.Start("MainMenu");
		// An editor track, a stored setting and a statistic are set up so the reset has something
		// visible to remove.
		string track = Path.Combine(Config.LEVEL_PATH + Config.LEVEL_PATH_EDITOR, "mine.bytes");
		Directory.CreateDirectory(Path.GetDirectoryName(track));
		File.WriteAllText(track, "x");
		PlayerPrefs.SetInt("RAB_SteeringType", 1);
		Statistics.IncreaseTracksRestartedCount();
		// Cancel on the first box, then Ok on the first and Cancel on the second: neither path may
		// change anything.
		run("wait 10", "tap BtnOptions", "tap BtnResetSettings", "tap BtnCancel", "tap BtnResetSettings", "tap BtnOk", "tap BtnCancel");
		Assert.True(File.Exists(track));
		Assert.Equal(1, PlayerPrefs.GetInt("RAB_SteeringType", 2));
		Assert.Equal(1, Statistics.TracksRestarted);
		// Two Oks in a row wipe the editor track, the setting and the statistic, close every box
		// and select the default car again.
		run("tap BtnResetSettings", "tap BtnOk", "tap BtnOk");
		Assert.False(UIMessageBox.CurrentlyDisplayed());
		Assert.False(File.Exists(track));
		Assert.False(PlayerPrefs.HasKey("RAB_SteeringType"));
		Assert.Equal(0, Statistics.TracksRestarted);
		Assert.Equal("Rusty Rod", CarData.SelectedCar.name);
	}

	[Fact]
	public void ClearCacheAfterConfirmingAndTrimOldAndOversized()
	{
		string cache = Config.LEVEL_PATH + Config.LEVEL_PATH_CACHE;
		Directory.CreateDirectory(cache);
		foreach (string f in Directory.GetFiles(cache)) File.Delete(f);
		File.WriteAllText(Path.Combine(cache, "old.bytes"), "x");
		// The cache holds a file 16 days old, a file of 21,000,000 bytes and a small new file;
		// TryFreeCache removes the first two.
		File.SetLastWriteTimeUtc(Path.Combine(cache, "old.bytes"), DateTime.UtcNow.AddDays(-16));
		File.WriteAllBytes(Path.Combine(cache, "big.bytes"), new byte[21000000]);
		File.WriteAllText(Path.Combine(cache, "new.bytes"), "x");
		LevelDataManager.TryFreeCache();
		Assert.Equal(new[] { "new.bytes" }, Directory.GetFiles(cache).Select(Path.GetFileName));

		Scenes.Start("MainMenu");
		// Cancel keeps the cache; only Ok empties it.
		run("wait 10", "tap BtnOptions", "tap BtnClearCache", "tap BtnCancel");
		Assert.Single(Directory.GetFiles(cache));
		run("tap BtnClearCache", "tap BtnOk");
		Assert.Empty(Directory.GetFiles(cache));
	}

	/// <summary>What the game logs (Debug.Log prints to the console; the plug-in stand-ins log) while the commands run.</summary>
	private static string logged(params string[] commands) { return logged(() => run(commands)); }

	/// <summary>
	/// Console.Out is restored in finally, so a failing action cannot leave later output captured.
	/// </summary>
	private static string logged(Action act)
	{
		TextWriter old = Console.Out;
		StringWriter sw = new StringWriter();
		Console.SetOut(sw);
		try { act(); }
		finally { Console.SetOut(old); }
		return sw.ToString();
	}

	/// <summary>From the first start to the main menu, offline; returns the log of the menu's load.</summary>
	private static string offlineToMenu()
	{
		IdentityHandler.StayOffline = false;
		Scenes.Start("Login");
		// The first start goes through language, offline, confirm and skipping controls, then
		// waits for the menu.
		return logged("tap en", "tap BtnOffline", "tap BtnOk", "tap BtnCancel", "wait 150");
	}

	[Fact]
	public void CreditsScrollEndlessly()
	{
		Scenes.Start("MainMenu");
		run("tap BtnCredits", "wait 20");
		UIScrollList list = find("SlCredits").GetComponent<UIScrollList>();
		float before = list.ScrollPosition;
		run("wait 20");
		// The list moves forward on its own, then wraps around, so after more frames its position
		// is below the starting value.
		Assert.True(list.ScrollPosition > before);
		run("wait 40");
		Assert.True(list.ScrollPosition < before);
	}

	[Fact]
	public void MoreAppsReachesTheAdStandIn()
	{
		Scenes.Start("MainMenu");
		Assert.Contains("Chartboost: showMoreApps", logged("tap BtnMoreApps"));
	}

	[Fact]
	public void UpgradeButtonStaysHiddenInThePaidBuild()
	{
		Assert.True(Config.APP_PAID);
		Scenes.Start("MainMenu");
		run("wait 5");
		Assert.False(find("BtnUpgradeToFull").activeInHierarchy);
	}

	[Fact]
	public void RatePromptOnTheMainMenu()
	{
		Assert.Contains("Etcetera: askForReview \"" + Localization.GetLocalizationItem("GENERAL_MESSAGE_REVIEW").Text, offlineToMenu());
	}

	[Fact]
	public void SceneLoadsAndRaceEventsReachAnalyticsAndInterstitials()
	{
		Scenes.Start("MainMenu");
		string log = logged("tap BtnEditor", "wait 100");
		Assert.Contains("Flurry: logEvent LevelEditor", log);
		Assert.Contains("Chartboost: trackEvent LevelEditor", log);
		Assert.Contains("Chartboost: showInterstitial Scene_LevelEditor", log);

		Runtime.Reset();
		log = logged(() => { Scenes.Start("InGame"); run("wait 100"); });
		Assert.Contains("Flurry: logEvent Track Loaded Official text=" + LevelDataManager.SelectedLevelData.Name, log);
		log = logged("tap BtnGo", "wait 300", "tap 00_MenuButton", "tap 03_EscMenu/BtnRestart");
		Assert.Contains("Chartboost: trackEvent Track Restarted Official 1 text=" + LevelDataManager.SelectedLevelData.Name, log);
	}

	[Fact]
	public void QuitPromptLoginExitAndQuitButtonSaveAndUpload()
	{
		Scenes.Start("MainMenu");
		Statistics.IncreaseTracksRestartedCount();
		// Escape opens the quit prompt and Ok asks to quit; SendQuit then saves the game and ends
		// the session.
		run("wait 5", "key Escape 1", "tap BtnOk");
		Assert.True(Runtime.QuitRequested);
		string log = logged(Runtime.SendQuit);
		Assert.Contains("Saved game.", log);
		Assert.Contains("Flurry: onEndSession", log);

		Runtime.Reset();
		Scenes.Start("Login");
		run("tap en", "tap BtnExit");
		Assert.True(Runtime.QuitRequested);

		ServerFixture.Start();
		Runtime.Reset();
		IdentityHandler.StayOffline = false;
		// A random name, so the account is new on the shared server.
		string name = "Quit" + Guid.NewGuid().ToString("N").Substring(0, 6);
		IdentityHandler.RegisterAccount(name, "pw", name + "@example.com");
		// One frame passes after registering before the login scene starts.
		Commands.Frames(1);
		Scenes.Start("Login");
		run("tap en", "type TextName " + name, "type TextPassword pw", "tap BtnLogin", "wait 20", "tap BtnCancel", "wait 150");
		Assert.True(IdentityHandler.IsLoggedIn);
		string save = Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "saves", IdentityHandler.PlayerId + ".bin");
		// Any earlier cloud save is deleted so the check below can only pass through a new upload
		// from the quit button.
		File.Delete(save);
		run("wait 10", "tap BtnQuit");
		Assert.True(Runtime.QuitRequested);
		Assert.Contains("STORING CLOUD SAVE", logged(Runtime.SendQuit));
		// Polls for up to 100 × 50 ms, five seconds, because the upload finishes after SendQuit
		// returns.
		for (int i = 0; i < 100 && !File.Exists(save); i++) System.Threading.Thread.Sleep(50);
		Assert.True(File.Exists(save));
		// Logging out keeps the session from reaching the next test.
		IdentityHandler.Logout();
	}
}
