/*
 * Base for solid decoration tiles that cast a shadow, play the border sound and border effect
 * while the car touches them, and stop both on exit.
 */
using UnityEngine;

/// <summary>
/// Decoration Area Tile
/// </summary>
public class SpecialBorderTile : SpecialTile
{

    protected SpecialBorderTile( string path )
    : base( path )
    {
        // The material is set to SOLID in the constructor, so every derived border tile collides
        // as solid.
        m_material.Material = PhysicsMaterial.MaterialType.SOLID;
    }
    
    protected override void SetShadowSettings()
    {
        m_bShadow = true;
    }

    #region OVERRIDE
    public override void OnCollisionEnter( CollisionController cc )
    {
        if( SoundSystem.Instance != null)
        {
            SoundSystem.Instance.PlayBorderSFX();
        }
        RealCarMovementController.Instance.FXController.ShowBorderFX(true);
    }

    public override void OnCollisionExit()
    {
        // The base exit logic runs first, before the border sound and effect are switched off.
        base.OnCollisionExit();
        if( SoundSystem.Instance != null)
        {
            SoundSystem.Instance.StopBorderSFX();
        }
        RealCarMovementController.Instance.FXController.ShowBorderFX(false);
    }
    #endregion //OVERRIDE
}
