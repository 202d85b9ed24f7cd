/*
 * Ice terrain tile that always draws in ice blue, whatever colour is passed in, and switches the
 * car to drift when triggered. Its handling is a copy of the initial car settings with low
 * cornering stiffness, slow angular velocity and raised friction.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env Tile Ice
/// </summary>
public class TRTileIce : TerrainTile
{
    private const string TILE_PATH = "TR_Ice";

    #region PUBLIC
    public TRTileIce( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
        // The passed COLOR_00 is overwritten, so the editor colour has no effect.
        m_dictSettings[ EEditorSettings.COLOR_00 ] = Colors.IceBlue;

        #region GENERIC SETTINGS...
        if( RealCarMovementController.Instance != null )
        {
            CarSettings = RealCarMovementController.Instance.GetInitSettingsCopy();
            CarSettings.FCorneringStiffness = 0.5f;
            CarSettings.FAngularVelocitySpeed = 0.1f;
            CarSettings.FSlipAngleSnap = -1;
            // Friction is scaled from the initial copy, for example 400 becomes 480, rather than
            // being set to a fixed value.
            CarSettings.FFriction *= 1.2f;
        }
        CarFXType = CarFXController.EFXType.ICE;
        #endregion //GENERIC SETTINGS...
    }

    public override void OnTrigger()
    {
        // The base trigger logic is not called here.
        CarMovementState = RealCarMovementController.EMovementState.DRIFT;
    }
    #endregion //PUBLIC
}
