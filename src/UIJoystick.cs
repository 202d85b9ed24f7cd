using UnityEngine;

public class UIJoystick : MonoBehaviour
{
	#region Constants

	private const float ADDITIONAL_ANGLE = 90;
	private const float STEER_DEATHZONE_RADIUS = 20;

	#endregion
	
	#region Unity inspector members

	[SerializeField] private UIButton m_btnKnob;
	[SerializeField] private UIButton m_btnBackground;

	#endregion

	#region Members
	
	/// <summary>
	/// Starts equal to the steer deadzone until the collider is set up and sets it to half the hit
	/// radius.
	/// </summary>
	private float m_fThrottleDeathzoneRadius = STEER_DEATHZONE_RADIUS;
	private float m_fDistance;
	private Transform m_trKnob;
	private Vector3 m_v3Center;
	private Vector3 m_v3CenterLocal = new Vector3(0,0,-1);
	private Vector3 m_v3InputPos;
	private BoxCollider m_bcBlocker;
	private SphereCollider m_hitCollider;

	#endregion

	#region Properties

	/// <summary>
	/// Gets the angle from the sprite to the finger.
	/// </summary>
	/// <value>The angle of the finger in relation to the knob.</value>
	public float Angle360
	{
		get
		{
			// Adds 90 degrees to the angle and wraps it back below 360.
			float angle = Tools.Angle360(m_v3InputPos, m_v3Center) + ADDITIONAL_ANGLE;
			
			if (angle > 360)
			{
				angle -= 360;
			}

			return angle;
		}
	}

	/// <summary>
	/// Gets the distance between finger and knob and proofs if its inside the throttle area.
	/// </summary>
	/// <value><c>true</c> if in trigger area; otherwise, <c>false</c>.</value>
	public bool InTriggerArea
	{
		get
		{
			// Throttle is active only past half the hit radius, which is wider than the fixed
			// steer deadzone of 20.
			return m_fDistance > m_fThrottleDeathzoneRadius;
		}
	}

	/// <summary>
	/// Gets the distance between finger and knob and proofs if its inside the steer deathzone area.
	/// </summary>
	/// <value><c>true</c> if in steer deathzone; otherwise, <c>false</c>.</value>
	public bool InSteerDeathzone
	{
		get
		{
			return m_fDistance < STEER_DEATHZONE_RADIUS;
		}
	}

	/// <summary>
	/// Gets the block collider.
	/// </summary>
	/// <value>The block collider.</value>
	public BoxCollider BlockCollider
	{
		get
		{
			return m_bcBlocker;
		}
	}

	/// <summary>
	/// Enables the whole joystick by setting the collider and behaviour enabled flag.
	/// </summary>
	/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
	public bool Enabled
	{
		set
		{
			m_hitCollider.enabled = m_bcBlocker.enabled = value;
			m_btnBackground.collider.enabled = value;

			if (value)
			{				
				// The collider is rebuilt on enable because the parent scale may have changed.
				setupCollider();
			}
		}
	}

	#endregion

	#region MonoBehaviour

	private void Awake()
	{
		m_trKnob = m_btnKnob.transform;
		m_btnBackground.AddInputDelegate(onBackgroundInput);
	}

	private void OnEnable()
	{
		setupCollider();
	}
	
	/// <summary>
	/// Updates the collider.
	/// </summary>
	public void UpdateCollider()
	{
		setupCollider();
	}

	/// <summary>
	/// Setups the collider.
	/// </summary>
	private void setupCollider()
	{
		// create new sphere collider, if the father collider is not this type
		if (!(m_btnBackground.collider is SphereCollider))
		{
			// A non-sphere collider on the background is replaced, since the input clamp relies on
			// a sphere radius.
			DestroyImmediate(m_btnBackground.collider);
			m_hitCollider = m_btnBackground.gameObject.AddComponent<SphereCollider>();
		}
		else if (m_hitCollider == null)
		{
			m_hitCollider = m_btnBackground.gameObject.GetComponent<SphereCollider>();
		}

		// The radius is half the background width times the parent scale; a width of 200 at scale
		// 1 gives radius 100 and a throttle deadzone of 50.
		m_hitCollider.radius = (m_btnBackground.width * this.transform.parent.localScale.x) / 2;

		m_fThrottleDeathzoneRadius = m_hitCollider.radius / 2;

		if (m_bcBlocker == null)
		{
			m_bcBlocker = this.transform.FindChild("Blocker").GetComponent<BoxCollider>();
		}

		Vector3 v3NewPos = this.transform.localPosition;
		// The joystick is pushed back in depth by the radius plus 10.
		v3NewPos.z = m_hitCollider.radius + 10;
		this.transform.localPosition = v3NewPos;

		resetJoystick();
	}

	#endregion

	#region Helpers

	private void resetJoystick()
	{							
		// reset distance
		m_fDistance = 0;

		// place at center
		m_trKnob.localPosition = m_v3CenterLocal;
		
		// set center
		m_v3Center = m_trKnob.position;
	}

	#endregion

	#region Events

	/// <summary>
	/// Handles the input by checking radius etc.
	/// </summary>
	/// <param name="ptr">Ptr.</param>
	private void onBackgroundInput(ref POINTER_INFO ptr)
	{
		// dose touch point evaluations on press and drag
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{					
			// get pos from device pos
			m_v3InputPos = m_btnBackground.RenderCamera.ScreenToWorldPoint(ptr.devicePos);
			
			// get distance
			m_fDistance = Vector2.Distance(m_v3Center, m_v3InputPos);
			
			// clamp the point to the collider radius around the center
			if(m_fDistance > m_hitCollider.radius)
			{
				// A touch outside the radius is pulled onto the circle edge in the direction of
				// the touch.
				Vector2 v2NewPos = m_v3InputPos - m_v3Center;
				v2NewPos = v2NewPos.normalized * m_hitCollider.radius + (Vector2)m_v3Center;
				m_v3InputPos = v2NewPos;
			}
		
			// The knob keeps the center's depth so it does not move in z with the touch.
			m_v3InputPos.z = m_v3Center.z;
			m_trKnob.position = m_v3InputPos;
		}
		
		// reset joystick on deactivate
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF
		   || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// Release, release outside or tap re-centers the knob and sets the distance to zero.
			resetJoystick();
		}
	}

	#endregion
}
