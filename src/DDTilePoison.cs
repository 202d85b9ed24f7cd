/*
 * A poison doodad drawn without a shadow and always coloured poison green. Each draw the base
 * accepts spawns a poison particle effect. A collision activates the car's BuffPoison component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTilePoison : DoodadTile {
	
	private const string        TILE_PATH			                            = "DD_Poison";
	
	private static GameObject 	m_goParticlePrefab;
	
	private BuffPoison			m_buffPoison;
	
	public DDTilePoison(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_dictSettings          		= new Dictionary<EEditorSettings, object>(settings);
        
        // This replaces any first tile colour that came from the editor settings.
        m_dictSettings[EEditorSettings.COLOR_TILE_ONE] = Colors.PoisonGreen;
    }

    protected override void SetShadowSettings ()
    {
        m_bShadow = false;
    }
	
	public override bool DrawTile (int gridX, int gridY, ref Color32[] layerChunkTx)
	{
        bool drawn = base.DrawTile(gridX, gridY, ref layerChunkTx);

        if (drawn)
        {
            // The FX prefab is loaded on the first accepted draw and kept in the static field.
            if (m_goParticlePrefab == null)
            {
                m_goParticlePrefab = Resources.Load("FX/DDPoisonFX") as GameObject;
            }
            
            spawnParticleEffect(m_goParticlePrefab, -5f);
        }

        return drawn;
	}
	
	public override void OnCollisionEnter (CollisionController cc)
	{
		// The BuffPoison component is fetched on the first collision and reused afterwards.
		if (m_buffPoison == null)
			m_buffPoison = RealCarMovementController.Instance.gameObject.GetComponent<BuffPoison>();
		m_buffPoison.ActivateBuff();
	}
}
