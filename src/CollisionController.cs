/*
 * Detects which level tiles the car overlaps on each call to CheckCollisions, and turns that into
 * tile enter, stay and exit callbacks, pushes and bounces, removal of breakable tiles, ground
 * effects and falls into the void. Setup must run first: it builds the car's mask and bounds, and
 * CheckCollisions returns at once until it has. GetBoundingCollisions samples tiles at the four
 * corners of the car's world bounds on each enabled layer. CheckTileCollisions compares them with
 * the previous call's list and bakes material tiles into a CollisionPizza for normals. checkGround
 * then reads the terrain under the car's centre, and magnets get their distance to the car.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One tile that collided in a check. PosX/PosY is the scan position reported by IsColliding for
/// that tile, or the value scanPos held at that moment (-1 by default) for tiles without a mask.
/// </summary>
public class CollisionPoint
{
	public Tile CollisionTile;
	public int PosX;
	public int PosY;
}

public partial class CollisionController : MonoBehaviour {
	/// <summary>
	/// Samples per side at most when a tile's mask is tested against the car's (IsColliding).
	/// </summary>
	const int COLLISION_RESOLUTION = 32;
	
	/// <summary>
	/// Half-width of the square window that CollisionPizza scans around a collision point; 4 gives
	/// a 9x9 window of 81 cells.
	/// </summary>
	const int SURFACE_SCAN_WIDTH = 4;
	
	/// <summary>
	/// Raised with Config.PENALTY_VOID each time checkGround finds no terrain under a moving car;
	/// the empty lambda lets it be invoked without a null check.
	/// </summary>
	public static System.Action<float> EnteredVoid = f => {};
	
	protected Transform m_trCar;
	
	protected Vector2 m_lastPos;
	
	/// <summary>
	/// Tiles that collided in the previous check. CheckTileCollisions removes the ones that still
	/// collide, so whatever is left gets OnCollisionExit.
	/// </summary>
	protected List<CollisionPoint> m_liLastCollisions;
	
	/// <summary>
	/// Rebuilt on every CheckTileCollisions call, so normals only see the tiles baked during that
	/// call.
	/// </summary>
	protected CollisionPizza m_curPizza;
	protected RealCarMovementController.CarSettings m_carSettings;
	protected RealCarMovementController.EMovementState m_carState;
	protected CarFXController.EFXType m_carFXType;
	protected Color m_carFXColor;
	protected BuffGround m_buffGround;
	
	protected CollisionDisabledFlags collisionFlags = CollisionDisabledFlags.NONE;
	public CollisionDisabledFlags CollisionFlags
	{
			get { return collisionFlags; }
			set { collisionFlags = value; }
	}
	
	protected Tile m_curTile = null;

	
	/// <summary>
	/// Car mask from the collision texture, one bit per pixel, indexed as y * width + x.
	/// </summary>
	protected BitArray m_baCarCollision;
	[SerializeField]
	protected Renderer m_carCollision;
	[SerializeField]
	protected MeshFilter m_carCollisionMesh;
	protected Transform m_trCarCollision;
	protected Rect m_carBounds;
	
	protected int m_iCarCollisionWidth;
	protected int m_iCarCollisionHeight;
	
	protected Vector2 m_v2CarOffset;
	protected bool m_bSetupComplete = false;



	void Awake()
	{
		CollisionFlags = CollisionDisabledFlags.NONE;
	}

	// Use this for initialization
	void Start ()
	{
		m_trCar = transform;
		m_liLastCollisions = new List<CollisionPoint>();
	}
	
	void OnDestroy()
	{
		EnteredVoid = f => {};
	}

	/// <summary>
	/// Runs its body only once; CheckCollisions does nothing until it has. It requires a BuffGround
	/// component and a main texture that GetPixels can read.
	/// </summary>
	public void Setup()
	{
		// setup collision mask for car
		if(m_bSetupComplete == false)
		{
			m_buffGround = GetComponent<BuffGround>();
			m_buffGround.ActivateBuff();

			Bounds localBounds = m_carCollisionMesh.mesh.bounds;
			// Mesh extents are doubled to give the full size on the mesh's X and Z axes. The rect
			// starts at 0,0, which GetUV relies on to turn a point into 0..1 coordinates.
			m_carBounds = new Rect(0, 0, localBounds.extents.x * 2, localBounds.extents.z * 2);
			
			Texture2D tex = ((Texture2D)m_carCollision.material.mainTexture);
			m_iCarCollisionWidth = tex.width;
			m_iCarCollisionHeight = tex.height;
			
			m_baCarCollision = TextureToCollisionMask(tex);
			
			m_v2CarOffset = new Vector2(localBounds.extents.x, localBounds.extents.z);
			
			m_trCarCollision = m_carCollision.transform;
			
			m_bSetupComplete = true;
		}
	}
	
	BitArray TextureToCollisionMask(Texture2D tex)
	{
		// A pixel counts as solid when both red and alpha are above zero. GetPixels returns rows
		// bottom to top, which matches the y * width + x indexing in GetBitAtUV.
		return new BitArray(tex.GetPixels().Select(px => { return px.r > 0 && px.a > 0; }).ToArray());
	}
	
	#region collision checking
	public void CheckCollisions()
	{
		if(!m_bSetupComplete || RealCarMovementController.Instance == null || LoadingScreen.Loading)
		{
			// do not execute function below
			return;
		}
		
		// Per-check car results are cleared first; the checks below fill them from whichever tiles
		// and ground they find.
		m_carSettings = null;
		m_carState = RealCarMovementController.EMovementState.NONE;
		m_carFXType = CarFXController.EFXType.NONE;
		m_carFXColor = Color.clear;
		
		
		// With every stage disabled, the previous collisions get their exit callback and the list
		// is emptied, so the next enabled check reports them as new enters.
		if((CollisionFlags & CollisionDisabledFlags.ALL) == CollisionDisabledFlags.ALL)
		{
			// quit here
			// clear tiles onExit
			m_liLastCollisions.ForEach(t => { t.CollisionTile.OnCollisionExit(); } );
			m_liLastCollisions.Clear();
			
			return;
		}
		
		// run collision checking, might fail
		GetBoundingCollisions();
	}
	
	void GetBoundingCollisions()
	{
		if(Level.Instance == null)
		{
			return;
		}
		
		Bounds carBounds = m_carCollisionMesh.mesh.bounds;
		Bounds localBounds = new Bounds();
		// The mesh's local min and max corners are moved to world space. Only their x and y are
		// used below to look up grid tiles.
		localBounds.SetMinMax(m_trCarCollision.TransformPoint(carBounds.min), m_trCarCollision.TransformPoint(carBounds.max));
		
		List<Tile> collidingTiles = new List<Tile>();
		// Starts at layer 1 (DOODAD), so the TERRAIN case below never fires; the ground layer is read only
		// in checkGround.
		for(int i = 1; i < Level.Instance.LayerCount; i++ )
		{
			// Each flag masks its own set of layers: RIGHT_SURFACE masks DOODAD, LEFT_SURFACE
			// masks TERRAIN and STREET, and BACKGROUND masks SPECIAL.
			if(i == (int)Level.ELayer.DOODAD && (CollisionFlags & CollisionDisabledFlags.RIGHT_SURFACE) == CollisionDisabledFlags.RIGHT_SURFACE)
			{
				continue;
			}
			
			if((i == (int)Level.ELayer.TERRAIN || i == (int)Level.ELayer.STREET) && (CollisionFlags & CollisionDisabledFlags.LEFT_SURFACE) == CollisionDisabledFlags.LEFT_SURFACE)
			{
				continue;
			}
			
			if(i == (int)Level.ELayer.SPECIAL && (CollisionFlags & CollisionDisabledFlags.BACKGROUND) == CollisionDisabledFlags.BACKGROUND)
			{
				continue;
			}
			
			
			
			if((CollisionFlags & CollisionDisabledFlags.ALL) == CollisionDisabledFlags.ALL)
			{
				continue;
			}
			
			
			
			Tile topleft = null;
			Tile bottomleft = null;
			Tile bottomright = null;
			Tile topright = null;
			
			// Only the four corners are sampled. A tile found at several corners, or on several
			// passes, is added once thanks to the Contains checks.
			topleft = Level.Instance.GetTile(i, new Vector2(localBounds.min.x, localBounds.min.y));
			if(topleft != null && !collidingTiles.Contains(topleft))
				collidingTiles.Add(topleft);
			
			bottomleft = Level.Instance.GetTile(i, new Vector2(localBounds.max.x, localBounds.min.y));
			if(bottomleft != null && !collidingTiles.Contains(bottomleft))
				collidingTiles.Add(bottomleft);
			
			topright = Level.Instance.GetTile(i, new Vector2(localBounds.min.x, localBounds.max.y));
			if(topright != null && !collidingTiles.Contains(topright))
				collidingTiles.Add(topright);
			
			bottomright = Level.Instance.GetTile(i, new Vector2(localBounds.max.x, localBounds.max.y));
			if(bottomright != null && !collidingTiles.Contains(bottomright))
				collidingTiles.Add(bottomright);

		}

		bool streetCollision;
		CheckTileCollisions(collidingTiles, out streetCollision);


		if((CollisionFlags & CollisionDisabledFlags.ALL) == CollisionDisabledFlags.ALL)
		{
			return;
		}

		if((CollisionFlags & CollisionDisabledFlags.LEFT_SURFACE) != CollisionDisabledFlags.LEFT_SURFACE)
		{
			// Ground effects and void falls are skipped only when LEFT_SURFACE is disabled.
			checkGround(streetCollision);
		}

		// Magnets run only when neither the ALL bits nor RIGHT_SURFACE are set. Each one gets the
		// car's distance to the centre of its grid cell.
		if(((CollisionFlags & (CollisionDisabledFlags.ALL | CollisionDisabledFlags.RIGHT_SURFACE)) == 0) && (DDTileMagnet.AllMagnets != null))
		{
			DDTileMagnet.AllMagnets.ForEach( mag => {
				float dist = Vector2.Distance(m_trCar.position, Level.Instance.GetCenterPositionByGridPoint(mag.GridX, mag.GridY));
				mag.ActivateMagnet(dist);
			});
		}
	}
	
	
	void checkGround(bool streetCollision)
	{
		if(Level.Instance == null)
		{
			return;
		}
		
		Bounds carBounds = m_carCollisionMesh.mesh.bounds;
		Bounds localBounds = new Bounds();
		localBounds.SetMinMax(m_trCarCollision.TransformPoint(carBounds.min), m_trCarCollision.TransformPoint(carBounds.max));

		Vector2 curPos = localBounds.center;
		// True when the centre has not changed since the last check; ground effects and the void
		// fall are then skipped.
		bool carStill = curPos == m_lastPos;
		
		m_lastPos = curPos;
		
		// A street collision takes precedence over terrain, so the terrain under the centre is
		// read only when no street tile collided.
		if(!streetCollision)
		{
			Tile t = Level.Instance.GetTile((int)Level.ELayer.TERRAIN, new Vector2(curPos.x, curPos.y));
			if(t == null && !carStill)
			{
				// Each moving check that finds no terrain tile counts a fall and raises
				// EnteredVoid again.
				Statistics.IncreaseFallDownCount();
				EnteredVoid(Config.PENALTY_VOID);
			}
			else if(t != null && !carStill)
			{
				// The terrain tile supplies the car settings, movement state and FX colour, passes
				// them to BuffGround, and gets OnTrigger.
				m_carSettings = t.CarSettings;
				
				// moved/slided from tile onCollisionEnter/Stay/Exit switch/case
				m_carState = t.CarMovementState;
				
				m_carFXType = t.CarFXType;
				m_carFXColor = t.GetSetting<Color>(EEditorSettings.CAR_FX_COLOR);
				m_buffGround.SetSettings(m_carSettings, m_carState, m_carFXType, m_carFXColor);
				t.OnTrigger();
			}
		}
		else if(!carStill)
		{
			// On a street, BuffGround gets the settings left by the last colliding tile in
			// CheckTileCollisions and a null movement state.
			m_buffGround.SetSettings(m_carSettings, null, m_carFXType, m_carFXColor);
		}
	}
	
	
	/// <summary>
	/// Sorts the candidate tiles into enters and stays by reference against m_liLastCollisions;
	/// whatever stays unmatched becomes an exit. Example: last call A and B, now A and C, which
	/// makes A a stay, C an enter and B an exit. Callbacks fire in the order exits, enters, stays,
	/// and the new list replaces the old one at the end.
	/// </summary>
	protected void CheckTileCollisions(List<Tile> collidingTiles, out bool streetCollision)
	{
		streetCollision = false;
		
		List<CollisionPoint> newCollisions = new List<CollisionPoint>();
		List<CollisionPoint> firstCollisions = new List<CollisionPoint>();
		List<CollisionPoint> subsequentCollisions = new List<CollisionPoint>();
		
		m_curPizza = new CollisionPizza(m_trCar);
		
		Vector2 scanPos = new Vector2(-1, -1);
		
		foreach(Tile t in collidingTiles)
		{
			
			// With SPECIAL_SAFE set, special tiles are ignored entirely, except checkpoints and
			// the start tile, which still collide.
			if((CollisionFlags & CollisionDisabledFlags.SPECIAL_SAFE) == CollisionDisabledFlags.SPECIAL_SAFE
			     && t is SpecialTile
			   && !(t is SPTileCheckpoint)
			   && !(t is SPTileStart))
			{
				// this tile is only dangerous, poison ...
				continue;
			}
			
			bool shouldCollide = false;
			if(t.Collision == null)
			{
				// without a collision mask the whole tile collides
				shouldCollide = true;
			}
			else
			{
				// scanPos keeps its last value for tiles without a mask, so their collision
				// points can carry -1 or an earlier tile's position.
				shouldCollide = IsColliding(t, out scanPos);
			}
			
			
			if(shouldCollide && t is StreetTile)
			{
				streetCollision = true;
			}
			
			if(t.Material.Material != PhysicsMaterial.MaterialType.NONE)
			{
				// A colliding tile breaks when its strength is zero or more and the car's speed
				// reaches it. It is then removed from the level and does not count as a collision.
				// Other material tiles are baked into the pizza even when they don't collide, so
				// their mask still shapes the normals.
				if(shouldCollide && t.Material.Strength >= 0 && RealCarMovementController.Instance.Speed >= t.Material.Strength)
				{
					t.OnBreak();
					Tile.AddIngameDeletedTile(t);
					Level.Instance.SetTile(t.Layer, t.GridX, t.GridY, null, true);
					shouldCollide = false;
				} else
				{
					m_curPizza.BakeTile(t);
				}
			}
			if(shouldCollide)
			{
				// When several tiles collide, the car settings and FX type come from the last one
				// in the list.
				m_carSettings = t.CarSettings;
				
				m_carFXType = t.CarFXType;
				
				CollisionPoint lastCollision = m_liLastCollisions.FirstOrDefault(p => { return ReferenceEquals(p.CollisionTile, t); } );
				if(lastCollision != null)
				{
					// oncollisionstay
					subsequentCollisions.Add(new CollisionPoint() { 
						CollisionTile = t,
						PosX = (int)scanPos.x,
						PosY = (int)scanPos.y
					});
					newCollisions.Add(new CollisionPoint() { 
						CollisionTile = t,
						PosX = (int)scanPos.x,
						PosY = (int)scanPos.y
					});
					
					// Removing the match leaves only tiles that stopped colliding in the old list,
					// which the exit pass relies on.
					m_liLastCollisions.Remove(lastCollision);
				}
				else
				{
					// oncollisionenter
					firstCollisions.Add(new CollisionPoint() { 
						CollisionTile = t,
						PosX = (int)scanPos.x,
						PosY = (int)scanPos.y
					});
					newCollisions.Add(new CollisionPoint() { 
						CollisionTile = t,
						PosX = (int)scanPos.x,
						PosY = (int)scanPos.y
					});
					
					if(t.CarSettings != null)
					{
						m_carSettings = t.CarSettings;
					}
				}
			}
			
		}
		
		// Limits the bounce to the first bouncy tile entered in this call; later bouncy enters
		// only get their callback.
		bool bounced = false;
		
		// OnCollisionExit
		m_liLastCollisions.ForEach(t => {
			t.CollisionTile.OnCollisionExit();
		});
		
		// OnCollisionEnter
		firstCollisions.ForEach(t => {
			t.CollisionTile.OnCollisionEnter(this);
			
			if(!bounced && t.CollisionTile.Material.Material == PhysicsMaterial.MaterialType.BOUNCY)
			{
				// Bounces off the tile's grid position shifted by 40.96 on each axis.
				RealCarMovementController.Instance.Bounce(Level.Instance.GetPositionByGridPoint(t.CollisionTile.GridX, t.CollisionTile.GridY) + new Vector2(40.96f, 40.96f), -1f);
				bounced = true;
			}
			else if(t.CollisionTile.Material.Material == PhysicsMaterial.MaterialType.SOLID)
			{
				RealCarMovementController.Instance.PushAlongObstacle(GetCollisionNormal(t));
			}
		});
		
		// OnCollisionStay
		subsequentCollisions.ForEach(t => {
			t.CollisionTile.OnCollisionStay(this);
			
			if(t.CollisionTile.Material.Material == PhysicsMaterial.MaterialType.BOUNCY)
			{
				RealCarMovementController.Instance.PushOut(GetCollisionNormal(t));
			}
			else if(t.CollisionTile.Material.Material == PhysicsMaterial.MaterialType.SOLID)
			{
				RealCarMovementController.Instance.PushAlongObstacle(GetCollisionNormal(t));
			}
		});
		
		m_liLastCollisions = newCollisions;
	}
	
	
	public Vector3 GetCollisionNormal(CollisionPoint p)
	{
		// A negative scan position gives a zero vector, which covers maskless tiles still carrying
		// the -1 default.
		if(p.PosX < 0 || p.PosY < 0 || p == null)
			return Vector2.zero;
		
		Vector2 normal = CalculateCollisionNormal(p.CollisionTile, p.PosX, p.PosY, SURFACE_SCAN_WIDTH);
		// Only the direction is kept; a zero sum stays zero.
		normal.Normalize();
		
		return normal;
	}
	
	protected Vector2 CalculateCollisionNormal(Tile t, int startx, int starty, int scanwidth)
	{
		// Returns zero when the tile was not baked into the current pizza, for example a tile
		// without a material.
		return m_curPizza.CalculateCollisionNormal(t, startx, starty, scanwidth);
	}


	/// <summary>
	/// Yields null outside the rect. For a rect at 0,0 of width 2 and height 4, the point (1, 1)
	/// gives uv (0.5, 0.25).
	/// </summary>
	void GetUV(Rect bounds, float x, float y, out Vector2? uv)
	{
		uv = null;

		if(!bounds.Contains(new Vector2(x, y)))
		{
			return;
		}

		uv = new Vector2(x / bounds.width, y / bounds.height);
	}

	bool GetBitAtUV(BitArray ba, Vector2? uv, int texwidth, int texheight)
	{
		if(!uv.HasValue)
		{
			return false;
		}

		Vector2 v2uv = (Vector2)uv;
		
		int x = (int)(v2uv.x * texwidth);
		int y = (int)(v2uv.y * texheight);

		// Continuing the GetUV example with a 32x32 texture: x = 16 and y = 8, which reads bit 8 *
		// 32 + 16 = 272.
		return ba[y * texwidth + x];
	}
	#endregion
}
