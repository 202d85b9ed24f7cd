/*
 * Runs a single-player lap race. On a successful level load, resetGame puts the car on the start
 * tile and builds the checkpoint list, with the start tile first and the other checkpoints sorted
 * by their number. OnDrivingStart sets up the HUD and runs RaceCountdown, which turns on controls
 * and collisions and starts the race stopwatch. OnTriggerHandler accepts checkpoints only in list
 * order, counts a lap each time the start tile is reached and switches to GAMEOVER after the last
 * lap. Falling into the void or a manual reset runs fallDown and then resetToCheckpoint, and while
 * they run m_bEnteredVoid makes checkpoint triggers be ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

public class ModeSPLaps : GameMode
{
    [SerializeField]
    protected UIButton m_btnResetToLastCP;
    [SerializeField]
    protected UIIngameController m_uiController;
    /// <summary>
    /// Maps the reset animation's progress to the blend factor for position, scale and rotation in
    /// resetToCheckpoint; that loop ends only once the car is within 1 unit of the target, so the
    /// curve must reach a value that gets it there.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_resetCurve = new AnimationCurve();

    /// <summary>
    /// Index 0 is always the start tile and the rest follow in CheckpointNumber order; the list is
    /// rebuilt on every resetGame.
    /// </summary>
    private List<Tile> m_liCheckpoints;
    /// <summary>
    /// Index of the last checkpoint reached, which is where a reset puts the car back.
    /// </summary>
    private int m_iCurCheck;
    /// <summary>
    /// Index of the only checkpoint whose trigger counts next; it wraps to 0 (the start tile) after
    /// the last one.
    /// </summary>
    private int m_iNextCheck;
    /// <summary>
    /// True while the car is falling or being moved back; it blocks checkpoint handling and stops
    /// OnEnterVoid from starting a second fall.
    /// </summary>
    private bool m_bEnteredVoid = false;
    /// <summary>
    /// True only during RaceCountdown, while music is lowered and the stopwatch must not be started
    /// by Pause.
    /// </summary>
    private bool m_bCountdown = false;

    protected Localization.XML.Item m_locaGoItem;

    /// <summary>
    /// Starts at 1 and goes up on each pass over the start tile; the race ends once it passes
    /// m_iMaxLaps.
    /// </summary>
    private int m_iCurLaps;
    protected int m_iMaxLaps;

    private Vector2 m_v2NextCheck;
    private ERotation m_rotNextCheck;
    /// <summary>
    /// Heading the car gets after a reset, snapped to the last checkpoint's direction or its
    /// opposite.
    /// </summary>
    Vector3 m_v3LastCheckRotation;
    Vector3 m_v3LastCheckVelocity;

    /// <summary>
    /// Created in OnDrivingStart but started only when the countdown ends, so countdown time is not
    /// counted.
    /// </summary>
    private Stopwatch m_swRaceTime;

    public static ModeSPLaps InstanceSPLaps
    {
        get
        {
            return (ModeSPLaps)GameMode.Instance;
        }
    }

    /// <summary>
    /// Gives the stopwatch's ticks, cast to int, once a race has started; before that it falls back
    /// to Environment.TickCount.
    /// </summary>
    public int TimeTicks
    {
        get
        {
            if (m_swRaceTime != null)
            {
                return (int)m_swRaceTime.ElapsedTicks;
            }

            return Environment.TickCount;
        }
    }

    protected override void OnLoad()
    {
        base.OnLoad();
    }

    /// <summary>
    /// Nothing happens on a failed load. resetGame runs before OnGameLoad is raised, so listeners
    /// already see the new checkpoint list and lap count.
    /// </summary>
    protected override void OnLevelLoaded(bool success)
    {
        base.OnLevelLoaded(success);

        if (success)
        {
            resetGame();

            m_locaGoItem = Localization.GetLocalizationItem("INGAME_DRIVE_TXT_GO");
            raiseOnLoadEvent();
            SetState(EGameState.WELCOME, false, true);

            if (!(this is ModeTestDrive))
            {
                AIPluginManager.TrackEvent("Track Loaded" + (LevelDataManager.OfficialSelected ? " Official" : " Community"), LevelDataManager.SelectedLevelData.Name);
            }
        }
    }

    /// <summary>
    /// Puts the temporary volume back if the mode is destroyed during the countdown, since
    /// RaceCountdown lowered the music.
    /// </summary>
    protected override void onDestroy()
    {
        if (SoundSystem.Instance != null && m_bCountdown)
        {
            SoundSystem.Instance.ResetVolumeTemporary();
        }

        base.onDestroy();
    }

    #region Game Loop
    
    public event Action<int, double> OnCheckpointEvent;
    public event Action<int, double> OnStartEvent;
    public event Action OnGameLoad;
    public event Action OnGameWelcomeEvent;
    public event Action OnGameStartEvent;
    public event Action OnGameOverEvent;

    protected void raiseOnLoadEvent()
    {
        if (OnGameLoad != null)
        {
            OnGameLoad();
        }
    }

    /// <summary>
    /// Returns the level to its starting state: it stops the running coroutines, removes buffs and
    /// fireballs, restores deleted tiles, places the car and ghost on the start tile, and rebuilds
    /// the checkpoint and lap state.
    /// </summary>
    private void resetGame()
    {
        StopAllCoroutines();
        resetBuffs();

        FindObjectsOfType(typeof(FXVolcanoFireball)).ToList().ForEach(fx => ((FXVolcanoFireball)fx).RemoveThis());
        Tile.ResetDeletedTiles();

        if (SoundSystem.Instance != null)
        {
            SoundSystem.Instance.Mute(false);
            if (m_bCountdown)
            {
                SoundSystem.Instance.ResetVolumeTemporary();
            }
        }

        // Move the car to the beginning.
        Vector3 car = Level.Instance.GetPositionByGridPoint(SPTileStart.StartTile.GridX, SPTileStart.StartTile.GridY);
        // Adds the same 40.96 offset to x and y as resetToCheckpoint, so a start and a reset put
        // the car in the same place on a tile.
        car.x += 40.96f;
        car.y += 40.96f;
        car.z = Config.DEFAULT_CAR_POS_Z; // put the cars at this Z position so that there is no overlap with other tiles
        m_ghostController.transform.position = car;
        RealCarMovementController.Instance.transform.position = car;
        RealCarMovementController.Instance.transform.localScale = Config.DEFAULT_CAR_SCALE;

        // Rotate the car in the correct direction.
        Vector3 rot = RealCarMovementController.Instance.transform.eulerAngles;
        rot.z = Tools.GetAngleFromRotation(SPTileStart.StartTile);
        // Before any checkpoint is reached, a reset brings the car back facing the start tile's
        // direction.
        m_v3LastCheckRotation = rot;
        m_v3LastCheckVelocity = Vector3.zero;
        RealCarMovementController.Instance.transform.eulerAngles = rot;
        m_ghostController.transform.eulerAngles = rot;
        RealCarMovementController.Instance.StopCar();

        // Create a list of all racing checkpoints.
        m_liCheckpoints = new List<Tile>();
        m_liCheckpoints.Add(SPTileStart.StartTile);
        // For example, checkpoints numbered 3, 1 and 2 give the list [start, 1, 2, 3].
        m_liCheckpoints.AddRange(SPTileCheckpoint.CheckpointTiles.OrderBy(t => t.GetSetting<int>(EEditorSettings.CheckpointNumber)).Cast<Tile>());
        m_iCurCheck = 0;
        // With no checkpoints other than the start, the next target is the start tile itself, so
        // each pass over it counts as a lap.
        m_iNextCheck = m_liCheckpoints.Count > 1 ? 1 : 0;

        // Set the current laps and amount of total laps.
        m_iCurLaps = 1;
        // Outside the "InGame" scene the lap count comes from Level.LevelData rather than the
        // selected level's data.
        m_iMaxLaps = Application.loadedLevelName == "InGame" ? LevelDataManager.SelectedLevelData.Laps : Level.LevelData.Laps;

        m_v2NextCheck = Level.Instance.GetPositionByGridPoint(m_liCheckpoints[m_iNextCheck].GridX, m_liCheckpoints[m_iNextCheck].GridY);
        m_bEnteredVoid = false;

        RealCarMovementController.Instance.SetState(RealCarMovementController.EMovementState.STANDARD);
        if (RealCarMovementController.Instance != null && RealCarMovementController.Instance.FXController != null)
        {
            // Stop all running FX coroutins from the car
            RealCarMovementController.Instance.FXController.StopAllCoroutines();
            RealCarMovementController.Instance.FXController.StopAllFX();
        }

        RealCarMovementController.Instance.CollisionController.CollisionFlags = CollisionDisabledFlags.NONE;

        // The button calls the method by its name as a string, so renaming onResetCheckpointButton
        // would break the button.
        m_btnResetToLastCP.scriptWithMethodToInvoke = this;
        m_btnResetToLastCP.methodToInvoke = "onResetCheckpointButton";
        m_btnResetToLastCP.controlIsEnabled = true;
    }

    /// <summary>
    /// reset is true for a restart, which logs it, counts it in the statistics and runs resetGame
    /// again before OnGameWelcomeEvent.
    /// </summary>
    protected override void OnWelcome(bool reset = false)
    {
        base.OnWelcome(reset);

        if (reset)
        {
            if (!(this is ModeTestDrive))
            {
                AIPluginManager.TrackEvent("Track Restarted" + (LevelDataManager.OfficialSelected ? " Official" : " Community"), LevelDataManager.SelectedLevelData.Name);
            }

            Statistics.IncreaseTracksRestartedCount();

            resetGame();
        }

        if (OnGameWelcomeEvent != null)
        {
            OnGameWelcomeEvent();
        }
    }

    protected override void OnDrivingStart()
    {
        // Show the HUD.
        base.OnDrivingStart();
        // The checkpoint count given to the HUD leaves out the start tile, and the ghost time
        // asked for covers the whole race.
        m_uiController.Setup(m_iMaxLaps, m_liCheckpoints.Count - 1, m_ghostController.GetGhostTime(m_iMaxLaps, m_liCheckpoints.Count), m_v2NextCheck, m_liCheckpoints[m_iNextCheck].GetSetting<ERotation>(EEditorSettings.Rotation));

        // Disable controls and set an ignore collision flag on the player car.
        RealCarMovementController.Instance.ControlsEnabled = false;
        // Controls stay off and collisions are ignored until the countdown finishes; the new
        // stopwatch is not running yet.
        RealCarMovementController.Instance.CollisionController.CollisionFlags |= CollisionDisabledFlags.ALL;
        m_swRaceTime = new Stopwatch();

        StartCoroutine(RaceCountdown());
    }

    private IEnumerator RaceCountdown()
    {
        m_bCountdown = true;
        m_btnResetToLastCP.controlIsEnabled = false;

        // The official "Summer" track shows a tutorial for 7 seconds before the countdown starts.
        if (Application.loadedLevelName == "InGame" && LevelDataManager.OfficialSelected && LevelDataManager.SelectedLevelData != null && LevelDataManager.SelectedLevelData.Name == "Summer")
        {
            m_stCenter.SetText(string.Empty, 0.2f, 3.0f, 3.0f, 1.0f);
            m_uiController.ShowTutorial(true);
            yield return new WaitForSeconds(7.0f);
            m_uiController.ShowTutorial(false);
        }

        if (SoundSystem.Instance != null)
        {
            // Caps music at 0.1 and keeps a lower value as it is: music at 0.5 plays at 0.1, music
            // at 0.05 stays at 0.05.
            SoundSystem.Instance.AdjustVolumeTemporary(
                    SoundSystem.Instance.MasterVolume,
                    (SoundSystem.Instance.MusicVolume < 0.1f ? SoundSystem.Instance.MusicVolume : 0.1f),
                    SoundSystem.Instance.SFXVolume);
        }

        /// 3 2 1 Countdown.
        for (int i = 3; i > 0; i--)
        {
            if (SoundSystem.Instance != null)
            {
                // The loop index is cast straight to ESFXType, so the enum values 3, 2 and 1 must
                // be the matching countdown sounds.
                SoundSystem.Instance.PlaySFXByType((SoundSystem.ESFXType)i);
            }

            Color col = Color.white;

            if (i == 3) col = Colors.Gold;
            if (i == 2) col = Colors.IceBlue;
            if (i == 1) col = Colors.SmoothRed;

            m_stCenter.SetText(i.ToString(), col);
            yield return new WaitForSeconds(1.0f);
        }

        if (SoundSystem.Instance != null)
        {
            SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.COUNTDOWN_GO);
        }

        /// GO!
        m_stCenter.SetText(m_locaGoItem.Text, Colors.LimeGreen);

        // Controls come on right at GO. The volume, the start event, collisions and the stopwatch
        // follow one fixed step later.
        RealCarMovementController.Instance.ControlsEnabled = true;
        m_bCountdown = false;

        yield return new WaitForFixedUpdate();

        if (SoundSystem.Instance != null)
        {
            SoundSystem.Instance.ResetVolumeTemporary();
        }

        if (OnGameStartEvent != null)
        {
            OnGameStartEvent();
        }

        RealCarMovementController.Instance.CollisionController.CollisionFlags = CollisionDisabledFlags.NONE;

        // Starting the stopwatch here leaves the tutorial and the countdown out of the race time.
        m_swRaceTime.Start();
        m_btnResetToLastCP.controlIsEnabled = true;
    }

    /// <summary>
    /// Stops the timer, removes buffs, turns off collisions for the finished car and records the
    /// track id in GameMode.DrivenOnTrack.
    /// </summary>
    protected override void OnGameOver()
    {
        base.OnGameOver();

        if (!(this is ModeTestDrive))
        {
            Statistics.IncreaseTracksDrivenCount(LevelDataManager.SelectedLevelData);
            AIPluginManager.TrackEvent("Track Finished" + (LevelDataManager.OfficialSelected ? " Official" : " Community"), LevelDataManager.SelectedLevelData.Name);
        }

        m_swRaceTime.Stop();
        resetBuffs();

        RealCarMovementController.Instance.CollisionController.CollisionFlags |= CollisionDisabledFlags.ALL;

        GameMode.DrivenOnTrack = LevelDataManager.SelectedLevelData.Id;

        if (OnGameOverEvent != null)
        {
            OnGameOverEvent();
        }
    }

    #endregion

    /// <summary>
    /// A manual reset passes a penalty, so ResetCar goes through the fall-down path; the button
    /// stays off until resetToCheckpoint turns it back on.
    /// </summary>
    private void onResetCheckpointButton()
    {
        ResetCar(Config.PENALTY_MANUAL_RESET);
        m_btnResetToLastCP.controlIsEnabled = false;
    }

    /// <summary>
    /// Only the trigger of m_liCheckpoints[m_iNextCheck] counts, so checkpoints hit out of order or
    /// a second time are ignored.
    /// </summary>
    protected override void OnTriggerHandler(Tile t)
    {
        base.OnTriggerHandler(t);

        if (m_bEnteredVoid || LoadingScreen.Loading)
        {
            return;
        }

        if (t == m_liCheckpoints[m_iNextCheck])
        {
            // Calculate current angle. Determine closest next angle
            Vector3 eulerAngle = RealCarMovementController.Instance.transform.eulerAngles;
            float angleShort = Tools.GetAngleFromRotation(m_liCheckpoints[m_iNextCheck]);
            // Picks the checkpoint direction or its reverse, whichever Tools.AngleBetween reports
            // as closer to the car's heading. For example, a checkpoint at 90 gives 270 as the
            // reverse, and a car heading 250 is closest to 270, so it respawns facing 270.
            float angleLong = angleShort < 180.0f ? angleShort + 180.0f : angleShort - 180.0f;
            float currentAngle = eulerAngle.z;
            m_v3LastCheckRotation.z = Tools.AngleBetween(currentAngle, angleShort) < Tools.AngleBetween(currentAngle, angleLong) ? angleShort : angleLong;
            m_v3LastCheckVelocity = RealCarMovementController.Instance.Velocity;

            // Set the current arrived checkpoint and the next checkpoint.
            m_iCurCheck = m_iNextCheck;
            ++m_iNextCheck;
            if (m_iNextCheck >= m_liCheckpoints.Count)
            {
                m_iNextCheck = 0;
            }

            m_v2NextCheck = Level.Instance.GetPositionByGridPoint(m_liCheckpoints[m_iNextCheck].GridX, m_liCheckpoints[m_iNextCheck].GridY);
            m_rotNextCheck = m_liCheckpoints[m_iNextCheck].GetSetting<ERotation>(EEditorSettings.Rotation);

            // Example with 3 laps: the race starts on lap 1, the first pass over the start tile
            // gives lap 2, the second gives lap 3 and the "last lap" notice, and the third gives
            // 4, which is more than 3 and ends the race.
            if (t is SPTileStart)
            {
                ++m_iCurLaps;

                if (m_iCurLaps <= m_iMaxLaps)
                {
                    m_uiController.UpdateCurrentLap(m_iCurLaps);

                    if (m_iCurLaps == m_iMaxLaps)
                    {
                        m_stCenter.SetText(Localization.GetLocalizationItem("INGAME_NOTIFICATION_LAST_LAP").Text, Colors.SmoothRed);
                    }
                }
                else
                {
                    if (OnCheckpointEvent != null)
                    {
                        OnCheckpointEvent(m_iCurCheck, Tools.MilliSecondsFromStopwatch(m_swRaceTime));
                    }

                    // If the last lap was finished the race is over.
                    SetState(EGameState.GAMEOVER, false, false);

                    RealCarMovementController.Instance.FXController.StopAllFX();
                }

                // Raised on every pass over the start tile, including the finishing one, where the
                // lap value is m_iMaxLaps + 1.
                if (OnStartEvent != null)
                {
                    OnStartEvent(m_iCurLaps, Tools.MilliSecondsFromStopwatch(m_swRaceTime));
                }

                (t as SPTileStart).SpawnParticleEffect();
            }
            else
            {
                (t as SPTileCheckpoint).SpawnParticleEffect();
            }

            if (OnCheckpointEvent != null)
            {
                OnCheckpointEvent(m_iCurCheck, Tools.MilliSecondsFromStopwatch(m_swRaceTime));
            }

            // The last argument tells the HUD whether the next target is the finish or lap line.
            m_uiController.UpdateCheckpoints(m_iCurCheck,
                                        Tools.MilliSecondsFromStopwatch(m_swRaceTime),
                                        m_ghostController.GetGhostTime(m_iCurLaps, m_iCurCheck),
                                        m_v2NextCheck,
                                        m_rotNextCheck,
                                        m_liCheckpoints[m_iNextCheck] is SPTileStart);

            if (SoundSystem.Instance != null)
            {
                SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.CHECKPOINT);
            }
        }
    }

    /// <summary>
    /// Destroys only the buffs that are enabled on the car; disabled BuffBase components are left
    /// in place.
    /// </summary>
    private void resetBuffs()
    {
        if (RealCarMovementController.Instance != null)
        {
            BuffBase[] buffs = RealCarMovementController.Instance.gameObject.GetComponents<BuffBase>();
            for (int i = buffs.Length - 1; i >= 0; --i)
            {
                if (buffs[i].enabled)
                {
                    buffs[i].DestroyBuff();
                }
            }
        }
    }

    /// <summary>
    /// A zero penalty moves the car straight back from its current scale. Any other value makes the
    /// car fall first for that many seconds.
    /// </summary>
    public override void ResetCar(float penaltyTime = 0)
    {
        if (SoundSystem.Instance != null && m_bCountdown)
        {
            SoundSystem.Instance.ResetVolumeTemporary();
        }

        resetBuffs();
        if (penaltyTime == 0)
        {
            StartCoroutine(resetToCheckpoint(RealCarMovementController.Instance.transform.localScale));
        }
        else
        {
            OnEnterVoid(penaltyTime);
        }
    }

    /// <summary>
    /// The guard stops repeated void triggers from starting more than one fall at a time.
    /// </summary>
    protected override void OnEnterVoid(float penaltyTime)
    {
        base.OnEnterVoid(penaltyTime);

        if (!m_bEnteredVoid)
        {
            resetBuffs();
            RealCarMovementController.Instance.FXController.StopAllFX();
            RealCarMovementController.Instance.CollisionController.CollisionFlags |= CollisionDisabledFlags.ALL;

            m_bEnteredVoid = true;

            RealCarMovementController.Instance.FXController.OnFallDown();
            StartCoroutine(fallDown(penaltyTime));
        }
    }

    private IEnumerator fallDown(float penaltyTime)
    {
        m_bEnteredVoid = true;
        RealCarMovementController.Instance.FXController.StopAllFX();
        RealCarMovementController.Instance.ControlsEnabled = false;
        RealCarMovementController.Instance.CollisionController.CollisionFlags = CollisionDisabledFlags.ALL;

        // Fraction of the full scale removed per fixed step. With a fixed step of 0.02 and a 1
        // second penalty this is 0.02, so the car shrinks 2% per step over 50 steps.
        float steps = Time.fixedDeltaTime / penaltyTime;
        Transform trans = RealCarMovementController.Instance.transform;
        float time = penaltyTime;

        Vector3 initPos = trans.position;
        Vector3 newPos = initPos;
        // The car is lowered to z -0.5 while it falls; afterwards it gets back its starting z but
        // keeps its current x and y.
        newPos.z = -0.5f;
        trans.position = newPos;
        Vector3 initScale = RealCarMovementController.Instance.InitScale;
        Vector3 v3Step = initScale * steps;

        while (time > 0)
        {
            trans.localScale -= v3Step;
            // Snaps the scale to zero once it is within 0.1 of zero, so the car does not stay just
            // visible or shrink past zero.
            if (Vector3.Distance(trans.localScale, Vector3.zero) <= 0.1f)
            {
                trans.localScale = Vector3.zero;
            }

            yield return new WaitForFixedUpdate();
            time -= Time.fixedDeltaTime;
        }

        RealCarMovementController.Instance.ControlsEnabled = true;
        // The flag is cleared only for a moment: StartCoroutine runs resetToCheckpoint up to its
        // first yield right away, and that sets the flag again.
        m_bEnteredVoid = false;
        initPos.x = trans.position.x;
        initPos.y = trans.position.y;
        trans.position = initPos;

        StartCoroutine(resetToCheckpoint(initScale));
    }

    /// <summary>
    /// Moves the car to the last checkpoint reached and grows it from zero to initScale. The curve
    /// input goes up by half a fixed step each step, so it takes about two seconds to go from 0 to
    /// 1.
    /// </summary>
    private IEnumerator resetToCheckpoint(Vector3 initScale)
    {
        RealCarMovementController.Instance.FXController.StopAllFX();
        RealCarMovementController.Instance.CollisionController.CollisionFlags |= CollisionDisabledFlags.ALL;
        m_bEnteredVoid = true;
        RealCarMovementController.Instance.ControlsEnabled = false;

        Transform trans = RealCarMovementController.Instance.transform;
        Tile cp = m_liCheckpoints[m_iCurCheck];
        Vector3 carPos = Level.Instance.GetPositionByGridPoint(cp.GridX, cp.GridY);
        carPos.x += 40.96f;
        carPos.y += 40.96f;
        carPos.z = trans.position.z;

        Vector3 initPos = trans.position;
        Vector3 initRot = trans.eulerAngles;

        float currentStep = 0.0f;
        float snapDist = 1.0f;

        while (true)
        {
            float eval = m_resetCurve.Evaluate(currentStep);
            trans.position = Vector3.Lerp(initPos, carPos, eval);
            trans.localScale = Vector3.Lerp(Vector3.zero, initScale, eval);
            trans.eulerAngles = Vector3.Lerp(initRot, m_v3LastCheckRotation, eval);
            currentStep += Time.fixedDeltaTime / 2.0f;

            // Once the car is within snapDist of the checkpoint, it is stopped and set exactly to
            // the checkpoint position, its InitScale and the stored rotation.
            if (Vector3.Distance(trans.position, carPos) < snapDist)
            {
                RealCarMovementController.Instance.StopCar();
                trans.position = carPos;
                trans.localScale = RealCarMovementController.Instance.InitScale;
                trans.eulerAngles = m_v3LastCheckRotation;
                break;
            }

            yield return new WaitForFixedUpdate();
        }

        m_stCenter.SetText(m_locaGoItem.Text, Colors.LimeGreen);

        RealCarMovementController.Instance.CollisionController.CollisionFlags = CollisionDisabledFlags.NONE;
        RealCarMovementController.Instance.ControlsEnabled = true;
        m_bEnteredVoid = false;
        m_btnResetToLastCP.controlIsEnabled = true;
    }

    /// <summary>
    /// During the countdown the stopwatch is left alone, so that unpausing does not start it early.
    /// </summary>
    public override void Pause(bool pause)
    {
        base.Pause(pause);

        if (m_swRaceTime != null && !m_bCountdown)
        {
            if (pause)
            {
                m_swRaceTime.Stop();
            }
            else
            {
                m_swRaceTime.Start();
            }
        }
    }

    /// <summary>
    /// Each fixed step while driving, it finds the HUD again if it was lost, updates the shown
    /// time, updates the level and handles the controller's reset button.
    /// </summary>
    private void FixedUpdate()
    {
        // Don't do anything much when the level is loading.
        if (LoadingScreen.Loading)
        {
            return;
        }

        if (m_state == EGameState.DRIVING)
        {
            if (m_uiController == null)
            {
                m_uiController = FindObjectOfType(typeof(UIIngameController)) as UIIngameController;
            }

            if (m_uiController != null)
            {
                m_uiController.UpdateTime(Tools.MilliSecondsFromStopwatch(m_swRaceTime));
            }
            Level.Instance.OnUpdate();

            if (MogaInput.GetButtonDown("Reset Car") && m_btnResetToLastCP.controlIsEnabled)
            {
                onResetCheckpointButton();
            }
        }

        // After the race ends, SetInputManually(false, true) is fed every fixed step until the
        // car's speed drops to 0.1 or below.
        if (m_state == EGameState.GAMEOVER && RealCarMovementController.Instance.Speed > 0.1f)
        {
            RealCarMovementController.Instance.SetInputManually(false, true);
        }
    }
}
