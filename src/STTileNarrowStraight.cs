/*
 * Constructs the narrow straight street tile under its fixed asset path, copying the given editor
 * settings into its own dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env Street Narrow Straight
/// </summary>
public class STTileNarrowStraight : NarrowStreetTile
{
    private const string TILE_PATH = "ST_Narrow_Straight";

    #region PUBLIC
    public STTileNarrowStraight( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
