/*
 * Base for level-editor tools attached to radio buttons. Awake wires the button's tap to
 * onSelection, creates the settings dictionary and calls OnAwake so that derived tools can seed
 * it. Selecting a tool makes it the editor's active tool; Init pushes its settings to the settings
 * UI. UseTool saves settings, opens an undo state and then paints or fills with the tile from
 * getTile; UnuseTool closes the undo state except in the cases it excludes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Container class for a tool.
/// </summary>
public abstract class ToolBase : MonoBehaviour
{
    protected UIRadioBtn m_uiBtnThis;
    protected Texture2D m_txButton;
    protected BtnsSettingsRotation m_settingsRotationObject;
    /// <summary>
    /// The tools panel is static, found by name on the first Awake and cleared in any tool's
    /// OnDestroy so that a later Awake finds it again.
    /// </summary>
    private static UIPanel m_pTools;

    protected string m_strTooltip = "Tooltip: Not set error!";
    protected string m_strName = string.Empty;
    /// <summary>
    /// When true, OnDisable calls saveSettings.
    /// </summary>
    protected bool m_bSaveSettingsOnDisable = true;
    /// <summary>
    /// When false, UseTool always paints and UnuseTool always closes the undo state.
    /// </summary>
    protected bool m_bPaintTypeEnabled = true;

    #region PUBLIC
    /// <summary>
    /// The dictionary is created in Awake, so GetSetting and SetSetting must not run before Awake.
    /// </summary>
    public Dictionary< EEditorSettings, object > DictSettings
    {
        get;
        protected set;
    }
    public string Name
    {
        get{ return m_strName; }
        set{ m_strName = value; }
    }
    public string Tooltip
    {
        get{ return m_strTooltip; }
        set{ m_strTooltip = value; }
    }

    /// <summary>
    /// Tools that place a tile return its type; the base returns null.
    /// </summary>
    public virtual Type GetTileType()
    {
        return null;
    }
    #endregion //PUBLIC

    #region UNITY
    void Awake()
    {
        // Without a radio button the tool still runs, but selection, the button texture and Init's
        // button handling are skipped.
        m_uiBtnThis = gameObject.GetComponent< UIRadioBtn >();

        if(m_uiBtnThis != null)
        {
            m_uiBtnThis.whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
            m_uiBtnThis.methodToInvoke = "onSelection";
            m_uiBtnThis.scriptWithMethodToInvoke = this;
            // The button's main texture is kept for the rotation settings graphics in Init.
            m_txButton = renderer.material.GetTexture( "_MainTex" ) as Texture2D;
        }
        DictSettings = new Dictionary< EEditorSettings, object >();

        if( m_pTools == null )
        {
            // The lookup uses the name "00_ToolsPanel".
            m_pTools = GameObject.Find( "00_ToolsPanel" ).GetComponent<UIPanel>();
        }
        // OnAwake runs after the dictionary exists, so overrides may call SetSetting.
        OnAwake();
    }
    protected virtual void OnAwake()
    {
    }

    void OnDisable()
    {
        if( m_bSaveSettingsOnDisable )
        {
            saveSettings();
        }
        OnDisableUnity();
    }

    void OnDestroy()
    {
        // Clearing the static panel affects every tool.
        m_pTools = null;
    }

    protected virtual void OnDisableUnity()
    {
    }
    #endregion //UNITY

    #region PROTECTED
    void onSelection()
    {
        if( m_uiBtnThis == null )
            return;

        // Value is true when the button is being selected: the tools panel is dismissed and this
        // tool becomes active; deselecting clears the active tool.
        if( m_uiBtnThis.Value )
        {
            m_pTools.Dismiss();
            LevelEditor.Instance.ActiveTool = this;
        }
        else
        {
            LevelEditor.Instance.ActiveTool = null;
        }
    }
    protected virtual void saveSettings()
    {
    }
    /// <summary>
    /// Implement in derived tool classes. toolPaint() will actually call this method.
    /// </summary>
    protected virtual Tile getTile()
    {
        return null;
    }
    /// <summary>
    /// All settings popups are switched off first, then one is set for each key in DictSettings,
    /// and then the popup is dismissed for each index with no key.
    /// </summary>
    private void SetUISettings()
    {
        // First deactivate all.
        UISettings.Instance.ActivateAll( false );
        // set painttype pannel enabled
        UISettings.Instance.PaintTypeEnabled = m_bPaintTypeEnabled;

        // Now turn on only the ones we need.
        foreach( EEditorSettings key in DictSettings.Keys )
        {
            UISettings.Instance.SetSetting( key, DictSettings[ key ], string.Empty );
        }

        // This is a touch inefficient. Turn off any that are not specified.
        byte[] settingArr = Enum.GetValues( typeof( EEditorSettings ) ) as byte[];

        // Each index is cast to EEditorSettings, so enum values are taken to run from 0 up to the
        // number of values minus one.
        for( int index = 0; index < settingArr.Length; ++index )
        {
            if( DictSettings.ContainsKey( (EEditorSettings)index ) == false )
            {
                UISettings.Instance.DismissSettingIfActive( (EEditorSettings)index );
            }
        }
    }
    #endregion //PROTECTED

    #region PUBLIC
    /// <summary>
    /// A missing key returns default(T), for example a Color of 0,0,0,0 rather than white.
    /// </summary>
    protected T GetSetting< T >( EEditorSettings setting )
    {
        // first check is necesarry, because color would return white, because of cast object in getsetting
        if( DictSettings.ContainsKey( setting ) )
        {
            return ( (T)DictSettings[ setting ] );
        }

        return default(T);
    }
    protected void SetSetting( EEditorSettings setting, object value )
    {
        DictSettings[ setting ] = value;
    }
    /// <summary>
    /// Only keys the tool already has are copied, so new keys in the input are ignored; the UI is
    /// then refreshed.
    /// </summary>
    public void SetSettings( Dictionary< EEditorSettings, object > settings )
    {
        foreach(EEditorSettings setting in settings.Keys)
        {
            if( DictSettings.ContainsKey( setting ) )
            {
                DictSettings[ setting ] = settings[ setting ];
            }
        }

        // Set UI.
        SetUISettings();
    }
    
    /// <summary>
    /// Derived tools set their settings before calling this, so SetUISettings shows the current
    /// values.
    /// </summary>
    public virtual void Init()
    {
        if(m_uiBtnThis != null)
        {
            m_uiBtnThis.Value = true;
        }
        // Set UI.
        SetUISettings();

        if(m_settingsRotationObject == null)
        {
            // The rotation buttons object is searched for only until one is found, then reused.
            m_settingsRotationObject = FindObjectOfType( typeof( BtnsSettingsRotation ) ) as BtnsSettingsRotation;
        }
        if(m_settingsRotationObject != null)
        {
            m_settingsRotationObject.SetGraphics( m_txButton, m_uiBtnThis );
        }
    }
    /// <summary>
    /// Is called when the new Tool will be updated
    /// </summary>
    public virtual void Deselect()
    {
        if(m_uiBtnThis != null)
        {
            m_uiBtnThis.Value = false;
        }
    }

    /// <summary>
    /// The undo state is closed here only for painting, which tools without a paint type always do.
    /// Fill and the pixelate tool do not close it here.
    /// </summary>
    public virtual void UnuseTool()
    {
        // The pixelate tool never closes the undo state here.
        if( this is ToolTRPixelate == false )
        {
            // For example, a paint-type tool in FILL mode leaves the state open, while a tool
            // without a paint type always closes it.
            if( UISettings.Instance.PaintType != EPaintType.FILL || !m_bPaintTypeEnabled )
            {
                LevelEditor.Instance.EndTrackUndoState();
            }
        }
    }
    public virtual void UseTool( Vector2 hitPoint )
    {
        // Settings are saved first so the tile built by getTile uses the current UI values.
        saveSettings();
        // The undo state opened here is closed in UnuseTool.
        LevelEditor.Instance.StartTrackUndoState();

        if( m_bPaintTypeEnabled )
        {
            if( UISettings.Instance.PaintType == EPaintType.PAINT )
            {
                toolPaint( hitPoint );
            }
            else if( UISettings.Instance.PaintType == EPaintType.FILL )
            {
                toolFill( hitPoint );
            }
        }
        else
        {
            toolPaint( hitPoint );
        }
    }
    
    #endregion //PUBLIC

    #region PRIVATE
    private void toolPaint(Vector2 hitPoint)
    {
        // The sound and onUseToolFinished run only when the editor reports that the paint
        // succeeded.
        if( LevelEditor.Instance.UseToolPaint( hitPoint, getTile() ) )
        {
            // The erase tool plays the delete sound, and every other tool plays the place sound.
            if(this is ToolErase)
            {
                if( SoundSystem.Instance != null)
                {
                    SoundSystem.Instance.PlaySFXByType( SoundSystem.ESFXType.EDITOR_DELETE, -1 );
                }
            }
            else
            {
                if( SoundSystem.Instance != null)
                {
                    SoundSystem.Instance.PlaySFXByType( SoundSystem.ESFXType.EDITOR_PLACE, -1);
                }
            }
            onUseToolFinished();
        }
    }

    private void toolFill(Vector2 hitPoint)
    {
        LevelEditor.Instance.UseToolFill( hitPoint, getTile() );
        // Unlike painting, fill calls onUseToolFinished whatever the fill result.
        onUseToolFinished();
    }

    protected virtual void onUseToolFinished()
    {
    }
    #endregion //PRIVATE
}
