/*
 * Lays out a grid of achievement tiles cloned from a prefab and fills one page of them from the
 * achievement list. Awake clones m_iCountX × m_iCountY tiles. Each OnEnable after the first
 * refills the current page: it hides every tile, then activates one tile per achievement on that
 * page in order and selects the first.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAchievementsContainerController : MonoBehaviour 
{
	
	[SerializeField]
	private int m_iSpacingX 						= 134;
	[SerializeField]
	private int m_iSpacingY 						= -134;
	
	[SerializeField]
	private int m_iCountX 					= 6;
	[SerializeField]
	private int m_iCountY 					= 3;
		
	[SerializeField]
	private UIAchievementsContainer m_uiacPrefab 	= null;
	
	private int m_iCount 							= 0;
	private int m_iCurrentPage 					= 0;
		
	List<UIAchievementsContainer> m_liAchievementContainers = null;

	bool m_bFirstStart = false;
	
	void Awake() 
	{
		createContainerElements();
	}
	

	void OnEnable()
	{
		// The prefab only serves as a template and never shows itself.
		m_uiacPrefab.gameObject.SetActive(false);
		
		// The first enable only sets the flag, so page data loads from the second enable onward.
		if(!m_bFirstStart)
		{
			m_bFirstStart = true;
			return;	
		}
		
		onPageChange(m_iCurrentPage);	
	}
	
	void createContainerElements()
	{
		if(m_liAchievementContainers == null) m_liAchievementContainers = new List<UIAchievementsContainer>();
		
		for(int i = 0, k = m_iCountY; i < k; i++)
		{
			for(int j = 0, l = m_iCountX; j < l; j++)
			{
				// Tile (row i, column j) sits at the prefab position plus (j * 134, i * -134) with
				// the defaults. Row 1, column 2 is offset by (268, -134), and rows grow downward.
				// Tiles are stored row by row, so the list index is i * m_iCountX + j.
				Vector3 pos = m_uiacPrefab.transform.position;
				pos.x += j * m_iSpacingX;
				pos.y += i * m_iSpacingY;
				
				GameObject clone = Instantiate(m_uiacPrefab.gameObject, pos, Quaternion.identity) as GameObject;
				UIAchievementsContainer uiac = clone.GetComponent<UIAchievementsContainer>();
				// Assigning the parent keeps the world position computed above.
				uiac.transform.parent = m_uiacPrefab.transform.parent;
				m_liAchievementContainers.Add(uiac);
			}
		}
	}
	
	void resetContainer()
	{
		m_iCount = 0;
	}
	
	void onPageChange(int value)
	{
		m_iCurrentPage = value;
		resetContainer();
		activateContainerElements(false);
		// The counter must reset and all tiles hide before loading, or the previous page's tiles
		// would stay visible.
		loadAchievementData(value);
	}
	
	void activateContainerElements(bool active)
	{
		foreach(UIAchievementsContainer uiac in m_liAchievementContainers)
		{
			uiac.gameObject.SetActive(active);	
		}
	}
	
	void loadAchievementData(int page)
	{
		List<Progression.AchievementGalvomex> achievements = Progression.GetAchievements();
		int totalCount = achievements.Count;
		// 6 * 3
		int containerCount = m_iCountX * m_iCountY;
		
		// With 6 × 3 = 18 tiles, page 2 covers indices 36..53, cut down to the list count. A page
		// past the end shows no tiles.
		int startIndex = page * containerCount;
		int endIndex = startIndex + containerCount;
		endIndex = totalCount < endIndex ? totalCount : endIndex;
		
		for(int i = startIndex; i < endIndex; i++)
		{
			elementLoaded(achievements[i]);	
		}
		
	}
	
	void elementLoaded(Progression.AchievementGalvomex achievement)
	{
		// m_iCount caps at the tile count, so surplus achievements are ignored instead of indexing
		// past the tile list.
		if(m_iCount < m_iCountX * m_iCountY)
		{
			UIAchievementsContainer uiac = m_liAchievementContainers[m_iCount];
			uiac.gameObject.SetActive(true);
			uiac.SetContainer(achievement);
			// The first tile of each page is selected so the detail text shows that page's first
			// achievement.
			if(m_iCount == 0) uiac.onSelect();
			m_iCount++;
		}
	}
}
