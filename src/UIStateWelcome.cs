using UnityEngine;

public class UIStateWelcome : MonoBehaviour
{
	[SerializeField]
	private UIRadioBtn[] m_arrFromGoldToNoneBtns;
	[SerializeField]
	private GhostController m_ghostController;
	[SerializeField]
	private UIBtnSwitchState m_uiBtnSwitch;
	
	#region MonoBehaviour functions
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		m_uiBtnSwitch.OnChangeState += onChangeState;
		m_ghostController.OnGhostDataLoaded += setButtons;
	
	}
	#endregion
	
	private void onChangeState()
	{
		int count = 0;
		// Button index is cast to EGhostSelection, so array order must match the enum order.
		for (count = 0; count < m_arrFromGoldToNoneBtns.Length; count++)
		{
			if (m_arrFromGoldToNoneBtns[count].Value)
			{
				m_ghostController.SetGhostData((EGhostSelection)count);
				break;
			}
		}
	}
	
	// Based on the available ghosts, this function sets up the buttons.
	private void setButtons()
	{
		// Start at bronze, and each ghost after gets disabled.
		int count = 0;
		EGhostSelection type;
		// Length × 2 is a marker for "no button to select"; it can never be a valid index.
		int firstBtnToSelect = m_arrFromGoldToNoneBtns.Length * 2;
		bool isPlayback = m_ghostController.IsGhostAvailable(EGhostSelection.OTHER);
		
		for (count = 0; count < m_arrFromGoldToNoneBtns.Length; count++)
		{
			type = (EGhostSelection)count;
			UIRadioBtn currentBtn = m_arrFromGoldToNoneBtns[count];
			
			// Turn off
			if (isPlayback && type != EGhostSelection.OTHER) {
				currentBtn.Value = false;
				currentBtn.gameObject.SetActive(false);
				
			} else if (m_ghostController.IsGhostAvailable(type)) {
				
				// Sets the depth of the button, so we can get the best button to start as.
				if (count <= firstBtnToSelect) {
					firstBtnToSelect = count;
				}
				
				// Turn on
				if (currentBtn.gameObject.activeSelf == false) {
					currentBtn.gameObject.SetActive(true);
				}
				
				// Turn off
				currentBtn.Value = false;
				
				// Set text
				if (count != m_arrFromGoldToNoneBtns.Length - 1)
				{
					// The ghost time is asked for laps and checkpoint count + 1; the result is in
					// milliseconds.
					currentBtn.Text = Tools.GetFormattedTimeInMinutes(m_ghostController.GetGhostTime(LevelDataManager.SelectedLevelData.Laps, SPTileCheckpoint.CheckpointTiles.Count + 1, type) / 1000d);
				}
				
			} else {
				// Turn off
				if (currentBtn.gameObject.activeSelf) {
					currentBtn.gameObject.SetActive(false);
				}
			}
		}
		
		// Turn on currently selected if support.
		if (m_ghostController.IsGhostAvailable(GhostController.CurrentGhost)) {
			firstBtnToSelect = (int)GhostController.CurrentGhost;
		}
		
		if (isPlayback)
		{
			// Index 4 is used as the OTHER button during playback.
			firstBtnToSelect = (int)EGhostSelection.OTHER;
		}
		
		// Start with the highest valid button.
		if (firstBtnToSelect != (m_arrFromGoldToNoneBtns.Length * 2)) {
			UIRadioBtn btn = m_arrFromGoldToNoneBtns[firstBtnToSelect];
			
			if (btn.gameObject.activeSelf == false) {
				btn.gameObject.SetActive(true);
			}
			btn.Value = true;
		}
	}
}
