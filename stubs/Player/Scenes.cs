// Engine stand-in (player): the scenes as a table in code: root objects, their scripts and the few inspector values the jobs need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Player
{
	/// <summary>
	/// Builds the player's scenes from a text table instead of stored scene data. Start registers
	/// the build-order names and Load as the engine's scene loader, loads the requested scene, then
	/// runs one frame. Load chooses a scene by name and passes SceneBuilder a text description
	/// assembled from the helper strings. For scenes that carry a car, it also passes the Race
	/// callback, which sets values the text cannot hold. Some lists come from reflection over
	/// BuffBase and ToolBase subclasses, from enum names, or from the language files found in
	/// Resources at run time. A name missing from the table logs an error and builds nothing.
	/// </summary>
	internal static class Scenes
	{
		/// <summary>Build order: Login is 0 (the first scene), MainMenu 1.</summary>
		private static readonly string[] s_names = { "Login", "MainMenu", "InGame", "LevelEditor", "ConfigControls" };

		/// <summary>Registers the scene loader, loads the scene and runs its first frame.</summary>
		internal static void Start(string scene)
		{
			Application.SceneNames = s_names;
			Application.SceneLoader = Load;
			Runtime.LoadScene(scene);
			Commands.Frames(1);
		}

		/// <summary>The loader the engine calls: builds the scene by name.</summary>
		internal static void Load(string scene)
		{
			switch (scene)
			{
				case "Login": SceneBuilder.Build(Common("") + Splash, null); break;
				case "MainMenu": SceneBuilder.Build(Common("") + Displays + MainMenu + Tiles, null); break;
				case "InGame": SceneBuilder.Build(Common(Follow) + Game("ModeSPLaps", "", "") + Displays + Car("") + Drive("") + "object Background: AmbientBackground\n", Race); break;
				case "LevelEditor": SceneBuilder.Build(Common(Follow + "set enabled false\n") + Game("ModeTestDrive", "set m_checkpointConnectorMode @Interface/01_Editing/CheckpointConnector\nset m_mrCPArrow @Game/CPArrow\nset m_tfName @Drive/02_GameOver/TfName\n"
					+ "set m_arrEditRads [@Drive/02_GameOver/Visibility/Locked @Drive/02_GameOver/Visibility/Friends @Drive/02_GameOver/Visibility/Everypony]\n", "set m_bAuthorMode true\n") + Displays + Car("") + Drive("off\n") + Editor, Race); break;
				case "ConfigControls": SceneBuilder.Build(Common("") + Car(ControlsSets, "hide\n") + Controls, Race); break;
				default: Debug.LogError("Scene '" + scene + "' couldn't be loaded: it is not in the player's scene table"); return;
			}
			Console.WriteLine("Player: scene " + scene + " loaded");
		}

		/// <summary>The language files present in Resources/Languages (their names are the codes).</summary>
		private static string[] Languages
		{
			get
			{
				string dir = Path.Combine(Resources.Folder, "Languages");
				return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(f => Path.GetFileNameWithoutExtension(f).ToLowerInvariant()).Distinct().OrderBy(n => n, StringComparer.Ordinal).ToArray() : new string[0];
			}
		}

		/// <summary>In every scene: the kept objects (later copies destroy themselves), the login window and the main camera.</summary>
		private static string Common(string camera) { return @"
object LoadingScreen: LoadingScreen
object LoadingScreen/Circle: RotatableGuiItem
object AIPluginManager: AIPluginManager
object UIManager: UIManager
object SoundSystem: SoundSystem
object BtnSFX: AudioSource
object Main Camera: Camera
tag MainCamera
set orthographic true
component Transform
set localPosition 0,0,-200
" + camera + @"object Login: UIPanelManager UILogin
set m_loginPopup.m_pmLoggedMessage @Login/Welcome
fill m_loginWindow Login/00_LoginPanel
fill m_registerWindow Login/01_RegisterPanel
fill m_loginPopup Login/Welcome/00_Popup
object Login/00_LoginPanel: UIPanel
off
object Login/01_RegisterPanel: UIPanel
off
object Login/02_Loading: UIPanel
off
object Login/Welcome: UIPanelManager
object Login/Welcome/00_Popup: UIPanel
off
"; }

		/// <summary>MainMenu: panel 1 is the level list and panel 2 the track page (UIMainMenuLevelBtn, UILevelContainerBtn); 96_Profile is named by UIProfileUpdateInfos.</summary>
		private static string MainMenu { get { return @"
object MenuInput: MainMenuButtonHandler
object Background: MusicVisualizer
object Menu: UIPanelManager
object Menu/00_Main: UIPanel UIMainAspectSwitcher
object Menu/00_Main/Title: SpriteText UILocalizationSpriteText
set ID MENU_DRIVE_LVL_OFFICIAL
object Menu/00_Main/BtnEditor: UIButton UIBtnLoadSceneGalvomex
set m_strScene LevelEditor
object Menu/00_Main/BtnControls: UIButton UIBtnLoadSceneGalvomex
set m_strScene ConfigControls
object Menu/00_Main/BtnCars: UIBtnChangePanel
set panelManager @Menu
set panel 03_Cars
object Menu/00_Main/BtnAchievements: UIBtnChangePanel
set panelManager @Menu
set panel 04_Achievements
object Menu/00_Main/BtnShowAchievements: UIButton UIBtnShowAchievements
object Menu/00_Main/BtnOptions: UIBtnChangePanel
set panelManager @Menu
set panel 05_Options
object Menu/00_Main/BtnSocial: UIBtnChangePanel
set panelManager @Menu
set panel 06_Social
component UISocialBtnHideMain
object Menu/00_Main/BtnSocial/03b_Exclamation
object Menu/00_Main/BtnCredits: UIBtnChangePanel
set panelManager @Menu
set panel 07_Credits
object Menu/00_Main/BtnProfile: UIBtnChangePanel
set panelManager @Menu
set panel 96_Profile
object Menu/00_Main/BtnMoreApps: UIButton BtnMoreApps
object Menu/00_Main/BtnUpgradeToFull: UIButton BtnUpgradeToFull
object Menu/00_Main/BtnQuit: UIButton
set scriptWithMethodToInvoke @Menu/00_Main/BtnQuit:BtnQuit
set methodToInvoke DoAction
component BtnQuit
object Menu/01_LevelList: UIPanel
hide
" + LevelList("Menu/01_LevelList", "Menu") + @"
object Menu/02_Level: UIPanel UILevelSelect
hide
set m_levelContainer @Menu/02_Level/Preview
set m_highscore @Menu/02_Level/Highscore
" + Preview("Menu/02_Level/Preview") + @"
object Menu/02_Level/Times: UILevelTimes
object Menu/02_Level/BtnRace: UIButton BtnRace
set m_strScene InGame
object Menu/02_Level/BtnBack: UIBtnChangePanel
set panelManager @Menu
set panel 01_LevelList
" + Highscore("Menu/02_Level/Highscore") + @"
object Menu/03_Cars: UIPanel
off
" + Back("03_Cars") + @"
object Menu/03_Cars/Cars: UICarContainerController
set m_uiccPrefab @Menu/03_Cars/Cars/Car
object Menu/03_Cars/Cars/Car: UICarContainer
object Menu/03_Cars/Cars/Car/BtnPreview: UIRadioBtn
set radioGroup 1
object Menu/03_Cars/Model: ModelSpin
object Menu/04_Achievements: UIPanel
hide
" + Back("04_Achievements") + @"
object Menu/04_Achievements/Achievements: UIAchievementsContainerController
set m_uiacPrefab @Menu/04_Achievements/Achievements/Achievement
set m_iCountX 5
set m_iCountY 4
object Menu/04_Achievements/Achievements/Achievement: UIAchievementsContainer
object Menu/04_Achievements/Stats: SpriteText UIShowStats
object Menu/05_Options: UIPanel SettingActivateGeneral
off
object Menu/05_Options/Title: SpriteText UILocalizationSpriteText
set ID MENU_OPTIONS_MESSAGE_SIDE_HEADER
" + Back("05_Options") + @"
object Menu/05_Options/Sound: SoundSliderController
object Menu/05_Options/Language: UIStateToggleBtn
set stateNames [" + string.Join(" ", Languages) + @"]
component UIButtonSwitchLocalization
object Menu/05_Options/Steering: BtnOptionsSteering
object Menu/05_Options/Steering/UiBtnSteering: UIStateToggleBtn
set stateNames [SteerSlider SteerButtons SteerJoystick]
object Menu/05_Options/Steering/UiBtnThrottle: UIStateToggleBtn
set stateNames [ThrottleScreen ThrottleSlider ThrottleButtons ThrottleSliderInverted]
object Menu/05_Options/BtnClearCache: UIButton UIBtnClearCache
object Menu/05_Options/BtnResetSettings: UIButton UIBtnResetSettings
object Menu/05_Options/ToggleTutorial: UIPanelTab UIToggleSaveState
set m_strSave Tutorial
object Menu/06_Social: UIPanel
off
" + Back("06_Social") + @"
object Menu/06_Social/Friends: UIFriendList
set m_uiFriendItem @FriendItem
set m_friendSearch @Menu/06_Social/Friends/Search
object FriendItem: UIFriendItem
prefab
object Menu/06_Social/Friends/Search: UIFriendSearchbox
set m_friendList @Menu/06_Social/Friends
object Menu/06_Social/Friends/Search/TfSearch: UITextField
object Menu/06_Social/Friends/Search/TfSearch/grayed_text: SpriteText
object Menu/06_Social/FriendPopup: UIFriendPopup
object Menu/06_Social/Challenges: UIChallengeContainer
set m_uiChallengeItem @ChallengeItems
object Menu/06_Social/Challenges/BtnGlobal: UIRadioBtn
set scriptWithMethodToInvoke @Menu/06_Social/Challenges:UIChallengeContainer
set methodToInvoke onButtonGlobal
object Menu/06_Social/Challenges/BtnBuddies: UIRadioBtn
set scriptWithMethodToInvoke @Menu/06_Social/Challenges:UIChallengeContainer
set methodToInvoke onButtonFriends
object ChallengeItems: UIMainMenuChallengeItems
prefab
" + Challenge("ChallengeItems/ChallengeItem00") + Challenge("ChallengeItems/ChallengeItem01") + @"
object Menu/06_Social/ChallengePopup: UIChallengePopup
object Menu/07_Credits: UIPanel UICredits
off
" + Back("07_Credits") + @"
object Menu/96_Profile: UIPanel UIProfile
off
" + Back("96_Profile") + @"
object Menu/96_Profile/BtnChangeProfileInfo: UIBtnChangePanel
set panelManager @Menu
set panel 97_ProfileUpdate
object Menu/96_Profile/BtnLogout: UIButton UILocalizationAutoSpriteControlBase
object Menu/97_ProfileUpdate: UIPanel UIProfileUpdateInfos
off
set m_pmMain @Menu
set m_pmLoading @Menu/97_ProfileUpdate/Loading
object Menu/97_ProfileUpdate/Loading: UIPanelManager
object Menu/97_ProfileUpdate/Loading/00_Loading: UIPanel
"; } }

		/// <summary>A menu page's way back to 00_Main.</summary>
		private static string Back(string page) { return "object Menu/" + page + "/BtnBack: UIBtnChangePanel\nset panelManager @Menu\nset panel 00_Main\n"; }

		/// <summary>A level list: back button (back names its scripts where the manager has no 00_Main), sort buttons (8, indexed without a check; first starts selected), search box, pages and the tile the controller copies.</summary>
		private static string LevelList(string p, string pm, string back = null, string first = null)
		{
			string sorts = string.Join(" ", new[] { "Official", "Local", "MostPlayed", "Newest", "BestRated", "SelfCreated", "Search", "Friends" }.Select(n => "@" + p + "/Sort/Sort" + n));
			return "object " + p + "/Header: SpriteText\nobject " + p + "/Loading: SpriteText\n"
				+ "object " + p + "/BtnBack: " + (back ?? "UIBtnChangePanel\nset panelManager @" + pm + "\nset panel 00_Main\ncomponent UILevelBack\nset m_uiLevelSort @" + p + "/Sort\n")
				+ "object " + p + "/Sort: UILevelSort\nset m_arrButtons [" + sorts + "]\nset m_stLoading @" + p + "/Loading\nset m_isPageSelect @" + p + "/Pages\nset m_searchBox @" + p + "/Search\n"
				+ string.Concat(sorts.Split(' ').Select(n => "object " + n.Substring(1) + ": UIRadioBtn\n" + (n.EndsWith("/Sort" + first) ? "set Value true\n" : "")))
				+ "object " + p + "/Pages: UIIntSelector\n"
				+ "object " + p + "/Search: UILevelSearchbox\nset m_pageSelector @" + p + "/Pages\nset m_arrSearchFilters [@" + p + "/Search/FilterName @" + p + "/Search/FilterPlayer]\n"
				+ Searchbox(p + "/Search") + "object " + p + "/Search/FilterName: UIRadioBtn\nobject " + p + "/Search/FilterPlayer: UIRadioBtn\n"
				+ "object " + p + "/Levels: UILevelContainerController\nset m_levelContainerStd @" + p + "/Levels/Level\nset m_pageSelector @" + p + "/Pages\nset m_stLoading @" + p + "/Loading\n"
				+ Container(p + "/Levels/Level", "UILevelContainerBtn", "set m_pmMain @" + pm + "\nfill m_stPlaycount " + p + "/Levels/Level/Playcount\nfill m_stUploadTime " + p + "/Levels/Level/UploadTime\n")
				+ "object " + p + "/Levels/Level/Playcount\nobject " + p + "/Levels/Level/UploadTime\n";
		}

		/// <summary>A search box's text field, with the grey hint text it looks up by name.</summary>
		private static string Searchbox(string p) { return "object " + p + "/TfSearch: UITextField\nobject " + p + "/TfSearch/grayed_text: SpriteText\n"; }

		/// <summary>A panel manager's child panels by name.</summary>
		private static string Panels(string p, params string[] names) { return string.Concat(names.Select(n => "object " + p + "/" + n + ": UIPanel\n")); }

		/// <summary>Pop-ups found with FindObjectOfType (achievement, message) and the song display, whose panel manager sits on it.</summary>
		private const string Displays = @"
object AchievementDisplay: UIPanelManager UIAchievementDisplay
set m_pmThis @AchievementDisplay
object AchievementDisplay/00_Hidden: UIPanel
object AchievementDisplay/01_Unlocked: UIPanel
object MessageDisplay: UIMessageDisplay
set m_pmThis @MessageDisplay/Panel
object MessageDisplay/Panel: UIPanelManager
object MessageDisplay/Panel/00_Message: UIPanel
object SongDisplay: UIPanelManager UISongController
set m_uiPanelSong @SongDisplay
object SongDisplay/00_Song: UIPanel
";

		/// <summary>The main camera follows the car.</summary>
		private const string Follow = "component TopDownCameraController\nset m_trFollow @Car\n";

		/// <summary>The ghost car (first: it awakes before the game mode, whose load event the test drive raises in its Awake), the game mode, and the plane prefab the level is drawn on (a unit quad from its corner, as the layers tile it).</summary>
		private static string Game(string mode, string sets, string ghost)
		{
			return "object Ghost: GhostController\n" + ghost + Body("Ghost")
				+ "object Game: " + mode + "\nset m_goPlanePrefab @PlanePrefab\nset m_ghostController @Ghost\nset m_uiPanelManagerMain @Drive\n"
				+ "set m_stCenter @Drive/01_Driving/Center\nset m_btnResetToLastCP @Drive/01_Driving/BtnResetToLastCP\nset m_uiController @Drive/01_Driving/Ingame\n" + sets
				+ "object Game/CPArrow: MeshRenderer\n"
				+ "object PlanePrefab: MeshFilter\nprefab\nset mesh.bounds 0,0,0 1,1,0\ncomponent MeshRenderer\ncomponent BoxCollider\nset center 0.5,0.5,0\nset size 1,1,0\n";
		}

		/// <summary>A car's graphics (renderers by part name) and trail holder.</summary>
		private static string Body(string p)
		{
			return "object " + p + "/Graphics\n" + string.Concat(new[] { "Body", "Light", "Misc", "Shadow", "Spoiler", "Wheels", "Windows" }.Select(n => "object " + p + "/Graphics/" + n + ": MeshRenderer\n"))
				+ "object " + p + "/ParticleTrailDummy\n";
		}

		/// <summary>The player's car named Car (UIIngameController finds it), with every input and buff script, its touch controls and the camera named UICamera.</summary>
		private static string Car(string setup, string overlay = "")
		{
			string t = "@Touch/";
			return "object Car: RealCarMovementController CollisionController\nset m_carCollision @Car/Collision\nset m_carCollisionMesh @Car/Collision\ncomponent Transform\nset localScale 1.35,2.88,1\ncomponent CarFXController\nset m_trGraphics @Car/Graphics\ncomponent CarAssign\n"
				+ "component KeyboardInputController\ncomponent GamepadInputController\ncomponent ScreenInputController\n"
				+ "set m_uiSteeringSlider " + t + "SteerSlider/Drag/Input\nset m_uiSteeringJoystick " + t + "SteerJoystick/Drag/Input\n"
				+ "set m_uiThrottleBrakeSlider " + t + "ThrottleSlider/Drag/Input\nset m_uiThrottleBrakeSliderInverted " + t + "ThrottleSliderInverted/Drag/Input\n"
				+ "set m_uiBtnThrottle " + t + "00_BtnContainerThrottle/Throttle/Input\nset m_uiBtnBrake " + t + "00_BtnContainerThrottle/Brake/Input\n"
				+ "set m_uiBtnBrakeScreen " + t + "ScreenBrakeBox/ScreenBrake/Input\nset m_uiBtnSteerLeft " + t + "00_BtnContainerSteer/SteerLeft/Input\nset m_uiBtnSteerRight " + t + "00_BtnContainerSteer/SteerRight/Input\n"
				+ string.Concat(typeof(BuffBase).Assembly.GetTypes().Where(b => b.IsSubclassOf(typeof(BuffBase))).OrderBy(b => b.Name).Select(b => "component " + b.Name + "\n"))
				+ Body("Car") + "object Car/BrakeTrail: TrailRenderer\n"
				+ "object Car/Collision: MeshFilter\nset mesh.bounds -5,0,-5 5,0,5\ncomponent MeshRenderer\nset material.mainTexture res:Car/Collision\n"
				+ "object UICamera: Camera\nset orthographic true\nobject Touch: UIPanelManager\n" + Panels("Touch", "00_Controls") + "object Touch/01_Overlay: UIPanel\n" + overlay
				+ "object Touch/Setup: ControlsSetup\n"
				+ "set m_arrSteeringTypes [" + t + "SteerSlider/Drag " + t + "00_BtnContainerSteer/SteerLeft " + t + "00_BtnContainerSteer/SteerRight " + t + "SteerJoystick/Drag]\n"
				+ "set m_arrThrottleBrakeTypes [" + t + "ThrottleSlider/Drag " + t + "00_BtnContainerThrottle/Throttle " + t + "00_BtnContainerThrottle/Brake " + t + "ScreenBrakeBox/ScreenBrake " + t + "ThrottleSliderInverted/Drag]\n"
				+ "set m_btnSteeringButtonsContainer " + t + "00_BtnContainerSteer\nset m_btnThrottleButtonsContainer " + t + "00_BtnContainerThrottle\n" + setup
				+ Touch("SteerSlider/Drag", "UIScreenSteerInput", "SteerType SLIDER", "NONE", "UISlider", true)
				+ Touch("SteerJoystick/Drag", "UIScreenSteerInput", "SteerType JOYSTICK", "NONE", "UIJoystick", true) + "object Touch/SteerJoystick/Drag/Input/Blocker: BoxCollider\n"
				+ Box("00_BtnContainerSteer", "-5") + Touch("00_BtnContainerSteer/SteerLeft", "UIScreenSteerInput", "SteerType BUTTONS", "LEFT_OR_THROTTLE", "UIButton", true)
				+ Touch("00_BtnContainerSteer/SteerRight", "UIScreenSteerInput", "SteerType BUTTONS", "RIGHT_OR_BRAKE", "UIButton", true) + Handles("00_BtnContainerSteer")
				+ Touch("ThrottleSlider/Drag", "UIScreenThrottleInput", "ThrottleBrakeType SLIDER", "NONE", "UISlider", true)
				+ Touch("ThrottleSliderInverted/Drag", "UIScreenThrottleInput", "ThrottleBrakeType SLIDER_INVERTED", "NONE", "UISlider", true)
				+ Box("00_BtnContainerThrottle", "5") + Touch("00_BtnContainerThrottle/Throttle", "UIScreenThrottleInput", "ThrottleBrakeType BUTTONS", "LEFT_OR_THROTTLE", "UIButton", true)
				+ Touch("00_BtnContainerThrottle/Brake", "UIScreenThrottleInput", "ThrottleBrakeType BUTTONS", "RIGHT_OR_BRAKE", "UIButton", true) + Handles("00_BtnContainerThrottle")
				+ Touch("ScreenBrakeBox/ScreenBrake", "UIScreenThrottleInput", "ThrottleBrakeType SCREEN", "NONE", "UIButton", false);
		}

		/// <summary>A touch control: its drag button with the script, its parent box, and the children found by name.</summary>
		private static string Touch(string p, string script, string type, string button, string input, bool own)
		{
			string box = p.Substring(0, p.LastIndexOf('/'));
			return (box.StartsWith("00_") ? "" : "object Touch/" + box + "\n") + "object Touch/" + p + ": UIButton\nset IsDraggable true\ncomponent " + script + "\nset " + type + "\nset ButtonType " + button + "\n"
				+ (own ? Handles(p) : "")
				+ "object Touch/" + p + "/Input: " + input + "\n";
		}

		/// <summary>The scale, move and lock children ControlsSetup looks up (the lock's state 0 "True" is locked, 1 "False" unlocked, as ControlsSetup sets and reads them).</summary>
		private static string Handles(string p)
		{
			return "object Touch/" + p + "/ScaleButton: UIButton\nobject Touch/" + p + "/MoveIcon: PackedSprite\nobject Touch/" + p + "/LockButton: UIStateToggleBtn\nset stateNames [True False]\n";
		}

		/// <summary>A box holding two touch buttons (at x, steering left and throttle right); its Handles are added after the buttons, as ControlsSetup frames children 0 and 1.</summary>
		private static string Box(string p, string x)
		{
			return "object Touch/" + p + ": UIButton\nset IsDraggable true\ncomponent Transform\nset localPosition " + x + ",0,0\n";
		}

		/// <summary>The race interface (GameMode's panels 00_Welcome, 01_Driving, 02_GameOver, 03_EscMenu).</summary>
		private static string Drive(string state)
		{
			string ghosts = string.Join(" ", Enum.GetNames(typeof(EGhostSelection)).Select(n => "@Drive/00_Welcome/Ghost" + n));
			return "object Drive: UIPanelManager\n" + state
				+ "object Drive/00_Welcome: UIPanel UIStateWelcome\nset m_arrFromGoldToNoneBtns [" + ghosts + "]\nset m_uiBtnSwitch @Drive/00_Welcome/BtnGo\n"
				+ "object Drive/00_Welcome/BtnGo: UIButton UIBtnSwitchState\nset m_toState DRIVING\n"
				+ string.Concat(ghosts.Split(' ').Select(g => "object " + g.Substring(1) + ": UIRadioBtn UIChooseGhostBtn\nset m_trBtnGo @Drive/00_Welcome/BtnGo\n"))
				+ "object Drive/01_Driving: UIPanel\nhide\nobject Drive/01_Driving/Ingame: UIIngameController\nset m_pmTutorial @Drive/01_Driving/Ingame/Tutorial\n"
				+ "object Drive/01_Driving/Ingame/TrCheckpointArrowOnscreen: MeshRenderer\nobject Drive/01_Driving/Ingame/Tutorial: UIPanelManager\n"
				+ Panels("Drive/01_Driving/Ingame/Tutorial", "00_Step", "01_Step", "02_Step", "03_Step")
				+ "object Drive/01_Driving/Center: SpriteText UITextFieldCenter\nobject Drive/01_Driving/CheckpointMarker: UICheckpointMarkerAnimation\n"
				+ "object Drive/01_Driving/00_MenuButton: UIBtnChangePanel\nset panelManager @Drive\nset panel 03_EscMenu\nset scriptWithMethodToInvoke @Drive/01_Driving/00_MenuButton:BtnPause\nset methodToInvoke DoAction\ncomponent BtnPause\nset m_bPause true\n"
				+ "object Drive/01_Driving/BtnResetToLastCP: UIButton\n"
				+ "object Drive/02_GameOver: UIPanel UIGameOverController\nhide\nset m_levelPreview @Drive/02_GameOver/Preview\nset m_reportBox @Drive/02_GameOver/ReportBox\n"
				+ "set m_goAchievedController @Drive/02_GameOver/Achieved\nset m_btnNextOfficial @Drive/02_GameOver/BtnNextOfficial\n"
				+ Preview("Drive/02_GameOver/Preview") + Highscore("Drive/02_GameOver/Highscore")
				+ "object Drive/02_GameOver/Achieved: UIGameOverAchievedController\n" + Medals("Author") + Medals("Me") + Medals("Other")
				+ "object Drive/02_GameOver/ReportBox: UIPanelManager UIReportBox\nset m_type TWO_BUTTONS\nset m_btnOk @Drive/02_GameOver/ReportBox/00_Report/BtnOk\nset m_btnCancel @Drive/02_GameOver/ReportBox/00_Report/BtnCancel\nset m_arrCategories [" + string.Join(" ", Enum.GetNames(typeof(EReportCategories)).Select(n => "@Drive/02_GameOver/ReportBox/00_Report/" + n)) + "]\n"
				+ Panels("Drive/02_GameOver/ReportBox", "00_Report") + string.Concat(Enum.GetNames(typeof(EReportCategories)).Select(n => "object Drive/02_GameOver/ReportBox/00_Report/" + n + ": UIRadioBtn\n"))
				+ string.Concat(new[] { "BtnOk", "BtnCancel" }.Select(b => "object Drive/02_GameOver/ReportBox/00_Report/" + b + ": UIBtnChangePanel\nset panelManager @Drive/02_GameOver/ReportBox\nset changeType Dismiss\n"))
				+ "object Drive/02_GameOver/BtnNextOfficial: UIButton UIBtnLoadNextOfficial\nset m_strScene InGame\n"
				+ "object Drive/02_GameOver/BtnMenu: UIButton UIBtnLoadSceneGalvomex\nset m_strScene MainMenu\n"
				+ "object Drive/02_GameOver/BtnRestart: UIButton UIBtnSwitchState\nset m_toState WELCOME\nset m_bResetState true\n"
				+ "object Drive/03_EscMenu: UIPanel\nhide\n"
				+ "object Drive/03_EscMenu/00_BtnContinue: UIBtnChangePanel\nset panelManager @Drive\nset panel 01_Driving\nset scriptWithMethodToInvoke @Drive/03_EscMenu/00_BtnContinue:BtnPause\nset methodToInvoke DoAction\ncomponent BtnPause\n"
				+ "object Drive/03_EscMenu/BtnRestart: UIButton UIBtnSwitchState\nset m_toState WELCOME\nset m_bResetState true\n"
				+ "object Drive/03_EscMenu/BtnMenu: UIButton UIBtnLoadSceneGalvomex\nset m_strScene MainMenu\n";
		}

		/// <summary>A medal display: one panel per EGhostSelection, brought in by index.</summary>
		private static string Medals(string who)
		{
			string p = "Drive/02_GameOver/Achieved/PmMedals" + who;
			return "object " + p + ": UIPanelManager\n" + Panels(p, Enum.GetNames(typeof(EGhostSelection)));
		}

		/// <summary>
		/// LevelEditor: the editor, its interface (00_Menu, 01_Editing, found by name "Interface") and one tool button per
		/// ToolBase script (erase and pick in every group, as they work on the active layer; its localisation ID is EDITOR_TOOLS_ and its name's words in capitals, connectors under SP_); the tools panel starts slid out (0,-500), where BtnLayerChange expects a hidden panel; the
		/// translate toggle's state 1 ("False", set when a tool is chosen) means drawing; paint type states Paint, Fill.
		/// </summary>
		private static string Editor
		{
			get
			{
				string e = "Interface/01_Editing/", g = e + "00_ToolsPanel/03_ButtonGroups/";
				string[] groups = { "00_General", "01_Terrain", "02_Doodads", "03_Street", "04_Specials" }, prefixes = { "", "ToolTR", "ToolDD", "ToolST", "ToolSP" };
				string[] tabs = { "00_BtnBackground", "01_BtnTerrain", "02_BtnDoodads", "03_BtnStreet", "04_BtnSpecials" };
				string s = "object Editor: LevelEditor\nset m_goPlanePrefab @PlanePrefab\nset m_stToolName @" + e + "05_ToolName\nset m_stToolTip @" + e + "Tooltip/Text\nobject Editor/BtnTranslate: UIStateToggleBtn\nset stateNames [True False]\n"
					+ "object Interface: UIPanelManager\nobject Interface/00_Menu: UIPanel\n"
					+ "object Interface/00_Menu/BtnNew: UIButton BtnEditorLoad\nset m_pmMain @Interface\n"
					+ "object Interface/00_Menu/BtnContinue: UIBtnChangePanel\nset panelManager @Interface\nset panel 01_Editing\ncomponent BtnEditorContinue\n"
					+ LevelList("Interface/00_Menu", "Interface", "UIButton UIBtnLoadSceneGalvomex\nset m_strScene MainMenu\n", "Newest")
					+ "object Interface/01_Editing: UIPanel\nhide\nobject " + e + "00_ToolsPanel: UIPanel Transform\nset localPosition 0,-500,0\nobject " + e + "00_ToolsPanel/03_ButtonGroups\n"
					+ string.Concat(groups.Select(n => "object " + g + n + ": UIPanel\n"))
					+ string.Concat(typeof(ToolBase).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ToolBase)) && !t.IsAbstract).OrderBy(t => t.Name)
						.SelectMany(t => (t == typeof(ToolErase) || t == typeof(ToolPick) ? groups : new[] { groups[Math.Max(0, Array.FindLastIndex(prefixes, x => t.Name.StartsWith(x)))] })
						.Select(n => "object " + g + n + "/" + t.Name + ": UIRadioBtn " + t.Name + " UILocalizationAutoSpriteControlBase\nset ID EDITOR_TOOLS_" + (t.Name.EndsWith("Connector") ? "SP_" : "")
							+ Regex.Replace(t.Name.Substring(4), "(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "_").ToUpperInvariant() + "\n")))
					+ string.Concat(tabs.Select((n, i) => "object " + e + n + ": UIPanelTab\nset panel @" + g + groups[i] + "\ncomponent BtnLayerChange\n"))
					+ "object " + e + "05_ToolName: SpriteText\n";
				return s + (@"object ~Settings: UISettings
set m_settingRotation @~Settings/Rotation
object ~Settings/UiColor00: GUI_EZColorPicker
object ~Settings/StbtnPaintType: UIStateToggleBtn
set stateNames [Paint Fill]
object ~Settings/Rotation: BtnsSettingsRotation
" + string.Concat(Enum.GetNames(typeof(ERotation)).Select(n => "object ~Settings/Rotation/" + n + ": UIRadioBtn\n")) + @"object ~LevelSettings: LevelEditorSettings
fill m_btnTestDrive ~CheckpointConnector
object ~LevelSettings/SliderLaps: UISliderGalvomex
set defaultValue 0.25
object ~BtnConnectCheckpoints: UIButton
set scriptWithMethodToInvoke @~CheckpointConnector:CheckpointConnectorMode
set methodToInvoke StartEditMode
object Drive/02_GameOver/BtnPublish: UIButton
set scriptWithMethodToInvoke @Game:ModeTestDrive
set methodToInvoke Publish
object Drive/02_GameOver/TfName: UITextField
object Drive/02_GameOver/Visibility
object Drive/02_GameOver/Visibility/Locked: UIRadioBtn
object Drive/02_GameOver/Visibility/Friends: UIRadioBtn
object Drive/02_GameOver/Visibility/Everypony: UIRadioBtn
object Drive/03_EscMenu/BtnEditor: UIButton
set scriptWithMethodToInvoke @Game:ModeTestDrive
set methodToInvoke EndTestDrive
object ~CheckpointConnector: UIPanel CheckpointConnectorMode
hide
set m_arrToDisable [@~00_ToolsPanel @~00_BtnBackground @~01_BtnTerrain @~02_BtnDoodads @~03_BtnStreet @~04_BtnSpecials @~BtnToggleAll @~BtnConnectCheckpoints @~BtnMenu]
fill m_btnUndo Editor
fill m_btnRevert Editor
object ~Tooltip: EditorTooltipToggle
set m_stTooltip @~Tooltip/Text
object ~Tooltip/Text: SpriteText
object ~BtnGenCenter: UIButton BtnGenCenter
object ~BtnToggleAll: UIStateToggleBtn BtnEditorToggleAll
set m_arrPanels [@~00_BtnBackground @~01_BtnTerrain @~02_BtnDoodads @~03_BtnStreet @~04_BtnSpecials]
object Interface/00_Menu/NewLevel: EditorNewSliderController
object ~ErrorText: UIErrorText
set m_pmError @~ErrorText/Panel
object ~ErrorText/Panel: UIPanelManager
object ~ErrorText/Panel/00_Error: UIPanel
object ~BtnMenu: UIBtnChangePanel
set panelManager @Interface
set panel 00_Menu
").Replace("~", e);
			}
		}

		/// <summary>ConfigControls: the two option boxes (steering, throttle), the drag area, BtnNext on the first panel and BtnBack, BtnTest, BtnQuit on the overlay.</summary>
		private const string ControlsSets = "set m_optionsSteering @Touch/00_Controls/OptionsSteering\nset m_optionsThrottleBrake @Touch/00_Controls/OptionsThrottle\nset m_uiDragArea @Touch/DragArea\n"
			+ "fill m_btnNext Touch/00_Controls\nfill m_btnBack Touch/01_Overlay\nfill m_btnTest Touch/01_Overlay\nfill m_btnQuit Touch/01_Overlay\n";

		private const string Controls = @"
object Touch/00_Controls/OptionsSteering: UIOptionsContainer
object Touch/00_Controls/OptionsSteering/BtnDisplay: UIStateToggleBtn
set stateLabels [Slider Buttons Joystick]
object Touch/00_Controls/OptionsThrottle: UIOptionsContainer
object Touch/00_Controls/OptionsThrottle/BtnDisplay: UIStateToggleBtn
object Touch/DragArea: UIDragArea
";

		/// <summary>Values the table's text cannot hold: the reset curve (0..1; an empty one never ends the reset), one FX set per surface, the rotation buttons, the background tool's picker (the settings' colour), the throttle labels.</summary>
		private static void Race(GameObject scene)
		{
			Transform t = scene.transform.Find("Game");
			if (t != null) SceneBuilder.Set(t.GetComponent<ModeSPLaps>(), "m_resetCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
			SceneBuilder.Set(scene.transform.Find("Car").GetComponent<CarFXController>(), "m_arrFXSettings",
				Enum.GetValues(typeof(CarFXController.EFXType)).Cast<CarFXController.EFXType>().Select(x => new CarFXController.FXSet { Type = x }).ToArray());
			t = scene.transform.Find("Interface/01_Editing/Settings/Rotation");
			if (t != null) SceneBuilder.Set(t.GetComponent<BtnsSettingsRotation>(), "m_arrRotationBtnMap",
				Enum.GetValues(typeof(ERotation)).Cast<ERotation>().Select(r => new BtnsSettingsRotation.Map { Rotation = r, Button = t.Find(r.ToString()).GetComponent<UIRadioBtn>() }).ToArray());
			t = scene.transform.Find("Interface/01_Editing/Settings/UiColor00");
			if (t != null) SceneBuilder.Set(scene.transform.Find("Interface/01_Editing/00_ToolsPanel/03_ButtonGroups/00_General/ToolBGColor").GetComponent<ToolBGColor>(), "ColorPicker", t.GetComponent<GUI_EZColorPicker>());
			t = scene.transform.Find("Touch/00_Controls/OptionsThrottle/BtnDisplay");
			if (t != null) t.GetComponent<UIStateToggleBtn>().stateLabels = new[] { "Slider", "Buttons", "Screen", "Slider Inverted" };
		}

		/// <summary>A level tile: its preview renderer, three medal sprites (indexed without a check) and its rating display.</summary>
		private static string Container(string path, string type, string sets = "")
		{
			return "object " + path + ": " + type + "\n" + sets
				+ "set m_rdLevelRating @" + path + "/Rating\n"
				+ "set m_arrBtnLevelRankings [@" + path + "/Bronze @" + path + "/Silver @" + path + "/Gold]\n"
				+ "object " + path + "/Rating: UIRatingDisplay\n"
				+ "object " + path + "/Bronze: PackedSprite\nobject " + path + "/Silver: PackedSprite\nobject " + path + "/Gold: PackedSprite\n";
		}

		/// <summary>A track's detail view: each medal time label in a box of its own, which the view hides when it shows no such time.</summary>
		private static string Preview(string path)
		{
			string[] medals = { "Gold", "Silver", "Bronze" };
			return Container(path, "UILevelContainerPreview", string.Concat(medals.Select(m => "fill m_stLevel" + m + "Time " + path + "/" + m + "Time\n")))
				+ string.Concat(medals.Select(m => "object " + path + "/" + m + "Time\n"));
		}

		/// <summary>The leaderboard: ranking rows found in its children (with 00_Rank, 01_Name, 02_Time) and its popup.</summary>
		private static string Highscore(string path)
		{
			string s = "object " + path + ": UIHighscoreController\nset m_highscorePopup @" + path + "/Popup\n"
				+ "object " + path + "/Popup: UIHighscorePopup\n";
			for (int i = 0; i < 10; i++)
			{
				string row = path + "/Rank" + i;
				s += "object " + row + ": UIButton UIRankingItem Transform\nset localPosition 0," + (-40 * i) + ",0\n"
					+ "object " + row + "/00_Rank: SpriteText\nobject " + row + "/01_Name: SpriteText\nobject " + row + "/02_Time: SpriteText\n";
			}
			return s;
		}

		/// <summary>A challenge row: its track image is a sprite.</summary>
		private static string Challenge(string path)
		{
			return "object " + path + ": UIChallengeItem\nset m_rendTrack @" + path + "/Track\nobject " + path + "/Track: MeshRenderer PackedSprite\n";
		}

		/// <summary>The main menu's preview tiles, one per list kind (ELevelSort), with their sprite image.</summary>
		private static string Tiles
		{
			get
			{
				string s = "";
				foreach (string sort in new[] { "OFFICIAL", "NEWEST", "BEST_RATED", "MOST_PLAYED", "FRIENDS", "DATE_PLAYED", "SELF_PUBLISHED", "SEARCH", "EDITOR" })
				{
					string p = "Menu/00_Main/Tile" + sort.Replace("_", "");
					s += "object " + p + ": UIMainMenuLevelBtn\nset m_levelSort " + sort + "\nset m_pmMain @Menu\nset m_rendImage @" + p + "/Image\n"
						+ "set m_stLevelSelectionHeader @Menu/01_LevelList/Header\nset m_searchBox @Menu/01_LevelList/Search\n"
						+ "object " + p + "/Image: MeshRenderer PackedSprite\n";
				}
				return s;
			}
		}

		/// <summary>Login: the language picker, one button per language file.</summary>
		private static string Splash
		{
			get
			{
				string[] l = Languages;
				return "object SplashScreen: SplashScreenManager\nset m_goLanguageSelect @SplashScreen/LanguageSelect\n"
					+ "set m_btnLanguageSelect [" + string.Join(" ", l.Select(c => "@SplashScreen/LanguageSelect/" + c)) + "]\n"
					+ "object SplashScreen/LanguageSelect\noff\n"
					+ string.Concat(l.Select(c => "object SplashScreen/LanguageSelect/" + c + ": UIButton\n"));
			}
		}
	}
}
