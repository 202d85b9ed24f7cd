using UnityEngine;
using System;

/// <summary>
/// Kind of a static message box class used to display several messages
/// Usage: UIMessageBox.ShowMessage(...);
/// See methods for different kinds of usage
/// </summary>
[RequireComponent(typeof(UIPanelManager))]
public class UIMessageBox : MonoBehaviour
{	
	/// <summary> The types of MessageBox.</summary>
	public enum EType
	{
		ONE_BUTTON,
		TWO_BUTTONS
	}

	#region Unity inspector members

	[SerializeField] private SpriteText m_stHeader;
	[SerializeField] private SpriteText m_stSideHeader;
	[SerializeField] private UIBtnChangePanel m_btnCancel;
	[SerializeField] private UIBtnChangePanel m_btnOk;
	[SerializeField] private UIMessageBox.EType m_type;

	#endregion

	#region Members

	private event System.Action OnBtnCancel;
	private event System.Action OnBtnOK;

	private UIPanelManager m_uiPanelManager;

	#endregion

	#region Properties

	/// <summary>
	/// Gets a value indicating whether the message box is shown.
	/// </summary>
	/// <value><c>true</c> if currently showing; otherwise, <c>false</c>.</value>
	public bool CurrentlyShowing
	{
		get
		{
			// Showing means the panel manager has a current panel and that panel is active.
			return this.m_uiPanelManager.CurrentPanel != null && this.m_uiPanelManager.CurrentPanel.gameObject.activeSelf;
		}
	}

	#endregion
	
	#region MonoBehaviour

	private void Awake()
	{
		m_uiPanelManager = this.gameObject.GetComponent<UIPanelManager>();

		// The cancel button is wired here when the box is set up for two buttons, else when it is
		// shown with a cancel callback.
		if(m_type != EType.ONE_BUTTON)
		{
			m_btnCancel.scriptWithMethodToInvoke = this;
			m_btnCancel.methodToInvoke = "onCancel";
		}
		
		m_btnOk.scriptWithMethodToInvoke = this;
		m_btnOk.methodToInvoke = "onOK";
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		// Clears callbacks so a destroyed box does not keep references to callers.
		OnBtnOK = null;
		OnBtnCancel = null;
	}

	#endregion

	#region Methods

	[Obsolete("Don't use ShowMessageBox anymore. Instead use UIMessageBox.ShowMessage!")]
	public void ShowMessageBox(System.Action ok)
	{
		ShowMessageBox(null, ok);
	}

	[Obsolete("Don't use ShowMessageBox anymore. Instead use UIMessageBox.ShowMessage!")]
	public void ShowMessageBox(System.Action cancel, System.Action ok)
	{
		// Callbacks are added, so a call made before the earlier one is answered gives both
		// handlers.
		this.OnBtnCancel += cancel;
		this.OnBtnOK += ok;

		m_uiPanelManager.BringIn(0);

		// A null cancel turns the box into a single-button box and hides cancel.
		if(cancel == null)
		{
			m_type = UIMessageBox.EType.ONE_BUTTON;
			m_btnCancel.gameObject.SetActive(false);
			return;
		}
		
		m_type = UIMessageBox.EType.TWO_BUTTONS;
		m_btnCancel.scriptWithMethodToInvoke = this;
		m_btnCancel.methodToInvoke = "onCancel";
		m_btnCancel.gameObject.SetActive(true);
	}

	public void ChangeLocalization(string baseLocaPath)
	{
		this.m_stHeader.Text = Localization.GetLocalizationItem(baseLocaPath+"_HEADER").Text;
		this.m_stSideHeader.Text = Localization.GetLocalizationItem(baseLocaPath+"_SIDE_HEADER").Text;
		this.m_btnOk.Text = Localization.GetLocalizationItem(baseLocaPath+"_BTN_OK").Text;
		this.m_btnCancel.Text = Localization.GetLocalizationItem(baseLocaPath+"_BTN_CANCEL").Text;
	}

	public void ChangeLocalization(string headerLoca, string sideHeaderLoca, string btnOkLoca)
	{
		this.m_stHeader.Text = Localization.GetLocalizationItem(headerLoca).Text;
		this.m_stSideHeader.Text = Localization.GetLocalizationItem(sideHeaderLoca).Text;
		this.m_btnOk.Text = Localization.GetLocalizationItem(btnOkLoca).Text;	
		// A single space keeps the hidden cancel button's text set without showing anything.
		this.m_btnCancel.Text = " ";
	}

	public void ChangeLocalization(string headerLoca, string sideHeaderLoca, string btnOkLoca, string btnCancelLoca)
	{
		this.m_stHeader.Text = Localization.GetLocalizationItem(headerLoca).Text;
		this.m_stSideHeader.Text = Localization.GetLocalizationItem(sideHeaderLoca).Text;
		this.m_btnOk.Text = Localization.GetLocalizationItem(btnOkLoca).Text;
		this.m_btnCancel.Text = Localization.GetLocalizationItem(btnCancelLoca).Text;	
	}

	public void SetLocalizedTexts(string headerLoca, string sideHeaderLoca, string btnOkLoca, string btnCancelLoca)
	{
		this.m_stHeader.Text = headerLoca;
		this.m_stSideHeader.Text = sideHeaderLoca;
		this.m_btnOk.Text = btnOkLoca;	
		this.m_btnCancel.Text = btnCancelLoca;
	}

	public void SetLocalizedTexts(string headerLoca, string sideHeaderLoca, string btnOkLoca)
	{
		this.m_stHeader.Text = headerLoca;
		this.m_stSideHeader.Text = sideHeaderLoca;
		this.m_btnOk.Text = btnOkLoca;	
		this.m_btnCancel.Text = string.Empty;
	}

	protected virtual void onCancel()
	{
		// Both callbacks are cleared before the handler runs, so a handler can open a new message
		// without its callbacks being wiped.
		System.Action eventHandler = this.OnBtnCancel;
		this.OnBtnCancel = null;
		this.OnBtnOK = null;
		
		if(eventHandler != null)
		{
			eventHandler();
		}
	}
	
	protected virtual void onOK()
	{
		System.Action eventHandler = this.OnBtnOK;
		this.OnBtnCancel = null;
		this.OnBtnOK = null;
		
		if(eventHandler != null)
		{
			eventHandler();
		}
	}

	#endregion

	#region static methods

	/// <summary>
	/// The one shared instance used by every static call; it is created from resources when
	/// missing.
	/// </summary>
	private static UIMessageBox m_uimsgStaticCall;

	private static void checkAndInstantiateMessageBox()
	{
		// The instance is recreated when its object has been destroyed, for example by a scene
		// change.
		if (m_uimsgStaticCall == null || m_uimsgStaticCall.gameObject == null)
		{			
			GameObject goInst = GameObject.Instantiate(UnityEngine.Resources.Load("GUI/UIMessageBox")) as GameObject;			
			m_uimsgStaticCall = goInst.GetComponent<UIMessageBox>();
		}
	}

	/// <summary>
	/// statically closes any opened messages
	/// </summary>
	public static void CloseMessage()
	{
		// Closing runs the cancel callback and clears the ok callback; without a box there is
		// nothing to close.
		if (m_uimsgStaticCall == null)
			return;
		m_uimsgStaticCall.m_uiPanelManager.Dismiss();
		m_uimsgStaticCall.onCancel();
	}	

	/// <summary>
	/// statically checks whether a message is currently displayed
	/// </summary>
	/// <returns><c>true</c> if currently displayed; otherwise, <c>false</c>.</returns>
	public static bool CurrentlyDisplayed()
	{
		// Returns false when no box has been created yet.
		if (m_uimsgStaticCall != null)
		{
			return m_uimsgStaticCall.CurrentlyShowing;
		}

		return false;
	}

	/// <summary>
	/// statically shows an opened message localized from the baseLocaPath with suffixes _HEADER, _SIDE_HEADER, _BTN_OK, _BTN_CANCEL
	/// </summary>
	/// <param name="baseLocaPath">base localization path</param>
	/// <param name="cancel">Callback for cancel</param>
	/// <param name="ok">Callback for ok</param>
	public static void ShowMessage(string baseLocaPath, System.Action ok, System.Action cancel = null)
	{
		UIMessageBox.checkAndInstantiateMessageBox();

		m_uimsgStaticCall.ChangeLocalization(baseLocaPath);

		// Without a cancel callback only the ok button is shown.
		if (cancel != null)
		{
			m_uimsgStaticCall.ShowMessageBox(cancel, ok);
		}
		else
		{
			m_uimsgStaticCall.ShowMessageBox(ok);
		}
	}

	/// <summary>
	/// statically shows a openend message
    /// </summary>
    /// <param name="headerLoca">Localized header.</param>
    /// <param name="sideHeaderLoca">Localized sideheader.</param>
    /// <param name="btnOkLoca">Localized okayButton.</param>
    /// <param name="ok">Callback.</param>
    /// <param name="stringsAreIds">Whether strings are IDs.</param>
	public static void ShowMessage(string headerLoca, string sideHeaderLoca, string btnOkLoca, System.Action ok, bool stringsAreIds = true)
	{
		UIMessageBox.checkAndInstantiateMessageBox();

        // If stringsAreIds is true the strings are localization keys; otherwise they are shown as
        // given.
        if (stringsAreIds)
        {
            m_uimsgStaticCall.ChangeLocalization(headerLoca, sideHeaderLoca, btnOkLoca);
        }
        else
        {
            m_uimsgStaticCall.SetLocalizedTexts(headerLoca, sideHeaderLoca, btnOkLoca);
        }

		// This overload always shows a single-button box.
		m_uimsgStaticCall.ShowMessageBox(ok);
	}

    /// <summary>
    /// statically shows a openend message
    /// </summary>
    /// <param name="headerLoca">Localized header.</param>
    /// <param name="sideHeaderLoca">Localized sideheader.</param>
    /// <param name="btnOkLoca">Localized okayButton.</param>
    /// <param name="btnCancelLoca">Localized cancelButton.</param>
    /// <param name="ok">Callback for ok.</param>
    /// <param name="cancel">Callback for cancel.</param>
    /// <param name="stringsAreIds">Whether strings are IDs.</param>
	public static void ShowMessage(string headerLoca, string sideHeaderLoca, string btnOkLoca, string btnCancelLoca, System.Action ok, System.Action cancel, bool stringsAreIds = true)
	{
		UIMessageBox.checkAndInstantiateMessageBox();

        if (stringsAreIds)
        {
            m_uimsgStaticCall.ChangeLocalization(headerLoca, sideHeaderLoca, btnOkLoca, btnCancelLoca);
        }
        else
        {
            m_uimsgStaticCall.SetLocalizedTexts(headerLoca, sideHeaderLoca, btnOkLoca, btnCancelLoca);
        }

		// A null cancel hides the cancel button even though its text was set.
		if (cancel != null)
		{
			m_uimsgStaticCall.ShowMessageBox(cancel, ok);
		}
		else
		{
			m_uimsgStaticCall.ShowMessageBox(ok);
		}
	}

	#endregion
}
