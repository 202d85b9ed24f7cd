using UnityEngine;

public class UITutorialBox : UIMessageBox {
	[SerializeField]
	private UITutorialBox m_boxPrevious;
	
	[SerializeField]
	private UITutorialBox m_boxNext;
	
	private void Start() {
		if( m_boxPrevious == null ) {
			ShowTutorialBox();
		}
	}
	
	/// <summary>
	/// The first box has no back action and the last gets an empty forward action; a box with
	/// neither neighbour gets an empty forward action alone.
	/// </summary>
	public void ShowTutorialBox() {
		if( m_boxPrevious == null ) {
			ShowMessageBox( m_boxNext != null ? m_boxNext.ShowTutorialBox : (System.Action)delegate {} );
		}else if( m_boxNext == null ) {
			ShowMessageBox( m_boxPrevious.ShowTutorialBox, delegate {} );
		} else {
			ShowMessageBox( m_boxPrevious.ShowTutorialBox, m_boxNext.ShowTutorialBox );
		}
	}
}
