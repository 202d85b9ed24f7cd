/*
 * The shared base for the two magnet tiles. Every successful draw registers the magnet once in a
 * static list. ActivateMagnet takes the car's distance and, within 250 units, applies a force at
 * the tile centre and starts particles and the magnet sound. Outside that range it stops both.
 * Subclasses supply the direction sign and the particle prefab.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DDTileMagnet : DoodadTile
{
    /// <summary>
    /// Compared with the car's plain distance from the magnet's centre, so the range is 250 units.
    /// </summary>
    protected const float               ACTIVATION_DIST                          = 250f;
    protected const float               FORCE_MULT                               = 1.35f;

    /// <summary>
    /// The sign of the force, set to 1 or -1 by the subclasses.
    /// </summary>
    protected float                     m_fDirection;

    protected GameObject                m_goParticlePrefab;

    /// <summary>
    /// A list of every magnet that has been drawn, created on the first draw.
    /// </summary>
    public static List<DDTileMagnet>    AllMagnets;
    
    protected AnimationCurve            animCurve                               = new AnimationCurve( new Keyframe(0, 0), new Keyframe(0.6f , 0), new Keyframe(1, 1));
	
	public DDTileMagnet(string path) : base(path) 
    {
        m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
	}

    public override bool DrawTile(int gridX, int gridY, ref Color32[] layerChunkTx)
    {
        bool drawn = base.DrawTile(gridX, gridY, ref layerChunkTx);

        if (drawn)
        {
            if (AllMagnets == null)
                AllMagnets          = new List<DDTileMagnet>();

            // The Contains check keeps a redraw from adding the same magnet twice.
            if (!AllMagnets.Contains(this))
                AllMagnets.Add(this);
        }

        return drawn;
    }

    /// <summary>
    /// Expects the car's distance from the magnet's centre (CollisionController passes Vector2.Distance).
    /// </summary>
    public virtual void ActivateMagnet(float distance)
    {
        if (distance < ACTIVATION_DIST)
        {
            // The strength passed is the direction times 1.35, so 1.35 for the positive magnet and
            // -1.35 for the negative one.
            RealCarMovementController.Instance.AddForce(Level.Instance.GetCenterPositionByGridPoint(GridX, GridY), m_fDirection * FORCE_MULT);

            // The else branch runs both when no particle system exists yet and when one is already
            // playing.
            if (Particles != null && !Particles.isPlaying)
                Particles.Play();
            else
                spawnParticleEffect(m_goParticlePrefab, -5f);

            if (SoundSystem.Instance != null)
                SoundSystem.Instance.PlayMagnetSFX();
        }
        else
        {
            if (SoundSystem.Instance != null)
                SoundSystem.Instance.StopMagnetSFX();

            if (Particles != null)
                Particles.Stop();
        }
    }
}
