using UnityEngine;
using System.Linq;

/// <summary>
/// Scatters m_iObjectCount cubes behind the level at z = 200 and pulses their scale each physics
/// step when audio data arrives.
/// </summary>
public class AmbientBackground : MonoBehaviour {

	private const int SAMPLE_SIZE = 1;
	int m_iObjectCount = 100;
	float m_fObjectMaxSize = 0;
	Transform[] m_arrObjects;
	private float[] m_arrInitScales;
	
	private float[] m_arrAudioData;
				
	void Start () {
		// Level extent in world units: grid cells times 1.28 times 64, e.g. 10 cells give 819.2.
		float siz_x = Level.Instance.GridWidth * 1.28f * 64;
		float siz_y = Level.Instance.GridHeight * 1.28f * 64;
		
		m_arrObjects = new Transform[m_iObjectCount];
		m_arrInitScales = new float[m_iObjectCount];
		
		
		for(int i = 0; i < m_iObjectCount; i++) {
			m_arrObjects[i] = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<Transform>();
			m_arrObjects[i].position = new Vector3(Random.Range(0.0f, siz_x), Random.Range(0.0f, siz_y), 200);
			m_arrObjects[i].rotation = Quaternion.Euler(Random.Range(0,360),Random.Range(0,360),Random.Range(0,360));
			float rnd = Random.Range(10.0f, 50.0f);
			m_arrObjects[i].localScale = new Vector3(rnd, rnd, rnd);
			m_arrInitScales[i] = rnd;
			// The collider is removed so the backdrop cubes never take part in physics.
			Destroy(m_arrObjects[i].collider);
			m_arrObjects[i].renderer.castShadows = false;
			m_arrObjects[i].renderer.receiveShadows = false;
		}		
		
		
		
	}
	
	void FixedUpdate() {
		if(SoundSystem.Instance != null) {
			m_arrAudioData = SoundSystem.Instance.GetRawAudio(SAMPLE_SIZE);			
			// Without a sound system or samples the cubes keep their last scale and rotation.
			if(m_arrAudioData == null || m_arrAudioData.Length == 0) return;
			// Maps samples from the range -1..1 onto 0..1.
			m_arrAudioData = m_arrAudioData.Select(ad => ad * 0.5f + 0.5f).ToArray();
			
			float scal = 1.0f;
			int l = m_arrObjects.Length;
			// Integer division: with fewer samples than objects this is 0 and chunk is empty.
			int chunk_size = m_arrAudioData.Length / l;
			float[] chunk = new float[chunk_size];
			for(int i = 0; i < l; ++i) {
				int t = i % 3; 
				Vector3 rot = t == 0 ? Vector3.up : t == 1 ? Vector3.forward : Vector3.left;
				m_arrObjects[i].RotateAroundLocal(rot, 0.01f);
				// Each cube grows by up to half its initial size with its sample; init 20 and sample 1
				// give 30.
				scal = m_arrInitScales[i] + m_arrInitScales[i] * 0.5f * m_arrAudioData[i % m_arrAudioData.Length];
				m_arrObjects[i].localScale = new Vector3(scal, scal, scal);
			}			
		}
	}
}
