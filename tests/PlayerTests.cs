/*
 * Walks a new game through its first start and the main menu by taps and key presses, then asserts
 * on the loaded scene, the save data and the message boxes. Every test starts a fresh game, so the
 * language choice appears, and offlineToMenu takes it on to the menu.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Player;
using UnityEngine;
using Xunit;
using static PlayerCommands;

/// <summary>First start, offline play and menu navigation through the player: its scene loader builds the scenes, its commands are the player's hands.</summary>
[Collection("Game")]
public class PlayerTests
{
	public PlayerTests()
	{
		NewGame(false);
	}


	/// <summary>From the first start: play offline (Yes), skip the controls (Cancel), wait for the menu.</summary>
	private static void offlineToMenu()
	{
		run("tap BtnOffline", "tap BtnOk", "tap BtnCancel", "wait 150");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void LanguageIsPickedOnceAndKept()
	{
		Scenes.Start("Login");
		Assert.True(find("LanguageSelect").activeInHierarchy);
		run("tap de", "tap BtnOffline");
		// Choosing a language stores it in the save data at once, and the next box's header uses
		// the text from that language's file.
		Assert.Equal("de", SaveGame.Instance.MiscData.Language);
		XElement item = XDocument.Load(Path.Combine(Resources.Folder, "Languages", "de.xml")).Descendants("item").First(e => (string)e.Attribute("id") == "GENERAL_LOGIN_MESSAGE_OFFLINE");
		Assert.Equal((string)item.Attribute("text"), find("Header").GetComponent<SpriteText>().Text);
		run("tap BtnCancel");
		offlineToMenu();

		Runtime.Reset();
		// The language comes back from the save file, so the choice is not offered again.
		SaveGame.Instance.LoadLocalFile();
		Scenes.Start("Login");
		Assert.Equal("de", SaveGame.Instance.MiscData.Language);
		Assert.False(find("LanguageSelect").activeInHierarchy);
	}

	[Fact]
	public void OfflineReachesTheMenuAndSendsNothing()
	{
		Scenes.Start("Login");
		run("tap en");
		offlineToMenu();
		run("wait 100");
		Assert.True(IdentityHandler.StayOffline);
		Assert.Null(GameObject.Find("Network"));
	}

	[Fact]
	public void EscapeOpensAndClosesTheQuitPromptAndAButtonLoadsItsScene()
	{
		IdentityHandler.StayOffline = true;
		UIMessageBox.CloseMessage();
		Scenes.Start("MainMenu");
		GameObject box = (GameObject)Resources.Load("GUI/UIMessageBox");
		// The box prefab is switched to one button before it is shown, and Cancel still calls the
		// cancel callback.
		SceneBuilder.Set(box.GetComponent<UIMessageBox>(), "m_type", UIMessageBox.EType.ONE_BUTTON);
		bool cancelled = false;
		UIMessageBox.ShowMessage("MENU_MESSAGE_DELETE_LVL", () => { }, () => cancelled = true);
		Resources.UnloadAsset(box);
		run("tap BtnCancel");
		Assert.True(cancelled);
		run("wait 5", "key Escape 1");
		Assert.True(UIMessageBox.CurrentlyDisplayed());
		Assert.Equal(Localization.GetLocalizationItem("MAIN_MESSAGE_QUIT_HEADER").Text, find("Header").GetComponent<SpriteText>().Text);
		// A second Escape closes the quit prompt without asking to quit.
		run("key Escape 1");
		Assert.False(UIMessageBox.CurrentlyDisplayed());
		Assert.False(Runtime.QuitRequested);
		run("tap BtnCars", "wait 2", "tap 03_Cars/BtnBack", "wait 2");
		Assert.True(find("Menu/00_Main").activeInHierarchy);
		run("tap BtnEditor", "wait 100");
		Assert.Equal("LevelEditor", Application.loadedLevelName);
		run("tap BtnBack", "wait 100");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}
}
