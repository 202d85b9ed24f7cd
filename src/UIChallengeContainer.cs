/*
 * Shows the social challenges in a scroll list, two per row, filtered to either all challenges or
 * only those from followed challengers. Each ChallengesUpdated event redraws the list with the
 * remembered filter, and m_bFriendsSelected is that filter. Enabling the panel clears the list,
 * hooks up the refresh button, requests new data and resets the filter to global. When nothing is
 * left to show, an info text is shown in place of the rows.
 */
using UnityEngine;
using System.Linq;

public class UIChallengeContainer : MonoBehaviour {
	[SerializeField]
	UIScrollList 					m_uiChallengeList;
	[SerializeField]
	UIMainMenuChallengeItems 		m_uiChallengeItem;
	
	[SerializeField]
	UIRadioBtn						m_btnGlobal;
	[SerializeField]
	UIRadioBtn						m_btnBuddies;
	
	[SerializeField]
	UIButton						m_btnRefresh;
	
	[SerializeField]
	SpriteText						m_stChallengeInfo;
	
	bool m_bFriendsSelected;
	
	void Awake()
	{
		Transform scrollbar = transform.FindChild("02b_Scrollbar");
		
		// The child scrollbar is looked up by name and hidden if it exists.
		if(scrollbar != null)
		{
			scrollbar.gameObject.SetActive(false);
		}
	}
	
	void Start ()
	{
		m_bFriendsSelected = false;
		
		// Every challenge update redraws the list with the selected filter.
		SocialRequests.ChallengesUpdated += onChallengesUpdated;
		SocialRequests.UpdateChallenges();
	}
	
	void OnDestroy()
	{
		SocialRequests.ChallengesUpdated -= onChallengesUpdated;
	}
	
	void OnEnable()
	{
		m_uiChallengeList.ClearList(true);
		
		m_btnRefresh.scriptWithMethodToInvoke = this;
		m_btnRefresh.methodToInvoke = "onButtonRefresh";

        m_stChallengeInfo.gameObject.SetActive(false);

        SocialRequests.UpdateChallenges();
        // Each time the panel is enabled the filter returns to global, even if friends was
        // selected before.
        onButtonGlobal();
	}
	
	void onButtonRefresh()
	{
		SocialRequests.UpdateChallenges();
	}
	
	void onChallengesUpdated()
	{
		updateChallenges(m_bFriendsSelected);
	}
	
	void onButtonGlobal()
	{
		m_bFriendsSelected = false;
		    
		updateChallenges(false);
	}
	
	void onButtonFriends()
	{
		m_bFriendsSelected = true;
		    
		updateChallenges(true);
	}
	
	void updateChallenges(bool friends = false)
	{
		m_uiChallengeList.ClearList(true);

		int count = 0;
		UIMainMenuChallengeItems currItem = null;

	    ChallengeItem[] challenges = SocialRequests.Challenges;

	    // The friends filter keeps only challenges whose challenger passes
	    // SocialRequests.Following; a null array is left as null.
	    if (friends && challenges != null)
	    {
	        challenges = challenges.Where(item => SocialRequests.Following(item.Challenger)).ToArray();    
	    }

        // Both a null array and an empty array, including one emptied by the friends filter, end
        // here with the info text shown and no rows.
        if (challenges == null || challenges.Length == 0)
	    {
            m_stChallengeInfo.gameObject.SetActive(true);
            return;
	    }
	    else
	    {
            m_stChallengeInfo.gameObject.SetActive(false);
	    }
        
	    foreach(ChallengeItem challenge in challenges)
	    {
    	    // Rows hold two challenges. An even count makes a new row, fills its left slot and
    	    // hides its right slot; an odd count fills the right slot of that row. With 3
    	    // challenges: count 0 makes row one, count 1 fills its right slot, and count 2 makes
    	    // row two, whose right slot stays hidden.
    	    if(count % 2 == 0)
        	{
            	GameObject row = Instantiate(m_uiChallengeItem.gameObject) as GameObject;
            	m_uiChallengeList.AddItem(row);
            	currItem = row.GetComponent<UIMainMenuChallengeItems>();
            
            	currItem.ChallengeItem00.Setup(challenge.Challenger, challenge.PlayerName, challenge.Track, challenge.TrackName, Tools.GetFormattedTimeInMinutes(challenge.TimeToBeat), challenge.ChallengeTime, challenge.OfficialTrack);
            
            	currItem.ChallengeItem01.gameObject.SetActive(false);
        	}
        	else
        	{
            	currItem.ChallengeItem01.gameObject.SetActive(true);
            	currItem.ChallengeItem01.Setup(challenge.Challenger, challenge.PlayerName, challenge.Track, challenge.TrackName, Tools.GetFormattedTimeInMinutes(challenge.TimeToBeat), challenge.ChallengeTime, challenge.OfficialTrack);
        	}
            
        	count++;
	    }
	}
}
