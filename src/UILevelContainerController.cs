using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Builds a fixed grid of tile copies and fills it page by page from official, editor or community
/// sources.
/// </summary>
public class UILevelContainerController : MonoBehaviour 
{
	[SerializeField]
	private UILevelContainer m_levelContainerStd;

	[SerializeField]
	private UIIntSelector m_pageSelector;
	
	[SerializeField]
	private SpriteText m_stLoading;
	
	/// <summary>
	/// Pixel offsets between tiles; a negative Y lays rows downward.
	/// </summary>
	private int m_iSpacingX = 175;
	private int m_iSpacingY = -150;
	private int m_iCountX = 5;
	private int m_iCountY = 3;

	private int m_iCount = 0;
	
	private int m_iCurrentPage = 0;
	private List<UILevelContainer> m_liLevelContainers;
	
	private ELevelType m_levelType;
    private ELevelSelectionMethod m_selectionMethod;
    private EOrder m_order;
    private string m_strFilter;


    public enum ELevelType
	{
		OFFICIAL,
		COMMUNITY,
		EDITOR
	}
	
	/// <summary>
	/// Gets or sets which kind of levels is loaded.
	/// This also triggers that the corresponding levels are loaded
	/// </summary>
	public ELevelType LevelLocation
	{
		get { return m_levelType;}
		set 
		{
			// Changing the type reloads from page 0. Setting the same type again reloads the
			// current page, except for community, which is loaded through SetCommunity.
			if (m_levelType != value)
			{
				m_levelType = value;
				onPageChange(0, m_levelType);
			
			}
			if (this.m_levelType == value)
			{
				if (this.m_levelType != ELevelType.COMMUNITY)
					onPageChange(m_iCurrentPage, this.m_levelType);
				
				m_stLoading.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether to show only the levels
	/// which can be edited by the player
	/// </summary>
	public bool EditFilter { get; set; }
	
	public void SetCommunity(ELevelSelectionMethod sel, EOrder ord)
    {
        m_pageSelector.gameObject.SetActive(false);
        m_pageSelector.MaxValue = 1;

        m_levelType = ELevelType.COMMUNITY;
        m_selectionMethod = sel;
        m_order = ord;
        m_strFilter = string.Empty;
        
        
        onPageChange(0, ELevelType.COMMUNITY);
    }
	
	public void SetCommunity(ELevelSelectionMethod sel, string filter)
    {
        m_pageSelector.gameObject.SetActive(false);
        m_pageSelector.MaxValue = 1;

        m_levelType = ELevelType.COMMUNITY;
        m_selectionMethod = sel;
        m_strFilter = filter;
        
        onPageChange(0, ELevelType.COMMUNITY);
    }

	/// <summary>
	/// Refresh the current page and reload the levels
	/// </summary>
    public void Refresh()
    {
        // Assigns the selected level to itself, which runs the LevelDataManager setter again
        // before the page reloads.
        LevelDataManager.SelectedLevelData = LevelDataManager.SelectedLevelData;
        onPageChange(m_iCurrentPage, m_levelType);
    }

	private void Awake()
	{
		m_levelType = ELevelType.OFFICIAL;
		m_levelContainerStd.ResetLevelData();
		
		//scale count up for wider displays
		if (Camera.mainCamera.aspect >= 1.7f)
		{
			m_iCountX = 7;
		}
		else if (Camera.mainCamera.aspect >= 1.5f)
		{
			m_iCountX = 6;
		}
		else
		{
			m_iCountX = 5;
		}
		
		createContainerElements();
    }

	private void OnEnable()
	{
		m_stLoading.gameObject.SetActive(false);
		// The template tile stays hidden; only its clones are shown.
		m_levelContainerStd.gameObject.SetActive(false);
		
		m_pageSelector.SetValueChangedDelegate(onSelectorChanged);
	}
	
	private void OnDisable()
	{
		m_pageSelector.RemoveValueChangedDelegate(onSelectorChanged);
	}
    
    private void OnDestroy()
    {
        //be sure we do not keep level data in memory
        LevelDataManager.ResetLevelData();
    }

	private void createContainerElements()
	{
		if (m_liLevelContainers == null)
			m_liLevelContainers = new List<UILevelContainer>();
		
		for (int y = 0; y < m_iCountY; ++y)
		{
			for (int x = 0; x < m_iCountX; ++x)
			{
				Vector3 pos = m_levelContainerStd.transform.position;
				pos.x += x * m_iSpacingX;
				pos.y += y * m_iSpacingY;

				// Each clone is placed at template position plus x*175, y*-150. For example,
				// column 2, row 1 sits 350 right of and 150 below the template.
				UILevelContainer child = (Instantiate(m_levelContainerStd.gameObject, pos, Quaternion.identity) as GameObject).GetComponent<UILevelContainer>();
				child.transform.parent = m_levelContainerStd.transform.parent;
				
				m_liLevelContainers.Add(child);
			}
		}
	}
	
	private void onSelectorChanged(int value)
	{
		//-1 because single page is 0 and page selector start with 1
		m_iCurrentPage = value > 0 ? value-1 : 0;

		//load next/prev page
		onPageChange(m_iCurrentPage, m_levelType);
	}
	
	private void onPageChange(int value, ELevelType type)
	{
		m_iCurrentPage = value;
		m_iCount = 0;
		
		//show loading text
		m_stLoading.gameObject.SetActive(true);
		
		//deactivate all elements to see if we have enough to show
		activateContainerElements(false);
		
		//delete downloaded textures when switching pages to reduce memory
		LevelDataManager.ClearTextures();
		
		switch (type)
		{
			case ELevelType.OFFICIAL:
				loadOfficialLevels(value);
			break;

			case ELevelType.COMMUNITY:
				loadCommunityLevels(value);
			break;
			
			case ELevelType.EDITOR:
				loadEditorLevels(value);
			break;
		}
	}
	
	private void activateContainerElements(bool active)
	{
		foreach (UILevelContainer item in m_liLevelContainers)
		{
			item.gameObject.SetActive(active);
		}
	}

	private void loadOfficialLevels(int page)
	{
		//get all official levels (is stored in local list of manager component)
		LevelData[] officialLevels = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL);
		
		//filter local array of level datas when only showing the user edited ones
		if (officialLevels != null && EditFilter)
		{
			// With EditFilter, only levels the player may edit are kept: open to everyone,
			// friends-only where the author follows the player, or the player's own.
			officialLevels = officialLevels.Where(d => d.EditFlag == EditFlags.EVERYPONY ||
				    									   (d.EditFlag == EditFlags.FRIENDS && SocialRequests.FollowedBy(d.Author)) ||
				                                        d.Author == IdentityHandler.PlayerId).ToArray();
		}

		int officialCount = officialLevels == null ? 0 : officialLevels.Length;
		
		//calculate how many pages we have
		int maxPages = Mathf.CeilToInt((float)officialCount / (m_iCountX * m_iCountY));
		
		//activate and setup page selector
		m_pageSelector.gameObject.SetActive(true);
		m_pageSelector.MinValue = 1;
		m_pageSelector.MaxValue = maxPages > 0 ? maxPages : 1;
		m_pageSelector.Value = page + 1;
		
		int containerCount = m_iCountX*m_iCountY;
		int start = page * containerCount;
		int end   = start + containerCount;

		//make sure we do not cross the array range of available levels
		//end is exclusive and handling to small countX*countY values
		end = officialCount < end ? officialCount : end;
		
		//no levels loaded yet...
		m_stLoading.gameObject.SetActive(false);
		
		if (officialLevels == null)
		    return;
		
		for (int i = start; i < end; ++i)
		{
			elementLoaded(officialLevels[i], true);
		}
	}

	/// <summary>
	/// Same paging as loadOfficialLevels, over the player's local editor levels.
	/// </summary>
	private void loadEditorLevels(int page)
	{
		//get all editor levels (is stored in local list of manager component)
		LevelData[] editorLevels = LevelDataManager.GetLevelData(ELevelLocation.EDITOR);

		//filter local array of level datas when only showing the user edited ones
		if (editorLevels != null && EditFilter)
		{
			editorLevels = editorLevels.Where(d => d.EditFlag == EditFlags.EVERYPONY ||
													  (d.EditFlag == EditFlags.FRIENDS && SocialRequests.FollowedBy(d.Author)) ||
													   d.Author == IdentityHandler.PlayerId).ToArray();
		}
		
		int editorCount = editorLevels == null ? 0 : editorLevels.Length;
		
		//calculate how many pages we have
		int maxPages = Mathf.CeilToInt((float)editorCount / (m_iCountX * m_iCountY));
		
		//activate and setup page selector
		m_pageSelector.gameObject.SetActive(true);
		m_pageSelector.MinValue = 1;
		m_pageSelector.MaxValue = maxPages > 0 ? maxPages : 1;
		m_pageSelector.Value = page + 1;
		
		int containerCount = m_iCountX*m_iCountY;
		int start = page * containerCount;
		int end   = start + containerCount;

		//make sure we do not cross the array range of available levels
		//end is exclusive and handling to small countX*countY values
		end = editorCount < end ? editorCount : end;
		
		//no levels loaded yet...
		m_stLoading.gameObject.SetActive(false);
		
		if (editorLevels == null)
		    return;
		
		for (int i = start; i < end; ++i)
		{
			elementLoaded(editorLevels[i], true);
		}
	}

	private void loadCommunityLevels(int page)
	{
		//number of pages starts with 1
		m_pageSelector.MinValue = 1;
		m_pageSelector.Value = page + 1;
		
		int containerCount = m_iCountX*m_iCountY;
		int start = page * containerCount;
		
        // Searches by name or player use the filter text; all other methods ask the server for an
        // ordered list.
        if (m_selectionMethod == ELevelSelectionMethod.PLAYER_IDS || m_selectionMethod == ELevelSelectionMethod.PLAYERNAME || m_selectionMethod == ELevelSelectionMethod.NAME)
		    MapRequests.GetTracksFiltered(m_selectionMethod, m_strFilter, start, containerCount, OnCommunityLevelsLoaded, EditFilter);
        else
            MapRequests.GetTracksOrdered(m_selectionMethod, m_order, start, containerCount, OnCommunityLevelsLoaded);
    }
    
    private void OnCommunityLevelsLoaded(LevelData[] tracks)
    {
		//activate and setup page selector
		m_pageSelector.gameObject.SetActive(true);		
		// The page count comes from the server's total, not from the returned batch.
		m_pageSelector.MaxValue = Mathf.CeilToInt((float)MapRequests.TotalTrackCount / (m_iCountX*m_iCountY));

		//no levels loaded yet...
		m_stLoading.gameObject.SetActive(false);
	
		for (int i = 0; i < tracks.Length; ++i)
        {
			elementLoaded(tracks[i]);
		}
    }
	
	/// <summary>
	/// Fills the next free tile; extra results beyond one page are ignored.
	/// </summary>
	private void elementLoaded(LevelData data, bool official = false)
	{
		if (m_iCount < m_iCountX*m_iCountY)
		{
			UILevelContainer container = m_liLevelContainers[m_iCount];

			container.gameObject.SetActive(true);
			container.SetContainer(data, official, m_selectionMethod);

			 m_iCount++;
		}
	}
	
	/// <summary>
	/// Takes a JSON list of ratings and playcounts keyed by track id and re-renders matching tiles.
	/// Malformed entries are skipped one by one.
	/// </summary>
	private void localDynamicDataReceived(string json)
	{
		Dictionary<int, RatingItem> items = new Dictionary<int, RatingItem>();
		
		List<object> objects = Json.Deserialize(json) as List<object>;
		if (objects != null)
		{
			for (var i = 0; i < objects.Count; i++)
			{
				try
				{
					Dictionary<string, object> d = (Dictionary<string, object>) objects[i];
					int trackId = int.Parse((string) d["TrackId"]);
					float rating = float.Parse((string)d["Rating"], CultureInfo.InvariantCulture);
					int ratingCount = int.Parse((string) d["RatingCount"]);
					int playcount = int.Parse((string)d["Playcount"]);
					items[trackId]= new RatingItem()
					{
						Rating = rating / Config.LEVEL_MAX_RATING,
						RatingCount = ratingCount,
						Playcount = playcount
					};
				}
				catch{}
			}
		}
		
		for (int i = 0; i < m_liLevelContainers.Count; i++)
		{
			LevelData trackData = m_liLevelContainers[i].ConnectedLevelData;
			if (trackData == null) continue;
			int trackId = trackData.Id; 
			RatingItem rt;
			items.TryGetValue(trackId, out rt);
			if (rt!=null) {
				trackData.Rating = rt.Rating;
				trackData.RatingCount = rt.RatingCount;
				trackData.Playcount = rt.Playcount;
				m_liLevelContainers[i].SetContainer(trackData, trackData.Location == ELevelLocation.OFFICIAL, ELevelSelectionMethod.NAME, true);
			}
		}
		
	}
	
	class RatingItem
	{
		public float Rating;
		public int RatingCount;
		public int Playcount;
	}
}
