/*
 * A steering control that is shown only when its SteerType matches the saved or chosen steering
 * type, with saves under the "Steer" key. Loading defaults to SLIDER. A joystick control refreshes
 * its collider after it is activated or scaled, and saving an active control also stores its type
 * as the chosen steering.
 */
using UnityEngine;

public class UIScreenSteerInput : UIScreenInputBase
{
    public ScreenInputController.ETouchSteeringType SteerType;

    protected override void init()
    {
        base.init();

        m_strSave = "Steer";
    }

    protected override void loadSettings()
    {
        base.loadSettings();

        // Without a saved value, the SLIDER control is the one activated.
        ScreenInputController.ETouchSteeringType savedType = (ScreenInputController.ETouchSteeringType)PlayerPrefs.GetInt("RAB_SteeringType", (int)ScreenInputController.ETouchSteeringType.SLIDER);
        
        Active = SteerType == savedType;

        if (SteerType == ScreenInputController.ETouchSteeringType.JOYSTICK && Active)
        {
            // The joystick collider is rebuilt only while the joystick is active.
            m_uiJoystick.UpdateCollider();
        }
    }

    public override void SetState(int enumAsInt)
    {
        base.SetState(enumAsInt);

        ScreenInputController.ETouchSteeringType chosenType = (ScreenInputController.ETouchSteeringType)enumAsInt;
        
        Active = chosenType == SteerType;

        if (SteerType == ScreenInputController.ETouchSteeringType.JOYSTICK && Active)
        {
            m_uiJoystick.UpdateCollider();
        }
    }

    public override void SetScale(float newScale)
    {
        base.SetScale(newScale);

        if (SteerType == ScreenInputController.ETouchSteeringType.JOYSTICK && Active)
        {
            m_uiJoystick.UpdateCollider();
        }
    }

    public override void SaveSettings()
    {
        base.SaveSettings();

        if (Active)
        {
            PlayerPrefs.SetInt("RAB_SteeringType", (int)SteerType);
        }
    }
}
