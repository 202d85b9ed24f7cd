/*
 * Drives the touch-controls setup screen: it loads the saved steering and throttle/brake types
 * into two option lists, applies them to the on-screen input widgets, and lets the player lock,
 * move and scale those widgets before saving. Start wires the first panel's Next and Reset buttons
 * by method name. gotoThis then switches to the overlay panel and rewires Back, Test, Quit and
 * Reset, and gotoSelection returns to the first panel. SetEditable ties the widgets' Editable flag
 * to delegate registration and to the shared BUTTONS frames, which updateLocks sizes. Outside the
 * ConfigControls scene the widgets are only shown, and with a Moga controller connected the object
 * is switched off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ControlsSetup : MonoBehaviour {

	/// <summary>
	/// Caps the scale loop in setScaling; the count is checked after incrementing with "&gt;", so
	/// up to 101 steps run per pointer event.
	/// </summary>
	private const int MAX_SCALE_ITERATIONS = 100;

	#region Fields

	/// <summary>
	/// Each steering widget; the first one in array order whose Active is true defines SteerType,
	/// and SaveAll saves every one of them.
	/// </summary>
	[SerializeField] private UIScreenSteerInput[] m_arrSteeringTypes;
	[SerializeField] private UIScreenThrottleInput[] m_arrThrottleBrakeTypes;
	/// <summary>
	/// Shared frames around the BUTTONS-style widgets; Awake looks for children named ScaleButton,
	/// MoveIcon and LockButton under each, and updateLocks sizes each frame from its first two
	/// children.
	/// </summary>
	[SerializeField] private UIButton m_btnSteeringButtonsContainer;
	[SerializeField] private UIButton m_btnThrottleButtonsContainer;
	/// <summary>
	/// Option lists holding the chosen types as enum ints; SetEditable and resetPositionAndScale
	/// compare their current value against BUTTONS.
	/// </summary>
	[SerializeField] private UIOptionsContainer m_optionsSteering;
	[SerializeField] private UIOptionsContainer m_optionsThrottleBrake;
	[SerializeField] private UIDragArea m_uiDragArea;
	[SerializeField] private UIButton m_btnReset;
	
	[SerializeField] private UIButton m_btnNext;
	[SerializeField] private UIButton m_btnTest;
	[SerializeField] private UIButton m_btnBack;
	[SerializeField] private UIButton m_btnQuit;

	[SerializeField] private UIMessageBox m_msgbxBackToMenu;

	/// <summary>
	/// Found by child name in Awake; the lock methods, addEvents and removeEvents use these without
	/// null checks, so both containers need all three named children.
	/// </summary>
	private UIButton m_btnSteerButtonsScale = null;
	private UIButton m_btnThrottleButtonsScale = null;

	private UIStateToggleBtn m_btnSteerButtonsLock = null;
	private UIStateToggleBtn m_btnThrottleButtonsLock = null;

	private PackedSprite m_psSteerButtonsMoveIcon  = null;
	private PackedSprite m_psThrottleButtonsMoveIcon  = null;

	/// <summary>
	/// Flipped by testDrive; true while the car can be driven and the Back button leads out of the
	/// test drive.
	/// </summary>
	private bool m_bTestDrive;
	/// <summary>
	/// Set in gotoThis from the scene name and flipped by testDrive; resetPositionAndScale reads it
	/// to decide whether the frames are shown again.
	/// </summary>
	private bool m_bEditable;

	/// <summary>
	/// Used by setScaling to turn pointer screen positions into world points.
	/// </summary>
	private Camera m_camUI;

	/// <summary>
	/// World distance from the scale handle, on either axis, at which the pointer ends the scale
	/// loop.
	/// </summary>
	[SerializeField] private float m_fScaleStopThreshold = 3.0f;

	#endregion

	#region Properties

	/// <summary>
	/// Returns the type of the first active throttle widget in array order, or SCREEN when none is
	/// active.
	/// </summary>
	public ScreenInputController.ETouchThrottleBrakeType ThrottleType
	{
		get { foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes) if(screenInput.Active) return screenInput.ThrottleBrakeType; return ScreenInputController.ETouchThrottleBrakeType.SCREEN; }
	}
	
	/// <summary>
	/// Returns the type of the first active steering widget in array order, or JOYSTICK when none
	/// is active.
	/// </summary>
	public ScreenInputController.ETouchSteeringType SteerType
	{
		get { foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes) if(screenInput.Active) return screenInput.SteerType; return ScreenInputController.ETouchSteeringType.JOYSTICK; }
	}

	#endregion

	#region Init & Event methods

	private void Awake()
	{
		// With a Moga controller connected, the touch setup is switched off before any lookups
		// run.
		if(MogaInput.GetControllerState() == MogaInput.ControllerState.Connected)
		{
			gameObject.SetActive(false);
			this.enabled = false;
			return;
		}

		// Requires an object named UICamera in the scene.
		m_camUI = GameObject.Find("UICamera").camera;

		Transform child;

		// Matching is by exact name; children with other names are skipped, and a missing one
		// leaves its field null.
		for(int i = 0; i < m_btnThrottleButtonsContainer.transform.childCount; i++)
		{
			child = m_btnThrottleButtonsContainer.transform.GetChild(i);

			if(child.name == "ScaleButton") m_btnThrottleButtonsScale = child.GetComponent<UIButton>();
			else if(child.name == "MoveIcon") m_psThrottleButtonsMoveIcon = child.GetComponent<PackedSprite>();
			else if(child.name == "LockButton") m_btnThrottleButtonsLock = child.GetComponent<UIStateToggleBtn>();
		}

		for(int i = 0; i < m_btnSteeringButtonsContainer.transform.childCount; i++)
		{
			child = m_btnSteeringButtonsContainer.transform.GetChild(i);
			
			if(child.name == "ScaleButton") m_btnSteerButtonsScale = child.GetComponent<UIButton>();
			else if(child.name == "MoveIcon") m_psSteerButtonsMoveIcon = child.GetComponent<PackedSprite>();
			else if(child.name == "LockButton") m_btnSteerButtonsLock = child.GetComponent<UIStateToggleBtn>();
		}
	}

	private void Start()
	{
		// Start repeats the controller check before touching any widget.
		if(MogaInput.GetControllerState() == MogaInput.ControllerState.Connected)
		{
			gameObject.SetActive(false);
			this.enabled = false;
			return;
		}

		// Only the ConfigControls scene gets the editable setup flow; any other scene shows the
		// chosen widgets read-only.
		if(Application.loadedLevelName == "ConfigControls")
		{
			// Saved types default to JOYSTICK and SCREEN when no preference exists yet.
			m_optionsSteering.Setup((ScreenInputController.ETouchSteeringType)PlayerPrefs.GetInt("RAB_SteeringType", (int)ScreenInputController.ETouchSteeringType.JOYSTICK));
			m_optionsThrottleBrake.Setup((ScreenInputController.ETouchThrottleBrakeType)PlayerPrefs.GetInt("RAB_ThrottleType", (int)ScreenInputController.ETouchThrottleBrakeType.SCREEN));

			// These handlers are invoked by name, so the strings must match the private method
			// names below.
			m_btnNext.scriptWithMethodToInvoke = this;
			m_btnNext.methodToInvoke = "gotoThis";

			m_btnReset.scriptWithMethodToInvoke = this;
			m_btnReset.methodToInvoke = "resetToDefaults";
		}
		else
		{
			// Outside the setup scene, the widgets, frames and drag area are disabled, and the
			// car's ScreenInputController is told to reread the control types.
			SetEditable(false);

			foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
				screenInput.Editable = false;
			
			foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
				screenInput.Editable = false;

			m_uiDragArea.gameObject.SetActive(false);

			RealCarMovementController.Instance.gameObject.GetComponent<ScreenInputController>().UpdateControlTypes();
		}
	}

	#endregion

	#region External Methods

	/// <summary>
	/// Switches every widget between editable and fixed, and registers or removes the scale and
	/// lock delegates to match.
	/// </summary>
	public void SetEditable(bool edit)
	{
		foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
			screenInput.Editable = edit;
		
		foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
			screenInput.Editable = edit;

		if(edit) addEvents();
		else removeEvents();

		// BUTTONS is the only option that shows the shared container frame; any other choice
		// or a non-editable screen keeps it hidden.
		bool lockIt = edit && m_optionsSteering.GetCurrentEnumState() == (int)ScreenInputController.ETouchSteeringType.BUTTONS;
		LockSteeringButtons(lockIt);

		lockIt = edit  && m_optionsThrottleBrake.GetCurrentEnumState() == (int)ScreenInputController.ETouchThrottleBrakeType.BUTTONS;
		LockThrottleButtons(lockIt);
	}

	/// <summary>
	/// Shows or hides the steering frame with its scale, move and lock handles, and sets each
	/// widget's Locked flag; the lock toggle goes to state 0 when shown and 1 when hidden. Showing
	/// refits the frames through updateLocks; hiding destroys the frame's collider.
	/// </summary>
	public void LockSteeringButtons(bool lockIt)
	{
		foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
			screenInput.Locked = lockIt;

		m_btnSteeringButtonsContainer.renderer.enabled = lockIt;
		m_btnSteeringButtonsContainer.controlIsEnabled = lockIt;
		m_btnSteerButtonsScale.gameObject.SetActive(lockIt);
		m_psSteerButtonsMoveIcon.gameObject.SetActive(lockIt);
		m_btnSteerButtonsLock.gameObject.SetActive(lockIt);
		m_btnSteerButtonsLock.SetState(lockIt ? 0 : 1);

		if(lockIt) updateLocks();
		else { if(m_btnSteeringButtonsContainer.collider != null) Destroy(m_btnSteeringButtonsContainer.collider); }
	}

	/// <summary>
	/// Throttle counterpart of LockSteeringButtons; here too updateLocks refits the steering frame
	/// as well as the throttle one.
	/// </summary>
	public void LockThrottleButtons(bool lockIt)
	{
		foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
			screenInput.Locked = lockIt;

		m_btnThrottleButtonsContainer.renderer.enabled = lockIt;
		m_btnThrottleButtonsContainer.controlIsEnabled = lockIt;
		m_btnThrottleButtonsScale.gameObject.SetActive(lockIt);
		m_psThrottleButtonsMoveIcon.gameObject.SetActive(lockIt);
		m_btnThrottleButtonsLock.gameObject.SetActive(lockIt);
		m_btnThrottleButtonsLock.SetState(lockIt ? 0 : 1);

		if(lockIt) updateLocks();
		else { if(m_btnThrottleButtonsContainer.collider != null) Destroy(m_btnThrottleButtonsContainer.collider); }
	}
	
	/// <summary>
	/// Saves every widget's settings, reports the active steering and throttle types as an Input
	/// event, then writes PlayerPrefs to disk.
	/// </summary>
	public void SaveAll()
	{
		// "ERROR" is what gets reported when no widget of that kind is active.
		string throttleBrakeType = "ERROR";
		string steerType = "ERROR";
		
		foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
		{
			screenInput.SaveSettings();
			if(screenInput.Active) steerType = screenInput.SteerType.ToString();
		}
		
		foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
		{
			screenInput.SaveSettings();
			if(screenInput.Active) throttleBrakeType = screenInput.ThrottleBrakeType.ToString();
		}
		
		Dictionary<string,string> inputDict = new Dictionary<string, string>();
		inputDict.Add("ThrottleBrake", throttleBrakeType);
		inputDict.Add("Steer", steerType);
		AIPluginManager.TrackEvent("Input", inputDict);
		
		PlayerPrefs.Save();
	}

	#endregion

	#region Auxiliar Methods

	/// <summary>
	/// Registers the scale handlers on each widget's scale button and on the two frame scale
	/// buttons, and onLockButton on all lock buttons; widgets without a button are skipped.
	/// </summary>
	private void addEvents()
	{
		foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
		{
			if(screenInput.BtnScale != null) screenInput.BtnScale.AddInputDelegate(onScaleSteeringButtons);
			if(screenInput.BtnLock != null) screenInput.BtnLock.AddInputDelegate(onLockButton);
		}

		foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
		{
			if(screenInput.BtnScale != null) screenInput.BtnScale.AddInputDelegate(onScaleThrottleButtons);
			if(screenInput.BtnLock != null) screenInput.BtnLock.AddInputDelegate(onLockButton);
		}

		m_btnThrottleButtonsLock.AddInputDelegate(onLockButton);
		m_btnSteerButtonsLock.AddInputDelegate(onLockButton);

		m_btnSteerButtonsScale.AddInputDelegate(onScaleSteeringButtons);
		m_btnThrottleButtonsScale.AddInputDelegate(onScaleThrottleButtons);
	}

	/// <summary>
	/// Mirror of addEvents; every delegate added there is removed here.
	/// </summary>
	private void removeEvents()
	{
		foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
		{
			if(screenInput.BtnScale != null) screenInput.BtnScale.RemoveInputDelegate(onScaleSteeringButtons);
			if(screenInput.BtnLock != null) screenInput.BtnLock.RemoveInputDelegate(onLockButton);
		}
		
		foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
		{
			if(screenInput.BtnScale != null) screenInput.BtnScale.RemoveInputDelegate(onScaleThrottleButtons);
			if(screenInput.BtnLock != null) screenInput.BtnLock.RemoveInputDelegate(onLockButton);
		}
		
		m_btnThrottleButtonsLock.RemoveInputDelegate(onLockButton);
		m_btnSteerButtonsLock.RemoveInputDelegate(onLockButton);
		
		m_btnSteerButtonsScale.RemoveInputDelegate(onScaleSteeringButtons);
		m_btnThrottleButtonsScale.RemoveInputDelegate(onScaleThrottleButtons);
	}

	/// <summary>
	/// Combines two local coordinates into a sum; callers halve it to get the midpoint, e.g. 4 and
	/// -2 give 2, so offset 1.
	/// </summary>
	private float getCenteredSum(float x1, float x2)
	{
		return x1 + x2;
	}

	/// <summary>
	/// Fits each shared frame around its first two children. The size is the distance between their
	/// world positions plus the larger renderer size, divided by the frame's local scale, and the
	/// offset is half the sum of their local positions. Example: children at world x 4 and -2,
	/// widths 2 and 1.5, frame scale 0.5 give width (6 + 2) / 0.5 = 16.
	/// </summary>
	private void updateLocks()
	{
		Transform child1 = m_btnSteeringButtonsContainer.transform.GetChild(0);
		Transform child2 = m_btnSteeringButtonsContainer.transform.GetChild(1);
		
		float width = child1.position.x > child2.position.x ? child1.position.x - child2.position.x : child2.position.x - child1.position.x;
		float height = child1.position.y > child2.position.y ? child1.position.y - child2.position.y : child2.position.y - child1.position.y;
		float offsetX = getCenteredSum(child1.localPosition.x, child2.localPosition.x);
		float offsetY = getCenteredSum(child1.localPosition.y, child2.localPosition.y);
		
		float maxChildWidth = child1.renderer.bounds.size.x > child2.renderer.bounds.size.x ? child1.renderer.bounds.size.x : child2.renderer.bounds.size.x;
		float maxChildHeight = child1.renderer.bounds.size.y > child2.renderer.bounds.size.y ? child1.renderer.bounds.size.y : child2.renderer.bounds.size.y;
		
		m_btnSteeringButtonsContainer.width = (1.0f / m_btnSteeringButtonsContainer.transform.localScale.x) * (Mathf.Abs(width) + maxChildWidth);
		m_btnSteeringButtonsContainer.height = (1.0f / m_btnSteeringButtonsContainer.transform.localScale.y) * (Mathf.Abs(height) + maxChildHeight);
		
		m_btnSteeringButtonsContainer.offset.x = offsetX / 2.0f;
		m_btnSteeringButtonsContainer.offset.y = offsetY / 2.0f;

		m_btnSteeringButtonsContainer.UpdateUVs();
		m_btnSteeringButtonsContainer.UpdateCamera();
		
		// Rebuilds the frame collider to match the new size, with its center at z -3.
		StartCoroutine(ResetCollider(m_btnSteeringButtonsContainer.gameObject, true));

		// The move icon goes at the frame center at z -1; for steering, the scale handle sits at
		// the top-right corner and the lock at the top-left.
		m_psSteerButtonsMoveIcon.transform.localPosition = new Vector3(m_btnSteeringButtonsContainer.offset.x, m_btnSteeringButtonsContainer.offset.y, -1.0f);
		m_btnSteerButtonsScale.transform.localPosition = m_psSteerButtonsMoveIcon.transform.localPosition + new Vector3(m_btnSteeringButtonsContainer.width / 2.0f, m_btnSteeringButtonsContainer.height / 2.0f, 0.0f);
		m_btnSteerButtonsLock.transform.localPosition = m_psSteerButtonsMoveIcon.transform.localPosition + new Vector3(-m_btnSteeringButtonsContainer.width / 2.0f, m_btnSteeringButtonsContainer.height / 2.0f, 0.0f);

		child1 = m_btnThrottleButtonsContainer.transform.GetChild(0);
		child2 = m_btnThrottleButtonsContainer.transform.GetChild(1);
		
		width = child1.position.x > child2.position.x ? child1.position.x - child2.position.x : child2.position.x - child1.position.x;
		height = child1.position.y > child2.position.y ? child1.position.y - child2.position.y : child2.position.y - child1.position.y;
		offsetX = getCenteredSum(child1.localPosition.x, child2.localPosition.x);
		offsetY = getCenteredSum(child1.localPosition.y, child2.localPosition.y);
		
		maxChildWidth = child1.renderer.bounds.size.x > child2.renderer.bounds.size.x ? child1.renderer.bounds.size.x : child2.renderer.bounds.size.x;
		maxChildHeight = child1.renderer.bounds.size.y > child2.renderer.bounds.size.y ? child1.renderer.bounds.size.y : child2.renderer.bounds.size.y;
		
		m_btnThrottleButtonsContainer.width = (1.0f / m_btnThrottleButtonsContainer.transform.localScale.x) * (Mathf.Abs(width) + maxChildWidth);
		m_btnThrottleButtonsContainer.height = (1.0f / m_btnThrottleButtonsContainer.transform.localScale.y) * (Mathf.Abs(height) + maxChildHeight);
		
		m_btnThrottleButtonsContainer.offset.x =  offsetX / 2.0f;
		m_btnThrottleButtonsContainer.offset.y =  offsetY / 2.0f;
		
		m_btnThrottleButtonsContainer.UpdateUVs();
		m_btnThrottleButtonsContainer.UpdateCamera();
		
		StartCoroutine(ResetCollider(m_btnThrottleButtonsContainer.gameObject, true));

		// Throttle handles are mirrored, with scale at the top-left and lock at the top-right,
		// which is why onScaleThrottleButtons passes xFactor -1.
		m_psThrottleButtonsMoveIcon.transform.localPosition = new Vector3(m_btnThrottleButtonsContainer.offset.x, m_btnThrottleButtonsContainer.offset.y, -1.0f);
		m_btnThrottleButtonsScale.transform.localPosition = m_psThrottleButtonsMoveIcon.transform.localPosition + new Vector3(-m_btnThrottleButtonsContainer.width / 2.0f, m_btnThrottleButtonsContainer.height / 2.0f, 0.0f);
		m_btnThrottleButtonsLock.transform.localPosition = m_psThrottleButtonsMoveIcon.transform.localPosition + new Vector3(m_btnThrottleButtonsContainer.width / 2.0f, m_btnThrottleButtonsContainer.height / 2.0f, 0.0f);
	}
	
	/// <summary>
	/// Replaces colObj's collider with a new BoxCollider, keeping its center x and y; the center z
	/// is -3 for a frame (parent true) and -1 otherwise.
	/// </summary>
	private IEnumerator ResetCollider(GameObject colObj, bool parent = false)
	{
		if(colObj.collider != null) Destroy(colObj.collider);
		
		// Waiting for the end of the frame lets Destroy finish, since it is deferred and a second
		// collider can't be added while the old one remains. A reset started in the same frame may
		// have added the new one already.
		yield return new WaitForEndOfFrame();
		
		if(colObj.collider == null) colObj.AddComponent<BoxCollider>();
		// If another reset already added a collider, it must be a BoxCollider for this cast.
		BoxCollider colNew = (BoxCollider)colObj.collider;
		Vector3 center = colNew.center;
		center.z = parent ? -3 : -1;
		colNew.center = center;
	}

	#endregion

	#region Event methods
	
	/// <summary>
	/// Press and drag scale the object that owns the scale handle; release, release-off or tap
	/// rebuild that object's collider at its new size.
	/// </summary>
	private void onScaleSteeringButtons(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			setScaling(ptr.devicePos, ptr.targetObj.transform.parent, ptr.targetObj.transform, 1.0f);
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			StartCoroutine(ResetCollider(ptr.targetObj.transform.parent.gameObject, false));
		}
	}
	
	/// <summary>
	/// Throttle version; xFactor -1 flips the horizontal test because its scale handle is on the
	/// left.
	/// </summary>
	private void onScaleThrottleButtons(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			setScaling(ptr.devicePos, ptr.targetObj.transform.parent, ptr.targetObj.transform, -1.0f);
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			StartCoroutine(ResetCollider(ptr.targetObj.transform.parent.gameObject, false));
		}
	}
	
	/// <summary>
	/// Grows or shrinks the container in small steps within one pointer event. It shrinks only when
	/// the pointer lies both inward of the handle on x (left for steering, right for throttle) and
	/// below it. Any other position grows it, including an exact tie, since Mathf.Sign(0) is 1.
	/// </summary>
	private void setScaling(Vector3 devicePos, Transform container, Transform scaleBtn, float xFactor)
	{
		Vector3 point = m_camUI.ScreenToWorldPoint(devicePos);
		point.z = container.position.z;
		
		float dirX = Mathf.Sign(point.x - scaleBtn.position.x) * xFactor;
		float dirY = Mathf.Sign(point.y - scaleBtn.position.y);
		float sign = 1.0f;

		if(dirX < 0.0f && dirY < 0.0f) sign = -1.0f;

		int iterations = 0;
		
		// Each pass moves the scale 1/30 of the way to 1.2 or 0.2, so 1.0 growing becomes about
		// 1.0067; x and y are clamped together to [0.2, 1.2], and z stays 1.
		while(true)
		{
			Vector3 scaler;
			if(sign > 0.0f) scaler = Vector3.Lerp(container.localScale, Vector3.one * 1.2f, 1.0f / 30.0f);
			else scaler = Vector3.Lerp(container.localScale, Vector3.one * 0.2f, 1.0f / 30.0f);
			scaler.z = 1.0f;
			
			bool stopScaling = false;
			
			if(scaler.x <= 0.2f)
			{
				scaler.x = 0.2f;
				scaler.y = 0.2f;
				stopScaling = true;
			}
			
			if(scaler.x >= 1.2f)
			{
				scaler.x = 1.2f;
				scaler.y = 1.2f;
				stopScaling = true;
			}
			
			container.localScale = scaler;
			
			// The loop continues only while the pointer is within m_fScaleStopThreshold of the
			// scale handle on both axes; the handle's world position is reread each pass as the
			// scale moves it.
			if(scaleBtn.position.x - m_fScaleStopThreshold >= point.x || scaleBtn.position.x + m_fScaleStopThreshold <= point.x) stopScaling = true;
			if(scaleBtn.position.y - m_fScaleStopThreshold >= point.y || scaleBtn.position.y + m_fScaleStopThreshold <= point.y) stopScaling = true;

			iterations++;
			if(iterations > MAX_SCALE_ITERATIONS || stopScaling) break;
		}
	} 
	
	/// <summary>
	/// On a tap, toggles the frame that owns the tapped lock button, passing true when the toggle's
	/// state name is "False". Lock buttons under the two shared containers have no
	/// UIScreenInputBase parent, so they are matched by container name instead.
	/// </summary>
	private void onLockButton(ref POINTER_INFO ptr)
	{	
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{		
			UIScreenInputBase parent = ptr.targetObj.transform.parent.GetComponent<UIScreenInputBase>();

			if(parent == null)
			{
				if(ptr.targetObj.transform.parent.name == "00_BtnContainerSteer")
					LockSteeringButtons(m_btnSteerButtonsLock.StateName == "False");
				else if(ptr.targetObj.transform.parent.name == "00_BtnContainerThrottle")
					LockThrottleButtons(m_btnThrottleButtonsLock.StateName == "False");

				return;
			}

			UIStateToggleBtn btn = parent.BtnLock;

			if(parent is UIScreenThrottleInput)
				LockThrottleButtons(btn.StateName == "False");
			else if(parent is UIScreenSteerInput)
				LockSteeringButtons(btn.StateName == "False");
		}
	}

	/// <summary>
	/// Runs from Next. It shows the overlay panel and rewires the bottom buttons for it, with Reset
	/// now resetting only active widgets. It then applies the chosen types to every widget and
	/// rebuilds the colliders of the active ones.
	/// </summary>
	private void gotoThis()
	{
		transform.parent.GetComponent<UIPanelManager>().BringInImmediate((int)UIPanelID.PANEL3D_OVERLAY);

		m_btnBack.scriptWithMethodToInvoke = this;
		m_btnBack.methodToInvoke = "gotoSelection";

		m_btnTest.scriptWithMethodToInvoke = this;
		m_btnTest.methodToInvoke = "testDrive";

		m_btnQuit.scriptWithMethodToInvoke = this;
		m_btnQuit.methodToInvoke = "askForMenu";

		m_btnReset.scriptWithMethodToInvoke = this;
		m_btnReset.methodToInvoke = "resetPositionAndScale";


		foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
		{
			screenInput.SetState(m_optionsSteering.GetCurrentEnumState());
			if(screenInput.Active) StartCoroutine(ResetCollider(screenInput.gameObject, false));
		}

		foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
		{
			screenInput.SetState(m_optionsThrottleBrake.GetCurrentEnumState());
			if(screenInput.Active) StartCoroutine(ResetCollider(screenInput.gameObject, false));
		}

		// Editing is allowed only in the ConfigControls scene.
		m_bEditable = (Application.loadedLevelName == "ConfigControls");
		SetEditable(m_bEditable);
	}

	/// <summary>
	/// Runs from Back: restores Reset to resetToDefaults and returns to the selection panel.
	/// </summary>
	private void gotoSelection()
	{
		m_btnReset.scriptWithMethodToInvoke = this;
		m_btnReset.methodToInvoke = "resetToDefaults";
		// Next adds the input delegates again, so they are removed here.
		removeEvents();
		transform.parent.GetComponent<UIPanelManager>().BringInImmediate((int)UIPanelID.PANEL3D_CONTROLS);
	}
	
	/// <summary>
	/// Resets the option lists to JOYSTICK and SCREEN, and resets the position and scale of every
	/// widget, active or not.
	/// </summary>
	private void resetToDefaults()
	{
		Debug.Log("Reset");
		m_optionsSteering.Setup(ScreenInputController.ETouchSteeringType.JOYSTICK);
		m_optionsThrottleBrake.Setup(ScreenInputController.ETouchThrottleBrakeType.SCREEN);

		foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
			screenInput.ResetPositionAndScale();

		foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
			screenInput.ResetPositionAndScale();
	}

	/// <summary>
	/// Resets only the active widgets, then shows or hides the shared frames again so that
	/// updateLocks refits them to the reset layout.
	/// </summary>
	private void resetPositionAndScale()
	{
		Debug.Log("Reset active Pos & Scale");
		foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
		{
			if(screenInput.Active) screenInput.ResetPositionAndScale();
		}
		
		foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
		{
			if(screenInput.Active) screenInput.ResetPositionAndScale();
		}

		bool lockIt = m_bEditable && m_optionsSteering.GetCurrentEnumState() == (int)ScreenInputController.ETouchSteeringType.BUTTONS;
		LockSteeringButtons(lockIt);
		
		lockIt = m_bEditable  && m_optionsThrottleBrake.GetCurrentEnumState() == (int)ScreenInputController.ETouchThrottleBrakeType.BUTTONS;
		LockThrottleButtons(lockIt);	
	}
	
	/// <summary>
	/// Toggles test drive. Entering hides Test and Reset, makes Back call testDrive to leave, fixes
	/// the widgets and hands the chosen types to the car's ScreenInputController. Leaving stops the
	/// car and its effects, puts it back at (0, 0, -80) with zero rotation, and restores Back and
	/// Quit.
	/// </summary>
	private void testDrive()
	{
		m_bTestDrive = !m_bTestDrive;
		m_btnTest.gameObject.SetActive(!m_bTestDrive);
		m_btnReset.gameObject.SetActive(!m_bTestDrive);

		if(m_bTestDrive)
		{
			m_btnBack.scriptWithMethodToInvoke = this;
			m_btnBack.methodToInvoke = "testDrive";
		}
		else
		{
			RealCarMovementController.Instance.StopCar();
			RealCarMovementController.Instance.FXController.StopAllFX();
			RealCarMovementController.Instance.transform.position = new Vector3(0.0f, 0.0f, -80.0f);
			RealCarMovementController.Instance.transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);

			m_btnBack.scriptWithMethodToInvoke = this;
			m_btnBack.methodToInvoke = "gotoSelection";

			m_btnQuit.scriptWithMethodToInvoke = this;
			m_btnQuit.methodToInvoke = "askForMenu";
		}

		// m_bEditable and the car's ControlsEnabled are flipped rather than assigned, so each call
		// undoes the previous one; the drag area is shown only while editing.
		m_bEditable = !m_bEditable;
		if(m_uiDragArea != null) m_uiDragArea.gameObject.SetActive(m_bEditable);

		if(m_bTestDrive)
		{
			SetEditable(m_bEditable);

			foreach(UIScreenSteerInput screenInput in m_arrSteeringTypes)
				screenInput.Editable = !m_bTestDrive;
			
			foreach(UIScreenThrottleInput screenInput in m_arrThrottleBrakeTypes)
				screenInput.Editable = !m_bTestDrive;

			RealCarMovementController.Instance.gameObject.GetComponent<ScreenInputController>().UpdateControlTypes();
		}
		else
		{
			SetEditable(m_bEditable);
		}

		RealCarMovementController.Instance.FXController.FXType = CarFXController.EFXType.STREET;
		RealCarMovementController.Instance.ControlsEnabled = !RealCarMovementController.Instance.ControlsEnabled;
	}

	/// <summary>
	/// Saves everything, then loads MainMenu on the first start (a missing flag counts as first) or
	/// when no previous scene is recorded, clearing the flag; otherwise it returns to the last
	/// loaded scene.
	/// </summary>
	private void askForMenu()
	{
		SaveAll();

		if(PlayerPrefs.GetInt("RAB_FirstStart", 1) == 1 || string.IsNullOrEmpty(UIBtnLoadSceneGalvomex.LastLoadedScene))
		{
			PlayerPrefs.SetInt("RAB_FirstStart", 0);
			LoadingScreen.Load("MainMenu");
		}
		else
		{
			LoadingScreen.Load(UIBtnLoadSceneGalvomex.LastLoadedScene);
		}
	}

	#endregion

}
