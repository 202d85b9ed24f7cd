using UnityEngine;

/// <summary>
/// Env Street Tile
/// </summary>
public abstract class StreetTile : Tile
{
    protected const string SUB_PATH = "Streets/";

    /// <summary>
    /// Streets use the car's unchanged initial settings. In the editor, where there is no car,
    /// CarSettings is left unset.
    /// </summary>
    protected StreetTile( string path )
    : base( SUB_PATH + path )
    {
        // Generic Section
        if( RealCarMovementController.Instance )
        {
            CarSettings = RealCarMovementController.Instance.GetInitSettingsCopy();
        }
        CarFXType = CarFXController.EFXType.STREET;
    }

    #region PUBLIC
    public override bool DrawTile( int gridX, int gridY, ref Color32[] layer )
    {
        // because street layer is higher always clear tile underneath, if its already painted....
        if(Level.Instance.GetTile((int)Level.ELayer.DOODAD, gridX, gridY) != null)
        {
            Level.Instance.SetTile((int)Level.ELayer.DOODAD, gridX, gridY, null, true);
        }
        
        drawTile( layer, GetSetting<Color>( EEditorSettings.COLOR_00 ), GetSetting< ERotation >( EEditorSettings.ROTATION ) );
        return true;
    }
    #endregion //PUBLIC
}
