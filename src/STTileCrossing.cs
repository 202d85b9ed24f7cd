/*
 * Constructs the four-way street junction tile under its fixed asset path, copying the given
 * editor settings into its own dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env 4 Way Junction
/// </summary>
public class STTileCrossing : StreetTile
{
    private const string TILE_PATH = "ST_Crossing";

    #region PUBLIC
    public STTileCrossing( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
