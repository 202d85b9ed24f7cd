/*
 * Base for background terrain tiles: it adds the "Background/" prefix to asset paths and by
 * default draws the COLOR_00 setting alone and always succeeds.
 */
using UnityEngine;

/// <summary>
/// Env Terrain base Tile
/// </summary>
public abstract class TerrainTile : Tile
{
    protected const string SUB_PATH = "Background/";

    protected TerrainTile( string path )
    : base( SUB_PATH + path )
    {
    }

    #region PUBLIC
    public override bool DrawTile( int gridX, int gridY, ref Color32[] layer )
    {
        drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ) );
        return true;
    }
    #endregion //PUBLIC
}
