using UnityEngine;

/// <summary>
/// Tool Behaviour, to change bg color.
/// </summary>
public class ToolBGColor : ToolBase
{
    [SerializeField] private GUI_EZColorPicker ColorPicker;
    private Camera m_camMain;

    #region OVERRIDE
    protected override void OnAwake()
    {
        base.OnAwake();
        // White is the starting colour until the tool is first selected.
        SetSetting( EEditorSettings.COLOR_00, Color.white );
    }
    public override void Init()
    {
        m_bPaintTypeEnabled = false;
        // Takes the colour currently in the UI before base.Init shows it.
        SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );

        if( m_camMain == null )
        {
            m_camMain = Camera.mainCamera;
        }
        base.Init();

        // Delegates are added here and removed in saveSettings, which also runs on disable.
        ColorPicker.AddValueChangeDel( onColorChange );
        ColorPicker.AddInputDoneDel( onInputDone );
        UISettings.Instance.SetActiveSettingPopup( EEditorSettings.COLOR_00 );
    }
    protected override void saveSettings()
    {
        ColorPicker.RemoveValueChangeDel( onColorChange );
        ColorPicker.RemoveInputDoneDel( onInputDone );
        SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );

        base.saveSettings();
    }
    
    /// <summary>
    /// Callback method invoked when the value of the small color picker changes.
    /// </summary>
    void onColorChange(Color color)
    {
        // Live preview: only the camera colour changes, and the level is not redrawn.
        m_camMain.backgroundColor = color;
    }

    /// <summary>
    /// Callback method invoked when the user has finished entering an RGBA hex value into the
    /// text box.
    /// </summary>
    void onInputDone(Color color)
    {
        m_camMain.backgroundColor = color;
        // A finished input redraws the level with the new background.
        Level.Instance.UpdateRender();
    }
    /// <summary>
    /// Clicking the grid does nothing; the colour changes only through the picker.
    /// </summary>
    public override void UseTool( Vector2 hitPoint )
    {
    }
    #endregion //OVERRIDE
}
