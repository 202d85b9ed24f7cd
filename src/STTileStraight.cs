/*
 * Constructs the straight street tile under its fixed asset path, copying the given editor
 * settings into its own dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env Street Straight
/// </summary>
public class STTileStraight : StreetTile
{
    private const string TILE_PATH = "ST_Straight";

    #region PUBLIC
    public STTileStraight( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
