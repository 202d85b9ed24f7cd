/*
 * Water terrain tile that draws a single colour without rotation, copies the initial car settings
 * with loose cornering and friction 400 when a controller exists, and puts the car into drift on
 * each trigger. The handling values are the same as the river tiles, but here the drift state is
 * set on trigger, not at construction.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env Water Tile
/// </summary>
public class TRTileWater : TerrainTile
{
    private const string TILE_PATH = "TR_Water";

    #region PUBLIC
    public TRTileWater( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );

        #region GENERIC SETTINGS...
        if( RealCarMovementController.Instance != null )
        {
            CarSettings = RealCarMovementController.Instance.GetInitSettingsCopy();
            CarSettings.FCorneringStiffness = 0.3f;
            CarSettings.FAngularVelocitySpeed = 1;
            CarSettings.FSlipAngleSnap = -1;
            CarSettings.FFriction = 400;
        }
        CarFXType = CarFXController.EFXType.WATER;
        #endregion //GENERIC SETTINGS...
    }
    public override bool DrawTile( int gridX, int gridY, ref Color32[] layer )
    {
        // Only COLOR_00 is drawn and any rotation setting is ignored, which matches the
        // TerrainTile default.
        drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ) );
        return true;
    }

    public override void OnTrigger()
    {
        // The base trigger is not called.
        CarMovementState = RealCarMovementController.EMovementState.DRIFT;
    }
    #endregion //PUBLIC
}
