/*
 * Puts up to four tiles around the car into a 2x2 collision bitmap and derives a push-out
 * direction from it. BakeTile places each tile in a quadrant by comparing its offset grid position
 * with the car's position. CalculateCollisionNormal builds the bitmap on its first call only, so
 * tiles baked after that call are not in it. It then sums the offsets from a scan point to every
 * free cell around it. PhysicsMaterial holds the material kind and the break strength that
 * CollisionController checks before baking.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;

public class PhysicsMaterial
{
	public enum MaterialType
	{
		NONE = 0,
		SOLID,
		BOUNCY
	}
	
	public MaterialType Material;
	public float Strength;
}

public class CollisionPizza
{
	private Tile[] m_tiles;
	private int m_iWidth;
	private int m_iHeight;
	
	private Transform m_trCar;

	private BitArray m_collisionMap;
	
	public CollisionPizza(Transform car)
	{
		m_tiles = new Tile[4];
		m_trCar = car;
	}
	
	private static int counter = 0;
	/// <summary>
	/// Quadrant index: 0 bottom left, 1 bottom right, 2 top left, 3 top right. A later tile in the
	/// same quadrant replaces the earlier one. The bitmap size comes from the last baked tile's
	/// collision size.
	/// </summary>
	public void BakeTile(Tile tile)
	{
		Vector3 carPos = m_trCar.position;
		Vector3 tilePos = Level.Instance.GetPositionByGridPoint(tile.GridX, tile.GridY);
		
		tilePos += new Vector3(40.96f, 40.96f);
		
		m_iWidth = tile.CollisionWidth;
		m_iHeight = tile.CollisionHeight;
		
		int slice;
		
		if(tilePos.x <= carPos.x && tilePos.y <= carPos.y)
		{
			//bottom left
			slice = 0;
		}
		else if(tilePos.x <= carPos.x && tilePos.y > carPos.y)
		{
			// top left
			slice = 2;
		}
		else if(tilePos.y <= carPos.y) 
		{
			// bottom right
			slice = 1;
		}
		else
		{
			// top right
			slice = 3;
		}
		
		m_tiles[slice] = tile;
	}

	/// <summary>
	/// The tile's local point is shifted into its quadrant. Example: 64x64 tiles, a tile in
	/// quadrant 3 and start (10, 5) give (74, 69). Each window cell outside the bitmap or empty
	/// adds its offset from the start, so the sum points from the solid side toward free space.
	/// </summary>
	public Vector2 CalculateCollisionNormal(Tile t, int startx, int starty, int scanwidth)
	{
		if(m_collisionMap == null)
		{
			CalculateCollisionMap();
		}
		
		Vector2 direction = Vector2.zero;
		
		int slice = -1;
		
		for(int i = 0; i < 4; i++)
		{
			if(ReferenceEquals(m_tiles[i], t) && m_tiles[i] != null)
			{
				slice = i;
				break;
			}
		}

		if(slice < 0)
		{
			return direction;
		}
		
		int offsety = slice > 1 ? m_iHeight : 0;
		int offsetx = slice == 1 || slice == 3 ? m_iWidth : 0;
		
		
		
		startx += offsetx;
		starty += offsety;
		
		int minx = Math.Max(0, startx - scanwidth);
		int maxx = Math.Min(m_iWidth * 2 - 1, startx + scanwidth);
		int miny = Math.Max(0, starty - scanwidth);  // this coordinates below the viewable area
		int maxy = Math.Min(m_iHeight * 2 - 1, starty + scanwidth); // this are coordinates above the viewable area
		
		for(int tarx = startx - scanwidth ; tarx <= startx + scanwidth ; tarx++)
		{
			for(int tary = starty - scanwidth ; tary <= starty + scanwidth ; tary++)
			{
				if(tarx < minx || tarx > maxx || tary < miny || tary > maxy)
				{
					// void space has a normal that is opposite of scan pos
					direction += new Vector2(tarx - startx, tary - starty);
				}
				else
				{
					if(!m_collisionMap[tary * m_iWidth * 2 + tarx])
					{
						direction += new Vector2(tarx - startx, tary - starty);
					}
				}
			}
		}
		
		return direction;
	}
	
	private void CalculateCollisionMap()
	{
		// Twice the width by twice the height, indexed as y * width * 2 + x. Quadrants without a
		// tile stay empty.
		m_collisionMap = new BitArray(m_iWidth * m_iHeight * 4);
		
		for(int y = 0; y < m_iHeight * 2; y++)
		{
			for(int x = 0; x < m_iWidth * 2; x++)
			{
				Tile tile;
				
				if(x < m_iWidth && y < m_iHeight)
				{
					// bottom left
					tile = m_tiles[0];
				}
				else if(x < m_iWidth && y >= m_iHeight)
				{
					//top left
					tile = m_tiles[2];
				}
				else if(y < m_iHeight)
				{
					// bottom right
					tile = m_tiles[1];
				}
				else
				{
					// top right
					tile = m_tiles[3];
				}
				
				if(tile == null)
				{
					m_collisionMap[y * m_iWidth * 2 + x] = false;
				}
				else
				{
					// Each quadrant cell is looked up in its tile's own mask after the tile's
					// editor rotation is applied.
					Vector2 pos = Tile.getRotation(x % m_iWidth, y % m_iHeight, m_iWidth, m_iHeight, tile.GetSetting<ERotation>(EEditorSettings.TILE_ROTATION));
					m_collisionMap[y * m_iWidth * 2 + x] = tile.Collision[(int)pos.y * m_iWidth + (int)pos.x];
				}
			}
		}
	}
	
}
