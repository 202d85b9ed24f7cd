/*
 * A bouncy rock doodad. Its rotation setting is replaced with a random ERotation from
 * Random.Range(0,3), so the value is 0, 1 or 2.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileRock : DoodadTile {

	private const string        TILE_PATH			                            = "DD_Rock";

	public DDTileRock(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
		m_dictSettings[EEditorSettings.VALUE_ROTATION] = (ERotation)(byte)(UnityEngine.Random.Range(0,3));
	}
}
