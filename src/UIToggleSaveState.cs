/*
 * Persists a panel tab's checked state in PlayerPrefs under a key built from m_strSave, so tabs
 * with the same m_strSave share it, and restores it on enable. An optional first-start label stays
 * visible until the tab is toggled once.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanelTab))]
public class UIToggleSaveState : MonoBehaviour {
	[SerializeField]
	private string m_strSave;
	private UIPanelTab m_ptThis;
	
	[SerializeField]
	private SpriteText m_stShowFirstStart;
	
	private void Awake() {
		m_ptThis = gameObject.GetComponent<UIPanelTab>();
		m_ptThis.methodToInvoke = "onToggle";
		m_ptThis.scriptWithMethodToInvoke = this;
	}
	
	private void OnEnable() {
		// Missing keys give an unchecked tab and a visible label.
		m_ptThis.Value = PlayerPrefs.GetInt("RAB_ToggleSave_" + m_strSave, 0) == 1;
		if( m_stShowFirstStart != null ) {
			m_stShowFirstStart.gameObject.SetActive( PlayerPrefs.GetInt("RAB_ToggleSaveTextFirstStart_" + m_strSave, 1 ) == 1 );
		}
	}

	private void onToggle() {
		if( m_stShowFirstStart != null ) {
			PlayerPrefs.SetInt("RAB_ToggleSaveTextFirstStart_" + m_strSave, 0);
			if( m_stShowFirstStart.gameObject.activeSelf ) {
				m_stShowFirstStart.gameObject.SetActive(false);
			}
		}
		PlayerPrefs.SetInt("RAB_ToggleSave_" + m_strSave, m_ptThis.Value ? 1 : 0);
	}
}
