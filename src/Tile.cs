using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Base of every level tile. Graphics, drop shadows and collision masks are cached in static
/// dictionaries keyed by texture path, so all tiles built from the same path share one copy and
/// only the first construction pays for loading.
/// </summary>
public abstract class Tile
{
    #region types

    #endregion

    #region constants

    /// <summary>
    /// Defines the path to the level files
    /// </summary>
    protected const string LEVEL_PATH = "Level/";

    #endregion

    #region fields

    /// <summary>
    /// Physics material specification per tile at runtime.
    /// </summary>
    protected PhysicsMaterial m_material = new PhysicsMaterial
    {
        Strength = -1f
    };

    /// <summary>
    /// specifies if this tile has a drop shadow in the baked Level graphics
    /// </summary>
    protected bool m_bShadow;

    private CarFXController.EFXType m_carFXType;
    private bool m_bEditorOnly;

    #endregion

    #region static members

    // sometimes the texture gets scaled down if the levelfile itself is scaled down 
    // we need to keep track of this because the collision-info must be calculated and used accordingly
    private string m_strCollisionPath;
    /// <summary>
    /// Static and shared by all tiles: whichever texture was loaded last decides the value. It is
    /// true only when neither width nor height is 64.
    /// </summary>
    private static bool m_bScaled;

    /// <summary>
    /// Index 0 holds the alpha channel of the main texture and index 1 the alpha of the optional
    /// "&lt;path&gt;_" texture used as a second-colour blend mask. Each array is one byte per
    /// pixel, row by row.
    /// </summary>
    private static Dictionary<string, byte[][]> m_dictGraphics;
    private static Dictionary<string, byte[]> m_dictDropShadows;
    /// <summary>
    /// Keyed by texture path, not by collision path, so a lookup uses the same key as the graphics
    /// cache.
    /// </summary>
    private static Dictionary<string, BitArray> m_dictCollision;

    /// <summary>
    /// This is read in the constructor before any derived constructor body runs, so changing it in
    /// a subclass constructor has no effect on the loaded collision path.
    /// </summary>
    protected string m_strCollisionPostfix = "_Collision";
    private string m_strTexturePath = string.Empty;

    /// <summary>
    /// Blur config
    /// </summary>
    protected int m_iBlurWidth = 3;
    /// <summary>
    /// Drop-shadow blur settings. SetShadowSettings runs before loadTextures, so an override can
    /// change these before the shadow is built. Changing them later has no effect on a path that is
    /// already cached.
    /// </summary>
    protected float m_fBlurStrength = 10f;
    /// <summary>
    /// Multiplies the shadow alpha when mixing. The result is capped at 191 (255 * 0.75), so a
    /// shadow never fully covers what lies below it.
    /// </summary>
    protected float m_fBlurAmplifier = 2f;
    protected float m_f2ndPassBlurStrength = 5f;
    protected int m_i2ndPassBlurWidth = 2;

    protected BitArray m_baCollision;
    /// <summary>
    /// Static, so it holds the size of the collision texture loaded most recently, not this tile's
    /// own size. CollisionWidth and CollisionHeight return these shared values.
    /// </summary>
    protected static int _collisionWidth;
    protected static int _collisionHeight;


    #endregion

    #region Memory


    #endregion
    #region setting helpers





    #endregion

    #region Events

    /// <summary>
    /// Starts as an empty delegate so Invoke needs no null check. Subscribers should add with += so
    /// this no-op stays in place.
    /// </summary>
    public static Action<Tile> Triggered = delegate (Tile t) { };

    #endregion

    #region construction

    /// <summary>
    /// Order matters here. The settings dictionary and paths must exist, and SetShadowSettings must
    /// run, before loadTextures, because loadTextures reads m_bShadow and the blur fields. Virtual
    /// calls made here run before the derived constructor bodies.
    /// </summary>
    public Tile(string path)
    {
        // init internal dict
        m_dictSettings = new Dictionary<EEditorSettings, object>();

        if (m_tiIngameDeleted == null)
        {
            m_tiIngameDeleted = new List<Tile>();
        }
        
        // The result is "Level/" + path, a Resources-relative path without an extension.
        m_strTexturePath = m_strTexturePath + LEVEL_PATH + path;

        m_strCollisionPath = m_strTexturePath + m_strCollisionPostfix;
        
        SetShadowSettings();
        loadTextures();
    }

    /// <summary>
    /// Used by the Level class to set texture-relevant settings --> override this
    /// </summary>
    protected virtual void SetShadowSettings()
    {

    }

    #endregion

    #region getter
    /// <summary>
    /// tile-settings given by the level. Use this dictionary to access dynamic values from the editor (color, lenght, ...)
    /// </summary>
    protected Dictionary<EEditorSettings, object> m_dictSettings
    {
        get
        {
            return m_dictSettingsInternal;
        }

        set
        {
            m_dictSettingsInternal = value;
        }
    }

    /// <summary>
    /// Car settings this tile provides when the car is on top of it.
    /// </summary>
    public RealCarMovementController.CarSettings CarSettings 
    {
        get; protected set;
    }

    public RealCarMovementController.EMovementState CarMovementState
    {
        get; protected set;
    }

    public CarFXController.EFXType CarFXType
    {
        get
        {
            return m_carFXType;
        }

        protected set
        {
            m_carFXType = value;
        }
    }

    public bool EditorOnly
    {
        get
        {
            return m_bEditorOnly;
        }

        protected set
        {
            m_bEditorOnly = value;
        }
    }
    private Dictionary<EEditorSettings, object> m_dictSettingsInternal;

    /// <summary>
    /// Horizontal grid-coordinate within the world
    /// </summary>
    public int GridX
    {
        get; protected set;
    }

    /// <summary>
    /// Vertical grid-coordinate within the world
    /// </summary>
    public int GridY
    {
        get; protected set;
    }

    /// <summary>
    /// Grid-Layer of the tile.
    /// Terrain = 0, Doodads = 1, Road = 2, Special = 3
    /// </summary>
    public int Layer
    {
        get
        {
            // StreetTile is checked before DoodadTile and SpecialTile. If a type derives from more
            // than one of these, the first match decides its layer. Anything else is treated as
            // terrain (0).
            if (this is StreetTile)
            {
                return (int)Level.ELayer.STREET;
            }
            else if (this is DoodadTile)
            {
                return (int)Level.ELayer.DOODAD;
            }
            else if (this is SpecialTile)
            {
                return (int)Level.ELayer.SPECIAL;
            }

            return (int)Level.ELayer.TERRAIN;
        }
    }

    public int CollisionWidth
    {
        get
        {
            return _collisionWidth;
        }
    }

    public int CollisionHeight
    {
        get
        {
            return _collisionHeight;
        }
    }

    public PhysicsMaterial Material
    {
        get
        {
            return m_material;
        }
    }

    /// <summary>
    /// Texture-data for the color of the tile
    /// </summary>
    public byte[] Graphics
    {
        get
        {
            // Throws KeyNotFoundException if no texture was found for this path, because nothing
            // was cached. CleanupTextures sets the dictionary to null, after which this throws
            // NullReferenceException.
            return m_dictGraphics[m_strTexturePath][0];
        }
    }

    /// <summary>
    /// Texture-data for collision of the tile
    /// </summary>
    public BitArray Collision
    {
        get
        {
            return m_baCollision;
        }
    }

    /// <summary>
    /// Particles this tile spawned at runtime, if any. If so, they will be destroyed by calling Delete() on a tile.
    /// </summary>
    public ParticleSystem Particles
    {
        get; protected set;
    }



    #endregion

    #region setting getter

    /// <summary>
    /// Returns a certain setting of type T that was provided by the editor.
    /// </summary>
    /// <typeparam name="T">The expected type</typeparam>
    /// <param name="setting">The requested setting</param>
    /// <returns>The raw type or the default value if the setting doesnt exist</returns>
    public T GetSetting<T>(EEditorSettings setting)
    {
        if (m_dictSettings.ContainsKey(setting))
        {
            // Throws InvalidCastException if the stored value is not a T. It does not convert
            // between types.
            return (T)m_dictSettings[setting];
        }

        return default(T);
    }

    /// <summary>
    /// Returns a certain setting of any type.
    /// </summary>
    /// <param name="setting">The requested setting</param>
    /// <returns>The raw type or null if the setting doesnt exist</returns>
    public object GetSetting(EEditorSettings setting)
    {
        if (m_dictSettings.ContainsKey(setting))
        {
            return m_dictSettings[setting];
        }

        return null;
    }

    /// <summary>
    /// Sets the given setting with a new value.
    /// </summary>
    /// <param name="setting">Which setting to change</param>
    /// <param name="obj">The new value. Ignores null values.</param>
    public void SetSetting(EEditorSettings setting, object obj)
    {
        // Null is ignored, so a setting can't be cleared through this method. The earlier value
        // stays.
        if (obj == null)
        {
            return;
        }

        m_dictSettings[setting] = obj;
    }

    /// <summary>
    /// Returns the dictionary containing all applicable level settings.
    /// </summary>
    public Dictionary<EEditorSettings, object> DictSettings
    {
        get
        {
            return m_dictSettings;
        }
    }

    #endregion

    #region setup

    /// <summary>
    /// Provides grid-coordinates within the level.
    /// </summary>
    /// <param name="gridX"></param>
    /// <param name="gridY"></param>
    public virtual void Setup(int gridX, int gridY)
    {
        GridX = gridX;
        GridY = gridY;
    }

    /// <summary>
    /// Called when cleaning up or choosing a new level
    /// </summary>
    public virtual void Destroy()
    {
        // Clears the static deleted-tile list that all tiles share, not just entries for this
        // tile.
        m_strTexturePath = string.Empty;
        m_baCollision = null;

        #region tile teleport-deleted

        if(m_tiIngameDeleted != null)
        {
            m_tiIngameDeleted.Clear();
        }

        #endregion
    }

    /// <summary>
    /// Called when overwriting/deleting tiles in the editor. Use this for destroying gameobjects, otherwise you might get memory leaks!
    /// </summary>
    public virtual void Delete()
    {
        if (Particles != null)
        {
            // DestroyImmediate takes effect at once, so Particles is left pointing at a destroyed
            // object. Unity's overloaded null check then treats it as null.
            GameObject.DestroyImmediate(Particles.gameObject);
        }
    }

    #endregion

    #region ingame-deleted
    private static List<Tile> m_tiIngameDeleted;

    /// <summary>
    /// Marks this tile as deleted ingame (teleport-marker).
    /// It is put back into the level by ResetDeletedTiles.
    /// </summary>
    /// <param name="ti"></param>
    public static void AddIngameDeletedTile(Tile ti)
    {
        if (m_tiIngameDeleted == null)
        {
            m_tiIngameDeleted = new List<Tile>();
        }

        // Duplicates are ignored, so a tile is restored at most once per reset.
        if (!m_tiIngameDeleted.Contains(ti))
        {
            m_tiIngameDeleted.Add(ti);
        }
    }

    public static void RemoveIngameDeletedTile(Tile ti)
    {
        if(m_tiIngameDeleted != null)
        {
            if (m_tiIngameDeleted.Contains(ti))
            {
                m_tiIngameDeleted.Remove(ti);
            }
        }
    }

    public static void ResetDeletedTiles()
    {
        if (m_tiIngameDeleted != null)
        {
            // These layers must match the Layer property. The type order differs here from Layer,
            // so if a type matches more than one check, the two can give different layers. Types
            // that match none of the checks are dropped without being restored.
            m_tiIngameDeleted.ForEach(delegate (Tile ti)
            {
                if (ti is TerrainTile)
                {
                    Level.Instance.SetTile((int)Level.ELayer.TERRAIN, ti.GridX, ti.GridY, ti, true);
                }
                else if (ti is DoodadTile)
                {
                    Level.Instance.SetTile((int)Level.ELayer.DOODAD, ti.GridX, ti.GridY, ti, true);
                }
                else if (ti is StreetTile)
                {
                    Level.Instance.SetTile((int)Level.ELayer.STREET, ti.GridX, ti.GridY, ti, true);
                }
                else if (ti is SpecialTile)
                {
                    Level.Instance.SetTile((int)Level.ELayer.SPECIAL, ti.GridX, ti.GridY, ti, true);
                }
            });

            // Clears the list only after every tile has been put back. SetTile must not add to or
            // remove from this list during the ForEach, or List.ForEach throws
            // InvalidOperationException.
            m_tiIngameDeleted.Clear();
        }
    }
    #endregion
    #region textures

    /// <summary>
    /// m_dictDropShadows is not cleared here. A path loaded again after cleanup overwrites its
    /// shadow only when m_bShadow is true.
    /// </summary>
    public static void CleanupTextures()
    {
        if(m_dictCollision != null)
        m_dictCollision.Clear();
        if(m_dictGraphics != null)
        m_dictGraphics.Clear();

        m_dictGraphics = null;
        m_dictCollision = null;
    }

    protected void loadTextures()
    {
        // init cache if this is run for the first time
        if (m_dictGraphics == null)
        {
            m_dictGraphics = new Dictionary<string, byte[][]>();
        }

        if (m_dictDropShadows == null)
        {
            m_dictDropShadows = new Dictionary<string, byte[]>();
        }

        if (m_dictCollision == null)
        {
            m_dictCollision = new Dictionary<string, BitArray>();
        }

        #region graphics and shadews

        // only load texture if it wasnt loaded before
        if (!m_dictGraphics.ContainsKey(m_strTexturePath))
        {
            UnityEngine.Object resource = Resources.Load(m_strTexturePath);
            Dictionary<int, byte[]> bytes = new Dictionary<int, byte[]>();

            if (resource != null)
            {
                Texture2D texture = resource as Texture2D;
                // Only the alpha channel is kept. Colour comes later from the tile colour passed
                // to drawTile.
                m_bScaled = (texture.width != Config.LEVEL_TILE_SIZE && texture.height != Config.LEVEL_TILE_SIZE);

                // save graphics as one-dimensional byte array
                bytes[0] = texture.GetPixels().Select(col => ((Color32)col).a).ToArray();

                if (m_bShadow)
                {
                    // create a drop-shadow for this texture
                    m_dictDropShadows[m_strTexturePath] = Tools.BlurAlphaLinear(bytes[0], texture.width, m_iBlurWidth, m_fBlurStrength);
                }

                // The texture is unloaded right after its pixels are copied. From then on only the
                // cached byte arrays are used.
                Resources.UnloadAsset(texture);
                texture = null;
            }

            // This second texture is optional. If it exists without a main texture, slot 0 stays
            // null and drawing throws.
            resource = Resources.Load(m_strTexturePath + "_");
            if (resource != null)
            {
                Texture2D texture = resource as Texture2D;
                m_bScaled = (texture.width != Config.LEVEL_TILE_SIZE && texture.height != Config.LEVEL_TILE_SIZE);

                // save graphics as one-dimensional byte array
                bytes[1] = texture.GetPixels().Select(col => ((Color32)col).a).ToArray();
                Resources.UnloadAsset(texture);
                texture = null;
            }

            if (bytes.Count > 0)
            {
                // The array is sized by how many textures were found, not by the highest key. If
                // only "_" was found, the size is 1 and writing key 1 throws
                // IndexOutOfRangeException.
                m_dictGraphics[m_strTexturePath] = new byte[bytes.Keys.ToArray().Length][];

                foreach (int key in bytes.Keys)
                {
                    m_dictGraphics[m_strTexturePath][key] = bytes[key];
                }
            }

        #endregion
            #region collision

            // get collision
            resource = Resources.Load(m_strCollisionPath);
            
            if (resource != null)
            {
                Texture2D texture = resource as Texture2D;
                m_bScaled = (texture.width != Config.LEVEL_TILE_SIZE && texture.height != Config.LEVEL_TILE_SIZE);
                m_dictCollision[m_strTexturePath] = TextureToCollisionMask(texture);

                _collisionWidth = texture.width;
                _collisionHeight = texture.height;

                Resources.UnloadAsset(texture);
                texture = null;
            }
            #endregion
        }

        // Leaves m_baCollision null when the path has no collision texture.
        m_dictCollision.TryGetValue(m_strTexturePath, out m_baCollision);
    }

    /// <summary>
    /// Creates a one-dimensional bit-mask for collision
    /// </summary>
    /// <param name="tex"></param>
    /// <returns></returns>
    private BitArray TextureToCollisionMask(Texture2D tex)
    {
        // get green&alpha channel as collision mask
        return new BitArray(tex.GetPixels().Select(px => px.g > 0 && px.a > 0).ToArray());
    }

    #endregion


    #region draw methods

    /// <summary>
    /// Draw tile on the tile colors array
    /// </summary>
    public virtual bool DrawTile(int gridX, int gridY, ref Color32[] tileColors)
    {
        // The base version draws nothing and always reports success.
        return true; // return false if tileColor could not be set
    }

    /// <summary>
    /// This overload only checks the editor-only flag and draws nothing.
    /// </summary>
    protected void drawTile(Color32[] tileColors)
    {
        if (EditorOnly)
        {
            // don't render editor-only tiles while not in the editor
            if (Application.loadedLevelName == "InGame")
            {
                return;
            }
        }
    }

    protected void drawTile(Color32[] tileColors, Color32 color)
    {
        if (EditorOnly)
        {
            // don't render editor-only tiles while not in the editor
            if (Application.loadedLevelName == "InGame")
            {
                return;
            }
        }
        int i, j;
        Color32 currentColor = Color.black;
        Color32 destColor;
        Color32 shadow = Color.black;
        // Fixed 64x64 tile. Index k = 64*y + x, for example x=3, y=2 gives 131. The cached texture
        // and tileColors must each hold at least 4096 entries.
        for (i = 0; i < Config.LEVEL_TILE_SIZE; i++)
        {
            for (j = 0; j < Config.LEVEL_TILE_SIZE; j++)
            {
                int k = Config.LEVEL_TILE_SIZE * j + i;
                currentColor = color;
                destColor = tileColors[k];
                var a = m_dictGraphics[m_strTexturePath][0][k];


                if (m_bShadow)
                {
                    shadow.a = m_dictDropShadows[m_strTexturePath][k];
                }
                else
                {
                    shadow.a = 0;
                }


                // set the new destination-alpha and new color-values
                currentColor.a = alphaMixer(currentColor.a, a);
                tileColors[k] = colorMixer(destColor, currentColor, shadow, a);
            }
        }
    }

    protected void drawTile(Color32[] tileColors, Color32 color, Color32 colorII)
    {
        if (EditorOnly)
        {
            // don't render editor-only tiles while not in the editor
            if (Application.loadedLevelName == "InGame")
            {
                return;
            }
        }
        int i, j;
        Color32 currentColor = Color.black;
        Color32 destColor;
        Color32 shadow = Color.black;
        for (i = 0; i < Config.LEVEL_TILE_SIZE; i++)
        {
            for (j = 0; j < Config.LEVEL_TILE_SIZE; j++)
            {
                int k = Config.LEVEL_TILE_SIZE * j + i;
                destColor = tileColors[k];
                var a = m_dictGraphics[m_strTexturePath][0][k];

                if (m_dictGraphics[m_strTexturePath].Length > 1)
                {
                    // The element is read before its null check runs, so a null slot 1 throws
                    // before the check is reached. When present, blend = 0 gives color and 255 gives
                    // colorII.
                    var blend = m_dictGraphics[m_strTexturePath][1][k];
                    if (m_dictGraphics[m_strTexturePath][1] != null)
                        currentColor = Color32.Lerp(color, colorII, blend / 255f);
                    else
                        currentColor = color;

                }
                else
                {
                    currentColor = color;
                }


                if (m_bShadow)
                {
                    shadow.a = m_dictDropShadows[m_strTexturePath][k];
                }
                else
                {
                    shadow.a = 0;
                }


                // set the new destination-alpha and new color-values
                currentColor.a = alphaMixer(currentColor.a, a);
                tileColors[k] = colorMixer(destColor, currentColor, shadow, a);
            }
        }
    }

    protected void drawTile(Color32[] tileColors, Color32 color, Color32 colorII, ERotation rotation)
    {
        if (EditorOnly)
        {
            // don't render editor-only tiles while not in the editor
            if (Application.loadedLevelName == "InGame")
            {
                return;
            }
        }
        int i, j;
        Color32 currentColor = Color.black;
        Color32 destColor;
        Color32 shadow = Color.black;
        for (i = 0; i < Config.LEVEL_TILE_SIZE; i++)
        {
            for (j = 0; j < Config.LEVEL_TILE_SIZE; j++)
            {
                // The source pixel is taken from rotated coordinates, while the destination keeps
                // the unrotated index. This rotates the tile as it is drawn.
                Vector2 source = getRotation(i, j, Config.LEVEL_TILE_SIZE, Config.LEVEL_TILE_SIZE, rotation);
                destColor = tileColors[Config.LEVEL_TILE_SIZE * j + i];
                var a = m_dictGraphics[m_strTexturePath][0][Config.LEVEL_TILE_SIZE * (int)source.y + (int)source.x];

                if (m_dictGraphics[m_strTexturePath].Length > 1)
                {
                    var blend = m_dictGraphics[m_strTexturePath][1][Config.LEVEL_TILE_SIZE * (int)source.y + (int)source.x];
                    if (m_dictGraphics[m_strTexturePath][1] != null)
                        currentColor = Color32.Lerp(color, colorII, blend / 255f);
                    else
                        currentColor = color;

                }
                else
                {
                    currentColor = color;
                }


                if (m_bShadow)
                {
                    shadow.a = m_dictDropShadows[m_strTexturePath][Config.LEVEL_TILE_SIZE * (int)source.y + (int)source.x];
                }
                else
                {
                    shadow.a = 0;
                }


                // set the new destination-alpha and new color-values
                currentColor.a = alphaMixer(currentColor.a, a);
                tileColors[Config.LEVEL_TILE_SIZE * j + i] = colorMixer(destColor, currentColor, shadow, a);
            }
        }
    }

    protected void drawTile(Color32[] tileColors, Color32 color, ERotation rotation)
    {
        if (EditorOnly)
        {
            // don't render editor-only tiles while not in the editor
            if (Application.loadedLevelName == "InGame")
            {
                return;
            }
        }
        int i, j;
        Color32 currentColor = Color.black;
        Color32 destColor;
        Color32 shadow = Color.black;
        for (i = 0; i < Config.LEVEL_TILE_SIZE; i++)
        {
            for (j = 0; j < Config.LEVEL_TILE_SIZE; j++)
            {
                Vector2 source = getRotation(i, j, Config.LEVEL_TILE_SIZE, Config.LEVEL_TILE_SIZE, rotation);
                currentColor = color;
                destColor = tileColors[Config.LEVEL_TILE_SIZE * j + i];


                var a = m_dictGraphics[m_strTexturePath][0][Config.LEVEL_TILE_SIZE * (int)source.y + (int)source.x];


                if (m_bShadow)
                {
                    shadow.a = m_dictDropShadows[m_strTexturePath][Config.LEVEL_TILE_SIZE * (int)source.y + (int)source.x];
                }
                else
                {
                    shadow.a = 0;
                }


                // set the new destination-alpha and new color-values
                currentColor.a = alphaMixer(currentColor.a, a);
                tileColors[Config.LEVEL_TILE_SIZE * j + i] = colorMixer(destColor, currentColor, shadow, a);
            }
        }
    }

    /// <summary>
    /// Multiplies the two alphas. For example 255 * 128 / 255 = 128, and 128 * 128 / 255 gives
    /// about 64, truncated.
    /// </summary>
    private byte alphaMixer(byte a1, byte a2)
    {
        float alpha = a1 / 255f;
        float alpha2 = a2 / 255f;

        // we need to scale the alpha-value with the alpha-value of the destination pixel
        return (byte)(alpha * alpha2 * 255f);
    }

    /// <summary>
    /// A standard "over" blend that always returns an opaque pixel. The destination alpha is
    /// discarded.
    /// </summary>
    private Color32 colorMixer(Color32 c1, Color32 c2)
    {
        float alpha = c2.a / (float)byte.MaxValue;
        float inverseAlpha = 1f - alpha;

        byte r = (byte)(c1.r * (inverseAlpha) + c2.r * alpha);
        byte g = (byte)(c1.g * (inverseAlpha) + c2.g * alpha);
        byte b = (byte)(c1.b * (inverseAlpha) + c2.b * alpha);

        return new Color32(r, g, b, byte.MaxValue);
    }
    private Color32 colorMixerWithAlpha(Color32 c1, Color32 c2)
    {
        float alpha = c2.a / (float)byte.MaxValue;
        float inverseAlpha = 1f - alpha;

        byte r = (byte)(c1.r * (inverseAlpha) + c2.r * alpha);
        byte g = (byte)(c1.g * (inverseAlpha) + c2.g * alpha);
        byte b = (byte)(c1.b * (inverseAlpha) + c2.b * alpha);
        byte a = (byte)(c1.a * (inverseAlpha) + c2.a * alpha);


        return new Color32(r, g, b, a);
    }

    private Color32 colorAdditive(Color32 c1, Color32 c2)
    {
        // When both alphas are 0, alphaSum is 0 and the weights become NaN. Casting NaN to byte gives no
        // defined value.
        float alphaSum = c1.a + c2.a;
        var weight2 = c2.a / alphaSum;
        var weight1 = c1.a / alphaSum;

        byte r = (byte)(c1.r * (weight1) + c2.r * (weight2));
        byte g = (byte)(c1.g * (weight1) + c2.g * (weight2));
        byte b = (byte)(c1.b * (weight1) + c2.b * (weight2));
        byte a = (byte)(c1.a * (weight1) + c2.a * (weight2));

        return new Color32(r, g, b, a);
    }

    private Color32 colorMixer(Color32 c1, Color32 c2, Color32 shadow, byte tileAlpha)
    {
        if (!m_bShadow)
        {
            return colorMixer(c1, c2);
        }
        else
        {
            // hopefully this will erase some cutout-tile shadows
            if (tileAlpha > 254)
            {
                shadow.a = (byte)Mathf.Clamp(shadow.a - c2.a, byte.MinValue, byte.MaxValue);
            }

            // For example shadow alpha 60 * 2 = 120, while 150 * 2 is capped at 191.
            shadow.a = (byte)System.Math.Min(shadow.a * m_fBlurAmplifier, 255 * 0.75f);
            // The shadow is drawn first and the tile on top, so the tile always covers its own
            // shadow.
            return colorMixer(colorMixer(c1, shadow), c2);
        }
    }


    #endregion

    #region helper

    /// <summary>
    /// Maps destination (x,y) to source coordinates. RIGHT is the identity and LEFT is a 180° turn.
    /// For w=h=64 with TOP, (0,0) maps to (0,63).
    /// </summary>
    public static Vector2 getRotation(int x, int y, int w, int h, ERotation rot)
    {
        Vector2 finalcoords = new Vector2(x, y);

        // change drawing coordinates
        switch (rot)
        {
            case ERotation.LEFT:
                finalcoords.x = w - x - 1;
                finalcoords.y = h - y - 1;
                break;

            case ERotation.TOP:
                finalcoords.x = y;
                finalcoords.y = w - x - 1;
                break;

            case ERotation.RIGHT:
                break;

            case ERotation.BOTTOM:
                finalcoords.x = h - y - 1;
                finalcoords.y = x;
                break;
        }

        return finalcoords;
    }



    #endregion

    #region settings/compare
    /// <summary>
    /// Checks if the class and parameters are the same
    /// </summary>
    /// <param name="tile"></param>
    /// <returns></returns>
    public bool IsSameType(Tile tile)
    {
        bool same = false;
        if (tile == null)
        {
            return false;
        }

        if (this.GetType() == tile.GetType())
        {
            // Every stored setting must match. An empty settings dictionary makes All return true,
            // so two settingless tiles of the same class count as the same. Any key not handled
            // below makes the tiles different.
            same = m_dictSettings.ToList().All(setting =>
            {
                // special settings key cases need to be prepared
                if (setting.Key.Equals(default(EEditorSettings)))
                {
                    // The default enum value is compared as a colour, the same way as COLOR_01.
                    // This cast throws if that setting holds something else.
                    return tile.GetSetting<Color>(setting.Key) == (Color)setting.Value;
                }
                else if (setting.Key.Equals(EEditorSettings.COLOR_01))
                {
                    return tile.GetSetting<Color>(setting.Key) == (Color)setting.Value;
                }

                if (setting.Key.Equals(EEditorSettings.INT_FIELD))
                {
                    // INT_FIELD is ignored when comparing.
                    return true;
                }
                else if (setting.Key.Equals(EEditorSettings.ROTATION))
                {
                    // Both sides are compared as bytes. The stored value must be boxed as a byte,
                    // because unboxing a boxed enum to byte throws InvalidCastException.
                    return (byte)tile.GetSetting<ERotation>(setting.Key) == (byte)setting.Value;
                }

                return false;
            });
        }

        return same;
    }

    #endregion
    #region State logic

    /// <summary>
    /// called when the car triggers this tile
    /// </summary>
    public virtual void OnTrigger()
    {
        Triggered.Invoke(this);
    }

    /// <summary>
    /// called when a collision with this tile starts
    /// </summary>
    /// <param name="cc"></param>
    public virtual void OnCollisionEnter(CollisionController cc)
    {
        Triggered.Invoke(this);
    }

    /// <summary>
    /// called while a collision with this tile lasts
    /// </summary>
    /// <param name="cc"></param>
    public virtual void OnCollisionStay(CollisionController cc)
    {

    }

    /// <summary>
    /// called when a collision with this tile ends
    /// </summary>
    public virtual void OnCollisionExit()
    {

    }

    public virtual void OnBreak()
    {

    }

    public virtual void OnTick()
    {

    }

    #endregion

    #region util

    /// <summary>
    /// Does nothing while a tracked effect still exists. There is only one tracked system per tile,
    /// and Delete destroys it.
    /// </summary>
    protected void spawnParticleEffect(GameObject prefab, float zPos = -5)
    {
        if (Particles != null)
        {
            return;
        }

        var gridpos = (Vector3)Level.Instance.GetPositionByGridPoint(this.GridX, GridY);

        // Moves the effect from the grid point toward the tile centre, 40.96 units on each axis.
        gridpos.x += 40.96f;
        gridpos.y += 40.96f;
        gridpos.z = zPos;
        
        // Rotated 180° about Y. Throws if the prefab has no ParticleSystem.
        Particles = (UnityEngine.Object.Instantiate(prefab, gridpos, Quaternion.Euler(new Vector3(0f, 180f, 0f))) as GameObject).GetComponent<ParticleSystem>();
        Particles.gameObject.layer = LayerMask.NameToLayer("FX");
    }

    protected void spawnParticleEffect(GameObject prefab, Color startColor, float zPos = -5)
    {
        if (Particles != null)
        {
            return;
        }

        var gridpos = (Vector3)Level.Instance.GetPositionByGridPoint(this.GridX, GridY);

        gridpos.x += 40.96f;
        gridpos.y += 40.96f;
        gridpos.z = zPos;

        Particles = (UnityEngine.Object.Instantiate(prefab, gridpos, Quaternion.Euler(new Vector3(0f, 180f, 0f))) as GameObject).GetComponent<ParticleSystem>();
        Particles.startColor = startColor;
        Particles.gameObject.layer = LayerMask.NameToLayer("FX");
    }

    protected void spawnParticleEffectSelfDestroy(GameObject prefab, Vector3 pos)
    {

        ParticleSystem particleMainInstance = (UnityEngine.Object.Instantiate(prefab, pos, Quaternion.Euler(new Vector3(0f, 180f, 0f))) as GameObject).GetComponent<ParticleSystem>();
        particleMainInstance.gameObject.layer = LayerMask.NameToLayer("FX");
        particleMainInstance.Play();
        // Destroyed one second after startLifetime ends, so the last particles can fade out. These
        // instances are not tracked in Particles, so Delete never removes them.
        UnityEngine.Object.Destroy(particleMainInstance.gameObject, particleMainInstance.startLifetime + 1);
    }

    protected void spawnParticleEffectSelfDestroy(GameObject prefab, Color startColor = default(Color), float zPos = -5)
    {
        ParticleSystem particleMainInstance;
        var gridpos = (Vector3)Level.Instance.GetPositionByGridPoint(this.GridX, GridY);

        gridpos.x += 40.96f;
        gridpos.y += 40.96f;
        gridpos.z = zPos;

        particleMainInstance = (UnityEngine.Object.Instantiate(prefab, gridpos, Quaternion.Euler(new Vector3(0f, 180f, 0f))) as GameObject).GetComponent<ParticleSystem>();
        particleMainInstance.gameObject.layer = LayerMask.NameToLayer("FX");

        // Passing default(Color), which is transparent black, keeps the prefab's own start colour.
        if (startColor != default(Color))
        {
            particleMainInstance.startColor = startColor;
        }

        particleMainInstance.Play();
        UnityEngine.Object.Destroy(particleMainInstance.gameObject, particleMainInstance.startLifetime + 1);
    }

    protected void spawnParticleEffectSelfDestroy(GameObject prefab, Color startColor, Color startColor2 = default(Color), float zPos = -5)
    {
        ParticleSystem particleMainInstance;
        var gridpos = (Vector3)Level.Instance.GetPositionByGridPoint(this.GridX, GridY);

        gridpos.x += 40.96f;
        gridpos.y += 40.96f;
        gridpos.z = zPos;

        particleMainInstance = (UnityEngine.Object.Instantiate(prefab, gridpos, Quaternion.Euler(new Vector3(0f, 180f, 0f))) as GameObject).GetComponent<ParticleSystem>();
        particleMainInstance.gameObject.layer = LayerMask.NameToLayer("FX");

        if (startColor != default(Color))
        {
            // With two colours, the start colour is a random point between them.
            if (startColor2 != default(Color))
            {
                particleMainInstance.startColor = Color.Lerp(startColor, startColor2, UnityEngine.Random.Range(0f, 1f));
            }
            else
            {
                particleMainInstance.startColor = startColor;
            }
        }


        particleMainInstance.Play();
        GameObject.Destroy(particleMainInstance.gameObject, particleMainInstance.startLifetime + 1);
    }




    public override string ToString()
    {
        return string.Format("{0} ({1},{2} : {3}, {4}, {5}", this.GetType(), GridX, GridY, Graphics != null ? "[x] graphics" : "[ ] graphics", Collision != null ? "[x] collision" : "[ ] collision", Particles != null ? "[x] particles" : "[ ] particles");
    }

    #endregion
}
