/*
 * A volcano doodad that can erupt on a tick or on a collision. Each tick, CheckBreakout rolls a
 * chance seeded from the lap timer. On a hit it picks up to six target cells near the volcano
 * using the tile's stored seed, marks their tiles as deleted in game, and launches a fireball that
 * carries them. After erupting it waits 12 seconds of fixed steps before it can erupt again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileVolcano : DoodadTile {
    
    /// <summary>
    /// The roll is compared against Random.Range(0, 9999), which yields 0 to 9998, so each tick has
    /// 50 chances in 9999.
    /// </summary>
    private const int			CHANCE_TO_BREAK								= 50;
    private const int			MAX_TILES_TO_BREAK							= 6;

    private const float			TIME_FOR_RESPAWN							= 10; // seconds

    private const int			MAX_RADIUS									= 3;
    private const float			MAX_SHAKE_DISTANCE_SQR						= 250 * 250;

	private const string        TILE_PATH			                        = "DD_Volcano";
	
	private float			m_fTimeWaited;
	private bool			m_bBroken;
    private List<Tile>		m_liTiles;

    private static GameObject 	m_goParticlePrefab;
    private static GameObject 	m_goProjectilePrefab;

	public DDTileVolcano(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) {
        m_material.Material     = PhysicsMaterial.MaterialType.BOUNCY;
        m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
        
        // The seed is stored only when the settings lack one, using Environment.TickCount.
        if (!m_dictSettings.ContainsKey(EEditorSettings.VALUE_SEED))
            m_dictSettings.Add(EEditorSettings.VALUE_SEED, Environment.TickCount);
    }

    public override bool DrawTile(int gridX, int gridY, ref Color32[] layerChunkTx)
    {
        // The fire FX and fireball prefabs are loaded lazily on the first accepted draw.
        bool drawn = base.DrawTile(gridX, gridY, ref layerChunkTx);

        if (drawn)
        {
            if (m_goParticlePrefab == null)
            {
                m_goParticlePrefab = Resources.Load("FX/DDVolcanoFX") as GameObject;
            }

            if (m_goProjectilePrefab == null)
            {
                m_goProjectilePrefab = Resources.Load("FX/DDVolcanoObject") as GameObject;
            }

            spawnParticleEffect(m_goParticlePrefab, -5f);
        }

        return drawn;
    }

    public override void OnTick()
    {
        CheckBreakout();
    }

    private void CheckBreakout(bool forceBrake = false)
    {
        // Breakouts only happen while a seed setting exists, which the constructor ensures.
        if (m_dictSettings.ContainsKey(EEditorSettings.VALUE_SEED))
        {
            if (!m_bBroken)
            {
                // Seeding from the lap timer ticks ties the roll to the race time.
                UnityEngine.Random.seed =  int.MaxValue - ModeSPLaps.InstanceSPLaps.TimeTicks; 
                int chance = UnityEngine.Random.Range(0, 9999);

                if (chance < CHANCE_TO_BREAK || forceBrake)
                {
                    m_fTimeWaited           = 0;
                    m_bBroken               = true;

                    // Reseeding from the stored setting bases the choice of targets on this
                    // volcano's seed.
                    UnityEngine.Random.seed = (int)m_dictSettings[EEditorSettings.VALUE_SEED];

                    m_liTiles               = new List<Tile>();

                    for (int i = 0; i < MAX_TILES_TO_BREAK; i++)
                    {
                        m_liTiles.Clear();

                        // Here Mathf.RoundToInt(100 * Mathf.PI) is 314, so for i = 2 the seed
                        // moves up by 942 before px is drawn and down by 942 before py.
                        UnityEngine.Random.seed += i * Mathf.RoundToInt(100 * Mathf.PI) + Mathf.RoundToInt(100 * Mathf.PI);

                        // Integer Range excludes its maximum, so offsets run from -3 to 2.
                        int px = GridX + UnityEngine.Random.Range(-MAX_RADIUS, MAX_RADIUS);

                        UnityEngine.Random.seed -= i * Mathf.RoundToInt(100 * Mathf.PI) + Mathf.RoundToInt(100 * Mathf.PI);

                        int py = GridY + UnityEngine.Random.Range(-MAX_RADIUS, MAX_RADIUS);
                        // A target in the volcano's own row is moved one row down the grid.
                        int pyY = GridY == py ? GridY + 1 : py;

                        for (int j = 1; j < 3; j++)
                        {
                            // The street layer is skipped when the special layer holds a tile at the target.
                            if (j == (int)Level.ELayer.STREET && Level.Instance.GetTile((int)Level.ELayer.SPECIAL, px, pyY) != null)
                                continue;

                            Tile tile = Level.Instance.GetTile(j, px, pyY);

							// Other volcanoes are never taken as targets.
							if (tile != null && !(tile is DDTileVolcano))
							{
								m_liTiles.Add(tile);
								Tile.AddIngameDeletedTile(tile);
							}
                        }

                        // Only iterations that found tiles launch a fireball from the volcano
                        // centre at z -10.
                        if (m_liTiles.Count > 0)
                        {
                            Vector3 pJumpStart = Level.Instance.GetCenterPositionByGridPoint(GridX, GridY);
                            pJumpStart.z = -10;

                            GameObject goParticleVolcano = UnityEngine.Object.Instantiate(m_goProjectilePrefab, pJumpStart, Quaternion.identity) as GameObject;

                            FXVolcanoFireball fb = goParticleVolcano.GetComponent<FXVolcanoFireball>();
                            fb.Setup(this, m_liTiles, TIME_FOR_RESPAWN, i);
                        }
                    }
                }

                // After an eruption attempt, the global random state is reseeded from the timer
                // again.
                UnityEngine.Random.seed =  int.MaxValue - ModeSPLaps.InstanceSPLaps.TimeTicks; 
            }
            else
            {
                m_fTimeWaited       += Time.fixedDeltaTime;

                // The wait is 10 + 2 seconds, measured in fixedDeltaTime steps.
                if (m_fTimeWaited >= TIME_FOR_RESPAWN + 2)
                {
                    m_bBroken       = false;
                    m_fTimeWaited   = 0;
                }
            }
        }
    }

    public override void OnCollisionEnter(CollisionController cc)
    {
        base.OnCollisionEnter(cc);

        // The forced breakout still passes the broken check, so a collision with a broken volcano
        // only adds one more step to its wait.
        CheckBreakout(true);
    }
}
