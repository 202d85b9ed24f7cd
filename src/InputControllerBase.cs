/*
 * Holds steering, throttle and brake as latched values. Setters store only non-zero or true input,
 * and each public getter returns the value and then clears it, so input set in any Update lasts
 * until one read.
 */
using UnityEngine;

public class InputControllerBase : MonoBehaviour {
	private float m_fSteeringAxis;
	private bool m_bThrottle;
	private bool m_bBrake;

	//-1 left, 0 no steering, 1 right
	public float SteeringAxis {
		get {
			float returnVal = m_fSteeringAxis;
			m_fSteeringAxis = 0;

			return returnVal;
		}
		protected set {
			if(value != 0)
				m_fSteeringAxis = value;
		}
	}

	public bool Throttle {
		get {
			bool returnVal = m_bThrottle;
			m_bThrottle = false;

			return returnVal;
		}
		protected set {
			if(value)
				m_bThrottle = value;
		}
	}

	public bool Brake {
		get {
			bool returnVal = m_bBrake;
			m_bBrake = false;
			
			return returnVal;
		}
		protected set {
			if(value)
				m_bBrake = value;
		}
	}

	/// <summary>
	/// Reads the latch without clearing it.
	/// </summary>
	public bool GetBrakeNoReset(){
		return m_bBrake;
	}

	public bool GetThrottleNoReset(){
		return m_bThrottle;
	}
}
