/*
 * Keeps one persistent object that picks a render quality from the screen size and fills in ad and
 * analytics settings for the free or paid build, then starts the ad, analytics and login services.
 * Unity lifecycle callbacks drive the rest. Each scene load logs an event and asks for an
 * interstitial. Pausing ends the analytics session and resuming restarts it, while losing or
 * regaining focus saves or fetches the cloud save. Awake must fill in the settings before Start
 * reads them, and the static helpers send every analytics event to both plugins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIPluginManager : MonoBehaviour
{
    private class Chartboost
    {
        public string AppID = string.Empty;
        public string AppSignature = string.Empty;
        public bool ShouldRequestInterstitialsInFirstSession;
    }

    private class Flurry
    {
        public string APIKey = string.Empty;
        public bool EnableAds;
        public bool TestAds;
    }

    /// <summary>
    /// Set by the first instance to wake; every later copy destroys itself in Awake.
    /// </summary>
    public static AIPluginManager Instance;

    private Chartboost m_chartboostSettings;
    private Flurry m_flurrySettings;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            setQuality();
            setVersion();
        }
        else if (Instance != this)
        {
            // Destroying the duplicate during Awake means its Start never runs, so the plugins are
            // started only by the kept instance.
            DestroyImmediate(gameObject);
        }
    }

    private void Start()
    {
        InitAllPlugins();
    }

    private void setQuality()
    {
        // The pixel count picks the level. For example, 1280x720 gives 921600: at or below
        // Config.QUALITY_MAX_LOW_THRESHHOLD the level is 1, and any larger count ends at level 2
        // through either of the other branches.
        int pixelCount = Screen.width * Screen.height;
        int qualityLevel = 2;
        if (pixelCount <= Config.QUALITY_MAX_LOW_THRESHHOLD)
        {
            qualityLevel = 1;//Low
        }
        else if (pixelCount > Config.QUALITY_MAX_LOW_THRESHHOLD && pixelCount <= Config.QUALITY_MAX_MID_THRESHHOLD)
        {
            qualityLevel = 2;//Med
        }
        else
        {
            qualityLevel = 2;
        }
        Debug.Log("Setting quality level to " + qualityLevel);
        QualitySettings.SetQualityLevel(qualityLevel);
    }

    private void setVersion()
    {
        // The settings are rebuilt here; EnableAds and TestAds are never assigned, so Flurry
        // always starts with both false.
        m_chartboostSettings = new Chartboost();
        m_flurrySettings = new Flurry();

        // Free builds let Chartboost request interstitials in the first session, and paid builds
        // turn that off.
        if (!Config.APP_PAID)
        {
            //
            // Live settings FREE
            //
            m_chartboostSettings.AppID = "CHARTBOOST_APP_ID_FREE";
            m_chartboostSettings.AppSignature = "CHARTBOOST_APP_SIGNATURE_FREE";
            m_chartboostSettings.ShouldRequestInterstitialsInFirstSession = true;

            m_flurrySettings.APIKey = "FLURRY_API_KEY_FREE";
        }
        else
        {
            m_chartboostSettings.AppID = "CHARTBOOST_APP_ID_PAID";
            m_chartboostSettings.AppSignature = "CHARTBOOST_APP_SIGNATURE_PAID";
            m_chartboostSettings.ShouldRequestInterstitialsInFirstSession = false;

            m_flurrySettings.APIKey = "FLURRY_API_KEY_PAID";
        }
    }

    private void InitAllPlugins()
    {
        Progression.CreateAchievements();

        //Initialize ChartBoost
        Prime31.AbstractManager.getPrime31ManagerGameObject();
        // These arguments come from setVersion, which Awake runs before Start reaches this call.
        ChartboostAndroid.init(m_chartboostSettings.AppID, m_chartboostSettings.AppSignature, m_chartboostSettings.ShouldRequestInterstitialsInFirstSession);
        ChartboostAndroid.cacheMoreApps();
        ChartboostAndroid.cacheInterstitial(null);

        //Initualize Flurry
        Prime31.AbstractManager.getPrime31ManagerGameObject();
        // The same call, with the third argument fixed to false, runs again in OnApplicationPause
        // when the app resumes.
        FlurryAndroid.onStartSession(m_flurrySettings.APIKey, m_flurrySettings.EnableAds, false, m_flurrySettings.TestAds);
        FlurryAndroid.setLogEnabled(true);

        //Login to the network
        IdentityHandler.Login();

        //Check for APK verification of APK piracy.
        if (Application.genuineCheckAvailable)
        {
            // Goes through the bool overload, so the event carries one field "bool" set to "True"
            // or "False".
            TrackEvent("check", Application.genuine);
        }
    }

    private void OnLevelWasLoaded(int level)
    {
        TrackEvent(Application.loadedLevelName);
        // For example, scene "MainMenu" logs the event "MainMenu" and shows the interstitial at
        // location "Scene_MainMenu"; ShowInterstitial then caches the next one.
        ShowInterstitial("Scene_" + Application.loadedLevelName);

        if (Application.loadedLevelName == "MainMenu")
        {
            // The review prompt runs in a coroutine so it is requested two seconds after the menu
            // loads, not during the load.
            StartCoroutine(waitToShowRateQuestionDialog());
        }
    }

    private IEnumerator waitToShowRateQuestionDialog()
    {
        yield return new WaitForSeconds(2.0f);
        Localization.XML.Item message = Localization.GetLocalizationItem("GENERAL_MESSAGE_REVIEW");
        EtceteraAndroid.askForReview(5, 3, 3, message.Text, message.Tooltip, false);
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            FlurryAndroid.onEndSession();
        }
        else
        {
            FlurryAndroid.onStartSession(m_flurrySettings.APIKey, m_flurrySettings.EnableAds, false, m_flurrySettings.TestAds);
            FlurryAndroid.setLogEnabled(true);
        }
    }

    private void OnApplicationQuit()
    {
        // Prefs are written first, then the save is uploaded, and the analytics session ends last.
        PlayerPrefs.Save();
        SaveGame.Instance.TrySaveAndUpload();
        FlurryAndroid.onEndSession();
    }

    private void OnApplicationFocus(bool state)
    {
        // While a message box or the login screen is showing, a focus change neither uploads nor
        // fetches.
        if (UIMessageBox.CurrentlyDisplayed() || UILogin.Instance.CurrentlyDisplayed) return;

        // Losing focus uploads the local save; regaining it fetches the cloud copy.
        if (state == false)
        {
            SaveGame.Instance.TrySaveAndUpload();
        }
        else if (state == true)
        {
            CloudHandler.GetCloudSave();
        }
    }

    //
    //	Interstitials
    //
    public static void ShowInterstitial(string location)
    {
        Prime31.AbstractManager.getPrime31ManagerGameObject();
        ChartboostAndroid.showInterstitial(location);
        ChartboostAndroid.cacheInterstitial(null);
    }

    //
    //	Analytics
    //
    public static void TrackEvent(string eventID)
    {
        Prime31.AbstractManager.getPrime31ManagerGameObject();
        FlurryAndroid.logEvent(eventID);

        Prime31.AbstractManager.getPrime31ManagerGameObject();
        // Every event reaches both services; Chartboost gets a fixed value of 1.0 and no extra
        // fields.
        ChartboostAndroid.trackEvent(eventID, 1.0, null);
    }

    public static void TrackEvent(string eventID, bool val)
    {
        var d = new Dictionary<string, string>();
        d.Add("bool", val.ToString());
        TrackEvent(eventID, d);
    }

    public static void TrackEvent(string eventID, string val)
    {
        var d = new Dictionary<string, string>();
        d.Add("text", val);
        TrackEvent(eventID, d);
    }

    public static void TrackEvent(string eventID, Dictionary<string, string> dict)
    {
        Prime31.AbstractManager.getPrime31ManagerGameObject();
        FlurryAndroid.logEvent(eventID, dict);

        Prime31.AbstractManager.getPrime31ManagerGameObject();
        // Chartboost takes object values, so each string value is copied into a new dictionary
        // with the same keys.
        Dictionary<string, object> valueDict = dict.ToDictionary(entry => entry.Key, entry => (object)entry.Value);
        ChartboostAndroid.trackEvent(eventID, 1.0, valueDict);
    }
}
