/*
 * Drives the animated results screen shown after a finished run. It compares the run's time
 * against three rows: the author or medal ghosts, the player's own best ghost and, when racing
 * another player's ghost, a challenge ghost. Init resets every field, reads the run time and
 * resolves the challenge state, then starts showAchievements. That coroutine reveals the author
 * row, waits, reveals the personal row, waits again if a challenge exists, and hands off to
 * checkChallengeInfoReceived. The challenge outcome may arrive later through ChallengeResponse, so
 * that coroutine waits until m_challengeState leaves WAITING.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

public class UIGameOverAchievedController : MonoBehaviour 
{

    /// <summary>
    /// Outcome of racing a challenge ghost. WAITING means a challenge request was sent and its
    /// answer has not arrived yet; each other non-NONE value selects whether WonChallenge,
    /// FailedChallenge or InitiatedChallenge fills the challenge row.
    /// </summary>
    public enum ChallengeState
    {
        NONE,
        WAITING,
        WON,
        INITIATED,
        LOST
    }

    /// <summary>
    /// Delay in seconds between revealing the author row, the personal row and the challenge row.
    /// </summary>
    private const float TIME_BETWEEN_MEDALS = 1.2f;

    [SerializeField]
    private GhostController m_ghostController;
    [SerializeField]
    private SpriteText m_stScoreOwn;
    [SerializeField]
    private SpriteText m_stScoreAuthorTop;
    [SerializeField]
    private SpriteText m_stScoreAuthorDiff;
    [SerializeField]
    private SpriteText m_stScoreMeTop;
    [SerializeField]
    private SpriteText m_stScoreMeDiff;
    [SerializeField]
    private SpriteText m_stScoreOtherTop;
    [SerializeField]
    private SpriteText m_stScoreOtherDiff;

    [SerializeField]
    private UIButton m_btnNext;

    [SerializeField]
    private UIPanelManager m_pmMedalsAuthor;
    [SerializeField]
    private UIPanelManager m_pmMedalsMe;
    [SerializeField]
    private UIPanelManager m_pmMedalsOther;

    [SerializeField]
    private SpriteText m_stAuthorComment;
    [SerializeField]
    private SpriteText m_stMeComment;
    [SerializeField]
    private SpriteText m_stChallengeComment;

    /// <summary>
    /// Stored by Init and invoked by onButton; if it is null, the Next button does nothing.
    /// </summary>
    private Action m_onButtonNext;

    /// <summary>
    /// Time of the ghost selected as GhostController.CurrentGhost, scaled like the run time.
    /// ChallengeResponse uses it as the challenge time whatever the server answered.
    /// </summary>
    private double  m_dGhostTime;
    private double  m_dPlayerTime;

    /// <summary>
    /// Challenge time and signed difference (run minus ghost) shown in the challenge row. They are
    /// set either by checkForChallenge on a lost race or by ChallengeResponse.
    /// </summary>
    private double  m_dChallengeTime;
    private double  m_dChallengeDiff;

    /// <summary>
    /// Written synchronously by checkForChallenge and possibly later by ChallengeResponse; read by
    /// both coroutines.
    /// </summary>
    private ChallengeState m_challengeState = ChallengeState.NONE;

    /// <summary>
    /// Resets every row before anything new is shown, so it can be called each time the screen
    /// opens. ghostSaved is not read here.
    /// </summary>
    public void Init(Action onButtonNext, bool ghostSaved)
    {
        // The button calls the method by its name, so renaming onButton breaks the Next button.
        m_btnNext.scriptWithMethodToInvoke = this;
        m_btnNext.methodToInvoke = "onButton";
        m_onButtonNext = onButtonNext;
        // Stays hidden until showAchievements has revealed the author and personal rows.
        m_btnNext.gameObject.SetActive(false);

        m_pmMedalsAuthor.DismissImmediate();
        m_pmMedalsMe.DismissImmediate();
        m_pmMedalsOther.DismissImmediate();
        m_stScoreAuthorTop.gameObject.SetActive(false);
        m_stScoreAuthorDiff.gameObject.SetActive(false);
        m_stScoreMeTop.gameObject.SetActive(false);
        m_stScoreMeDiff.gameObject.SetActive(false);
        m_stScoreOtherTop.gameObject.SetActive(false);
        m_stScoreOtherDiff.gameObject.SetActive(false);
        m_stAuthorComment.Text = string.Empty;
        m_stChallengeComment.Text = string.Empty;
        m_stMeComment.Text = string.Empty;

        // GhostController.LastTime is divided by 1000 like every GetGhostTime result in this
        // class, so all compared and formatted times share one unit.
        m_dPlayerTime = GhostController.LastTime / 1000.0;
        
        // Laps and Checkpoints + 1 are passed the same way for every lookup here, so every row
        // uses the same track layout.
        m_dGhostTime = m_ghostController.GetGhostTime(
                LevelDataManager.SelectedLevelData.Laps,
                LevelDataManager.SelectedLevelData.Checkpoints + 1,
                GhostController.CurrentGhost) / 1000.0;

        // Must run before showAchievements starts, because the coroutine branches on the state
        // this sets.
        checkForChallenge();
        setTopTimeTextfield(m_dPlayerTime, m_stScoreOwn);

        StartCoroutine(showAchievements());
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Reveals the results row by row. Every comparison treats a difference of zero or less as a
    /// win, so equalling a target time counts as beating it.
    /// </summary>
    private IEnumerator showAchievements()
    {
        int numLaps = LevelDataManager.SelectedLevelData.Laps;
        int numChecks = LevelDataManager.SelectedLevelData.Checkpoints + 1;

        // Holds the gold time for the author row; the ME region later reuses the variable for the
        // personal best time.
        double dGold = m_ghostController.GetGhostTime(numLaps, numChecks, EGhostSelection.GOLD) / 1000.0;
        double diffTime;
        Localization.XML.Item locaItem;
        // Official tracks have three medal tiers, checked from best to worst so that only the best
        // medal reached is shown. Other tracks have only the author's time, which is kept in the
        // gold slot.
        if (LevelDataManager.SelectedLevelData.Location == ELevelLocation.OFFICIAL)
        {
            double dSilver = m_ghostController.GetGhostTime(numLaps, numChecks, EGhostSelection.SILVER) / 1000.0;
            double dBronze = m_ghostController.GetGhostTime(numLaps, numChecks, EGhostSelection.BRONZE) / 1000.0;

            // A gold time of 0 or less counts as absent, so this tier is skipped.
            if(dGold > 0 && m_dPlayerTime - dGold <= 0)
            {
                showEffect(EGhostSelection.GOLD);

                m_stScoreAuthorTop.Color = Colors.Gold;

                BringInMedal(EGhostSelection.GOLD, m_pmMedalsAuthor);

                // Unlocking happens only while the current track is itself unlocked.
                if (LevelDataManager.SelectedLevelData.Unlocked)
                {
                    Progression.UnlockNextOfficialTrack(LevelDataManager.SelectedLevelData, ELevelRanking.GOLD);
                }

                setTopTimeTextfield(dGold, m_stScoreAuthorTop);
                setDiffTimeTextfield(m_dPlayerTime - dGold, m_stScoreAuthorDiff);

                locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_GOLD_GET");
                m_stAuthorComment.Text = locaItem.Text;
            }
            else if (dSilver > 0 && m_dPlayerTime - dSilver <= 0)
            {
                // The silver comment quotes the gold time as the next target. Example: gold 40.0,
                // silver 50.0, run 45.0. Gold fails because 45 − 40 = 5 > 0; silver holds because
                // 45 − 50 = −5. The silver medal shows, the diff reads −5 in green, and the text
                // quotes 40.0 formatted.
                showEffect(EGhostSelection.SILVER);

                m_stScoreAuthorTop.Color = Colors.Silver;

                BringInMedal(EGhostSelection.SILVER, m_pmMedalsAuthor);

                if (LevelDataManager.SelectedLevelData.Unlocked)
                {
                    Progression.UnlockNextOfficialTrack(LevelDataManager.SelectedLevelData, ELevelRanking.SILVER);
                }

                setTopTimeTextfield(dSilver, m_stScoreAuthorTop);
                setDiffTimeTextfield(m_dPlayerTime - dSilver, m_stScoreAuthorDiff);

                locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_SILVER_GET");
                m_stAuthorComment.Text = locaItem.Text + " " + string.Format(locaItem.Tooltip, Tools.GetFormattedTimeInMinutes(dGold));
            }
            else if (dBronze > 0 && m_dPlayerTime - dBronze <= 0)
            {
                // The bronze comment quotes the silver time as the next target.
                showEffect(EGhostSelection.BRONZE);

                m_stScoreAuthorTop.Color = Colors.Bronze;

                BringInMedal(EGhostSelection.BRONZE, m_pmMedalsAuthor);

                if (LevelDataManager.SelectedLevelData.Unlocked)
                {
                    Progression.UnlockNextOfficialTrack(LevelDataManager.SelectedLevelData, ELevelRanking.BRONZE);
                }

                setTopTimeTextfield(dBronze, m_stScoreAuthorTop);
                setDiffTimeTextfield(m_dPlayerTime - dBronze, m_stScoreAuthorDiff);

                locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_BRONZE_GET");
                m_stAuthorComment.Text = locaItem.Text + " " + string.Format(locaItem.Tooltip, Tools.GetFormattedTimeInMinutes(dSilver));
            }
            else if (dBronze > 0)
            {
                // No tier was reached but a bronze time exists. The NONE medal panel shows, the
                // bronze time is the target, and the positive diff appears in red.
                m_stScoreAuthorTop.Color = Colors.Bronze;

                BringInMedal(EGhostSelection.NONE, m_pmMedalsAuthor);

                setTopTimeTextfield(dBronze, m_stScoreAuthorTop);
                setDiffTimeTextfield(m_dPlayerTime - dBronze, m_stScoreAuthorDiff);

                locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_NONE");
                m_stAuthorComment.Text = locaItem.Text + " " + string.Format(locaItem.Tooltip, Tools.GetFormattedTimeInMinutes(dBronze));
            }
            else
            {
                // With no medal times at all, the author row is hidden entirely.
                m_stScoreAuthorTop.gameObject.SetActive(false);
                m_stScoreAuthorDiff.gameObject.SetActive(false);
            }
        }
        else
        {
            // diffTime is negative when the run beat the author; for example, author 30.0 and run
            // 29.2 give −0.8.
            diffTime = m_dPlayerTime - dGold;

            if (dGold > 0 && diffTime <= 0)
            {
                showEffect(EGhostSelection.GOLD);

                m_stScoreAuthorTop.Color = Colors.Gold;

                BringInMedal(EGhostSelection.GOLD, m_pmMedalsAuthor);

                setTopTimeTextfield(dGold, m_stScoreAuthorTop);
                setDiffTimeTextfield(diffTime, m_stScoreAuthorDiff);

                locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_AUTHOR_BEAT");
                // The localized text takes the author's name as its format argument.
                m_stAuthorComment.Text = string.Format(locaItem.Text, LevelDataManager.SelectedLevelData.AuthorName);
            }
            else if (dGold > 0)
            {
                m_stScoreAuthorTop.Color = Colors.Gold;

                BringInMedal(EGhostSelection.NONE, m_pmMedalsAuthor);

                setTopTimeTextfield(dGold, m_stScoreAuthorTop);
                setDiffTimeTextfield(diffTime, m_stScoreAuthorDiff);

                locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_AUTHOR_BEAT_FAILED");
                m_stAuthorComment.Text = locaItem.Text + " " + string.Format(locaItem.Tooltip, Tools.GetFormattedTimeInMinutes(dGold));
            }
            else
            {
                m_stScoreAuthorTop.gameObject.SetActive(false);
                m_stScoreAuthorDiff.gameObject.SetActive(false);
            }
        }

        yield return new WaitForSeconds(TIME_BETWEEN_MEDALS);

        #region ME

        // The personal best ghost time is read into the reused gold variable.
        dGold = m_ghostController.GetGhostTime(numLaps, numChecks, EGhostSelection.MY) / 1000.0;
        diffTime = m_dPlayerTime - dGold;

        // A stored personal time of exactly 0 is treated as a first result. The row shows the
        // run's own time as a personal best, with no diff field.
        if(dGold == 0)
        {
            showEffect(EGhostSelection.MY);

            m_stScoreMeTop.Color = Colors.Gold;

            BringInMedal(EGhostSelection.MY, m_pmMedalsMe);

            setTopTimeTextfield(m_dPlayerTime, m_stScoreMeTop);
            m_stScoreMeDiff.gameObject.SetActive(false);

            locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_PERSONAL_BEST");
            m_stMeComment.Text = locaItem.Text;
            
        }
        else if (dGold > 0 && diffTime <= 0)
        {
            showEffect(EGhostSelection.MY);

            m_stScoreMeTop.Color = Colors.Gold;

            BringInMedal(EGhostSelection.MY, m_pmMedalsMe);

            // The stored best is shown as the top time and the negative diff as the improvement.
            setTopTimeTextfield(dGold, m_stScoreMeTop);
            setDiffTimeTextfield(diffTime, m_stScoreMeDiff);

            locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_PERSONAL_BEST");
            m_stMeComment.Text = locaItem.Text;

        }
        else
        {
            // The run was slower than the stored best. The NONE medal panel shows with the stored
            // best time and a red positive diff.
            m_stScoreMeTop.Color = Colors.Gold;

            BringInMedal(EGhostSelection.NONE, m_pmMedalsMe);

            setTopTimeTextfield(dGold, m_stScoreMeTop);
            setDiffTimeTextfield(diffTime, m_stScoreMeDiff);

            locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_NO_PERSONAL_BEST");
            m_stMeComment.Text = locaItem.Text;
        }
        #endregion

        // Without a challenge the row is hidden at once; otherwise the delay keeps the pacing
        // before the challenge row appears.
        if(m_challengeState == ChallengeState.NONE)
        {
            NoChallenge();
        }
        else
        {
            yield return new WaitForSeconds(TIME_BETWEEN_MEDALS);
        }

        // Runs as a separate coroutine, so the Next button below becomes active even while the
        // challenge answer is still pending.
        StartCoroutine(checkChallengeInfoReceived());

        m_btnNext.gameObject.SetActive(true);
    }

    /// <summary>
    /// Polls once per frame until ChallengeResponse moves the state off WAITING, then fills the
    /// challenge row from the final state. If no answer ever arrives, the row stays empty.
    /// </summary>
    private IEnumerator checkChallengeInfoReceived()
    {
        while(m_challengeState == ChallengeState.WAITING)
        {
            yield return new WaitForEndOfFrame();
        }

        switch (m_challengeState)
        {
            case ChallengeState.NONE:
                NoChallenge();
                break;
            case ChallengeState.WON:
                WonChallenge();
                break;
            case ChallengeState.LOST:
                FailedChallenge();
                break;
            case ChallengeState.INITIATED:
                InitiatedChallenge();
                break;
        }
    }
    
    /// <summary>
    /// Decides whether this run is a challenge and, if the run beat the challenge ghost, sends the
    /// result to the server. The state stays WAITING only on that path; every other path ends here
    /// in NONE or LOST.
    /// </summary>
    private void checkForChallenge()
    {
        m_challengeState = ChallengeState.NONE;

        int numLaps = LevelDataManager.SelectedLevelData.Laps;
        int numChecks = LevelDataManager.SelectedLevelData.Checkpoints + 1;
        double dChallenge = m_ghostController.GetGhostTime(numLaps, numChecks, GhostController.CurrentGhost) / 1000.0;

        // A challenge starts only for a ghost of type OTHER with a positive time.
        if (dChallenge > 0 && GhostController.CurrentGhost == EGhostSelection.OTHER)
        {
            m_challengeState = ChallengeState.WAITING;

            // The achievement is reported only when the track's author id and name both match the
            // current player and the ghost's owner appears in the friend list by name.
            if(LevelDataManager.SelectedLevelData.Author == IdentityHandler.PlayerId
                && LevelDataManager.SelectedLevelData.AuthorName == IdentityHandler.PlayerName)
            {
                string ghostPlayer = m_ghostController.GetGhostPlayer(EGhostSelection.OTHER);
                if (!string.IsNullOrEmpty(ghostPlayer)
                    && SocialRequests.Friends.Any(f => f.Name == ghostPlayer))
                {
                    Progression.ReportAchievementProgress("ACHIEVEMENT_ID7", 100, null);
                }
            }

            /**
             * Debug
             */
            Debug.Log("Ghost time: " + dChallenge + "; Player time: " + m_dPlayerTime);
            /**
             * Debug
             */

            if (m_dPlayerTime - dChallenge <= 0)
            {
                // Official tracks are identified by name, others by their numeric id as a string.
                string trackIdentifier = LevelDataManager.OfficialSelected ? LevelDataManager.SelectedLevelData.Name : LevelDataManager.SelectedLevelData.Id.ToString();

                // ChallengeResponse completes the state later. Without saved ghost data no request
                // is sent and the challenge is dropped.
                if (GhostController.LastGhostData != null)
                    SocialRequests.IssueChallenge(m_ghostController.GetGhostPlayerId(EGhostSelection.OTHER), trackIdentifier, LevelDataManager.SelectedLevelData.Hash, LevelDataManager.OfficialSelected, GhostController.LastTime, Tools.GetHashedBase64(GhostController.LastGhostData), ChallengeResponse);
                else
                    m_challengeState = ChallengeState.NONE;
            }
            else
            {
                // Example: ghost 60.0 and run 62.5 give LOST with a diff of +2.5, shown in red.
                m_challengeState = ChallengeState.LOST;

                m_dChallengeTime = dChallenge;
                m_dChallengeDiff = m_dPlayerTime - dChallenge;
            }
        }
        else
        {
            m_challengeState = ChallengeState.NONE;
        }
    }


    /// <summary>
    /// Maps the server answer to a final challenge state. An empty answer, or one starting with
    /// "ERROR", counts as lost with the local difference. "SUCCESS" means a new challenge was
    /// created, and any other text is read as the winning margin.
    /// </summary>
    private void ChallengeResponse(string resp)
    {
        if(string.IsNullOrEmpty(resp) || resp.StartsWith("ERROR"))
        {
            m_dChallengeTime = m_dGhostTime;
            m_dChallengeDiff = m_dPlayerTime - m_dGhostTime;

            m_challengeState = ChallengeState.LOST;

            // For this specific error, the challenge ghost is also deleted.
            if(resp == @"ERROR_ALREADY_CHALLENGED")
            {
                m_ghostController.DeleteChallengeGhost();
            }
        }
        else if (resp == "SUCCESS")
        {
            m_dChallengeTime = m_dGhostTime;
            m_dChallengeDiff = 0f;
            m_challengeState = ChallengeState.INITIATED;
            // The friend check compares display names returned by GetGhostPlayer.
            if (SocialRequests.Friends.Any(f => f.Name == m_ghostController.GetGhostPlayer(EGhostSelection.OTHER)))
            {
                Progression.ReportAchievementProgress("ACHIEVEMENT_ID16", 100, null);
            }
            ((UIMessageDisplay)FindObjectOfType(typeof(UIMessageDisplay))).Show(m_ghostController.GetGhostPlayer(EGhostSelection.OTHER));
        }
        else
        {
            // A reply that doesn't parse as an invariant-culture number leaves the margin at 0.
            // The win still shows, with a diff of +0 in red.
            double challengeDiff = 0;
            double.TryParse(resp, NumberStyles.Float, CultureInfo.InvariantCulture, out challengeDiff);

            m_dChallengeTime = m_dGhostTime;
            m_dChallengeDiff = challengeDiff;

            m_challengeState = ChallengeState.WON;
            if (SocialRequests.Friends.Any(f => f.Name == m_ghostController.GetGhostPlayer(EGhostSelection.OTHER)))
            {
                Progression.ReportAchievementProgress("ACHIEVEMENT_ID16", 100, null);
            }
            ((UIMessageDisplay)FindObjectOfType(typeof(UIMessageDisplay))).Show(m_ghostController.GetGhostPlayer(EGhostSelection.OTHER));
        }
    }


    /// <summary>
    /// Fills the challenge row for a won challenge, then deletes the challenge ghost through the
    /// ghost controller.
    /// </summary>
    private void WonChallenge()
    {
        m_stScoreOtherTop.Color = Colors.Gold;

        showEffect(EGhostSelection.OTHER);

        BringInMedal(EGhostSelection.OTHER, m_pmMedalsOther);

        setTopTimeTextfield(m_dChallengeTime, m_stScoreOtherTop);
        setDiffTimeTextfield(m_dChallengeDiff, m_stScoreOtherDiff);

        Localization.XML.Item locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_CHALLENGE_BEATEN");
        m_stChallengeComment.Text = string.Format(locaItem.Text, m_ghostController.GetGhostPlayer(EGhostSelection.OTHER));

        m_ghostController.DeleteChallengeGhost();
    }

    /// <summary>
    /// Unlike the won and initiated cases, this keeps the challenge ghost and plays no effect.
    /// </summary>
    private void FailedChallenge()
    {
        m_stScoreOtherTop.Color = Colors.Gold;

        BringInMedal(EGhostSelection.NONE, m_pmMedalsOther);

        setTopTimeTextfield(m_dChallengeTime, m_stScoreOtherTop);
        setDiffTimeTextfield(m_dChallengeDiff, m_stScoreOtherDiff);

        Localization.XML.Item locaItem = Localization.GetLocalizationItem("INGAME_GAMEOVER_SCORE_CHALLENGE_FAILED");
        m_stChallengeComment.Text = locaItem.Text;
    }

    /// <summary>
    /// May run twice for NONE, once from showAchievements and once from checkChallengeInfoReceived;
    /// the repeat only hides what is already hidden.
    /// </summary>
    private void NoChallenge()
    {
        m_stScoreOtherTop.gameObject.SetActive(false);
        m_stScoreOtherDiff.gameObject.SetActive(false);
        m_pmMedalsOther.DismissImmediate();
    }

    /// <summary>
    /// For a new challenge, only the ghost's time is shown; the diff field is hidden and the
    /// challenge ghost is deleted.
    /// </summary>
    private void InitiatedChallenge()
    {
        m_stScoreOtherTop.Color = Colors.Gold;

        showEffect(EGhostSelection.OTHER);

        BringInMedal(EGhostSelection.OTHER, m_pmMedalsOther);

        setTopTimeTextfield(m_dChallengeTime, m_stScoreOtherTop);
        m_stScoreOtherDiff.gameObject.SetActive(false);

        m_ghostController.DeleteChallengeGhost();
    }

    #region UTIL
    /// <summary>
    /// Passes the selection to BringIn as its integer value, which ties each EGhostSelection value
    /// to the panel the manager brings in for that number. Every reveal also shakes the camera
    /// slightly.
    /// </summary>
    private void BringInMedal(EGhostSelection type, UIPanelManager manager)
    {
        manager.BringIn((int)type);
        RealCarMovementController.Instance.CameraController.Shake(0.05f, 0.003f);
    }

    /// <summary>
    /// Plays the highscore sound unless the selection is NONE, then schedules playBam half a second
    /// later. Nothing plays when there is no SoundSystem instance.
    /// </summary>
    private void showEffect(EGhostSelection which)
    {
        if (SoundSystem.Instance != null)
        {
            if (which != EGhostSelection.NONE)
                SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.NEW_HIGHSCORE, -1);
            // Invoke looks the method up by name, so renaming playBam silences this cue.
            Invoke("playBam", 0.5f);
        }
    }

    /// <summary>
    /// Scheduled only by showEffect, after SoundSystem.Instance was seen to be non-null.
    /// </summary>
    private void playBam()
    {
        SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.JUMP_END, -1);
    }

    private void setTopTimeTextfield(double time, SpriteText field)
    {
        field.Text = Tools.GetFormattedTimeInMinutes(time);
        field.gameObject.SetActive(true);
    }

    /// <summary>
    /// Formats a signed difference as its absolute value with a sign and a color. For example, −1.5
    /// becomes "-" plus 1.5 formatted, in lime green; 0 and positive values get "+" in red.
    /// </summary>
    private void setDiffTimeTextfield(double diff, SpriteText field)
    {
        if (diff < 0)
        {
            diff = diff * -1;
            field.Text = "-" + Tools.GetFormattedTimeInMinutes(diff);
            field.Color = Colors.LimeGreen;
        }
        else
        {
            field.Text = "+" + Tools.GetFormattedTimeInMinutes(diff);
            field.Color = Colors.SmoothRed;
        }
        field.gameObject.SetActive(true);
    }
    #endregion

    /// <summary>
    /// Called by name from the Next button wired in Init.
    /// </summary>
    private void onButton()
    {
        if (m_onButtonNext != null)
        {
            m_onButtonNext();
        }
    }

}
