using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Explosive that burns the car and removes itself on contact.
/// </summary>
public class DDTileTNT : DoodadTile {

	private const string		TILE_PATH			= "DD_TNT";
	
	private static GameObject 	m_goParticlePrefab;
	private BuffBurn			m_buffBurn;

	public DDTileTNT(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH){
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
        // Fixed colours always override any editor settings.
        m_dictSettings[EEditorSettings.COLOR_TILE_ONE] = Colors.TNTRed;
        m_dictSettings[EEditorSettings.COLOR_TILE_TWO] = Colors.TNTGray;
        
        if (m_goParticlePrefab == null)
		{
			m_goParticlePrefab = Resources.Load("FX/CarExplodeFX") as GameObject;
		}
	}
	
	public override bool DrawTile (int gridX, int gridY, ref Color32[] layerChunkTx)
	{
		//Occurs when on top other collidable tile or multitile -> draw nothing
		Tile streetTile = Level.Instance.GetTile((int)Level.ELayer.STREET, gridX, gridY);
		if(streetTile !=null)
			return false;
		
		drawTile(layerChunkTx, GetSetting<Color>(EEditorSettings.COLOR_TILE_ONE), GetSetting<Color>(EEditorSettings.COLOR_TILE_TWO));
		
		return true;
    }

	public override void OnCollisionEnter (CollisionController cc)
	{
		// The explosion effect spawns before the tile is removed from the doodad layer.
		spawnParticleEffectSelfDestroy(m_goParticlePrefab);
		
		if (m_buffBurn == null)
			m_buffBurn = RealCarMovementController.Instance.gameObject.GetComponent<BuffBurn>();
		// Uses the burn buff's default duration, unlike the fountain's two seconds.
		m_buffBurn.SetupAndActivate();

		// Marked as deleted in game so it can be tracked, then cleared from the doodad layer.
		Tile.AddIngameDeletedTile(this);
		Level.Instance.SetTile((int)Level.ELayer.DOODAD, GridX, GridY, null, true);
	}
}
