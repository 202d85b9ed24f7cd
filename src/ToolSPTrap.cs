using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Implements a tool for generating SPTileTrapClosed tiles.
/// </summary>
public class ToolSPTrap : ToolBase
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
	/// Only the colour comes from the UI; the trap's rotation comes from the tile under it.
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
        Vector2 gridPos = Level.Instance.GetGridPositionByPoint( hitPoint );

        // The trap is turned to match the tile on the street layer under the cursor; an empty cell
        // keeps the rotation from the previous use.
        Tile tile = Level.Instance.GetTile( (int)Level.ELayer.STREET, (int)gridPos.x, (int)gridPos.y );
        if ( tile != null )
            m_rotStreet = tile.GetSetting< ERotation >( EEditorSettings.ROTATION );

        base.UseTool( hitPoint );
    }

	#endregion
	
	#region PROTECTED METHODS

	protected override Tile getTile()
	{
        // The rotation from the street tile overrides the copied settings, so the trap lies in
        // line with the street below it.
        Tile tile = new SPTileTrapClosed( new Dictionary< EEditorSettings, object >( DictSettings ) );
        tile.SetSetting( EEditorSettings.ROTATION, m_rotStreet );

        return tile;
	}


	public override System.Type GetTileType()
	{
		return typeof( SPTileTrapClosed );
	}

	#endregion
}
