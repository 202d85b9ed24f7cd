/*
 * Tool that paints driving-direction arrow tiles using the colour and rotation currently in the
 * settings UI. It copies those two values at Awake, Init and each save, and builds each arrow from
 * a copy of its settings.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Decoration Driving direction Arrow Tool.
/// </summary>
public class ToolDDPaintArrow : ToolBase
{
    #region OVERRIDE
    protected override void OnAwake()
    {
        base.OnAwake();
        // The UI values are copied into the dictionary at Awake, so both keys exist for
        // SetSettings to update.
        SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );
        SetSetting( EEditorSettings.ROTATION, UISettings.Instance.GetSetting( EEditorSettings.ROTATION ) );
    }
    public override void Init()
    {
        SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );
        SetSetting( EEditorSettings.ROTATION, UISettings.Instance.GetSetting( EEditorSettings.ROTATION ) );
        // The values are refreshed before base.Init so the UI shows them.
        base.Init();
    }
    protected override void saveSettings()
    {
        SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );
        // The base saveSettings is not called.
        SetSetting( EEditorSettings.ROTATION, UISettings.Instance.GetSetting( EEditorSettings.ROTATION ) );
    }
    protected override Tile getTile()
    {
        // The dictionary is copied, so later changes to the tool's settings do not reach placed
        // arrows.
        return new DDTileArrow( new Dictionary< EEditorSettings, object >( DictSettings ) );
    }
    public override Type GetTileType()
    {
        return typeof( DDTileArrow );
    }
    #endregion //OVERRIDE
}
