/*
 * Account update form for password and e-mail. Each enable clears the password fields and prefills
 * the e-mail with the current one. onUpdate checks the input in a fixed order, showing a message
 * and stopping at the first failure, then shows a loading panel and sends the update;
 * onAccountUpdate hides the panel and reports the result, returning to the profile panel only
 * after success.
 */
using System;
using UnityEngine;

public class UIProfileUpdateInfos : MonoBehaviour
{
    [SerializeField]
    private UITextField m_stCurrentPW;

    [SerializeField]
    private UITextField m_stNewPW;

    [SerializeField]
    private UITextField m_stNewPWTwice;

    [SerializeField]
    private UITextField m_stMail;

    [SerializeField]
    private UIButton m_btnBack;

    [SerializeField]
    private UIButton m_btnUpdate;

    [SerializeField]
    private UIPanelManager m_pmMain;

    [SerializeField]
    private UIPanelManager m_pmLoading;

    private void OnEnable()
    {
        this.m_stCurrentPW.Text = string.Empty;
        // Prefilled, so the current e-mail is sent unchanged unless the user edits it.
        this.m_stMail.Text = (IdentityHandler.Email ?? string.Empty);
        this.m_stNewPW.Text = string.Empty;
        this.m_stNewPWTwice.Text = string.Empty;
        this.m_btnUpdate.scriptWithMethodToInvoke = this;
        this.m_btnUpdate.methodToInvoke = "onUpdate";
        this.m_btnBack.scriptWithMethodToInvoke = this;
        this.m_btnBack.methodToInvoke = "onButtonBack";
    }

    private void onUpdate()
    {
        // The current password is required for any change.
        if (string.IsNullOrEmpty(this.m_stCurrentPW.Text))
        {
            UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_MISSING_PASSWORD", "MENU_PROFILE_BTN_UPDATE_ACCOUNT", "GENERAL_BTN_OK", delegate
            {
            }, true);
            return;
        }
        // Checked before the emptiness test, so a new password typed once with the second field
        // left blank is reported as a mismatch.
        if (this.m_stNewPW.Text != this.m_stNewPWTwice.Text)
        {
            UIMessageBox.ShowMessage("GENERAL_REGISTER_MESSAGE_MISSING_PASSWORD_MATCH", "MENU_PROFILE_BTN_UPDATE_ACCOUNT", "GENERAL_BTN_OK", delegate
            {
            }, true);
            return;
        }
        // Returns silently when there is nothing to change; since the e-mail is prefilled, this
        // happens only if the user cleared it. Example: both new passwords blank with the loaded
        // e-mail kept pass this check and resend that same e-mail.
        if (string.IsNullOrEmpty(this.m_stNewPW.Text) && string.IsNullOrEmpty(this.m_stNewPWTwice.Text) && string.IsNullOrEmpty(this.m_stMail.Text))
        {
            return;
        }
        // An empty e-mail skips validation and is passed on as empty.
        if (!string.IsNullOrEmpty(this.m_stMail.Text) && !Tools.IsValidEmail(this.m_stMail.Text))
        {
            UIMessageBox.ShowMessage("GENERAL_REGISTER_INVALID_MAIL", "MENU_PROFILE_BTN_UPDATE_ACCOUNT", "GENERAL_BTN_OK", delegate
            {
            }, true);
            return;
        }
        // Stays up until onAccountUpdate dismisses it, whatever the result.
        this.m_pmLoading.BringInImmediate(0);
        // Subscribed before the request so the result is not missed; removed first, as a failed
        // update leaves it subscribed.
        IdentityHandler.AccountUpdateComplete -= this.onAccountUpdate;
        IdentityHandler.AccountUpdateComplete += this.onAccountUpdate;
        IdentityHandler.UpdateAccountInfos(this.m_stCurrentPW.Text, this.m_stNewPW.Text, this.m_stMail.Text);
    }

    private void onAccountUpdate(IdentityHandler.UpdateResult result)
    {
        this.m_pmLoading.DismissImmediate();
        // Any result other than these three only hides the loading panel.
        switch (result)
        {
            // Only success unsubscribes here; on errors the handler stays until onButtonBack or the
            // next onUpdate, which removes it before subscribing again.
            case IdentityHandler.UpdateResult.SUCCESS:
                IdentityHandler.AccountUpdateComplete -= this.onAccountUpdate;
                UIMessageBox.ShowMessage("MENU_PROFILE_UPDATE_ACCOUNT_SUCCESS", "MENU_PROFILE_BTN_UPDATE_ACCOUNT", "GENERAL_BTN_OK", delegate
                {
                    // Returns to the profile panel once the success message is confirmed.
                    this.onButtonBack();
                }, true);
                break;
            case IdentityHandler.UpdateResult.AUTH_ERROR:
                UIMessageBox.ShowMessage("MENU_PROFILE_UPDATE_ACCOUNT_AUTH_ERROR", "MENU_PROFILE_BTN_UPDATE_ACCOUNT", "GENERAL_BTN_OK", delegate
                {
                }, true);
                break;
            case IdentityHandler.UpdateResult.SERVER_ERROR:
                UIMessageBox.ShowMessage("GENERAL_MESSAGE_SERVER_ERROR", "MENU_PROFILE_BTN_UPDATE_ACCOUNT", "GENERAL_BTN_OK", delegate
                {
                }, true);
                break;
        }
    }

    private void onButtonBack()
    {
        // Drops a handler a failed update left behind, so a later result is not delivered here
        // after leaving.
        IdentityHandler.AccountUpdateComplete -= this.onAccountUpdate;
        // Panel name given as a string; it must match the profile panel's name in m_pmMain.
        this.m_pmMain.BringInImmediate("96_Profile");
    }
}
