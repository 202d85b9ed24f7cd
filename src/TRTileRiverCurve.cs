/*
 * Constructs the 90-degree river curve tile under its fixed path, copying the given settings;
 * handling and drawing come from the river base.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env River 90 Degree Curve
/// </summary>
public class TRTileRiverCurve : TRRiverTile
{
    private const string TILE_PATH = "TR_RiverCurve";
    
    #region PUBLIC
    public TRTileRiverCurve( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
