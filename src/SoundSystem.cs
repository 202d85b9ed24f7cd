/*
 * A single persistent audio manager plays background music and sound effects, with master, music
 * and effects volumes saved in PlayerPrefs. The first instance to wake survives scene loads. It
 * creates the music source, restores the saved volumes, builds the song list from prefabs in
 * Resources and starts the first song. Each song schedules the next through Invoke, and the song
 * display is found lazily and refreshed when a level loads. Effects play either on one-shot
 * sources that are destroyed after their clip ends, or on two lazily created looping sources;
 * every effect volume is master times effects volume.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SoundSystem : MonoBehaviour
{
    /// <summary>
    /// Holds a song's name and artist; the clip is fetched only on the first read of Clip.
    /// </summary>
    private class MusicFile
    {
        private AudioClip m_clip;

        public MusicFile(string name, string artist, AudioClip clip)
        {
            Name = name;
            Artist = artist;
        }

        /// <summary>
        /// Loads the prefab "Music/&lt;Artist&gt;,&lt;Name&gt;" and takes the clip from its
        /// AudioSource, which matches the "Artist,Name" prefab naming that loadSongs parses.
        /// </summary>
        public AudioClip Clip
        {
            get
            {
                if (m_clip == null)
                {
                    GameObject go = Resources.Load("Music/" + Artist + "," + Name) as GameObject;
                    m_clip = go.GetComponent<AudioSource>().clip;
                }

                return m_clip;
            }
        }

        public string Name;
        public string Artist;
    }

    #region Enums

	/// <summary>
	/// BUTTON, EDITOR_PLACE and EDITOR_DELETE break out silently in PlaySFXByType, and MAGNET has
	/// no case there, so passing these to PlaySFXByType plays nothing.
	/// </summary>
	public enum ESFXType
	{
		BUTTON,
		COUNTDOWN_ONE,
		COUNTDOWN_TWO,
		COUNTDOWN_THREE,
		COUNTDOWN_GO,
		CHECKPOINT,
		FINISH,
		BOOST,
		EDITOR_PLACE,
		EDITOR_DELETE,
        PORTAL,
        JUMP,
        JUMP_END,
        HOVER,
        HEDGE,
        VOLCANO,
        MAGNET,
        TRAP,
        NEW_HIGHSCORE,
        RACEABIT,
        CRATE_BREAK,
        FIREWORKS
	}

    #endregion

    #region Singleton

	public static SoundSystem Instance;

	private void Awake()
	{
		// A second instance destroys its whole GameObject, so the first instance stays the only
		// one.
		if (Instance != null)
		{
			if (Instance != this)
			{
				Destroy(this.gameObject);
			}
			else
			{
                getVolumes();
            }
		}
		else
		{
			DontDestroyOnLoad(this.gameObject);
			Instance = this;
			
			// The music source has to exist before getVolumes, because AdjustVolume writes its
			// volume and checks it.
			m_asMusic = this.gameObject.AddComponent<AudioSource>();

            // Volumes are restored before loadSongs so that the first song's volume check uses the
            // saved values; a saved music volume near zero means no song starts.
            getVolumes();
			loadSongs();
		}
	}

    #endregion

    #region Members

    AudioSource m_asButton;
    /// <summary>
    /// Looked up by the object name "BtnSFX" on each read until it is found; it stays null when no
    /// such object exists, so callers check it.
    /// </summary>
    AudioSource ButtonSource
    {
        get
        {
            if (m_asButton == null)
            {
                GameObject go = GameObject.Find("BtnSFX");

                if(go != null)
                    m_asButton = go.GetComponent<AudioSource>();
            }

            return m_asButton;
        }
    }

    UISongController m_uiSongController;
    /// <summary>
    /// Found on first use; OnLevelWasLoaded clears the field so that the controller in the new
    /// scene is looked up.
    /// </summary>
    UISongController SongController
    {
        get
        {
            if (m_uiSongController == null)
            {
                m_uiSongController = FindObjectOfType(typeof(UISongController)) as UISongController;
            }

            return m_uiSongController;
        }
    }

    [SerializeField]
	private string m_strMusicPath = "Music";

    /// <summary>
    /// The serialized values serve as the fallbacks when PlayerPrefs has no saved key.
    /// </summary>
    [SerializeField]
    private float m_fMasterVolume = 1;
    public float MasterVolume
    {
        get { return m_fMasterVolume; }
    }

    [SerializeField]
    private float m_fSFXVolume = 1;
    public float SFXVolume
    {
        get { return m_fSFXVolume; }
    }

    [SerializeField]
    private float m_fMusicVolume = 1;
    public float MusicVolume
    {
        get { return m_fMusicVolume; }
    }

	AudioSource m_asMusic;
	MusicFile[] m_arrMusic;

	/// <summary>
	/// Songs not yet played in this round. An entry is removed only after it starts, and the list
	/// is refilled from m_arrMusic when it is empty, so no song repeats until the round is used up.
	/// </summary>
	private List<MusicFile> m_liMusicToPlay;
	/// <summary>
	/// Its clip is unloaded when the next song is chosen.
	/// </summary>
	private MusicFile m_currentMusicFile;

    private AudioSource m_asSFXMagnet;
    private AudioSource m_asSFXBorder;

    /// <summary>
    /// Caches only the single-clip effects; the countdown clips are loaded anew on each call.
    /// </summary>
    private Dictionary<ESFXType, AudioClip> m_dictSFXCache;

    #endregion

    private void OnLevelWasLoaded(int level)
    {
        // Only the singleton reacts; a duplicate still pending destruction does nothing here.
        if (Instance != this)
            return;

        // Forces a fresh lookup so the new scene's display shows the song that is still playing.
        m_uiSongController = null;

        if (SongController != null)
        {
            SongController.DisplaySong(m_currentMusicFile.Name, m_currentMusicFile.Artist);
        }      

        // On level index 1 the cached effect clips are unloaded and the cache is emptied, so each
        // clip reloads the next time it is used.
        if (level == 1 && m_dictSFXCache != null)
        {
            foreach (var clip in m_dictSFXCache.Values)
            {
                Resources.UnloadAsset(clip);
            }

            m_dictSFXCache.Clear();
        }

    }

    /// <summary>
    /// Muting zeroes the master volume in memory only, without saving it, and stops the looping and
    /// car effects. Unmuting reads the saved master volume, falling back to the current value. For
    /// example, saved 0.8 with music at 0.5 gives 0.4. If the music is then silent, the next song
    /// starts after 5 seconds.
    /// </summary>
    public void Mute(bool mute)
    {
        if(mute)
        {
            m_fMasterVolume = 0;
            m_asMusic.volume = 0;
			// Called directly so the border loop stops at once instead of after StopBorderSFX's
			// delay.
			stopBorderSFXDelayed();
			StopMagnetSFX();

            if(RealCarMovementController.Instance != null && RealCarMovementController.Instance.FXController != null)
                RealCarMovementController.Instance.FXController.StopSFX();
        }
        else
        {
            m_fMasterVolume = PlayerPrefs.GetFloat("RAB_MasterVolume", m_fMasterVolume);
			m_asMusic.volume = m_fMasterVolume * m_fMusicVolume;
            if(checkMusicNoVolume())
                if(!m_asMusic.isPlaying)
                    Invoke("PlayNextSong", 5f);
        }
    }

    /// <summary>
    /// Applies the volumes and saves them. One-shots that are already playing keep their old
    /// volume, and the looping sources take the new volume on their next Play call.
    /// </summary>
    public void AdjustVolume(float master, float music, float sfx)
    {
        m_fMasterVolume = master;
        m_fMusicVolume = music;
        m_fSFXVolume = sfx;

        if(ButtonSource != null)
            ButtonSource.volume = m_fMasterVolume * m_fSFXVolume;

        m_asMusic.volume = m_fMasterVolume * m_fMusicVolume;

        // Music raised from silence restarts after 5 seconds; a music volume of 0.01 or less stops
        // the song inside checkMusicNoVolume.
        if(checkMusicNoVolume())
            if(!m_asMusic.isPlaying)
                Invoke("PlayNextSong", 5f);

        PlayerPrefs.SetFloat("RAB_MasterVolume", m_fMasterVolume);
        PlayerPrefs.SetFloat("RAB_SFXVolume", m_fSFXVolume);
        PlayerPrefs.SetFloat("RAB_MusicVolume", m_fMusicVolume);
    }

    /// <summary>
    /// Same as AdjustVolume but without saving and without starting or stopping songs, so
    /// ResetVolumeTemporary can bring back the saved values.
    /// </summary>
    public void AdjustVolumeTemporary(float master, float music, float sfx)
    {
        m_fMasterVolume = master;
        m_fMusicVolume = music;
        m_fSFXVolume = sfx;

        if (ButtonSource != null)
            ButtonSource.volume = m_fMasterVolume * m_fSFXVolume;

        m_asMusic.volume = m_fMasterVolume * m_fMusicVolume;
    }

    public void ResetVolumeTemporary()
    {
        // Each saved value falls back to the current one; AdjustVolume then writes them back.
        AdjustVolume(PlayerPrefs.GetFloat("RAB_MasterVolume", m_fMasterVolume),
            PlayerPrefs.GetFloat("RAB_MusicVolume", m_fMusicVolume),
            PlayerPrefs.GetFloat("RAB_SFXVolume", m_fSFXVolume));
    }

    /// <summary>
    /// A volumeMod of exactly -1 means no modifier; see PlaySFXOneShot.
    /// </summary>
    public void PlaySFXByType(ESFXType type, float volumeMod = -1)
    {
        if(m_dictSFXCache == null)
            m_dictSFXCache = new Dictionary<ESFXType, AudioClip>();

        switch (type)
        {
            case ESFXType.BUTTON:
                break;
            case ESFXType.COUNTDOWN_THREE:
                // Both clips start in the same frame, so they play layered.
                PlaySFXOneShot(Resources.Load("SFX/sfx_ingame_countdown_count") as AudioClip, volumeMod);
                PlaySFXOneShot(Resources.Load("SFX/sfx_ingame_countdown_3") as AudioClip, volumeMod);
                break;
            case ESFXType.COUNTDOWN_TWO:
                PlaySFXOneShot(Resources.Load("SFX/sfx_ingame_countdown_count") as AudioClip, volumeMod);
                PlaySFXOneShot(Resources.Load("SFX/sfx_ingame_countdown_2") as AudioClip, volumeMod);
                break;
            case ESFXType.COUNTDOWN_ONE:
                PlaySFXOneShot(Resources.Load("SFX/sfx_ingame_countdown_count") as AudioClip, volumeMod);
                PlaySFXOneShot(Resources.Load("SFX/sfx_ingame_countdown_1") as AudioClip, volumeMod);
                break;
            case ESFXType.COUNTDOWN_GO:
                PlaySFXOneShot(Resources.Load("SFX/sfx_ingame_countdown_go") as AudioClip, volumeMod);
                PlaySFXOneShot(Resources.Load("SFX/sfx_special_start") as AudioClip, volumeMod);
                break;
            case ESFXType.CHECKPOINT:
                // Loaded once per type. A missing resource caches null, and PlaySFXOneShot then
                // returns without playing.
                if(!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_checkpoint") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.FINISH:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_finish") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.BOOST:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_boost") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.EDITOR_PLACE:
                break;
            case ESFXType.EDITOR_DELETE:
                break;
            case ESFXType.PORTAL:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_teleport") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.JUMP:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_jump") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.JUMP_END:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_jump_land") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.HOVER:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_hover") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.HEDGE:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_doodad_hedge") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.VOLCANO:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_doodad_volcano") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.TRAP:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_trap") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.NEW_HIGHSCORE:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_menu_highscore_bitcrushed") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.RACEABIT:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_raceabit") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.CRATE_BREAK:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_doodad_box") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
            case ESFXType.FIREWORKS:
                if (!m_dictSFXCache.ContainsKey(type))
                    m_dictSFXCache[type] = Resources.Load("SFX/sfx_special_fireworks") as AudioClip;
                PlaySFXOneShot(m_dictSFXCache[type], volumeMod);
                break;
        }
    }

	/// <summary>
	/// Meant for repeated calls. Each call cancels a pending delayed stop, so the loop keeps
	/// running without a restart while calls keep coming; the volume is 0.75 of the effect volume.
	/// </summary>
	public void PlayBorderSFX()
	{
        if (m_asSFXBorder == null)
        {
            m_asSFXBorder = gameObject.AddComponent<AudioSource>();
            m_asSFXBorder.clip = Resources.Load("SFX/sfx_special_collision") as AudioClip;
            m_asSFXBorder.loop = true;
            m_asSFXBorder.playOnAwake = false;
        }

        m_asSFXBorder.volume = SFXVolume * MasterVolume * 0.75f;

		CancelInvoke("stopBorderSFXDelayed");
		if(!m_asSFXBorder.isPlaying)
			m_asSFXBorder.Play();
	}

    public void StopBorderSFX()
    {
        // Waits 1/15 s (about 0.067 s); a PlayBorderSFX within that time cancels the stop.
        Invoke("stopBorderSFXDelayed", 1.0f / 15.0f);
    }

    private void stopBorderSFXDelayed()
	{
		if(m_asSFXBorder != null && m_asSFXBorder.isPlaying)
			m_asSFXBorder.Stop();
	}

    /// <summary>
    /// Same lazy looping-source pattern as the border effect, at full effect volume and without a
    /// delayed stop.
    /// </summary>
    public void PlayMagnetSFX()
    {
        if (m_asSFXMagnet == null)
        {
            m_asSFXMagnet = this.gameObject.AddComponent<AudioSource>();
            m_asSFXMagnet.clip = (Resources.Load("SFX/sfx_doodad_magnet") as AudioClip);
            m_asSFXMagnet.loop = true;
            m_asSFXMagnet.playOnAwake = false;
        }

        m_asSFXMagnet.volume = SFXVolume * MasterVolume;

        if (!m_asSFXMagnet.isPlaying)
            m_asSFXMagnet.Play();
    }

    public void StopMagnetSFX()
    {
        if(m_asSFXMagnet != null && m_asSFXMagnet.isPlaying)
            m_asSFXMagnet.Stop();
    }

    /// <summary>
    /// Adds a new source to the singleton's object for each call and removes it after clip.length
    /// seconds. Volume example: master 0.8 × effects 0.5 × mod 1.5 = 0.6. A mod of -1 counts as 1,
    /// and any other negative mod gives a negative product that clamps to 0.
    /// </summary>
    public void PlaySFXOneShot(AudioClip clip, float volumeMod = -1)
    {
        if(clip == null)
            return;

        AudioSource asSfx = Instance.gameObject.AddComponent<AudioSource>();
        asSfx.volume = Mathf.Clamp01(m_fMasterVolume * m_fSFXVolume * (volumeMod != -1 ? volumeMod : 1));
        asSfx.clip = clip;
        asSfx.Play();
        Destroy(asSfx, clip.length);
    }
	
	private void Update()
	{
		
	}

    public void PlayNextSong()
    {
        playNextSong();
    }

    /// <summary>
    /// An index of -1 picks a random remaining song; any other value indexes m_liMusicToPlay
    /// directly.
    /// </summary>
    private void playNextSong(int index = -1)
    {
        // Cancels a pending chain call so that only one next-song timer is ever pending.
        CancelInvoke("PlayNextSong");

        if (m_arrMusic == null || m_arrMusic.Length == 0)
            return;

        if (m_liMusicToPlay == null || m_liMusicToPlay.Count == 0)
            m_liMusicToPlay = m_arrMusic.ToList();

        //clean up
        if (m_currentMusicFile != null)
        {
            Resources.UnloadAsset(m_currentMusicFile.Clip);
        }

        // The int overload of Random.Range excludes its upper bound, so any remaining entry can
        // come up.
        int soundIndex = index == -1 ? Random.Range(0, m_liMusicToPlay.Count) : index;
        m_currentMusicFile = m_liMusicToPlay[soundIndex];

        m_asMusic.volume = Mathf.Clamp01(m_fMasterVolume * m_fMusicVolume);

        // When the music is silent, the song is neither played, removed nor chained; music resumes
        // only through Mute(false) or AdjustVolume.
        if (!checkMusicNoVolume())
			return;

        m_asMusic.clip = m_currentMusicFile.Clip;

        m_asMusic.Play();

        if (SongController != null)
        {
            SongController.DisplaySong(m_currentMusicFile.Name, m_currentMusicFile.Artist);
        }

        m_liMusicToPlay.RemoveAt(soundIndex);
        // The next song follows one second after this clip ends; for example, a 180 s clip chains
        // at 181 s.
        Invoke("PlayNextSong", m_asMusic.clip.length + 1);
    }

    /// <summary>
    /// Returns true when music is audible. At 0.01 or below, it snaps the volume to 0, stops the
    /// song and dismisses the display.
    /// </summary>
    bool checkMusicNoVolume()
    {
        if (m_asMusic.volume <= 0.01f)
        {
            m_asMusic.volume = 0;
            StopSong();
            return false;
        }

        return true;
    }

    public void StopSong()
    {
        CancelInvoke("PlayNextSong");

        if (SongController != null)
        {
            SongController.DismissSong();
        }

        m_asMusic.Stop();
    }

    /// <summary>
    /// Reads channel 0 of the music output. When nothing plays it returns an empty array rather
    /// than null.
    /// </summary>
    public float[] GetRawAudio(int samples)
    {
        if (m_asMusic != null && m_asMusic.isPlaying)
        {
            return m_asMusic.GetOutputData(samples, 0);
        }

        return new float[0];
    }

	private void getVolumes()
	{
		// Each read falls back to the serialized default when the key is absent.
		m_fMasterVolume = PlayerPrefs.GetFloat("RAB_MasterVolume", m_fMasterVolume);
		m_fSFXVolume = PlayerPrefs.GetFloat("RAB_SFXVolume", m_fSFXVolume);
		m_fMusicVolume = PlayerPrefs.GetFloat("RAB_MusicVolume", m_fMusicVolume);
		
		AdjustVolume(m_fMasterVolume, m_fMusicVolume, m_fSFXVolume);
	}

	private void loadSongs()
	{
		// Song prefabs are named "Artist,Name"; a name without a comma is skipped.
		GameObject[] songPrefabs = Resources.LoadAll<GameObject>(m_strMusicPath);
		
		// Sized for every prefab; skipped entries stay null until the filter below.
		m_arrMusic = new MusicFile[songPrefabs.Length];
		
		for(int i = 0; i < m_arrMusic.Length; i++)
		{
			//but lets not instantiate the clip yet. load songs when its time to play song
			string[] nameParts = songPrefabs[i].name.Split(new char[] {','});
			
			if(nameParts.Length < 2)
			{
				Debug.LogWarning("Skipping song " + songPrefabs[i].name + "...");
				continue;
			}

			// Parts after the second are dropped; for example, "Artist,race.hard" gives artist
			// "Artist" and name "race.hard".
			string artist = nameParts[0];
			string songName = nameParts[1];
			
			m_arrMusic[i] = new MusicFile(songName, artist, null);
		}
		
		m_arrMusic = m_arrMusic.Where(mf => mf != null).ToArray();
		// The prefabs were needed only for their names, so their assets can be released.
		Resources.UnloadUnusedAssets();

        // Gives -1 when there is no "race.hard" song, which playNextSong treats as random.
        // m_liMusicToPlay is still null here, so it is copied from m_arrMusic in the same order
        // and the index points to the same song.
        int index = m_arrMusic.ToList().FindIndex(mf => mf.Name == "race.hard");
        playNextSong(index);
	}
}
