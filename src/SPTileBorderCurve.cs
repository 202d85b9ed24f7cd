using UnityEngine;
using System.Collections.Generic;

/**
 * Start width: 	1 track tile
 * End width: 		1 track tile
 */
public class SPTileBorderCurve : SpecialBorderTile {

	const string TILE_PATH = "SP_BorderStandardCurve";

	/// <summary>
	/// Same as the other border tiles, differing only in the asset path.
	/// </summary>
	public SPTileBorderCurve (Dictionary<EEditorSettings, object> settings) : base(TILE_PATH) {
        m_dictSettings = new Dictionary<EEditorSettings, object>(settings);
	}
}
