/*
 * Doodad tile with a bouncy physics material that keeps its own copy of the given settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class DDTileAstroSlug : DoodadTile {
	private const string TILE_PATH = "DD_AstroSlug";
	public DDTileAstroSlug( Dictionary<EEditorSettings, object> settings ) : base(TILE_PATH) {
		m_material.Material = PhysicsMaterial.MaterialType.BOUNCY;
		m_dictSettings = new Dictionary<EEditorSettings, object>( settings );
	}
	
	public override bool DrawTile(int gridX, int gridY, ref Color32[] layerChunkTx ) {
		// Nothing is drawn where the street layer has a tile in the same cell; false reports that
		// the tile was skipped.
		Tile streetTile = Level.Instance.GetTile( (int)Level.ELayer.STREET, gridX, gridY );
		if( streetTile != null ) {
			return false;
		}
		
		drawTile( layerChunkTx, GetSetting<Color>( EEditorSettings.COLOR_00 ), GetSetting<Color>( EEditorSettings.COLOR_01 ) );
		return true;
	}
}
