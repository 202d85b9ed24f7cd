using System;
using UnityEngine;

/// <summary>
/// Community search box offering name and player-name searches.
/// </summary>
public class UILevelSearchbox : UISearchbox
{
    [SerializeField]
    private UILevelContainerController m_uiLevelContainerController;
    [SerializeField]
    private UIIntSelector m_pageSelector;

    private void Awake()
    {
        SetSortFilter(0, ELevelSelectionMethod.NAME.ToString());
        SetSortFilter(1, ELevelSelectionMethod.PLAYERNAME.ToString());
    }

	/// <summary>
	/// UI function to enable and diable the search box
	/// In addition the level container GUI elements are disabled to have a free search results screen
	/// </summary>
	/// <param name="enable">True = enabled</param>
    public override void Enable(bool enable)
    {
        if (enable)
        {
            // The grid and page selector are hidden while typing so the search screen stays empty.
            m_pageSelector.gameObject.SetActive(false);
            m_uiLevelContainerController.gameObject.SetActive(false);
        }
        base.Enable(enable);
    }

    protected override void OnButtonGo()
    {
        base.OnButtonGo();
        
        m_pageSelector.gameObject.SetActive(true);
        m_uiLevelContainerController.gameObject.SetActive(true);
        
        // The sort string is one of the enum names set in Awake, so the parse matches.
        ELevelSelectionMethod sel = (ELevelSelectionMethod)Enum.Parse(typeof(ELevelSelectionMethod), SelectedSortString);

        m_uiLevelContainerController.SetCommunity(sel, SearchText);

        Enable(false);
    }
}
