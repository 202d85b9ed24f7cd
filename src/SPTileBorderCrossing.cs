using UnityEngine;
using System.Collections.Generic;

/**
 * Start width: 	1 track tile
 * End width: 		1 track tile
 */
public class SPTileBorderCrossing : SpecialBorderTile {

	const string TILE_PATH = "SP_BorderStandardCrossing";

	/// <summary>
	/// Borders only pick their asset path; the settings dictionary is copied so the caller's
	/// dictionary is not shared.
	/// </summary>
	public SPTileBorderCrossing (Dictionary<EEditorSettings, object> settings) : base(TILE_PATH) {
        m_dictSettings = new Dictionary<EEditorSettings, object>(settings);
	}
}
