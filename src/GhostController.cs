/*
 * Records the player's car as a ghost during a race, saves it into the level's zip archive, and
 * replays stored ghosts beside the player. Game-mode events drive a repeating cycle. Welcome
 * resets the recording and loads ghosts from files and from any challenge bytes. Game start
 * enables FixedUpdate, and each checkpoint appends a time. After game over, once the car slows
 * down, the recording is serialized, hashed and saved. FixedUpdate samples the player and advances
 * playback at separate frame-skip rates, interpolating between samples, and the static helpers
 * parse the same byte layout that saveGhostData writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class GhostController : MonoBehaviour {
	/// <summary>
	/// Raised at the end of loadGhostData after the files and the challenge bytes have been tried,
	/// whether or not any ghost loaded.
	/// </summary>
	public event Action OnGhostDataLoaded;

	/// <summary>
	/// Hashed bytes of the last save attempt; null when saving threw, and cleared whenever a race
	/// starts.
	/// </summary>
	public static byte[] LastGhostData{ get; private set; }
	public static double LastTime{ get; private set; }
	public static EGhostSelection CurrentGhost{get; private set;}
	/// <summary>
	/// Serialized ghost set from outside; loadGhostData parses it into the OTHER slot, and
	/// DeleteChallengeGhost or OnDestroy clear it.
	/// </summary>
	public static byte[] ChallengeGhost{ get; set; }

	// inspector attributes
	[SerializeField] private RealCarMovementController m_carMovementController = null;
	[SerializeField] private ModeSPLaps m_gameMode = null;
	[SerializeField] private bool m_bAuthorMode = false;

	private List<GhostData> m_liRecordGhostData;
	private List<double> m_liRecordCheckpointTimes;
	private Dictionary<EGhostSelection, GhostSelectionData> m_dictAllGhostData;
	private GhostData[] m_arrScoreGhostData;
	private float[] m_arrScoreGhostCheckpointTimes;
	/// <summary>
	/// Frame skip stored in the selected ghost; playback advances one sample every this many fixed
	/// steps.
	/// </summary>
	private byte m_byGhostFrameSkip;

	private int m_iFramesSkipRead;
	private int m_iFramesSkipWrite;
	private Transform m_trPlayerCar;
	private Transform m_trGhostCar;
	private Renderer[] m_arrRendGhostCar;
	private bool m_bGhostDataAvailable;
	private bool m_bGhostFinished;
	
	private Vector3 m_v3EulerCache;
	/// <summary>
	/// Index of the first sample of the next pair to play back.
	/// </summary>
	private int m_iGhostReplay;
	private GhostData m_gdCacheNext;
	private GhostData m_gdCacheCurrent;

	private float m_fGhostTimeCache;
	private bool m_bDesaturated;

	/// <summary>
	/// One recorded sample: 2D position, z-rotation in degrees and scale as a ratio of the default
	/// car scale.
	/// </summary>
	public class GhostData {
		public Vector3 Pos;
		public float Rot;
		public float Scale;
		
		public GhostData() {
		}

		/// <summary>
		/// Packs x and y as truncated 16-bit integers and the rotation as one byte, so 180 degrees
		/// becomes 127 and reads back as about 179.3. Scale takes two bytes (times 100) for level
		/// versions up to 1, and one byte (times 12) from version 2, so 1.5 becomes 18. The version
		/// comes from the selected level, so SetBytes must run with that same level.
		/// </summary>
		public byte[] GetBytes () {
			List<byte> bytes = new List<byte>();

			bytes.AddRange(BitConverter.GetBytes((short)Pos.x));
			bytes.AddRange(BitConverter.GetBytes((short)Pos.y));
			bytes.Add((byte)(Rot / 360f * 255f));

			if (LevelDataManager.SelectedLevelData.Version <= 1) {
				bytes.AddRange(BitConverter.GetBytes((ushort)(Scale * 100f)));
			} else if (LevelDataManager.SelectedLevelData.Version >= 2) {
				bytes.Add((byte)(Scale * 12f));
			}

			return bytes.ToArray();
		}

		/// <summary>
		/// Reads one sample from startIndex in GetBytes order and returns the following index
		/// through endIndex so that calls chain: 7 bytes per sample up to version 1, 6 from version
		/// 2. Depth is not stored, and z is set to -80 for every sample.
		/// </summary>
		public void SetBytes (byte[] bytes, int startIndex, out int endIndex) {
			Pos = new Vector3();
			Pos.z = -80;

			Pos.x = BitConverter.ToInt16(bytes, startIndex);
			startIndex += 2;
			Pos.y = BitConverter.ToInt16(bytes, startIndex);
			startIndex += 2;
			Rot = bytes[startIndex] / 255f * 360f;
			startIndex++;

			if (LevelDataManager.SelectedLevelData.Version <= 1) {
				Scale = BitConverter.ToUInt16(bytes, startIndex) / 100f;
				startIndex += 2;
			} else if (LevelDataManager.SelectedLevelData.Version >= 2) {
				Scale = bytes[startIndex] / 12f;
				startIndex ++;
			}
			endIndex = startIndex;
		}
	}

	/// <summary>
	/// A ghost as parsed from bytes, including its car skin and the frame skip it was recorded
	/// with.
	/// </summary>
	public class GhostSelectionData {
		public GhostData[] Data;
		public int PlayerId;
		public string PlayerName;
		public float[] CheckpointTimes;
		public CarData GhostSkin;
		public byte FrameSkip;

		public GhostSelectionData() {
		}
	}

	/// <summary>
	/// Selects the ghost to replay. A missing slot, or one lacking times or samples, marks the
	/// ghost unavailable and hides its renderers. Otherwise the arrays and frame skip are copied
	/// in, the skin is applied and the renderers are shown; the first renderer's enabled flag
	/// stands for all of them.
	/// </summary>
	public void SetGhostData (EGhostSelection which){
		CurrentGhost = which;

		if(which == EGhostSelection.NONE){
			m_bGhostDataAvailable = false;
		}


		if(m_dictAllGhostData == null || !m_dictAllGhostData.ContainsKey(which)) {
			m_bGhostDataAvailable = false;

			if(!m_bGhostDataAvailable && m_arrRendGhostCar[0].enabled){
				m_arrRendGhostCar.ToList().ForEach(r=>r.enabled = false);
			}

			return;
		}

		GhostSelectionData gsd = m_dictAllGhostData[which];

		if(gsd.CheckpointTimes == null || gsd.Data == null) {
			m_bGhostDataAvailable = false;

			if(!m_bGhostDataAvailable && m_arrRendGhostCar[0].enabled){
				m_arrRendGhostCar.ToList().ForEach(r=>r.enabled = false);
			}

			return;
		}

		
		m_arrScoreGhostCheckpointTimes = gsd.CheckpointTimes;
		m_arrScoreGhostData = gsd.Data;
		m_byGhostFrameSkip = gsd.FrameSkip;
		m_bGhostDataAvailable = true;
		setGraphics(which);

		if(m_bGhostDataAvailable && !m_arrRendGhostCar[0].enabled){
			m_arrRendGhostCar.ToList().ForEach(r=>r.enabled = true);
		}

		if(!m_bGhostDataAvailable){
			if(m_arrRendGhostCar == null){
				gameObject.SetActive(false);
				return;
			}
			m_arrRendGhostCar.ToList().ForEach(r=>r.enabled = false);
		}
	}

	/// <summary>
	/// NONE always counts as available; any other slot needs an entry holding both checkpoint times
	/// and samples.
	/// </summary>
	public bool IsGhostAvailable (EGhostSelection which){
		if(which == EGhostSelection.NONE){
			return true;
		}

		if(m_dictAllGhostData == null) return false;

		GhostSelectionData gsd;
		m_dictAllGhostData.TryGetValue(which, out gsd);
		
		if(gsd == null || gsd.CheckpointTimes == null || gsd.Data == null) {
			return false;
		}else{
			return true;
		}
	}

	/// <summary>
	/// Each lap holds one entry more than the checkpoint count, so the key works out to
	/// (lap-1)*(count+1) + checkID-1. With 3 checkpoints, lap 2 and checkID 1, the key is 4. This
	/// overload has no range clamp.
	/// </summary>
	public float GetGhostTime (int lap, int checkID){
		if(m_bGhostDataAvailable){
			int key = (lap - 1) * SPTileCheckpoint.CheckpointTiles.Count;
			key += checkID + lap - 2;
			return m_arrScoreGhostCheckpointTimes[key];
		} else {
			return 0f;
		}
	}
	
	public float GetGhostTime (int lap, int checkID, EGhostSelection which){
		if(m_dictAllGhostData == null) return 0;

		GhostSelectionData gsd;
		bool valueExists = m_dictAllGhostData.TryGetValue(which, out gsd);

		//return empty values if no ghost values exist
		if(!valueExists){
			return 0;
		}
		if(gsd.CheckpointTimes == null || gsd.Data == null) return 0;

		//if values exist, return the requested time
		int ghostDataKey = (lap - 1) * SPTileCheckpoint.CheckpointTiles.Count;
		ghostDataKey += checkID + lap - 2;
		
		// Keys past the end fall back to the last entry, the ghost's final time.
		if(ghostDataKey < gsd.CheckpointTimes.Length) {
			return gsd.CheckpointTimes[ghostDataKey];
		} else {
			return gsd.CheckpointTimes[gsd.CheckpointTimes.Length - 1];
		}
	}
	
	/// <summary>
	/// Returns an empty string when no ghosts are loaded or the slot is missing.
	/// </summary>
	public string GetGhostPlayer (EGhostSelection which){
		if(m_dictAllGhostData == null) return string.Empty;

		GhostSelectionData gsd;
		bool valueExists = m_dictAllGhostData.TryGetValue(which, out gsd);

		//return empty values if no ghost values exist
		if(!valueExists){
			return string.Empty;
		}
		return gsd.PlayerName;
	}

	/// <summary>
	/// Returns 0 when no ghosts are loaded or the slot is missing.
	/// </summary>
	public int GetGhostPlayerId (EGhostSelection which){
		if(m_dictAllGhostData == null) return 0;
		
		GhostSelectionData gsd;
		bool valueExists = m_dictAllGhostData.TryGetValue(which, out gsd);
		
		//return empty values if no ghost values exist
		if(!valueExists){
			return 0;
		}
		return gsd.PlayerId;
	}

	/// <summary>
	/// Drops the challenge ghost from the static bytes and from the loaded slots, so later loads
	/// skip it as well.
	/// </summary>
	public void DeleteChallengeGhost ()
	{
		ChallengeGhost = null;
		if (m_dictAllGhostData.ContainsKey(EGhostSelection.OTHER))
		{
			m_dictAllGhostData.Remove(EGhostSelection.OTHER);
		}
	}

	/// <summary>
	/// The component starts disabled so FixedUpdate neither records nor replays before onGameStart.
	/// Outside the InGame scene the desaturated flag starts true, which keeps desaturateGhost from
	/// changing the ghost's alpha there.
	/// </summary>
	void Awake() {
		m_bGhostDataAvailable = false;
		m_trGhostCar = transform;
		
		m_trPlayerCar = m_carMovementController.transform;
		
		this.m_liRecordGhostData = new List<GhostController.GhostData> ();
		this.m_liRecordCheckpointTimes = new List<double>();
		
		this.m_arrScoreGhostData = new GhostData[0];

		if(Application.loadedLevelName != "InGame"){
			m_bDesaturated = true;
		}
		
		m_gameMode.OnGameLoad += onGameLoad;
		
		enabled = false;

		// Renderers are collected here only when none are assigned; setGraphics collects them
		// again after replacing the trail.
		if(m_arrRendGhostCar == null || m_arrRendGhostCar.Length == 0){
			m_arrRendGhostCar = GetComponentsInChildren<Renderer>();
		}
	}

	/// <summary>
	/// The static event and challenge bytes belong to the class, so they are cleared here along
	/// with the instance handlers.
	/// </summary>
	void OnDestroy ()
	{
		OnGhostSaved = null;
		ChallengeGhost = null;
		removeAllEvents();
	}

	/// <summary>
	/// Detaches every game-mode handler so that each phase can subscribe exactly the ones it needs.
	/// </summary>
	void removeAllEvents ()
	{
		m_gameMode.OnGameLoad -= onGameLoad;
		m_gameMode.OnGameWelcomeEvent -= onGameWelcome;
		m_gameMode.OnGameStartEvent  -= onGameStart;
		m_gameMode.OnStartEvent -= onStart;
		m_gameMode.OnCheckpointEvent -= onCheckpoint;
		m_gameMode.OnGameOverEvent -= onGameOver;
	}

	/// <summary>
	/// Starts a fresh recording and rewinds playback. m_bGhostFinished stays true, so nothing plays
	/// until onGameStart clears it. The ghosts are then loaded again from disk.
	/// </summary>
	void resetGhost ()
	{
		m_iGhostReplay = 0;
		m_liRecordGhostData = new List<GhostData>();
		m_liRecordCheckpointTimes = new List<double>();
		m_gdCacheCurrent = null;
		m_gdCacheNext = null;
		m_bGhostFinished = true;
		m_trGhostCar.localScale = Config.DEFAULT_CAR_SCALE;
		
		loadGhostData();
	}

	/// <summary>
	/// The first load only hands over to the welcome event, which drives every later race.
	/// </summary>
	void onGameLoad ()
	{
		m_gameMode.OnGameLoad -= onGameLoad;
		m_gameMode.OnGameWelcomeEvent += onGameWelcome;
	}

	/// <summary>
	/// Each welcome begins a new round: stop updating, drop old handlers, reset and reload, then
	/// wait for either another welcome or game start.
	/// </summary>
	void onGameWelcome() {
		enabled = false;
		
		removeAllEvents();
		
		resetGhost();
		
		this.m_gameMode.OnGameWelcomeEvent += onGameWelcome;
		this.m_gameMode.OnGameStartEvent += onGameStart;
	}
	
	/// <summary>
	/// The enabled guard ignores a repeated start during a race. The start handler removes itself
	/// and adds the start, checkpoint and game-over handlers used while racing.
	/// </summary>
	void onGameStart() {
		if(enabled) return;
		
		LastGhostData = null;
		
		enabled = true;
		m_bGhostFinished = false;
		
		this.m_gameMode.OnGameStartEvent -= onGameStart;

		this.m_gameMode.OnStartEvent += onStart;
		this.m_gameMode.OnCheckpointEvent += onCheckpoint;
		this.m_gameMode.OnGameOverEvent += onGameOver;
	}

	void onStart (int round, double time)
	{

	}

	void onCheckpoint (int id, double time)
	{
		// Times are appended in arrival order; the last one becomes the race time in
		// saveGhostData.
		m_liRecordCheckpointTimes.Add(time);
	}

	void onGameOver ()
	{
		// This also removes the welcome handler, which FixedUpdate adds back after saving.
		removeAllEvents();
	}

	public static event Action<bool> OnGhostSaved;

	/// <summary>
	/// Runs while driving and after game over, so recording continues until the car nearly stops.
	/// Each counter counts down and acts at 1. With a frame skip of 3, the counter reads 3, 2, 1
	/// after each play, so a new pair is taken every third fixed step.
	/// </summary>
	void FixedUpdate() {
		if(m_gameMode != null)
		if(m_gameMode.GameState == EGameState.DRIVING || m_gameMode.GameState == EGameState.GAMEOVER)
		{
			if(m_iFramesSkipRead > 1)
				m_iFramesSkipRead--;
			else {
				m_iFramesSkipRead = m_byGhostFrameSkip;
				playGhostData();
			}
			
			if(m_iFramesSkipWrite > 1)
				m_iFramesSkipWrite--;
			else {
				// Recording steps at Config.GHOST_FRAME_STEP, the same value saveGhostData writes
				// as the file's frame skip, so playback later runs at the recorded rate.
				m_iFramesSkipWrite = Config.GHOST_FRAME_STEP;
				addGhostData();
			}

			interpGhost();
				
			// After game over and below speed 4, updates stop, the ghost is saved and the next
			// welcome is awaited.
			if(m_gameMode.GameState == EGameState.GAMEOVER
               && RealCarMovementController.Instance.Speed < 4)
			{
				enabled = false;
				
				saveGhostData();

				m_gameMode.OnGameWelcomeEvent += onGameWelcome;
			}
			
		}
	}
	
	void addGhostData() {
		GhostData frame = new GhostData();
		frame.Pos = m_trPlayerCar.position;
		frame.Rot = m_trPlayerCar.eulerAngles.z;
		// Dividing by the default scale stores a ratio, so 1 means normal size.
		frame.Scale = m_trPlayerCar.localScale.x / Config.DEFAULT_CAR_SCALE.x;
		m_liRecordGhostData.Add(frame);
	}

	/// <summary>
	/// Takes the current and next sample, then advances. For 5 samples, the last pair taken is 3
	/// and 4, after which finished is set and interpGhost stops, leaving the ghost where it was
	/// last drawn.
	/// </summary>
	void playGhostData() {
		if(!m_bGhostDataAvailable || m_bGhostFinished) return;

		if(m_gdCacheCurrent == null) {
			m_gdCacheCurrent = new GhostData();
		}
		
		m_gdCacheCurrent = m_arrScoreGhostData[m_iGhostReplay];
		m_gdCacheNext = m_arrScoreGhostData[m_iGhostReplay + 1];
		
		m_iGhostReplay++;
		
		if(m_iGhostReplay >= m_arrScoreGhostData.Length - 1){
			m_bGhostFinished = true;
		}
	}

	void interpGhost ()
	{
		if(!m_bGhostDataAvailable || m_bGhostFinished) return;

		// Fraction of the way from the current to the next sample: 0 right after a new pair, then
		// 1/3 and 2/3 with a frame skip of 3.
		float interp = (float)(m_byGhostFrameSkip - m_iFramesSkipRead) / m_byGhostFrameSkip;

		if(m_gdCacheCurrent == null || m_gdCacheNext == null) return;

		m_trGhostCar.position = Vector3.Lerp(m_gdCacheCurrent.Pos, m_gdCacheNext.Pos, interp);
		m_v3EulerCache = m_trGhostCar.eulerAngles;
		// LerpAngle takes the shorter way round, so 350 to 10 degrees passes through 0.
		m_v3EulerCache.z = Mathf.LerpAngle(m_gdCacheCurrent.Rot, m_gdCacheNext.Rot, interp);
		m_trGhostCar.eulerAngles = m_v3EulerCache;
		
		float scaleCache = Mathf.Lerp(m_gdCacheCurrent.Scale, m_gdCacheNext.Scale, interp);
		
		m_trGhostCar.localScale = Config.DEFAULT_CAR_SCALE * scaleCache;
	}


	#region ghost handling

	/// <summary>
	/// Saves again once a login succeeds; a failed login leaves everything unchanged.
	/// </summary>
	void loginComplete (bool success)
	{
		if(success){
			this.saveGhostData();	
		}
	}

	/// <summary>
	/// Writes, in order: player id, player name, level name for version 1 or level hash from
	/// version 2, car type and skin joined by '#', time stamp ticks, frame step, checkpoint times
	/// as floats, sample count and samples. The whole is then passed through Tools.GetHashedBytes,
	/// and every reader below walks the same order. Any exception, such as an empty time list,
	/// leaves LastGhostData null.
	/// </summary>
	void saveGhostData() {
		// write the ghost
		try {

			string key = m_bAuthorMode ? "gold" : "my";
			LastGhostData = null;
			
			int checkPointCount = m_liRecordCheckpointTimes.Count;
			LastTime = m_liRecordCheckpointTimes[checkPointCount-1];

			bool timeTooSlow = false;

			// A time equal to or slower than the stored MY ghost is still kept in LastGhostData
			// but not written to disk; a faster one plays the highscore sound.
			if(!m_bAuthorMode)
				if(IsGhostAvailable(EGhostSelection.MY)){
					checkPointCount = m_dictAllGhostData[EGhostSelection.MY].CheckpointTimes.Length;
					float ghostTime = m_dictAllGhostData[EGhostSelection.MY].CheckpointTimes[checkPointCount-1];
					if(ghostTime <= LastTime){
						Debug.Log("Too slow...");
						timeTooSlow = true;
					}else{
						SoundSystem.Instance.PlaySFXByType(
							SoundSystem.ESFXType.NEW_HIGHSCORE);
					}
				}

			
			List<byte> arrGhost = new List<byte>();
			
			// get lobal player id or set some temp id for new ghost data
			arrGhost.AddRange(BitConverter.GetBytes((uint)IdentityHandler.PlayerId));
			
			arrGhost.AddRange(Tools.GetBytes(IdentityHandler.PlayerName)); // 4 bytes name length + name 

			if(Level.LevelData.Version == 1){
				arrGhost.AddRange(Tools.GetBytes(Level.LevelData.Name));
			}else if(Level.LevelData.Version >= 2){
				arrGhost.AddRange(Tools.GetBytes(Level.LevelData.Hash));
			}
			
			arrGhost.AddRange(Tools.GetBytes(CarData.SelectedCar.CarType + "#"+ CarData.SelectedCar.gameObject.name));
		
			//time stamp
			arrGhost.AddRange(BitConverter.GetBytes(System.DateTime.Now.Ticks));
			
			arrGhost.Add(Config.GHOST_FRAME_STEP);
		
			// times
			foreach (double time in m_liRecordCheckpointTimes) {
				arrGhost.AddRange(BitConverter.GetBytes((float)time));
			}

			// variable amout of data, so add data length for correct parsing
			arrGhost.AddRange(BitConverter.GetBytes(m_liRecordGhostData.Count));

			// movement info
			foreach (GhostData data in m_liRecordGhostData) {
				arrGhost.AddRange(data.GetBytes());
			}

			arrGhost = Tools.GetHashedBytes(arrGhost.ToArray()).ToList();
			// Here the key is always "my", so only non-author runs that beat or set the MY ghost
			// replace my.ghost in the level's zip.
			if(!m_bAuthorMode && !timeTooSlow){
				string levelPath = LevelDataManager.SelectedLevelData.FilePath; // relative path
			
				try {
					Tools.OverwriteInZip(levelPath, key + ".ghost", arrGhost.ToArray());
					Debug.Log("Ghost saved to "+ levelPath);
				} catch (Exception e) {
					Debug.LogWarning("Cannot save ghost file! " + e);
				}
				
			}
			
			LastGhostData = arrGhost.ToArray();
		} catch {
			LastGhostData = null;
		}
		// Listeners get true whenever bytes were built, including too-slow runs that were not
		// written.
		if(OnGhostSaved != null)
			OnGhostSaved(LastGhostData != null);
	}

	/// <summary>
	/// Author mode plays no ghosts. Otherwise the slots are rebuilt from scratch: indices from 0 up
	/// to, but not including, the enum's name count minus one are cast to EGhostSelection and tried
	/// as files. The challenge bytes then fill OTHER.
	/// </summary>
	void loadGhostData() {
		if(m_bAuthorMode) { // no ghost playing in author mode 
			m_bGhostDataAvailable = false;
			return;
		}
		
		m_dictAllGhostData = new Dictionary<EGhostSelection, GhostSelectionData>();
		
		int length = System.Enum.GetNames(typeof(EGhostSelection)).Length-1;
	
		for(int i=0; i<length; i++) {
			loadGhostDataFromFile((EGhostSelection)i);
		}
		
		bool customGhost = false;
		
		if(ChallengeGhost != null) {
			customGhost = loadGhostData(EGhostSelection.OTHER, ChallengeGhost);
		}

		if(OnGhostDataLoaded != null) {
			OnGhostDataLoaded();
		}
	}

	/// <summary>
	/// Looks up the lowercased enum name plus ".ghost" in the level's zip, so MY reads my.ghost,
	/// the file saveGhostData writes. OTHER never comes from a file.
	/// </summary>
	bool loadGhostDataFromFile (EGhostSelection type)
	{
		if(type == EGhostSelection.OTHER) return false;

		string fileName = type.ToString().ToLower();
		fileName += ".ghost";

		Debug.Log("Checking ghost file ... " + type);

		string filePath = LevelDataManager.SelectedLevelData.FilePath;
		byte[] arrGhost = Tools.ReadFromZip(filePath, fileName);

		return loadGhostData(type, arrGhost);
	}

	/// <summary>
	/// Parses the bytes in saveGhostData order and stores the slot only after every field has been
	/// read. Empty data, a bad hash, a level mismatch or too few bytes return false without
	/// touching the slot.
	/// </summary>
	bool loadGhostData (EGhostSelection type, byte[] arrGhost)
	{
		try {
			GhostSelectionData gsd = new GhostSelectionData();

			// load ghost
			if(arrGhost == null || arrGhost.Length == 0) {
				Debug.Log("No ghost data found!");
				return false;
			}

			if(!Tools.IsHashOK(arrGhost)){
				Debug.LogWarning("Wrong ghost hash!");
				return false;
			}

			int iGhostPointer = 0;
			
			uint iPlayerId = BitConverter.ToUInt32(arrGhost, iGhostPointer);
			iGhostPointer += 4;
			
			int length = 0;
			// read player name string from bytes
			string playerName = Tools.GetString(ref arrGhost, iGhostPointer, out length);
			iGhostPointer += length;
			Debug.Log("Player name: " + playerName);
			
			// Version 1 ghosts are matched by level name, version 2 and later by level hash.
			if(LevelDataManager.SelectedLevelData.Version == 1) {
				// read level string from bytes
				string levelName = Tools.GetString(ref arrGhost, iGhostPointer, out length);
				iGhostPointer += length;
				if(levelName != LevelDataManager.SelectedLevelData.Name) {
					Debug.LogWarning("Wrong level ghost!");
					return false;
				}
			} else if(LevelDataManager.SelectedLevelData.Version >= 2) {
				// read level string from bytes
				string levelHash = Tools.GetString(ref arrGhost, iGhostPointer, out length);
				iGhostPointer += length;
				if(levelHash != LevelDataManager.SelectedLevelData.Hash) {
					Debug.LogWarning("Wrong level ghost! " + levelHash);
					return false;
				}
			}

			gsd.PlayerName = playerName;
			gsd.PlayerId = (int)iPlayerId;

			// ghost skin
			int ghostTypeStrIndex = 0;
			string ghostType = Tools.GetString(ref arrGhost, iGhostPointer, out ghostTypeStrIndex);
			iGhostPointer += ghostTypeStrIndex;
			
			string[] ghostTypeStrings = ghostType.Split('#');
			ghostType = ghostTypeStrings[0];
			string ghostSkin = ghostTypeStrings[1];
			
			CarData ghostSkinData = CarData.AllCarData.FirstOrDefault(cd=>cd.CarType == ghostType && cd.gameObject.name == ghostSkin);
			// A skin that matches no car here shows the ghost in the selected car.
			gsd.GhostSkin = ghostSkinData != null ? ghostSkinData : CarData.SelectedCar;

			// time stamp
			long timeStamp = BitConverter.ToInt64(arrGhost, iGhostPointer);
			iGhostPointer += 8;
			
			// frame skip
			gsd.FrameSkip = arrGhost[iGhostPointer];
			iGhostPointer += 1;
			
			Debug.Log(iPlayerId +", "+DateTime.FromBinary(timeStamp));
			Debug.Log("Loading ghost data...");

			int i = 0;
			// The file does not store a count of times; it is derived from the current level as
			// one per checkpoint plus one per lap. For example, 3 checkpoints and 2 laps give 8
			// floats, or 32 bytes.
			int iChecktimeSize = SPTileCheckpoint.CheckpointTiles.Count*LevelDataManager.SelectedLevelData.Laps + LevelDataManager.SelectedLevelData.Laps;
			float[] arrCheckTimes = new float[iChecktimeSize];
			
			for(i = 0; i < iChecktimeSize; i++) {
				arrCheckTimes[i] = BitConverter.ToSingle(arrGhost, iGhostPointer);
				iGhostPointer += 4;
			}

			int iDataSizeRec = 0;
			iDataSizeRec = BitConverter.ToInt32(arrGhost, iGhostPointer);
			iGhostPointer += 4;

			// extract ghost data
			GhostData[] arrGhostData = new GhostData[iDataSizeRec];
			for(i = 0; i < iDataSizeRec; i++) {
				arrGhostData[i] = new GhostData();
				// SetBytes hands back the advanced pointer, so samples are read back to back.
				arrGhostData[i].SetBytes(arrGhost, iGhostPointer, out iGhostPointer);
			}
			gsd.Data = arrGhostData;
			gsd.CheckpointTimes = arrCheckTimes;

			m_dictAllGhostData[type] = gsd;

			Debug.Log(type +" Ghost successfully loaded! (" + arrGhostData.Length +", "+arrCheckTimes.Length+")");

			return true;
		} catch(Exception e) {
			Debug.LogWarning("Error at ghost load: " + e);
			return false;
		}
	}

	/// <summary>
	/// Returns only the final checkpoint time, the race time. It skips the header fields by their
	/// sizes and does not check the level string. The time count uses lvl with the same formula as
	/// loading, and empty, badly hashed or short data returns 0.
	/// </summary>
	public static float GetTime (byte[] arrGhost, LevelData lvl){
		try {
			// load ghost
			if(arrGhost == null || arrGhost.Length == 0) {
				return 0;
			}
			
			if(!Tools.IsHashOK(arrGhost)){
				return 0;
			}
			
			int iGhostPointer = 0;
			
			// ghost id
			iGhostPointer += 4;
			
			int length = 0;
			// read player name string from bytes
			Tools.GetString(ref arrGhost, iGhostPointer, out length);
			iGhostPointer += length;
			
			// read level string from bytes
			Tools.GetString(ref arrGhost, iGhostPointer, out length);
			iGhostPointer += length;
			
			// ghost skin 
			Tools.GetString(ref arrGhost, iGhostPointer, out length);
			iGhostPointer += length;
			
			// time stamp
			iGhostPointer += 8;
			
			// frame skip
			iGhostPointer += 1;
			
			int i = 0;
			int iChecktimeSize = lvl.Checkpoints*lvl.Laps + lvl.Laps;
			float[] arrCheckTimes = new float[iChecktimeSize];
			
			for(i = 0; i < iChecktimeSize; i++) {
				arrCheckTimes[i] = BitConverter.ToSingle(arrGhost, iGhostPointer);
				iGhostPointer += 4;
			}
			
			return arrCheckTimes[iChecktimeSize-1];	
		} catch (Exception) {
			
			return 0;
		}
	}

	/// <summary>
	/// Checks bytes against an expected level string, final time, lap count and checkpoint count.
	/// The stored last time divided by 1000 must equal time exactly as a float, and every sample
	/// must parse, so truncated data ends in the catch and returns false.
	/// </summary>
	public static bool checkGhostData (byte[] arrGhost, string levelName, float time, int laps, int cps)
	{
		try {
			Debug.Log("Checking ghost file ... ");
			
			// load ghost
			if(arrGhost == null || arrGhost.Length == 0) {
				Debug.Log("No ghost data found!");
				return false;
			}
			
			if(!Tools.IsHashOK(arrGhost)){
				Debug.LogWarning("Wrong ghost hash!");
				return false;
			}

			int iGhostPointer = 0;
			
			uint iPlayerId = BitConverter.ToUInt32(arrGhost, iGhostPointer);
			iGhostPointer += 4;
			
			int length = 0;
			// read player name string from bytes
			string playerName = Tools.GetString(ref arrGhost, iGhostPointer, out length);
			iGhostPointer += length;
			
			// read level string from bytes
			string ghostLevelName = Tools.GetString(ref arrGhost, iGhostPointer, out length);
			iGhostPointer += length;
			
			if(ghostLevelName != levelName) {
				Debug.LogWarning("Wrong level ghost!");
				return false;
			}
			
			// ghost skin
			int ghostTypeStrIndex = 0;
			Tools.GetString(ref arrGhost, iGhostPointer, out ghostTypeStrIndex);
			iGhostPointer += ghostTypeStrIndex;
			
			// time stamp
			long timeStamp = BitConverter.ToInt64(arrGhost, iGhostPointer);
			iGhostPointer += 8;
			
			// frame skip
			iGhostPointer += 1;
			
			Debug.Log(iPlayerId +", "+DateTime.FromBinary(timeStamp));
			Debug.Log("Loading ghost data...");

			int i = 0;
			int iChecktimeSize = cps*laps + laps;
			float[] arrCheckTimes = new float[iChecktimeSize];
			
			for(i = 0; i < iChecktimeSize; i++) {
				arrCheckTimes[i] = BitConverter.ToSingle(arrGhost, iGhostPointer);
				iGhostPointer += 4;
			}

			if(arrCheckTimes[iChecktimeSize - 1] / 1000f != time){
				Debug.LogWarning("Wrong ghost time!");
				return false;
			}
			
			int iDataSizeRec = 0;
			iDataSizeRec = BitConverter.ToInt32(arrGhost, iGhostPointer);
			iGhostPointer += 4;
			
			// extract ghost data
			GhostData[] arrGhostData = new GhostData[iDataSizeRec];
			for(i = 0; i < iDataSizeRec; i++) {
				arrGhostData[i] = new GhostData();
				arrGhostData[i].SetBytes(arrGhost, iGhostPointer, out iGhostPointer);
			}
			
			Debug.Log(" Ghost successfully checked!");
			
			return true;
		} catch(Exception e) {
			Debug.LogWarning("Error at ghost load: " + e);
			return false;
		}
	}

	/// <summary>
	/// Applies the slot's skin textures to the children under Graphics, matched by name and leaving
	/// Shadow untouched, then swaps in the skin's trail particles.
	/// </summary>
	void setGraphics (EGhostSelection which)
	{
		Transform trGraphics = transform.FindChild("Graphics");	
		Transform trParticleRoot = transform.FindChild("ParticleTrailDummy");

		CarData selectedCar = m_dictAllGhostData[which].GhostSkin;

		foreach(Transform carPart in trGraphics.GetComponentsInChildren<Transform>()) {
			Renderer r = carPart.renderer;
			switch(carPart.name) {
			case "Body":
				r.material.SetTexture("_MainTex", selectedCar.TxBody);
				break;
			case "Light":
				r.material.SetTexture("_MainTex", selectedCar.TxLight);
				break;
			case "Misc":
				r.material.SetTexture("_MainTex", selectedCar.TxMisc);
				break;
			case "Shadow":
				break;
			case "Spoiler":
				r.material.SetTexture("_MainTex", selectedCar.TxSpoiler);
				break;
			case "Wheels":
				r.material.SetTexture("_MainTex", selectedCar.TxWheels);
				break;
			case "Windows":
				r.material.SetTexture("_MainTex", selectedCar.TxWindows);
				break;
			}
		}
		
		
		// particle
		Transform trPart = trParticleRoot.FindChild("Trail");
		
		if(trPart != null) {
			// DestroyImmediate removes the old trail at once, so no second child named Trail
			// remains for the next FindChild.
			GameObject.DestroyImmediate(trPart.gameObject);
		}
		trPart = (GameObject.Instantiate(selectedCar.ParticlesTrail) as GameObject).transform;
		trPart.name = "Trail";
		trPart.parent = trParticleRoot;
		
		trPart.localPosition = Vector3.zero;
		trPart.localRotation = Quaternion.identity;
		
		// additional ghost setup 
		m_arrRendGhostCar = GetComponentsInChildren<Renderer>();		
		desaturateGhost();
	}

	/// <summary>
	/// Multiplies each material's _Color alpha by Config.GHOST_ALPHA a single time; the flag stops
	/// later calls from fading it further. Renderer.material gives each renderer its own instance,
	/// so shared materials stay unchanged.
	/// </summary>
	void desaturateGhost ()
	{
		if(m_bDesaturated) return;

		for(int i = 0; i < m_arrRendGhostCar.Length; i++){
			if(m_arrRendGhostCar[i].material.HasProperty("_Color")){
				Color color = m_arrRendGhostCar[i].material.GetColor("_Color");
				color.a *= Config.GHOST_ALPHA;
				m_arrRendGhostCar[i].material.SetColor("_Color", color);
			}
		}
		m_bDesaturated = true;
	}
	
	#endregion

}
