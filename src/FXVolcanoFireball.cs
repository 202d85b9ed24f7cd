/*
 * Flies a fireball from its spawn point onto a group of level tiles, takes those tiles out of the
 * level on impact and puts them back after a delay. Setup stores the tiles and the timing and
 * enables the component. FixedUpdate then moves it through FLYING, where handleFlyingState arcs
 * its position and scale, and FINISH, where handleImpact clears the tiles, shakes the camera and
 * spawns an explosion. After a wait, RemoveThis restores the tiles and destroys both objects.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FXVolcanoFireball : MonoBehaviour
{
    #region STATE
    private enum EState
    {
        NONE,
        FLYING,
        FINISH
    }
    //STATE
    #endregion

    private const float MAX_SHAKE_DISTANCE_SQR = 40000f;

    private const float GRAVITY = 0.981f;
    /// <summary>
    /// Flight length in units of m_fTime. m_fTime advances by fixedDeltaTime / TIME each step, so
    /// at a 1/30 s step it gains 1/45 and reaches 1.5 after about 68 steps.
    /// </summary>
    private const float TIME = 1.5f;

    private EState m_state;

    private Transform m_trThis;
    private DDTileVolcano m_volcanoTile;

    private List<Tile> m_liTilesToRemove;
    private float m_fTime;

    private Vector3 m_v3StartPoint;
    private Vector3 m_v3EndPoint;

    private Vector3 m_v3GravityScaleStep;

    private Vector3 m_v3CurrentScale;
    /// <summary>
    /// Peak scale, reached at the flight's midpoint.
    /// </summary>
    private Vector3 m_v3JumpScale = new Vector3(50f, 50f, 50f);

    private GameObject m_goExplosion;

    /// <summary>
    /// Keeps FixedUpdate from starting handleImpact again on each step spent in FINISH.
    /// </summary>
    private bool m_bStartedRemoving;
    private float m_fTimeToRemove;
    private float m_fTimeOffset;

	void Awake () 
    {
        m_state = EState.NONE;

        m_bStartedRemoving = false;

        m_trThis = transform;

        // Disabled until Setup, so FixedUpdate doesn't run on a fireball that isn't set up.
        enabled = false;
	}

    /// <summary>
    /// liToRemove must hold at least one tile, and the first is the landing target. timeOffset
    /// delays both the launch and the restore: m_fTime starts at -timeOffset / 2, and the tiles
    /// come back timeToRemove + timeOffset seconds after impact.
    /// </summary>
    public void Setup(DDTileVolcano volcano, List<Tile> liToRemove, float timeToRemove, int timeOffset)
    {
        m_fTimeOffset = timeOffset;

        m_volcanoTile = volcano;

        m_fTimeToRemove = timeToRemove + timeOffset;

        // Copied so that later changes to the caller's list don't alter which tiles this fireball
        // removes and restores.
        var arrToRemove = new Tile[liToRemove.Count];
        liToRemove.CopyTo(arrToRemove);
        m_liTilesToRemove = arrToRemove.ToList();

        m_v3CurrentScale = Vector3.one;

        m_v3StartPoint = m_trThis.position;


        var tileTarget = arrToRemove[0];

        m_v3EndPoint = Level.Instance.GetCenterPositionByGridPoint(tileTarget.GridX, tileTarget.GridY);
        m_v3EndPoint.z = -10f;

        var fShakeScale = RealCarMovementController.Instance.CameraController.ShakeLinearFalloff(tileTarget.GridX, tileTarget.GridY, MAX_SHAKE_DISTANCE_SQR);

        // The volcano sound plays only when ShakeLinearFalloff returns a positive value, passing
        // that value divided by MAX_SHAKE_DISTANCE_SQR as the second argument.
        if (fShakeScale > 0f && SoundSystem.Instance != null)
        {
            SoundSystem.Instance.PlaySFXByType(SoundSystem.ESFXType.VOLCANO, fShakeScale / MAX_SHAKE_DISTANCE_SQR);
        }


        // A negative start holds the fireball in place: with timeOffset 2, m_fTime starts at -1
        // and handleFlyingState returns early for 45 steps at a 1/30 s step.
        m_fTime = -(float)timeOffset / 2f;

        enabled = true;

        m_state = EState.FLYING;
    }

    void FixedUpdate () 
    {
        switch(m_state)
        {
            case EState.FLYING:
                {
                    handleFlyingState();
                }
                break;


            case EState.FINISH:
                {
                    if (!m_bStartedRemoving)
                    {
                        StartCoroutine(handleImpact());
                    }
                }
                break;
        }
	}

    private void handleFlyingState()
    {
        m_fTime += Time.fixedDeltaTime / TIME;

        if (m_fTime < 0f)
        {
            return;
        }

        // Squaring the progress makes the flight start slow and speed up: at m_fTime 0.5, a third
        // of the way through, the fireball has covered 1/9 of the distance.
        var fLerp = m_fTime / TIME;

        fLerp *= fLerp;

        m_trThis.position = Vector3.Lerp(m_v3StartPoint, m_v3EndPoint, fLerp);

        // Each half runs its own progress from 0 to 1: the scale grows to 50 at the midpoint and
        // shrinks back by the end.
        if (m_fTime < TIME * .5f)
        {
            m_trThis.localScale = Vector3.Lerp(m_v3CurrentScale, m_v3JumpScale, m_fTime / (TIME * .5f));
        }
        else
        {
            m_trThis.localScale = Vector3.Lerp(m_v3JumpScale, m_v3CurrentScale, m_fTime / (TIME * .5f) - 1f);
        }
        

        if (m_fTime >= TIME)
        {
            m_state = EState.FINISH;
        }
    }

    private IEnumerator handleImpact()
    {
        m_bStartedRemoving = true;

        var x = 0;
        var y = 0;

        foreach (var t in m_liTilesToRemove)
        {
            // Later type checks overwrite earlier ones, so a tile matching several types gets the
            // last matching layer, and a tile matching none gets -1.
            var layer = (t is TerrainTile) ? (int)Level.ELayer.TERRAIN : -1;
            layer = (t is DoodadTile) ? (int)Level.ELayer.DOODAD : layer;
            layer = (t is StreetTile) ? (int)Level.ELayer.STREET : layer;
            layer = (t is SpecialTile) ? (int)Level.ELayer.SPECIAL : layer;

            // Clears the cell; RemoveThis later puts the same tile object back.
            Level.Instance.SetTile(layer, t.GridX, t.GridY, null, true);

            // The explosion and the second shake land on the last tile in the list.
            x = t.GridX;
            y = t.GridY;
        }

        renderer.enabled = false;

        GetComponentsInChildren<Renderer>().ToList().ForEach(r => r.enabled = false);  //remove plane's renderer

        Vector3 v3FXPos = Level.Instance.GetCenterPositionByGridPoint(x, y);
        v3FXPos.z = -10f;


        RealCarMovementController.Instance.CameraController.ShakeLinearFalloff(x, y, MAX_SHAKE_DISTANCE_SQR);

        m_goExplosion = Instantiate(Resources.Load("FX/CarExplodeFX"), v3FXPos, Quaternion.identity) as GameObject;

        // The wait starts after impact, and the tiles are missing from the level for its whole
        // length.
        yield return new WaitForSeconds(m_fTimeToRemove);

        RemoveThis();
    }

    /// <summary>
    /// Puts each tile back on its layer, skipping the level write if no Level exists, and passes it
    /// to Tile.RemoveIngameDeletedTile. StopAllCoroutines ends any running handleImpact, so a
    /// direct call can't be followed by a second call when that wait ends.
    /// </summary>
    public void RemoveThis()
    {
        foreach (var removed in m_liTilesToRemove)
        {
            var layer = (removed is TerrainTile) ? (int)Level.ELayer.TERRAIN : -1;
            layer = (removed is DoodadTile) ? (int)Level.ELayer.DOODAD : layer;
            layer = (removed is StreetTile) ? (int)Level.ELayer.STREET : layer;
            layer = (removed is SpecialTile) ? (int)Level.ELayer.SPECIAL : layer;

            if (Level.Instance != null)
            {
                Level.Instance.SetTile(layer, removed.GridX, removed.GridY, removed, true);
            }

            Tile.RemoveIngameDeletedTile(removed);
        }

        m_liTilesToRemove.Clear();

        m_state = EState.NONE;
        
        StopAllCoroutines();

        enabled = false;

        Destroy(m_goExplosion);
        Destroy(gameObject);
    }
}
