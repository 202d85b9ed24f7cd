/*
 * Polls SocialRequests.CheckForSocialUpdates from Awake onward every Config.SOCIAL_UPDATE_TIME
 * seconds and shows the child "03b_Exclamation" marker when NewFriends is raised; nothing here
 * hides it again after Awake.
 */
using System;
using UnityEngine;

public class UISocialBtnHideMain : MonoBehaviour
{
    private UIBtnChangePanel m_btnThis;

    private GameObject m_goExclamation;

    private void Awake()
    {
        this.m_btnThis = base.GetComponent<UIBtnChangePanel>();
        this.m_goExclamation = base.transform.FindChild("03b_Exclamation").gameObject;
        this.m_goExclamation.SetActive(false);
        SocialRequests.NewFriends += this.onSocialUpdate;
        base.InvokeRepeating("checkForUpdates", 0f, Config.SOCIAL_UPDATE_TIME);
    }

    private void OnDestroy()
    {
        // The timer and the event subscription both end with this object.
        base.CancelInvoke("checkForUpdates");
        SocialRequests.NewFriends -= this.onSocialUpdate;
    }

    private void checkForUpdates()
    {
        SocialRequests.CheckForSocialUpdates();
    }

    private void onSocialUpdate()
    {
        this.m_goExclamation.SetActive(true);
    }
}
