/*
 * Keeps a set of rotation radio buttons showing one shared texture and UV rectangle, by default
 * those of the TOP button, while tracking which rotation is selected. Awake builds the
 * rotation-to-button lookup and makes each button reapply the current graphics when pressed;
 * SetGraphics swaps the graphics on all buttons at once.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class BtnsSettingsRotation : MonoBehaviour {
	[System.Serializable]
	public class Map {
		public ERotation Rotation;
		public UIRadioBtn Button;
	}
	
	private Dictionary<ERotation, UIRadioBtn> m_dictRotBtnMap;
	
	[SerializeField]
	private Map[] m_arrRotationBtnMap = new Map[4];
	
	private Texture2D m_txStandard;
	private Rect m_uvsStandard;
	private Texture2D m_txCurrent;
	private Rect m_uvsCurrent;
	
	public SpriteText Label;
	
	private void Awake() {
		if( m_dictRotBtnMap == null || m_dictRotBtnMap.Count == 0) {
			m_dictRotBtnMap = new Dictionary<ERotation, UIRadioBtn>();
			// ToDictionary throws if two entries share a rotation, and the next line needs a TOP
			// entry.
			m_dictRotBtnMap = m_arrRotationBtnMap.ToDictionary( m => m.Rotation, v => v.Button );
			
			m_txStandard = m_dictRotBtnMap[ERotation.TOP].renderer.material.GetTexture("_MainTex") as Texture2D;
			m_uvsStandard = m_dictRotBtnMap[ERotation.TOP].GetUVs();
			m_txCurrent = m_txStandard;
			m_uvsCurrent = m_uvsStandard;
			
			
			foreach( UIRadioBtn btn in m_dictRotBtnMap.Values ) {
				btn.scriptWithMethodToInvoke = this;
				btn.methodToInvoke = "updateGraphics";
			}
		}
	}
	
	void OnEnable() {
		updateGraphics();
	}
	
	private void updateGraphics() {
		SetGraphics( m_txCurrent, m_uvsCurrent );
	}
	
	public void SetGraphics( Texture2D gfx, UIRadioBtn radBtn ) {
		if( gfx != null ) {
			m_txCurrent = gfx;
			m_uvsCurrent = radBtn.GetUVs();
		} else {
			m_txCurrent = m_txStandard;
			m_uvsCurrent = m_uvsStandard;
		}
		SetGraphics( m_txCurrent, m_uvsCurrent );
	}
	
	public void SetGraphics( Texture2D gfx, Rect uvs ) {
		m_txCurrent = gfx;
		m_uvsCurrent = uvs;
		
		foreach( UIRadioBtn btn in m_dictRotBtnMap.Values ) {
			btn.renderer.material.SetTexture( "_MainTex", m_txCurrent );
			btn.SetUVs( m_uvsCurrent );
		}
	}
	
	public void SetActive( ERotation rotation ) {
		m_dictRotBtnMap[ rotation ].SetState( 0 );
		m_dictRotBtnMap[ rotation ].Value = true;
		SetGraphics( m_txCurrent, m_uvsCurrent );
	}
	
	public ERotation GetActive() {
		if( m_dictRotBtnMap == null || m_dictRotBtnMap.Count == 0 ) {
			return ERotation.TOP;
		}
		// If no button is checked, FirstOrDefault yields an empty pair, so the default ERotation
		// value is returned.
		return m_dictRotBtnMap.FirstOrDefault( btn => btn.Value.Value == true ).Key;
	}
}
