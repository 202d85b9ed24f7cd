/*
 * Turns a level slot into a read-only preview that adds the lap count and up to three medal times.
 * For editor levels, marked by Id -1, the gold, silver and bronze times are read from ghost files
 * inside the level's zip. For other levels only the author time is shown, in the gold row. The
 * preview button is hidden, and a false displayMedals hides every time row at the end, whichever
 * branch ran.
 */
using UnityEngine;

public class UILevelContainerPreview : UILevelContainer 
{
	[SerializeField]
	protected SpriteText m_stLevelLaps;
	
	[SerializeField]
	protected SpriteText m_stLevelGoldTime;
	
	[SerializeField]
	protected SpriteText m_stLevelSilverTime;
	    
    [SerializeField]
    protected SpriteText m_stLevelBronzeTime;
	
	public override void SetContainer(LevelData levelDat, bool official, ELevelSelectionMethod selectionMethod = ELevelSelectionMethod.NAME, bool localSelected = false, bool displayMedals = true)
	{
		base.SetContainer(levelDat, official, selectionMethod, localSelected, displayMedals);
		// Mirrors the base early return, so null data changes nothing here either.
		if (levelDat == null)
			return;
		
		if (m_stLevelLaps != null)
			m_stLevelLaps.Text = levelDat.Laps + " " + Localization.GetLocalizationItem("MENU_DRIVE_LAPS").Text;

		//remove button up callback as this is just a preview
		m_btnLevelPreview.gameObject.SetActive(false);
		
		if (levelDat.Id == -1) //is editor level
		{
			byte[] goldGhost = Tools.ReadFromZip(levelDat.FilePath, "gold.ghost");
			byte[] silverGhost = Tools.ReadFromZip(levelDat.FilePath, "silver.ghost");
			byte[] bronzeGhost = Tools.ReadFromZip(levelDat.FilePath, "bronze.ghost");
			
			float bronzeTime = 0f;
			float silverTime = 0f;
			float goldTime = 0f;
			
			goldTime = GhostController.GetTime(goldGhost, levelDat);
			silverTime = GhostController.GetTime(silverGhost, levelDat);
			bronzeTime = GhostController.GetTime(bronzeGhost, levelDat);
			
			//gold
			if (m_stLevelGoldTime != null)
			{
				m_stLevelGoldTime.transform.parent.gameObject.SetActive(true);
				// Ghost times are compared with 1000 and divided by 1000 before formatting. A
				// value below 1000, for example 0, hides the row instead of showing a zero time;
				// the silver and bronze rows below follow the same rule.
				if (goldTime >= 1000f)
					m_stLevelGoldTime.Text = Tools.GetFormattedTimeInMinutes(goldTime / 1000f);
				else //player hasn't got any ghost saved
					m_stLevelGoldTime.transform.parent.gameObject.SetActive(false);
			}
			
			//silver
			if (m_stLevelSilverTime != null)
			{
				m_stLevelSilverTime.transform.parent.gameObject.SetActive(true);
				if (silverTime >= 1000f)
					m_stLevelSilverTime.Text = Tools.GetFormattedTimeInMinutes(silverTime / 1000f);
				else //player hasn't got any ghost saved
					m_stLevelSilverTime.transform.parent.gameObject.SetActive(false);
			}
			
			//bronze
			if (m_stLevelBronzeTime != null)
			{
				m_stLevelBronzeTime.transform.parent.gameObject.SetActive(true);
				if (bronzeTime >= 1000f)
					m_stLevelBronzeTime.Text = Tools.GetFormattedTimeInMinutes(bronzeTime / 1000f);
				else //player hasn't got any ghost saved
					m_stLevelBronzeTime.transform.parent.gameObject.SetActive(false);
			}
		}
		else if (displayMedals)
		{
			// AuthorTime is formatted as it is, without dividing by 1000, and must be at least 1
			// to show; otherwise the gold row keeps whatever active state it already had.
			if (m_stLevelGoldTime != null && levelDat.AuthorTime >= 1)
            {
                m_stLevelGoldTime.Text = Tools.GetFormattedTimeInMinutes(levelDat.AuthorTime);
				m_stLevelGoldTime.transform.parent.gameObject.SetActive(true);
            }
			
			//dont show silver and bronze
			if (m_stLevelBronzeTime != null)
				m_stLevelBronzeTime.transform.parent.gameObject.SetActive(false);
			if (m_stLevelSilverTime != null)
				m_stLevelSilverTime.transform.parent.gameObject.SetActive(false);
		}
		
		// Runs after both branches, so for an editor level the rows turned on above are hidden
		// again when displayMedals is false.
		if (!displayMedals)
		{
			//gold
			if (m_stLevelGoldTime != null)
				m_stLevelGoldTime.transform.parent.gameObject.SetActive(false);

			//bronze
			if (m_stLevelBronzeTime != null)
				m_stLevelBronzeTime.transform.parent.gameObject.SetActive(false);

			//silver
			if (m_stLevelSilverTime != null)
				m_stLevelSilverTime.transform.parent.gameObject.SetActive(false);
		}
	}
}
