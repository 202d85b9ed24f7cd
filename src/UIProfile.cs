/*
 * Fills the profile panel on each enable: a block of localized statistics lines, plus the account
 * name, e-mail and a masked password when logged in, or "Offline" otherwise. One button serves as
 * both login and logout, with only its label key switched; pressing it logs out, loads the Login
 * scene and, once that has loaded, calls Login and opens the login window.
 */
using System;
using System.Text;
using UnityEngine;

public class UIProfile : MonoBehaviour
{
    [SerializeField]
    private SpriteText m_stStats;

    [SerializeField]
    private SpriteText m_stProfileName;

    [SerializeField]
    private SpriteText m_stMail;

    [SerializeField]
    private SpriteText m_stPW;

    [SerializeField]
    private UIButton m_btnChangeProfileInfo;

    [SerializeField]
    private UIButton m_btnLogout;

    private void OnEnable()
    {
        // Each line reads "label: value" and ends with the platform newline.
        StringBuilder stats = new StringBuilder();
        string newLine = Environment.NewLine;
        Localization.XML.Item localizationItem = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIME_OVERALL");
        stats.Append(localizationItem.Text + ": " + Tools.GetFormattedTimeInHours(Statistics.TimeOverall) + newLine);
        localizationItem = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIME_PLAYED");
        stats.Append(localizationItem.Text + ": " + Tools.GetFormattedTimeInHours(Statistics.TimePlayed) + newLine);
        localizationItem = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIME_EDITED");
        stats.Append(localizationItem.Text + ": " + Tools.GetFormattedTimeInHours(Statistics.TimeEdited) + newLine);
        localizationItem = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TRACKS_DRIVEN");
        stats.Append(localizationItem.Text + ": " + Statistics.TracksDriven + newLine);
        localizationItem = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIME_RESTARTED");
        stats.Append(localizationItem.Text + ": " + Statistics.TracksRestarted + newLine);
        localizationItem = Localization.GetLocalizationItem("MENU_PROFILE_STATS_CAR");
        // FavouriteCar holds '#'-separated parts shown as "first, second"; index 1 is read, so the
        // string needs at least one '#'.
        string[] carParts = Statistics.FavouriteCar.Split(new char[]
		{
			'#'
		});
        stats.Append(localizationItem.Text + ": " + carParts[0] + ", " + carParts[1] + newLine);
        localizationItem = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIMES_DIED");
        stats.Append(localizationItem.Text + ": " + Statistics.TimesDied + newLine);
        this.m_stStats.Text = stats.ToString();
        this.m_stMail.gameObject.SetActive(IdentityHandler.IsLoggedIn);
        this.m_stPW.gameObject.SetActive(IdentityHandler.IsLoggedIn);
        this.m_btnChangeProfileInfo.gameObject.SetActive(IdentityHandler.IsLoggedIn);
        this.m_stProfileName.Text = ((!IdentityHandler.IsLoggedIn) ? "Offline" : IdentityHandler.PlayerName);
        if (IdentityHandler.IsLoggedIn)
        {
            this.m_stMail.Text = Localization.GetLocalizationItem("GENERAL_REGISTER_TXT_MAIL").Text + ": " + IdentityHandler.Email;
            // The real password is never shown; the label is followed by a fixed mask.
            this.m_stPW.Text = Localization.GetLocalizationItem("GENERAL_LOGIN_TXT_PASSWORD").Text + ": ********";
        }
        // Only the label changes; onLogout runs either way, so an offline player also passes
        // through Logout before the login window.
        this.m_btnLogout.GetComponent<UILocalizationAutoSpriteControlBase>().ID = ((!IdentityHandler.IsLoggedIn) ? "GENERAL_LOGIN_BTN_LOGIN" : "MENU_PROFILE_BTN_LOGOUT");
        this.m_btnLogout.scriptWithMethodToInvoke = this;
        this.m_btnLogout.methodToInvoke = "onLogout";
    }

    private void onLogout()
    {
        IdentityHandler.Logout();
        LoadingScreen.ForceLoading = false;
        LoadingScreen.Load("Login", this.showLoginAfterLogout);
    }

    private void showLoginAfterLogout()
    {
        // Runs after the Login scene has loaded, as the callback given to LoadingScreen.Load.
        IdentityHandler.Login();
        UILogin.Instance.ShowLoginWindow();
    }

    private void Start()
    {
    }
}
