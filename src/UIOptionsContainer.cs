/*
 * Drives one option picker with left and right arrows that step through the display button's state
 * labels, showing the localized name and description of the chosen label. A container serves as
 * either a steering or a throttle/brake picker, decided by which typed Setup overload was called
 * last. It finds the other container in the scene on Awake and keeps the two choices compatible:
 * picking joystick steering forces screen throttle and back, and leaving either one moves the
 * other away from it. The chosen type is read through GetCurrentEnumState.
 */
using UnityEngine;
using System.Linq;

public class UIOptionsContainer : MonoBehaviour {

    [SerializeField]
    UIStateToggleBtn m_btnDisplay;
    [SerializeField]
    UIButton m_btnLeft;
    [SerializeField]
    UIButton m_btnRight;

    [SerializeField]
    SpriteText m_stOptionName;
    [SerializeField]
    SpriteText m_stOptionDescription;

    [SerializeField]
    OptionStates[] m_arrOptionStates;

    string[] ArrStateNames
    {
        get
        {
            // The labels are filtered only once and then cached; entries whose label is the
            // placeholder ["] are left out.
            if (m_arrStateNamesDoNotUse == null)
            {
                m_arrStateNamesDoNotUse = m_btnDisplay.stateLabels.Where((sl) => sl != @"[""]").ToArray();
            }

            return m_arrStateNamesDoNotUse;
        }
    }
    string[] m_arrStateNamesDoNotUse;


    /// <summary>
    /// Index into ArrStateNames and its label, kept in step by Setup and cycleThroughOptions.
    /// </summary>
    int m_iCurState;
    string m_strCurState;

    /// <summary>
    /// True when this container picks steering, false for throttle/brake; GetCurrentEnumState uses
    /// it to choose which enum field to return.
    /// </summary>
    bool m_bSteer;

    UIOptionsContainer m_otherOptionsContainer;

    ScreenInputController.ETouchSteeringType m_steerType;
    ScreenInputController.ETouchThrottleBrakeType m_throttleType;

    void Awake()
    {
        // Takes the single UIOptionsContainer in the scene that is not this one. With no other
        // container this is null; with more than one other, SingleOrDefault throws.
        m_otherOptionsContainer = FindObjectsOfType(typeof(UIOptionsContainer))
                                    .SingleOrDefault((obj) => obj as UIOptionsContainer != this) as UIOptionsContainer;
    }

    /// <summary>
    /// Shows the given label without changing any enum field. A label missing from ArrStateNames
    /// selects index 0, while m_strCurState still keeps the label as passed.
    /// </summary>
    public void Setup(string state)
    {
        m_iCurState = getIndexFromState(state);
        m_strCurState = state;

        m_btnDisplay.SetState(m_iCurState);

        updateText(state);

        // A zero-size collider means the display button cannot be hit itself, so only the arrows
        // change the state.
        BoxCollider bc = (BoxCollider)m_btnDisplay.collider;

        bc.size = Vector3.zero;

        m_btnLeft.scriptWithMethodToInvoke = this;
        m_btnLeft.methodToInvoke = "onLeft";

        m_btnRight.scriptWithMethodToInvoke = this;
        m_btnRight.methodToInvoke = "onRight";
    }

    /// <summary>
    /// Turns a steering type into its label and marks this container as the steering picker. A type
    /// without a case leaves the empty label, which selects index 0.
    /// </summary>
    public void Setup(ScreenInputController.ETouchSteeringType type)
    {
        string state = string.Empty;

        switch (type)
        {
            case ScreenInputController.ETouchSteeringType.BUTTONS:
                state = "Buttons";
                break;
            case ScreenInputController.ETouchSteeringType.JOYSTICK:
                state = "Joystick";
                break;
            case ScreenInputController.ETouchSteeringType.SLIDER:
                state = "Slider";
                break;
        }

        m_steerType = type;
        m_bSteer = true;

        Setup(state);
    }

    /// <summary>
    /// Same as the steering overload but for throttle/brake, and it marks this container as the
    /// throttle picker. The other container calls it to force a compatible choice.
    /// </summary>
    public void Setup(ScreenInputController.ETouchThrottleBrakeType type)
    {
        string state = string.Empty;

        switch (type)
        {
            case ScreenInputController.ETouchThrottleBrakeType.BUTTONS:
                state = "Buttons";
                break;
            case ScreenInputController.ETouchThrottleBrakeType.SLIDER:
                state = "Slider";
                break;
            case ScreenInputController.ETouchThrottleBrakeType.SCREEN:
                state = "Screen";
                break;
            case ScreenInputController.ETouchThrottleBrakeType.SLIDER_INVERTED:
                state = "Slider Inverted";
                break;
        }

        m_throttleType = type;
        m_bSteer = false;

        Setup(state);
    }


    /// <summary>
    /// Returns the steering or throttle enum as an int, depending on m_bSteer.
    /// </summary>
    public int GetCurrentEnumState()
    {
        if (m_bSteer)
        {
            return (int)m_steerType;
        }
        else { return (int)m_throttleType; }
    }

    /// <summary>
    /// An index past the end falls back to the first label, and an empty list gives the empty
    /// string.
    /// </summary>
    string getStateFromIndex(int index)
    {
        if (index < ArrStateNames.Length)
        {
            return ArrStateNames[index];
        }
        else if (ArrStateNames.Length > 0)
        {
            return ArrStateNames[0];
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns the first matching index, or 0 when the label is not found.
    /// </summary>
    int getIndexFromState(string state)
    {
        for (int i = 0; i < ArrStateNames.Length; ++i)
        {
            if (ArrStateNames[i] == state)
            {
                return i;
            }
        }

        return 0;
    }

    void onLeft()
    {
        cycleThroughOptions(false);
    }

    void onRight()
    {
        cycleThroughOptions(true);
    }

    /// <summary>
    /// Steps one place and wraps around at either end. With 3 labels, right from index 2 goes to 0
    /// and left from 0 goes to 2. The new label is then turned into an enum value, which can also
    /// reconfigure the other container.
    /// </summary>
    void cycleThroughOptions(bool right)
    {
        int len = ArrStateNames.Length;
        int newindex = m_iCurState;

        if (right)
        {
            newindex++;

            if (newindex < len)
            {
                m_btnDisplay.SetState(newindex);
            }
            else
            {
                m_btnDisplay.SetState(newindex = 0);
            }
        }
        else
        {
            newindex--;

            if (newindex >= 0)
            {
                m_btnDisplay.SetState(newindex);
            }
            else
            {
                m_btnDisplay.SetState(newindex = len - 1);
            }
        }

        m_iCurState = newindex;
        m_strCurState = getStateFromIndex(m_iCurState);

        updateText(m_strCurState);

        int enumState;

        if (m_bSteer)
        {
            enumState = getEnumIntFromStateNameSteering(m_strCurState);
            m_steerType = (ScreenInputController.ETouchSteeringType)enumState;
        }
        else
        {
            enumState = getEnumIntFromStateNameThrottle(m_strCurState);
            m_throttleType = (ScreenInputController.ETouchThrottleBrakeType)enumState;
        }
    }

    /// <summary>
    /// Does nothing when no OptionStates entry has this label. When the entry exists but its
    /// localization key does not resolve, it logs a warning and leaves the texts unchanged.
    /// </summary>
    void updateText(string stateName)
    {
        OptionStates os = m_arrOptionStates.FirstOrDefault((state) => state.StateName == stateName);

        if (os == null)
        {
            return;
        }

        Localization.XML.Item item = Localization.GetLocalizationItem(os.LocalizationBaseString);

        if (item != null)
        {
            m_stOptionName.Text = item.Text;
            m_stOptionDescription.Text = item.Tooltip;
        }
        else
        {
            Debug.LogWarning("Couldn't load localization for button! " + stateName);
        }
    }

    /// <summary>
    /// Joystick, and any label not listed, forces the other container to SCREEN throttle. Buttons
    /// or Slider switch a throttle set to SCREEN over to BUTTONS. The other container's Setup does
    /// not call back into this method, so the two cannot loop.
    /// </summary>
    int getEnumIntFromStateNameSteering(string stateName)
    {
        ScreenInputController.ETouchSteeringType enumVal;

        bool screenThrottleSelected = (m_otherOptionsContainer.GetCurrentEnumState() == (int)ScreenInputController.ETouchThrottleBrakeType.SCREEN);
        ScreenInputController.ETouchThrottleBrakeType throttleTypeSetting = ScreenInputController.ETouchThrottleBrakeType.BUTTONS;

        switch (stateName)
        {
            case "Buttons":
                enumVal = ScreenInputController.ETouchSteeringType.BUTTONS;
                if (screenThrottleSelected)
                {
                    m_otherOptionsContainer.Setup(throttleTypeSetting);
                }
                break;
            case "Slider":
                enumVal = ScreenInputController.ETouchSteeringType.SLIDER;
                if (screenThrottleSelected)
                {
                    m_otherOptionsContainer.Setup(throttleTypeSetting);
                }
                break;
            case "Joystick":
            default:
                enumVal = ScreenInputController.ETouchSteeringType.JOYSTICK;
                m_otherOptionsContainer.Setup(ScreenInputController.ETouchThrottleBrakeType.SCREEN);
                break;
        }

        return (int)enumVal;
    }

    /// <summary>
    /// Screen, and any unknown label, forces joystick steering on the other container. Buttons,
    /// Slider and Slider Inverted move steering that is set to SLIDER over to BUTTONS.
    /// </summary>
    int getEnumIntFromStateNameThrottle(string stateName)
    {
        ScreenInputController.ETouchThrottleBrakeType enumVal;

        bool sliderSteerSelected = (m_otherOptionsContainer.GetCurrentEnumState() == (int)ScreenInputController.ETouchSteeringType.SLIDER);
        ScreenInputController.ETouchSteeringType steerTypeSetting = ScreenInputController.ETouchSteeringType.BUTTONS;

        switch (stateName)
        {
            case "Buttons":
                enumVal = ScreenInputController.ETouchThrottleBrakeType.BUTTONS;
                if (sliderSteerSelected)
                {
                    m_otherOptionsContainer.Setup(steerTypeSetting);
                }
                break;
            case "Slider":
                enumVal = ScreenInputController.ETouchThrottleBrakeType.SLIDER;
                if (sliderSteerSelected)
                {
                    m_otherOptionsContainer.Setup(steerTypeSetting);
                }
                break;
            case "Slider Inverted":
                enumVal = ScreenInputController.ETouchThrottleBrakeType.SLIDER_INVERTED;
                if (sliderSteerSelected)
                {
                    m_otherOptionsContainer.Setup(steerTypeSetting);
                }
                break;
            case "Screen":
            default:
                enumVal = ScreenInputController.ETouchThrottleBrakeType.SCREEN;
                m_otherOptionsContainer.Setup(ScreenInputController.ETouchSteeringType.JOYSTICK);
                break;
        }

        return (int)enumVal;
    }

    /// <summary>
    /// Links a state label to the localization key whose Text and Tooltip updateText shows.
    /// </summary>
    [System.Serializable]
    public class OptionStates
    {
        public string StateName;
        public string LocalizationBaseString;
    }
}
