/*
 * Base for river terrain tiles, which draw with two colours and a rotation and make the car drift
 * with water effects. The constructor copies the car controller's initial settings when a
 * controller exists and overrides the handling values.
 */
using UnityEngine;

/// <summary>
/// Env River base Tile
/// </summary>
public abstract class TRRiverTile : TerrainTile
{

    protected TRRiverTile( string path )
    : base( path )
    {
        #region GENERIC SETTINGS...
        if( RealCarMovementController.Instance != null )
        {
            CarSettings = RealCarMovementController.Instance.GetInitSettingsCopy();
            // Cornering stiffness, angular velocity, slip snap and friction are overridden on the
            // copy, while the remaining values keep their initial settings.
            CarSettings.FCorneringStiffness = 0.3f;
            CarSettings.FAngularVelocitySpeed = 1;
            CarSettings.FSlipAngleSnap = -1;
            CarSettings.FFriction = 400;
        }
        // Unlike the water and ice tiles, which set the drift state on trigger, river tiles set it
        // once in the constructor.
        CarMovementState = RealCarMovementController.EMovementState.DRIFT;
        CarFXType = CarFXController.EFXType.WATER;
        #endregion //GENERIC SETTINGS...
    }

    #region PUBLIC
    public override bool DrawTile( int gridX, int gridY, ref Color32[] layer )
    {
        // Do what we gotta do!
        drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ),
                         GetSetting< Color >( EEditorSettings.COLOR_01 ),
                         GetSetting< ERotation >( EEditorSettings.ROTATION ) );
        // Drawing always succeeds, without checking other layers.
        return true;
    }

    public override void OnTrigger()
    {
        base.OnTrigger();
    }
    #endregion //PUBLIC
}
