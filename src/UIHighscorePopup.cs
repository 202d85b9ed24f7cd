/*
 * Shows a small action popup beside a clicked leaderboard row. ShowPopup stores the row and a
 * callback. The player's own row gets only Cancel, and only in the main menu; anyone else's row
 * gets Challenge plus Follow or Unfollow. In the main menu, Challenge downloads that player's
 * ghost and starts the level against it. In-game, it sends a challenge with the player's last run,
 * and a successful reply shows a message and invokes the stored callback.
 */
using System;
using UnityEngine;

public class UIHighscorePopup : MonoBehaviour
{
	#region MEMBERS

	[SerializeField]
	private UIButton m_btnBackground;
	[SerializeField]
	private UIButton m_btnArrow;
	[SerializeField]
	private UIButton m_btnChallenge;
    [SerializeField]
    private UIButton m_btnFollow;
    [SerializeField]
    private UIButton m_btnUnfollow;
	[SerializeField]
	private UIButton m_btnCancel;

    private UIRankingItem m_rankingItem;
    /// <summary>
    /// Replaced on each ShowPopup, so a challenge reply calls back to the most recent caller.
    /// </summary>
    private Action<UIRankingItem> PlayerChallenged;

	#endregion
	#region UNITY

    private void Start()
    {
		// Buttons are wired by method name, so renaming closePopup or the other handlers
		// disconnects them. Closing right away keeps the popup hidden until ShowPopup.
		addEvents();
        closePopup();
    }

	#endregion
	#region PUBLIC

    public void ShowPopup(UIRankingItem ri, Action<UIRankingItem> playerChallengedDelegate)
	{
        PlayerChallenged = playerChallengedDelegate;
        m_rankingItem = ri;

        if (m_rankingItem.Id == IdentityHandler.PlayerId)
        {
            showOwn();
        }
        else
        {
            showOther();
        }
    }

    private void showOwn()
    {
        // Outside the main menu, clicking one's own row shows nothing.
        if (Application.loadedLevelName == "MainMenu")
        {
            positionPopup();
            m_btnArrow.gameObject.SetActive(true);
            m_btnBackground.gameObject.SetActive(true);            
            m_btnChallenge.gameObject.SetActive(false);
            m_btnFollow.gameObject.SetActive(false);
            m_btnUnfollow.gameObject.SetActive(false);
            m_btnCancel.gameObject.SetActive(true);
        }
    }

    private void showOther()
    {
        positionPopup();
        m_btnArrow.gameObject.SetActive(true);
        m_btnBackground.gameObject.SetActive(true);
        m_btnChallenge.gameObject.SetActive(true);
        // Exactly one of Follow and Unfollow is shown, chosen by the current follow state.
        bool bIsFollowing = SocialRequests.Following(m_rankingItem.Id);
        m_btnFollow.gameObject.SetActive(!bIsFollowing);
        m_btnUnfollow.gameObject.SetActive(bIsFollowing);
        m_btnCancel.gameObject.SetActive(true);
    }

    private void positionPopup()
    {
        // The popup root, which is the background button's parent, is placed at a fixed offset
        // from the clicked row's world position.
        Vector3 vNewPos = m_rankingItem.transform.position;
        vNewPos.x -= 370;
        vNewPos.y -= 22;
        vNewPos.z -= 10;
        m_btnBackground.transform.parent.position = vNewPos;
    }

	#endregion
	#region PROTECTED

	private void addEvents()
	{
		m_btnBackground.scriptWithMethodToInvoke = this; m_btnBackground.methodToInvoke = "closePopup";
        m_btnChallenge.scriptWithMethodToInvoke = this; m_btnChallenge.methodToInvoke = "challengePlayer";
        m_btnFollow.scriptWithMethodToInvoke = this; m_btnFollow.methodToInvoke = "followPlayer";
        m_btnUnfollow.scriptWithMethodToInvoke = this; m_btnUnfollow.methodToInvoke = "unfollowPlayer";
        m_btnCancel.scriptWithMethodToInvoke = this; m_btnCancel.methodToInvoke = "closePopup";
	}
	
	private void closePopup()
	{
		m_btnArrow.gameObject.SetActive(false);
		m_btnBackground.gameObject.SetActive(false);
		m_btnChallenge.gameObject.SetActive(false);		
        m_btnFollow.gameObject.SetActive(false);
        m_btnUnfollow.gameObject.SetActive(false);
		m_btnCancel.gameObject.SetActive(false);
	}

    private void challengePlayer()
    {
        if (Application.loadedLevelName == "MainMenu" && !SameGhostSaved((uint)m_rankingItem.Id))
        {
            string strLevelIdentification = LevelDataManager.OfficialSelected ?
                LevelDataManager.SelectedLevelData.Name :
                LevelDataManager.SelectedLevelData.Id.ToString();

            // GhostDataReceived starts the level once the ghost arrives.
            MapRequests.GetGhost(strLevelIdentification, m_rankingItem.Id, GhostDataReceived, LevelDataManager.OfficialSelected);
        }
        else if (Application.loadedLevelName == "InGame")
        {
            string strLevelIdentification = LevelDataManager.OfficialSelected ?
                LevelDataManager.SelectedLevelData.Name :
                LevelDataManager.SelectedLevelData.Id.ToString();

            // Without ghost data from a finished run, no challenge is sent.
            if (GhostController.LastGhostData != null)
            {
                SocialRequests.IssueChallenge(m_rankingItem.Id, strLevelIdentification, LevelDataManager.SelectedLevelData.Hash, LevelDataManager.OfficialSelected, GhostController.LastTime, Tools.GetHashedBase64(GhostController.LastGhostData), ChallengeIssued);
            }
        }

        // The popup closes at once; the challenge reply is handled later in ChallengeIssued.
        closePopup();
    }

    private void followPlayer()
    {
        // Stops players from following themselves.
        if (m_rankingItem.Id != IdentityHandler.PlayerId)
        {
            SocialRequests.MakeFriend(m_rankingItem.Id);
        }

        closePopup();
    }

    private void unfollowPlayer()
    {
        SocialRequests.Unfriend(m_rankingItem.Id);
        closePopup();
    }

    private bool SameGhostSaved(uint id)
    {
        return false;
    }

    private void GhostDataReceived(string strGhost)
    {
        // Convert.FromBase64String throws FormatException on malformed input, and then no scene is
        // loaded.
        GhostController.ChallengeGhost = System.Convert.FromBase64String(strGhost);
        Level.LevelToLoadPath = LevelDataManager.SelectedLevelData.FilePath;
        LoadingScreen.Load("InGame");
    }

    private void ChallengeIssued(string resp)
    {
        // An empty reply or one starting with "ERROR" counts as a failure and is passed on with
        // its code.
        if (string.IsNullOrEmpty(resp) || resp.StartsWith("ERROR"))
        {
            ChallengeFailed(resp);
        }
        else
        {
            ((UIMessageDisplay)FindObjectOfType(typeof(UIMessageDisplay))).Show(m_rankingItem.Name);

            // On success the challenged player's name has been shown; the stored callback then
            // notifies the caller.
            if (PlayerChallenged != null)
            {
                PlayerChallenged(m_rankingItem);
            }
        }
    }

    private void ChallengeFailed(string error)
    {
        switch (error)
        {
            case "ERROR_ALREADY_CHALLENGED":
                break;

            case "ERROR_TRACK_CORRUPT":
            case "ERROR_TIME_CORRUPT":
                break;
        }
    }

	#endregion
	#region PRIVATE / INTERNAL

	#endregion
}
