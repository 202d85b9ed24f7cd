/*
 * A bouncy palm doodad that copies its editor settings and adds no behaviour of its own.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTilePalm : DoodadTile {

	private const string        TILE_PATH			                            = "DD_Palm";

	public DDTilePalm(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}
}
