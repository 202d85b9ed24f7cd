/*
 * Turns touch UI widgets into the SteeringAxis, Throttle and Brake values of the input base class.
 * When a MOGA controller is connected, the on-screen slider and joystick are hidden and both
 * control types are forced to BUTTONS. The steering and throttle/brake types come from
 * ControlsSetup and, outside the controls configuration scene, from PlayerPrefs. Each FixedUpdate
 * reads the slider and joystick widgets, while buttons call back into this class by method name.
 */
using UnityEngine;
using System.Collections;

// das hier ist die Inputklasse für Touch-Input

public class ScreenInputController : InputControllerBase
{
	public enum ETouchSteeringType
	{
		SLIDER = 0,
		BUTTONS,
		JOYSTICK
	}
	public enum ETouchThrottleBrakeType
	{
		SLIDER = 0,
		BUTTONS,
		SCREEN,
		SLIDER_INVERTED
	}

	private ETouchSteeringType m_steeringType = ETouchSteeringType.SLIDER;
	private ETouchThrottleBrakeType m_throttleBrakeType = ETouchThrottleBrakeType.BUTTONS;

	public ETouchSteeringType TouchSteerType { get { return m_steeringType; } }
	public ETouchThrottleBrakeType TouchBrakeType { get { return m_throttleBrakeType; } }

	[SerializeField] UISlider m_uiSteeringSlider;
	[SerializeField] UIJoystick m_uiSteeringJoystick;
	[SerializeField] UISlider m_uiThrottleBrakeSlider;
	[SerializeField] UISlider m_uiThrottleBrakeSliderInverted;
	[SerializeField] UIButton m_uiBtnThrottle;
	[SerializeField] UIButton m_uiBtnBrake;
	[SerializeField] UIButton m_uiBtnBrakeScreen;
	[SerializeField] UIButton m_uiBtnSteerLeft;
	[SerializeField] UIButton m_uiBtnSteerRight;
	
	private bool m_bJoystickBackwards = false;

    /// <summary>
    /// Used on the steering slider after its 0..1 value is mapped to -1..1. The end keys keep -1 at
    /// -1 and 1 at 1.
    /// </summary>
    private AnimationCurve m_curveAcceleration = new AnimationCurve(new Keyframe(-1, -1, 0, 0), new Keyframe(-0.35f, 0, Mathf.Infinity, 0), new Keyframe(0.35f, 1, Mathf.Infinity, 0), new Keyframe(1, 1, 0, 0));
    /// <summary>
    /// Split evenly around the slider's middle: with 0.2, throttle needs a value above 0.6 and
    /// brake one below 0.4. Values in between give neither.
    /// </summary>
    private float m_fThrottleBrakeThreshhold = 0.2f;
	private float m_fJoystickSteerDead = 3f;

	private Transform m_trThis;

	void OnEnable()
	{
		m_controlsSetup = FindObjectOfType(typeof(ControlsSetup)) as ControlsSetup;
	}

	// Use this for initialization
	void Start()
	{
		m_trThis = transform;
		
		// Looked up again here, and once more in FixedUpdate while driving if it is still missing.
		m_controlsSetup = FindObjectOfType(typeof(ControlsSetup)) as ControlsSetup;
		
		if(MogaInput.GetControllerState() == MogaInput.ControllerState.Connected)
		{
			disableScreenInput();
		}
		else
		{
			setupButtons();
			UpdateControlTypes();
		}
	}
	
	/// <summary>
	/// Called on every FixedUpdate while the controller stays connected. Setting both types to
	/// BUTTONS keeps the slider and joystick readers from running.
	/// </summary>
	void disableScreenInput()
	{
		m_uiSteeringJoystick.transform.parent.gameObject.SetActive(false);
		m_uiThrottleBrakeSlider.transform.parent.gameObject.SetActive(false);
		
		m_steeringType = ETouchSteeringType.BUTTONS;
		m_throttleBrakeType = ETouchThrottleBrakeType.BUTTONS;
	}
	
	private ControlsSetup m_controlsSetup;
	
	public void UpdateControlTypes()
	{
		if(m_controlsSetup != null)
		{
			// ControlsSetup values are applied first; the PlayerPrefs branch below can still
			// override them.
			m_steeringType = m_controlsSetup.SteerType;
			m_throttleBrakeType = m_controlsSetup.ThrottleType;
		}
		
		// this changes the controls hugely with number changes
		// and we don't want that in the config control level
		if(Application.loadedLevelName != "ConfigControls")
		{
			// Outside the controls configuration scene the stored player choice overrides
			// ControlsSetup; a missing key falls back to JOYSTICK for steering and SCREEN for
			// throttle/brake.
			m_steeringType = (ETouchSteeringType)PlayerPrefs.GetInt("RAB_SteeringType", (int)ETouchSteeringType.JOYSTICK);
			m_throttleBrakeType = (ETouchThrottleBrakeType) PlayerPrefs.GetInt("RAB_ThrottleType", (int)ETouchThrottleBrakeType.SCREEN);
		}
	}
	
	void FixedUpdate()
	{
		if(MogaInput.GetControllerState() == MogaInput.ControllerState.Connected)
		{
			disableScreenInput();
			return;
		}
		
		// Covers a ControlsSetup that appears only after start: once driving, it is searched for
		// again and the control types are reapplied.
		if(GameMode.Instance != null && m_controlsSetup == null && GameMode.Instance.GameState == EGameState.DRIVING)
		{
			Debug.Log("Updating controls setup lately ...");
			m_controlsSetup = FindObjectOfType(typeof(ControlsSetup)) as ControlsSetup;

			UpdateControlTypes();
		}
		
		resetInput();
		
		updateSliderInput();
		updateJoystickInput();
	}
	
	private void updateSliderInput()
	{
		if(m_steeringType == ETouchSteeringType.SLIDER)
		{
            // Example: slider 0 maps to -1, the curve gives -1, and the negation makes the axis
            // +1, so left of the slider steers positive, as the left button does.
            SteeringAxis = -m_curveAcceleration.Evaluate(m_uiSteeringSlider.Value * 2f - 1);
		}

        if ((m_throttleBrakeType == ETouchThrottleBrakeType.SLIDER)
        || (m_throttleBrakeType == ETouchThrottleBrakeType.SLIDER_INVERTED))
		{
            float fThreshhold = m_fThrottleBrakeThreshhold / 2f;

            if (m_throttleBrakeType == ETouchThrottleBrakeType.SLIDER)
            {
                Throttle = (m_uiThrottleBrakeSlider.Value > (0.5f + fThreshhold));
                Brake = (m_uiThrottleBrakeSlider.Value < (0.5f - fThreshhold));
            }
            else
            {
                // The inverted slider swaps the directions: a low value throttles and a high value
                // brakes.
                Throttle = (m_uiThrottleBrakeSliderInverted.Value < (0.5f - fThreshhold));
                Brake = (m_uiThrottleBrakeSliderInverted.Value > (0.5f + fThreshhold));
            }
		}
	}
	
	private void updateJoystickInput()
	{
		if(m_steeringType == ETouchSteeringType.JOYSTICK)
		{
			// Steering is the joystick angle relative to this object's own z rotation, in degrees.
			float rotZ = m_uiSteeringJoystick.Angle360 - m_trThis.eulerAngles.z;

			if(Mathf.Abs(rotZ) < 1 || m_uiSteeringJoystick.InSteerDeathzone)
			{
				rotZ = 0;
			}
			else
			{
				// Differences past 180° are wrapped by a full turn to the shorter way round.
				rotZ = Mathf.Abs(rotZ) > 180 ? rotZ - Mathf.Sign(rotZ) * 360 : rotZ;
			}

            SteeringAxis = rotZ;
			
			// While the car moves forward, throttle follows the joystick trigger area. Once it
			// stops moving forward, backwards mode holds until GetBrakeNoReset returns false.
			// Throttle is then forced on, and in the meantime steering is zeroed outside the
			// trigger area.
			if(!m_bJoystickBackwards)
			{
				if(!RealCarMovementController.Instance.MovingForward)
				{
					m_bJoystickBackwards = true;
				}
				else
				{
					Throttle = m_uiSteeringJoystick.InTriggerArea;
				}
			}
			
			if(m_bJoystickBackwards)
			{
				if(!m_uiSteeringJoystick.InTriggerArea)
				{
					SteeringAxis = 0;
				}
				
				if(!GetBrakeNoReset())
				{
					m_bJoystickBackwards = false;
					Throttle = true;
				}
			}
		}
	}
	
	private void setupButtons()
	{
		m_uiBtnSteerLeft.scriptWithMethodToInvoke = this;
		m_uiBtnSteerRight.scriptWithMethodToInvoke = this;
		
		m_uiBtnThrottle.scriptWithMethodToInvoke = this;
		m_uiBtnBrake.scriptWithMethodToInvoke = this;
		m_uiBtnBrakeScreen.scriptWithMethodToInvoke = this;
		
		// The buttons invoke these methods by their string names, so renaming a method silently
		// breaks the link.
		m_uiBtnSteerLeft.methodToInvoke = "updateSteerLeftInput";
		m_uiBtnSteerRight.methodToInvoke = "updateSteerRightInput";
		
		m_uiBtnThrottle.methodToInvoke = "updateThrottleInput";
		m_uiBtnBrake.methodToInvoke = "updateBrakeInput";
		m_uiBtnBrakeScreen.methodToInvoke = "updateBrakeInput";
	}
	
	private void resetInput()
	{
	}
	
	private void onButtonInput(ref POINTER_INFO ptr)
	{
		resetInput();

		// dunno why there is no hitInfo, so test for none too
		bool offTarget = ptr.hitInfo.collider == null;
		if(ptr.hitInfo.transform != null)
		{
			offTarget = offTarget || ptr.targetObj.gameObject != ptr.hitInfo.transform.gameObject;
		}

		bool isSteerLeft = ReferenceEquals(ptr.targetObj, m_uiBtnSteerLeft);
		bool isSteerRight = ReferenceEquals(ptr.targetObj, m_uiBtnSteerRight);
		bool isThrottle = ReferenceEquals(ptr.targetObj, m_uiBtnThrottle);
		bool isBrake = ReferenceEquals(ptr.targetObj, m_uiBtnBrake);

		if(offTarget == false)
		{
			// Drag, press and no-change events all apply the input, so a held button keeps acting
			// on each event.
			if(ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG
			|| ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS
			|| ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
			{
				if(isSteerLeft)
					updateSteerLeftInput();
				if(isSteerRight)
					updateSteerRightInput();
				if(isThrottle)
					updateThrottleInput();
				if(isBrake)
					updateBrakeInput();
			}
		}



	}

	// for dragging off buttons, not needed yet
	IEnumerator cancelInput()
	{
		// wait for ui event to finish
		yield return new WaitForEndOfFrame();
		
		// Runs after the end-of-frame wait, so the UI event in progress completes before input is
		// unlocked.
		UIManager.instance.UnlockInput();
	}

	private void updateSteerLeftInput()
	{
		// Left adds +1 and right subtracts 1, since the axis is accumulated rather than assigned.
		SteeringAxis += 1f;
	}

	private void updateSteerRightInput()
	{
		SteeringAxis -= 1f;
	}

	private void updateThrottleInput()
	{
		Throttle = true;
	}

	private void updateBrakeInput()
	{
		Brake = true;
	}

	private void updateScreenInput()
	{
	}
}
