/*
 * Achievement popup that shows the name and graphic on panel 0 for three seconds. If a car name
 * was given, it then shows panel 1 with that name for three more seconds before dismissing. Show
 * cancels both pending timers, so a new achievement restarts the sequence.
 */
using UnityEngine;

public class UIAchievementDisplay : MonoBehaviour {
	
	[SerializeField]
	UIPanelManager m_pmThis = null;
	
	[SerializeField]
	SpriteText m_stName = null;	
	
	[SerializeField]
	Renderer m_rendAchievement = null;
	
	[SerializeField]
	SpriteText m_stCar = null;
	
	[SerializeField]
	Renderer m_rendCar = null;
	
	string m_strCar = null;
	
	Progression.AchievementGalvomex m_achievement = null;
	
	public void Show(Progression.AchievementGalvomex achievement, string car = null)
	{
		CancelInvoke("dismissThis");
		CancelInvoke("dismissSecond");
		
		m_strCar = car;
		m_achievement = achievement;
		
		m_stName.Text = achievement.Name;
		
		m_rendAchievement.material.SetTexture("_MainTex", achievement.UnlockedGraphic);
		
		m_pmThis.BringIn(0);
		
		Invoke("dismissThis", 3.0f);
	}
	
	void dismissThis()
	{
		// A null or empty car name skips the second panel and dismisses straight away.
		if(!string.IsNullOrEmpty(m_strCar))
		{
			m_stCar.Text = m_strCar;
			
			// The car panel reuses the achievement's unlocked graphic.
			m_rendCar.material.SetTexture("_MainTex", m_achievement.UnlockedGraphic);
			
			m_pmThis.BringIn(1);
		
			Invoke("dismissSecond", 3.0f);
			return;
		}
		m_pmThis.Dismiss();
	}
	
	void dismissSecond()
	{
		m_pmThis.Dismiss();
	}
}
