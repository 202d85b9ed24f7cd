/*
 * Special tile that shows a UFO over a street cell and gives the car the UFO buff when the car
 * collides with it. The constructor stores a tick count in the settings under OBJECT as this
 * tile's seed. On collision the global random generator is seeded from the lap mode's time ticks
 * for one roll, then reseeded from that stored value. Drawing ignores rotation and fails on empty
 * cells and on curves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Env Tile UFO
/// </summary>
public class SPTileUFO : SpecialTile
{
    private const int CHANCE_TO_UFO_PLAYER = 100;
    private const string TILE_PATH = "SP_Ufo";

    private BuffUFO m_buffUfo;

    #region PUBLIC
    public SPTileUFO( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );

        // At start, there is no ufo to show in the world...
        if( m_dictSettings.ContainsKey( EEditorSettings.OBJECT ) == false )
        {
            // The tick count at creation becomes this tile's seed, which is restored as the global
            // random seed after each collision roll.
            m_dictSettings.Add( EEditorSettings.OBJECT, System.Environment.TickCount );
        }
    }

    public override bool DrawTile( int gridX, int gridY, ref Color32[] layer )
    {
        Tile track = Level.Instance.GetTile((int)Level.ELayer.STREET, gridX, gridY);
        // Both curve widths are rejected, as is a cell with no street, so the caller gets false
        // and the tile is not placed.
        if(track == null || track is STTileCurve || track is STTileNarrowCurve)
        {
            if( UIErrorText.Instance != null )
            {
                UIErrorText.Instance.ShowError();
            }
            return false;
        }
        // UFO is so hight up,.. so it should be rotation independend....
        drawTile( layer, GetSetting<Color>( EEditorSettings.COLOR_00 ));
        return true;
    }

    public override void OnCollisionEnter( CollisionController cc )
    {
        if( m_buffUfo == null )
        {
            // The buff component is looked up on the car the first time this tile is hit and then
            // cached for later collisions.
            m_buffUfo = RealCarMovementController.Instance.gameObject.GetComponent<BuffUFO>();
        }

        if( m_dictSettings.ContainsKey( EEditorSettings.OBJECT ) )
        {
            // have to be a different seed, for the random...
            UnityEngine.Random.seed = int.MaxValue - ModeSPLaps.InstanceSPLaps.TimeTicks;
            // Int Random.Range excludes its upper bound, so the roll is a value from 0 to 99.
            int randomNumber = UnityEngine.Random.Range( 0, CHANCE_TO_UFO_PLAYER );

            // The roll has already been taken, so putting the stored seed back does not change it.
            UnityEngine.Random.seed = (int)m_dictSettings[EEditorSettings.OBJECT];

            if( randomNumber <= CHANCE_TO_UFO_PLAYER )
            {
                // player get ...
                m_buffUfo.ActivateBuff();
            }
        }
    }
    #endregion //PUBLIC
}
