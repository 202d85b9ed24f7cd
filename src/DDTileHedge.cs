/*
 * A breakable hedge doodad with a bouncy material and a Strength of 120. OnBreak spawns a hedge
 * particle burst tinted from the first tile colour and plays the hedge sound if a sound system
 * exists. It then pushes the car against its velocity at half the barrel's factor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileHedge : DoodadTile {
    
	private const float		    MIN_DESTRUCTION_SPEED				            = 120f;
    private const float         INVERSED_VELOCITY_FACTOR                        = 0.05f;

	private const string        TILE_PATH			                            = "DD_Hedge";
    	
    private static GameObject 	m_goParticlePrefab;

	public DDTileHedge(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
        m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
		m_material.Strength 	= MIN_DESTRUCTION_SPEED;
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);

        // The hedge FX prefab is loaded on the first construction and shared through the static
        // field.
        if (m_goParticlePrefab == null)
        {
            m_goParticlePrefab = Resources.Load("FX/DDHedgeFX") as GameObject;
        }
	}
	
	public override void OnBreak()
	{
        // Each colour channel gets a random shift between -0.1 and 0.1.
        Color effectColor = GetSetting<Color>(EEditorSettings.COLOR_TILE_ONE) + new Color(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
        spawnParticleEffectSelfDestroy(m_goParticlePrefab, effectColor, -90f);

        if (SoundSystem.Instance != null)
            SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.HEDGE);

        // The force is the negated velocity times 0.05.
        RealCarMovementController.Instance.AddDirForce(-RealCarMovementController.Instance.Velocity, INVERSED_VELOCITY_FACTOR);
	}
}
