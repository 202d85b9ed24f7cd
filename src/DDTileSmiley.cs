/*
 * A decorative smiley doodad that copies its editor settings and turns its shadow off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileSmiley : DoodadTile {

	private const string        TILE_PATH			                            = "DD_Smiley";

	public DDTileSmiley(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}

	protected override void SetShadowSettings ()
	{
		m_bShadow = false;
	}
}
