/*
 * Constructs the 90-degree street curve tile under its fixed asset path, copying the given editor
 * settings into its own dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env 90 degree Curve
/// </summary>
public class STTileCurve : StreetTile
{
    private const string TILE_PATH = "ST_90Curve";

    #region PUBLIC
    public STTileCurve( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
