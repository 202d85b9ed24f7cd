/*
 * Keeps the player's progress in one lazily created instance and moves it to and from an encrypted
 * file under Application.persistentDataPath. That progress covers car unlocks, per-car drive
 * counts, track ranks, achievement progress and a block of miscellaneous stats. Instance builds
 * the object and calls LoadLocalFile, which prefers a file named after the player, then falls back
 * to a shared offline file that it moves over, and otherwise carries over legacy PlayerPrefs keys.
 * SaveToFile writes a versioned, count-prefixed byte layout that LoadSaveFile and MiscSave read
 * back in the same order. A SHA-1 hash of the content after the header lets unchanged saves be
 * skipped, and m_bReadFailed stops both saving and cloud upload while the file on disk couldn't be
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;

using UObject = UnityEngine.Object;
using UGUI = UnityEngine.GUI;

using UnityEngine;

public class SaveGame
{
    #region Constants
    /// <summary>
    /// That is 1 version byte plus 8 date bytes; GetChecksum skips exactly these, so the save time
    /// alone never changes the hash.
    /// </summary>
    private const int HeaderLength = 9; // Version + DateTime 
    private const byte SaveFileVersion = 1;
    #endregion

    #region Fields
    private static SaveGame _instance;
    private MiscSave _miscData;
    private Dictionary<byte, bool> m_carUnlocks;
    private Dictionary<byte, int> m_carStats;
    private Dictionary<string, byte> m_levelRanks;
    private Dictionary<byte, byte> m_achievementProgress;
    /// <summary>
    /// This is the hash of the content last written. InitEmpty clears it, so the first SaveToFile
    /// after a load or reset always writes.
    /// </summary>
    private string m_strLastHash = string.Empty;
    /// <summary>
    /// Set while the save file couldn't be read; SaveToFile then leaves the file as it is.
    /// </summary>
    private bool m_bReadFailed;
    #endregion

    #region Constructor
    private SaveGame() { }
    #endregion

    #region Properties
    public static SaveGame Instance
    {
        get
        {
            if (_instance == null)
            {
                // _instance is set before loading, so any Instance access reached during
                // LoadLocalFile returns this object instead of building a second one.
                _instance = new SaveGame();
                _instance.LoadLocalFile();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The player name passes through Tools.StripInvalidChars before it is used as a file name.
    /// With no player name, this path is the same as OfflineLocation.
    /// </summary>
    private static string SaveLocation { get { return string.IsNullOrEmpty(IdentityHandler.PlayerName) ? OfflineLocation : Application.persistentDataPath + string.Format("/{0}.derp", Tools.StripInvalidChars(IdentityHandler.PlayerName)); } }
    private static string OfflineLocation { get { return Application.persistentDataPath + "/local.derp"; } }

    public static bool FileExists { get { return File.Exists(SaveLocation); } }
    private static bool OfflineFileAvailable { get { return File.Exists(Application.persistentDataPath + "/local.derp"); } }

    /// <summary>
    /// Every path that builds the instance runs InitEmpty, which creates all four dictionaries, so
    /// this is only true before that first load.
    /// </summary>
    public bool IsEmpty { get { return m_achievementProgress == null || m_carStats == null || m_carUnlocks == null || m_levelRanks == null; } }

    public long SaveDate { get; private set; }
    public byte[] RawSaveData { get; private set; }
    public string SavePlatform { get; private set; }
    /// <summary>
    /// This is the hash of RawSaveData, the decrypted bytes of the last load or save, and it is
    /// empty when neither has happened.
    /// </summary>
    public string Checksum { get { return GetChecksum(RawSaveData); } }
    public MiscSave MiscData
    {
        get { return _miscData; }
        set { _miscData = value; }
    }
    #endregion

    #region Methods
    public void LoadLocalFile()
    {
        // Starting from empty dictionaries means that whichever branch runs, anything the source
        // lacks keeps its default.
        InitEmpty();
        // With no player name SaveLocation equals OfflineLocation, so the offline branch below
        // runs only for a named player who has no file yet.
        if (FileExists)
        {
            LoadSaveFile(LoadDataFromFile(SaveLocation)); // Prefer user save
        }
        else if (OfflineFileAvailable)
        {
            LoadSaveFile(LoadDataFromFile(OfflineLocation));
            // The offline file is deleted only once its data is in the player's file.
            if (SaveToFile())
                File.Delete(OfflineLocation);
        }
        else
        {
            // When there is no file at all, legacy PlayerPrefs values are carried over and then
            // written out, so the migration happens once.
            CheckForPlayerPrefs();
            SaveToFile();
        }
    }

    /// <summary>
    /// Resets every dictionary and MiscData to defaults and clears both the last hash and the
    /// read-failed flag. LoadLocalFile, LoadSaveFile, the parse-error path and ResetProgression all
    /// start from here.
    /// </summary>
    public void InitEmpty()
    {
        m_carUnlocks = new Dictionary<byte, bool>();
        m_levelRanks = new Dictionary<string, byte>();
        m_achievementProgress = new Dictionary<byte, byte>();
        m_carStats = new Dictionary<byte, int>();
        MiscData = new MiscSave();
        m_strLastHash = string.Empty;
        m_bReadFailed = false;
    }

    public static string GetChecksum(byte[] rawdata)
    {
        if (rawdata == null)
            return string.Empty;

        var sha = new SHA1CryptoServiceProvider();
        // A buffer shorter than 9 bytes leaves nothing, which gives the hash of an empty input.
        // The result is 40 lowercase hex characters.
        var data = rawdata.Skip(HeaderLength).ToArray();

        byte[] result = data == null ? new byte[0] : sha.ComputeHash(data);
        return BitConverter.ToString(result).Replace("-", string.Empty).ToLower();
    }

    /// <summary>
    /// Each legacy key is read and then deleted, and its value is applied only when positive or
    /// non-empty. Absent keys therefore leave the InitEmpty defaults, and a second run finds
    /// nothing.
    /// </summary>
    private void CheckForPlayerPrefs()
    {
        LevelData[] levels = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL, false);
        if (levels != null)
        {
            for (int i = 0; i < levels.Length; i++)
            {
                LevelData lvld = levels[i];
                int val = PlayerPrefs.GetInt("RAB_LevelProgress_" + lvld.Name, 0);
                PlayerPrefs.DeleteKey("RAB_LevelProgress_" + lvld.Name);
                // Level unlocks and ranks go onto the LevelData objects, not into m_levelRanks.
                if (val > 0) lvld.Unlocked = true;

                val = PlayerPrefs.GetInt("RAB_LevelData_Rank_" + lvld.Id + "_" + lvld.Name, 0);
                PlayerPrefs.DeleteKey("RAB_LevelData_Rank_" + lvld.Id + "_" + lvld.Name);
                if (val > 0) lvld.Ranking = (ELevelRanking)(byte)val;
            }
        }
        for (int i = 0; i < 20; ++i)
        {
            int isCompleted = PlayerPrefs.GetInt("RAB_ACHIEVEMENT_ID" + i + "_Complete", 0);
            PlayerPrefs.DeleteKey("RAB_ACHIEVEMENT_ID" + i + "_Complete");
            // A completed flag takes precedence over any partial progress, and in either case the
            // progress key is deleted after this branch.
            if (isCompleted > 0)
                Progression.ReportAchievementProgressAbsolute("ACHIEVEMENT_ID" + i, 100, null);
            else
            {
                string strPrefProgress = PlayerPrefs.GetString("RAB_ACHIEVEMENT_ID" + i, "0");
                double progress;
                // Progress is stored as text; a value such as "0.35" in one of the 0..1
                // achievements becomes 35 after the scaling below.
                if (double.TryParse(strPrefProgress, out progress) && progress > 0)
                {
                    if (i == 8 || i == 9 || i == 10 || i == 12 || i == 13 || i == 5 || i == 6) progress *= 100; // These achievements are not normalized to 0..100 but 0..1 instead
                    Progression.ReportAchievementProgressAbsolute("ACHIEVEMENT_ID" + i, progress, null);
                }
            }
            PlayerPrefs.DeleteKey("RAB_ACHIEVEMENT_ID" + i);
        }
        foreach (var cd in CarData.AllCarData)
        {
            int val = PlayerPrefs.GetInt("RAB_Car_" + cd.CarType + "_" + cd.CarName, 0);
            PlayerPrefs.DeleteKey("RAB_Car_" + cd.CarType + "_" + cd.CarName);

            // Every known car gets an unlock entry: the legacy flag if it was set, otherwise the
            // car's own BUnlocked default.
            UnlockCar(cd.ID, val > 0 ? true : cd.BUnlocked);
            val = PlayerPrefs.GetInt("RAB_Stats_Car_" + cd.CarType + "_" + cd.CarName, 0);
            PlayerPrefs.DeleteKey("RAB_Stats_Car_" + cd.CarType + "_" + cd.CarName);

            if (val > 0)
                m_carStats[(byte) cd.ID] = val;
        }
        float pref_float = PlayerPrefs.GetFloat("RAB_Stats_TimePlayed", 0);
        PlayerPrefs.DeleteKey("RAB_Stats_TimePlayed");
        if (pref_float > 0)
            MiscData.TimePlayed = pref_float;

        pref_float = PlayerPrefs.GetFloat("RAB_Stats_TimeEdited", 0);
        PlayerPrefs.DeleteKey("RAB_Stats_TimeEdited");
        if (pref_float > 0)
            MiscData.TimeEdited = pref_float;

        int pref_int = PlayerPrefs.GetInt("RAB_Stats_TracksDriven", 0);
        PlayerPrefs.DeleteKey("RAB_Stats_TracksDriven");
        if (pref_int > 0)
            MiscData.TracksDriven = pref_int;

        pref_int = PlayerPrefs.GetInt("RAB_Stats_TracksRestarted", 0);
        PlayerPrefs.DeleteKey("RAB_Stats_TracksRestarted");
        if (pref_int > 0)
            MiscData.TracksRestarted = pref_int;

        pref_int = PlayerPrefs.GetInt("RAB_Stats_Rated", 0);
        PlayerPrefs.DeleteKey("RAB_Stats_Rated");
        if (pref_int > 0)
            MiscData.Rated = pref_int;

        pref_int = PlayerPrefs.GetInt("RAB_Stats_Submitted", 0);
        PlayerPrefs.DeleteKey("RAB_Stats_Submitted");
        if (pref_int > 0)
            MiscData.Submitted = pref_int;

        pref_int = PlayerPrefs.GetInt("RAB_Stats_FellDown", 0);
        PlayerPrefs.DeleteKey("RAB_Stats_FellDown");
        if (pref_int > 0)
            MiscData.FellDown = pref_int;

        pref_int = PlayerPrefs.GetInt("RAB_Stats_Exploded", 0);
        PlayerPrefs.DeleteKey("RAB_Stats_Exploded");
        if (pref_int > 0)
            MiscData.Exploded = pref_int;

        string pref_string = PlayerPrefs.GetString("RAB_CarSelected_Name", string.Empty);
        PlayerPrefs.DeleteKey("RAB_CarSelected_Name");
        if (!string.IsNullOrEmpty(pref_string))
        {
            CarData.ResetSelectedCar();
            MiscData.SelectedCarName = pref_string;
        }
        pref_string = PlayerPrefs.GetString("RAB_CarSelected_Type", string.Empty);
        PlayerPrefs.DeleteKey("RAB_CarSelected_Type");
        if (!string.IsNullOrEmpty(pref_string))
            MiscData.SelectedCarType = pref_string;

        pref_string = PlayerPrefs.GetString("RAB_LevelSelectName", string.Empty);
        PlayerPrefs.DeleteKey("RAB_LevelSelectName");
        if (!string.IsNullOrEmpty(pref_string))
            MiscData.SelectedLevelName = pref_string;

        pref_int = PlayerPrefs.GetInt("RAB_LevelSelectId", 0);
        PlayerPrefs.DeleteKey("RAB_LevelSelectId");
        if (pref_int > 0)
            MiscData.SelectedLevelId = pref_int;

        // This runs after all progress is in place, the same final step LoadSaveFile takes.
        Progression.CreateAchievements();
        Debug.Log("Loaded player prefs");
    }

    private byte[] LoadDataFromFile(string location)
    {
        if (string.IsNullOrEmpty(location))
            return null;
        try
        {
            // Any read error is logged and turned into null, which LoadSaveFile treats as an
            // unreadable file.
            return File.ReadAllBytes(location);
        }
        catch (Exception ex)
        {
            Debug.LogError("Couldn't read save file: " + ex);
            return null;
        }
    }

    internal void LoadSaveFile(byte[] datain)
    {
        InitEmpty();
        // null: the file couldn't be read, so it isn't overwritten with the empty data.
        m_bReadFailed = datain == null;
        // An empty array does not count as a read failure: it leaves the defaults, and saving
        // stays allowed.
        if (datain == null || datain.Length == 0)
            return;

        try
        {
            // After decryption the layout is 1 version byte, 8 date bytes from DateTime.ToBinary
            // and the platform string. Four sections follow, each led by a one-byte count, and
            // then the MiscSave block. Tools.GetString reports the bytes it used through read, and
            // that value advances ptr.
            byte[] data = Tools.DecryptBytes(datain);
            int ptr = 0;

            byte header = data[ptr++]; // Will be used when a new savefile version arrives
            long checkindate = BitConverter.ToInt64(data, ptr);
            ptr += 8;

            int read;
            string platform = Tools.GetString(ref data, ptr, out read);
            ptr += read;

            CarData.ResetSelectedCar();

            byte amount = data[ptr++];
            for (byte i = 0; i < amount; ++i)
            {
                byte id = data[ptr++];
                bool unlocked = Convert.ToBoolean(data[ptr++]);
                m_carUnlocks[id] = unlocked;
            }
            amount = data[ptr++];
            for (byte i = 0; i < amount; ++i)
            {
                string levelname = Tools.GetString(ref data, ptr, out read);
                // The rank byte sits right after the name's bytes, so it is read at ptr + read,
                // and ptr then skips both.
                m_levelRanks[levelname] = data[ptr + read];
                ptr += read + 1;
            }
            amount = data[ptr++];
            for (byte i = 0; i < amount; ++i)
            {
                byte achievementID = data[ptr++];
                byte progress = data[ptr++];
                // This goes through AchievementProgressAbsolute, which parses the number back out
                // of the id and clamps it, so a stored id of 12 becomes key 12 again.
                AchievementProgressAbsolute("ACHIEVEMENT_ID" + achievementID, progress);
            }
            amount = data[ptr++];
            for (byte i = 0; i < amount; ++i)
            {
                byte id = data[ptr++];
                int drivecount = BitConverter.ToInt32(data, ptr);
                ptr += sizeof(int);
                m_carStats[id] = drivecount;
            }
            // Achievements are created only after the progress dictionary is filled.
            Progression.CreateAchievements();
            // MiscSave advances ptr by ref, so ptr ends just past the misc block.
            MiscData = new MiscSave(data, ref ptr);

            // Bytes beyond the parsed end are left out of RawSaveData, and so out of Checksum.
            RawSaveData = data.Take(ptr).ToArray();
            SaveDate = checkindate;
            SavePlatform = platform;
            Debug.Log("Loaded savegame from file " + Checksum + " - " + RawSaveData.Length);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error loading savefile: " + ex);
            // A parse failure, such as a buffer that runs out mid-section, drops all partly read
            // data. InitEmpty also clears m_bReadFailed, so unlike an unreadable file, an
            // unparsable one does not block later saves.
            InitEmpty();
        }
    }

    public void TrySaveAndUpload()
    {
        SaveToFile();
        // Nothing goes up in place of a save file that couldn't be read.
        if (!m_bReadFailed)
            CloudHandler.StoreCloudSave();
    }
    /// <summary>
    /// Returns false with no write if the content (ignoring the header) hashes the same as the last
    /// save, while the save file couldn't be read, or on any error.
    /// </summary>
    internal bool SaveToFile()
    {
        Debug.Log(SaveLocation + ", " + Checksum + " ------- " + m_strLastHash);
        // While m_bReadFailed is set the unreadable file stays untouched. LoadLocalFile's offline
        // branch then keeps the offline file as well, since it deletes only when this returns
        // true.
        if (string.IsNullOrEmpty(SaveLocation) || m_bReadFailed)
            return false;

        try
        {
            List<byte> data = new List<byte>();
            data.Add(SaveFileVersion);

            // UTC time as DateTime.ToBinary fills 8 bytes, and SaveDate takes this same value
            // after a write.
            long datevalue = DateTime.UtcNow.ToBinary();
            data.AddRange(BitConverter.GetBytes(datevalue));
            data.AddRange(Tools.GetBytes(IdentityHandler.Platform));

            // Each section's count is one byte, so a section holds at most 255 entries. Keys are
            // sorted so that identical content always gives identical bytes, and thus the same
            // hash, whatever the dictionary's order.
            byte count = (byte)m_carUnlocks.Count;
            data.Add(count);
            List<byte> keys = m_carUnlocks.Keys.ToList();
            keys.Sort();
            foreach (var id in keys)
            {
                data.Add(id);
                data.Add(Convert.ToByte(m_carUnlocks[id]));
            }

            count = (byte)m_levelRanks.Count;
            data.Add(count);
            List<string> levelNames = m_levelRanks.Keys.ToList();
            levelNames.Sort();
            foreach (var name in levelNames)
            {
                data.AddRange(Tools.GetBytes(name));
                data.Add(m_levelRanks[name]);
            }

            count = (byte)m_achievementProgress.Count;
            data.Add(count);
            keys = m_achievementProgress.Keys.ToList();
            keys.Sort();
            foreach (var id in keys)
            {
                data.Add(id);
                data.Add(m_achievementProgress[id]);
            }

            count = (byte)m_carStats.Count;
            data.Add(count);
            keys = m_carStats.Keys.ToList();
            keys.Sort();
            foreach (var id in keys)
            {
                data.Add(id);
                data.AddRange(BitConverter.GetBytes(m_carStats[id]));
            }
            data.AddRange(MiscData.ToBytes());

            // The hash skips the 9 header bytes, so a save whose only change is the time is
            // skipped. The platform string lies past the header and does count.
            if(GetChecksum(data.ToArray()) == m_strLastHash)
            {
                return false;
            }
            RawSaveData = data.ToArray();
            File.WriteAllBytes(SaveLocation, Tools.EncryptBytes(RawSaveData));
            SaveDate = datevalue;
            SavePlatform = IdentityHandler.Platform;
            // Checksum is computed from the RawSaveData just set, so it equals the hash compared
            // above.
            m_strLastHash = Checksum;

            Debug.Log("Saved game. " + Checksum + " - " + RawSaveData.Length);
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Couldn't save game: " + ex);
            return false;
        }
    }

    public void ResetProgression()
    {
        try
        {
            InitEmpty();
            // InitEmpty has cleared m_strLastHash, so the next SaveToFile writes a fresh file.
            // File.Delete does not throw when the file is absent.
            File.Delete(SaveLocation);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Couldn't delete save: " + ex);
        }
    }

    public void UnlockCar(int id, bool unlock)
    {
        // Ids are kept as one byte, and the cast keeps the low 8 bits, so 300 becomes key 44; the
        // other id lookups below cast the same way.
        m_carUnlocks[(byte)id] = unlock;
    }
    public void CarDriven(int id)
    {
        byte key = (byte)id;
        // A car's first drive starts its count at 1, and each later drive adds 1.
        if (m_carStats.ContainsKey(key))
            m_carStats[key]++;
        else
            m_carStats[key] = 1;
    }

    public int GetCarDriveCount(int id, int def = 0)
    {
        byte key = (byte)id;
        if (m_carStats.ContainsKey(key))
            return m_carStats[key];
        return def;
    }
    public bool GetCarUnlocked(int id)
    {
        byte key = (byte)id;
        if (m_carUnlocks.ContainsKey(key))
            return m_carUnlocks[key];
        return false;
    }

    public void AchievementProgressAbsolute(string id, float progress)
    {
        // For example, "ACHIEVEMENT_ID12" gives "12" after the "_ID" marker, which becomes key 12.
        // Text that doesn't parse as 0..255 is ignored.
        string found = id.Substring(id.IndexOf("_ID") + 3);

        byte bKey;
        if (!byte.TryParse(found, out bKey))
            return;

        // Progress is clamped to 0..100 and then truncated, so 99.7 is stored as 99 and 150 as
        // 100.
        m_achievementProgress[bKey] = (byte)Mathf.Clamp(progress, 0, 100);
    }
    public bool GetAchievementCompleted(string id)
    {
        string found = id.Substring(id.IndexOf("_ID") + 3);

        byte bKey;
        if (!byte.TryParse(found, out bKey))
            return false;

        // Completed means a stored progress of 100, the top of the clamp.
        if (m_achievementProgress.ContainsKey(bKey))
            return m_achievementProgress[bKey] >= 100;
        return false;
    }
    public double GetAchievementProgress(string id)
    {
        string found = id.Substring(id.IndexOf("_ID") + 3);

        byte bKey;
        if (!byte.TryParse(found, out bKey))
            return 0;

        if (m_achievementProgress.ContainsKey(bKey))
            return m_achievementProgress[bKey];
        return 0;
    }
    public void UnlockTrack(string name, bool unlocked)
    {
        // Unlocking keeps any rank already above NONE, and only a missing or NONE entry becomes
        // DEFAULT. Locking always writes NONE.
        if (unlocked && m_levelRanks.ContainsKey(name) && m_levelRanks[name] > (byte)ELevelRanking.NONE)
            return;

        m_levelRanks[name] = unlocked ? (byte)ELevelRanking.DEFAULT : (byte)ELevelRanking.NONE;
    }
    public void TrackRankAchieved(string name, ELevelRanking ranking)
    {
        // A new rank replaces an entry that is missing, is DEFAULT, or holds a numerically lower
        // value. An equal or higher value is kept.
        if (m_levelRanks.ContainsKey(name) && m_levelRanks[name] != (byte)ELevelRanking.DEFAULT && m_levelRanks[name] >= (byte)ranking)
            return;
        m_levelRanks[name] = (byte)ranking;
    }
    public bool GetTrackUnlocked(string name)
    {
        byte rank;
        if (m_levelRanks.TryGetValue(name, out rank))
        {
            // DEFAULT counts as unlocked, and so does any achieved rank.
            if (rank != (byte) ELevelRanking.NONE)
                return true;
        }
        return false;
    }
    public ELevelRanking GetTrackRanking(string name)
    {
        byte ranking;
        if (m_levelRanks.TryGetValue(name, out ranking))
        {
            ELevelRanking lvlRank = (ELevelRanking)ranking;
            // Only BRONZE, SILVER and GOLD are reported; DEFAULT and every other stored value read
            // as NONE.
            if (lvlRank != ELevelRanking.BRONZE && lvlRank != ELevelRanking.SILVER && lvlRank != ELevelRanking.GOLD)
                lvlRank = ELevelRanking.NONE;

            return lvlRank;
        }
        return ELevelRanking.NONE;
    }

    #endregion

    /// <summary>
    /// Holds the stats and selections that follow the four dictionary sections in the file; its
    /// field initializers give the values for a new save.
    /// </summary>
    public class MiscSave
    {
        public string SelectedCarName = "Rusty Rod";
        public string SelectedCarType = "Standard";
        public string Language = "en";

        public string SelectedLevelName = "First Glimpse";
        public int SelectedLevelId = -1;

        public int FellDown = 0;
        public int Submitted = 0;

        public float TimeEdited = 0;
        public float TimePlayed = 0;

        public int TracksDriven = 0;
        public int TracksRestarted = 0;

        public int Exploded = 0;
        public int Rated = 0;

        public MiscSave()
        {

        }
        /// <summary>
        /// Fields are read in exactly the order ToBytes writes them, advancing the caller's pos.
        /// Strings take their length from Tools.GetString, and numbers take 4 bytes each. Changing
        /// the order in one method without the other misreads every later field.
        /// </summary>
        public MiscSave(byte[] fromBytes, ref int pos)
        {
            int read;
            SelectedCarName = Tools.GetString(ref fromBytes, pos, out read); pos += read;
            SelectedCarType = Tools.GetString(ref fromBytes, pos, out read); pos += read;
            Language = Tools.GetString(ref fromBytes, pos, out read);
            pos += read;

            SelectedLevelName = Tools.GetString(ref fromBytes, pos, out read); pos += read;
            SelectedLevelId = BitConverter.ToInt32(fromBytes, pos);
            pos += sizeof(int);

            FellDown = BitConverter.ToInt32(fromBytes, pos);
            pos += sizeof(int);
            Submitted = BitConverter.ToInt32(fromBytes, pos);
            pos += sizeof(int);

            TimeEdited = BitConverter.ToSingle(fromBytes, pos);
            pos += sizeof(float);
            TimePlayed = BitConverter.ToSingle(fromBytes, pos);
            pos += sizeof(float);

            TracksDriven = BitConverter.ToInt32(fromBytes, pos);
            pos += sizeof(int);
            TracksRestarted = BitConverter.ToInt32(fromBytes, pos);
            pos += sizeof(int);

            Exploded = BitConverter.ToInt32(fromBytes, pos);
            pos += sizeof(int);
            Rated = BitConverter.ToInt32(fromBytes, pos);
            pos += sizeof(int);
        }

        /// <summary>
        /// These bytes are appended last by SaveToFile, so they fall inside the checksum.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> data = new List<byte>();
            data.AddRange(Tools.GetBytes(SelectedCarName));
            data.AddRange(Tools.GetBytes(SelectedCarType));
            data.AddRange(Tools.GetBytes(Language));

            data.AddRange(Tools.GetBytes(SelectedLevelName));
            data.AddRange(BitConverter.GetBytes(SelectedLevelId));

            data.AddRange(BitConverter.GetBytes(FellDown));
            data.AddRange(BitConverter.GetBytes(Submitted));

            data.AddRange(BitConverter.GetBytes(TimeEdited));
            data.AddRange(BitConverter.GetBytes(TimePlayed));

            data.AddRange(BitConverter.GetBytes(TracksDriven));
            data.AddRange(BitConverter.GetBytes(TracksRestarted));

            data.AddRange(BitConverter.GetBytes(Exploded));
            data.AddRange(BitConverter.GetBytes(Rated));
            return data.ToArray();
        }
    }
}
