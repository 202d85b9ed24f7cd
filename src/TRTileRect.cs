/*
 * Standard dirt terrain tile that copies the initial car settings with looser cornering when a car
 * controller exists, and puts the car into drift each time it is triggered.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env Tile standard
/// </summary>
public class TRTileRect : TerrainTile
{
    private const string TILE_PATH = "TR_Standard";

    #region PUBLIC

    public TRTileRect( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );

        #region GENERIC SETTINGS...
        if( RealCarMovementController.Instance != null )
        {
            CarSettings = RealCarMovementController.Instance.GetInitSettingsCopy();
            CarSettings.FCorneringStiffness = 0.3f;
            CarSettings.FAngularVelocitySpeed = 1;
            // A slip snap of -1 is used in the same way by the water, river and ice tiles.
            CarSettings.FSlipAngleSnap = -1;
        }
        CarFXType = CarFXController.EFXType.DIRT;
        #endregion //GENERIC SETTINGS...
    }

    public override void OnTrigger()
    {
        // The base trigger is not called, so only the movement state changes.
        CarMovementState = RealCarMovementController.EMovementState.DRIFT;
    }
    #endregion //PUBLIC
}
