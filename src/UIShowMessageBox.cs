/*
 * Turns the button on the same GameObject into a trigger for a one-button message box. The header,
 * side header and button text IDs are set in the inspector.
 */
using UnityEngine;

[RequireComponent(typeof (UIButton))]
public class UIShowMessageBox : MonoBehaviour 
{
	[SerializeField]
	private UIMessageBox m_uimsgToShow;
	[SerializeField]
	private string m_strHeaderID;
	[SerializeField]
	private string m_strSideHeaderID;
	[SerializeField]
	private string m_strBtnOKID;

	void Start () 
	{
		UIButton btnMe = gameObject.GetComponent<UIButton>();
		
		btnMe.scriptWithMethodToInvoke = this;
		btnMe.methodToInvoke = "onButton";
	}
	
	void onButton()
	{
		// The OK callback is empty, so acknowledging the box only closes it.
		UIMessageBox.ShowMessage(m_strHeaderID, m_strSideHeaderID, m_strBtnOKID, delegate() {}, true);
	}
}
