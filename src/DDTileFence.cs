/*
 * A bouncy fence doodad that copies its editor settings and adds no behaviour beyond its base
 * tile.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileFence : DoodadTile {

	private const string        TILE_PATH			                            = "DD_Fence";

	public DDTileFence(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}
}
