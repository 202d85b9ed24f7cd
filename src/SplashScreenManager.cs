/*
 * On the first app start it shows a language picker. Each button maps by its lowercased name to a
 * language code that is saved to MiscData.Language when pressed. Otherwise it completes at once.
 * Complete is a static flag that becomes true once a language is picked or when the picker is
 * skipped. On the first Start of a run on that path, it also sets LoadingScreen.ForceLoading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class SplashScreenManager : MonoBehaviour 
{
	[SerializeField]
	private UIButton[] m_btnLanguageSelect 				= null;
	[SerializeField]
	private GameObject m_goLanguageSelect				= null;
	
	private Dictionary<UIButton, string> m_dictButtonLanguageMap = null;
	private int m_iCurrentPanelIndex					= 0;
	private bool m_bSkipped                             = false;
	
	private static bool m_bFirstLoad                   = true;
	public static bool Complete{get; private set;}
	
	private void Start() 
	{
		// Each button's lowercased GameObject name becomes its language code, so a button named
		// "EN" yields "en". The same button listed twice makes ToDictionary throw.
		m_dictButtonLanguageMap = m_btnLanguageSelect.ToDictionary(btn => btn, btn => btn.name.ToLower());
		m_iCurrentPanelIndex = 0;
		Complete = false;
		
		// the splashscreen visual object is attach to this object
		// leave it here that the textures are loaded
		
		this.enabled = false;
		
		m_bSkipped = false;
		
		// A missing key defaults to 1, which counts as a first start, and so does any nonzero
		// value.
		bool firstStart = PlayerPrefs.GetInt("RAB_FirstStart", 1) == 0 ? false : true;
		if(firstStart)
		{
			showLanguageSelect();
		}
		else
		{	
			// m_bFirstLoad is static, so only the first Start per run sets ForceLoading. That
			// keeps LoadingScreen covered until other code clears it.
			if(m_bFirstLoad) LoadingScreen.ForceLoading = true; // only on first start
			Complete = true;
		}
				
        m_bFirstLoad = false;
	}
	
	private void showLanguageSelect()
	{
		m_goLanguageSelect.SetActive(true);
		
		
		// setting up the Input delegates for input
		m_dictButtonLanguageMap.Keys.ToList().ForEach(btn => {	btn.SetInputDelegate(onLanguageSelected); });
		
	}
	
	
	
	private void onLanguageSelected(ref POINTER_INFO ptr)
	{
		// Only PRESS and TAP select a language; other pointer events are ignored.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			if(ptr.targetObj is UIButton)
			{
				UIButton btn = ptr.targetObj as UIButton;
				
				// SingleOrDefault returns a default pair for a button that is not in the map,
				// giving a null language.
				string targetLanguage = m_dictButtonLanguageMap.SingleOrDefault(kvp => kvp.Key == btn).Value;
				
				SaveGame.Instance.MiscData.Language = targetLanguage;
				
				m_goLanguageSelect.SetActive(false);
								
				Complete = true;
			}
		}
	}
	
	
}
