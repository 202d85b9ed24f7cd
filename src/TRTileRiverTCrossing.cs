/*
 * Constructs the three-way river junction tile under its fixed path, copying the given settings;
 * handling and drawing come from the river base.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env 3 Way River Junction
/// </summary>
public class TRTileRiverTCrossing : TRRiverTile
{
    private const string TILE_PATH = "TR_RiverTCrossing";
    
    #region PUBLIC
    public TRTileRiverTCrossing( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    #endregion //PUBLIC
}
