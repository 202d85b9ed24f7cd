/*
 * A bouncy rock-cluster doodad. Its rotation setting is overwritten with Random.Range(0,3) as an
 * ERotation, which yields 0, 1 or 2.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileMoreRocks : DoodadTile {

	private const string        TILE_PATH			                            = "DD_MoreRocks";

	public DDTileMoreRocks(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
		
		m_dictSettings[EEditorSettings.VALUE_ROTATION] = (ERotation)(byte)(UnityEngine.Random.Range(0,3));
	}
}
