/*
 * Runs the game-over screen. It listens for a saved ghost, then either shows the animated results
 * screen and switches to the overview when that screen's Next button is pressed, or shows the
 * overview directly. The overview requests the track rating, the player's own rating and the
 * friends' best times from the server. Their callbacks refresh the level preview, the rating
 * slider and finally the highscore list, after an optional best-time upload. When the screen is
 * disabled after a game over, the slider's rating is sent for community tracks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class UIGameOverController : MonoBehaviour
{
    [SerializeField]
    private UILevelContainerPreview m_levelPreview;

    [SerializeField]
    private UISliderGalvomex m_slOwnRating;

    [SerializeField]
    private UIButton m_btnNextOfficial;

    [SerializeField]
    private UIButton m_btnReport;
    
    [SerializeField]
    private UIReportBox m_reportBox;

    [SerializeField]
    private GameObject m_goOverviewScreen;

    [SerializeField]
    private UIGameOverAchievedController m_goAchievedController;
    
    private UIHighscoreController   m_highscoreController;

    /// <summary>
    /// Set by Init and cleared in OnDisable, so a rating is submitted only for a screen actually
    /// opened through Init.
    /// </summary>
    private bool    m_bEnteredGO;        
    /// <summary>
    /// The player's earlier rating loaded from the server, scaled to 0..1; 0 means none was loaded.
    /// </summary>
    private float   m_fInitRating;
    
    private void Awake()
    {
        m_highscoreController   = GetComponentInChildren<UIHighscoreController>();
    }

    private void Start()
    {
        // Removing before adding ensures Init is subscribed only once.
        GhostController.OnGhostSaved -= Init;
        GhostController.OnGhostSaved += Init;
    }

    private void OnDestroy()
    {
        GhostController.OnGhostSaved -= Init;
    }

    /// <summary>
    /// Both screens start hidden; Init decides which one appears.
    /// </summary>
    private void OnEnable()
    {
        if (m_goOverviewScreen != null)
        {
            m_goOverviewScreen.SetActive(false);
        }

        if (m_goAchievedController != null)
        {
            m_goAchievedController.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handler for GhostController.OnGhostSaved; ghostSaved is passed through to the results
    /// screen.
    /// </summary>
    public void Init(bool ghostSaved)
    {
        m_bEnteredGO = true;

        if (RealCarMovementController.Instance != null)
            RealCarMovementController.Instance.FXController.StopAllFX();

        // The results screen is used only in the scene named "InGame" and only when both screens
        // are assigned; otherwise the overview opens at once.
        if (Application.loadedLevelName == "InGame" && m_goAchievedController != null && m_goOverviewScreen != null)
        {
            m_goOverviewScreen.SetActive(false);
            m_goAchievedController.gameObject.SetActive(true);
            // The lambda makes the results screen's Next button open the overview.
            m_goAchievedController.Init(() => showOverview(), ghostSaved);
            if (m_btnNextOfficial != null)
                m_btnNextOfficial.gameObject.SetActive(false);
        }
        else
        {
            if (m_btnNextOfficial != null)
                m_btnNextOfficial.gameObject.SetActive(false);
            showOverview();
        }
    }

    private void showOverview()
    {
        if (m_goAchievedController != null)
        {
            m_goAchievedController.gameObject.SetActive(false);
        }

        if (m_goOverviewScreen != null)
        {
            m_goOverviewScreen.SetActive(true);
        }

        // The slider is hidden on editor and official tracks; on other tracks it shows only when
        // the player is not the author.
        if (LevelDataManager.SelectedLevelData.Location == ELevelLocation.EDITOR || LevelDataManager.SelectedLevelData.Location == ELevelLocation.OFFICIAL)
        {
            if (m_slOwnRating != null)
                m_slOwnRating.gameObject.SetActive(false);
        }
        else
        {
            if (m_slOwnRating != null)
                m_slOwnRating.gameObject.SetActive(LevelDataManager.SelectedLevelData.Author != IdentityHandler.PlayerId);
        }

        setLevelContainer();
    }

    /// <summary>
    /// Starts the overview's server requests and sets up its buttons. Outside "InGame" it only
    /// fills the preview, using Level.LevelData.
    /// </summary>
    private void setLevelContainer()
    {
        if (Application.loadedLevelName == "InGame")
        {
            m_fInitRating = 0f;

            if (LevelDataManager.SelectedLevelData.Location != ELevelLocation.EDITOR)
            {
                string trackIdentifier = LevelDataManager.OfficialSelected ? LevelDataManager.SelectedLevelData.Name : LevelDataManager.SelectedLevelData.Id.ToString();
                if (LevelDataManager.SelectedLevelData.Location != ELevelLocation.OFFICIAL)
                {
                    // Stays hidden until OwnRatingReceived shows it again.
                    if (m_slOwnRating != null)
                        m_slOwnRating.gameObject.SetActive(false);

                    MapRequests.ReportTrackPlayed(LevelDataManager.SelectedLevelData.Id, LevelDataManager.SelectedLevelData.Hash);
                    MapRequests.GetRating( LevelDataManager.SelectedLevelData.Id, RatingReceived);
                    MapRequests.GetOwnRating(LevelDataManager.SelectedLevelData.Id, OwnRatingReceived);
                }

                // Sent for official and community tracks alike; its callback leads to the
                // highscore list.
                MapRequests.GetBestTimesFriends(trackIdentifier, IdentityHandler.PlayerId.ToString(), OwnBestTimeReceived, LevelDataManager.OfficialSelected);
            }

            if (m_btnReport != null)
            {
                if (LevelDataManager.SelectedLevelData.Location == ELevelLocation.OFFICIAL)
                {
                    m_btnReport.gameObject.SetActive(false);
                }
                else
                {
                    m_btnReport.gameObject.SetActive(
                        LevelDataManager.SelectedLevelData.Author != IdentityHandler.PlayerId);
                    m_btnReport.methodToInvoke = "onReport";
                    m_btnReport.scriptWithMethodToInvoke = this;
                }
            }

            if (m_btnNextOfficial != null)
            {
                m_btnNextOfficial.gameObject.SetActive(false);
                // The next-official button appears only for a ranking above zero and only if
                // another official track follows this one. Example: with 10 official tracks, the
                // track at index 9 gives 10 < 10, which is false, so the button stays hidden.
                if (LevelDataManager.SelectedLevelData.Location == ELevelLocation.OFFICIAL && (byte)LevelDataManager.SelectedLevelData.Ranking > 0)
                {
                    LevelData[] trks = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL, false);
                    int idx = trks.ToList().IndexOf(LevelDataManager.SelectedLevelData);
                    if (idx + 1 < trks.Length)
                    {
                        m_btnNextOfficial.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_btnNextOfficial.gameObject.SetActive(false);
                    }
                }
            }
        }

        LevelData ld = Application.loadedLevelName == "InGame" ? LevelDataManager.SelectedLevelData : Level.LevelData;

        m_levelPreview.SetContainer(
            ld,
            ld.Location == ELevelLocation.OFFICIAL,
            ELevelSelectionMethod.NAME,
            false,
            false);
    }

    /// <summary>
    /// Sends the player's rating once, when the game-over screen closes. Example: a slider value of
    /// 0.5 gives CeilToInt(2.5) = 3.
    /// </summary>
    private void OnDisable()
    {
        if (!m_bEnteredGO)
        {
            return;
        }

        if (Application.loadedLevelName == "LevelEditor")
            return;

        if (LevelDataManager.SelectedLevelData.Location == ELevelLocation.EDITOR || LevelDataManager.SelectedLevelData.Location == ELevelLocation.OFFICIAL)
            return;

        if (m_slOwnRating.Value > 0 && LevelDataManager.SelectedLevelData.Id > 0)
        {
            int iRating = Mathf.CeilToInt(m_slOwnRating.Value * 5);
            MapRequests.RateTrack(LevelDataManager.SelectedLevelData.Id, iRating, LevelDataManager.SelectedLevelData.Hash);
            // The rated count rises only when no earlier own rating was loaded; changing an
            // existing rating only resubmits it.
            if (m_fInitRating == 0 && m_fInitRating != m_slOwnRating.Value)
            {
                Statistics.IncreaseRatedCount();
            }
        }
        // Reset so that the next visit starts with an empty slider.
        m_slOwnRating.Value = 0;
        m_bEnteredGO = false;
    }

    /// <summary>
    /// Expects a JSON object whose "Rating" and "RatingCount" values are strings; the rating is
    /// divided by 5 into the 0..1 range. Any failure is swallowed. Rating is written before
    /// RatingCount is parsed, so a bad count keeps the new rating but skips the preview refresh.
    /// </summary>
    private void RatingReceived(string rating)
    {
        try
        {
            var dict = MiniJSON.Json.Deserialize(rating) as Dictionary<string, object>;
            string ratingText = dict["Rating"] as string;
            string ratingCountText = dict["RatingCount"] as string;

            float ratingValue = 0.0f;
            float.TryParse(ratingText, NumberStyles.Float, CultureInfo.InvariantCulture, out ratingValue);
            
            LevelData ld = Application.loadedLevelName == "InGame" ? LevelDataManager.SelectedLevelData : Level.LevelData;
			ld.Rating = ratingValue / 5.0f;
			ld.RatingCount = int.Parse(ratingCountText);
			m_levelPreview.SetContainer(ld, ld.Location == ELevelLocation.OFFICIAL, ELevelSelectionMethod.NAME, false, false);
        }
        catch { }
    }

    /// <summary>
    /// The own rating is parsed without an explicit culture and scaled from 0..5 to 0..1. An
    /// unparsable reply gives 0, as if the track were unrated.
    /// </summary>
    private void OwnRatingReceived(string rating)
    {
        float ratingValue = 0.0f;
        float.TryParse(rating, out ratingValue);

        if (m_slOwnRating != null)
            m_slOwnRating.gameObject.SetActive(LevelDataManager.SelectedLevelData.Author != IdentityHandler.PlayerId);
        StopCoroutine("updateOwnRatingValue");
        StartCoroutine(updateOwnRatingValue(ratingValue / 5.0f));
    }

    /// <summary>
    /// Waits until the slider is active, or the game leaves the GAMEOVER state, plus one more
    /// frame, before setting the value. Example: a rating of 4 arrives here as 0.8.
    /// </summary>
    private IEnumerator updateOwnRatingValue(float fRating)
    {
        while (!m_slOwnRating.gameObject.activeInHierarchy && GameMode.Instance.GameState == EGameState.GAMEOVER)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();
        m_slOwnRating.Value = fRating;
        if (m_slOwnRating != null)
            m_fInitRating = fRating;
    }

    /// <summary>
    /// Uploads this run's time unless the first entry of the server list holds a better one.
    /// Example: a stored 52.3 against a LastTime of 54100 gives 52.3 &lt; 54.1, so nothing is
    /// uploaded. A missing or malformed entry is caught and leaves the upload enabled.
    /// </summary>
    private void OwnBestTimeReceived(string json)
    {
        bool bUploadTime = true;

        List<object> lTopScore = MiniJSON.Json.Deserialize(json) as List<object>;
        if (lTopScore != null)
        {
            try
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)lTopScore[0];
                string trackTime = dict["TrackTime"] as string;

                float trackTimeValue = 0.0f;
                float.TryParse(trackTime, NumberStyles.Float, CultureInfo.InvariantCulture, out trackTimeValue);

                if (trackTimeValue < GhostController.LastTime / 1000.0)
                    bUploadTime = false;
            }
            catch { }
        }

        string trackIdentifier = LevelDataManager.OfficialSelected ? LevelDataManager.SelectedLevelData.Name : LevelDataManager.SelectedLevelData.Id.ToString();

        // The upload also needs the last driven track to match the selected one and needs saved
        // ghost data. Otherwise TimeSubmitted is called directly, so the highscore list still
        // appears.
        if (bUploadTime && GameMode.DrivenOnTrack == LevelDataManager.SelectedLevelData.Id && GhostController.LastGhostData != null)
            MapRequests.UploadBestTime(trackIdentifier, GhostController.LastTime, Tools.GetHashedBase64(GhostController.LastGhostData), TimeSubmitted, LevelDataManager.SelectedLevelData.Hash, LevelDataManager.OfficialSelected);
        else
            TimeSubmitted(string.Empty);
    }

    //BESTTIME UPLOADED - DISPLAY TOPLIST
    private void TimeSubmitted(string res)
	{
		setHighscoreList();
	}

    /// <summary>
    /// Looks the controller up again in case Awake found none, then initializes the list.
    /// </summary>
    private void setHighscoreList()
    {
        if (m_highscoreController == null)
        {
            m_highscoreController = gameObject.GetComponentInChildren<UIHighscoreController>();
        }
        if (m_highscoreController != null)
        {
            m_highscoreController.Init();
        }
    }

    //BUTTONS
    private void onReport()
    {
        // Called by name from the report button. Both callbacks passed to the box are empty, so
        // closing it changes nothing here.
        if (m_reportBox != null)
        {
            m_reportBox.ShowMessageBox(
                delegate
                {

                },
                delegate
                {

                });
        }
    }
}
