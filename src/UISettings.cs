/*
 * Panel of settings for the current editor tool: two palette colors, a text field, a rotation
 * selector and a paint or fill toggle. Callers show a setting with SetSetting, which activates its
 * tab and fills in value and label, read values back with GetSetting, and open, close or hide
 * popups; Start deactivates them all. The static Instance is set on Awake or found in the scene on
 * first access.
 */
using UnityEngine;

public class UISettings : MonoBehaviour {
	[SerializeField]
	private UIPanelManager m_pmSettings;
	
	[SerializeField]
	private UIStateToggleBtn m_stbtnPaintType;
	
	// COLOR00
	
	[SerializeField]
	private UIPanelTab m_ptColor00;
	[SerializeField]
	private SpriteText m_stColor00;
	[SerializeField]
	private GUI_EZColorPicker m_uiColor00;
	
	// COLOR01
	
	[SerializeField]
	private UIPanelTab m_ptColor01;
	[SerializeField]
	private SpriteText m_stColor01;
	[SerializeField]
	private GUI_EZColorPicker m_uiColor01;
	
	// TEXT
	
	[SerializeField]
	private UIPanelTab m_ptText;
	[SerializeField]
	private SpriteText m_stText;
	[SerializeField]
	private UITextField m_uiTfText;
	
	private static UISettings instance;
	public static UISettings Instance {
		get {
			if( instance == null ) {
				// Lets callers reach the panel even before its own Awake has run.
				instance = (UISettings)(FindObjectOfType( typeof(UISettings) ));
			}
			return instance;
		}
		private set { 
			instance = value;
		}
	}
	
	// ROTATION
	
	[SerializeField]
	private UIPanelTab m_ptRotation;
	[SerializeField]
	private BtnsSettingsRotation m_settingRotation;
	
	public EPaintType PaintType {
		get {
			// Any state name other than "Paint" or "Fill" gives NONE.
			switch( m_stbtnPaintType.StateName ) {
				case "Paint":
					return EPaintType.PAINT;
				case "Fill":
					return EPaintType.FILL;
				default:
					return EPaintType.NONE;
			}
		}
	}
	
	public bool PaintTypeEnabled{
		get{
			return m_stbtnPaintType.gameObject.activeInHierarchy;
		}
		set{
			m_stbtnPaintType.gameObject.SetActive( value );
		}
	}
	
	private void Awake() {
		instance = this;
	}
	
	private void Start() {
		ActivateAll( false );
	}
	
	/// <summary>
	/// Returns a boxed Color, a string or an ERotation depending on the setting, and null for any
	/// other setting.
	/// </summary>
	public object GetSetting( EEditorSettings set ) {
		switch( set ) {
			case EEditorSettings.COLOR_00:
				return m_uiColor00.PaletteColor;
			case EEditorSettings.COLOR_01:
				return m_uiColor01.PaletteColor;
			case EEditorSettings.TEXT:
				return m_uiTfText.Text;
			case EEditorSettings.ROTATION:
				return m_settingRotation.GetActive();
		}
		return null;
	}
	
	/// <summary>
	/// obj must hold the matching type: a boxed Color for either color, a string for text and an
	/// ERotation for rotation, else the cast throws InvalidCastException. An empty label falls back
	/// to a default caption; other settings are ignored.
	/// </summary>
	public void SetSetting( EEditorSettings set, object obj, string label = "" ) {
		switch( set ) {
			case EEditorSettings.COLOR_00:
				m_ptColor00.gameObject.SetActive( true );
				m_uiColor00.SetColorValue( (Color)obj );
				if( label != string.Empty ) {
					m_stColor00.Text = label;
				} else {
					m_stColor00.Text = "color I";
				}
				break;
			case EEditorSettings.COLOR_01:
				m_ptColor01.gameObject.SetActive( true );
				m_uiColor01.SetColorValue( (Color)obj );
				if( label != string.Empty ) {
					m_stColor01.Text = label;
				} else {
					m_stColor01.Text = "color II";
				}
				break;
			case EEditorSettings.TEXT:
				m_ptText.gameObject.SetActive( true );
				if( label != string.Empty ) {
					m_stText.Text = label;
				} else {
					m_stText.Text = "text";
				}
				m_uiTfText.Text = (string)obj;
				break;
			case EEditorSettings.ROTATION:
				m_ptRotation.gameObject.SetActive( true );
				if( label != string.Empty ) {
					m_settingRotation.Label.Text = label;
				} else {
					m_settingRotation.Label.Text = "rotation";
				}
				// Selects the rotation button and reapplies the shared button graphics.
				m_settingRotation.SetActive( (ERotation)obj );
				break;
		}
	}
	
	/// <summary>
	/// Unchecks only the tab of the given setting; settings without a tab here are ignored.
	/// </summary>
	public void DismissSettingIfActive( EEditorSettings set ) {
		switch( set ) {
			case EEditorSettings.COLOR_00:
				m_ptColor00.Value = false;
				break;
			case EEditorSettings.COLOR_01:
				m_ptColor01.Value = false;
				break;
			case EEditorSettings.ROTATION:
				m_ptRotation.Value = false;
				break;
			case EEditorSettings.TEXT:
				m_ptText.Value = false;
				break;
		}
	}
	
	public void SetActiveSettingPopup( EEditorSettings set ) {
		switch( set ) {
			case EEditorSettings.COLOR_00:
				m_ptColor00.Value = true;
				break;
			case EEditorSettings.COLOR_01:
				m_ptColor01.Value = true;
				break;
			case EEditorSettings.ROTATION:
				m_ptRotation.Value = true;
				break;
			case EEditorSettings.TEXT:
				m_ptText.Value = true;
				break;
		}
	}
	
	public void ActivateAll( bool activate ) {
		PaintTypeEnabled = activate;
		
		m_ptColor00.gameObject.SetActive( activate );
		m_ptColor01.gameObject.SetActive( activate );
		m_ptText.gameObject.SetActive( activate );
		m_ptRotation.gameObject.SetActive( activate );
	}
	
	public void DismissAll() {
		if( m_pmSettings.CurrentPanel != null ) {
			// The panel is dismissed only when its local y is not -200; the tabs are unchecked
			// either way.
			if( m_pmSettings.CurrentPanel.transform.localPosition.y != -200 ) {
				m_pmSettings.Dismiss();
			}
		}
		m_ptColor00.Value = false;
		m_ptColor01.Value = false;
		m_ptText.Value = false;
		m_ptRotation.Value = false;
	}
}
