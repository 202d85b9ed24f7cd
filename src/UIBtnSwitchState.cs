using UnityEngine;

/// <summary>
/// When the UIButton attached to this gameobject is clicked. It switches the overall game state to the
/// chosen param.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class UIBtnSwitchState : MonoBehaviour
{
	// PUBLIC VARS
	[SerializeField]
	private EGameState m_toState;
	[SerializeField]
	private bool m_bResetState;
	
	// MESSAGE BOX
	[SerializeField]
	private UIMessageBox m_uiMessageBox;
	[SerializeField]
	private bool m_bShowMessage;
	[SerializeField]
	private string m_strMessageHeaderID;
	[SerializeField]
	private string m_strMessageSideHeaderID;
	[SerializeField]
	private string m_strMessageBtnOKID;
	[SerializeField]
	private string m_strMessageBtnCancelID;
	
	// PRIVATE VARS
	private UIButton m_btnThis;
	private GameMode m_gameModeScript;
	
	// PUBLIC EVENTS
	public event System.Action OnChangeState;
	
	
	#region MonoBehaviour functions
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		m_btnThis = gameObject.GetComponent<UIButton>();
		m_btnThis.scriptWithMethodToInvoke = this;
		// The method is found by name, so changeState must keep this exact name.
		m_btnThis.methodToInvoke = "changeState";
		
		// Cache the gameMode script.
		m_gameModeScript = FindObjectOfType(typeof(GameMode)) as GameMode;
	}
	
	#endregion
	
	private void changeState()
	{
		// If there is a message box, show.
		if (m_bShowMessage) {
			UIMessageBox.ShowMessage( 
				m_strMessageHeaderID,
				m_strMessageSideHeaderID,
				m_strMessageBtnOKID,
				m_strMessageBtnCancelID,
				onMessageBoxOK,
				onMessageBoxCancel,
				true);
		} else {
			onMessageBoxOK();	
		}
	}
	
	#region Message Box functions
	
	private void onMessageBoxCancel() {}
	
	private void onMessageBoxOK()
	{
		// Listeners run before the state switch, so they see the old state (UIStateWelcome picks
		// the ghost here).
		if (OnChangeState != null) {
			OnChangeState();
		}
		
		bool showPanel = true;
		// A UIBtnChangePanel handles its own panel, so the game mode is told not to show one.
		if (m_btnThis is UIBtnChangePanel) {
			showPanel = false;
		}
		
		m_gameModeScript.SetState(m_toState, m_bResetState, showPanel);
	}
	
	#endregion
}
