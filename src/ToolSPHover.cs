using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Implements a tool for generating SPTileHoverPad tiles.
/// </summary>
public class ToolSPHover : ToolBase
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

	/// <summary>
	/// Only the colour is taken from the UI; rotation comes from the tile on the street layer when
	/// the tool is used.
	/// </summary>
	public override void Init()
	{
		m_bPaintTypeEnabled = false;

		SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );

		base.Init();
	}

	protected override void saveSettings()
	{
		SetSetting( EEditorSettings.COLOR_00, UISettings.Instance.GetSetting( EEditorSettings.COLOR_00 ) );
	}

    public override void UseTool( Vector2 hitPoint )
    {
        // The street layer is read here for the tile under the cursor; when a tile is there, its
        // rotation is kept so the pad lines up with it.
        Vector2 gridPos = Level.Instance.GetGridPositionByPoint( hitPoint );

        Tile tile = Level.Instance.GetTile( (int)Level.ELayer.STREET, (int)gridPos.x, (int)gridPos.y );
        // When the cell on the street layer is empty the rotation from the previous use stays in
        // place, or the enum default before any use.
        if ( tile != null )
            m_rotStreet = tile.GetSetting< ERotation >( EEditorSettings.ROTATION );

        base.UseTool( hitPoint );
    }

	#endregion
	
	#region PROTECTED METHODS

	protected override Tile getTile()
	{
        // The rotation read from the street layer overrides any rotation in the copied settings, so
        // the UI rotation never reaches this tile.
        Tile tile = new SPTileHoverPad( new Dictionary< EEditorSettings, object >( DictSettings ) );
        tile.SetSetting( EEditorSettings.ROTATION, m_rotStreet );

        return tile;
	}

	public override System.Type GetTileType()
	{
		return typeof( SPTileHoverPad );
	}

	#endregion
}
