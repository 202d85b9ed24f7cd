/*
 * Context menu for a pressed challenge row, placed below the row, offering challenge, ignore,
 * follow or unfollow, and cancel. Accepting resolves the challenged track locally or from the
 * server, selects it and requests the challenger's ghost; once non-empty ghost data arrives it is
 * decoded and the game scene loads. Ignoring sends a decline keyed like the ghost request, by
 * track name for official tracks and by ID otherwise. Each action ends by hiding the buttons
 * again.
 */
using System;
using UnityEngine;

public class UIChallengePopup : MonoBehaviour
{
    [SerializeField]
    private UIButton m_btnBackground;

    [SerializeField]
    private UIButton m_btnArrow;

    [SerializeField]
    private UIButton m_btnChallenge;

    [SerializeField]
    private UIButton m_btnIgnore;

    [SerializeField]
    private UIButton m_btnFollow;

    [SerializeField]
    private UIButton m_btnUnfollow;

    [SerializeField]
    private UIButton m_btnCancel;

    /// <summary>
    /// Row the popup was last opened for; every action reads its player and track from here, so
    /// ShowPopup must run first.
    /// </summary>
    private UIChallengeItem m_challengeItem;

    private void Start()
    {
        this.addEvents();
        // Starts hidden; closePopup is also wired to the background and cancel buttons.
        this.closePopup();
    }

    public void ShowPopup(UIChallengeItem item)
    {
        this.m_challengeItem = item;
        this.showOther();
    }

    private void showOther()
    {
        this.positionPopup();
        this.m_btnArrow.gameObject.SetActive(true);
        this.m_btnBackground.gameObject.SetActive(true);
        this.m_btnChallenge.gameObject.SetActive(true);
        this.m_btnIgnore.gameObject.SetActive(true);
        // Only one of follow and unfollow is shown, picked from the current follow state of the
        // row's player.
        bool following = SocialRequests.Following(this.m_challengeItem.ID);
        this.m_btnFollow.gameObject.SetActive(!following);
        this.m_btnUnfollow.gameObject.SetActive(following);
        this.m_btnCancel.gameObject.SetActive(true);
    }

    private void positionPopup()
    {
        // Offsets the row's position by -70 on y and -10 on z and moves the background button's
        // parent there.
        Vector3 position = this.m_challengeItem.transform.position;
        position.y -= 70f;
        position.z -= 10f;
        this.m_btnBackground.transform.parent.position = position;
    }

    private void addEvents()
    {
        // UIButton calls these by string name, so each string must match a method of this class
        // exactly.
        this.m_btnBackground.scriptWithMethodToInvoke = this;
        this.m_btnBackground.methodToInvoke = "closePopup";
        this.m_btnChallenge.scriptWithMethodToInvoke = this;
        this.m_btnChallenge.methodToInvoke = "challengePlayer";
        this.m_btnIgnore.scriptWithMethodToInvoke = this;
        this.m_btnIgnore.methodToInvoke = "ignoreChallenge";
        this.m_btnFollow.scriptWithMethodToInvoke = this;
        this.m_btnFollow.methodToInvoke = "followPlayer";
        this.m_btnUnfollow.scriptWithMethodToInvoke = this;
        this.m_btnUnfollow.methodToInvoke = "unfollowPlayer";
        this.m_btnCancel.scriptWithMethodToInvoke = this;
        this.m_btnCancel.methodToInvoke = "closePopup";
    }

    private void closePopup()
    {
        this.m_btnArrow.gameObject.SetActive(false);
        this.m_btnBackground.gameObject.SetActive(false);
        this.m_btnChallenge.gameObject.SetActive(false);
        this.m_btnIgnore.gameObject.SetActive(false);
        this.m_btnFollow.gameObject.SetActive(false);
        this.m_btnUnfollow.gameObject.SetActive(false);
        this.m_btnCancel.gameObject.SetActive(false);
    }

    private void challengePlayer()
    {
        Debug.Log(this.m_challengeItem.TrackID);
        Debug.Log(this.m_challengeItem.TrackName);
        // Official tracks are found by name in the official list; if none matches, nothing happens
        // and the popup stays open.
        if (this.m_challengeItem.OfficialTrack)
        {
            LevelData[] officialTracks = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL, false);
            for (int i = 0; i < officialTracks.Length; i++)
            {
                LevelData track = officialTracks[i];
                if (track.Name == this.m_challengeItem.TrackName)
                {
                    this.MapDataReceived(track);
                    break;
                }
            }
        }
        else
        {
            LevelData track = LevelDataManager.GetTrackOfAnyType(this.m_challengeItem.TrackID);
            if (track == null)
            {
                // The response handler repeats the local lookup after caching; if the track is
                // still missing, the challenge stops there.
                MapRequests.GetTrackData(this.m_challengeItem.TrackID.ToString(), this.MapResponseReceived);
            }
            else
            {
                this.MapDataReceived(track);
            }
        }
    }

    private void ignoreChallenge()
    {
        // Track key: the name for official tracks, the ID as a string for others, the same scheme
        // MapDataReceived uses.
        SocialRequests.DeclineChallenge(this.m_challengeItem.ID, (!this.m_challengeItem.OfficialTrack) ? this.m_challengeItem.TrackID.ToString() : this.m_challengeItem.TrackName, this.m_challengeItem.OfficialTrack);
        this.closePopup();
    }

    private void followPlayer()
    {
        SocialRequests.MakeFriend(this.m_challengeItem.ID);
        this.closePopup();
    }

    private void unfollowPlayer()
    {
        SocialRequests.Unfriend(this.m_challengeItem.ID);
        this.closePopup();
    }

    private void MapResponseReceived(string json)
    {
        MapRequests.CacheTracksFromResponse(json);
        LevelData track = LevelDataManager.GetTrackOfAnyType(this.m_challengeItem.TrackID);
        if (track != null)
        {
            this.MapDataReceived(track);
        }
    }

    private void MapDataReceived(LevelData track)
    {
        // GhostDataReceived reads this selection back later, so whatever is selected when the
        // ghost arrives is the track that loads.
        LevelDataManager.SelectedLevelData = track;
        Debug.Log("Chall: " + track.Name + "; " + LevelDataManager.OfficialSelected);
        // Sends the name when LevelDataManager reports an official selection, otherwise the
        // numeric ID.
        string challengeTrack = (!LevelDataManager.OfficialSelected) ? LevelDataManager.SelectedLevelData.Id.ToString() : LevelDataManager.SelectedLevelData.Name;
        SocialRequests.GetChallengeGhost(this.m_challengeItem.ID, challengeTrack, LevelDataManager.OfficialSelected, this.GhostDataReceived);
        // Closes at once; the ghost arrives later through GhostDataReceived.
        this.closePopup();
    }

    private void GhostDataReceived(string strGhost)
    {
        // Without ghost data no game starts and no message is shown; the popup is already closed.
        if (string.IsNullOrEmpty(strGhost))
        {
            return;
        }
        // The ghost arrives as Base64 text and is stored as bytes for GhostController before the
        // InGame scene loads the selected track's file.
        GhostController.ChallengeGhost = Convert.FromBase64String(strGhost);
        Level.LevelToLoadPath = LevelDataManager.SelectedLevelData.FilePath;
        LoadingScreen.Load("InGame");
    }
}
