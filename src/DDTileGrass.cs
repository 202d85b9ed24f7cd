/*
 * A grass doodad that changes how the car handles rather than blocking it. The constructor copies
 * the car's initial settings and overrides the cornering, angular speed, slip snap and friction
 * values, and it tags the tile with dirt FX. Triggering sets the drift movement state, and a
 * collision spawns a tinted particle burst. No shadow is drawn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileGrass : DoodadTile {
	
	private const string        TILE_PATH			                            = "DD_Grass";
	
	private static GameObject 	m_goParticlePrefab;
	
	public DDTileGrass(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_dictSettings          		= new Dictionary<EEditorSettings, object>(settings);
        // If no car controller exists when the tile is built, CarSettings is left unset.
        if(RealCarMovementController.Instance != null){
            CarSettings = RealCarMovementController.Instance.GetInitSettingsCopy();
            CarSettings.FCorneringStiffness        = 0.3f;
			CarSettings.FAngularVelocitySpeed      = 1f;
			CarSettings.FSlipAngleSnap			   = -1f;
			CarSettings.FFriction				   = 100f;
        }
        CarFXType       = CarFXController.EFXType.DIRT;

		if (m_goParticlePrefab == null)
		{
			m_goParticlePrefab = Resources.Load("FX/DDGrassFX") as GameObject;
		}
	}

	/// <summary>
	/// The shadow flag is turned off instead of using the base setup.
	/// </summary>
	protected override void SetShadowSettings ()
	{
		m_bShadow = false;
	}
	
	public override void OnTrigger()
	{
		CarMovementState = RealCarMovementController.EMovementState.DRIFT;
	}
	
	public override void OnCollisionEnter (CollisionController c)
    {
        // The burst colour is the first tile colour shifted by up to ±0.1 per channel.
        Color effectColor = GetSetting<Color>(EEditorSettings.COLOR_TILE_ONE) + new Color(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
        spawnParticleEffectSelfDestroy(m_goParticlePrefab, effectColor, -90f);
	}
}
