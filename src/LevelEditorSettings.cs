using System.IO;
using UnityEngine;

/// <summary>
/// Class for the editor UI settings like level name, laps, etc.</summary>
public class LevelEditorSettings : MonoBehaviour
{
    [SerializeField]
    UITextField m_tfName;

    [SerializeField]
    UISliderGalvomex m_sliderLaps;

    [SerializeField]
    UIButton m_btnSave;

    [SerializeField]
    UIButton m_btnTestDrive;

    bool m_bInitialized;

    /// <summary>
    /// The name of the level.</summary>
    public string LevelName { get { return m_tfName.Text; } }
    /// <summary>
    /// The laps of the level.</summary>
    public int LevelLaps { get { return (int)(m_sliderLaps.Value * Config.MAX_LAP_NUM); } }

    /// <summary>
    /// The singleton editor settings instance.</summary>
    public static LevelEditorSettings Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        setButtonEvents();

        // Start fills the fields only the first time; later enables are handled by OnEnable.
        if (!m_bInitialized)
        {
            if (Level.LevelData != null)
            {
                m_tfName.Text = Level.LevelData.Name;
                m_sliderLaps.Value = Level.LevelData.Laps / (float)Config.MAX_LAP_NUM;

            }
            else
            {
                m_tfName.Text = "MyLevel";
                // 0.25 of 12 gives 3 laps by default.
                m_sliderLaps.Value = 0.25f;
            }
            m_bInitialized = true;
        }
    }

    void OnEnable()
    {
        m_sliderLaps.SetValueChangedDelegate(onLapsChange);
        m_sliderLaps.SetInputDelegate(onLapsRelease);

        // The fields are filled from the level data each time the panel is enabled, so edits not
        // yet saved are replaced.
        if (Level.LevelData != null)
        {
            m_tfName.Text = Level.LevelData.Name;
            m_sliderLaps.Value = Level.LevelData.Laps / (float)Config.MAX_LAP_NUM;

        }
        else
        {
            m_tfName.Text = "MyLevel";
            m_sliderLaps.Value = 0.25f;
        }
    }

    void OnDisable()
    {
        m_sliderLaps.RemoveValueChangedDelegate(onLapsChange);
        m_sliderLaps.RemoveInputDelegate(onLapsRelease);
    }

    //creates callbacks for possible button clicks
    void setButtonEvents()
    {
        m_btnSave.scriptWithMethodToInvoke = this;
        m_btnSave.methodToInvoke = "saveLevel";
        m_btnTestDrive.scriptWithMethodToInvoke = this;
        m_btnTestDrive.methodToInvoke = "testDrive";

        m_tfName.SetValidationDelegate(validateLevelName);
    }

    //Delegate for turning an evil level name in art
    string validateLevelName(UITextField tf, string text, ref int caretPos)
    {
        return Tools.StripInvalidChars(text);
    }

    //current number of Laps from UISlider transformed in an integer
    void onLapsChange(IUIObject obj)
    {
        m_sliderLaps.Text = getLaps().ToString();
    }

    //UISlider with a fixed jumping by +1 and +12
    void onLapsRelease(ref POINTER_INFO ptr)
    {
        // On release the slider snaps to the nearest whole lap, e.g. 0.3 becomes 4 laps at 0.333.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
        {
            int laps = getLaps();
            m_sliderLaps.Value = laps / (float)Config.MAX_LAP_NUM;
            m_sliderLaps.Text = laps.ToString();
        }
    }

    //can we actually save this level?
    void saveLevel()
    {
        if (string.IsNullOrEmpty(m_tfName.Text))
            return;

        string path = Config.LEVEL_PATH + "/editor";
        string filePath = path + "/" + m_tfName.Text + ".bytes";
        // An existing file with this name must be confirmed before it is overwritten.
        if (File.Exists(filePath))
        {
            UIMessageBox.ShowMessage("EDITOR_MESSAGE_SAVE_HEADER", "EDITOR_MESSAGE_SAVE_SIDE_HEADER", "EDITOR_MESSAGE_SAVE_BTN_OK", "EDITOR_MESSAGE_SAVE_BTN_CANCEL", overwriteLevel, delegate { }, true);
            return;
        }
        overwriteLevel();
    }

    //save the level to a file ^^
    void overwriteLevel()
    {
        Level.Instance.SaveLevel(m_tfName.Text, null);
        UIMessageBox.ShowMessage("EDITOR_MESSAGE_SAVE_COMPLETE_HEADER", "EDITOR_MESSAGE_SAVE_COMPLETE_SIDE_HEADER", "EDITOR_MESSAGE_SAVE_COMPLETE_BTN_OK", delegate { }, true);
    }

    //turns test drive mode on
    void testDrive()
    {
        (GameMode.Instance as ModeTestDrive).StartTestDrive(m_tfName.Text, getLaps());
    }

    //clamps laps only between 1 and 12
    int getLaps()
    {
        // Rounding to a whole lap, then clamping, keeps laps between 1 and 12, so a value of 0
        // still gives 1 lap.
        int laps = Mathf.RoundToInt(m_sliderLaps.Value * Config.MAX_LAP_NUM);
        laps = Mathf.Clamp(laps, Config.MIN_LAP_NUM, Config.MAX_LAP_NUM);
        return laps;
    }
}
