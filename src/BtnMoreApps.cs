/*
 * Makes the required UIButton call onButton, which opens Chartboost's more-apps view through the
 * Android plugin.
 */
using UnityEngine;


[RequireComponent(typeof(UIButton))]
public class BtnMoreApps : MonoBehaviour 
{
	private UIButton m_btnThis = null;
	
	private void Awake() 
	{
		m_btnThis = this.gameObject.GetComponent<UIButton>();
		
		m_btnThis.scriptWithMethodToInvoke = this;
        // The method is bound by its name string, so renaming onButton breaks the link without a
        // compile error.
        m_btnThis.methodToInvoke = "onButton";
	}
	
	private void onButton()
	{
		ChartboostAndroid.showMoreApps();
	}
}
