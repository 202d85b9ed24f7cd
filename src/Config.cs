/*
 * Game-wide settings. Most are compile-time constants, but a few are mutable statics that other
 * code may change at runtime: payment, game-center, social timing, user level size and vibration.
 * They cover localization, quality thresholds, level storage paths and sizes, laps, UI scale,
 * ghost playback, camera, timing and penalties.
 */
using UnityEngine;

public class Config {
	public const string DEFAULT_LANGUAGE = "en";
 	public const string LOCALIZATION_RSC_PATH = "Languages";
	public static bool APP_PAID = true;
	public static bool GAMECENTER_AUTH  = false;
	
	//quality settings
	public const int QUALITY_MAX_LOW_THRESHHOLD = 518400;//960 x 540 --> iPhone 4, ...
	/// <summary>
	/// Both thresholds are width times height pixel counts, so a screen is compared by its total
	/// pixels.
	/// </summary>
	public const int QUALITY_MAX_MID_THRESHHOLD = 1024000;//1280 x 800 --> iPad 2/3, Asus TF, ...
	//quality settings
	
	public const string DEFAULT_LEVEL = "First Glimpse";
	
	// socail gamengine
	public static float SOCIAL_UPDATE_TIME = 30.0f;
	
	public const int THUMB_SIZE = 256;
	/// <summary>
	/// This is static readonly rather than const because persistentDataPath is only known at
	/// runtime. The LEVEL_PATH_* suffixes begin with a slash so they append straight onto it.
	/// </summary>
	public static readonly string LEVEL_PATH = Application.persistentDataPath + "/levels";
	public const string LEVEL_PATH_OFFICIAL = "/official";
	public const string LEVEL_PATH_OFFICIAL_RESSOURCES = "Official";
	public const string LEVEL_PATH_LOCAL = "/local";
	public const string LEVEL_PATH_EDITOR = "/editor";
	public const string LEVEL_PATH_CACHE = "/cache";
	public const string LEVEL_FILE_EXTENSION = ".bytes";
	public const string DEFAULT_POSTFIX_SECOND_GFX = "_";
	public const int INFO_VERSION = 2;
	public const float LEVEL_MAX_RATING = 5f;
	public const int INIT_VERSION_OFFICIAL_LEVEL_COUNT = 20;
	public const int MAX_UNDO_STATES = 10;
	public const int MAX_LEVEL_SIZE = 32;
	public const int MIN_LEVEL_SIZE = 8;
	public const int LEVEL_TILE_SIZE = 64;
	/// <summary>
	/// 64 * 4 = 256.
	/// </summary>
	public const int LEVEL_CHUNK_SIZE = LEVEL_TILE_SIZE * 4;
	/// <summary>
	/// The default of 16 lies inside MIN_LEVEL_SIZE..MAX_LEVEL_SIZE (8..32), and nothing in this
	/// class clamps later assignments.
	/// </summary>
	public static int USER_LEVEL_SIZE_X = 16;
	public static int USER_LEVEL_SIZE_Y = 16;
	public const float LEVEL_SCALE = 1.28f;
	/// <summary>
	/// The default of 3 lies inside MIN_LAP_NUM..MAX_LAP_NUM (1..12).
	/// </summary>
	public const int DEFAULT_LAP_NUM = 3;
	public const int MAX_LAP_NUM = 12;
	public const int MIN_LAP_NUM = 1;
	public static readonly Vector3 DEFAULT_CAR_SCALE = new Vector3(1.35f, 2.88f, 1.0f); 

	public static readonly Color DEFAULT_COLOR = new Color(0.5f, 0.7f, 0.5f, 0.7f);
	public static bool VIBRATION = false;

	//level cache
	public const int LEVEL_CACHE_SIZE_MB = 20;//mb
	public const int LEVEL_CACHE_AGE_LIMIT_DAYS = 15;
	//level cache
	
	public const string OFFICIAL_AUTHOR_NAME = "";
	/// <summary>
	/// These are strings, not numbers, so compare them as text.
	/// </summary>
	public const string OFFICIAL_AUTHOR_ID = "1";
	public const string OFFICIAL_EDIT_FLAG = "0";
	
	public const float MIN_UI_SCALE = 0.2f;
	public const float MAX_UI_SCALE = 1.2f;
	/// <summary>
	/// The default of 0.6 lies inside MIN_UI_SCALE..MAX_UI_SCALE (0.2..1.2).
	/// </summary>
	public const float DEFAULT_UI_SCALE = 0.6f;
	public const float DEFAULT_UI_PARENT_SCALE = 1f;
	
	public const float GHOST_SATURATION = 1f;
	public const float GHOST_ALPHA = 0.25f;
	/// <summary>
	/// As a byte, the step can only be 0..255.
	/// </summary>
	public const byte GHOST_FRAME_STEP = 4;
	
	public const float CAMERA_ORTOGRAPHIC_SIZE = 200f;
	public const float DEFAULT_CAR_POS_Z = -90f;
	public const float DEFAULT_TIME_SCALE = 1f;
	/// <summary>
	/// About 1/30 s per physics step. LoadingScreen restores this value, together with
	/// DEFAULT_TIME_SCALE, in both fade coroutines.
	/// </summary>
	public const float DEFAULT_FIXED_DELTA_TIME = 0.033333333f;
	
	public const float PENALTY_VOID                 = 1.0f;
	public const float PENALTY_CHECKPOINT           = 2.0f;
	public const float PENALTY_MANUAL_RESET         = 2.0f;
	public const string DEFAULT_TEXT	            = "Insert text here!";
}
