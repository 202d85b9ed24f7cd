/*
 * Turns the main camera background white and starts the level editor with no level. Panel 1 is
 * brought in only if loading succeeds.
 */
using UnityEngine;

public class BtnEditorLoad : UIBtnLoadSceneGalvomex {

	[SerializeField]
	private UIPanelManager m_pmMain = null;
	
	public override void DoAction ()
	{
		Camera.mainCamera.backgroundColor = Color.white;
		
		LevelEditor.Instance.StartEdit(null, onLevelLoaded);
		
	}
	
	private void onLevelLoaded(bool success)
	{
		// On failure nothing changes and the current panel stays.
		if(success)
		{
			m_pmMain.BringIn(1);
		}
	}
	
}
