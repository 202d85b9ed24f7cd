/*
 * Constructs the straight river tile under its fixed path, copying the given settings; handling
 * and drawing come from the river base.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env River Straight
/// </summary>
public class TRTileRiverStraight : TRRiverTile
{
    private const string TILE_PATH = "TR_RiverStraight";
    
    #region PUBLIC
    public TRTileRiverStraight( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
