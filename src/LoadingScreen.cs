/*
 * Singleton that covers the screen with a fading background, loads a scene asynchronously
 * underneath, then fades back out. Load sets the static Loading flag and starts fadeIn. fadeIn
 * fades to opaque, loads the scene, saves the game and starts fadeOut. fadeOut waits, fades to
 * transparent, clears Loading, unblocks UI input and finally calls the optional delegate. UI input
 * stays blocked for the whole sequence. While ForceLoading is true, the covered screen holds until
 * other code clears it. A connecting MOGA controller picks the controller texture and raises the
 * logo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Shows a loading screen while a scene is loading, by covering fullscreen with a texture.
/// </summary>
public class LoadingScreen : MonoBehaviour 
{
	/*
	 * STATIC
	 */
	private const float TIME_STEP = .033333f; 
    private const float TIME = 0.5f;
	private const int FPS = 42;
	
	
	[SerializeField]
	private Texture2D m_txBackground 	= null;
	[SerializeField]
	private Texture2D m_txLogo 			= null;
	[SerializeField]
	private Texture2D m_txMOGAStd 		= null;
	[SerializeField]
	private Texture2D m_txMOGAPro 		= null;
	
	
	/// <summary>
	/// Static so Loading can be read without an instance. It is true from Load until the end of
	/// fadeOut.
	/// </summary>
	private static bool m_bLoading 		= false;
	/// <summary>
	/// While true, fadeOut waits frame by frame instead of the fixed 1.5 s. SplashScreenManager
	/// sets it on the first load of a run.
	/// </summary>
	private static bool m_bForceLoading = false;
	public 	static bool Loading
	{
		get
		{
			return m_bLoading;
		}
	}
	
	public static bool ForceLoading
	{
		get
		{
			return m_bForceLoading;
		}
		set
		{
			m_bForceLoading = value;
		}
	}
	
	
	
	/*
	 * PRIVATE
	 */
	
    private GUITexture m_guiTextureLoad     = null;
	private GUITexture m_guiTextureLogo		= null;
	private GUITexture m_guiTextureMOGA		= null;
	private RotatableGuiItem m_guiTextureCircle = null;
	
	/// <summary>
	/// The first Awake claims this, and any later LoadingScreen destroys itself.
	/// </summary>
	private static LoadingScreen instance 	= null;
    private float m_fAlpha   				= 0;
    private float m_fTime    				= 0;
    private Color m_colGUI; 
	private string m_strScene;
	private string m_strLastScene;
	private Vector3 m_v3RotationCache		= new Vector3();
	
	private System.Action m_onLoadingScreenReadyDelegate = null;
	
	private Rect m_rFullscreen = new Rect(-1f, -1f, Screen.width + 2, Screen.height + 2);
		
    private void Awake()
    {
		// Only the first instance initialises. DontDestroyOnLoad keeps it alive across scene
		// loads, so its coroutine survives the LoadLevelAsync it starts.
		if(instance == null)
		{
	        instance = this;
			
	        m_guiTextureLoad = gameObject.AddComponent<GUITexture>();
	        m_guiTextureLoad.texture = m_txBackground;
	        m_guiTextureLoad.enabled = false;
	        // Disabled so Update does not spin the circle until Load enables it.
	        this.enabled = false;
	        
			// for centering the circle & logo
			transform.position = new Vector3(0.5f, 0.5f, 0f);
			
			float screenAspectRatio = ((float)Screen.width / Screen.height);
			
			// logo
			GameObject guiLogoArea = new GameObject();
			guiLogoArea.transform.parent = transform;
			guiLogoArea.transform.localPosition = new Vector3(0f,0.05f,1f);
			// GUITexture transforms work in viewport units, so height is multiplied by the aspect
			// ratio to keep proportions. On 1920x1080, 1.777 * 0.1375 ≈ 0.244 of the height for
			// 0.4 of the width.
			guiLogoArea.transform.localScale = new Vector3(0.4f,screenAspectRatio * 0.1375f ,1f);
			guiLogoArea.layer = gameObject.layer;
			
			m_guiTextureLogo = guiLogoArea.AddComponent<GUITexture>();
			m_guiTextureLogo.texture = m_txLogo;
			m_guiTextureLogo.enabled = false;
			
			// moga
			GameObject guiMogaArea = new GameObject();
			guiMogaArea.transform.parent = transform;
			guiMogaArea.transform.localPosition = new Vector3(0f,-0.1f,1f);
			guiMogaArea.transform.localScale = new Vector3(0.5f,screenAspectRatio * 0.375f,1f);
			guiMogaArea.layer = gameObject.layer;
			
			m_guiTextureMOGA = guiMogaArea.AddComponent<GUITexture>();
			
			// Only a connecting controller gets a controller texture and moves the logo up to y
			// 0.3. fadeIn repeats this check on every load.
			if(MogaInput.GetControllerState() == MogaController.ControllerState.Connecting)
			{
				if(MogaInput.GetControllerSupportedVersion() == MogaController.VERSION_MOGA)
				{
					m_guiTextureMOGA.texture = m_txMOGAStd;
				}
				else if(MogaInput.GetControllerSupportedVersion() == MogaController.VERSION_MOGA_PRO)
				{
					m_guiTextureMOGA.texture = m_txMOGAPro;
				}
				m_guiTextureLogo.transform.localPosition = new Vector3(0f,0.3f,1f);	

			}
			else
			{
				m_guiTextureLogo.transform.localPosition = new Vector3(0f,0.05f,1f);
			}
			m_guiTextureMOGA.enabled = false;
			
			
			// circle
	        m_guiTextureCircle = gameObject.GetComponentInChildren<RotatableGuiItem>();
			// RotatableGuiItem draws in OnGUI pixel coordinates, which run down from the top-left.
			// This places the circle near the bottom-right corner.
			m_guiTextureCircle.transform.localPosition = new Vector3(Screen.width - 65,Screen.height - 60,0f);
			m_guiTextureCircle.enabled = false;

			m_strScene = string.Empty;

			DontDestroyOnLoad(gameObject);
		}
        else
        {
            DestroyImmediate(gameObject);
        }
    }
		
	
	private void Start () 
	{
	}
	
	
	/// <summary>
	/// Invokes the loadingscreen and loads the new scene passed
	/// </summary>
	/// <param name='scene'>
	/// Scene.
	/// </param>
	public static void Load(string scene)
	{
	
		// The delegate is cleared so one from an earlier Load is not called again.
		if(!checkInstance()) return;
		
		m_bLoading = true;
		instance.m_strScene = scene;
		instance.enabled = true;
		instance.m_onLoadingScreenReadyDelegate = null;
		instance.StartCoroutine(instance.fadeIn());
	}
	
	
	/// <summary>
	/// Invokes the loadingscreen and loads the new scene passed
	/// </summary>
	/// <param name='scene'>
	/// Scene.
	/// </param>
	public static void Load(string scene, System.Action loadCompleteDelegate)
	{
		if(!checkInstance()) return;
		
		m_bLoading = true;
		instance.m_strScene = scene;
		instance.enabled = true;
		// fadeOut calls this delegate only after the screen has fully faded out and input is
		// unblocked.
		instance.m_onLoadingScreenReadyDelegate = loadCompleteDelegate;
		instance.StartCoroutine(instance.fadeIn());
	}
	

	private void Update () 
	{
        // Spins at 1000 degrees per second. Update only runs while the component is enabled, which
        // is from Load to the end of fadeOut.
        m_guiTextureCircle.angle += 1000.0f * Time.deltaTime;
	}
	
	
	
	// return success
	private static bool checkInstance()
	{
		// The implicit bool conversion of a Unity object treats a destroyed instance as missing
		// too.
		if(!instance)
		{
			Debug.LogWarning("Loading Screen is not existing in the scene!");
		}
		return instance ? true : false;
	} 
	
	
	IEnumerator fadeIn()
	{
		UIManager.instance.blockInput = true;
		
		m_guiTextureCircle.gameObject.SetActive(true);
		m_guiTextureLogo.gameObject.SetActive(true);
		
		// WaitForSeconds scales with timeScale, so restoring 1 here keeps the fade advancing even
		// if Load was called while the game was paused or slowed.
		Time.fixedDeltaTime = Config.DEFAULT_FIXED_DELTA_TIME;
		Time.timeScale = Config.DEFAULT_TIME_SCALE;
		
		m_fTime = 0;
		m_colGUI = m_guiTextureLoad.color;
		m_colGUI.a = 0;
		m_guiTextureLoad.color = m_colGUI;
        m_guiTextureLoad.enabled = true;
		m_guiTextureCircle.enabled = true;
		m_guiTextureLogo.enabled = true;
		
		if(MogaInput.GetControllerState() == MogaController.ControllerState.Connecting)
		{
			if(MogaInput.GetControllerSupportedVersion() == MogaController.VERSION_MOGA)
			{
				m_guiTextureMOGA.texture = m_txMOGAStd;
			}
			else if(MogaInput.GetControllerSupportedVersion() == MogaController.VERSION_MOGA_PRO)
			{
				m_guiTextureMOGA.texture = m_txMOGAPro;
			}
			m_guiTextureLogo.transform.localPosition = new Vector3(0f,0.3f,1f);
		}
		else
		{
			m_guiTextureLogo.transform.localPosition = new Vector3(0f,0.05f,1f);
		}
		
		m_guiTextureMOGA.enabled = MogaInput.GetControllerState() == MogaController.ControllerState.Connecting ? true : false;
		
        // 0.066666 is just under 1/15, so after 15 steps m_fTime is 0.99999. Alpha reaches 1 only
        // on the 17th pass, making the fade roughly 17 × 33 ms ≈ 0.57 s.
        while(m_colGUI.a < 1.0f)
        {
			m_colGUI = m_guiTextureLoad.color;
			m_colGUI.a = Mathf.Lerp(0f, 1f, m_fTime);
			m_guiTextureLoad.color = m_colGUI;
			
			m_fTime += 0.066666f;
			
			yield return new WaitForSeconds(TIME_STEP);
        }
		
		// reset the cars before switching scene
		CarData.CleanUp();
		
		// first mute the sound
		if(SoundSystem.Instance != null) SoundSystem.Instance.Mute(false);
		
		// Real time ignores timeScale, so the logged load duration is wall-clock.
		float time = Time.realtimeSinceStartup;
		
		// then load the new scene
		AsyncOperation loadOp = Application.LoadLevelAsync(m_strScene);
        loadOp.priority = 0;

		// Yielding the operation resumes this coroutine after the new scene has loaded.
		if(!loadOp.isDone) yield return loadOp;
				
		Debug.Log("Scene loaded in "+((Time.realtimeSinceStartup - time) * 1000f).ToString()+"ms");
		
		// save before finish loading
		SaveGame.Instance.TrySaveAndUpload();
		
		// debug output
		string debugControllerState = MogaInput.GetControllerState() == MogaController.ControllerState.Disconnected ? "disconnected" :  MogaInput.GetControllerState() == MogaController.ControllerState.Connecting ? "connecting" : "connected";
		Debug.Log("MOGA Controller "+debugControllerState);
		
		// fade out when loading is done instead of blind switch
		instance.StartCoroutine(fadeOut());
	}
	
	IEnumerator fadeOut()
	{
		Time.fixedDeltaTime = Config.DEFAULT_FIXED_DELTA_TIME;
		Time.timeScale = Config.DEFAULT_TIME_SCALE;
		UIManager.instance.blockInput = true;
		// Input is re-blocked every frame while held. Otherwise a fixed 1.5 s wait follows, using
		// the timeScale restored above.
		if(ForceLoading)
		{
			while(ForceLoading) 
			{
				UIManager.instance.blockInput = true;
				yield return new WaitForEndOfFrame();
			}
		}
		else
		{
			yield return new WaitForSeconds(1.5f);	
		}
			
		m_fTime = 0;
		m_colGUI = m_guiTextureLoad.color;
		m_colGUI.a = 1;
		m_guiTextureLoad.color = m_colGUI;
        m_guiTextureLoad.enabled = true;
		// The circle, logo and controller art vanish at once; only the background fades.
		m_guiTextureCircle.enabled = false;
		m_guiTextureLogo.enabled = false;
		m_guiTextureMOGA.enabled = false;
		
        // This mirrors fadeIn: alpha drops by Lerp and reaches 0 on about the 17th pass.
        while(m_colGUI.a > 0.0f)
        {
			// Input is re-blocked on each step, so anything that unblocks it mid-fade is
			// overridden until the fade ends.
			UIManager.instance.blockInput = true;
			m_colGUI = m_guiTextureLoad.color;
			m_colGUI.a = Mathf.Lerp(1f, 0f, m_fTime);
			m_guiTextureLoad.color = m_colGUI;
			
			m_fTime += 0.066666f;
			
			yield return new WaitForSeconds(TIME_STEP);
        }
		m_strLastScene = m_strScene;
		
		this.m_guiTextureLoad.enabled = false;
		this.enabled = false;
		// Loading clears and input unblocks before the delegate runs, so the delegate itself can
		// start another Load.
		m_bLoading = false;
		UIManager.instance.blockInput = false;
		if(m_onLoadingScreenReadyDelegate != null)
		{
			m_onLoadingScreenReadyDelegate();
		}
		
	}
	
	
}
