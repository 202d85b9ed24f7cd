/*
 * Drives the login, registration and welcome-popup screens on one panel manager, wiring buttons by
 * method name to private handlers and reacting to identity events. Login and registration validate
 * input locally, show a loading panel and then hand off to IdentityHandler. The result callbacks
 * dismiss the panel and either show a message, whose OK button usually reopens the form, or move
 * on to the menu. LoginComplete and PasswordResetComplete stay subscribed for the object's
 * lifetime, while RegisterComplete is subscribed per request. A static Instance points at the most
 * recently awakened copy.
 */
using UnityEngine;
using System.Collections;

public class UILogin : MonoBehaviour 
{
	// Declarations
	[SerializeField]
	private LoginWindow m_loginWindow;
	[SerializeField]
	private RegisterWindow m_registerWindow;
	[SerializeField]
	private LoginPopup m_loginPopup;

    /// <summary>
    /// This is assigned in Awake, and the ThisPanel and CurrentlyDisplayed accessors read it.
    /// </summary>
    private UIPanelManager m_uipmThis;

    private UIPanelManager ThisPanel {get {
        if (m_uipmThis == null)
        {
            gameObject.GetComponent<UIPanelManager>();
        }
        return m_uipmThis;
    }}

	// Properties
	private bool FirstStart {
		get {
			return PlayerPrefs.GetInt("RAB_FirstStart", 1) == 0 ? false : true;
		}
		set {
			PlayerPrefs.SetInt("RAB_FirstStart", value ? 1 : 0);
		}
	}

    public bool CurrentlyDisplayed
    {
        get
        {
            // This is true only when a panel is current and its GameObject is active.
            return m_uipmThis.CurrentPanel != null && m_uipmThis.CurrentPanel.gameObject.activeSelf;
        }
    }

    public static UILogin Instance { get; private set; }

	void Awake()
	{
        Instance = this;
        m_uipmThis = gameObject.GetComponent<UIPanelManager>();

		// These two subscriptions last until OnDestroy, while registration subscribes separately
		// for each request.
		IdentityHandler.LoginComplete += onLoginResult;
		IdentityHandler.PasswordResetComplete += onPasswordResetResult;
		
		// The register form starts empty each time this object awakes.
		m_registerWindow.TextName.Text = string.Empty;
		m_registerWindow.TextMail.Text = string.Empty;
		m_registerWindow.TextPassword.Text = string.Empty;
		m_registerWindow.TextPasswordTwice.Text = string.Empty;
		
		// The validator runs on edits of the name field; see ValidatePlayerName.
		m_registerWindow.TextName.AddValidationDelegate(ValidatePlayerName);
	}
	
	void Start () 
	{
		// Cancelling first means this component never holds two pending welcome popups.
		CancelInvoke("showWelcomeMessageOnSceneChange");
		
		// The popup is delayed by two seconds and appears only in the MainMenu scene.
		if (Application.loadedLevelName == "MainMenu")
			Invoke("showWelcomeMessageOnSceneChange", 2.0f);
	}
	
	void OnDestroy()
	{
		IdentityHandler.LoginComplete -= onLoginResult;
		IdentityHandler.RegisterComplete -= onRegistrationComplete;
		IdentityHandler.PasswordResetComplete -= onPasswordResetResult;
	}
	
	#region Central Methods
	/// <summary>
	/// While ValidateName is set, spaces are stripped as the user types, so "a b" becomes "ab".
	/// Otherwise the text passes through unchanged, and pos is left untouched.
	/// </summary>
	private string ValidatePlayerName(UITextField tf, string text, ref int pos)
	{
		if (m_registerWindow.ValidateName)
			return text.Replace(" ", string.Empty);
		return text;
	}

	/// <summary>
	/// This acts only in scene index 0. On a first start the player is asked: the first callback
	/// loads the controls scene, and the second clears the first-start flag and loads the menu.
	/// Only the second clears the flag, so choosing controls asks again next time.
	/// </summary>
	private void loadMenuOrControls()
	{
		if (Application.loadedLevel == 0)
		{
            LoadingScreen.ForceLoading = false;
			
			if (FirstStart)
			{
				UIMessageBox.ShowMessage("MENU_FIRSTSTART_MESSAGE_CONTROLS", delegate(){ LoadingScreen.Load("ConfigControls"); }, delegate(){ FirstStart = false; LoadingScreen.Load("MainMenu"); } );
			}
			else
			{
				LoadingScreen.Load("MainMenu");
			}
		}
	}
	#endregion

	#region LoginMethods
	public void ShowLoginWindow()
	{
        // While the splash screen is still running, nothing is shown now, and a coroutine calls
        // this method again once the splash completes.
        if (!SplashScreenManager.Complete)
        {
            StartCoroutine(waitForSplashFinish());
            return;
        }
		
		ThisPanel.BringIn("00_LoginPanel");

		// Buttons call their handlers by name with this script as the target, so these strings
		// must match the private method names below.
		m_loginWindow.BtnLogin.methodToInvoke = "onLogin";
		m_loginWindow.BtnLogin.scriptWithMethodToInvoke = this;
		
		m_loginWindow.BtnExit.methodToInvoke = "onExit";
		m_loginWindow.BtnExit.scriptWithMethodToInvoke = this;
		
		m_loginWindow.BtnForgotPassword.methodToInvoke = "onForgotPassword";
		m_loginWindow.BtnForgotPassword.scriptWithMethodToInvoke = this;
		
		m_loginWindow.BtnRegister.methodToInvoke = "onRegister";
		m_loginWindow.BtnRegister.scriptWithMethodToInvoke = this;
		
		m_loginWindow.BtnOffline.methodToInvoke = "onOffline";
		m_loginWindow.BtnOffline.scriptWithMethodToInvoke = this;
		
		// The toggle reflects whether a password is saved. Its state name "True" or "False" is
		// read back in onLogin.
		m_loginWindow.BtnToggleAutoLogin.SetToggleState(IdentityHandler.PassSaved ? "True" : "False", true);
		
		m_loginWindow.TextName.Text = IdentityHandler.PlayerName;
	}
	
	private void onLogin()
	{
		// Local checks run before any request, first for an empty name and then for an empty
		// password. Each one shows a message and aborts.
		if (string.IsNullOrEmpty(m_loginWindow.TextName.Text))
		{
			UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_MISSING_NAME", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
			return;
		}
		
		if (string.IsNullOrEmpty(m_loginWindow.TextPassword.Text))
		{
			UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_MISSING_PASSWORD", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
			return;
		}
		
		// Auto-login is passed as true only when the toggle state name is exactly "True". The
		// loading panel stays up until onLoginResult dismisses it.
		IdentityHandler.Login(m_loginWindow.TextName.Text, m_loginWindow.TextPassword.Text, m_loginWindow.BtnToggleAutoLogin.StateName == "True");
		ThisPanel.BringIn("02_Loading");
	}
	
    private void onLoginResult(IdentityHandler.LoginResult result)
    {
        // The panel is dismissed first for every result, and the message callbacks below reopen
        // the login form when needed.
        ThisPanel.DismissImmediate();
        LoadingScreen.ForceLoading = false;
        switch (result)
		{
			case IdentityHandler.LoginResult.SUCCESS:
				loadMenuOrControls();
				break;
			case IdentityHandler.LoginResult.WRONG_INFORMATION:
				UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_WRONG_INFORMATION", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { ShowLoginWindow(); }, true);
				break;
			case IdentityHandler.LoginResult.SERVER_ERROR:
				// On a server error the player can retry, which reopens the login form, or
				// continue offline. Continuing offline sets StayOffline and re-enters this handler
				// as SUCCESS, which reaches loadMenuOrControls.
				UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_FAIL_HEADER", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", "GENERAL_LOGIN_MESSAGE_FAIL_BTN_CANCEL", delegate() { ShowLoginWindow(); }, delegate() { IdentityHandler.StayOffline = true; onLoginResult(IdentityHandler.LoginResult.SUCCESS); }, true);
				break;
		}
    }
	
	private void onRegister()
	{
		ShowRegisterWindow();
	}
	
	private void onForgotPassword()
	{
		// A reset needs only the name from the login form; the password field is ignored.
		if (string.IsNullOrEmpty(m_loginWindow.TextName.Text))
		{
			UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_MISSING_NAME", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
			return;
		}
		
		UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_FORGOT_PASSWORD", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_YES", "GENERAL_BTN_NO",
			delegate()
			{
				// The outcome arrives later through onPasswordResetResult.
				IdentityHandler.ResetPassword(m_loginWindow.TextName.Text);
			},
			delegate()
			{
			}, true );
	}
	
	private void onPasswordResetResult(IdentityHandler.ResetResult result)
	{
		// Each reset outcome maps to its own message, and any value not matched by a case is only
		// logged.
		Debug.LogWarning("Passwort reset result: " + result.ToString());
		switch (result)
		{
			case IdentityHandler.ResetResult.SUCCESS:
				UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_PASSWORD_RESET_SUCCESS", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
				break;
			case IdentityHandler.ResetResult.MAIL_ERROR:
				UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_PASSWORD_RESET_MAIL_ERROR", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
				break;
			case IdentityHandler.ResetResult.NO_ACCOUNT:
				UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_PASSWORD_RESET_NO_ACCOUNT", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
				break;
			case IdentityHandler.ResetResult.SERVER_ERROR:
				UIMessageBox.ShowMessage("GENERAL_MESSAGE_SERVER_ERROR", "GENERAL_LOGIN_SIDE_HEADER", "GENERAL_BTN_OK", delegate() {  }, true);
				break;
		}
	}
	
	private void onExit()
	{
		Application.Quit();
	}
	
	/// <summary>
	/// Polls at the end of each frame until the splash is complete, then calls ShowLoginWindow,
	/// which now passes its check.
	/// </summary>
	private IEnumerator waitForSplashFinish()
	{
		while(!SplashScreenManager.Complete)
		{
			yield return new WaitForEndOfFrame();
		}
		
		ShowLoginWindow();
	}
	
	/// <summary>
	/// Like loadMenuOrControls, but without the first-start prompt: a first start goes straight to
	/// the controls scene and the flag is not cleared.
	/// </summary>
	private void stayOffline()
	{
		ThisPanel.DismissImmediate();
		
		if (Application.loadedLevel == 0)
		{
			// First start?	
			if (FirstStart)
			{
				LoadingScreen.Load("ConfigControls");
			}
			else
			{
				LoadingScreen.Load("MainMenu");
			}
		}
	}
	/// <summary>
	/// This class is serializable so the inspector can fill in these references, which are grouped
	/// per window.
	/// </summary>
	[System.Serializable]
	private class LoginWindow 
	{
		// EditorVariables
		public UIButton BtnRegister;
		public UIButton BtnForgotPassword;
		public UIButton BtnExit;
		public UIButton BtnLogin;
		public UIButton BtnOffline;
		public UITextField TextName;
		public UITextField TextPassword;
		public UIStateToggleBtn BtnToggleAutoLogin;
	}

	#endregion LoginMethods

#region RegisterMethods
	public void ShowRegisterWindow()
	{
		// Turns on space stripping in the name field for this form.
		m_registerWindow.ValidateName = true;
		
		ThisPanel.BringIn("01_RegisterPanel");
		
		m_registerWindow.BtnRegister.methodToInvoke = "onRegisterAccount";
		m_registerWindow.BtnRegister.scriptWithMethodToInvoke = this;
		
		m_registerWindow.BtnBack.methodToInvoke = "onRegisterBack";
		m_registerWindow.BtnBack.scriptWithMethodToInvoke = this;
	}
	
	private void onRegisterAccount()
	{
		if (string.IsNullOrEmpty(m_registerWindow.TextName.Text))
		{
			UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_MISSING_NAME", "GENERAL_REGISTER_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
			return;
		}
		
		if (string.IsNullOrEmpty(m_registerWindow.TextPassword.Text))
		{
			UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_MISSING_PASSWORD", "GENERAL_REGISTER_SIDE_HEADER", "GENERAL_BTN_OK", delegate() {  }, true);
			return;
		}
		
		// The two passwords must match exactly. Mail is optional, but if given it must pass
		// Tools.IsValidEmail.
		if (m_registerWindow.TextPassword.Text != m_registerWindow.TextPasswordTwice.Text)
		{
			UIMessageBox.ShowMessage("GENERAL_REGISTER_MESSAGE_MISSING_PASSWORD_MATCH", "GENERAL_REGISTER_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
			return;
		}
		
		if(!string.IsNullOrEmpty(m_registerWindow.TextMail.Text) && !Tools.IsValidEmail(m_registerWindow.TextMail.Text))
		{
			UIMessageBox.ShowMessage("GENERAL_REGISTER_INVALID_MAIL", "GENERAL_REGISTER_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
			return;
		}
		
		ThisPanel.BringIn("02_Loading");
		
		// The handler is subscribed just before the request and removed in onRegistrationComplete,
		// so each request gets its own callback. OnDestroy also removes it in case no result
		// arrived.
		IdentityHandler.RegisterComplete += onRegistrationComplete;
		IdentityHandler.RegisterAccount(m_registerWindow.TextName.Text, m_registerWindow.TextPassword.Text, m_registerWindow.TextMail.Text);
	}
	
	private void onRegisterBack()
	{
		ShowLoginWindow();
	}
	
	private void onRegistrationComplete(IdentityHandler.RegisterResult result)
	{
		// Unsubscribing before the switch lets the next registration subscribe afresh.
		ThisPanel.DismissImmediate();
		IdentityHandler.RegisterComplete -= onRegistrationComplete;
		
		switch (result)
		{
			case IdentityHandler.RegisterResult.SUCCESS:
				// On success, the login form is shown prefilled with the new name, an empty
				// password and auto-login ticked, and the success message then appears over it.
				onRegisterBack();
				m_loginWindow.TextName.Text = m_registerWindow.TextName.Text;
				m_loginWindow.TextPassword.Text = string.Empty;
				m_loginWindow.BtnToggleAutoLogin.SetToggleState("True");
				UIMessageBox.ShowMessage("GENERAL_REGISTER_MESSAGE_SUCCESS", "GENERAL_REGISTER_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { }, true);
				break;
			case IdentityHandler.RegisterResult.MISSING_INFORMATION:
				// Every failure case reopens the register form once the message is acknowledged.
				UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_MISSING_NAME", "GENERAL_REGISTER_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { ShowRegisterWindow(); }, true);
				break;
			case IdentityHandler.RegisterResult.NAME_TAKEN:
				UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_FAIL_USERNAME_HEADER", "GENERAL_REGISTER_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { ShowRegisterWindow(); }, true);
				break;
			case IdentityHandler.RegisterResult.SERVER_ERROR:
				UIMessageBox.ShowMessage("GENERAL_MESSAGE_SERVER_ERROR", "GENERAL_REGISTER_SIDE_HEADER", "GENERAL_BTN_OK", delegate() { ShowRegisterWindow(); }, true);
				break;
		}
	}
	
	[System.Serializable]
	private class RegisterWindow
	{
		// EditorVariables
		public UIButton BtnRegister;
		public UIButton BtnBack;
		public UITextField TextName;
		public UITextField TextPassword;
		public UITextField TextPasswordTwice;
		public UITextField TextMail;
		/// <summary>
		/// ShowRegisterWindow sets this to true, and ValidatePlayerName reads it.
		/// </summary>
		public bool ValidateName;
	}

#endregion RegisterMethods

#region LoginPopupMethods
	private void showWelcomeMessageOnSceneChange()
	{
        // Chooses the online or offline variant by the current login state.
        ShowWelcomeMessage(IdentityHandler.IsLoggedIn);
	}
	
	public void ShowWelcomeMessage(bool online)
	{
		m_loginPopup.Show(online);
	}

	private void onOffline()
	{
		// Confirming sets StayOffline and follows the same menu-or-controls path as a successful
		// login, while declining does nothing.
		UIMessageBox.ShowMessage("GENERAL_LOGIN_MESSAGE_OFFLINE", 
									"GENERAL_LOGIN_SIDE_HEADER", 
									"GENERAL_BTN_YES", "GENERAL_BTN_NO", 
									delegate() { IdentityHandler.StayOffline = true; loadMenuOrControls(); }, 
									delegate() { }, 
									true );
	}
	
	[System.Serializable]
	private class LoginPopup
	{
		// EditorVariables
		[SerializeField]
		private UIPanelManager m_pmLoggedMessage;
		[SerializeField]
		private PackedSprite m_psOnline;
		[SerializeField]
		private SpriteText m_stOnline;
		[SerializeField]
		private PackedSprite m_psOffline;
		[SerializeField]
		private SpriteText m_stOffline;
	
		public void Show(bool online)
		{
			// The call is ignored while any panel is mid-transition, so repeated calls during the
			// animation do not stack popups.
			if (m_pmLoggedMessage.TransitioningPanelCount == 0)
			{
		 	 	m_pmLoggedMessage.BringIn(0);
				// The panel's next transition calls hideWelcomeMessage, so the popup dismisses
				// itself.
				m_pmLoggedMessage.CurrentPanel.AddTempTransitionDelegate(hideWelcomeMessage);
				
				// Only one of the online and offline sprite/text pairs is active. The online text
				// is the localized greeting followed by the player name.
				m_psOnline.gameObject.SetActive(online);
				m_stOnline.gameObject.SetActive(online);
				m_stOnline.Text = Localization.GetLocalizationItem("GENERAL_LOGIN_WELCOME_TXT").Text + ", " + IdentityHandler.PlayerName + "!";
				
				m_psOffline.gameObject.SetActive(!online);
				m_stOffline.gameObject.SetActive(!online);
				m_stOffline.Text = "Offline";
			}
		}

		private void hideWelcomeMessage(UIPanelBase panel, EZTransition transition)
		{
			m_pmLoggedMessage.Dismiss();
		}
	}
	#endregion LoginPopupMethods
}
