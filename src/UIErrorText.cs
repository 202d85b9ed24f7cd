/*
 * Shows error text through a panel manager reachable from the static Instance, which is set on
 * Awake and cleared on destroy.
 */
using UnityEngine;

public class UIErrorText : MonoBehaviour {
	[SerializeField]
	private UIPanelManager m_pmError;
	[SerializeField]
	private SpriteText m_stErrorTxt;
	
	public static UIErrorText Instance;
	
	private void Awake() {
		UIErrorText.Instance = this;
	}
	
	private void OnDestroy() {
		UIErrorText.Instance = null;
	}
	
	public void ShowError() {
		// Panel 0 is brought in at once and then dismissed forwards.
		m_pmError.BringInImmediate( 0 );
		m_pmError.Dismiss( UIPanelManager.MENU_DIRECTION.Forwards );
	}
	
	public void ShowError( Localization.XML.Item xmlItem ) {
		m_stErrorTxt.Text = xmlItem.Text;
		ShowError();
	}
	
	public void DismissError() {
		m_pmError.DismissImmediate();
	}
}
