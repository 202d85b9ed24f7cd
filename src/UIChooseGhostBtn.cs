/*
 * Reparents the serialized m_trBtnGo under this object's required radio button and sets its local
 * y to zero, keeping its local x and z.
 */
using UnityEngine;

[RequireComponent(typeof(UIRadioBtn))]
public class UIChooseGhostBtn : MonoBehaviour
{
	[SerializeField]
	private Transform m_trBtnGo;
	
	private Transform m_trTheButton;
	
	
	#region MonoBehaviour functions
	
	private void Awake()
	{
		m_trTheButton = gameObject.GetComponent<UIRadioBtn>().transform;
	}
	
	#endregion
	
	
	private void setBtn()
	{
		m_trBtnGo.parent = m_trTheButton;
		Vector3 localPos = m_trBtnGo.localPosition;
		localPos.y = 0f;
		m_trBtnGo.localPosition = localPos;
	}
}
