/*
 * Doodad tile for the direction arrow asset that keeps its own copy of the given settings and
 * casts no shadow.
 */
using System.Collections.Generic;
using UnityEngine;

public class DDTileArrow : DoodadTile {
	private const string TILE_PATH = "DD_DirectionArrow";
	public DDTileArrow( Dictionary<EEditorSettings, object> settings ) : base(TILE_PATH) {
		m_dictSettings = new Dictionary<EEditorSettings, object>( settings );
	}
	
	protected override void SetShadowSettings () {
		m_bShadow = false;
	}
}
