/*
 * Constructs the three-way street junction tile under its fixed asset path, copying the given
 * editor settings into its own dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env 3 Way Junction
/// </summary>
public class STTileTCrossing : StreetTile
{
    private const string TILE_PATH = "ST_TCrossing";

    #region PUBLIC
    public STTileTCrossing( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
