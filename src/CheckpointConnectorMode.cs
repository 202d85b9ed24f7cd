/*
 * Switches the editor into a checkpoint connecting mode and back. StartEditMode records the active
 * state of each listed object, hides them, resizes the camera and makes the connector tool active
 * with the revert and undo buttons wired to it. EndEditMode restores those states and clears the
 * tool, so it must follow a successful StartEditMode, which creates the saved state dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CheckpointConnectorMode : MonoBehaviour {
	
	[SerializeField]
	private GameObject[] m_arrToDisable;
	
	[SerializeField]
	private ToolCheckpointConnector m_connectorTool;
	
	
	[SerializeField]
	private UIButton m_btnRevert;
	[SerializeField]
	private UIButton m_btnTestDrive;
	[SerializeField]
	private UIButton m_btnUndo;
	
	private Dictionary<GameObject, bool> m_dictDisabledSave;
	
	private ToolBase m_tbLastSelectedTool;
	
	public void StartEditMode() {
		// Requires a start tile and at least one checkpoint; otherwise the panel is hidden and a
		// message shown instead.
		if( SPTileStart.StartTile == null || SPTileCheckpoint.CheckpointTiles == null || SPTileCheckpoint.CheckpointTiles.Count == 0) {
			gameObject.GetComponent<UIPanel>().Dismiss();
			
			UIMessageBox.ShowMessage("EDITOR_MESSAGE_NOSTART_HEADER", "EDITOR_MESSAGE_NOSTART_SIDE_HEADER", "EDITOR_MESSAGE_NOSTART_BTN_OK", delegate {}, true);
			return;
		}
		
		gameObject.GetComponent<UIPanel>().BringIn();
		
		
		// The larger of the two level texture dimensions is used, e.g. 256 for a 256 by 128
		// texture.
		Camera.main.orthographicSize = Level.Instance.TextureWidth > Level.Instance.TextureHeight ? Level.Instance.TextureWidth : Level.Instance.TextureHeight;
		LevelEditor.Instance.CenterCamera(true);
		
		m_dictDisabledSave = m_arrToDisable.ToDictionary( go => go, go => go.activeSelf );
		// save active state and deactivate
		// but activate RevertBtn
		foreach( GameObject go in m_arrToDisable ) {
			if( go.name == "01_BtnPublish" || go.name == "02_BtnSave" ) {
				go.GetComponent<UIPanelTab>().Value = false;
			}
			go.SetActive( false );
		}
		// Activated after the loop so it stays visible even if listed among the objects to hide.
		m_btnRevert.gameObject.SetActive( true );
		
		LevelEditor.Instance.ActiveTool = m_connectorTool;
		
		m_btnRevert.scriptWithMethodToInvoke = m_connectorTool;
		m_btnRevert.methodToInvoke = "ResetConnections";
		
		m_btnUndo.scriptWithMethodToInvoke = m_connectorTool;
		m_btnUndo.methodToInvoke = "Undo";
	}
	
	public void EndEditMode() {
		foreach( KeyValuePair<GameObject, bool> entry in m_dictDisabledSave ) {
			// the ingame world tools does not deactivate with the outside .activeState
			// fixed with SetActive( false ) in StartEditMode method, but returns previous to default state (activated)
			if( entry.Key.name == "PublishMenu" ) {
				entry.Key.SetActive( false );
			} else {
				entry.Key.SetActive( entry.Value );
			}
		}
		m_dictDisabledSave.Clear();
		
		m_btnRevert.gameObject.SetActive( false );
		
		LevelEditor.Instance.CenterCamera(true);
		LevelEditor.Instance.ActiveTool = null;
		
		gameObject.GetComponent<UIPanel>().Dismiss();
	}
}
