/*
 * A reed doodad that casts a shadow. A fast collision destroys it with particles, the hedge sound
 * and a braking push, and removes it from the doodad layer. A slower collision activates the car's
 * reed buff and records this reed as the current one. OnCollisionExit ends the buff only if this
 * reed is still recorded as current.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileReed : DoodadTile {
    
    private const float		    MIN_DESTRUCTION_SPEED				            = 120f;
    private const float         INVERSED_VELOCITY_FACTOR                        = 0.05f;

	private const string        TILE_PATH			                            = "DD_Reed";

    private static GameObject 	m_goParticlePrefab;

    private BuffReed			m_buffReed;
	
	public DDTileReed(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
        
        if (m_goParticlePrefab == null)
        {
            m_goParticlePrefab = Resources.Load("FX/DDHedgeFX") as GameObject;
        }
	}

    protected override void SetShadowSettings ()
    {
        m_bShadow = true;
    }
    
	public override void OnCollisionEnter (CollisionController c)
	{
        // The speed must be strictly above 120. At exactly 120 the car gets the reed buff instead
        // of breaking the reed.
        if (RealCarMovementController.Instance != null && RealCarMovementController.Instance.Speed > MIN_DESTRUCTION_SPEED)
        {
            Color effectColor = GetSetting<Color>(EEditorSettings.COLOR_TILE_ONE) + new Color(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
            spawnParticleEffectSelfDestroy(m_goParticlePrefab, effectColor, -90f);

            if (SoundSystem.Instance != null)
                SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.HEDGE);

            // The push is the negated velocity scaled by 0.05.
            RealCarMovementController.Instance.AddDirForce(-RealCarMovementController.Instance.Velocity, INVERSED_VELOCITY_FACTOR);
            
			// Recorded as deleted in game before the cell on the doodad layer is cleared.
			Tile.AddIngameDeletedTile(this);
            // Clearing the doodad cell removes this reed from the level grid.
            Level.Instance.SetTile((int)Level.ELayer.DOODAD, GridX, GridY, null, true);
        }
        else
        {
            if (m_buffReed == null)
                m_buffReed = RealCarMovementController.Instance.gameObject.GetComponent<BuffReed>();

            m_buffReed.ActivateBuff();
            // Recording CurrentReed lets OnCollisionExit tell which reed started the buff.
            m_buffReed.CurrentReed = this;
        }
	}

    public override void OnCollisionExit()
    {
        // If a different reed has since become current, leaving this one leaves the buff running.
        if (m_buffReed != null && m_buffReed.CurrentReed == this)
        {
            m_buffReed.DestroyBuff();
            m_buffReed.CurrentReed = null;
        }
    }
}
