using UnityEngine;

/// <summary>
/// When the UIButton attached to this gameobject is clicked. It switches the unity scene to the
/// chosen param. It uses the Pause class to add its onClick event safely to the UIButton click delegate.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class UIBtnLoadSceneGalvomex : BtnPause
{
	// PUBLIC VARS
	[SerializeField]
	private string m_strScene;
	
	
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
	
	// PUBLIC STATIC VARS
	public static string LastLoadedScene;
	
	
	#region MonoBehaviour functions
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// UIButton calls changeState by name through scriptWithMethodToInvoke, so renaming that
		// method silently breaks the click.
		m_btnThis = gameObject.GetComponent<UIButton>();
		m_btnThis.scriptWithMethodToInvoke = this;
		m_btnThis.methodToInvoke = "changeState";
	}
	
	#endregion
	
	/// <summary>
	/// Shows the confirmation box when m_bShowMessage is set; otherwise acts at once as if OK was
	/// pressed.
	/// </summary>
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
	
	
	//Override (From Pause)
	public override void DoAction()
	{
		// The base action runs before the scene load is requested, so its effect applies in the
		// scene being left.
		base.DoAction();
		
		// Add to the relevant stat.
		if (Application.loadedLevelName == "InGame") {
			// Time.timeSinceLevelLoad is read before loading, so it still measures the scene being
			// left.
			Statistics.TimePlayed += Time.timeSinceLevelLoad;
		} else if (Application.loadedLevelName == "LevelEditor") {
			Statistics.TimeEdited += Time.timeSinceLevelLoad;
		}
		
		// Recorded before LoadingScreen.Load so it names the scene being left, not the target.
		LastLoadedScene = Application.loadedLevelName;
		
		// Load from here
		LoadingScreen.Load(m_strScene);
		
		// If returning to the main menu, after a level was run, destroy the Level
		// Should free up a lot of memory.
		if (m_strScene == "MainMenu" && Level.Instance != null) {
			// Only happens when going to MainMenu; other targets keep the Level instance alive.
			Level.Instance.Destroy();	
		}
	}
	
	
	#region Message Box functions
	
	/// <summary>
	/// Cancel does nothing, so the scene stays as it is.
	/// </summary>
	private void onMessageBoxCancel() {}
	
	private void onMessageBoxOK()
	{
		DoAction();
	}
	
	#endregion
}
