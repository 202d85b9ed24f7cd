/*
 * Deactivates its own GameObject whenever it becomes enabled, keeping this button hidden.
 */
using UnityEngine;

public class UIBtnShowAchievements : MonoBehaviour {
 
	void OnEnable ()
	{
		gameObject.SetActive(false);
	}
}
