/*
 * Quit button that runs the base button action, then asks Unity to close the application.
 */
using UnityEngine;

public class BtnQuit : BtnBase
{
	#region MonoBehaviour

	private void OnEnable()
	{
	}

	#endregion

	#region Button's virtual/abstract methods

	/// <summary>
	/// Quits the game.
	/// </summary>
	public override void DoAction()
	{
		base.DoAction();		
		Application.Quit();
	}

	#endregion
}
