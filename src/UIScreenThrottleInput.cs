/*
 * A throttle/brake control shown only when its ThrottleBrakeType matches the saved or chosen type,
 * with layout saved under the "Throttle" key. When active, saving also stores its type as the
 * chosen throttle type.
 */
using UnityEngine;

public class UIScreenThrottleInput : UIScreenInputBase
{
    public ScreenInputController.ETouchThrottleBrakeType ThrottleBrakeType;

    protected override void init()
    {
        base.init();

        m_strSave = "Throttle";
    }

    protected override void loadSettings()
    {
        base.loadSettings();

        // Without a saved value, the SCREEN control is the one activated.
        ScreenInputController.ETouchThrottleBrakeType savedType = (ScreenInputController.ETouchThrottleBrakeType)PlayerPrefs.GetInt("RAB_ThrottleType", (int)ScreenInputController.ETouchThrottleBrakeType.SCREEN);

        Active = savedType == ThrottleBrakeType;
    }

    public override void SetState(int enumAsInt)
    {
        base.SetState(enumAsInt);

        ScreenInputController.ETouchThrottleBrakeType chosenType = (ScreenInputController.ETouchThrottleBrakeType)enumAsInt;

        Active = chosenType == ThrottleBrakeType;
    }

    public override void SaveSettings()
    {
        base.SaveSettings();

        if (Active)
        {
            PlayerPrefs.SetInt("RAB_ThrottleType", (int)ThrottleBrakeType);
        }
    }
}
