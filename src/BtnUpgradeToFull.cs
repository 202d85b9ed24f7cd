/*
 * Hides its own game object each time it is enabled while the app counts as paid.
 */
using UnityEngine;

public class BtnUpgradeToFull : MonoBehaviour
{
	#region MonoBehaviour

	private void OnEnable()
	{
		this.gameObject.SetActive(!Config.APP_PAID);
	}

	#endregion
}
