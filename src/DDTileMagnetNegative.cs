/*
 * A magnet whose force sign is -1. It copies its editor settings and loads its own particle prefab
 * once into a static field. It then hands that prefab to the base field that ActivateMagnet spawns
 * from.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DDTileMagnetNegative : DDTileMagnet {

    private const string            TILE_PATH			                            = "DD_MagnetNegative";

    private static GameObject 	    m_goParticlePrefabNeg;

    public DDTileMagnetNegative(Dictionary<EEditorSettings, System.Object> settings) : base(TILE_PATH) 
    {
        m_dictSettings          = new Dictionary<EEditorSettings, object>(settings);
        m_fDirection            = -1f;
        
        if (m_goParticlePrefabNeg == null)
        {
            m_goParticlePrefabNeg = Resources.Load("FX/DDMagnetNegative") as GameObject;
        }
		
		m_goParticlePrefab = m_goParticlePrefabNeg;
	}
}
