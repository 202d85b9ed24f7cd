/*
 * A decorative heart doodad that copies its editor settings and sets no material. It is drawn
 * without a shadow.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileHeart : DoodadTile {

	private const string        TILE_PATH			        = "DD_Heart";

	public DDTileHeart(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}

	protected override void SetShadowSettings ()
	{
		m_bShadow = false;
	}
}
