/*
 * Scrolls the credits list automatically at a constant rate and wraps it back to 0.1 whenever it
 * reaches the end, so the list loops while it is enabled.
 */
using UnityEngine;

public class UICredits : MonoBehaviour {

    [SerializeField]
    private UIScrollList m_slCredits;
	[SerializeField]
	private float m_fSpeed = -0.75f;

	void OnEnable () 
    {
        m_slCredits.ScrollListTo(0.1f);
	}

    void FixedUpdate()
    {
        // This is scaled by the fixed step so the speed is per second, and the sign of m_fSpeed
        // sets the direction.
        m_slCredits.ScrollWheel(m_fSpeed * Time.fixedDeltaTime);

        if (m_slCredits.ScrollPosition >= 1.0f)
        {
            m_slCredits.ScrollListTo(0.1f);
        }
    }
}
