/*
 * Holds the scene's single game-mode instance and runs the LOADING, WELCOME, DRIVING and GAMEOVER
 * flow, with virtual hooks that subclasses override for each state, for tile triggers and for
 * falls into the void. SetState picks the hook and, when asked, the matching UI panel. LOADING
 * loads the level, and WELCOME waits for the loading screen to finish. DRIVING enables car
 * controls and subscribes the trigger and void handlers, and GAMEOVER unsubscribes them. A focus
 * change or app pause while driving in the InGame or LevelEditor scene opens the escape menu and
 * freezes time.
 */
using UnityEngine;
using System;
using System.Collections;

public class GameMode : MonoBehaviour
{
    [SerializeField]
    protected GameObject m_goPlanePrefab;
    [SerializeField]
    protected GhostController m_ghostController;
    [SerializeField]
    protected UITextFieldCenter m_stCenter;
    [SerializeField]
    protected UIPanelManager m_uiPanelManagerMain;

    protected EGameState m_state;

    public static int DrivenOnTrack;

    public EGameState GameState { get { return m_state; } }

    #region INSTANCE
    private static GameMode instance;
    public static GameMode Instance
    {
        get { return GameMode.instance; }
        private set { GameMode.instance = value; }
    }
    #endregion

    #region UNITY_CALLBACKS
    /// <summary>
    /// Sets the singleton, the time scale and the 1/30 s fixed step that FixedUpdate-based effects
    /// time themselves by, then starts loading.
    /// </summary>
    void Awake()
    {
        Instance = this;

        Time.timeScale = Config.DEFAULT_TIME_SCALE;
        Time.fixedDeltaTime = 1f / 30f;

        // SetState skips a change to the current state unless switchInterface is set, so this
        // loads only if m_state's default value isn't LOADING.
        SetState(EGameState.LOADING);
    }

    /// <summary>
    /// Removing a handler that isn't subscribed does nothing, so both unsubscribes are harmless in
    /// whatever state the mode ended.
    /// </summary>
    void OnDestroy()
    {
        onDestroy();

        Tile.Triggered -= OnTriggerHandler;
        CollisionController.EnteredVoid -= OnEnterVoid;
        Instance = null;
        StopAllCoroutines();
    }


    #endregion

    protected virtual void onDestroy()
    {
    }
    protected virtual void OnTriggerHandler(Tile t)
    {
    }

    protected virtual void OnEnterVoid(float penaltyTime)
    {
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // An app pause is handled like a focus change with the opposite flag.
        OnApplicationFocus(!pauseStatus);
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if(m_state == EGameState.NONE || m_state == EGameState.LOADING)
        {
            return;
        }

        // Only the InGame and LevelEditor scenes pause this way, and only while DRIVING; the time
        // scale of 0 stays until SetState(DRIVING) sets it back, since Pause doesn't change it.
        if (Application.loadedLevelName == "InGame" || Application.loadedLevelName == "LevelEditor")
        {
            if(m_state == EGameState.DRIVING)
            {
                m_uiPanelManagerMain.BringIn("03_EscMenu");

                Time.timeScale = 0f;

                Pause(true);
            }
        }
    }

    /// <summary>
    /// Mutes or unmutes the sound system. On unpause it brings in the panel for the current state,
    /// with LOADING sharing the welcome panel.
    /// </summary>
    public virtual void Pause(bool pause)
    {
        if (SoundSystem.Instance != null)
        {
            SoundSystem.Instance.Mute(pause);
        }
        if (!pause)
        {
            switch (m_state)
            {
                case EGameState.LOADING:
                case EGameState.WELCOME:
                    m_uiPanelManagerMain.BringIn("00_Welcome");
                    break;
                case EGameState.DRIVING:
                    m_uiPanelManagerMain.BringIn("01_Driving");
                    break;
                case EGameState.GAMEOVER:
                    m_uiPanelManagerMain.BringIn("02_GameOver");
                    break;
            }
        }
    }

    public virtual void ResetCar(float penaltyTime = 0f)
    {
    }

    /// <summary>
    /// switchInterface both forces re-entry into the current state and brings in its panel, while
    /// reset reaches only OnWelcome. For example, SetState(DRIVING, false, true) while already
    /// driving shows the driving panel again and runs OnDrivingStart again.
    /// </summary>
    public void SetState(EGameState newState, bool reset = false, bool switchInterface = false)
    {
        if (!switchInterface && m_state == newState)
        {
            return;
        }

        m_state = newState;

        switch (m_state)
        {
            case EGameState.LOADING:
                {
                    OnLoad();
                }
                break;


            case EGameState.WELCOME:
                {
                    // Deferred in a coroutine so that OnWelcome runs only after the loading screen
                    // is gone.
                    StartCoroutine(WaitForLoadingScreen(reset, switchInterface));
                }
                break;


            case EGameState.DRIVING:
                {
                    if (switchInterface)
                    {
                        m_uiPanelManagerMain.BringIn("01_Driving");
                    }

                    Time.fixedDeltaTime = 1f / 30f;

                    Time.timeScale = Config.DEFAULT_TIME_SCALE;

                    OnDrivingStart();
                }
                break;


            case EGameState.GAMEOVER:
                {
                    if (switchInterface)
                    {
                        m_uiPanelManagerMain.BringIn("02_GameOver");
                    }

                    OnGameOver();
                }
                break;
        }
    }

    private IEnumerator WaitForLoadingScreen(bool reset, bool switchInterface)
    {
        while(LoadingScreen.Loading == true)
        {
            // Polls once per frame, at the frame's end.
            yield return new WaitForEndOfFrame();
        }
        if (switchInterface)
        {
            m_uiPanelManagerMain.BringIn("00_Welcome");
        }
        OnWelcome(reset);
    }

    protected virtual void OnLoad()
    {
        try
        {
            // The InGame scene loads the level chosen in LevelDataManager; any other scene loads
            // Level.LevelData.
            if (Application.loadedLevelName == "InGame")
            {
                Level.LoadLevel(LevelDataManager.SelectedLevelData, m_goPlanePrefab, OnLevelLoaded);
            }
            else
            {
                Level.LoadLevel(Level.LevelData, m_goPlanePrefab, OnLevelLoaded);
            }
        }
        catch (Exception ex)
        {
            // A throw during the load call and a failed load callback show the same message, whose
            // button leads back to MainMenu.
            Debug.LogWarning("Unable to load level " + Level.LevelToLoadPath + ", Err: " + ex);

            UIMessageBox.ShowMessage("EDITOR_MESSAGE_LOADERROR_HEADER",
                                     "EDITOR_MESSAGE_LOADERROR_SIDE_HEADER",
                                     "EDITOR_MESSAGE_LOADERROR_BTN_CANCEL",
                                     onMessageLoadOK, true);
        }
    }

    protected virtual void OnLevelLoaded(bool success)
    {
        if (!success)
        {
            Debug.LogWarning("Unable to load level " + Level.LevelToLoadPath);

            UIMessageBox.ShowMessage("EDITOR_MESSAGE_LOADERROR_HEADER",
                                     "EDITOR_MESSAGE_LOADERROR_SIDE_HEADER",
                                     "EDITOR_MESSAGE_LOADERROR_BTN_CANCEL",
                                     onMessageLoadOK, true);
        }
    }

    private void onMessageLoadOK()
    {
        LoadingScreen.Load("MainMenu");
    }

    protected virtual void OnWelcome(bool reset = false)
    {
        // Controls stay off until OnDrivingStart turns them on.
        RealCarMovementController.Instance.ControlsEnabled = false;
    }

    protected virtual void OnDrivingStart()
    {
        // The collision controller is set up before the controls are turned on.
        RealCarMovementController.Instance.CollisionController.Setup();
        RealCarMovementController.Instance.ControlsEnabled = true;

        // Removed first, so entering DRIVING again without a game over keeps one subscription;
        // OnGameOver and OnDestroy remove it.
        Tile.Triggered -= OnTriggerHandler;
        CollisionController.EnteredVoid -= OnEnterVoid;
        Tile.Triggered += OnTriggerHandler;
        CollisionController.EnteredVoid += OnEnterVoid;
    }

    protected virtual void OnGameOver()
    {
        // Counts one drive of the selected car each time GAMEOVER is entered.
        Statistics.IncreaseCarDrivenCount(CarData.SelectedCar.CarType, CarData.SelectedCar.CarName);
        RealCarMovementController.Instance.ControlsEnabled = false;

        Tile.Triggered -= OnTriggerHandler;
        CollisionController.EnteredVoid -= OnEnterVoid;

        // Brings in the game-over panel whether or not SetState was asked to switch the interface.
        m_uiPanelManagerMain.BringIn("02_GameOver");
    }

    
}
