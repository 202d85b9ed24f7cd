/*
 * Drives the level list's filter tabs. Each radio button's choice sets the level container's
 * source or its community query, and one tab swaps the list for a search box. The Editor property
 * switches between the driving set and the editor set of tabs: it relabels the first four tabs and
 * hides three others. Awake routes every button's click to onClick, which applies whichever
 * buttons are on. The first Editor assignment loads the list at once; later real changes reset to
 * tab 0 and reload after a short delay.
 */
using UnityEngine;

public class UILevelSort : MonoBehaviour {

	[SerializeField] private UIRadioBtn[] m_arrButtons;
	[SerializeField] private UILevelContainerController m_levelContainerController;
	[SerializeField] private SpriteText m_stLoading;
    [SerializeField] private UIIntSelector m_isPageSelect;
    [SerializeField] private UISearchbox m_searchBox;

	private bool m_bEditor;
	private bool m_bFirstEditorBoolSet;



	public bool Editor {
		 set {
		    // Tabs 4, 5 and 7 (best rated, self created and friends) exist only outside the
		    // editor.
		    m_arrButtons[4].gameObject.SetActive(!value);
		    m_arrButtons[5].gameObject.SetActive(!value);
			m_arrButtons[7].gameObject.SetActive(!value);

		    setLabels(value);
			// Later assignments act only when the mode actually flips. Tab 0 is selected, and
			// onClick runs 0.1 seconds later through Invoke by name, so the method must keep that
			// name.
			if (m_bFirstEditorBoolSet) {
				if (m_bEditor != value) {
					m_bEditor = value;
					m_arrButtons[0].Value = true;
					Invoke("onClick", 0.1f);
				}
			} else {
				m_bFirstEditorBoolSet = true;
				m_bEditor = value;
				onClick();
			}
		}
		get {
			return m_bEditor;
		}
	}

	void Awake () {
		addEvents();
        // The search box stays hidden until the search tab is chosen.
        m_searchBox.Enable(false);
	}

	// The editor's list starts in editor mode, where button 3 lists the player's own editor levels.
	void Start () {
		if (Application.loadedLevelName == "LevelEditor")
			Editor = true;
	}

	private void setLabels(bool editor) {
		// For example, editor mode builds MENU_EDITOR_LVL_LOCAL for tab 0 and
		// MENU_EDITOR_LVL_PUBLISHED for tab 1, while driving mode builds MENU_DRIVE_LVL_OFFICIAL
		// and MENU_DRIVE_LVL_LOCAL.
		string prefix = editor ? "MENU_EDITOR_LVL_" : "MENU_DRIVE_LVL_";
		string suffix = !editor ? "OFFICIAL" : "LOCAL";
		m_arrButtons[0].Text = Localization.GetLocalizationItem(prefix + suffix).Text;
		
		suffix = !editor ? "LOCAL" : "PUBLISHED";
		m_arrButtons[1].Text = Localization.GetLocalizationItem(prefix + suffix).Text;

		suffix = !editor ? "MOST_PLAYED" : "FRIENDS";
		m_arrButtons[2].Text = Localization.GetLocalizationItem(prefix + suffix).Text;

		suffix = !editor ? "NEWEST" : "OWN";
		m_arrButtons[3].Text = Localization.GetLocalizationItem(prefix + suffix).Text;
		// Tabs 4 and 5 are hidden in editor mode, so they get labels only in driving mode. Tabs 6
		// and 7 are never relabelled here.
		if (!editor) {
		    m_arrButtons[4].Text = Localization.GetLocalizationItem(prefix + "BEST_RATED").Text;
		    m_arrButtons[5].Text = Localization.GetLocalizationItem(prefix + "SELF_CREATED").Text;
		}
    }

	private void addEvents() {
		for (int i = 0; i < m_arrButtons.Length; i++) {
			UIRadioBtn btn = m_arrButtons[i];
			btn.scriptWithMethodToInvoke = this;
			// Buttons call onClick by this string, so renaming the method silently disconnects
			// every tab.
			btn.methodToInvoke = "onClick";
		}
	}

	private void onClick() {
	    // The list view is restored first; only the search case turns it back off.
	    m_isPageSelect.gameObject.SetActive(true);
        m_searchBox.Enable(false);
	    m_levelContainerController.gameObject.SetActive(true);
		m_stLoading.gameObject.SetActive(true);

		// Each button whose Value is true is applied, in index order, and the edit filter follows
		// the current mode.
		for (int i = 0; i < m_arrButtons.Length; i++) {
			UIRadioBtn btn = m_arrButtons[i];
			if (btn.Value) {

				m_levelContainerController.EditFilter = Editor;

				switch (i) {
					case 0: // Official (the editor's list keeps those it may edit)
						m_levelContainerController.LevelLocation = UILevelContainerController.ELevelType.OFFICIAL;
						break;
                    case 1: // Published //Local
                        if (Editor)
                        {
                            m_levelContainerController.SetCommunity(ELevelSelectionMethod.PLAYER_IDS, IdentityHandler.PlayerId.ToString());
                        }
                        else {
                            m_levelContainerController.SetCommunity(ELevelSelectionMethod.DATE_PLAYED, EOrder.DESCENDING);
						}
						break;
					case 2: // Friends //Most Played
                        if (Editor)
                        {
                            m_levelContainerController.SetCommunity(ELevelSelectionMethod.PLAYER_IDS, SocialRequests.FriendFilter);
                        }
                        else {
                            m_levelContainerController.SetCommunity(ELevelSelectionMethod.PLAYCOUNT, EOrder.DESCENDING);
						}
						break;
                    case 3: // Own //Newest
                        if (Editor)
                        {
                            m_levelContainerController.LevelLocation = UILevelContainerController.ELevelType.EDITOR;
                        }
                        else {
                            m_levelContainerController.SetCommunity(ELevelSelectionMethod.DATE, EOrder.DESCENDING);
						}
						break;
                    case 4: // BEST_RATED
						m_levelContainerController.SetCommunity(ELevelSelectionMethod.RATING, EOrder.DESCENDING);
						break;
                    case 5: //SELF_CREATED
						m_levelContainerController.SetCommunity(ELevelSelectionMethod.PLAYER_IDS, IdentityHandler.PlayerId.ToString());
						break;
					case 6: // Search
					    // Search hides the page selector, the list and the loading label, and
					    // shows the search box instead.
					    m_isPageSelect.gameObject.SetActive(false);
                        m_levelContainerController.gameObject.SetActive(false);
                        m_searchBox.Enable(true);
						m_stLoading.gameObject.SetActive(false);
						break;
					case 7: // Friends
						m_levelContainerController.SetCommunity(ELevelSelectionMethod.PLAYER_IDS, SocialRequests.FriendFilter);
						break;
				}
			}
		}
	}
}
