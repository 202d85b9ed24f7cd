/*
 * A magnet whose force sign is 1. It copies its editor settings and loads its own prefab into a
 * static field once. That prefab is then assigned to the inherited per-instance field that
 * ActivateMagnet uses.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileMagnetPositive : DDTileMagnet {

    private const string            TILE_PATH			                            = "DD_MagnetPositive";

    private static GameObject 	    m_goParticlePrefabPos;

    public DDTileMagnetPositive(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH)
    {
        m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
        m_fDirection            = 1f;

        if (m_goParticlePrefabPos == null)
        {
            m_goParticlePrefabPos = Resources.Load("FX/DDMagnetPositive") as GameObject;
        }
		
		m_goParticlePrefab = m_goParticlePrefabPos;
	}
}
