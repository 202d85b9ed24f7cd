using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is MonoBehaviour for a level editor.
/// It handles all GUI-interaction and tools.</summary>
public class LevelEditor : MonoBehaviour
{
    /// <summary>
    /// GameObject transparent plane prefab of the plane for the grid.</summary>
    [SerializeField]
    GameObject m_goPlanePrefab;

    /// <summary>
    /// Texture2D of the grid texture to tile.</summary>
    [SerializeField]
    Texture2D m_txGrid;

    /// <summary>
    /// SpriteText for the name of the active tool.</summary>
    [SerializeField]
    SpriteText m_stToolName;

    /// <summary>
    /// SpriteText for the tooltip of the active tool.</summary>
    [SerializeField]
    SpriteText m_stToolTip;

    /// <summary>
    /// StateToggle between tools translating the camera and drawing with the tool.</summary>
    [SerializeField]
    UIStateToggleBtn m_btnTranslate;

    /// <summary>
    /// UIButton to undo.</summary>
    [SerializeField]
    UIButton m_btnUndo;

    /// <summary>
    /// UIButton to redo.</summary>
    [SerializeField]
    UIButton m_btnRedo;

    /// <summary>
    /// UIButton to revert.</summary>
    [SerializeField]
    UIButton m_btnRevert;

    /// <summary>
    /// LevelEditorInput script handling all user input.</summary>
    public LevelEditorInput InputScript { get; private set; }

    /// <summary>
    /// LevelEditor singleton script instance.</summary>
    static public LevelEditor Instance { get; private set; }

    /// <summary>
    /// Layer reference for the current active layer.</summary>
    public Layer ActiveLayer { get; private set; }

    /// <summary>
    /// Reference to camera (aka Camera.main)</summary>
    public Camera CameraMain { get; private set; }

    /// <summary>
    /// The current active tool.</summary>
    public ToolBase ActiveTool {
        get {
            return m_activeTool;
        }
        set {
            // Setting the same tool again changes nothing, so it stays selected.
            if (m_activeTool != value) {
                if (m_activeTool != null)
                    m_activeTool.Deselect();
                m_activeTool = value;

                if (m_activeTool != null) {
                    // Choosing a tool forces the toggle to its drawing state so the tool can be
                    // used at once.
                    m_btnTranslate.SetToggleState(1, true);
                    m_stToolName.Text = m_activeTool.Name;
                    m_stToolTip.Text = m_activeTool.Tooltip;
                    m_activeTool.Init();
                }
                else {
                    setToolText();
                }
            }
        }
    }
    Localization.XML.Item m_locaXML;

    /// <summary>
    /// GameObject transparent plane prefab of the plane for the grid.</summary>
    public GameObject PlanePrefab { get { return m_goPlanePrefab; } }
    /// <summary>
    /// Switches the grid vizibility on and off.</summary>
    public bool GridEnabled {
        get { return m_goGrid.activeSelf; }
        set { m_goGrid.SetActive(value); }
    }

    //list of the tools for easy iteration
    ToolBase[] m_arrTools;

    //current active tool
    ToolBase m_activeTool;

    //reference to the grid gameobject
    GameObject m_goGrid;

    //list of undo states stacked put
    List<UndoState> m_liUndoStates;

    //current state of an undo
    int m_iCurrentUndoState;

    //true if something changed with this state
    bool m_bChangeRecognized;

    /// <summary>
    /// Holds a full copy of all four tile layers; Used is set once an undo has moved back onto this
    /// state.
    /// </summary>
    private class UndoState
    {
        public bool Used;
        public Tile[][,] Tiles = new Tile[4][,];
    }

    #region Initialization methods

    /// <summary>
    /// Sets stuff up.</summary>
    void Awake()
    {
        // A second editor in the scene destroys itself, so Instance always points at the first
        // one.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.033333335f;
        Instance = this;
        CameraMain = Camera.mainCamera;
        // Half the screen height in world units shows the scene at one unit per pixel, e.g. 768
        // pixels high gives size 384.
        CameraMain.orthographicSize = Screen.height / 2;
        InputScript = Camera.mainCamera.gameObject.AddComponent<LevelEditorInput>();
        InputScript.TranslateBtn = m_btnTranslate;
        // The tool list is taken once here, so tools added to the scene later are never found by
        // UseToolPick.
        m_arrTools = FindSceneObjectsOfType(typeof(ToolBase)) as ToolBase[];

        m_btnUndo.scriptWithMethodToInvoke = this;
        m_btnUndo.methodToInvoke = "Undo";
        m_btnRedo.scriptWithMethodToInvoke = this;
        m_btnRedo.methodToInvoke = "Redo";
    }

    /// <summary>
    /// Starts editing the given level or a new one if there is no level file.</summary>
    /// <param name="dat">LevelData of the level to edit.</param>
    /// <param name="onLevelLoaded">Callback when the level has been loaded.</param>
    public void StartEdit(LevelData dat, Action<bool> onLevelLoaded)
    {
        // The previous tool is dropped without going through ActiveTool, so no tool text or Init
        // runs for it.
        if (m_activeTool != null)
        {
            m_activeTool.Deselect();
            m_activeTool = null;
        }
        // The history starts empty; the first state is added only once the level has loaded.
        m_liUndoStates = new List<UndoState>();
        m_iCurrentUndoState = 0;
        m_bChangeRecognized = false;
        m_btnRevert.gameObject.SetActive(false);
        m_btnUndo.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        m_btnRedo.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        SetActiveLayer("00_BtnBackground");
        setToolText();

        try
        {
            if (dat == null || string.IsNullOrEmpty(dat.FilePath))
            {
                createNewLevel();
                onLevelLoaded(true);
                // A new level is built in one step, so the load-finished handler is called
                // directly to record the first undo state.
                Level_OnLevelLoadFinished();
            }
            else
            {
                Level.LoadLevel(dat, m_goPlanePrefab, onLevelLoaded);
                // Removing before adding keeps a single subscription when StartEdit is called more
                // than once.
                Level.OnLevelLoadFinished -= Level_OnLevelLoadFinished;
                Level.OnLevelLoadFinished += Level_OnLevelLoadFinished;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            UIMessageBox.ShowMessage("EDITOR_MESSAGE_LOADERROR_HEADER", "EDITOR_MESSAGE_LOADERROR_SIDE_HEADER", "EDITOR_MESSAGE_LOADERROR_BTN_OK", "EDITOR_MESSAGE_LOADERROR_BTN_CANCEL", onLoadErrorBoxNew, onLoadErrorBoxBack, true);
        }
    }

    //complete delegate for loading a level in the editor
    void Level_OnLevelLoadFinished()
    {
        // This first snapshot is the base state that undo can return to.
        addCurrentTilesState();
    }

    //Delegate for another callback question
    void onLoadErrorBoxBack()
    {
        LoadingScreen.Load("MainMenu");
    }

    //delegate for another callback question
    void onLoadErrorBoxNew()
    {
        // The level created here gets no undo snapshot, since Level_OnLevelLoadFinished is not
        // called.
        createNewLevel();
    }

    // Defaults the tool text
    void setToolText()
    {
        // The localization item is looked up once and reused afterwards.
        if (m_locaXML == null)
            m_locaXML = Localization.GetLocalizationItem("EDITOR_TOOLS_NOTHING");

        m_stToolName.Text = m_locaXML.Text;
        m_stToolTip.Text = m_locaXML.Tooltip;
    }

    //nulllable
    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
        Level.OnLevelLoadFinished -= Level_OnLevelLoadFinished;
    }

    //function to create level from scratch with default level size
    void createNewLevel()
    {
        Level.CreateNew(Config.USER_LEVEL_SIZE_X, Config.USER_LEVEL_SIZE_Y, this.m_goPlanePrefab);
        CreateGrid();
        CenterCamera();
    }

    /// <summary>
    /// Creates the grid with a repeated texture and parents it to Layers in Level.</summary>
    public void CreateGrid()
    {
        // DestroyImmediate removes the old grid right away, so GameObject.Find and later code
        // never see two grids.
        if (m_goGrid != null)
            DestroyImmediate(m_goGrid);
        m_goGrid = Instantiate(m_goPlanePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        m_goGrid.name = "Level Grid";
        m_goGrid.tag = "Level";
        //material.SetTextureScale() and vector2() can't be used in the onscreen editor so we need to make a new material
        m_goGrid.renderer.material = Instantiate(m_goGrid.renderer.material) as Material;
        m_goGrid.renderer.material.SetTexture("_MainTex", m_txGrid);
        // Scaling by the grid size in tiles repeats the texture once per tile.
        m_goGrid.renderer.material.SetTextureScale("_MainTex", new Vector2(Level.Instance.GridWidth, Level.Instance.GridHeight));//repeat grid texture
        m_goGrid.layer = LayerMask.NameToLayer("LevelGrid");
        m_goGrid.transform.localScale = Level.Instance.LayerScale;
        m_goGrid.transform.parent = GameObject.Find("Level Layers").transform;
        // A z of -10 keeps the grid in front of the tile layers.
        m_goGrid.transform.localPosition = new Vector3(0, 0, -10);
        // The zoom limit depends on the level size, so it is refreshed for each new grid.
        InputScript.UpdateMaxZoom();
        CenterCamera(true);
    }

    /// <summary>
    /// Easing the camera over to the center of the grid.</summary>
    public void CenterCamera(bool interp = false)
    {
        // The target is the middle of the level, using 1.28 world units per texture unit; a 1000
        // wide texture puts the center 640 units right of the grid origin.
        Vector3 v = new Vector3(m_goGrid.transform.position.x + Level.Instance.TextureWidth * Config.LEVEL_SCALE / 2, m_goGrid.transform.position.y + Level.Instance.TextureHeight * Config.LEVEL_SCALE / 2, Camera.mainCamera.transform.position.z);
        if (!interp)
        {
            Camera.mainCamera.transform.position = v;
        }
        else
        {
            StartCoroutine(interpCamera(Camera.mainCamera.transform, v));
        }
    }

    /// <summary>
    /// Can be called to stop the linear interpolation from CenterCamera as soon as whished.</summary>
    public void AbortCenterCamera()
    {
        InputScript.GotInput = true;
    }

    //linear interpolated placement of the camera
    IEnumerator interpCamera(Transform cam, Vector3 pos)
    {
        // The loop ends on any user input, on arrival, or once within 3 units, since Lerp alone
        // only gets closer and never reaches the target.
        while (cam.position != pos)
        {
            if (InputScript.GotInput)
                break;
            // Each step moves a fixed share of the remaining distance, about 4/30 with the 1/30 s
            // fixed step set in Awake.
            cam.position = Vector3.Lerp(cam.position, pos, Time.fixedDeltaTime * 4);
            if (Vector3.Distance(cam.position, pos) < 3.0f)
            {
                cam.position = pos;
                break;
            }
            yield return new WaitForFixedUpdate();
        }
    }

    #endregion

    #region Level methods

    /// <summary>
    /// Aborts gathering states.
    /// Called by mouse down/up events of tools.</summary>
    public void StartTrackUndoState()
    {
        //actually we just use On and OffMouseUp events to make an undo.
    }
    /// <summary>
    /// Finishes gathering states and apply the total cange to a new undo state.
    /// Called by mouse down/up events of tools.</summary>
    public void EndTrackUndoState()
    {
        // Only drags that changed a tile add a snapshot, so a click that changed nothing adds no
        // undo step.
        if (m_bChangeRecognized)
            addCurrentTilesState();
        m_bChangeRecognized = false;
    }

    /// <summary>
    /// Looks up if an undo is avaiable.</summary>
    public bool IsUndoAvailable()
    {
        return m_iCurrentUndoState - 1 >= 0;
    }

    /// <summary>
    /// Looks up if an redo is avaiable.</summary>
    public bool IsRedoAvailable()
    {
        // With the index on the last state there is nothing left to redo.
        return m_iCurrentUndoState != m_liUndoStates.Count - 1;
    }

    /// <summary>
    /// Makes an undo.</summary>
    public void Undo()
    {
        if (!IsUndoAvailable())
        {
            m_iCurrentUndoState = 0;
            return;
        }
        m_iCurrentUndoState -= 1;
        setTilesState(m_iCurrentUndoState);
        m_liUndoStates[m_iCurrentUndoState].Used = true;
        checkForUndoRedoButtonStates();
    }

    /// <summary>
    /// Makes a redo.</summary>
    public void Redo()
    {
        if (!IsRedoAvailable())
            return;
        m_iCurrentUndoState += 1;
        setTilesState(m_iCurrentUndoState);
        checkForUndoRedoButtonStates();
    }

    /// <summary>
    /// Handles a state of button.</summary>
    void checkForUndoRedoButtonStates()
    {
        if (IsUndoAvailable())
            m_btnUndo.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        else
            m_btnUndo.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        if (IsRedoAvailable())
            m_btnRedo.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        else
            m_btnRedo.SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }

    //adds the current tiles as an undo state
    void addCurrentTilesState()
    {
        // A new change after undo throws away every state above the current index, e.g. with 6
        // states and index 2, three states are removed.
        if (m_iCurrentUndoState < m_liUndoStates.Count - 1)
        {
            int count = m_liUndoStates.Count - 1 - m_iCurrentUndoState;
            for (int i = 0; i < count; i++)
                m_liUndoStates.RemoveAt(m_liUndoStates.Count - 1);
        }
        m_liUndoStates.Add(new UndoState());

        // History is limited to 10 states by removing the oldest; the index is then reset to the
        // new last entry.
        if (m_liUndoStates.Count > Config.MAX_UNDO_STATES)
        {
            int count = m_liUndoStates.Count - Config.MAX_UNDO_STATES;
            for (int i = 0; i < count; i++)
                m_liUndoStates.RemoveAt(0);
        }
        m_iCurrentUndoState = m_liUndoStates.Count - 1;

        for (int l = 0; l < 4; l++)
        {
            Layer layer = Level.Instance.GetLayer(l);
            m_liUndoStates[m_iCurrentUndoState].Tiles[l] = new Tile[Level.Instance.GridWidth, Level.Instance.GridHeight];

            for (int w = 0; w < Level.Instance.GridWidth; w++)
            {
                for (int h = 0; h < Level.Instance.GridHeight; h++)
                {
                    Tile tile = layer.AllTiles[w, h];
                    if (tile != null)
                    {
                        // Each tile is rebuilt from its type and settings so the snapshot does not
                        // share tile objects with the live layer.
                        tile = Activator.CreateInstance(tile.GetType(), new object[] { tile.DictSettings }) as Tile;
                    }
                    m_liUndoStates[m_iCurrentUndoState].Tiles[l][w, h] = tile;
                }
            }
        }
        checkForUndoRedoButtonStates();
    }

    //set the current tiles in that layer to a state from our stack with all tile chunk informations
    void setTilesState(int stateNum)
    {
        List<KeyValuePair<int, int>> liChunks = new List<KeyValuePair<int, int>>();
        // Tiles are grouped into 4 by 4 chunks for redrawing; tile (9, 6) falls in chunk (2, 1).
        const int CHUNK_MULTIPLIER = 4;

        for (int l = 0; l < 4; l++)
        {
            for (int w = 0; w < Level.Instance.GridWidth; w++)
            {
                for (int h = 0; h < Level.Instance.GridHeight; h++)
                {
                    // Cells empty both now and in the state are skipped, so empty regions cost no
                    // SetTile call.
                    if (Level.Instance.GetLayer(l).AllTiles[w, h] == null && m_liUndoStates[stateNum].Tiles[l][w, h] == null)
                        continue;

                    if (Level.Instance.SetTile(l, w, h, m_liUndoStates[stateNum].Tiles[l][w, h], false))
                    {
                        //we need to remember to update the prerendered tiles
                        KeyValuePair<int, int> kvp = new KeyValuePair<int, int>(w / CHUNK_MULTIPLIER, h / CHUNK_MULTIPLIER);
                        // Each chunk is redrawn at most once, however many of its tiles changed.
                        if (!liChunks.Contains(kvp))
                            liChunks.Add(kvp);
                    }
                }
            }
        }

        //update prerendered tiles
        for (int i = 0; i < liChunks.Count; i++)
            Level.Instance.GetPrerenderedLayer().ApplyTexture(liChunks[i].Key, liChunks[i].Value);

        liChunks.Clear();
        liChunks = null;
        checkForUndoRedoButtonStates();
    }
    #endregion

    #region Other methods for the editor

    /// <summary>
    /// The current active layer.</summary>
    public bool IsLayerActive(string layer)
    {
        int layerNum = 0;
        switch (layer)
        {
            case "00_BtnBackground":
                layerNum = -1;
                break;
            case "01_BtnTerrain":
                layerNum = (int)Level.ELayer.TERRAIN;
                break;
            case "02_BtnDoodads":
                layerNum = (int)Level.ELayer.DOODAD;
                break;
            case "03_BtnStreet":
                layerNum = (int)Level.ELayer.STREET;
                break;
            case "04_BtnSpecials":
                layerNum = (int)Level.ELayer.SPECIAL;
                break;
            case "_BtnSettings":
                layerNum = -1;
                break;
            default:
                layerNum = -10;
                break;
        }
        // Unknown names are logged and treated as the first layer rather than rejected.
        if (layerNum == -10)
        {
            Debug.LogError("Can not find layer " + layer + ". Layer will be set to 0.");
            layerNum = 0;
        }
        // Background and settings have no tile layer, so they count as active only while no layer
        // is selected.
        if (layerNum != -1)
            return ActiveLayer == Level.Instance.GetLayer(layerNum);
        return ActiveLayer == null; //else
    }

    /// <summary>
    /// Sets the active layer by name.</summary>
    public void SetActiveLayer(string layer)
    {
        UISettings.Instance.ActivateAll(false);
        int layerNum = 0;
        switch (layer)
        {
            case "00_BtnBackground":
                layerNum = -1;
                break;
            case "01_BtnTerrain":
                layerNum = (int)Level.ELayer.TERRAIN;
                break;
            case "02_BtnDoodads":
                layerNum = (int)Level.ELayer.DOODAD;
                break;
            case "03_BtnStreet":
                layerNum = (int)Level.ELayer.STREET;
                break;
            case "04_BtnSpecials":
                layerNum = (int)Level.ELayer.SPECIAL;
                break;
            case "_BtnSettings":
                layerNum = -1;
                break;
            default:
                layerNum = -10;
                break;
        }
        if (layerNum == -10)
        {
            Debug.LogError("Can not find layer " + layer + ". Layer will be set to 0.");
            layerNum = 0;
        }
        // This check runs before ActiveLayer is changed, so the settings are dismissed only when
        // switching to a different layer.
        if (!IsLayerActive(layer))
        {
            UISettings.Instance.DismissAll();
        }
        if (layerNum != -1)
            ActiveLayer = Level.Instance.GetLayer(layerNum);
        else
            ActiveLayer = null;
    }

    /// <summary>
    /// Tells the level to set the current value of the tile or make a 9 grid selection.</summary>
    /// <param name="hitPoint">Vector2 of Level real world coordinates.</param>
    /// <param name="tile">Tile ot be placed.</param>
    /// <returns>True if the tile has been changed.</returns>
    public bool UseToolPaint(Vector2 hitPoint, Tile tile)
    {
        bool success = Level.Instance.SetTile(ActiveLayer, hitPoint, tile, true);
        if (success)
        {
            m_bChangeRecognized = true;
        }
        return success;
    }

    /// <summary>
    /// Picks the tile at the given point and selects its tool with the tile's settings.</summary>
    /// <param name="hitPoint">Vector2 of Level real world coordinates.</param>
    public void UseToolPick(Vector2 hitPoint)
    {
        Tile tile = Level.Instance.GetTile(ActiveLayer, hitPoint);

        if (tile == null)
            return;

        for (int i = 0; i < m_arrTools.Length; i++)
        {
            // An exact type match wins over the base class checks below.
            if (m_arrTools[i].GetTileType() == tile.GetType())
            {
                ActiveTool = m_arrTools[i];
                // The settings are copied so the tool can change them without changing the picked
                // tile.
                ActiveTool.SetSettings(new Dictionary<EEditorSettings, object>(tile.DictSettings));
                return;
            }
        }
        // When no tool matches the exact type, the tile is matched to a tool by these base
        // classes, in the order listed.
        for (int i = 0; i < m_arrTools.Length; i++)
        {
            if (m_arrTools[i].GetTileType() == typeof(PipeTile) && tile is PipeTile)
            {
                ActiveTool = m_arrTools[i];
                ActiveTool.SetSettings(new Dictionary<EEditorSettings, object>(tile.DictSettings));
                return;
            }
            if (m_arrTools[i].GetTileType() == typeof(TRRiverTile) && tile is TRRiverTile)
            {
                ActiveTool = m_arrTools[i];
                ActiveTool.SetSettings(new Dictionary<EEditorSettings, object>(tile.DictSettings));
                return;
            }
            if (m_arrTools[i].GetTileType() == typeof(NarrowStreetTile) && tile is NarrowStreetTile)
            {
                ActiveTool = m_arrTools[i];
                ActiveTool.SetSettings(new Dictionary<EEditorSettings, object>(tile.DictSettings));
                return;
            }
            if (m_arrTools[i].GetTileType() == typeof(StreetTile) && tile is StreetTile)
            {
                ActiveTool = m_arrTools[i];
                ActiveTool.SetSettings(new Dictionary<EEditorSettings, object>(tile.DictSettings));
                return;
            }
            if (m_arrTools[i].GetTileType() == typeof(SpecialBorderTile) && tile is SpecialBorderTile)
            {
                ActiveTool = m_arrTools[i];
                ActiveTool.SetSettings(new Dictionary<EEditorSettings, object>(tile.DictSettings));
                return;
            }
        }
    }

    /// <summary>
    /// Tells the level to make a fill from a specific sector aka wall selection and paste it all along the grid.</summary>
    /// <param name="hitPoint">Vector2 of Level real world coordinates.</param>
    /// <param name="tile">Tile ot be placed.</param>
    public void UseToolFill(Vector2 hitPoint, Tile tile)
    {
        Level.Instance.FillWithTile(ActiveLayer, hitPoint, tile);
        // The change is flagged without checking whether the fill changed anything, so the next
        // release always adds a snapshot.
        m_bChangeRecognized = true;
    }

    /// <summary>
    /// Tells the level to fill the layer with a Texture2D.</summary>
    /// <param name="tx">Texture2D for filling the layer.</param>
    public void UseToolFillWithTexture(Texture2D tx)
    {
        m_bChangeRecognized = true;
        Level.Instance.FillTerrainWithTexture(tx);
    }

    #endregion
}
