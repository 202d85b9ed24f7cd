/*
 * Pulses the object's uniform scale from 1.0 up to 1.5 and back, driven by elapsed game time, with
 * one full cycle each second.
 */
using UnityEngine;

public class UICheckpointMarkerAnimation : MonoBehaviour {

	private const float MIN_SCALE = 1.0f;
	private const float MAX_SCALE = 1.5f;
	private const float PING_PONG_TIME = 1.0f;

	private float m_fScaleRange;

	private Transform m_trThis;


	void Start () {
		m_trThis = transform;		
		m_fScaleRange = MAX_SCALE - MIN_SCALE;
	}
	
	void Update () {
		m_trThis.localScale = Vector3.one * (Mathf.PingPong(Time.time, m_fScaleRange) + MIN_SCALE);
	}
}
