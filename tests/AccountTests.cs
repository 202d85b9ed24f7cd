/*
 * Drives the game through the Login and MainMenu scenes against the server that ServerFixture
 * starts. Screen texts are compared with localized strings, so the assertions hold whatever
 * language is shown. Most tests call register and then login, in that order: register leaves the
 * login window open for login to fill in. Tests that restart the game pass the old
 * Application.persistentDataPath to NewGame so the second run continues on the same data folder.
 * The stored property reads the saved login credential, which tests expect to appear after a login
 * and to vanish after a refusal or a logout.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Player;
using UnityEngine;
using Xunit;
using static PlayerCommands;

/// <summary>Accounts, profile, language and cloud save through the player, against the server stand-in: each test has its own account.</summary>
[Collection("Game")]
public class AccountTests : IDisposable
{
	/// <summary>
	/// Twelve characters: "acct" plus the first eight hex digits of a new Guid. xUnit builds a
	/// fresh instance for each test, so every test registers a name no other test has used.
	/// </summary>
	private readonly string m_name = "acct" + Guid.NewGuid().ToString("N").Substring(0, 8);

	/// <summary>
	/// The server is started first, then a fresh game, so each test begins without a session.
	/// </summary>
	public AccountTests()
	{
		ServerFixture.Start();
		NewGame(false);
	}

	/// <summary>Leaves no session behind for the other tests.</summary>
	public void Dispose() { NewGame(false); }

	private static string text(string name) { return find(name).GetComponent<SpriteText>().Text; }
	private static string loc(string id) { return Localization.GetLocalizationItem(id).Text; }
	/// <summary>
	/// This is the saved credential: the base64 of the encrypted password, padded with zero bytes,
	/// as ProfileShowsChangesAndLogsOut decodes it. An empty string means nothing is kept.
	/// </summary>
	private static string stored { get { return PlayerPrefs.GetString("RAB_Cardata", string.Empty); } }

	/// <summary>From the first start in Login: English, then the register window filled in and sent; back at the login window.</summary>
	private void register()
	{
		Scenes.Start("Login");
		run("tap en", "tap 00_LoginPanel/BtnRegister", "type 01_RegisterPanel/TextName " + m_name, "type 01_RegisterPanel/TextPassword pw",
			"type 01_RegisterPanel/TextPasswordTwice pw", "type 01_RegisterPanel/TextMail " + m_name + "@example.org", "tap 01_RegisterPanel/BtnRegister", "wait 2");
		Assert.Equal(loc("GENERAL_REGISTER_MESSAGE_SUCCESS"), text("Header"));
		run("tap BtnOk");
	}

	/// <summary>Logs in by hand at the login window (sync done: the controls prompt), then skips the controls setup to the menu.</summary>
	private void login(string pass, bool toMenu = true)
	{
		// The wait gives the server's answer time to arrive. Callers that expect a refusal or a
		// cloud-save question pass toMenu false and check the screen themselves.
		run("type 00_LoginPanel/TextName " + m_name, "type 00_LoginPanel/TextPassword " + pass, "tap 00_LoginPanel/BtnLogin", "wait 5");
		if (!toMenu) return;
		// A finished login opens the controls prompt. Cancel skips the setup, and the long wait
		// lets MainMenu load.
		Assert.Equal(loc("MENU_FIRSTSTART_MESSAGE_CONTROLS_HEADER"), text("Header"));
		run("tap BtnCancel", "wait 150");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void RestartLogsInWithTheStoredPassword()
	{
		register();
		login("pw");
		// The folder is kept so the restart below reuses it.
		string data = Application.persistentDataPath;
		Assert.NotEqual(string.Empty, stored);

		// Restarted on the same folder, Login logs in by itself: the login panel stays hidden and
		// MainMenu follows without any input.
		NewGame(false, data);
		Scenes.Start("Login");
		run("wait 5");
		Assert.True(IdentityHandler.IsLoggedIn);
		Assert.False(find("00_LoginPanel").activeInHierarchy);
		run("wait 150");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void WrongPasswordIsRefusedAndTheRightOneLogsIn()
	{
		register();
		login("nope", false);
		Assert.Equal(loc("GENERAL_LOGIN_MESSAGE_WRONG_INFORMATION"), text("Header"));
		Assert.False(IdentityHandler.IsLoggedIn);
		// A refused login stores no password and writes no file named after the account. Both
		// appear only after the right password below.
		Assert.Equal(string.Empty, stored);
		Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, m_name + ".derp")));

		run("tap BtnOk");
		login("pw");
		Assert.True(IdentityHandler.IsLoggedIn);
		// The welcome text is the localized greeting, a comma and the name with "!". For
		// acct1a2b3c4d it ends in ", acct1a2b3c4d!".
		Assert.Equal(loc("GENERAL_LOGIN_WELCOME_TXT") + ", " + m_name + "!", text("StOnline"));
		Assert.NotNull(SocialRequests.Friends);
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, m_name + ".derp")));
	}

	[Fact]
	public void RegisterRefusesMismatchAndBadMailWithoutSending()
	{
		Scenes.Start("Login");
		run("tap en", "tap 00_LoginPanel/BtnRegister", "type 01_RegisterPanel/TextName " + m_name, "type 01_RegisterPanel/TextPassword pw",
			"type 01_RegisterPanel/TextPasswordTwice px", "tap 01_RegisterPanel/BtnRegister");
		// The two passwords were typed as "pw" and "px", so the register window refuses them
		// before the mail is looked at.
		Assert.Equal(loc("GENERAL_REGISTER_MESSAGE_MISSING_PASSWORD_MATCH"), text("Header"));
		run("tap BtnOk", "type 01_RegisterPanel/TextPasswordTwice pw", "type 01_RegisterPanel/TextMail no-mail", "tap 01_RegisterPanel/BtnRegister");
		Assert.Equal(loc("GENERAL_REGISTER_INVALID_MAIL"), text("Header"));
		// The test takes the absence of an object named Network as proof that neither refused
		// attempt was sent.
		Assert.Null(GameObject.Find("Network"));

		run("tap BtnOk", "type 01_RegisterPanel/TextMail " + m_name + "@example.org", "tap 01_RegisterPanel/BtnRegister", "wait 2");
		Assert.Equal(loc("GENERAL_REGISTER_MESSAGE_SUCCESS"), text("Header"));
		run("tap BtnOk", "tap 01_RegisterPanel/BtnBack");
		// Back at login, the name field holds the newly registered name. The register panel keeps
		// its fields, so registering again sends the same name, and the server refuses that
		// username.
		Assert.Equal(m_name, find("00_LoginPanel/TextName").GetComponent<UITextField>().Text);
		run("tap 00_LoginPanel/BtnRegister", "tap 01_RegisterPanel/BtnRegister", "wait 2");
		Assert.Equal(loc("GENERAL_LOGIN_MESSAGE_FAIL_USERNAME_HEADER"), text("Header"));
	}

	[Fact]
	public void ForgotPasswordShowsTheServersAnswer()
	{
		register();
		run("tap 00_LoginPanel/BtnForgotPassword");
		Assert.Equal(loc("GENERAL_LOGIN_MESSAGE_FORGOT_PASSWORD"), text("Header"));
		run("tap BtnOk", "wait 2");
		Assert.Equal(loc("GENERAL_LOGIN_MESSAGE_PASSWORD_RESET_SUCCESS"), text("Header"));
		// Prefixing "x" gives a name that was never registered, so the answer is the no-account
		// message.
		run("tap BtnOk", "type 00_LoginPanel/TextName x" + m_name, "tap 00_LoginPanel/BtnForgotPassword", "tap BtnOk", "wait 2");
		Assert.Equal(loc("GENERAL_LOGIN_MESSAGE_PASSWORD_RESET_NO_ACCOUNT"), text("Header"));
	}

	[Fact]
	public void ProfileShowsChangesAndLogsOut()
	{
		register();
		login("pw");
		run("tap BtnProfile");
		Assert.Equal(m_name, text("StProfileName"));
		Assert.Equal(loc("GENERAL_REGISTER_TXT_MAIL") + ": " + m_name + "@example.org", text("96_Profile/StMail"));
		Assert.StartsWith(loc("MENU_PROFILE_STATS_TIME_OVERALL"), text("StStats"));

		// One update changes the password from pw to pw2 and the mail to the "new"-prefixed
		// address.
		run("tap BtnChangeProfileInfo", "type StCurrentPW pw", "type StNewPW pw2", "type StNewPWTwice pw2", "type 97_ProfileUpdate/StMail new" + m_name + "@example.org", "tap BtnUpdate", "wait 2");
		Assert.Equal(loc("MENU_PROFILE_UPDATE_ACCOUNT_SUCCESS"), text("Header"));
		run("tap BtnOk");
		Assert.Equal(loc("GENERAL_REGISTER_TXT_MAIL") + ": new" + m_name + "@example.org", text("96_Profile/StMail"));
		// The stored credential follows the change. Decoded from base64, decrypted with
		// Tools.DecryptBytes, read as UTF-8 and stripped of trailing NULs, it reads "pw2".
		Assert.Equal("pw2", Encoding.UTF8.GetString(Tools.DecryptBytes(Convert.FromBase64String(stored))).TrimEnd('\0'));

		// Logout returns to Login, hides nothing of the login panel, and clears both the session
		// and the stored password.
		run("tap BtnLogout", "wait 150");
		Assert.Equal("Login", Application.loadedLevelName);
		Assert.True(find("00_LoginPanel").activeInHierarchy);
		Assert.False(IdentityHandler.IsLoggedIn);
		Assert.Equal(string.Empty, stored);
		login("pw2", false);
		Assert.True(IdentityHandler.IsLoggedIn);
	}

	[Fact]
	public void LanguageToggleSwitchesShownTextsAndIsKept()
	{
		// StayOffline lets MainMenu open without logging in.
		IdentityHandler.StayOffline = true;
		Scenes.Start("MainMenu");
		run("wait 5", "tap BtnOptions");
		string before = text("Title"), lang = SaveGame.Instance.MiscData.Language;
		run("tap Language");
		// A single tap changes the language to a different one. The new value is kept for
		// comparison after the restart, and the options title must switch to its localized header.
		Assert.NotEqual(lang, SaveGame.Instance.MiscData.Language);
		lang = SaveGame.Instance.MiscData.Language;
		Assert.Equal(loc("MENU_OPTIONS_MESSAGE_SIDE_HEADER"), text("Title"));
		Assert.NotEqual(before, text("Title"));
		run("tap 05_Options/BtnBack");
		Assert.Equal(loc("MENU_DRIVE_LVL_OFFICIAL"), text("00_Main/Title"));

		// The test quits and starts again on the same data folder; the language read back must
		// still be the one chosen.
		Runtime.SendQuit();
		NewGame(false, Application.persistentDataPath);
		Assert.Equal(lang, SaveGame.Instance.MiscData.Language);
	}

	[Fact]
	public void CloudSaveGoesUpComesDownAndAsksWhenBothDiffer()
	{
		register();
		login("pw");
		// A single Language tap from English gives "de". That save is the one the empty second
		// folder receives below.
		run("tap BtnOptions", "tap Language", "tap 05_Options/BtnBack", "tap BtnControls", "wait 150");
		Assert.Equal("ConfigControls", Application.loadedLevelName);
		Assert.Equal("de", SaveGame.Instance.MiscData.Language);

		// Another device: an empty data folder brings the uploaded save down.
		string data = Directory.CreateTempSubdirectory("game").FullName;
		NewGame(false, data);
		Scenes.Start("Login");
		run("tap en");
		login("pw", false);
		Assert.Equal("de", SaveGame.Instance.MiscData.Language);

		// Changed here while offline, then both differ: Cancel keeps this copy (and sends it up), OK takes the cloud's.
		foreach (int driven in new[] { 5, 9 })
		{
			// Trace of the two passes. In pass 5 the local count becomes 5, and Cancel keeps it
			// and sends it up. In pass 9 the local count becomes 9, and OK takes the cloud's 5. So
			// TracksDriven is 5 after both passes.
			SaveGame.Instance.MiscData.TracksDriven = driven;
			SaveGame.Instance.SaveToFile();
			NewGame(false, data);
			Scenes.Start("Login");
			run(driven == 5 ? "tap en" : "wait 1");
			login("pw", false);
			// The OK label tells the cloud-save conflict dialog apart from the controls prompt.
			Assert.Equal(loc("GENERAL_CLOUDSAVE_ERROR_BTN_OK"), find("Panel/BtnOk").GetComponent<UIButton>().Text);
			run(driven == 5 ? "tap BtnCancel" : "tap BtnOk");
			Assert.Equal(5, SaveGame.Instance.MiscData.TracksDriven);
			run(driven == 5 ? "tap BtnCancel" : "wait 1", "wait 150");
			Assert.Equal("MainMenu", Application.loadedLevelName);
		}
	}
}
