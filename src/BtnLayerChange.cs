/*
 * Makes a panel tab act as a layer selector: checking it activates the layer named after its game
 * object and shows the tools panel, while unchecking hides that panel. The tool name label, tools
 * panel and tool buttons are looked up by name once and shared statically by all instances;
 * OnDestroy clears them so a later instance looks them up again.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(UIPanelTab))]
public class BtnLayerChange : MonoBehaviour {
	private UIPanelTab m_uiBtnPanelTab;
	private static UIRadioBtn[] m_arrAllToolButtons;
	private static SpriteText m_stToolName;
	private static UIPanel m_pTools;
	
	void OnEnable(){
		m_uiBtnPanelTab = gameObject.GetComponent<UIPanelTab>();
		m_uiBtnPanelTab.scriptWithMethodToInvoke = this;
		m_uiBtnPanelTab.methodToInvoke = "hideOther";
		m_uiBtnPanelTab.Value = false;
		
		if( m_arrAllToolButtons == null ) {
			m_arrAllToolButtons = GameObject.Find( "03_ButtonGroups" ).GetComponentsInChildren<UIRadioBtn>();
		}
		if( m_stToolName == null ) {
			m_stToolName = GameObject.Find("05_ToolName").GetComponent<SpriteText>();
			m_stToolName.Text = Localization.GetLocalizationItem( "EDITOR_TOOLS_NOTHING" ).Text;
		}
		if( m_pTools == null ) {
			m_pTools = GameObject.Find("00_ToolsPanel").GetComponent<UIPanel>();
		}
		
		// A tools panel resting at (0,0) counts as shown and one at (0,-500) as hidden; enabling
		// dismisses a shown panel and clears the active tool.
		if( m_pTools.transform.localPosition == new Vector3( 0, 0 ) ) {
			m_pTools.Dismiss();
		}
		if( LevelEditor.Instance != null ) {
			LevelEditor.Instance.ActiveTool = null;
		}
	}
	private void OnDestroy() {
		m_arrAllToolButtons = null;
		m_stToolName = null;
		m_pTools = null;
	}
	
	private void hideOther() {
		if( m_uiBtnPanelTab.Value ) {
			m_stToolName.Text = Localization.GetLocalizationItem("EDITOR_TOOLS_NOTHING").Text;
			
			if( m_pTools.transform.localPosition == new Vector3( 0, -500 )) {
				m_pTools.BringIn();
			}
			
			m_pTools.GetComponentsInChildren<UIRadioBtn>().ToList().ForEach(delegate(UIRadioBtn btn) {
				btn.SetColor(Color.white);
			});
			
			LevelEditor.Instance.SetActiveLayer(gameObject.name);
			LevelEditor.Instance.ActiveTool = null;
		} else if( m_pTools.transform.localPosition == new Vector3( 0, 0 ) ) {
			// Unchecking the active layer's tab while tools are shown only hides the panel and
			// checks the tab again.
			if( LevelEditor.Instance.IsLayerActive(gameObject.name) ) {
				m_uiBtnPanelTab.Value = true;
			}
			m_pTools.Dismiss();
		} else {
			m_pTools.BringIn();
			m_uiBtnPanelTab.Value = true;
		}
	}
}
