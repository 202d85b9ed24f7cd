/*
 * Shows or hides the editor tooltip text and remembers the choice in PlayerPrefs, where a missing
 * key counts as shown.
 */
using UnityEngine;

public class EditorTooltipToggle : MonoBehaviour {
	[SerializeField]
	private UIStateToggleBtn m_btnFold;
	[SerializeField]
	private UIButton m_bgTooltip;
	[SerializeField]
	private UIButton m_bgName;
	[SerializeField]
	private SpriteText m_stTooltip;
	
	private void OnEnable() {
		bool show = PlayerPrefs.GetInt ("RAB_EditorTooltips", 1) == 1;
		m_stTooltip.gameObject.SetActive( show );
		// Button state 0 means shown and state 1 means hidden.
		m_btnFold.SetState( show ? 0 : 1 );
		m_btnFold.scriptWithMethodToInvoke = this;
		m_btnFold.methodToInvoke = "toggleTooltip";
	}
	
	private void toggleTooltip() {
		// The new state is the inverse of the stored preference, not of the text's current
		// visibility.
		bool show = !(PlayerPrefs.GetInt ("RAB_EditorTooltips", 1) == 1);
		m_stTooltip.gameObject.SetActive( show );
		m_btnFold.SetState( show ? 0 : 1);
		
		PlayerPrefs.SetInt("RAB_EditorTooltips", show ? 1 : 0 );
	}
}
