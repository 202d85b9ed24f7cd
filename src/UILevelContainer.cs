/*
 * Shows one level's preview, name, author, medal and rating in a menu slot, and keeps a static
 * list of every enabled container. Awake clears the slot to a loading label. SetContainer fills it
 * from a LevelData and stores that data in ConnectedLevelData as its last step. Subclasses extend
 * SetContainer and the onEnabled hook, and OnEnable and OnDisable add and remove the instance from
 * the shared list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILevelContainer : MonoBehaviour 
{
	public LevelData ConnectedLevelData { get; private set; }
	
	[SerializeField]
	protected UIButton m_btnLevelPreview;

	[SerializeField]
	protected Renderer m_rendPreview;

	[SerializeField]
	protected UIRatingDisplay m_rdLevelRating;

	[SerializeField]
	protected PackedSprite[] m_arrBtnLevelRankings;

	[SerializeField]
	protected SpriteText m_stLevelName;

	[SerializeField]
	protected SpriteText m_stLevelAuthor;

	/// <summary>
	/// Shared by every instance and subclass and created lazily on the first enable; the Contains
	/// check keeps an object listed once even if OnEnable runs again.
	/// </summary>
	protected static List<UILevelContainer> m_liLevelContainers;
    
    protected bool m_bLocalTabSelected = false;

	private void Awake()
	{
		ResetLevelData();
	}
    
	private void OnEnable()
	{
		if (m_liLevelContainers == null)
			m_liLevelContainers = new List<UILevelContainer>();

		if (!m_liLevelContainers.Contains(this))
			m_liLevelContainers.Add(this);

		onEnabled();
	}
    
    protected virtual void onEnabled()
    {
    }
    
    private void OnDisable()
    {       
		m_liLevelContainers.Remove(this);
	}
    
    public virtual void SetContainer(LevelData levelDat, bool official, ELevelSelectionMethod selectionMethod = ELevelSelectionMethod.NAME, bool localSelected = false, bool displayMedals = true)
	{
		if (levelDat == null)
			return;

        // Hides all medal sprites first so a slot reused for another level does not keep the
        // previous level's medal; at most one is turned back on below.
        setRankingActive(false);
        
        m_bLocalTabSelected = localSelected;
        
        if (levelDat.Location == ELevelLocation.EDITOR)
            m_bLocalTabSelected = true;

		if (m_btnLevelPreview != null)
			m_btnLevelPreview.controlIsEnabled = true;
		// The colored shader is set on every call, so a slot that showed a locked level earlier
		// does not stay grayscale.
		if (m_rendPreview != null)
			m_rendPreview.material.shader = Shader.Find("Sprite/Vertex Colored, Fast");
					 
		if (levelDat.Location == ELevelLocation.OFFICIAL)
		{
			// Locked official levels get a gray preview, a disabled button and no medal. Unlocked
			// ones show the sprite at index 0, 1 or 2 for bronze, silver or gold, so the array
			// needs at least three entries.
			if (!levelDat.Unlocked)
			{
				if (m_rendPreview != null)
					m_rendPreview.material.shader = Shader.Find("Sprite/Grayscale, Fast");
                
                if (m_btnLevelPreview != null)
                    m_btnLevelPreview.controlIsEnabled = false;
					
			} else if (levelDat.Ranking == ELevelRanking.BRONZE)
				m_arrBtnLevelRankings[0].gameObject.SetActive(true);
								
			else if (levelDat.Ranking == ELevelRanking.SILVER)
				m_arrBtnLevelRankings[1].gameObject.SetActive(true);
				
			else if (levelDat.Ranking == ELevelRanking.GOLD)
				m_arrBtnLevelRankings[2].gameObject.SetActive(true);
		}	
		
		if (m_rendPreview != null)
			m_rendPreview.material.SetTexture("_MainTex", levelDat.Preview);

		bool officialOrEditor = (levelDat.Location == ELevelLocation.EDITOR || levelDat.Location == ELevelLocation.OFFICIAL);

		m_stLevelName.Text = levelDat.Name;
		// Community levels show the rating and a formatted vote count; official and editor levels
		// hide the rating widget.
		if (!officialOrEditor)
		{
			m_rdLevelRating.gameObject.SetActive(true);
			m_rdLevelRating.Value = levelDat.Rating;
			m_rdLevelRating.Text = Tools.GetFormattedCount(levelDat.RatingCount);
		}
		else if (m_rdLevelRating != null)
			m_rdLevelRating.gameObject.SetActive(false);
        
		if (m_stLevelAuthor != null)
			m_stLevelAuthor.Text = "by " + levelDat.AuthorName;
            
        // Set last and only for non-null data, so subclasses that call the base first can read it
        // once it returns.
        ConnectedLevelData = levelDat;
    }

	public void ResetLevelData()
	{
		// Cleared so code that reads ConnectedLevelData treats the slot as empty until
		// SetContainer runs again.
		ConnectedLevelData = null;

		//show loading instead of name
		m_stLevelName.Text = Localization.GetLocalizationItem("GENERAL_LOADING").Text;
	}
    
    private void setRankingActive(bool active)
    {
        for (int i = 0; i < m_arrBtnLevelRankings.Length; ++i)
        {
            // Null array entries are skipped rather than throwing.
            if (m_arrBtnLevelRankings[i] != null && m_arrBtnLevelRankings[i].gameObject != null)
                m_arrBtnLevelRankings[i].gameObject.SetActive(active);
        }
    }
}
