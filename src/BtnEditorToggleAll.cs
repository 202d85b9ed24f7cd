/*
 * Turns one button into a toggle that sets every listed panel tab to one shared checked state,
 * flipping that state on each press.
 */
using UnityEngine;

[RequireComponent(typeof(UIStateToggleBtn))]
public class BtnEditorToggleAll : MonoBehaviour {
	[SerializeField]
	private UIPanelTab[] m_arrPanels;
	private UIStateToggleBtn m_uiBtnToggle;
	[SerializeField]
	private float m_fToggleAllAfterStartInSeconds = 0.5f;
	private bool m_bToggle = true;
	private void Start() {
		m_uiBtnToggle = gameObject.GetComponent<UIStateToggleBtn>();
		m_uiBtnToggle.scriptWithMethodToInvoke = this;
		m_uiBtnToggle.methodToInvoke = "toggleAll";
	}
	private void toggleAll() {
		// m_bToggle starts true, so the first press unchecks every listed tab.
		m_bToggle = !m_bToggle;
		for( int i = 0; i<m_arrPanels.Length; i++ ) {
			m_arrPanels[i].Value = m_bToggle;
		}
	}
}
