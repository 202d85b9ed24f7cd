/*
 * Spins the object about its local z axis at m_fSpeed degrees per second, scaled by Time.deltaTime
 * so the speed does not depend on frame rate.
 */
using UnityEngine;

public class UILoadingCircleRotate : MonoBehaviour {

	private Transform m_trThis;
	private Vector3 m_v3RotCache;

	[SerializeField] private float m_fSpeed = -1000.0f;

	void Update () {
		if (m_trThis == null) {
			m_trThis = transform;
		}
		m_v3RotCache = m_trThis.localEulerAngles;
		m_v3RotCache.z += m_fSpeed * Time.deltaTime;
		m_trThis.localEulerAngles = m_v3RotCache;
	}
}
