/*
 * Binds two sliders to the user level width and height in Config. Dragging converts each slider
 * fraction to a size, snaps it to a multiple of four within the minimum and maximum, stores it and
 * rewrites both labels; releasing the pointer moves the sliders to the snapped sizes. Handlers are
 * registered while enabled and removed when disabled.
 */
using UnityEngine;

public class EditorNewSliderController : MonoBehaviour {
	[SerializeField]
	private UISlider m_sliderSizeX;
	[SerializeField]
	private SpriteText m_sliderTextX;
	[SerializeField]
	private UISlider m_sliderSizeY;
	[SerializeField]
	private SpriteText m_sliderTextY;
	
	void Start() {
		updateAllSliders();
		updateTextfields();
	}
	
	void OnEnable() {
		registerEvents();
		updateAllSliders();
		updateTextfields();
		
	}
	void OnDisable() {
		deregisterEvents();
	}
	
	private void updateAllSliders() {
		updateSingleSliderValue(ref m_sliderSizeX, Config.USER_LEVEL_SIZE_X, Config.MAX_LEVEL_SIZE);
		updateSingleSliderValue(ref m_sliderSizeY, Config.USER_LEVEL_SIZE_Y, Config.MAX_LEVEL_SIZE);
	}
	
	private void updateSingleSliderValue(ref UISlider slider, int size, int maxSize) {
		// Size as a fraction of the maximum, e.g. 52 of 100 gives 0.52.
		float value = (float)size / maxSize;
		slider.Value = value;
		slider.defaultValue = value;
	}
	
	private void updateTextfields() {
		string[] parts;
		// Keeps only the label text before the first colon, e.g. "Width: 40" becomes "Width: 52".
		parts = m_sliderTextX.Text.Split(':');
		m_sliderTextX.Text = parts[0] + ": " + Config.USER_LEVEL_SIZE_X;
		parts = m_sliderTextY.Text.Split(':');
		m_sliderTextY.Text = parts[0] + ": " + Config.USER_LEVEL_SIZE_Y;
	}
	
	private void registerEvents() {
		m_sliderSizeX.SetValueChangedDelegate(sliderValueChanged);
		m_sliderSizeY.SetValueChangedDelegate(sliderValueChanged);
		m_sliderSizeX.SetInputDelegate(onSliderInput);
		m_sliderSizeY.SetInputDelegate(onSliderInput);
	}
	private void deregisterEvents() {
		m_sliderSizeX.RemoveValueChangedDelegate(sliderValueChanged);
		m_sliderSizeY.RemoveValueChangedDelegate(sliderValueChanged);
		m_sliderSizeX.RemoveInputDelegate(onSliderInput);
		m_sliderSizeY.RemoveInputDelegate(onSliderInput);
	}
	
	private void sliderValueChanged(IUIObject obj) {
		
		int stepping = 4;
		int sizeX = Mathf.RoundToInt(m_sliderSizeX.Value * Config.MAX_LEVEL_SIZE);
		int sizeY = Mathf.RoundToInt(m_sliderSizeY.Value * Config.MAX_LEVEL_SIZE);
		
		// With a maximum of 100, a value of 0.53 gives 53, then 13.25 rounds to 13 and times four
		// gives 52; Mathf.RoundToInt rounds halves to the even integer.
		sizeX = Mathf.RoundToInt((float)sizeX / stepping) * stepping;
		sizeY = Mathf.RoundToInt((float)sizeY / stepping) * stepping;
		
		sizeX = Mathf.Clamp(sizeX, Config.MIN_LEVEL_SIZE, Config.MAX_LEVEL_SIZE);
		sizeY = Mathf.Clamp(sizeY, Config.MIN_LEVEL_SIZE, Config.MAX_LEVEL_SIZE);
		
		Config.USER_LEVEL_SIZE_X = sizeX;
		Config.USER_LEVEL_SIZE_Y = sizeY;
		
		updateTextfields();
	}
	
	private void onSliderInput( ref POINTER_INFO info ) {
		if( info.evt == POINTER_INFO.INPUT_EVENT.RELEASE ) {
			updateAllSliders();
		}
	}
}
