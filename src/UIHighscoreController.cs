/*
 * Fills a ten-row leaderboard panel for the selected level, with a global tab and a friends tab.
 * Opening a tab first asks the server for the player's own rank. myRankingReceived turns the
 * "rank-count" reply into a page start and passes it to GetHighscores, which clamps the start and
 * sends the request. Global pages arrive ten at a time in HighscoresReceived. The friends tab
 * fetches every friend's time once, and GetFriendsLeaderboard pages through m_friendTimes locally.
 * m_bTopActive, m_iCurPos and m_iHighscoreCount are shared by all these steps.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class UIHighscoreController : MonoBehaviour
{
    #region MEMBERS

    [SerializeField]
    private UIRadioBtn m_rbTop;
    [SerializeField]
    private UIRadioBtn m_rbFriends;
    [SerializeField]
    private UIButton m_btnTop;
    [SerializeField]
    private UIButton m_btnUp;
    [SerializeField]
    private UIButton m_btnMe;
    [SerializeField]
    private UIButton m_btnDown;
    [SerializeField]
    private UIButton m_btnBottom;
    [SerializeField]
    private UIHighscorePopup m_highscorePopup;
    [SerializeField]
    private GameObject m_goLoading;
    [SerializeField]
    private UIButton m_btnRefresh;

    /// <summary>
    /// Total number of entries for the current tab; -1 means unknown, and GetHighscores then
    /// assumes 100.
    /// </summary>
    private int m_iHighscoreCount = -1;
    /// <summary>
    /// Row components sorted top to bottom in Awake, so index 0 is the first visible row.
    /// </summary>
    private UIRankingItem[] m_leaderBoard;
    private bool m_bTopActive;
    /// <summary>
    /// Every friend's entry from the last friends reply, sorted by time; pages are cut from it
    /// locally.
    /// </summary>
    private List<HighscoreEntry> m_friendTimes;
    private int m_iChallengedPlayerID;
    /// <summary>
    /// Zero-based index of the entry shown in the first row; rows are numbered from it as m_iCurPos
    /// + i + 1.
    /// </summary>
    private int m_iCurPos;

    #endregion

    #region UNITY

    private void Awake()
    {
        // The buttons call back by method name, so renaming onTabChange or the handlers wired in
        // setupNavigation silently disconnects them. Refresh reuses the tab-change path and
        // reloads around the player's own rank.
        m_rbTop.scriptWithMethodToInvoke = this; m_rbTop.methodToInvoke = "onTabChange";
        m_rbFriends.scriptWithMethodToInvoke = this; m_rbFriends.methodToInvoke = "onTabChange";
        m_btnRefresh.scriptWithMethodToInvoke = this; m_btnRefresh.methodToInvoke = "onTabChange";

        m_goLoading.SetActive(false);

        // Sorting by world y descending makes array order match screen order whatever the
        // hierarchy order is.
        m_leaderBoard = gameObject.GetComponentsInChildren<UIRankingItem>().OrderByDescending(ri => ri.transform.position.y).ToArray();
        ResetRankingItems();
    }

    private void Start()
    {
        // Only the loading scene loads the panel by itself; in other scenes nothing is fetched
        // until Init is called.
        if (Application.loadedLevelName == "LoadingScene")
        {
            Init();
        }
    }

    #endregion
    #region PUBLIC

    public void Init()
    {
        m_bTopActive = true;
        m_rbTop.Value = m_bTopActive;
        m_rbFriends.Value = !m_bTopActive;
        // Forgetting the old total makes the next page request fall back to 100 or to the friend
        // count until a reply supplies the real number.
        m_iHighscoreCount = -1;
        m_iChallengedPlayerID = 0;

        onTabChange();

        // Paired with the removal in OnDisable, so friend-list updates redraw the friends tab only
        // while the panel is enabled.
        SocialRequests.FriendsUpdated += onFriendsUpdated;       

        m_friendTimes = new List<HighscoreEntry>();
    }

    #endregion
    #region PROTECTED

    private void ResetRankingItems()
    {
        if (m_leaderBoard == null)
        {
            return;
        }

        foreach (UIRankingItem ranking in m_leaderBoard)
        {
            ranking.Reset();

            if (ranking != null && ranking.gameObject != null)
            {
                ranking.gameObject.SetActive(false);
            }
        }

        setupNavigation(0);
    }

    private void OnDisable()
    {
        // While a scene load is in progress the rows are left as they are; the event subscription
        // is removed either way.
        if (!LoadingScreen.Loading)
        {
            ResetRankingItems();
        }

        SocialRequests.FriendsUpdated -= onFriendsUpdated;
    }

    private void setupNavigation(int numItems)
    {
        // Paging appears only when there is more than one page and never in the loading scene: a
        // count of 10 hides the buttons, 11 shows them.
        if (numItems <= 10 || Application.loadedLevelName == "LoadingScene")
        {
            m_btnTop.gameObject.SetActive(false);
            m_btnUp.gameObject.SetActive(false);
            m_btnMe.gameObject.SetActive(false);
            m_btnDown.gameObject.SetActive(false);
            m_btnBottom.gameObject.SetActive(false);
        }
        else
        {
            m_btnTop.gameObject.SetActive(true);
            m_btnUp.gameObject.SetActive(true);
            m_btnMe.gameObject.SetActive(true);
            m_btnDown.gameObject.SetActive(true);
            m_btnBottom.gameObject.SetActive(true);
            m_btnTop.scriptWithMethodToInvoke = this;
            m_btnUp.scriptWithMethodToInvoke = this;
            m_btnMe.scriptWithMethodToInvoke = this;
            m_btnDown.scriptWithMethodToInvoke = this;
            m_btnBottom.scriptWithMethodToInvoke = this;
            m_btnTop.methodToInvoke = "onButtonTop";
            m_btnUp.methodToInvoke = "onButtonUp";
            m_btnMe.methodToInvoke = "onButtonMe";
            m_btnDown.methodToInvoke = "onButtonDown";
            m_btnBottom.methodToInvoke = "onButtonBottom";
        }
    }

    private void onButtonTop()
    {
        GetHighscores(m_bTopActive, 0);
    }

    private void onButtonUp()
    {
        // Steps ten entries back; a negative start is clamped to 0 in GetHighscores.
        GetHighscores(m_bTopActive, m_iCurPos - 10);
    }

    private void onButtonMe()
    {
        // Official levels are identified on the server by name, others by numeric id;
        // GetHighscores and the popup repeat the same rule.
        string strLevelIdentification = LevelDataManager.OfficialSelected ? LevelDataManager.SelectedLevelData.Name : LevelDataManager.SelectedLevelData.Id.ToString();

        if (m_bTopActive)
        {
            // Both requests reply through myRankingReceived, which then loads the page around the
            // player.
            MapRequests.GetOwnRanking(strLevelIdentification, myRankingReceived, LevelDataManager.OfficialSelected);
        }
        else
        {
            MapRequests.GetOwnFriendsRanking(strLevelIdentification, SocialRequests.FriendAndSelfFilter, myRankingReceived, LevelDataManager.OfficialSelected);
        }
    }

    private void onButtonDown()
    {
        GetHighscores(m_bTopActive, m_iCurPos + 10);
    }

    private void onButtonBottom()
    {
        // On the in-game friends tab the total is the number of followed friends. Example: with
        // 250 entries the last page starts at 240 and shows ranks 241 to 250.
        if (!showFriends())
        {
            m_iHighscoreCount = m_iHighscoreCount != -1 ? m_iHighscoreCount : 100;
        }
        else
        {
            m_iHighscoreCount = SocialRequests.Friends.Where(fi => fi.Following).Count();
        }

        GetHighscores(m_bTopActive, m_iHighscoreCount - 10);
    }

    private void onTabChange()
    {
        // Reads the radio button instead of toggling, so Refresh keeps the current tab.
        m_bTopActive = m_rbTop.Value;
        m_goLoading.SetActive(true);
        ResetRankingItems();
        onButtonMe();
    }

    private void onFriendsUpdated()
    {
        if (!m_bTopActive)
        {
            GetHighscores(m_bTopActive, m_iCurPos);
        }
    }

    private void myRankingReceived(string ranking)
    {
        // The reply is expected as "rank-count": "42-250" means rank 42 of 250 entries.
        string[] arrRank = ranking.Split(new char[] { '-' });

        // Any other shape, such as an empty reply, drops the known total and shows the first page.
        if (arrRank.Length != 2)
        {
            m_iHighscoreCount = -1;
            GetHighscores(m_bTopActive, 0);
            return;
        }

        int iRank;
        int iCount;

        if (int.TryParse(arrRank[0], out iRank) && int.TryParse(arrRank[1], out iCount) && iRank > 0 && iCount > 0)
        {
            // Reported when the player places in the top ten on a level whose author name and
            // author id both differ from the player's.
            if (LevelDataManager.SelectedLevelData.AuthorName != IdentityHandler.PlayerName && LevelDataManager.SelectedLevelData.Author != IdentityHandler.PlayerId && iRank <= 10)
            {
                Progression.ReportAchievementProgress("ACHIEVEMENT_ID18", 100, null);
            }

            m_iHighscoreCount = iCount;
            // Starts the page five above the player. Rank 42 gives start 37, shown as ranks 38 to
            // 47 with the player in the fifth row. Rank 3 gives -2, which GetHighscores clamps to
            // 0.
            GetHighscores(m_bTopActive, iRank - 5);
        }
        else
        {
            m_iHighscoreCount = -1;
            GetHighscores(m_bTopActive, 0);
        }
    }

    private void FriendRankingsReceived(string json)
    {
        List<object> raw = MiniJSON.Json.Deserialize(json) as List<object>;

        if (raw != null)
        {
            // Friends' times come back as one full list, sorted ascending so the fastest ranks
            // first; a time that is not numeric sorts last.
            m_friendTimes = GetHighscoreListFromParsedResponse(raw).OrderBy(fr => { double t; return Double.TryParse(fr.Time, NumberStyles.Float, CultureInfo.InvariantCulture, out t) ? t : Double.MaxValue; }).ToList();
        }

        // The list is stored even if the top tab became active meanwhile, but it is drawn only
        // while the friends tab is showing.
        if (!m_bTopActive)
        {
            GetFriendsLeaderboard(m_iCurPos);
        }
    }

    private void GetFriendsLeaderboard(int pos)
    {
        m_goLoading.SetActive(false);

        for (int i = 0; i < m_leaderBoard.Length; i++)
        {
            // Example: with pos 10, row 0 shows entry 10 ranked 11.
            int iCurPos = i + pos;

            if (iCurPos < m_friendTimes.Count)
            {
                if (m_leaderBoard.Length > i)
                {
                    m_leaderBoard[i].Id = m_friendTimes[iCurPos].Player;
                    m_leaderBoard[i].Time = m_friendTimes[iCurPos].Time;
                    m_leaderBoard[i].Name = m_friendTimes[iCurPos].Name;
                    m_leaderBoard[i].Rank = (iCurPos + 1).ToString();
                    m_leaderBoard[i].gameObject.SetActive(true);
                    m_leaderBoard[i].Pressed = RankingItemSelected;

                    if (m_leaderBoard[i].Id == IdentityHandler.PlayerId)
                    {
                        m_leaderBoard[i].Color = Colors.LimeGreen;
                    }
                    else if (m_leaderBoard[i].Id == m_iChallengedPlayerID)
                    {
                        m_leaderBoard[i].Color = Colors.SmoothRed;
                    }
                    else
                    {
                        m_leaderBoard[i].Color = Color.white;
                    }
                }
            }
            else if (showFriends())
            {
                // When the timed friends run out, followed friends without a time fill the
                // remaining rows in name order, with no rank or time. iCurPos minus the timed
                // count indexes that list: with 3 timed friends, position 4 takes the second
                // untimed friend. The first missing friend ends the loop, and later rows stay
                // hidden from the earlier reset.
                FriendItem fi = GetFriendNotInLeaderboard(m_friendTimes, iCurPos - m_friendTimes.Count);

                if (fi != null)
                {
                    m_leaderBoard[i].gameObject.SetActive(true);
                    m_leaderBoard[i].Id = fi.Id;
                    m_leaderBoard[i].Name = fi.Name;
                    m_leaderBoard[i].Time = string.Empty;
                    m_leaderBoard[i].Rank = string.Empty;
                    m_leaderBoard[i].Pressed = RankingItemSelected;

                    if (fi.Id == m_iChallengedPlayerID)
                    {
                        m_leaderBoard[i].Color = Colors.SmoothRed;
                    }
                    else
                    {
                        m_leaderBoard[i].Color = Color.white;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        // Uses the total set in GetHighscores: the number of followed friends in-game, otherwise
        // the fallback.
        setupNavigation(m_iHighscoreCount);
    }

    private void GetHighscores(bool top, int pos)
    {
        if (LevelDataManager.SelectedLevelData != null)
        {
            string strLevelIdentification = LevelDataManager.OfficialSelected ? LevelDataManager.SelectedLevelData.Name : LevelDataManager.SelectedLevelData.Id.ToString();

            // Rows are cleared and the loading indicator is shown before each request, so stale
            // rows never sit beside it.
            ResetRankingItems();
            m_goLoading.SetActive(true);

            if (!showFriends())
            {
                m_iHighscoreCount = m_iHighscoreCount != -1 ? m_iHighscoreCount : 100;
            }
            else
            {
                m_iHighscoreCount = SocialRequests.Friends.Where(fi => fi.Following).Count();
            }

            // Keeps the page inside the known total: with 100 entries, a start of 95 becomes 90.
            // When the total is under ten the upper bound is negative, Mathf.Clamp returns it, and
            // the next check resets it to 0.
            pos = Mathf.Clamp(pos, 0, m_iHighscoreCount - 10);

            if (pos < 0)
            {
                pos = 0;
            }

            if (top)
            {
                // Global pages are fetched ten at a time from pos. The friends request ignores pos
                // and returns the whole list, which GetFriendsLeaderboard pages using m_iCurPos.
                MapRequests.GetBestTimes(strLevelIdentification, pos, 10, HighscoresReceived, LevelDataManager.OfficialSelected);
            }
            else
            {
                MapRequests.GetBestTimesFriends(strLevelIdentification, SocialRequests.FriendAndSelfFilter, FriendRankingsReceived, LevelDataManager.OfficialSelected);
            }

            // Stored for the reply handlers, which number and page the rows from it.
            m_iCurPos = pos;
        }
    }

    private void HighscoresReceived(string json)
    {
        List<object> raw = MiniJSON.Json.Deserialize(json) as List<object>;
        m_goLoading.SetActive(false);

        if (raw != null)
        {
            // The first array element is the total entry count. A value that fails to parse sets
            // the count to 0, which hides navigation. The element is removed so only records
            // remain.
            Int32.TryParse(raw[0].ToString(), out m_iHighscoreCount);
            raw.RemoveAt(0);
            List<HighscoreEntry> top = GetHighscoreListFromParsedResponse(raw);

            for (int i = 0; i < m_leaderBoard.Length; i++)
            {
                if (i < top.Count)
                {
                    if (m_leaderBoard.Length > i)
                    {
                        m_leaderBoard[i].gameObject.SetActive(true);
                        m_leaderBoard[i].Id = top[i].Player;
                        m_leaderBoard[i].Time = top[i].Time;
                        m_leaderBoard[i].Name = top[i].Name;
                        // Ranks continue from the page start: start 37 puts rank 38 in the first
                        // row.
                        m_leaderBoard[i].Rank = (m_iCurPos + i + 1).ToString();
                        m_leaderBoard[i].Pressed = RankingItemSelected;

                        if (m_leaderBoard[i].Id == IdentityHandler.PlayerId)
                        {
                            m_leaderBoard[i].Color = Colors.LimeGreen;
                        }
                        else if (m_leaderBoard[i].Id == m_iChallengedPlayerID)
                        {
                            m_leaderBoard[i].Color = Colors.SmoothRed;
                        }
                        else
                        {
                            m_leaderBoard[i].Color = Color.white;
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            setupNavigation(m_iHighscoreCount);
        }
    }

    private List<HighscoreEntry> GetHighscoreListFromParsedResponse(List<object> raw)
    {
        List<HighscoreEntry> entries = raw.Select(he =>
        {
            try
            {
                Dictionary<string, object> record = he as Dictionary<string, object>;

                // A record is kept only if it is a dictionary with all three keys and a
                // numeric-string Player. A non-string Player becomes null here, Parse throws, and
                // the record is dropped.
                int iPlayer = Int32.Parse(record["Player"] as string);
                // A TrackTime that is not a string becomes null, and the row shows it as the
                // unknown-time placeholder.
                string strTime = record["TrackTime"] as string;
                string strName = record["PlayerName"] as string;
                return new HighscoreEntry { Player = iPlayer, Time = strTime, Name = strName };
            }
            catch { }

            return null;
        }).ToList();

        // Dropped records shrink the list, so later rows move up instead of leaving gaps.
        entries.RemoveAll(he => he == null);
        return entries;
    }

    private bool showFriends()
    {
        // Untimed friends and the friend-based total apply only on the friends tab in the InGame
        // scene.
        return ((!m_bTopActive) && Application.loadedLevelName == "InGame");
    }

    private FriendItem GetFriendNotInLeaderboard(List<HighscoreEntry> leaderboard, int pos)
    {
        // Skip(pos) indexes the name-sorted list of followed friends who have no entry; past its
        // end FirstOrDefault returns null.
        return SocialRequests.Friends.Where(fi => fi.Following && !leaderboard.Any(ur => ur.Player == fi.Id)).OrderBy(fi => fi.Name).Skip(pos).FirstOrDefault();
    }

    private void RankingItemSelected(UIRankingItem ri)
    {
        m_highscorePopup.ShowPopup(ri, onPlayerChallenged);
    }

    private void onPlayerChallenged(UIRankingItem ri)
    {
        // A challenge made from the main menu continues by loading the InGame scene; in other
        // scenes the panel stays.
        if (Application.loadedLevelName == "MainMenu")
        {
            LoadingScreen.Load("InGame");
        }
    }

    #endregion
    #region PRIVATE / INTERNAL

    /// <summary>
    /// Time keeps the raw string from the reply; it is parsed for sorting and again for display.
    /// </summary>
    private class HighscoreEntry
    {
        public int Player;
        public string Time;
        public string Name;
    }

    #endregion
}
