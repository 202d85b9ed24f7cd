/*
 * A bouncy tree doodad that copies its editor settings. Its shadow override defers entirely to the
 * base.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileTree : DoodadTile {

	private const string        TILE_PATH			                            = "DD_Tree";
	
	public DDTileTree(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
    }

    protected override void SetShadowSettings ()
    {
        base.SetShadowSettings ();
    }
}
