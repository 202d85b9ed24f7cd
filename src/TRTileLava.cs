/*
 * Lava terrain tile in fixed red and gold that, when triggered, spawns a lava particle effect at
 * the car, stops the car and resets it through the game mode. The particle prefab is kept in a
 * static field, so it is loaded from Resources once and shared by all lava tiles.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Env Tile Lava
/// </summary>
public class TRTileLava : TerrainTile
{
    private const string TILE_PATH = "TR_Lava";
    
    /// <summary>
    /// The field is static and shared, so it is loaded by the first constructor and stays loaded
    /// across tiles.
    /// </summary>
    private static GameObject m_goParticlePrefab;

    #region PUBLIC
    public TRTileLava( Dictionary< EEditorSettings, object > settings )
    : base( TILE_PATH )
    {
        m_dictSettings = new Dictionary< EEditorSettings, object >( settings );
        // Both colours are forced, overriding any passed settings.
        m_dictSettings[ EEditorSettings.COLOR_00 ] = Colors.TNTRed;
        m_dictSettings[ EEditorSettings.COLOR_01 ] = Colors.Gold;

        #region GENERIC SETTINGS...
        if( RealCarMovementController.Instance != null )
        {
            CarSettings = RealCarMovementController.Instance.GetInitSettingsCopy();
            CarSettings.FFriction = 400;
        }
        #endregion //GENERIC SETTINGS...

        if(m_goParticlePrefab == null)
        {
            m_goParticlePrefab = Resources.Load("FX/CarLavaFX") as GameObject;
        }
    }
    public override bool DrawTile( int gridX, int gridY, ref Color32[] layer )
    {
        // Two colours without a rotation are drawn, unlike the river tiles.
        drawTile( layer, GetSetting< Color >( EEditorSettings.COLOR_00 ), GetSetting< Color >( EEditorSettings.COLOR_01 ) );
        return true;
    }

    public override void OnTrigger()
    {
        base.OnTrigger();
        var particlePos = RealCarMovementController.Instance.transform.position;
        // The effect is spawned 10 units lower on z than the car's position.
        particlePos.z -= 10;
        spawnParticleEffectSelfDestroy(m_goParticlePrefab, particlePos);
        RealCarMovementController.Instance.StopCar();
        // The car is stopped before the game mode resets it.
        GameMode.Instance.ResetCar(1);
    }
    #endregion //PUBLIC
}
