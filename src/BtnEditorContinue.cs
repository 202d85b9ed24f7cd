/*
 * Shows the sibling UIBtnChangePanel's text and face only while a Level instance exists; otherwise
 * it zeroes their alpha and disables the collider.
 */
using UnityEngine;

public class BtnEditorContinue : MonoBehaviour {

	private UIBtnChangePanel m_btnThis = null;

	
	private void Awake() 
	{
		m_btnThis = this.gameObject.GetComponent<UIBtnChangePanel>();
	}
	
	private void OnEnable()
	{
		// ReferenceEquals compares the raw reference and bypasses any overloaded == on Level.
		bool levelOpen = !Object.ReferenceEquals(Level.Instance, null);
		
		Color c = m_btnThis.spriteText.Color;
		c.a = levelOpen ? 1 : 0;
		m_btnThis.spriteText.Color = c;
		
		c = m_btnThis.Color;
		c.a = levelOpen ? 1 : 0;
		m_btnThis.Color = c;
		
		if(collider != null) collider.enabled = levelOpen;
	}
}
