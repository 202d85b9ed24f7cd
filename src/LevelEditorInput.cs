using UnityEngine;

[RequireComponent(typeof(Camera))]
/// <summary>
/// This handles all movement of the camera viewport includes dragging and zooming.
/// </summary>
public class LevelEditorInput : MonoBehaviour
{
    /// <summary>
    /// Call it true and the camera won't center.</summary>
    public bool GotInput { get; set; }

    /// <summary>
    /// UIToggleBtn to translate the camera with movements.
    /// If it is true (active), then you can easly move with panning.
    /// If it is false (deactive), the active tool is used.</summary>
    public UIStateToggleBtn TranslateBtn { get; set; }

    //default drag speed
    [SerializeField]
    private float m_fDragSpeed = 2.0f;

    //default zoom speed
    [SerializeField]
    private float m_fZoomSpeed = 5000.0f;

    //default touch drag speed
    private float m_fTouchDragSpeed = 0.1f;

    //default touch zoom speed
    private float m_fTouchZoomSpeed = 10.0f;

    //max zoom according to the grid/texture size
    float m_fMaxZoom;

    //minimum zoom dist to avoid eye cancer
    [SerializeField]
    private float m_fMinZoom = 100.0f;

    //reference to camera script
    private Camera m_cameraMain;

    //ray for checking mouse in 3D space
    private Ray m_ray;

    //the result of the hits
    private RaycastHit m_rayHit;

    //used in exception debugging
    string m_strError = string.Empty;

    bool m_bRendering;
    bool m_bRendered;

    // Scales the touch speeds by the screen resolution
    void Start()
    {
        m_cameraMain = camera;
        // Touch speeds are scaled by the screen's pixel count relative to the fixed constant, so a
        // screen with twice as many pixels gets half the speed.
        float scale = 3166208f / (Screen.width * Screen.height);
        m_fTouchDragSpeed *= scale;
        m_fTouchZoomSpeed *= scale;
    }

    /// <summary>
    /// Doing updates per draw frame of the scene.
    /// Ensures smooth DX movement.</summary>
    void LateUpdate()
    {
        if (Level.Instance == null)
            return;
        // A max zoom of zero means it was not yet set, so it is taken from the level size on first
        // use.
        if (m_fMaxZoom == 0)
            UpdateMaxZoom();
        // GotInput is cleared every frame and then set again by whatever input arrives this frame.
        GotInput = false;

		if (TranslateBtn.StateName == "True")
		{
			TouchMovementDetector.Calculate();
			GotInput = handleTouchInput();
			m_cameraMain.orthographicSize = Mathf.Clamp(m_cameraMain.orthographicSize, m_fMinZoom, m_fMaxZoom);
			// Touch input in pan mode takes the frame, so mouse handling is skipped.
			if (GotInput)
				return;
		}

		handleMouseInput();

		m_cameraMain.orthographicSize = Mathf.Clamp(m_cameraMain.orthographicSize, m_fMinZoom, m_fMaxZoom);
	}

    // Handles the (multi)-touch-input ;)
    bool handleTouchInput()
    {
		Vector3 move = Vector3.zero;
		// Movement is multiplied by the zoom size, so panning covers the same share of the view at
		// any zoom.
		move -= getForward() * TouchMovementDetector.FingerMoveDistY * m_fTouchDragSpeed * camera.orthographicSize * Time.deltaTime;
		move -= getRight() * TouchMovementDetector.FingerMoveDistX * m_fTouchDragSpeed * camera.orthographicSize * Time.deltaTime;
		m_cameraMain.orthographicSize -= TouchMovementDetector.PinchDistanceDelta * m_fTouchZoomSpeed * Time.deltaTime;

		m_cameraMain.orthographicSize = Mathf.Clamp(m_cameraMain.orthographicSize, m_fMinZoom, m_fMaxZoom);
		m_cameraMain.transform.position += move;
		return TouchMovementDetector.State != TouchMovementDetector.ETouchState.IDLE;
	}

    // Handles the mouse input
    void handleMouseInput()
    {
        //has the mouse event handling finished?
        if (Input.GetButtonUp("Mouse Input") && LevelEditor.Instance.ActiveTool != null)
        {
            // Releasing the button ends the tool's use even when it happens over the UI.
            LevelEditor.Instance.ActiveTool.UnuseTool();
        }
        //is the pointing on a game ui btn?
        if (UIManager.instance.DidAnyPointerHitUI())
        {
            return;
        }
        Vector3 move = new Vector3();


        //is the editor in drawmode?
        if (TranslateBtn.StateName == "False" && LevelEditor.Instance.ActiveTool != null && Input.GetButton("Mouse Input"))
        {
            m_ray = m_cameraMain.ScreenPointToRay(Input.mousePosition);
            // Layer mask 4096 is bit 12; only hits on objects tagged Level are painted.
            if (Physics.Raycast(m_ray, out m_rayHit, Mathf.Infinity, 4096) && m_rayHit.collider != null && m_rayHit.collider.tag == "Level")
            {
                GotInput = true;
                LevelEditor.Instance.ActiveTool.UseTool(m_rayHit.point);
            }
        }
        // dragging active?
        if (Input.GetButton("Mouse Drag (Editor)"))
        {
            GotInput = true;
            move -= getForward() * Input.GetAxis("Mouse Y") * m_fDragSpeed * camera.orthographicSize * Time.deltaTime;
            move -= getRight() * Input.GetAxis("Mouse X") * m_fDragSpeed * camera.orthographicSize * Time.deltaTime;
        }
        // zooming active?
		if (Input.GetAxis("Mouse ScrollWheel") != 0)
		{
			GotInput = true;
			m_cameraMain.orthographicSize += -Input.GetAxis("Mouse ScrollWheel") * m_fZoomSpeed * Time.deltaTime;
		}

		m_cameraMain.transform.position += move;
	}

    void handleShortkeys()
    {
    }

    /// <summary>
    /// Scales maximum zoomout by Level size.</summary>
    public void UpdateMaxZoom()
    {
        // The largest zoom is the larger texture side, so the whole level can fit in view.
        m_fMaxZoom = Level.Instance.TextureWidth > Level.Instance.TextureHeight ? Level.Instance.TextureWidth : Level.Instance.TextureHeight;
    }

    Vector3 getForward()
    {
        return new Vector3(0, 1, 0);
    }
    Vector3 getRight()
    {
        return new Vector3(1, 0, 0);
    }
}
