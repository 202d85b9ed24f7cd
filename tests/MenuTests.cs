/*
 * Drives the main menu through scripted taps and asserts on what the scene shows. Each test starts
 * from newStart, which resets the engine, the selected level and the selected car. Tests that need
 * server data call community, which logs in two accounts and uploads, plays, rates and follows
 * tracks. Every track name begins with m_tag, so tracks left on the server by other runs are
 * filtered out with mine. Reads go through shown for the list tiles, tile for the preview tiles
 * and text for single labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;
using static PlayerCommands;

/// <summary>The main menu through the player: preview tiles, level lists, the track page and the car choice; community tracks go up with the game's own upload request.</summary>
[Collection("Game")]
public class MenuTests
{
	/// <summary>
	/// Eight hex digits of a new GUID, made per test instance; it prefixes account and track names
	/// so they never match an earlier run's data on the same server.
	/// </summary>
	private readonly string m_tag = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

	public MenuTests()
	{
		newStart();
	}

	/// <summary>A restart: a fresh engine, the static account and level state, a fresh data folder unless one is given, the save file read again.</summary>
	private static void newStart(string data = null)
	{
		// The selected level and car are static, so they are cleared here as well, or a test would
		// inherit the previous test's choice.
		NewGame(false, data);
		LevelDataManager.SelectedLevelData = null;
		CarData.ResetSelectedCar();
	}

	private static string text(string name) { return find(name).GetComponent<SpriteText>().Text; }

	/// <summary>Registers the player with the game's request, then logs in by hand and skips the controls setup.</summary>
	private static void loginToMenu(string name)
	{
		Scenes.Start("Login");
		run("tap en");
		IdentityHandler.RegisterAccount(name, "pw", name + "@example.org");
		run("wait 2");
		// A message box may still be open after registering; it is dismissed so the taps below
		// reach the login form.
		if (UIMessageBox.CurrentlyDisplayed()) run("tap BtnOk");
		// Cancel skips the controls setup, and the long wait gives the main menu time to load
		// before the scene name is checked.
		run("type TextName " + name, "type TextPassword pw", "tap BtnLogin", "wait 5", "tap BtnCancel", "wait 150");
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.True(IdentityHandler.IsLoggedIn);
	}

	/// <summary>Publishes an official track's file under a new name with a blank ghost, as ModeTestDrive.uploadTrack sends it; the hash gets the name so each upload is new.</summary>
	private static int upload(string name, string official = "Cargo")
	{
		string file = Path.Combine(Resources.Folder, "Official", official + ".bytes");
		byte[] data = File.ReadAllBytes(file);
		// The name is added to the level's hash so each call counts as a different track, even
		// though every upload sends the same official file.
		string hash = Tools.GetHash(Tools.ReadFromZip(data, "level"), true) + name, result = null;
		MapRequests.UploadTrack(1, 1, name, data, hash, 60000, Tools.GetHashedBase64(new byte[64]), EditFlags.EVERYPONY, r => result = r, e => result = e);
		run("wait 1");
		// The success and error callbacks both write result, so a failed upload fails here and
		// shows the server's message.
		Assert.True(int.TryParse(result, out int id), result);
		return id;
	}

	/// <summary>The names on the list's tiles, in grid order.</summary>
	private List<string> shown()
	{
		List<string> names = new List<string>();
		// Reads StLevelName#1, #2 and so on, and stops at the first index with no object, so an
		// empty list gives an empty result.
		for (GameObject g; (g = Commands.Find("Levels/Level(Clone)/StLevelName#" + (names.Count + 1), true)) != null; ) names.Add(g.GetComponent<SpriteText>().Text);
		return names;
	}

	/// <summary>
	/// Keeps only this run's tracks and leaves their order as shown.
	/// </summary>
	private List<string> mine() { return shown().Where(n => n.StartsWith(m_tag)).ToList(); }

	private string n(string suffix) { return m_tag + " " + suffix; }

	/// <summary>bob publishes 22 tracks (b00 first), alice one (a0), follows bob, plays b05 twice and rates b03 5, b07 3.</summary>
	private void community()
	{
		ServerFixture.Start();
		newStart();
		loginToMenu("bob" + m_tag);
		// Upload order sets the newest order: b00 is the oldest of the 22, b21 the newest, and a0,
		// uploaded later, is newer than all of them.
		int[] ids = Enumerable.Range(0, 22).Select(i => upload(n("b" + i.ToString("00")))).ToArray();
		newStart();
		loginToMenu("alice" + m_tag);
		upload(n("a0"));
		int bob = 0;
		// The callback takes the PlayerId from the first search hit; the wait below lets it arrive
		// before MakeFriend uses bob.
		SocialRequests.SearchForPlayers("bob" + m_tag, r => bob = int.Parse(((Dictionary<string, object>)((List<object>)MiniJSON.Json.Deserialize(r))[0])["PlayerId"].ToString()), e => { });
		MapRequests.ReportTrackPlayed(ids[5], "");
		MapRequests.ReportTrackPlayed(ids[5], "");
		MapRequests.RateTrack(ids[3], 5, "");
		MapRequests.RateTrack(ids[7], 3, "");
		run("wait 1");
		SocialRequests.MakeFriend(bob);
		run("wait 3");
		Assert.True(SocialRequests.Following(bob));
	}

	/// <summary>The track a preview tile shows.</summary>
	private static string tile(string sort) { return ((LevelData)typeof(UIMainMenuLevelBtn).GetField("m_ldConnected", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(find("Tile" + sort).GetComponent<UIMainMenuLevelBtn>())).Name; }

	[Fact]
	public void TilesShowTheirTrackAndOpenTheirList()
	{
		SaveGame.Instance.UnlockTrack("Changing Season", true);
		Directory.CreateDirectory(Config.LEVEL_PATH + "/editor");
		foreach (string f in new[] { "First Glimpse", "Cargo" })
		{
			File.WriteAllBytes(Config.LEVEL_PATH + "/editor/" + f + ".bytes", File.ReadAllBytes(Path.Combine(Resources.Folder, "Official", f + ".bytes")));
			// The pause gives the two editor files different write times; the EDITOR tile is then
			// expected to show Cargo, the one written last.
			System.Threading.Thread.Sleep(20);
		}
		IdentityHandler.StayOffline = true;
		Scenes.Start("MainMenu");
		run("wait 5");
		Assert.Equal("Changing Season", tile("OFFICIAL"));
		Assert.Equal("Cargo", tile("EDITOR"));
		run("tap TileOFFICIAL/BtnTrackSelection", "wait 2");
		Assert.Equal(Localization.GetLocalizationItem("MENU_DRIVE_LVL_OFFICIAL").Text, text("Menu/01_LevelList/Header"));
		Assert.Equal(new[] { "First Glimpse", "Changing Season", "Cargo" }, shown());

		community();
		// The engine is reset after community so the menu rebuilds its tiles from the newly
		// uploaded server data.
		Runtime.Reset();
		Scenes.Start("MainMenu");
		run("wait 100");
		Assert.Equal(n("a0"), tile("NEWEST"));
		// The FRIENDS tile shows the newest track of the followed account, which is b21.
		Assert.Equal(n("b21"), tile("FRIENDS"));
		run("tap TileNEWEST/BtnTrackSelection", "wait 2");
		Assert.Equal(Localization.GetLocalizationItem("MENU_DRIVE_LVL_NEWEST").Text, text("Menu/01_LevelList/Header"));
		Assert.Equal(n("a0"), shown()[0]);
	}

	[Fact]
	public void ListsShowTheirTracksInOrderWithPaging()
	{
		community();
		run("tap TileOFFICIAL/BtnTrackSelection", "wait 2");
		Assert.Equal(new[] { "First Glimpse", "Changing Season", "Cargo" }, shown());
		// The third official track is locked: its button is disabled and its preview uses the
		// grayscale shader, so tapping it must not open the level page.
		Assert.False(find("Levels/Level(Clone)/BtnLevelPreview#3").GetComponent<UIButton>().controlIsEnabled);
		Assert.Equal("Sprite/Grayscale, Fast", find("Levels/Level(Clone)/RendPreview#3").GetComponent<Renderer>().material.shader.name);
		run("tap Level(Clone)/BtnLevelPreview#3");
		Assert.False(find("Menu/02_Level").activeInHierarchy);
		UILevelContainerBtn first = find("Levels/Level(Clone)#1").GetComponent<UILevelContainerBtn>();
		// Calling SetContainer with null must leave the tile's track unchanged.
		first.SetContainer(null, true);
		Assert.Equal("First Glimpse", first.ConnectedLevelData.Name);

		run("tap SortNewest", "wait 2");
		Assert.Equal(new[] { n("a0"), n("b21"), n("b20") }, mine().Take(3));
		run("tap SortMostPlayed", "wait 2");
		Assert.Equal(n("b05"), mine()[0]);
		run("tap SortBestRated", "wait 2");
		// Only b03 and b07 have ratings, so b03 (5) comes before b07 (3).
		Assert.Equal(new[] { n("b03"), n("b07") }, mine().Take(2));
		run("tap SortSelfCreated", "wait 2");
		Assert.Equal(new[] { n("a0") }, shown());
		run("tap SortFriends", "wait 2");
		// Following lists the followed account's 22 tracks newest first; the first page ends at
		// b01 and the second page holds only b00, so a page holds 21 tiles.
		Assert.Equal(Enumerable.Range(1, 21).Reverse().Select(i => n("b" + i.ToString("00"))), shown());
		run("tap Pages/BtnIntSelectorRight", "wait 2");
		Assert.Equal(new[] { n("b00") }, shown());

		run("tap SortSearch", "type Search/TfSearch " + m_tag, "tap FilterName", "tap Search/BtnGo", "wait 2");
		// Name search sorts by name and fills one page of 21: a0, then b00 to b19.
		Assert.Equal(new[] { n("a0") }.Concat(Enumerable.Range(0, 20).Select(i => n("b" + i.ToString("00")))), shown());
		run("tap SortSearch", "type Search/TfSearch bob" + m_tag, "tap FilterPlayer", "tap Search/BtnGo", "wait 2");
		Assert.Equal(n("b21"), shown()[0]);
		Assert.Equal(21, shown().Count);
		run("tap SortSearch", "type Search/TfSearch none" + m_tag, "tap FilterName", "tap Search/BtnGo", "wait 2");
		Assert.Empty(shown());
	}

	[Fact]
	public void TheSelectedTrackIsKeptAndItsPageShowsRatingAndLeaderboard()
	{
		ServerFixture.Start();
		loginToMenu("bob" + m_tag);
		string track = upload(n("c0")).ToString();
		newStart();
		loginToMenu("carol" + m_tag);
		MapRequests.RateTrack(int.Parse(track), 5, "");
		run("wait 1");
		// Alice gets her own data folder, which the last part of the test saves to and reloads
		// from.
		string data = Directory.CreateTempSubdirectory("game").FullName;
		newStart(data);
		loginToMenu("alice" + m_tag);
		MapRequests.RateTrack(int.Parse(track), 4, "");
		// The same hash upload built for c0, so the best time is recorded against that track.
		string hash = Tools.GetHash(Tools.ReadFromZip(File.ReadAllBytes(Path.Combine(Resources.Folder, "Official", "Cargo.bytes")), "level"), true) + n("c0");
		MapRequests.UploadBestTime(track, 61500, Tools.GetHashedBase64(new byte[64]), r => { }, hash, false);
		run("wait 1", "tap TileSEARCH/BtnTrackSelection", "type Search/TfSearch " + n("c0"), "tap FilterName", "tap Search/BtnGo", "wait 2");
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The track page opens under a culture that writes decimals with a comma; the finally
		// block restores the culture even if the tap throws.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try { run("tap Levels/Level(Clone)/BtnLevelPreview#1", "wait 3"); }
		finally { CultureInfo.CurrentCulture = culture; }
		Assert.True(find("Menu/02_Level").activeInHierarchy);
		Assert.Equal(n("c0"), LevelDataManager.SelectedLevelData.Name);
		Assert.True(find("02_Level/Preview/StLevelName").activeInHierarchy);
		Assert.Equal(n("c0"), text("02_Level/Preview/StLevelName"));
		// The two ratings, 5 and 4, average 4.5, which the display holds as 0.9.
		Assert.Equal(0.9f, find("02_Level/Preview/Rating").GetComponent<UIRatingDisplay>().Value, 3);
		Assert.Equal("alice" + m_tag, text("02_Level/Highscore/Rank0/01_Name"));

		SaveGame.Instance.SaveToFile();
		Runtime.Reset();
		LevelDataManager.SelectedLevelData = null;
		// After the reset and with the selection cleared, the selected track comes back only from
		// the saved file.
		SaveGame.Instance.LoadLocalFile();
		Assert.Equal(n("c0"), LevelDataManager.SelectedLevelData.Name);
	}

	[Fact]
	public void AnUnlockedCarIsChosenAndKeptALockedOneShowsItsHint()
	{
		string data = Directory.CreateTempSubdirectory("game").FullName;
		newStart(data);
		SaveGame.Instance.UnlockCar(1, true);
		IdentityHandler.StayOffline = true;
		Scenes.Start("MainMenu");
		// Car #2 is the one unlocked above; car #3 is still locked.
		run("wait 5", "tap BtnCars", "wait 2", "tap Car(Clone)/BtnPreview#2", "wait 1");
		Assert.Equal("Pimped", CarData.SelectedCar.CarName);
		run("tap Car(Clone)/BtnPreview#3", "wait 1");
		// Tapping the locked car leaves the selection on the unlocked car and turns off the radio
		// button of car #2.
		Assert.Equal("Pimped", CarData.SelectedCar.CarName);
		Assert.False(find("Car(Clone)/BtnPreview#2").GetComponent<UIRadioBtn>().Value);
		Localization.XML.Item hint = Progression.GetCarUnlockText("Tank", "Camouflage");
		Assert.Equal(string.Format(Localization.GetLocalizationItem("MENU_CAR_UNLOCK").Text, '"' + hint.Text + '"', hint.Tooltip), text("Car(Clone)/StCarUnlockText#3"));

		SaveGame.Instance.SaveToFile();
		// The same data folder is passed again, so the choice must come back from the save file.
		newStart(data);
		Assert.Equal("Pimped", CarData.SelectedCar.CarName);
	}
}
