/*
 * Base for special tiles that sit on top of a street tile. Asset paths get the "Specials/" prefix.
 * Drawing first requires a street tile in the same cell, then accepts the special's rotation only
 * where it fits that street's rotation and type. It draws one or two colours, and returns false
 * when the rotation does not fit.
 */
using UnityEngine;

/// <summary>
/// Env Tile decorations
/// </summary>
public abstract class SpecialTile : Tile
{
    /// <summary>
    /// Prepended to each derived tile's path, so "SP_Ufo" loads from "Specials/SP_Ufo".
    /// </summary>
    protected const string SUB_PATH = "Specials/";

    protected SpecialTile( string path )
    : base( SUB_PATH + path )
    {
    }
    
    #region OVERRIDE
    public override bool DrawTile( int gridX, int gridY, ref Color32[] layer )
    {
        // The street layer is read at this grid cell, and a special with no street under it is
        // refused with the on-screen error.
        Tile track = Level.Instance.GetTile((int)Level.ELayer.STREET, gridX, gridY);
        if(track == null)
        {
            if( UIErrorText.Instance != null )
            {
                UIErrorText.Instance.ShowError();
            }
            return false;
        }
        // we can get a specail with rotation,.....
        ERotation trackRotation = track.GetSetting<ERotation>( EEditorSettings.ROTATION );
        // A special with no ROTATION setting is treated as TOP.
        ERotation rotation = ERotation.TOP;

        if( m_dictSettings.ContainsKey( EEditorSettings.ROTATION ) )
        {
            rotation = (ERotation)m_dictSettings[ EEditorSettings.ROTATION ];
        }

        // The second colour is used only when the settings contain a COLOR_01 key, whatever its
        // value.
        bool useRoad = m_dictSettings.ContainsKey( EEditorSettings.COLOR_01 );

        // because of tcrossings and crossings is like overlapped we have to rotate differend....
        if( track is STTileCrossing || track is STTileNarrowCrossing )
        {
            // On four-way crossings any rotation is accepted, because every direction has road.
            if( useRoad )
            {
                drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ),
                                 GetSetting< Color >( EEditorSettings.COLOR_01 ),
                                 rotation );
            }
            else
            {
                drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ), rotation );
            }
            return true;
        }
        // A rotation equal to the street's rotation is accepted.
        if( rotation == trackRotation )
        {
            // standard
            if( useRoad )
            {
                drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ),
                                 GetSetting< Color >( EEditorSettings.COLOR_01 ),
                                 rotation );
            }
            else
            {
                // standard
                drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ), rotation );
            }
            return true;
        }

        // A rotation opposite to the street's rotation is also accepted, so a straight street
        // takes a special in both of its directions.
        if( (trackRotation == ERotation.BOTTOM && rotation == ERotation.TOP) ||
            (trackRotation == ERotation.TOP && rotation == ERotation.BOTTOM) ||
            (trackRotation == ERotation.LEFT && rotation == ERotation.RIGHT) ||
            (trackRotation == ERotation.RIGHT && rotation == ERotation.LEFT) )
        {
            // layers are opposite
            if( useRoad )
            {
                drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ),
                                 GetSetting< Color >( EEditorSettings.COLOR_01 ),
                                 rotation );
            }
            else
            {
                drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ), rotation );
            }
            return true;
        }
        else if( track is STTileTCrossing || track is STTileNarrowTCrossing )
        {
            // +1, because we rotate counter clockwise....
            ERotation tCrossRotation = (ERotation)( ((byte)trackRotation + 1) >= 4 ? 0 : ((byte)trackRotation + 1) );
            // For T-crossings the street's rotation value is advanced by one with wrap-around, so
            // value 1 gives 2 and value 3 gives 0, and only that rotation is accepted besides the
            // same and opposite ones.
            if( tCrossRotation == rotation )
            {
                if( useRoad )
                {
                    drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ),
                                     GetSetting< Color >( EEditorSettings.COLOR_01 ),
                                     rotation );
                }
                else
                {
                    drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ), rotation );
                }
                return true;
            }
        }

        // only show settings if a rotation is set, the best way to ensure that a success draw ohne
        // wasnt succesful is by knowing that ther is a rotation setting...used in the FillBucketTool!!
        if( m_dictSettings.ContainsKey( EEditorSettings.ROTATION ) &&
            Application.loadedLevelName == "LevelEditor" )
        {
            // In the LevelEditor scene the rotation popup opens only when the special has its own
            // ROTATION setting, so a failed draw can be told apart from one without a rotation.
            UISettings.Instance.SetActiveSettingPopup( EEditorSettings.ROTATION );
        }
        // Every rotation that does not fit reaches this point and reports failure.
        return false;
    }
    #endregion //OVERRIDE
}
