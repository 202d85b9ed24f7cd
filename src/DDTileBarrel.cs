/*
 * A breakable barrel doodad. The constructor gives it a bouncy material, sets its Strength to the
 * 230 break speed and copies the editor settings. OnBreak fires a tinted particle burst and a
 * crate-break sound, and pushes the car against its own motion.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileBarrel : DoodadTile {

	private const float		    MIN_BREAK_SPEED				                    = 230f;
    private const float         INVERSED_VELOCITY_FACTOR                        = 0.1f;

	private const string        TILE_PATH			                            = "DD_Barrel";

	private static GameObject 	m_goParticlePrefab;

	public DDTileBarrel(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
        m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
        m_material.Strength     = MIN_BREAK_SPEED;
        m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);


        // The static prefab is loaded on the first construction and shared by every barrel after
        // that.
        if (m_goParticlePrefab == null)
        {
            m_goParticlePrefab = Resources.Load("FX/DDCrateFX") as GameObject;
        }
	}

	public override void OnBreak()
	{
        // Each channel of the first tile colour is jittered by up to ±0.1, so a red of 0.5 ends up
        // between 0.4 and 0.6.
        Color effectColor = GetSetting<Color>(EEditorSettings.COLOR_TILE_ONE) + new Color(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
        spawnParticleEffectSelfDestroy(m_goParticlePrefab, effectColor, -90f);

        if (SoundSystem.Instance != null)
            SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.CRATE_BREAK);

        // The push runs opposite the car's current velocity, scaled by 0.1.
        RealCarMovementController.Instance.AddDirForce(-RealCarMovementController.Instance.Velocity, INVERSED_VELOCITY_FACTOR);
	}
}
