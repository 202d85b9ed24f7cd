/*
 * A pipe tile that gives PipeTile its straight-piece resource path and copies the editor settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTilePipeStraight : PipeTile {

	private const string        TILE_PATH			                            = "DD_PipeStraight";

	public DDTilePipeStraight(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {	
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}
}
