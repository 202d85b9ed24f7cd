/*
 * Makes the camera trail a target transform at a fixed offset, easing toward it each physics step,
 * and adds a decaying random shake on top. A shake starts either directly with an intensity and
 * decay, or with a strength derived from how close the car is to a grid cell. FixedUpdate uses up
 * the intensity until it is no longer positive, then restores the rotation captured in Start.
 * Start must run before FixedUpdate because it caches the transform and the camera.
 */
using UnityEngine;

public class TopDownCameraController : MonoBehaviour {

    [SerializeField]
    private Transform m_trFollow;
	[SerializeField]
	private RealCarMovementController m_carMovementController;

    private Transform m_trThis;
	/// <summary>
	/// A negative z places the camera 200 units back along the z axis from the followed object.
	/// </summary>
	private Vector3 m_v3Offset = new Vector3(0.0f, 0.0f, -200.0f);
    private Vector3 m_v3OriginPosition;
    private Quaternion m_qOriginRotation;
    private Camera m_camMain;
    private float m_fShakeDecay;
    private float m_fShakeIntensity;
	
	/// <summary>
	/// This is used as a per-step interpolation factor. At a 0.02 s fixed step, 0.02 * 7.5 = 0.15,
	/// so each step closes 15% of the remaining gap.
	/// </summary>
	private float m_fLerpSpeed = 7.5f;

	// Use this for initialization
	void Start () 
	{
        m_trThis = transform;
        m_camMain = Camera.mainCamera;
        m_trThis.position = m_v3Offset;		
		// Snapping to the target here stops the lerp from sweeping in from the origin during the
		// first steps.
		m_trThis.position = m_trFollow.position + m_v3Offset;
        // The captured rotation is the rest pose that the shake perturbs and later restores.
        m_qOriginRotation = m_trThis.rotation;
	}

    public void Center()
    {
        if (m_trThis == null)
        {
            m_trThis = transform;
        }

        // Only the level editor scene reacts. In any other scene, this method only makes sure the
        // transform is cached.
        if (Application.loadedLevelName == "LevelEditor")
        {
            LevelEditor.Instance.AbortCenterCamera();
        }
    }
	
	void FixedUpdate()
	{
        // This is reapplied every step, so the config value is enforced even if something else
        // changed the size.
        m_camMain.orthographicSize = Config.CAMERA_ORTOGRAPHIC_SIZE;
		
		m_trThis.position = Vector3.Lerp(m_trThis.position, m_trFollow.position + m_v3Offset, Time.fixedDeltaTime * m_fLerpSpeed);

        if (m_fShakeIntensity > 0)
        {
            m_trThis.position += Random.insideUnitSphere * m_fShakeIntensity;

            // Each quaternion component is jittered independently by up to 0.2 * intensity around
            // the rest rotation.
            m_trThis.rotation = new Quaternion(m_qOriginRotation.x + Random.Range(-m_fShakeIntensity, m_fShakeIntensity) * .2f,
                                               m_qOriginRotation.y + Random.Range(-m_fShakeIntensity, m_fShakeIntensity) * .2f,
                                               m_qOriginRotation.z + Random.Range(-m_fShakeIntensity, m_fShakeIntensity) * .2f,
                                               m_qOriginRotation.w + Random.Range(-m_fShakeIntensity, m_fShakeIntensity) * .2f);

            // The decay is linear. With the defaults 0.1 and 0.003, the shake runs about 34 fixed
            // steps before the intensity is no longer positive.
            m_fShakeIntensity -= m_fShakeDecay;
        }
        else
        {
            m_trThis.rotation = m_qOriginRotation;
        }
	}

    public void Shake(float intensity = .1f, float decay = .003f)
    {
        m_fShakeIntensity = intensity;
        m_fShakeDecay = decay;
    }

    /// <summary>
    /// Strength falls linearly with the squared distance from the car to the grid cell centre. It
    /// equals maxSqrDist at distance 0 and is 0 at or beyond sqrt(maxSqrDist). Example: maxSqrDist
    /// 625000 with the car on the cell gives intensity 1.0 and decay 1/33, so the shake lasts about
    /// 33 steps.
    /// </summary>
    public float ShakeLinearFalloff(int gridX, int gridY, float maxSqrDist)
    {
        Vector3 position = RealCarMovementController.Instance.transform.position;
        Vector3 dest = Level.Instance.GetCenterPositionByGridPoint(gridX, gridY);
        // Matching z makes the distance planar.
        dest.z = position.z;
        float strength = Mathf.Clamp(maxSqrDist - (position - dest).sqrMagnitude, 0.0f, maxSqrDist);
        m_fShakeIntensity = strength / 625000;
        m_fShakeDecay = m_fShakeIntensity / 33;
        // The clamped strength is returned, not the squared distance.
        return strength;
    }
}
