/*
 * Constructs the narrow three-way street junction tile under its fixed asset path, copying the
 * given editor settings into its own dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env 3 Way Narrow Junction
/// </summary>
public class STTileNarrowTCrossing : NarrowStreetTile
{
    private const string TILE_PATH = "ST_Narrow_TCrossing";

    #region PUBLIC
    public STTileNarrowTCrossing( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
