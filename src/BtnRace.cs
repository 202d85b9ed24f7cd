/*
 * Race button that plays a race sound, stores the selected level's file path, then runs the
 * inherited scene-loading action.
 */
using UnityEngine;

public class BtnRace : UIBtnLoadSceneGalvomex
{
	#region Button's virtual/abstract methods

	/// <summary>
	/// Starts the race.
	/// </summary>
	public override void DoAction()	
	{
		if (SoundSystem.Instance != null)
		{ SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.RACEABIT, -1f); }

		Level.LevelToLoadPath = LevelDataManager.SelectedLevelData.FilePath;		

		base.DoAction();
	}

	#endregion
}
