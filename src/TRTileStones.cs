/*
 * Stone terrain tile that sets its car handling in Setup, not in the constructor, and activates
 * the stones buff on the car each time it is triggered. The buff component is looked up on the
 * first trigger and then cached.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env Tile Stone
/// </summary>
public class TRTileStones : TerrainTile
{
    private const string TILE_PATH = "TR_Stones";

    private BuffStones m_buffStones;

    #region PUBLIC
    public TRTileStones( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
    }
    public override void Setup(int gridX, int gridY)
    {
        // The car settings are read when the tile is set up on the grid, so a controller that
        // appears after construction is still picked up.
        base.Setup(gridX, gridY);
        #region GENERIC SETTINGS...
        if( RealCarMovementController.Instance != null )
        {
            CarSettings = RealCarMovementController.Instance.GetInitSettingsCopy();
            // Only friction changes; every other handling value stays as in the initial copy.
            CarSettings.FFriction = 200;
        }
        CarFXType = CarFXController.EFXType.DIRT;
        #endregion //GENERIC SETTINGS...
    }

    public override void OnTrigger()
    {
        base.OnTrigger();
        if( m_buffStones == null )
        {
            m_buffStones = RealCarMovementController.Instance.gameObject.GetComponent<BuffStones>();
        }

        // Each trigger reactivates the buff.
        m_buffStones.ActivateBuff();
    }
    #endregion //PUBLIC
}
