/*
 * A breakable crate doodad that is bouncy and has a Strength of 230. OnBreak spawns a particle
 * burst tinted from the first tile colour, plays the crate-break sound when a sound system exists,
 * and pushes the car against its velocity. Its shadow setup is the base one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileCrate : DoodadTile {

	private const float		    MIN_BREAK_SPEED				                    = 230f;
    private const float         INVERSED_VELOCITY_FACTOR                        = 0.1f;

	private const string        TILE_PATH			                            = "DD_Crate";
    	
    private static GameObject 	m_goParticlePrefab;

	public DDTileCrate(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
        m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
        m_material.Strength     = MIN_BREAK_SPEED;
        m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);

        // The FX prefab is loaded once into the static field and reused by all crates.
        if (m_goParticlePrefab == null)
        {
            m_goParticlePrefab = Resources.Load("FX/DDCrateFX") as GameObject;
        }
	}

	public override void OnBreak()
	{
        // A random offset of up to ±0.1 per channel keeps the bursts from looking identical.
        Color effectColor = GetSetting<Color>(EEditorSettings.COLOR_TILE_ONE) + new Color(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
        spawnParticleEffectSelfDestroy(m_goParticlePrefab, effectColor, -90f);

        if (SoundSystem.Instance != null)
            SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.CRATE_BREAK);

        // The force is the negated velocity at a factor of 0.1.
        RealCarMovementController.Instance.AddDirForce(-RealCarMovementController.Instance.Velocity, INVERSED_VELOCITY_FACTOR);
	}

	/// <summary>
	/// This override only defers to the base shadow settings.
	/// </summary>
	protected override void SetShadowSettings ()
	{
		base.SetShadowSettings ();
	}
}
