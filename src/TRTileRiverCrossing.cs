/*
 * Constructs the four-way river crossing tile under its fixed path, copying the given settings;
 * handling and drawing come from the river base.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env River 4 way crossing
/// </summary>
public class TRTileRiverCrossing : TRRiverTile
{
    private const string TILE_PATH = "TR_RiverCrossing";
    
    #region PUBLIC
    public TRTileRiverCrossing( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
