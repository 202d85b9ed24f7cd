/*
 * Shows a message on panel 0 and dismisses it after three seconds. A new Show cancels the pending
 * dismissal, so the timer restarts from the latest message.
 */
using UnityEngine;

public class UIMessageDisplay : MonoBehaviour {

	[SerializeField]
	UIPanelManager m_pmThis = null;
	
	[SerializeField]
	SpriteText m_stMessage = null;	

	public void Show(string message)
	{
		CancelInvoke("dismissThis");
		
		m_stMessage.Text = message;
		m_pmThis.BringIn(0);
		
		Invoke("dismissThis", 3.0f);
	}
	
	void dismissThis()
	{
		m_pmThis.Dismiss();
	}
}
