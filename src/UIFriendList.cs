/*
 * Friends panel with three modes: players you follow, players following you, and a name search.
 * Both tabs rebuild the scroll list from SocialRequests.Friends, keeping only entries with the
 * matching flag; m_bFollowing records which tab was built last so UpdateCurrent can rebuild it
 * after a follow, unfollow or block. Search sends the typed text to the server and fills the list
 * from the returned JSON records.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class UIFriendList : MonoBehaviour
{
    [SerializeField]
    private UIScrollList m_uiFriendList;

    [SerializeField]
    private UIFriendItem m_uiFriendItem;

    [SerializeField]
    private UIRadioBtn m_btnFollowing;

    [SerializeField]
    private UIRadioBtn m_btnFollowers;

    [SerializeField]
    private UIButton m_btnSearch;

    [SerializeField]
    private UIFriendSearchbox m_friendSearch;

    [SerializeField]
    private GameObject m_goFriendsExclamation;

    private bool m_bFollowing;

    /// <summary>
    /// Each enable resets to the following tab, hides the search box and exclamation marker, and
    /// rewires the buttons.
    /// </summary>
    private void OnEnable()
    {
        this.m_btnFollowing.Value = true;
        this.m_btnFollowers.Value = false;
        this.m_btnFollowing.scriptWithMethodToInvoke = this;
        this.m_btnFollowing.methodToInvoke = "onButtonFollowing";
        this.m_btnFollowers.scriptWithMethodToInvoke = this;
        this.m_btnFollowers.methodToInvoke = "onButtonFollowers";
        this.m_btnSearch.scriptWithMethodToInvoke = this;
        this.m_btnSearch.methodToInvoke = "onButtonSearch";
        this.m_friendSearch.Enable(false);
        this.m_goFriendsExclamation.SetActive(false);
        this.onButtonFollowing();
    }

    /// <summary>
    /// Called by UIFriendPopup once SocialRequests reports a friends update.
    /// </summary>
    public void UpdateCurrent()
    {
        this.m_goFriendsExclamation.SetActive(false);
        this.m_friendSearch.Enable(false);
        if (this.m_bFollowing)
        {
            this.onButtonFollowing();
        }
        else
        {
            this.onButtonFollowers();
        }
    }

    public void SearchAndUpdate(string text)
    {
        SocialRequests.SearchForPlayers(text, this.onReceivedSearch, this.onSearchError);
    }

    private void onButtonFollowing()
    {
        this.m_bFollowing = true;
        this.m_friendSearch.Enable(false);
        this.m_uiFriendList.ClearList(true);
        foreach (FriendItem friend in SocialRequests.Friends)
        {
            // Each row receives both flags, so followed players who follow back also show the
            // follower icon.
            if (friend.Following)
            {
                GameObject row = UnityEngine.Object.Instantiate(this.m_uiFriendItem.gameObject) as GameObject;
                this.m_uiFriendList.AddItem(row);
                row.GetComponent<UIFriendItem>().Setup(friend.Id, friend.Name, friend.Following, friend.Followed);
            }
        }
    }

    private void onButtonFollowers()
    {
        // Asks for fresh social data, but the rows below come from the Friends data held at this
        // moment.
        SocialRequests.CheckForSocialUpdates();
        this.m_bFollowing = false;
        this.m_friendSearch.Enable(false);
        this.m_uiFriendList.ClearList(true);
        foreach (FriendItem friend in SocialRequests.Friends)
        {
            if (friend.Followed)
            {
                GameObject row = UnityEngine.Object.Instantiate(this.m_uiFriendItem.gameObject) as GameObject;
                this.m_uiFriendList.AddItem(row);
                row.GetComponent<UIFriendItem>().Setup(friend.Id, friend.Name, friend.Following, friend.Followed);
            }
        }
    }

    private void onButtonSearch()
    {
        this.m_uiFriendList.ClearList(true);
        // Empties the list while the search box is open; onReceivedSearch fills it with the
        // results.
        this.m_friendSearch.Enable(true);
    }

    private void onReceivedSearch(string json)
    {
        // Expects a JSON array of objects with PlayerId as a string and PlayerName; a response
        // that is not an array gives an empty list.
        List<object> records = Json.Deserialize(json) as List<object>;
        List<FriendItem> players = new List<FriendItem>();
        if (records != null)
        {
            for (int i = 0; i < records.Count; i++)
            {
                // A record that is not an object, lacks a key or has a non-numeric PlayerId is
                // skipped by the empty catch, so one bad record does not drop the others.
                try
                {
                    Dictionary<string, object> record = records[i] as Dictionary<string, object>;
                    int id = int.Parse(record["PlayerId"] as string);
                    string name = record["PlayerName"] as string;
                    // Follow flags come from local social data, not from the search response.
                    bool following = SocialRequests.Following(id);
                    bool followed = SocialRequests.FollowedBy(id);
                    FriendItem item = new FriendItem
                    {
                        Id = id,
                        Name = name,
                        Following = following,
                        Followed = followed
                    };
                    players.Add(item);
                }
                catch
                {
                }
            }
        }
        // Cleared even when no player was parsed, so an empty result shows an empty list.
        this.m_friendSearch.Enable(false);
        this.m_uiFriendList.ClearList(true);
        foreach (FriendItem friend in players)
        {
            GameObject row = UnityEngine.Object.Instantiate(this.m_uiFriendItem.gameObject) as GameObject;
            this.m_uiFriendList.AddItem(row);
            row.GetComponent<UIFriendItem>().Setup(friend.Id, friend.Name, friend.Following, friend.Followed);
        }
    }

    /// <summary>
    /// A failed search leaves the list empty as onButtonSearch left it, and UIFriendSearchbox has
    /// already hidden the box.
    /// </summary>
    private void onSearchError(string json)
    {
    }
}
