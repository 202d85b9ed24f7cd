/*
 * Routes presses of the attached button to the level editor, which recenters its camera; presses
 * do nothing while no editor instance exists.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class BtnGenCenter: MonoBehaviour {
	private UIButton m_btnThis;
	// Use this for initialization
	private void Start() {
		m_btnThis = gameObject.GetComponent<UIButton>();
		m_btnThis.methodToInvoke = "onButton";
		m_btnThis.scriptWithMethodToInvoke = this;
	}
	
	private void onButton() {
		if(LevelEditor.Instance != null ) {
			LevelEditor.Instance.CenterCamera(true);
		}
	}
}
