/*
 * Keeps three volume sliders in step with saved player preferences and forwards every slider
 * change to the sound system. On enable, the sliders are filled from stored values and one shared
 * change handler is attached. On disable, that handler is removed, so it is attached only while
 * the object is enabled.
 */
using UnityEngine;

public class SoundSliderController : MonoBehaviour
{
	[SerializeField]
	private UISlider m_masterSlider;
	[SerializeField]
	private UISlider m_musicSlider;
	[SerializeField]
	private UISlider m_sfxSlider;
	
	private void OnEnable()
	{
		// Without a sound system, the sliders keep their current values and no handler is
		// attached, but OnDisable still removes the handlers.
		if(SoundSystem.Instance == null)
			return;
		
		// Value and defaultValue read the same key with a fallback of 1.0, so a first run shows
		// full volume.
		m_masterSlider.Value = PlayerPrefs.GetFloat("RAB_MasterVolume",1.0f);
		m_masterSlider.defaultValue = PlayerPrefs.GetFloat("RAB_MasterVolume",1.0f);
		
		m_musicSlider.Value = PlayerPrefs.GetFloat("RAB_MusicVolume",1.0f);
		m_musicSlider.defaultValue = PlayerPrefs.GetFloat("RAB_MusicVolume",1.0f);
		
		m_sfxSlider.Value = PlayerPrefs.GetFloat("RAB_SFXVolume",1.0f);
		m_sfxSlider.defaultValue = PlayerPrefs.GetFloat("RAB_SFXVolume",1.0f);
		
		m_masterSlider.SetValueChangedDelegate(volumeChanged);
		m_musicSlider.SetValueChangedDelegate(volumeChanged);
		m_sfxSlider.SetValueChangedDelegate(volumeChanged);
	}
	
	private void OnDisable()
	{
		m_masterSlider.RemoveValueChangedDelegate(volumeChanged);
		m_musicSlider.RemoveValueChangedDelegate(volumeChanged);
		m_sfxSlider.RemoveValueChangedDelegate(volumeChanged);

	}
	
	/// <summary>
	/// All three sliders share this handler. Whichever slider moved, the current values of all
	/// three are pushed together.
	/// </summary>
	private void volumeChanged(IUIObject obj)
	{
		SoundSystem.Instance.AdjustVolume(m_masterSlider.Value, m_musicSlider.Value, m_sfxSlider.Value);
	}
}
