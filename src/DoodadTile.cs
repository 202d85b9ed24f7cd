using UnityEngine;

/**
 * For tiles sprites: 1 px = 1 height
 */

public abstract class DoodadTile : Tile {

	protected const string SUB_PATH = "Doodads/";
	
	/// <summary>
	/// Every doodad asset path is prefixed with SUB_PATH, so a subclass passing "Rock" loads
	/// "Doodads/Rock".
	/// </summary>
	protected DoodadTile(string path) : base(SUB_PATH + path) {}

	protected override void SetShadowSettings () {
		m_bShadow = true;
	}

	/// <summary>
	/// Doodads may only sit off the track: any tile on the street layer at this cell makes the draw fail and
	/// return false. The four branches pick the drawTile overload from which of ROTATION and
	/// OUTLINE are set; COLOR is read in every case.
	/// </summary>
	public override bool DrawTile(int gridX, int gridY, ref Color32[] layerChunkTx) {
		Tile track = Level.Instance.GetTile((int)Level.ELayer.STREET, gridX, gridY);
		if (track != null) return false;
		if ((DictSettings.ContainsKey(EEditorSettings.ROTATION))) 
		{
			if ((DictSettings.ContainsKey(EEditorSettings.OUTLINE)))
			{
				drawTile(layerChunkTx, GetSetting<Color>(EEditorSettings.COLOR), GetSetting<Color>(EEditorSettings.OUTLINE), GetSetting<ERotation>(EEditorSettings.ROTATION));
			}
			else 
			{
				drawTile(layerChunkTx, GetSetting<Color>(EEditorSettings.COLOR), GetSetting<ERotation>(EEditorSettings.ROTATION));
			}
		} 
		else 
		{
			if ((DictSettings.ContainsKey(EEditorSettings.OUTLINE)))
			{
				drawTile(layerChunkTx, GetSetting<Color>(EEditorSettings.COLOR), GetSetting<Color>(EEditorSettings.OUTLINE));
			}
			else 
			{
				drawTile(layerChunkTx, GetSetting<Color>(EEditorSettings.COLOR));
			}
		}
		return true;
	}

	/// <summary>
	/// These overrides only forward to the base, so subclasses inherit the base collision behaviour
	/// unchanged.
	/// </summary>
	public override void OnCollisionEnter(CollisionController cc) {
		base.OnCollisionEnter(cc);
	}
	
	public override void OnCollisionStay(CollisionController cc) {
		base.OnCollisionStay(cc);
	}

}
