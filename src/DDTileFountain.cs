/*
 * A fountain doodad drawn without a shadow. Each draw the base accepts spawns a particle effect.
 * On collision it gives the car a burn buff lasting 2 seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileFountain : DoodadTile {
    private const float BURN_TIME                           = 2.0f;
    	
	private const string        TILE_PATH			        = "DD_Fountain";

    private static GameObject   m_goParticlePrefab;
    private BuffBurn            m_buffBurn;

	public DDTileFountain(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
        m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}

    protected override void SetShadowSettings()
    {
        m_bShadow               = false;
    }

    public override bool DrawTile(int gridX, int gridY, ref Color32[] layerChunkTx)
    {
        // The FX prefab is loaded lazily on the first accepted draw. If the base declines to draw,
        // no effect is spawned.
        bool drawn = base.DrawTile(gridX, gridY, ref layerChunkTx);

        if (drawn)
        {
            if (m_goParticlePrefab == null)
            {
                m_goParticlePrefab = Resources.Load("FX/DDFountainFX") as GameObject;
            }
            
            spawnParticleEffect(m_goParticlePrefab, -5f);
        }

        return drawn;
    }

    public override void OnCollisionEnter(CollisionController cc)
    {
        // The car's BuffBurn component is looked up on the first collision and cached for later
        // ones.
        if (m_buffBurn == null)
            m_buffBurn = RealCarMovementController.Instance.gameObject.GetComponent<BuffBurn>();

        m_buffBurn.SetupAndActivate(BURN_TIME);
    }
}
