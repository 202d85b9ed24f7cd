using UnityEngine;
using System.Collections.Generic;

/**
 * Start width: 	1 track tile
 * End width: 		1 track tile
 */
public class SPTileBorderStraight : SpecialBorderTile {

	const string TILE_PATH = "SP_BorderStandardStraight";

	/// <summary>
	/// Same as the other border tiles, differing only in the asset path.
	/// </summary>
	public SPTileBorderStraight (Dictionary<EEditorSettings, object> settings) : base(TILE_PATH) {
        m_dictSettings = new Dictionary<EEditorSettings, object>(settings);
	}
}
