/*
 * A pipe tile that gives PipeTile its X-crossing resource path and copies the editor settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTilePipeXCrossing : PipeTile {

	private const string        TILE_PATH			                            = "DD_PipeXCrossing";
	
	public DDTilePipeXCrossing(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}
}
