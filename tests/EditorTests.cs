/*
 * Exercises the level editor end to end through player commands. Tests open the LevelEditor scene,
 * pick tools by tapping tab and tool names, and place tiles by clicking grid cells. screen() turns
 * each cell into a screen point from the camera as it is at that moment. The results are read
 * straight from Level.Instance by layer and cell. Helpers build shared tracks (track, testDrive)
 * and steer the car to the finish (driveToGameOver). The publish test also reads the server's
 * stored tracks through the ServerStandIn alias's Program.Data.
 */
extern alias ServerStandIn;
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;
using static PlayerCommands;

/// <summary>The level editor through the player: the LevelEditor scene, taps on its buttons and clicks on the level grid.</summary>
[Collection("Game")]
public class EditorTests
{
	/// <summary>
	/// Every test starts from a new game; tests that need the server start it themselves.
	/// </summary>
	public EditorTests()
	{
		NewGame(true);
	}

	/// <summary>
	/// Casts the layer enum to the index GetTile takes. An empty cell gives null, which many
	/// asserts rely on.
	/// </summary>
	private static Tile tile(Level.ELayer layer, int x, int y) { return Level.Instance.GetTile((int)layer, x, y); }

	/// <summary>Opens the editor on a new level (size from the sliders, e.g. "0.25" for 8) and lets the camera settle.</summary>
	private static void newLevel(string sizeX = "0.5", string sizeY = "0.25")
	{
		// Slider fractions map to cell counts. The values used here give 0.25 → 8, 0.4 → 12, 0.5 →
		// 16 and 0.9 → 28, so the default level is 16 wide and 8 high (cells 0–15 by 0–7). The
		// wait lets the camera settle before any clicks.
		Scenes.Start("LevelEditor");
		run("type SliderSizeX " + sizeX, "type SliderSizeY " + sizeY, "tap BtnNew", "wait 60");
	}

	/// <summary>The screen point ("X Y") of the middle of grid cell (x, y), through the camera's view.</summary>
	private static string screen(int x, int y)
	{
		// The cell centre's offset from the camera is scaled so that one orthographicSize of world
		// distance becomes 360 screen units, then added to the point 640 360. For example, a
		// centre right at the camera gives "640 360", and one s right and s/2 down gives "1000
		// 180". Invariant formatting keeps a '.' decimal point whatever the machine's culture.
		Camera cam = Camera.mainCamera;
		float s = cam.orthographicSize;
		Vector2 p = Level.Instance.GetCenterPositionByGridPoint(x, y);
		return FormattableString.Invariant($"{640 + (p.x - cam.transform.position.x) / s * 360} {360 + (p.y - cam.transform.position.y) / s * 360}");
	}

	/// <summary>Clicks the middle of grid cells (x, y, x, y, ...).</summary>
	private static void click(params int[] xy)
	{
		// Expects x,y pairs; an odd count makes xy[i + 1] run past the end and throw.
		for (int i = 0; i < xy.Length; i += 2)
			run("click " + screen(xy[i], xy[i + 1]));
	}

	[Fact]
	public void NewLevelTakesSizeFromSlidersAndLapsAndCleanedName()
	{
		// Untouched sliders keep the size a new start has (16x16) and 3 laps.
		Config.USER_LEVEL_SIZE_X = Config.USER_LEVEL_SIZE_Y = 16;
		Scenes.Start("LevelEditor");
		run("tap BtnNew", "wait 5");
		Assert.Equal((16, 16, "3"), (Level.Instance.GridWidth, Level.Instance.GridHeight, find("SliderLaps/StText").GetComponent<SpriteText>().Text));
		newLevel("0.9", "0.4");
		Assert.Equal(28, Level.Instance.GridWidth);
		Assert.Equal(12, Level.Instance.GridHeight);
		// A slash typed into the name is dropped, so "My/Level" becomes "MyLevel". The laps slider
		// at 0.45 shows 5 laps.
		run("type TfName My/Level", "type SliderLaps 0.45");
		Assert.Equal("MyLevel", LevelEditorSettings.Instance.LevelName);
		Assert.Equal("5", find("SliderLaps/StText").GetComponent<SpriteText>().Text);
	}

	/// <summary>Counts the times its object is activated.</summary>
	private class Shown : MonoBehaviour { public int Count; private void OnEnable() { Count++; } }

	[Fact]
	public void TerrainPaintsWithItsColourAndFills()
	{
		newLevel();
		// Paints a rect in red at (0,0); the colour is read back from the tile's COLOR setting.
		run("tap 01_BtnTerrain", "tap ToolTRPaintRect", "type UiColor00 FF0000");
		click(0, 0);
		Assert.Equal(new Color32(255, 0, 0, 255), (Color32)tile(Level.ELayer.TERRAIN, 0, 0).GetSetting<Color>(EEditorSettings.COLOR));
		// StbtnPaintType switches the paint type before Water is picked, so the click at (3,2)
		// spreads water. After the wait, the far corner (15,7) and the neighbour (1,0) are water,
		// while the red cell (0,0) keeps its rect tile.
		run("tap StbtnPaintType", "tap 01_BtnTerrain", "tap ToolTRPaintWater");
		click(3, 2);
		run("wait 30");
		Assert.IsType<TRTileRect>(tile(Level.ELayer.TERRAIN, 0, 0));
		Assert.IsType<TRTileWater>(tile(Level.ELayer.TERRAIN, 15, 7));
		Assert.IsType<TRTileWater>(tile(Level.ELayer.TERRAIN, 1, 0));
	}

	[Fact]
	public void AutoStreetsPickStraightCurveTAndCrossing()
	{
		newLevel();
		run("tap 03_BtnStreet", "tap ToolSTStandardAuto");
		// Trace: a row runs from (4,5) to (8,5). Then (8,4) bends its end into a curve and (6,4)
		// branches its middle into a T. Later, (6,6) adds the fourth arm, which turns (6,5) into a
		// crossing.
		click(4, 5, 5, 5, 6, 5, 7, 5, 8, 5, 8, 4, 6, 4);
		Assert.IsType<STTileStraight>(tile(Level.ELayer.STREET, 4, 5));
		Assert.IsType<STTileCurve>(tile(Level.ELayer.STREET, 8, 5));
		Assert.IsType<STTileTCrossing>(tile(Level.ELayer.STREET, 6, 5));
		click(6, 6);
		Assert.IsType<STTileCrossing>(tile(Level.ELayer.STREET, 6, 5));
		// A narrow piece leaves the standard street beside it; its tool, tapped again, stays selected.
		run("tap 03_BtnStreet", "tap ToolSTNarrowAuto");
		click(4, 6);
		Assert.IsType<STTileStraight>(tile(Level.ELayer.STREET, 4, 5));
		Assert.IsAssignableFrom<NarrowStreetTile>(tile(Level.ELayer.STREET, 4, 6));
		run("tap 03_BtnStreet", "tap ToolSTNarrowAuto");
		Assert.True(find("ToolSTNarrowAuto").GetComponent<UIRadioBtn>().Value);
	}

	[Fact]
	public void SpecialsSitOnStreetsOrAreRefusedWithTheErrorText()
	{
		newLevel();
		// Counts each time the error panel is enabled, so one refusal can be told apart from
		// several.
		Shown error = find("ErrorText/Panel/00_Error").AddComponent<Shown>();
		run("tap 04_BtnSpecials", "tap ToolSPStart");
		// A start on an empty cell is refused: no tile appears, and the error shows exactly once.
		click(5, 5);
		Assert.Null(tile(Level.ELayer.SPECIAL, 5, 5));
		Assert.Equal(1, error.Count);
		Assert.True(error.gameObject.activeInHierarchy);
		// The drag paints the street along row 5 from (4,5) to (7,5); (6,5) lies on it.
		run("tap 03_BtnStreet", "tap ToolSTStandardAuto", "drag " + screen(4, 5) + " " + screen(7, 5));
		Assert.IsType<STTileStraight>(tile(Level.ELayer.STREET, 6, 5));
		// Back on the specials tab, the start must face along the street: the rotation pop-up asks for it.
		run("tap 04_BtnSpecials", "tap ToolSPStart");
		click(5, 5);
		Assert.Null(tile(Level.ELayer.SPECIAL, 5, 5));
		Assert.True(find("Rotation/LEFT").activeInHierarchy);
		run("tap Rotation/LEFT");
		// With LEFT picked, the same click now places the start. The checkpoint after it raises no
		// second error.
		click(5, 5);
		Assert.IsType<SPTileStart>(tile(Level.ELayer.SPECIAL, 5, 5));
		run("tap 04_BtnSpecials", "tap ToolSPCheckpoint");
		click(7, 5);
		Assert.IsType<SPTileCheckpoint>(tile(Level.ELayer.SPECIAL, 7, 5));
		Assert.Equal(1, error.Count);
	}

	[Fact]
	public void DoodadsEraseThenPickAndUndoRedo()
	{
		newLevel();
		// Places two green trees at (2,2) and (3,2); then the erase tool removes (2,2).
		run("tap 02_BtnDoodads", "tap ToolDDPaintTree", "type UiColor00 00FF00");
		click(2, 2, 3, 2);
		Assert.IsType<DDTileTree>(tile(Level.ELayer.DOODAD, 2, 2));
		run("tap 02_BtnDoodads", "tap ToolErase");
		click(2, 2);
		Assert.Null(tile(Level.ELayer.DOODAD, 2, 2));
		// Undo goes back one action at a time: first the erase is undone, then the (3,2) tree is
		// removed. Two redos replay both, leaving (3,2) a tree and (2,2) empty.
		run("tap BtnUndo");
		Assert.IsType<DDTileTree>(tile(Level.ELayer.DOODAD, 2, 2));
		run("tap BtnUndo");
		Assert.Null(tile(Level.ELayer.DOODAD, 3, 2));
		run("tap BtnRedo", "tap BtnRedo");
		Assert.Null(tile(Level.ELayer.DOODAD, 2, 2));
		Assert.IsType<DDTileTree>(tile(Level.ELayer.DOODAD, 3, 2));
		// The picker is set to blue first. Seeing green after picking the (3,2) tree shows that
		// the pick copied the tree's colour and selected its tool.
		run("type UiColor00 0000FF", "tap 02_BtnDoodads", "tap ToolPick");
		click(3, 2);
		Assert.IsType<ToolDDPaintTree>(LevelEditor.Instance.ActiveTool);
		Assert.Equal(new Color32(0, 255, 0, 255), (Color32)find("UiColor00").GetComponent<GUI_EZColorPicker>().PaletteColor);
	}

	/// <summary>Rules slips: a booster one step on from a T-crossing turned BOTTOM; a street paint after a fill is its own undo step; the first pipe turns to match its neighbour.</summary>
	[Fact]
	public void BoosterOnTurnedTCrossingStreetUndoAfterFillAndFirstPipeTurns()
	{
		newLevel();
		// With the paint-type switch on, the one click at (0,0) covers the level out to (15,7)
		// with rect terrain.
		run("tap 01_BtnTerrain", "tap ToolTRPaintRect", "tap StbtnPaintType");
		click(0, 0);
		run("wait 40", "tap 03_BtnStreet", "tap ToolSTStandardAuto");
		click(4, 5, 5, 5, 6, 5);
		// Undo right after three street clicks removes only (6,5). The street at (5,5) and the
		// terrain fill stay, so each street click is its own undo step.
		run("tap BtnUndo");
		Assert.Null(tile(Level.ELayer.STREET, 6, 5));
		Assert.IsType<STTileStraight>(tile(Level.ELayer.STREET, 5, 5));
		Assert.IsType<TRTileRect>(tile(Level.ELayer.TERRAIN, 15, 7));
		// A T-crossing turned BOTTOM goes at (10,2). The rotation is set to LEFT before the
		// booster is picked, and the booster must still be accepted on that cell.
		run("tap 03_BtnStreet", "tap ToolSTStdTCrossing", "tap Rotation/BOTTOM");
		click(10, 2);
		run("tap Rotation/LEFT", "tap 04_BtnSpecials", "tap ToolSPBooster");
		click(10, 2);
		Assert.IsType<SPTileBooster>(tile(Level.ELayer.SPECIAL, 10, 2));
		run("tap 02_BtnDoodads", "tap ToolDDPaintPipes");
		// Pipes go at (2,2), (3,2) and (4,2) along x. The check is on (2,2), the one placed first.
		click(2, 2, 3, 2, 4, 2);
		Assert.Equal(ERotation.LEFT, tile(Level.ELayer.DOODAD, 2, 2).GetSetting<ERotation>(EEditorSettings.ROTATION));
	}

	[Fact]
	public void LayerTabsSwitchLayerAndToolsToggleAllAndTooltips()
	{
		newLevel();
		run("tap 03_BtnStreet");
		// Tabs map to layers by index: street is layer 2 and terrain is layer 0.
		Assert.Same(Level.Instance.GetLayer(2), LevelEditor.Instance.ActiveLayer);
		Assert.True(find("03_Street/ToolSTStandardAuto").activeInHierarchy);
		run("tap 01_BtnTerrain");
		Assert.Same(Level.Instance.GetLayer(0), LevelEditor.Instance.ActiveLayer);
		Assert.True(find("01_Terrain/ToolTRPaintRect").activeInHierarchy);
		// Tapping the open tab again folds its tool list; a third tap unfolds it.
		run("tap 01_BtnTerrain");
		Assert.False(find("01_Terrain/ToolTRPaintRect").activeInHierarchy);
		run("tap 01_BtnTerrain");
		Assert.True(find("01_Terrain/ToolTRPaintRect").activeInHierarchy);
		// Toggle All hides every tab group, and a second tap shows them all again.
		run("tap BtnToggleAll");
		Assert.False(find("03_Street").activeInHierarchy || find("01_Terrain").activeInHierarchy);
		run("tap BtnToggleAll");
		Assert.True(find("03_Street").activeInHierarchy && find("04_Specials").activeInHierarchy);
		run("tap ToolSTStandardAuto");
		Assert.Equal("Street: Draw a street; curves and crossings fit themselves.", find("05_ToolName").GetComponent<SpriteText>().Text + ": " + find("Tooltip/Text").GetComponent<SpriteText>().Text);
		Assert.True(find("Tooltip/Text").activeInHierarchy);
		// Folding the tooltip hides its text and writes 0 under RAB_EditorTooltips. The read
		// defaults to 1, so 0 can only come from that write.
		run("tap Tooltip/BtnFold");
		Assert.False(find("Tooltip/Text").activeInHierarchy);
		Assert.Equal(0, PlayerPrefs.GetInt("RAB_EditorTooltips", 1));
	}

	private static string header() { return find("Header").GetComponent<SpriteText>().Text; }
	private static string loc(string id) { return Localization.GetLocalizationItem(id).Text; }

	/// <summary>Taps the editor list's tile of the level file NAME.bytes (its preview button, or another of its buttons).</summary>
	private static void tapLevel(string name, string button = "BtnLevelPreview")
	{
		// Finds the list entry whose file path ends in "/NAME.bytes". Single throws if none or
		// several match, so names must be unique in the list. Tap is called on the button
		// directly, and the wait lets the action finish.
		UILevelContainerBtn b = UnityEngine.Object.FindObjectsOfType(typeof(UILevelContainerBtn)).Cast<UILevelContainerBtn>().Single(c => c.ConnectedLevelData.FilePath.EndsWith("/" + name + ".bytes"));
		b.transform.Find(button).GetComponent<AutoSpriteControlBase>().Tap();
		run("wait 10");
	}

	[Fact]
	public void SaveAsksBeforeOverwritingLoadContinueAndDelete()
	{
		newLevel();
		run("tap 02_BtnDoodads", "tap ToolDDPaintTree");
		click(1, 1);
		// The first save under a new name completes at once.
		run("type TfName Track1", "tap BtnSave");
		Assert.Equal(loc("EDITOR_MESSAGE_SAVE_COMPLETE_HEADER"), header());
		run("tap BtnOk");
		string file = Path.Combine(Config.LEVEL_PATH, "editor", "Track1.bytes");
		Assert.True(File.Exists(file));
		run("tap 02_BtnDoodads", "tap ToolDDPaintTree");
		click(2, 2);
		// Saving again under the same name asks before overwriting; two OKs confirm and then
		// close.
		run("tap BtnSave");
		Assert.Equal(loc("EDITOR_MESSAGE_SAVE_HEADER"), header());
		run("tap BtnOk", "tap BtnOk");

		// Bad.bytes is a valid copy for now; it is damaged below, just before it is opened.
		string bad = Path.Combine(Config.LEVEL_PATH, "editor", "Bad.bytes");
		File.Copy(file, bad);
		// Continue must return to the very same open level, not reload it.
		Level open = Level.Instance;
		run("tap 01_Editing/BtnMenu", "tap BtnContinue");
		Assert.True(find("01_Editing").activeInHierarchy);
		Assert.Same(open, Level.Instance);
		// Sorting by official levels lists "First Glimpse" once the loading indicator is gone.
		run("tap 01_Editing/BtnMenu", "tap Sort/SortOfficial");
		Assert.False(find("00_Menu/Loading").activeSelf);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(UILevelContainerBtn)).Cast<UILevelContainerBtn>(), c => c.ConnectedLevelData != null && c.ConnectedLevelData.Name == "First Glimpse");
		run("tap Sort/SortLocal", "tap Sort/SortNewest");
		tapLevel("Track1");
		Assert.True(find("01_Editing").activeInHierarchy);
		// Opening Track1 replaces the level object, and both saved trees are there.
		Assert.NotSame(open, Level.Instance);
		Assert.IsType<DDTileTree>(tile(Level.ELayer.DOODAD, 1, 1));
		Assert.IsType<DDTileTree>(tile(Level.ELayer.DOODAD, 2, 2));

		// Three bytes are not a level. Opening the file shows the load error, and (1,1) no longer
		// holds Track1's tree.
		File.WriteAllBytes(bad, new byte[] { 1, 2, 3 });
		run("tap 01_Editing/BtnMenu");
		tapLevel("Bad");
		Assert.Equal(loc("EDITOR_MESSAGE_LOADERROR_HEADER"), header());
		run("tap BtnOk");
		Assert.Null(tile(Level.ELayer.DOODAD, 1, 1));

		run("tap 01_Editing/BtnMenu", "tap Sort/SortNewest");
		// Deleting needs the toggle first, then the delete button and a confirmation; only then is
		// the file gone.
		tapLevel("Track1", "BtnToggleDelete");
		tapLevel("Track1", "BtnDelete");
		Assert.Equal(loc("MENU_MESSAGE_DELETE_LVL_HEADER"), header());
		run("tap BtnOk");
		Assert.False(File.Exists(file));
	}

	[Fact]
	public void BackgroundColourChangesTheLevelAndIsSaved()
	{
		newLevel();
		// Hex 0A141E is 10, 20, 30, and the camera background takes it at once.
		run("tap 00_BtnBackground", "tap ToolBGColor", "type UiColor00 0A141E");
		Assert.Equal(new Color32(10, 20, 30, 255), (Color32)Camera.mainCamera.backgroundColor);
		// A new level falls back to white; reopening the saved Colour level brings the colour back
		// from the file.
		run("type TfName Colour", "tap BtnSave", "tap BtnOk", "tap 01_Editing/BtnMenu", "tap BtnNew", "wait 5");
		Assert.Equal(new Color32(255, 255, 255, 255), (Color32)Camera.mainCamera.backgroundColor);
		run("tap 01_Editing/BtnMenu", "tap Sort/SortNewest");
		tapLevel("Colour");
		Assert.Equal(new Color32(10, 20, 30, 255), (Color32)Camera.mainCamera.backgroundColor);
	}

	[Fact]
	public void DragPansAndCentreCameraEasesTheViewBackToTheLevelsMiddle()
	{
		newLevel();
		Transform cam = Camera.mainCamera.transform;
		Vector3 centre = cam.position;
		// The drag moves 300 left and 100 up in screen units, and the camera moves more than 300
		// right and 100 down in world units.
		run("drag 640 360 340 460 1");
		Assert.True(cam.position.x > centre.x + 300 && cam.position.y < centre.y - 100);
		// After the wait, the camera must be exactly back at its starting position.
		run("tap BtnGenCenter", "wait 60");
		Assert.Equal(centre, cam.position);
	}

	/// <summary>A street from (4,5) to (8,5) with the start at (5,5) and a checkpoint at (7,5).</summary>
	private static void track()
	{
		run("tap 03_BtnStreet", "tap ToolSTStandardAuto");
		click(4, 5, 5, 5, 6, 5, 7, 5, 8, 5);
		run("tap 04_BtnSpecials", "tap ToolSPStart", "tap Rotation/LEFT");
		click(5, 5);
		run("tap 04_BtnSpecials", "tap ToolSPCheckpoint");
		click(7, 5);
	}

	[Fact]
	public void ConnectorOrdersCheckpointsWithRevertAndTestDriveNeedsThem()
	{
		newLevel();
		// Without a start, connecting is refused with the no-start message and the button stays.
		run("tap BtnConnectCheckpoints");
		Assert.Equal(loc("EDITOR_MESSAGE_NOSTART_HEADER"), header());
		run("tap BtnOk");
		Assert.True(find("BtnConnectCheckpoints").activeInHierarchy);
		track();
		// Connecting then leaves both checkpoints unordered, so the test drive is refused with the
		// checkpoint message and the connector stays open.
		run("tap 04_BtnSpecials", "tap ToolSPCheckpoint");
		click(8, 5);
		run("tap BtnConnectCheckpoints", "tap BtnTestDrive");
		Assert.Equal(loc("EDITOR_MESSAGE_NOSTART_HEADER_CP"), header());
		run("tap BtnOk");
		Assert.True(find("CheckpointConnector").activeInHierarchy);
		// The connector hides the tools, layer tabs and menu until the editor comes back from the test drive.
		string[] editing = { "BtnConnectCheckpoints", "00_BtnBackground", "03_BtnStreet", "04_BtnSpecials", "BtnToggleAll", "01_Editing/BtnMenu" };
		Assert.All(editing, n => Assert.False(find(n).activeInHierarchy));
		// Order numbers count from 0 in click order, so clicking (7,5) then (8,5) gives (8,5) the
		// 1. Revert sets them all back to -1.
		click(7, 5, 8, 5);
		Assert.Equal(1, tile(Level.ELayer.SPECIAL, 8, 5).GetSetting<int>(EEditorSettings.INT_FIELD));
		run("tap Editor/BtnRevert");
		Assert.Equal(-1, tile(Level.ELayer.SPECIAL, 7, 5).GetSetting<int>(EEditorSettings.INT_FIELD));
		// Clicked the other way round, (7,5) gets 1. Undo takes back only the last click, so (7,5)
		// returns to -1; clicking it again leaves (8,5) at 0 and (7,5) at 1.
		click(8, 5, 7, 5);
		Assert.Equal(1, tile(Level.ELayer.SPECIAL, 7, 5).GetSetting<int>(EEditorSettings.INT_FIELD));
		run("tap Editor/BtnUndo");
		Assert.Equal(-1, tile(Level.ELayer.SPECIAL, 7, 5).GetSetting<int>(EEditorSettings.INT_FIELD));
		click(7, 5);

		// The test drive hides the editor interface, and held throttle puts the race in DRIVING.
		run("tap BtnTestDrive", "wait 10");
		Assert.False(find("Interface").activeInHierarchy);
		run("axis Throttle Keyboard 1 30");
		Assert.Equal(EGameState.DRIVING, GameMode.Instance.GameState);
		// Leaving the drive through the menu restores every control the connector hid, with the
		// level untouched.
		run("tap 00_MenuButton", "tap BtnEditor");
		Assert.True(find("01_Editing").activeInHierarchy);
		Assert.All(editing, n => Assert.True(find(n).activeInHierarchy));
		Assert.IsType<SPTileStart>(tile(Level.ELayer.SPECIAL, 5, 5));

		// The saved track, opened from the list the editor starts with, drives too.
		run("type TfName Connected", "tap BtnSave", "tap BtnOk");
		Scenes.Start("LevelEditor");
		// A track loaded from the list keeps its saved order, so connecting and test-driving need
		// no clicks.
		tapLevel("Connected");
		run("tap BtnConnectCheckpoints", "tap BtnTestDrive", "wait 10", "axis Throttle Keyboard 1 30");
		Assert.Equal(EGameState.DRIVING, GameMode.Instance.GameState);
	}

	[Fact]
	public void PortalConnectorPairsPortalsByDragging()
	{
		newLevel();
		run("tap 03_BtnStreet", "tap ToolSTStandardAuto");
		// Lays two three-cell streets far apart to carry the portals.
		click(2, 2, 3, 2, 4, 2, 10, 5, 11, 5, 12, 5);
		run("tap 04_BtnSpecials", "tap ToolSPPortal", "tap Rotation/LEFT");
		click(3, 2, 11, 5, 4, 2);
		SPTilePortal a = (SPTilePortal)tile(Level.ELayer.SPECIAL, 3, 2), b = (SPTilePortal)tile(Level.ELayer.SPECIAL, 11, 5);
		// Dragging from one portal to another pairs them: both get the same pair number and
		// PortalMapping holds the pair. The unpaired portal at (4,2) keeps -1.
		run("tap 00_BtnBackground", "tap ToolPortalConnector", "drag " + screen(3, 2) + " " + screen(11, 5));
		Assert.Contains(SPTilePortal.PortalMapping, pc => pc.Contains(a) && pc.Other(a) == b);
		Assert.NotEqual(-1, a.GetSetting<int>(EEditorSettings.INT_FIELD));
		Assert.Equal(a.GetSetting<int>(EEditorSettings.INT_FIELD), b.GetSetting<int>(EEditorSettings.INT_FIELD));
		Assert.Equal(-1, tile(Level.ELayer.SPECIAL, 4, 2).GetSetting<int>(EEditorSettings.INT_FIELD));
	}

	/// <summary>A one-lap track on terrain: the start on a street at (7,1), a connected checkpoint on a street at (7,5); then the test drive.</summary>
	private static void testDrive()
	{
		// The paint-type switch is on for the terrain click and off again before the streets are
		// drawn.
		run("tap 01_BtnTerrain", "tap ToolTRPaintRect", "tap StbtnPaintType");
		click(0, 0);
		run("wait 40", "tap StbtnPaintType", "tap 03_BtnStreet", "tap ToolSTStandardAuto");
		click(6, 1, 7, 1, 8, 1, 6, 5, 7, 5, 8, 5);
		run("tap 04_BtnSpecials", "tap ToolSPStart", "tap Rotation/LEFT");
		click(7, 1);
		run("tap 04_BtnSpecials", "tap ToolSPCheckpoint");
		click(7, 5);
		// A fresh name on each call. The laps slider goes to 0, and the only checkpoint is ordered
		// before the drive starts.
		run("type TfName Loop" + Guid.NewGuid().ToString("N").Substring(0, 6), "type SliderLaps 0", "tap BtnConnectCheckpoints");
		click(7, 5);
		run("tap BtnTestDrive", "wait 10");
	}

	/// <summary>Drives to each next checkpoint (throttle, steering towards it) until the race is over.</summary>
	private static void driveToGameOver()
	{
		// Reads the private next-checkpoint field by reflection. GameMode.Instance must be a
		// ModeSPLaps, or GetValue throws.
		System.Reflection.FieldInfo next = typeof(ModeSPLaps).GetField("m_v2NextCheck", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Transform car = find("Car").transform;
		// Runs for at most 6000 frames and stops as soon as the state leaves DRIVING.
		for (int i = 0; i < 6000 && GameMode.Instance.GameState == EGameState.DRIVING; i++)
		{
			// sin is the cross product of the car's heading with the vector to the target, divided
			// by that vector's length plus 1; the +1 avoids dividing by zero at the target. With
			// heading (0,1) and target (-10,0), sin is 10/11 ≈ 0.91: steering clamps to -1, and
			// throttle is held only below speed 80. A target straight ahead gives 0, so there is
			// no steering and full throttle.
			Vector2 to = (Vector2)next.GetValue(GameMode.Instance) + new Vector2(40.96f, 40.96f) - (Vector2)car.position;
			float sin = (car.up.x * to.y - car.up.y * to.x) / (to.magnitude + 1f);
			Input.SetAxis("Steering Keyboard", Mathf.Clamp(-sin * 5f, -1f, 1f));
			Input.SetButton("Throttle Keyboard", Math.Abs(sin) < 0.3f || RealCarMovementController.Instance.Speed < 80f);
			Commands.Frames(1);
		}
		// Inputs are released so they do not carry into later steps; the race must have ended in
		// GAMEOVER.
		Input.SetAxis("Steering Keyboard", 0f);
		Input.SetButton("Throttle Keyboard", false);
		Assert.Equal(EGameState.GAMEOVER, GameMode.Instance.GameState);
		run("wait 300");
	}

	[Fact]
	public void PublishAfterTestDriveUploadsWithGhostAndVisibilityOnce()
	{
		// Needs a real account: the server is started, any current account is cleared, and
		// StayOffline is turned off whatever an earlier test left.
		ServerFixture.Start();
		ClearAccount();
		IdentityHandler.StayOffline = false;
		string name = "Ed" + Guid.NewGuid().ToString("N").Substring(0, 6);
		try
		{
			Scenes.Start("Login");
			run("tap en", "tap 00_LoginPanel/BtnRegister", "type 01_RegisterPanel/TextName " + name, "type 01_RegisterPanel/TextPassword pw", "type 01_RegisterPanel/TextPasswordTwice pw",
				"type 01_RegisterPanel/TextMail " + name + "@example.org", "tap 01_RegisterPanel/BtnRegister", "wait 2", "tap BtnOk",
				"type 00_LoginPanel/TextName " + name, "type 00_LoginPanel/TextPassword pw", "tap 00_LoginPanel/BtnLogin", "wait 5", "tap BtnCancel", "wait 150", "tap BtnEditor", "wait 100");
			run("type SliderSizeX 0.5", "type SliderSizeY 0.25", "tap BtnNew", "wait 60");
			testDrive();
			driveToGameOver();
			// A test drive does not count as a driven track.
			Assert.Equal(0, Statistics.TracksDriven);
			run("tap Visibility/Friends", "tap BtnPublish");
			Assert.Equal(loc("EDITOR_MESSAGE_PUBLISH_INFO_HEADER"), header());
			run("tap BtnOk", "wait 5");
			Assert.Equal(loc("EDITOR_MESSAGE_PUBLISH_FIN_HEADER"), header());
			// The server's data must hold exactly one track by this player, marked for friends and
			// with a non-empty ghost.
			ServerStandIn::Track t = ServerStandIn::Program.Data.Tracks.Single(x => x.Author == IdentityHandler.PlayerId);
			Assert.Equal((int)EditFlags.FRIENDS, t.Edit);
			Assert.NotEmpty(t.Ghost);
			run("tap BtnOk", "wait 5");
			Assert.True(find("01_Editing").activeInHierarchy);

			// A second test drive and publish of the same level is refused as already submitted.
			run("tap BtnConnectCheckpoints", "tap BtnTestDrive", "wait 10");
			driveToGameOver();
			run("tap BtnPublish", "tap BtnOk", "wait 5");
			Assert.Equal(loc("EDITOR_MESSAGE_PUBLISH_ERR_SUBMITTED_HEADER"), header());
		}
		finally
		{
			// The account is cleared even on failure, so it does not carry into other tests.
			ClearAccount();
		}
	}

	[Fact]
	public void PixelateTurnsThePictureIntoTerrainOrCancelKeepsTheLevel()
	{
		// A 64x32 PNG of solid blue is written to the data folder.
		Texture2D pic = new Texture2D(64, 32);
		pic.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 255, 255), 64 * 32).ToArray());
		string file = Path.Combine(Application.persistentDataPath, "picture.png");
		File.WriteAllBytes(file, pic.EncodeToPNG());
		try
		{
			newLevel();
			run("tap 02_BtnDoodads", "tap ToolDDPaintTree");
			click(1, 1);
			// With no picture file set, pixelate changes nothing: the tree stays and the terrain
			// stays empty.
			Environment.SetEnvironmentVariable("GAME_PICTURE_FILE", null);
			run("tap 01_BtnTerrain", "tap ToolTRPixelate", "wait 30");
			Assert.IsType<DDTileTree>(tile(Level.ELayer.DOODAD, 1, 1));
			Assert.Null(tile(Level.ELayer.TERRAIN, 3, 3));
			// With the picture, terrain (3,3) becomes blue with alpha 191, and the doodad layer
			// keeps its tree.
			Environment.SetEnvironmentVariable("GAME_PICTURE_FILE", file);
			run("tap 01_BtnTerrain", "tap ToolTRPixelate", "wait 60");
			Assert.IsType<DDTileTree>(tile(Level.ELayer.DOODAD, 1, 1));
			Assert.Equal(new Color32(0, 0, 255, 191), (Color32)tile(Level.ELayer.TERRAIN, 3, 3).GetSetting<Color>(EEditorSettings.COLOR));
			// Back in the editor from the main menu, a picture reopens the level once.
			run("tap 01_Editing/BtnMenu", "tap BtnBack", "wait 100", "tap BtnEditor", "wait 100", "tap BtnNew", "wait 60");
			int loads = 0;
			Action onLoad = () => loads++;
			Level.OnLevelLoadFinished += onLoad;
			run("tap 01_BtnTerrain", "tap ToolTRPixelate", "wait 60");
			// The handler is removed right away, so it counts only this one pixelate.
			Level.OnLevelLoadFinished -= onLoad;
			Assert.Equal(1, loads);
		}
		finally { Environment.SetEnvironmentVariable("GAME_PICTURE_FILE", null); }
	}
}
