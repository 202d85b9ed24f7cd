/*
 * Constructs the narrow 90-degree street curve tile under its fixed asset path, copying the given
 * editor settings into its own dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env 90 degree Narrow Curve
/// </summary>
public class STTileNarrowCurve : NarrowStreetTile
{
    private const string TILE_PATH = "ST_Narrow_Curve";

    #region PUBLIC
    public STTileNarrowCurve( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
