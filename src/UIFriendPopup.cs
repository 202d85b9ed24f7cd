/*
 * Context menu for a friends-list row, placed left of the row, offering follow or unfollow, block
 * (only for players who follow you) and cancel. Each action subscribes updateList to
 * SocialRequests.FriendsUpdated before sending its request; updateList removes itself on the first
 * event and rebuilds UIFriendList's current tab, so one action gives one refresh.
 */
using System;
using UnityEngine;

public class UIFriendPopup : MonoBehaviour
{
    [SerializeField]
    private UIButton m_btnBackground;

    [SerializeField]
    private UIButton m_btnArrow;

    [SerializeField]
    private UIButton m_btnFollow;

    [SerializeField]
    private UIButton m_btnUnfollow;

    [SerializeField]
    private UIButton m_btnBlock;

    [SerializeField]
    private UIButton m_btnCancel;

    private UIFriendItem m_friendItem;

    private UIFriendList m_friendList;

    private void Start()
    {
        this.addEvents();
        this.closePopup();
    }

    public void ShowPopup(UIFriendItem item)
    {
        this.m_friendItem = item;
        // Looked up on each open; updateList relies on it being set.
        this.m_friendList = (UIFriendList)UnityEngine.Object.FindObjectOfType(typeof(UIFriendList));
        this.showOther();
    }

    private void showOther()
    {
        this.positionPopup();
        this.m_btnArrow.gameObject.SetActive(true);
        this.m_btnBackground.gameObject.SetActive(true);
        // Block is offered only for players who follow the local player.
        this.m_btnBlock.gameObject.SetActive(SocialRequests.FollowedBy(this.m_friendItem.ID));
        bool following = SocialRequests.Following(this.m_friendItem.ID);
        this.m_btnFollow.gameObject.SetActive(!following);
        this.m_btnUnfollow.gameObject.SetActive(following);
        this.m_btnCancel.gameObject.SetActive(true);
    }

    private void positionPopup()
    {
        Vector3 position = this.m_friendItem.transform.position;
        // Offset by -150 on x and -10 on z from the row.
        position.x -= 150f;
        position.z -= 10f;
        this.m_btnBackground.transform.parent.position = position;
    }

    private void OnDestroy()
    {
        // Removes a subscription left by an action whose update had not arrived before
        // destruction.
        SocialRequests.FriendsUpdated -= this.updateList;
    }

    private void addEvents()
    {
        this.m_btnBackground.scriptWithMethodToInvoke = this;
        this.m_btnBackground.methodToInvoke = "closePopup";
        this.m_btnBlock.scriptWithMethodToInvoke = this;
        this.m_btnBlock.methodToInvoke = "blockPlayer";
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
        this.m_btnBlock.gameObject.SetActive(false);
        this.m_btnFollow.gameObject.SetActive(false);
        this.m_btnUnfollow.gameObject.SetActive(false);
        this.m_btnCancel.gameObject.SetActive(false);
    }

    private void blockPlayer()
    {
        // Subscribed before the request so an update raised during the call is not missed.
        SocialRequests.FriendsUpdated += this.updateList;
        SocialRequests.BlockPlayer(this.m_friendItem.ID);
        this.closePopup();
    }

    private void followPlayer()
    {
        SocialRequests.FriendsUpdated += this.updateList;
        SocialRequests.MakeFriend(this.m_friendItem.ID);
        this.closePopup();
    }

    private void unfollowPlayer()
    {
        SocialRequests.FriendsUpdated += this.updateList;
        SocialRequests.Unfriend(this.m_friendItem.ID);
        this.closePopup();
    }

    private void updateList()
    {
        // Unsubscribes first so later, unrelated friend updates do not refresh the list.
        SocialRequests.FriendsUpdated -= this.updateList;
        this.m_friendList.UpdateCurrent();
    }
}
