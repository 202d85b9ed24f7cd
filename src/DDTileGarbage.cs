using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Garbage tile drawn in random colours and rotation each time it is drawn.
/// </summary>
public class DDTileGarbage : DoodadTile {
	
	private const string        TILE_PATH			        = "DD_Garbage";

	public DDTileGarbage(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
		m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
		m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
	}
	
	public override bool DrawTile (int gridX, int gridY, ref Color32[] layer)
	{
		//Occurs when on top other collidable tile or multitile -> draw nothing
		Tile streetTile = Level.Instance.GetTile((int)Level.ELayer.STREET, gridX, gridY);
		// An occupied street cell at this grid point suppresses drawing.
		if(streetTile!= null)
			return false;
		
		// Both colours are random with alpha fixed at 0.75.
		Color c1 = new Color (UnityEngine.Random.Range (0.0f,1.0f), UnityEngine.Random.Range (0.0f,1.0f), UnityEngine.Random.Range (0.0f,1.0f), 0.75f);
		Color c2 = new Color (UnityEngine.Random.Range (0.0f,1.0f), UnityEngine.Random.Range (0.0f,1.0f), UnityEngine.Random.Range (0.0f,1.0f), 0.75f);

		// The integer Range excludes 3, so the rotation is one of values 0 to 2.
		drawTile(layer, c1, c2,(ERotation)(byte)(UnityEngine.Random.Range(0,3)));
		
		return true;
    }
}
