/*
 * Shows the selected level's details when the panel is enabled, then refreshes them when the
 * server returns the level's rating. While the static WaitForTransition flag is set, setup waits
 * and checks the flag again at the end of each frame. Both paths fill the level container, request
 * the rating and initialise the highscore view if one is assigned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class UILevelSelect : MonoBehaviour {

	[SerializeField] private UILevelContainer m_levelContainer;
    [SerializeField] private UIHighscoreController m_highscore;
    public static bool WaitForTransition = false;

    void OnEnable() {
        // Stops any wait left over from an earlier enable, so only one setup runs per enable.
        StopAllCoroutines();
        if (!WaitForTransition) {
            LevelData ld = LevelDataManager.SelectedLevelData;
            if (ld != null) {
                m_levelContainer.SetContainer(ld, LevelDataManager.OfficialSelected, ELevelSelectionMethod.NAME, false, true);
                MapRequests.GetRating(ld.Id, res => { if (ld == LevelDataManager.SelectedLevelData) RatingReceived(res); });
                if (m_highscore != null) { m_highscore.Init(); }
            }
        } else {
            StartCoroutine(waitForTrans());
        }
    }

    /// <summary>
    /// The rating arrives on a 0..5 scale and is stored as 0..1, e.g. "3.5" becomes 0.7. A
    /// malformed reply leaves the old values and still redraws; a reply for a level no longer
    /// selected is dropped.
    /// </summary>
    void RatingReceived(string res) {
        LevelData ld = LevelDataManager.SelectedLevelData;
        try {
            var dic = MiniJSON.Json.Deserialize(res) as Dictionary<string, object>;
            // If Rating is present but is not a string, TryParse yields 0, so the stored rating
            // becomes 0 instead of keeping its old value.
            string strRating = dic["Rating"] as string;
            string strRatingCount = dic["RatingCount"] as string;
            float fRating = 0.0f;
            float.TryParse(strRating, NumberStyles.Float, CultureInfo.InvariantCulture, out fRating);
            int iRatingCnt = 0;
            // The count is parsed with the current culture, while the rating above is parsed with
            // the invariant culture.
            int.TryParse(strRatingCount, out iRatingCnt);
            ld.Rating = fRating / Config.LEVEL_MAX_RATING;
            ld.RatingCount = iRatingCnt;
        } catch { }

        m_levelContainer.SetContainer(ld, LevelDataManager.OfficialSelected, ELevelSelectionMethod.NAME, false, true);
    }

    IEnumerator waitForTrans() {
        // Whoever sets the flag must clear it, or the panel is never filled.
        while(WaitForTransition) {
            yield return new WaitForEndOfFrame();
        }

        LevelData ld = LevelDataManager.SelectedLevelData;
        if (ld != null) {
            m_levelContainer.SetContainer(ld, LevelDataManager.OfficialSelected, ELevelSelectionMethod.NAME, false, true);
            MapRequests.GetRating(ld.Id, res => { if (ld == LevelDataManager.SelectedLevelData) RatingReceived(res); });
            if (m_highscore != null) { m_highscore.Init(); }
        }
    }
}
