/*
 * Row in the friends list showing a player's name with following and follower icons; pressing it
 * opens the scene's UIFriendPopup for this player.
 */
using System;
using UnityEngine;

public class UIFriendItem : MonoBehaviour
{
    [SerializeField]
    private UIButton m_btnThis;

    [SerializeField]
    private PackedSprite m_psFollowing;

    [SerializeField]
    private PackedSprite m_psFollower;

    private int m_iConnectedPlayerID;

    private UIFriendPopup m_uiFriendPopup;

    public int ID
    {
        get
        {
            return this.m_iConnectedPlayerID;
        }
    }

    private void Awake()
    {
        // Found in Awake, so the popup must already exist in the scene when rows are instantiated.
        this.m_uiFriendPopup = (UIFriendPopup)UnityEngine.Object.FindObjectOfType(typeof(UIFriendPopup));
    }

    public void Setup(int playerID, string playerName, bool following, bool follower)
    {
        this.m_iConnectedPlayerID = playerID;
        this.m_btnThis.Text = playerName;
        this.m_psFollower.gameObject.SetActive(follower);
        this.m_psFollowing.gameObject.SetActive(following);
        // The click reaches onItemHit through its string name.
        this.m_btnThis.scriptWithMethodToInvoke = this;
        this.m_btnThis.methodToInvoke = "onItemHit";
    }

    private void onItemHit()
    {
        this.m_uiFriendPopup.ShowPopup(this);
    }
}
