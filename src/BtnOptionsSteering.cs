/*
 * Shows the saved touch steering and throttle layouts on two toggle buttons whenever the options
 * object is enabled. If MogaInput reports a connected controller, the object deactivates itself
 * and does nothing else. Otherwise it reads both layouts from PlayerPrefs in setupStates, maps
 * each one to a named toggle state, and then zeroes the box colliders of both toggles.
 */
using UnityEngine;

//=====================================================================

/// <summary>
/// Btn options steering.
/// </summary>
public class BtnOptionsSteering : MonoBehaviour
{
	#region -  Inspector variables  ------------------------------------

	[SerializeField]
	private UIStateToggleBtn				m_uiBtnSteering					= null;
	[SerializeField]
	private UIStateToggleBtn				m_uiBtnThrottle					= null;
	[SerializeField]
	private SpriteText						m_stSetupNotAvailable			= null;
	[SerializeField]
	private UIButton						m_btnSetup						= null;
	[SerializeField]
	private GameObject						m_goCache						= null;

	#endregion

	#region -  Private variables  --------------------------------------

	/// <summary>
	/// Holds the last layouts read by setupStates; the initial values match the PlayerPrefs
	/// defaults, so they stand until OnEnable runs.
	/// </summary>
	ScreenInputController.ETouchSteeringType m_steeringType					= ScreenInputController.ETouchSteeringType.JOYSTICK;
	ScreenInputController.ETouchThrottleBrakeType m_throttleType			= ScreenInputController.ETouchThrottleBrakeType.SCREEN;
	bool									m_bSetupComplete				= false;

	#endregion

	#region -  Event handlers  -----------------------------------------

	private void OnEnable()
	{
		bool controller = MogaInput.GetControllerState() == MogaInput.ControllerState.Connected;
		// Deactivating the object from inside its own OnEnable leaves it disabled, and the return
		// below then skips reading the layouts.
		gameObject.SetActive(!controller);

		if (controller)
			return;

		// Disable some stuff if we're not in the main menu.
		if (Application.loadedLevelName != "MainMenu")
		{
			m_goCache.SetActive(false);
			m_stSetupNotAvailable.gameObject.SetActive(false);
		}
		else
		{
			m_stSetupNotAvailable.gameObject.SetActive(false);
		}

		// Disable colliders for the state toggles.
		setupStates();
		((BoxCollider)m_uiBtnSteering.collider).size = Vector3.zero;
		((BoxCollider)m_uiBtnThrottle.collider).size = Vector3.zero;
	}

	#endregion

	#region -  Private functions  --------------------------------------

	private void setupStates()
	{
		// Steering
		m_steeringType = (ScreenInputController.ETouchSteeringType)PlayerPrefs.GetInt("RAB_SteeringType", (int)ScreenInputController.ETouchSteeringType.JOYSTICK);
		// Both layouts come from PlayerPrefs with defaults of JOYSTICK and SCREEN, cast directly to
		// the enum, so a saved value is never range-checked.
		m_throttleType = (ScreenInputController.ETouchThrottleBrakeType)PlayerPrefs.GetInt("RAB_ThrottleType", (int)ScreenInputController.ETouchThrottleBrakeType.SCREEN);

		// If the saved steering value matches none of the three cases below, for example an
		// out-of-range integer, the key stays empty.
		string stateKey = string.Empty;
		switch (m_steeringType)
		{
		case ScreenInputController.ETouchSteeringType.BUTTONS:
			stateKey = "SteerButtons";
			break;
		case ScreenInputController.ETouchSteeringType.JOYSTICK:
			stateKey = "SteerJoystick";
			break;
		case ScreenInputController.ETouchSteeringType.SLIDER:
			stateKey = "SteerSlider";
			break;
		}

		// Each key must match a state name defined on the toggle button, such as "SteerJoystick".
		m_uiBtnSteering.SetToggleState(stateKey, true);

		// Throttle
		stateKey = "Throttle";
		// The throttle key is built by appending a suffix to "Throttle", so SLIDER_INVERTED gives
		// "ThrottleSliderInverted", and an unmatched value leaves just "Throttle".
		if (m_throttleType == ScreenInputController.ETouchThrottleBrakeType.SCREEN)
		{
			stateKey += "Screen";
		}
		else
		{
			switch (m_throttleType)
			{
			case ScreenInputController.ETouchThrottleBrakeType.SLIDER:
				stateKey += "Slider";
				break;
			case ScreenInputController.ETouchThrottleBrakeType.BUTTONS:
				stateKey += "Buttons";
				break;
			case ScreenInputController.ETouchThrottleBrakeType.SLIDER_INVERTED:
				stateKey += "SliderInverted";
				break;
			}
		}

		m_uiBtnThrottle.SetToggleState(stateKey, true);
	}

	#endregion
}
