/*
 * Constructs the narrow four-way street junction tile under its fixed asset path, copying the
 * given editor settings into its own dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env 4 Way Narrow Junction
/// </summary>
public class STTileNarrowCrossing : NarrowStreetTile
{
    private const string TILE_PATH = "ST_Narrow_Crossing";

    #region PUBLIC
    public STTileNarrowCrossing( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
