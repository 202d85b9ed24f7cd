/*
 * Makes a level slot clickable and adds delete support for editor levels. Choosing a slot either
 * selects the level and opens a main-menu panel or, in the level editor scene, starts editing it.
 * onEnabled resets the loading and delete widgets and binds the preview button to onSelect by
 * method name. SetContainer adds playcount and upload-time rows that depend on the sort method and
 * level location, and rebinds the delete controls. A delete goes through a toggle, a delete button
 * and a confirmation box, then asks the parent's UILevelContainerController to refresh the grid.
 */
using System;
using System.IO;
using UnityEngine;

public class UILevelContainerBtn : UILevelContainer 
{
	[SerializeField]
	private SpriteText m_stPlaycount;

	[SerializeField]
	private SpriteText m_stUploadTime;
	
	[SerializeField]
	private UIButton m_btnDelete;

	[SerializeField]
	private UIPanelManager m_pmMain;
	
	[SerializeField]
	private GameObject  m_goLoadingEditor;
	
	[SerializeField]
	private UIStateToggleBtn m_btnToggleDelete;
	
	protected override void onEnabled()
	{
		base.onEnabled();
		
		//be sure that all items are deactivated
		if (m_goLoadingEditor != null)
			m_goLoadingEditor.SetActive(false);
						
		//be sure delete button is not active
		if (m_btnDelete != null)
			   m_btnDelete.gameObject.SetActive(false);
		
		if (m_btnLevelPreview != null)
		{
			m_btnLevelPreview.scriptWithMethodToInvoke = this;
			// The button calls the method through its name string, so renaming onSelect or
			// onAskDeleteLevel breaks the link without a compile error.
			m_btnLevelPreview.methodToInvoke = "onSelect";
		}
		
		if (m_btnToggleDelete != null)
			m_btnToggleDelete.gameObject.SetActive(false);
	}
	
	public override void SetContainer(LevelData levelDat, bool official, ELevelSelectionMethod selectionMethod = ELevelSelectionMethod.NAME, bool localSelected = false, bool displayMedals = true)
	{
		base.SetContainer(levelDat, official, selectionMethod, localSelected, displayMedals);
		// Checked after the base call because the base also returns early on null and leaves
		// ConnectedLevelData unset for this data.
		if (levelDat == null)
			return;
		
		if (m_btnToggleDelete != null && m_btnDelete != null)
		{
			// The toggle shows only in the LevelEditor scene and only for editor levels;
			// ConnectedLevelData can be read here because the base call has just set it from
			// levelDat.
			m_btnToggleDelete.gameObject.SetActive(Application.loadedLevelName=="LevelEditor" && ConnectedLevelData.Location == ELevelLocation.EDITOR);

			//connect the toggle button
			m_btnToggleDelete.RemoveInputDelegate(onDeleteModeToggle);
			// The remove just before this keeps a single registration, even though SetContainer
			// runs every time the slot is refilled.
			m_btnToggleDelete.AddInputDelegate(onDeleteModeToggle);
			m_btnToggleDelete.SetToggleState("False");
			// With the state forced to False, toggleDeleteMode(false) hides the delete button,
			// because on this path it shows the button only when the state reads True.
			toggleDeleteMode(false);
			
			//make sure delete button knows level data
			m_btnDelete.scriptWithMethodToInvoke = this;
			m_btnDelete.methodToInvoke = "onAskDeleteLevel";
		}

		// Shown only when sorting by playcount for a non-official level. The editor check
		// afterwards hides it again, so PLAYCOUNT with an editor level ends up hidden.
		if (m_stPlaycount != null)
		{
			//only activate playcount when showing
			if (selectionMethod == ELevelSelectionMethod.PLAYCOUNT && levelDat.Location != ELevelLocation.OFFICIAL)
			{
				m_stPlaycount.transform.parent.gameObject.SetActive(true);
				m_stPlaycount.Text = Tools.GetFormattedCount(levelDat.Playcount);
			}
			else
				m_stPlaycount.transform.parent.gameObject.SetActive(false);
			
			//hide the playcount element if the level is from the editor
			if (levelDat.Location == ELevelLocation.EDITOR)
				m_stPlaycount.transform.parent.gameObject.SetActive(false);
		}
		
		// Upload time shows for NEWEST sorting on non-official levels, and editor levels always
		// show it whatever the sort method.
		if (m_stUploadTime != null)
		{
			//only activate upload time when showing
			if (selectionMethod == ELevelSelectionMethod.NEWEST && levelDat.Location != ELevelLocation.OFFICIAL)
			{
				m_stUploadTime.transform.parent.gameObject.SetActive(true);
				m_stUploadTime.Text = RelativeDateHelper.ToRelativeDate(levelDat.UploadTime);
			}
			else
				m_stUploadTime.transform.parent.gameObject.SetActive(false);
			
			//force activation of upload time if the level is from the editor
			if (levelDat.Location == ELevelLocation.EDITOR)
			{
				m_stUploadTime.transform.parent.gameObject.SetActive(true);
				m_stUploadTime.Text = RelativeDateHelper.ToRelativeDate(levelDat.UploadTime);
			}
		}
	}
    
    private void onSelect()
    {
		//no selecting of locked levels
		if (ConnectedLevelData.Location == ELevelLocation.OFFICIAL &&
		   !ConnectedLevelData.Unlocked)
			return;
			
        // MainMenu selects the level and opens panel 2. LevelEditor shows the loading object,
        // turns delete mode off and starts editing with bringInNextMenu as the callback. Other
        // scenes do nothing.
        if (Application.loadedLevelName == "MainMenu")
		{
            LevelDataManager.SelectedLevelData = ConnectedLevelData;
			m_pmMain.BringIn(2);
		}
		else if (Application.loadedLevelName == "LevelEditor")
		{
			//show loading
			if (m_goLoadingEditor != null)
				m_goLoadingEditor.SetActive(true);
				
			//disable delete functionality
			m_btnToggleDelete.SetToggleState("False");
			toggleDeleteMode(false);

            LevelEditor.Instance.StartEdit(ConnectedLevelData, success => bringInNextMenu(success));
		}
    }
    
    private void bringInNextMenu(bool success=true)
    {
        // Runs as the StartEdit callback. It always hides the loading object in the editor scene
        // but opens panel 1 only on success, so on failure the list stays visible.
        if (Application.loadedLevelName == "LevelEditor")
        {
            //hide loading
            if (m_goLoadingEditor != null)
                m_goLoadingEditor.SetActive(false);

            if (success)
            {
                m_pmMain.BringIn(1);
            }
        }
    }

    #region DELETE

	private void onDeleteModeToggle(ref POINTER_INFO ptr)
	{
		// Only taps switch the mode; other pointer events on the toggle are ignored.
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
			return;
			
		toggleDeleteMode();
	}
	
	private void toggleDeleteMode(bool buttonPressed=true)
	{
		if (m_btnDelete != null && m_btnToggleDelete != null)
		{
		
			if (buttonPressed)
			{
				// On a tap the delete button is shown when the toggle reads False, the opposite of
				// the non-tap path below, which shows it on True.
				m_btnDelete.gameObject.SetActive(m_btnToggleDelete.StateName == "False");
			}
			else
			{
				m_btnDelete.gameObject.SetActive(m_btnToggleDelete.StateName == "True");
			}
		}
	}
    
    /// <summary>
    /// Bound to the delete button by name; confirming calls deleteLevel and cancelling does
    /// nothing.
    /// </summary>
    private void onAskDeleteLevel()
    {
        //tell delete button to ask for deleting
        UIMessageBox.ShowMessage("MENU_MESSAGE_DELETE_LVL_HEADER",
                                 "MENU_MESSAGE_DELETE_LVL_SIDE_HEADER",
                                 "MENU_MESSAGE_DELETE_LVL_BTN_OK",
                                 "MENU_MESSAGE_DELETE_LVL_BTN_CANCEL",
                                  deleteLevel,
                                  () => { },
                                  true);
    }
    
    private void deleteLevel()
    {
        //actually delete the level
        if (ConnectedLevelData != null)
        {
            // All steps share one try, so any exception stops the remaining steps, including the
            // grid refresh, and is only logged.
            try
            {
				//delete level file
                File.Delete(ConnectedLevelData.FilePath);
				
				//refresh local levels
				LevelDataManager.GetLevelData(ConnectedLevelData.Location, true);
				
				//remove local selection when needed
				if (ConnectedLevelData == LevelDataManager.SelectedLevelData)
					LevelDataManager.SelectedLevelData = null;
				
				//refresh the list of level items
				gameObject.transform.parent.GetComponent<UILevelContainerController>().Refresh();
            }
            catch(Exception e)
            {
                Debug.Log("Cannot delete level " + e.ToString());
            }
        }
    }
    #endregion
}
