/*
 * A pipe tile that passes its curve resource path to PipeTile and copies the editor settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTilePipeCurve : PipeTile {

	private const string        TILE_PATH			                            = "DD_PipeCurve";
	
	public DDTilePipeCurve(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}
}
