using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Implements a tool for generating SPTilePortal tiles.
/// </summary>
public class ToolSPPortal : ToolBase
{
	#region PRIVATE VARIABLES

    private ERotation m_rotStreet;

	#endregion
	#region PROTECTED METHODS

	protected override void OnAwake()
	{
		base.OnAwake();

		SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );
	}

	#endregion
	#region PUBLIC METHODS

	public override void Init()
	{
		m_bPaintTypeEnabled = false;

		SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );

		base.Init();
	}

	/// <summary>
	/// Unlike Init, this also reads the rotation from the UI, so the rotation is set only after the
	/// settings are saved.
	/// </summary>
	protected override void saveSettings()
	{
		SetSetting( EEditorSettings.ROTATION, UISettings.Instance.GetSetting( EEditorSettings.ROTATION ) );
		SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );
	}


    public override void UseTool( Vector2 hitPoint )
    {
        Vector2 gridPos = Level.Instance.GetGridPositionByPoint( hitPoint );

        // The rotation of the tile on the street layer under the cursor is recorded here, but
        // getTile takes its rotation from the copied settings instead.
        Tile tile = Level.Instance.GetTile( (int)Level.ELayer.STREET, (int)gridPos.x, (int)gridPos.y );
        if ( tile != null )
            m_rotStreet = tile.GetSetting< ERotation >( EEditorSettings.ROTATION );

        base.UseTool( hitPoint );
    }

	#endregion
	
	#region PROTECTED METHODS

	/// <summary>
	/// The tile is built from the copied settings, so its rotation is the UI value saved by
	/// saveSettings.
	/// </summary>
	protected override Tile getTile()
	{
		return new SPTilePortal( new Dictionary< EEditorSettings, object >( DictSettings ) );
	}

	public override System.Type GetTileType()
	{
		return typeof( SPTilePortal );
	}

	#endregion
}
