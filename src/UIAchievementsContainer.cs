/*
 * Renders one achievement tile. SetContainer picks a colored or grayscale shader with the unlocked
 * or locked graphic and shows percent progress. It also binds the radio button to onSelect, which
 * writes the name and description into the text fields. Hidden achievements that are not yet
 * completed are masked with "???". OnDestroy unloads the achievement graphics through Resources.
 */
using UnityEngine;

public class UIAchievementsContainer : MonoBehaviour 
{
	[SerializeField]
	UIRadioBtn m_btnPreview = null;
	
	[SerializeField]
	SpriteText m_stName = null;
	
	[SerializeField]
	SpriteText m_stDescription = null;
	
	Progression.AchievementGalvomex m_achievement = null;

	public void SetContainer(Progression.AchievementGalvomex achievement)
	{
		m_achievement = achievement;
		
		if(achievement.Completed)
		{
			// A new material is created only when none exists. Otherwise just its shader is
			// swapped, so one material flips between colored and grayscale as completion changes.
			if(m_btnPreview.renderer.material == null)
			{
				Shader shader = Shader.Find ("Sprite/Vertex Colored, Fast");
				m_btnPreview.renderer.material = new Material(shader);
				m_btnPreview.renderer.material.shader = shader;
			}
			else
			{
				m_btnPreview.renderer.material.shader = Shader.Find ("Sprite/Vertex Colored, Fast");
			}
			m_btnPreview.renderer.material.SetTexture("_MainTex", achievement.UnlockedGraphic);
		}
		else
		{
			
			if(m_btnPreview.renderer.material == null)
			{
				Shader shader = Shader.Find ("Sprite/Grayscale, Fast");
				m_btnPreview.renderer.material = new Material(shader);
				m_btnPreview.renderer.material.shader = shader;
			}
			else
			{
				m_btnPreview.renderer.material.shader = Shader.Find ("Sprite/Grayscale, Fast");
			}
			m_btnPreview.renderer.material.SetTexture("_MainTex", achievement.LockedGraphic);
		}
		
		m_btnPreview.scriptWithMethodToInvoke = this;
        // Binding by name string means renaming onSelect silently breaks the selection.
        m_btnPreview.methodToInvoke = "onSelect";
		
		// The int cast truncates, so 99.9 shows as "99%". Completed tiles show no text.
		if(achievement.PercentComplete >= 100) 			m_btnPreview.Text = string.Empty;
		else								m_btnPreview.Text = ((int)(achievement.PercentComplete)).ToString() + "%";
	}
	
	public void onSelect()
	{
		// Setting Value marks this radio button as selected, including when the controller
		// auto-selects a page's first tile.
		m_btnPreview.Value = true;
		
		if(m_achievement.Hidden && !m_achievement.Completed)
		{
			m_stName.Text 			= "???"; 
			m_stDescription.Text 	= "???";
		}
		else
		{
			m_stName.Text 			= m_achievement.Name;
			m_stDescription.Text	= m_achievement.Description;
		}
	}
	
	
	void OnDestroy()
	{
		// Each tile's OnDestroy walks every achievement, not only its own, and unloads both
		// graphics of each.
		Progression
			.GetAchievements(null) // no grouping to get full list
			.ForEach(ach => 
		{ 
			if(ach.LockedGraphic 		!= null) 	Resources.UnloadAsset(ach.LockedGraphic);
			if(ach.UnlockedGraphic 	!= null) 	Resources.UnloadAsset(ach.UnlockedGraphic);
		});
	}
	
}
