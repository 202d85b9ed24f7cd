extern alias ServerStandIn;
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

/// <summary>Ratings, reports, leaderboards, friends and challenges through the player against the server stand-in: two accounts and a community track by the second, made with the game's own request code.</summary>
[Collection("Game")]
public class CommunityTests
{
	private static int s_track;
	private static readonly string s_suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
	private static string Ann { get { return "Ann" + s_suffix; } }
	private static string Bob { get { return "Bob" + s_suffix; } }

	public CommunityTests()
	{
		ServerFixture.Start();
		NewGame(false);
		if (s_track == 0) setup();
	}


	private static void login(string name)
	{
		// A new start of the game holds no one's credentials in memory (the data folder is new too), so nobody logs in by himself.
		ClearAccount();
		Scenes.Start("Login");
		if (find("LanguageSelect").activeInHierarchy) run("tap en");
		bool? done = null;
		Action<IdentityHandler.LoginResult> cb = r => done = r == IdentityHandler.LoginResult.SUCCESS;
		IdentityHandler.LoginComplete += cb;
		IdentityHandler.Login(name, "pw", true);
		// The cloud save of an earlier start differs from the new local one: the player keeps the cloud's (OK).
		for (int i = 0; i < 50 && done == null; i++) run(UIMessageBox.CurrentlyDisplayed() && Commands.Find("BtnOk", true) != null ? "tap BtnOk" : "wait 1");
		IdentityHandler.LoginComplete -= cb;
		Assert.True(done);
	}

	/// <summary>
	/// Registers Ann, Bob and ten more racers; Bob saves a level (an official track loaded and saved again with
	/// Level.SaveLevel) and uploads it; Bob and the racers submit best times of 30 s and more (every other one a
	/// quarter second over); Racer0 rates it 5.
	/// </summary>
	private static void setup()
	{
		string[] racers = Enumerable.Range(0, 10).Select(i => "Racer" + i + s_suffix).ToArray();
		foreach (string n in new[] { Ann, Bob }.Concat(racers)) { IdentityHandler.RegisterAccount(n, "pw", n + "@example.com"); Commands.Frames(1); }
		login(Bob);
		GameObject plane = new GameObject("Plane");
		plane.AddComponent<MeshRenderer>();
		bool? loaded = null;
		Level.LoadLevel(LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL)[0], plane, ok => loaded = ok);
		for (int i = 0; i < 200 && loaded == null; i++) Commands.Frames(1);
		Assert.True(loaded);
		Level.Instance.SaveLevel("publish", "/temp");
		byte[] zip = File.ReadAllBytes(Config.LEVEL_PATH + "/temp/publish.bytes");
		string hash = Tools.GetHash(Tools.ReadFromZip(zip, "level"), true), id = null, ghost = Tools.GetHashedBase64(new byte[48]);
		MapRequests.UploadTrack(1, 2, "Bob's Loop", zip, hash, 60000, ghost, EditFlags.EVERYPONY, r => id = r, e => id = e);
		Commands.Frames(2);
		s_track = int.Parse(id);
		for (int i = 0; i <= racers.Length; i++)
		{
			if (i > 0) login(racers[i - 1]);
			if (i == 1) MapRequests.RateTrack(s_track, 5, hash);
			MapRequests.UploadBestTime(id, 30000 + 1000 * i + 250 * (i % 2), ghost, r => Assert.Equal("SUCCESS", r), hash, false);
			Commands.Frames(2);
		}
	}

	private static ServerStandIn::State server { get { return ServerStandIn::Program.Data; } }

	/// <summary>Ann logs in, searches the community tracks in the menu by name and picks Bob's track.</summary>
	private static void openTrack()
	{
		login(Ann);
		Scenes.Start("MainMenu");
		run("wait 5", "tap TileSEARCH/BtnTrackSelection", "type Search/TfSearch Bob's Loop", "tap FilterName", "tap Search/BtnGo", "wait 5", "tap Levels/Level(Clone)/BtnLevelPreview#1", "wait 5");
		Assert.Equal(s_track, LevelDataManager.SelectedLevelData.Id);
	}

	/// <summary>Ann races Bob's track (see drive).</summary>
	private static void race()
	{
		openTrack();
		run("tap BtnRace");
		drive(20);
	}

	/// <summary>
	/// Starts the loaded race, then crosses each checkpoint and the start tile in order, one every `step` frames (as
	/// the car's trigger reports them through Tile.Triggered) until game over; then on to the results overview.
	/// </summary>
	private static void drive(int step)
	{
		run("wait 100", "tap BtnGo", "wait 150");
		FieldInfo cps = typeof(ModeSPLaps).GetField("m_liCheckpoints", BindingFlags.NonPublic | BindingFlags.Instance), next = typeof(ModeSPLaps).GetField("m_iNextCheck", BindingFlags.NonPublic | BindingFlags.Instance);
		for (int i = 0; i < 50 && GameMode.Instance.GameState != EGameState.GAMEOVER; i++)
		{
			Tile.Triggered(((List<Tile>)cps.GetValue(GameMode.Instance))[(int)next.GetValue(GameMode.Instance)]);
			Commands.Frames(step);
		}
		run("wait 100", "tap Achieved/BtnNext", "wait 30");
	}

	/// <summary>Ann races and challenges these racers on the leaderboard's second page, each row found by name (a racer who beat her ghost moves up).</summary>
	private static void challenge(params int[] racers)
	{
		race();
		run("tap BtnDown", "wait 5");
		foreach (int i in racers) run("tap Rank" + Array.IndexOf(rows(), "Racer" + i + s_suffix), "tap Popup/BtnChallenge", "wait 5");
	}

	/// <summary>The racer logs in, opens the challenge list in the main menu and taps its first challenge.</summary>
	private static void openChallenge(int racer)
	{
		Runtime.Reset();
		login("Racer" + racer + s_suffix);
		Scenes.Start("MainMenu");
		run("wait 5", "tap BtnSocial", "wait 5", "tap ChallengeItem00/BtnThis");
	}

	private static int id(string name) { return server.Players.Single(p => p.Name == name).Id; }

	/// <summary>Runs the steps under a culture that writes a decimal comma (German), then restores the culture.</summary>
	private static void commaCulture(Action steps)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try { steps(); }
		finally { CultureInfo.CurrentCulture = culture; }
	}

	private static string[] rows() { return Enumerable.Range(0, 10).Select(i => find("Rank" + i)).Where(g => g.activeInHierarchy).Select(g => g.GetComponent<UIRankingItem>().Name).ToArray(); }

	[Fact]
	public void RatingIsSentWhenTheResultsCloseAndShowsInTheList()
	{
		race();
		Assert.Equal("Bob's Loop", find("02_GameOver/Preview/StLevelName").GetComponent<SpriteText>().Text);
		Assert.True(find("02_GameOver/Preview/StLevelName").activeInHierarchy);
		run("type SlOwnRating 0.8", "tap 02_GameOver/BtnMenu", "wait 100");
		Assert.Equal(4, server.Ratings.Single(r => r.Track == s_track && r.Player == IdentityHandler.PlayerId).Value);
		Assert.Equal(1, SaveGame.Instance.MiscData.Rated);
		// With Racer0's 5 the average is 4.5 (0.9), read as such under a culture that writes a decimal comma too.
		commaCulture(() => run("tap TileBESTRATED/BtnTrackSelection", "wait 5"));
		Assert.Equal(0.9f, UnityEngine.Object.FindObjectsOfType(typeof(UILevelContainer)).Cast<UILevelContainer>().Single(c => c.ConnectedLevelData != null && c.ConnectedLevelData.Id == s_track).ConnectedLevelData.Rating, 3);
	}

	[Fact]
	public void ReportSendsCategoryAndDescriptionAndConfirms()
	{
		race();
		run("tap BtnReport", "tap 00_Report/VIOLENT_CONTENT", "type TfDescription Too many walls", "tap 00_Report/BtnOk");
		ServerStandIn::Report r = server.Reports.Last();
		Assert.Equal(new object[] { s_track, "VIOLENT_CONTENT", "Too many walls" }, new object[] { r.Track, r.Category, r.Description });
		Assert.Equal(Localization.GetLocalizationItem("INGAME_GAMEOVER_REPORT_HEADER").Text, find("Header").GetComponent<SpriteText>().Text);
		Assert.False(find("00_Report").activeInHierarchy);
		int sent = server.Reports.Count;
		run("tap Panel/BtnOk", "tap BtnReport", "type TfDescription Spam", "tap 00_Report/BtnCancel");
		Assert.False(find("00_Report").activeInHierarchy);
		Assert.Equal(sent, server.Reports.Count);
	}

	[Fact]
	public void BestTimeIsSubmittedAndBoardsPage()
	{
		race();
		Assert.Contains(server.Times, t => t.Key == "t:" + s_track && t.Player == IdentityHandler.PlayerId);
		string[] page = rows();
		Assert.Equal(10, page.Length);
		int me = Array.IndexOf(page, Ann); // first, unless a racer beat her ghost (a challenge)
		Assert.Equal((me + 1).ToString(), find("Rank" + me).GetComponent<UIRankingItem>().Rank);
		string[] friends = { "Racer0" + s_suffix, "Racer1" + s_suffix };
		foreach (string f in friends) run("tap Rank" + Array.IndexOf(page, f), "tap Popup/BtnFollow", "wait 5");
		run("tap BtnDown", "wait 5");
		Assert.Equal("Racer9" + s_suffix, rows().Last());
		// The friends' times (31.25 s, 32 s) rank and show the same under a culture that writes a decimal comma.
		commaCulture(() => run("tap RbFriends", "wait 5"));
		string[] board = rows();
		string time = find("Rank1").GetComponent<UIRankingItem>().Time;
		foreach (string f in friends) run("tap Rank1", "tap Popup/BtnUnfollow", "wait 5");
		Assert.Equal(new[] { Ann }.Concat(friends), board);
		Assert.Equal(Tools.GetFormattedTimeInMinutes(31.25), time);
		Assert.DoesNotContain(SocialRequests.Friends, f => f.Following);
	}

	[Fact]
	public void SearchFollowUnfollowBlockAndFollowers()
	{
		login(Ann);
		Scenes.Start("MainMenu");
		run("wait 5", "tap BtnSocial", "wait 5", "tap Friends/BtnSearch", "type TfSearch " + Bob, "tap Search/BtnGo", "wait 5");
		run("tap FriendItem(Clone)/BtnThis", "tap FriendPopup/BtnFollow", "wait 5");
		Assert.Contains(SocialRequests.Friends, f => f.Name == Bob && f.Following);
		run("tap BtnFollowing", "tap FriendItem(Clone)/BtnThis", "tap FriendPopup/BtnUnfollow", "wait 5");
		Assert.DoesNotContain(SocialRequests.Friends, f => f.Name == Bob && f.Following);
		run("tap Friends/BtnSearch", "type TfSearch " + Bob, "tap Search/BtnGo", "wait 5", "tap FriendItem(Clone)/BtnThis", "tap FriendPopup/BtnFollow", "wait 5");

		Runtime.Reset();
		login(Bob);
		Scenes.Start("MainMenu");
		run("wait 5");
		Assert.True(find("BtnSocial/03b_Exclamation").activeSelf);
		run("tap BtnSocial", "wait 5", "tap BtnFollowers", "wait 5");
		Assert.Equal(Ann, find("FriendItem(Clone)/BtnThis").GetComponent<UIButton>().Text);
		run("tap FriendItem(Clone)/BtnThis", "tap FriendPopup/BtnBlock", "wait 5");
		Assert.Empty(SocialRequests.Friends);
		Assert.Contains(server.Blocks, l => l.To == server.Players.Single(p => p.Name == Ann).Id);
	}

	[Fact]
	public void ChallengeIsIssuedFromALeaderboardRowWithTheLastRun()
	{
		challenge(0);
		Assert.Contains(server.Challenges, c => c.TrackId == s_track && c.To == id("Racer0" + s_suffix));
	}

	[Fact]
	public void BeatingAChallengeGhostSendsTheWin()
	{
		challenge(3);
		openChallenge(3);
		double theirs = server.Challenges.Single(c => c.From == id(Ann) && c.To == id("Racer3" + s_suffix)).Time;
		run("tap ChallengePopup/BtnChallenge");
		// The server's margin ("-1.0") reads the same under a culture that writes a decimal comma.
		commaCulture(() => drive(10));
		Assert.DoesNotContain(server.Challenges, c => c.From == id(Ann) && c.To == id("Racer3" + s_suffix));
		Assert.Equal(Colors.Gold, find("StScoreOtherTop").GetComponent<SpriteText>().Color);
		double mine = server.Times.Single(t => t.Key == "t:" + s_track && t.Player == id("Racer3" + s_suffix)).Time;
		Assert.Equal("-" + Tools.GetFormattedTimeInMinutes(theirs - mine), find("StScoreOtherDiff").GetComponent<SpriteText>().Text);
	}

	[Fact]
	public void ChallengeListShowsItAcceptStartsTheRaceDeclineDeletesIt()
	{
		challenge(1, 2);
		openChallenge(2);
		commaCulture(() => run("tap ChallengePopup/BtnCancel", "tap BtnRefresh", "wait 5", "tap ChallengeItem00/BtnThis"));
		Assert.Equal(Ann, find("ChallengeItem00/StPlayer").GetComponent<SpriteText>().Text);
		double time = server.Challenges.Single(c => c.From == id(Ann) && c.To == id("Racer2" + s_suffix)).Time;
		Assert.Equal(Tools.GetFormattedTimeInMinutes(time), find("ChallengeItem00/StTrackTime").GetComponent<SpriteText>().Text);
		// Friends only: Ann's challenge shows once Racer2 follows her from the popup.
		run("tap ChallengePopup/BtnCancel", "tap BtnBuddies");
		Assert.Null(find("ChallengeItem00"));
		Assert.True(find("StChallengeInfo").activeInHierarchy);
		run("tap BtnGlobal", "tap ChallengeItem00/BtnThis", "tap ChallengePopup/BtnFollow", "wait 5", "tap BtnBuddies");
		Assert.Equal(Ann, find("ChallengeItem00/StPlayer").GetComponent<SpriteText>().Text);
		run("tap ChallengeItem00/BtnThis", "tap ChallengePopup/BtnIgnore", "wait 5");
		Assert.Null(find("ChallengeItem00"));
		Assert.DoesNotContain(server.Challenges, c => c.To == id("Racer2" + s_suffix));
		openChallenge(1);
		run("tap ChallengePopup/BtnChallenge", "wait 100");
		Assert.Equal(new object[] { "InGame", s_track }, new object[] { Application.loadedLevelName, LevelDataManager.SelectedLevelData.Id });
		Assert.NotNull(GhostController.ChallengeGhost);
		// A newer challenge on a track the server no longer has does not hold up the next one's: its track is fetched
		// for the preview (the cache is emptied once the menu's tiles are shown).
		server.Challenges.Add(new ServerStandIn::Challenge { From = id(Bob), To = id("Racer1" + s_suffix), TrackId = 999999, Key = "t:999999", TrackName = "Gone", Time = 50, Date = DateTime.UtcNow });
		Runtime.Reset();
		login("Racer1" + s_suffix);
		Scenes.Start("MainMenu");
		run("wait 5");
		Directory.Delete(Config.LEVEL_PATH + "/cache", true);
		LevelDataManager.ResetLevelData();
		run("tap BtnSocial", "wait 60");
		Assert.Equal("Gone", find("ChallengeItem00/StTrack").GetComponent<SpriteText>().Text);
		Assert.NotNull(LevelDataManager.GetTrackOfAnyType(s_track));
	}
}
