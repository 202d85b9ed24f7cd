/*
 * Makes an on-screen 3D controller model mirror the physical pad read through MogaInput. Awake
 * caches the two body models, the detecting plane and the light, and registers every button and
 * axis with MogaInput. Each frame, Update checks the connection. On the first connected frame it
 * shows either the Pro model or the standard model, looks up that model's part objects and sets
 * padFound, so the lookup runs once per connection. While padFound is set, mogaUpdate moves
 * sticks, triggers, D-pad and buttons. On disconnect, Update dims the light, shows the detecting
 * plane, resets both body rotations and clears padFound, so the next connection detects the model
 * again.
 */
using UnityEngine;

[AddComponentMenu("Player/C# Script Version")]
public class CharacterMovement : MonoBehaviour {
	
	
	/// <summary>
	/// Part references for whichever model is shown; they stay unassigned until Update's first
	/// connected frame, which is why mogaUpdate only runs once padFound is true.
	/// </summary>
	GameObject aButton; 
	GameObject bButton;
	
	GameObject xButton;
	GameObject yButton;
	
	GameObject startButton;
	GameObject selectButton;
	
	GameObject leftNub;
	GameObject rightNub;
	/// <summary>
	/// Origin markers are looked up only for the standard model, where sticks slide and snap back
	/// to these positions; the Pro sticks rotate instead.
	/// </summary>
	GameObject rightNubOrigin;
	GameObject leftNubOrigin;
	
	GameObject mogaCtrl;
	GameObject mogaCtrlPro;
	
	GameObject l1button;
	GameObject r1button;
	/// <summary>
	/// Only the Pro branch assigns l2button and r2button; on the standard model l1button and
	/// r1button hold the "Left_Trigger" and "Right_Trigger" objects.
	/// </summary>
	GameObject l2button;
	GameObject r2button;
	
	GameObject detectingPlane;
	/// <summary>
	/// Only assigned and only used for the Pro model.
	/// </summary>
	GameObject dPadBaseX;
	GameObject dPadBaseY;
	GameObject sceneLighting;
	
	/// <summary>
	/// Rotation of the standard body captured in Awake; it is also used to reset the Pro body, so
	/// both bodies return to the same orientation.
	/// </summary>
	Quaternion startRotation;
	
	bool mogaPro;
	/// <summary>
	/// True once the part lookup for the current connection has run; cleared on disconnect.
	/// </summary>
	bool padFound = false;
	
	/// <summary>
	/// On the Pro model these accumulate stick tilt in degrees, kept within ±20. On the standard
	/// model they are overwritten each frame with that frame's slide distance.
	/// </summary>
	float Nub1Vertical;
	float Nub1Horizontal;
	float Nub2Vertical;
	float Nub2Horizontal;
	
	void Awake()
	{
		
		// Keeps the display on while the app runs, even without touch input.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// GameObject.Find returns only active objects, so both bodies are found here, before
		// showMogaProController deactivates one of them; the kept references are what SetActive
		// later toggles.
		mogaCtrl = GameObject.Find("Controller_Model");
		mogaCtrlPro = GameObject.Find("Controller_Model_Pro");
		detectingPlane = GameObject.Find("Detecting");
		startRotation = mogaCtrl.transform.rotation;
		
		//Find our lighting
		sceneLighting = GameObject.Find("Directional light");
		

		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_A, MogaKeyCode.ANDROID_BUTTON_A);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_B, MogaKeyCode.ANDROID_BUTTON_B);
		
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_X, MogaKeyCode.ANDROID_BUTTON_X);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_Y, MogaKeyCode.ANDROID_BUTTON_Y);

		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_START, MogaKeyCode.ANDROID_BUTTON_START);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_SELECT, MogaKeyCode.ANDROID_BUTTON_SELECT);

		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_L2, MogaKeyCode.ANDROID_BUTTON_L2);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_R2, MogaKeyCode.ANDROID_BUTTON_R2);

		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_L1, MogaKeyCode.ANDROID_BUTTON_L1);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_R1, MogaKeyCode.ANDROID_BUTTON_R1);

		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_L3, 106);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_R3, 107);

		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_UP, MogaKeyCode.ANDROID_BUTTON_UP);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_DOWN, MogaKeyCode.ANDROID_BUTTON_DOWN);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_LEFT, MogaKeyCode.ANDROID_BUTTON_LEFT);
		MogaInput.RegisterInputKey((KeyCode)MogaKeyCode.BUTTON_RIGHT, MogaKeyCode.ANDROID_BUTTON_RIGHT);

		MogaInput.RegisterInputAxis("Horizontal", MogaAxis.X);
		MogaInput.RegisterInputAxis("Vertical", MogaAxis.Y);
		
		MogaInput.RegisterInputAxis("LookHorizontal", MogaAxis.Z);
		MogaInput.RegisterInputAxis("LookVertical", MogaAxis.RZ);
		
		MogaInput.RegisterInputAxis("L2", MogaAxis.LTRIGGER);
		MogaInput.RegisterInputAxis("R2", MogaAxis.RTRIGGER);
		
	}
	
	void Update()
	{
	
		if(MogaInput.GetControllerState()==MogaConnectionStatus.CONNECTED)
		
		{
			
			// Connected: hide the detecting plane and raise the light from the disconnected level
			// of 0.4.
			detectingPlane.renderer.enabled = false;
			sceneLighting.light.intensity = 0.98f;
			
			
			// The padFound guard limits the part lookup to one frame per connection. A version
			// that matches neither branch leaves padFound false, so mogaUpdate is skipped.
			if(MogaInput.GetControllerSupportedVersion()==MogaController.VERSION_MOGA_PRO && padFound==false)
			{
				mogaPro = true;
				
				// The chosen model is activated before the part lookups, because Find cannot see
				// children of an inactive model.
				showMogaProController(true);
				
				leftNub = GameObject.Find("Left_Nub_Pro");
				rightNub = GameObject.Find("Right_Nub_Pro");
				
				dPadBaseX = GameObject.Find("DPadX");
				dPadBaseY = GameObject.Find("DPadY");
				
				aButton = GameObject.Find("A_Pro");
				bButton = GameObject.Find("B_Pro");
				xButton = GameObject.Find("X_Pro");
				yButton = GameObject.Find("Y_Pro");
				
				startButton = GameObject.Find("Start_Pro");
				selectButton = GameObject.Find("Select_Pro");
				
				
				l1button = GameObject.Find("L1_Pro");
				r1button = GameObject.Find("R1_Pro");
				
				l2button = GameObject.Find("L2_Pro");
				r2button = GameObject.Find("R2_Pro");
				
				padFound = true;
			}
			
			else if(MogaInput.GetControllerSupportedVersion()==MogaController.VERSION_MOGA  && padFound==false)
			{
				
				mogaPro = false;
				
				showMogaProController(false);
				
				aButton = GameObject.Find("A");
				bButton = GameObject.Find("B");
				xButton = GameObject.Find("X");
				yButton = GameObject.Find("Y");
				
				startButton = GameObject.Find("Start");
				selectButton = GameObject.Find("Select");
				
				leftNub = GameObject.Find("Left_Stick");
				rightNub = GameObject.Find("Right_Stick");
				
				rightNubOrigin = GameObject.Find("RightNubOrigin");
				leftNubOrigin = GameObject.Find("LeftNubOrigin");
				
				l1button = GameObject.Find("Left_Trigger");
				r1button = GameObject.Find("Right_Trigger");
				
				padFound = true;
			}
			
			if(padFound)
			mogaUpdate();
		} 
		else
		{
			// Disconnected: restore the waiting look and clear padFound so the model is detected
			// again on reconnect.
			sceneLighting.light.intensity = 0.4f;
			padFound = false;
			detectingPlane.renderer.enabled = true;
			mogaCtrlPro.transform.rotation = startRotation;
			mogaCtrl.transform.rotation = startRotation;
		}
	}
	
	/// <summary>
	/// Precondition: the part references for the active model are set, and for the standard model
	/// the nub origin markers are also set.
	/// </summary>
	void mogaUpdate()
	{
	
		//SETTING THE SENSOR CONTROLLED STICKS
		
		if(MogaInput.GetAxis("Horizontal")==0 && MogaInput.GetAxis("Vertical")==0)
		{
				// Both left-stick axes are exactly zero: the Pro nub takes the body's rotation
				// again, and the standard nub jumps back to its origin marker.
				if(mogaPro)
				{
					leftNub.transform.rotation = mogaCtrlPro.transform.rotation;	
				}
				else
				{
					leftNub.transform.position = leftNubOrigin.transform.position;
				}
		}
		else
		{
			
			if(mogaPro)
			{
			// Pro tilt grows by axis × 100 × 0.02, which is 2 degrees per frame at full
			// deflection. For example, an axis of 0.5 adds 1 degree per frame, so the ±20 limit is
			// reached after 20 frames. Horizontal is subtracted, so its sign is inverted.
			Nub1Horizontal -= (MogaInput.GetAxis("Horizontal") * 100) * 0.02f;
			Nub1Vertical += (MogaInput.GetAxis("Vertical") * 100) * 0.02f;
			
			// The clamp keeps the accumulated angle from growing while the stick is held at full
			// deflection.
			Nub1Vertical = ClampAngle (Nub1Vertical, -20f, 20f);
			Nub1Horizontal = ClampAngle (Nub1Horizontal, -20f, 20f);
			
	        Quaternion rot = Quaternion.Euler (Nub1Vertical, Nub1Horizontal, 0);
	        
	        // The local tilt is multiplied onto the body rotation, so the nub stays aligned with
	        // the body as it moves.
	        leftNub.transform.rotation = mogaCtrlPro.transform.rotation *rot; 
			}
			
			else
			{
				// Standard slide distance is axis × deltaTime; at 60 fps a full push moves about
				// 0.0167 units per frame. Translate is relative, so the stick keeps drifting while
				// it is held and only snaps back when both axes return to zero.
				Nub1Vertical = -MogaInput.GetAxis("Vertical")* 1 * Time.deltaTime;
				Nub1Horizontal = MogaInput.GetAxis("Horizontal")* 1 * Time.deltaTime;
				
				leftNub.transform.Translate (Vector3.up * Nub1Vertical);
            	leftNub.transform.Translate (Vector3.left * Nub1Horizontal);
			}
	
		}
		
		//-----------------------------------------------
		
		if(MogaInput.GetAxis("LookHorizontal")==0 && MogaInput.GetAxis("LookVertical")==0)
		{
				// Right stick uses the same logic as the left, driven by the LookHorizontal and
				// LookVertical axes.
				if(mogaPro)
				{
					rightNub.transform.rotation = mogaCtrlPro.transform.rotation;
				}
				else
				{
					rightNub.transform.position = rightNubOrigin.transform.position;
				}
		}
		else
		{
			
			if(mogaPro)
			{
			// Same 2-degrees-per-frame accumulation as the left Pro stick, kept within ±20
			// degrees.
			Nub2Horizontal -= (MogaInput.GetAxis("LookHorizontal") * 100) * 0.02f;
			Nub2Vertical += (MogaInput.GetAxis("LookVertical") * 100) * 0.02f;
			
			Nub2Vertical = ClampAngle (Nub2Vertical, -20f, 20f);
			Nub2Horizontal= ClampAngle (Nub2Horizontal, -20f, 20f);
			
	        Quaternion rot = Quaternion.Euler (Nub2Vertical, Nub2Horizontal, 0);
	        
	        rightNub.transform.rotation = mogaCtrlPro.transform.rotation * rot; 
			}
			
			else 
			{
				// Same per-frame slide as the left standard stick, with vertical negated.
				Nub2Vertical = - MogaInput.GetAxis("LookVertical")* 1 * Time.deltaTime;
				Nub2Horizontal = MogaInput.GetAxis("LookHorizontal")* 1 * Time.deltaTime;
						
				rightNub.transform.Translate (Vector3.up * Nub2Vertical);
            	rightNub.transform.Translate (Vector3.left * Nub2Horizontal);	
			}
	
		}

		
		//SETTING THE CONTROLLER GRAPHICS	
		
		
		if(mogaPro) // ONLY CHANGE STICK GRAPHICS FOR PRO
		{
			// Stick clicks move the Pro nub 0.03 down its local Z on key down and back on key up.
			// The two moves balance only if each down is followed by its up.
			if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_L3))
			{
				leftNub.transform.Translate(0,0,-0.03f);	
			}
			
			if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_L3))
			{
				leftNub.transform.Translate(0,0,0.03f);
			}
			
			
			if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_R3))
			{
				rightNub.transform.Translate(0,0,-0.03f);
			}
			
			if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_R3))
			{
				rightNub.transform.Translate(0,0,0.03f);
			}
			
			// The trigger axis is scaled to 0–12.5 degrees. The model rotates by the change since
			// oldL2Value rather than to an absolute angle. For example, going from 5 to 7.5
			// rotates by -2.5 about Z, and releasing to 0 rotates back by +7.5.
			l2Trigger = MogaInput.GetAxis("L2")*12.5f;
				l2Trigger = Mathf.Clamp( l2Trigger, 0f, 12.5f);
		
				if(l2Trigger != oldL2Value)
				{
					if(l2Trigger > oldL2Value)
					{
						float angle = l2Trigger - oldL2Value;
						l2button.transform.Rotate(0, 0, -angle, Space.Self);
						oldL2Value =  l2Trigger;
					}
					
					else if(l2Trigger < oldL2Value)
					{
						float angle = oldL2Value - l2Trigger;
						l2button.transform.Rotate(0, 0, angle, Space.Self);
						oldL2Value = l2Trigger;
					}
				}
				
			// The right trigger works like the left, with its own remembered value in oldR2Value.
			r2Trigger = MogaInput.GetAxis("R2")*12.5f;
				r2Trigger = Mathf.Clamp(r2Trigger, 0f, 12.5f);
		
				if(r2Trigger != oldR2Value)
				{
					if(r2Trigger > oldR2Value)
					{
						float rangle = r2Trigger - oldR2Value;
						r2button.transform.Rotate(0, 0, -rangle, Space.Self);
						oldR2Value =  r2Trigger;
					}
					
					else if(r2Trigger < oldR2Value)
					{
						float rangle = oldR2Value - r2Trigger;
						r2button.transform.Rotate(0, 0, rangle, Space.Self);
						oldR2Value = r2Trigger;
					}
				}
				
			// Up and down tip dPadBaseX by 7.5 degrees about Z in opposite directions; left and
			// right tip dPadBaseY about X. Each key-up applies the opposite of its key-down.
			if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_UP))
			{
				dPadBaseX.transform.Rotate(0,0,-7.5f,Space.Self);
			}
			
			if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_UP))
			{
				dPadBaseX.transform.Rotate(0,0,7.5f,Space.Self);
			}
			
			if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_DOWN))
			{
				dPadBaseX.transform.Rotate(0,0,7.5f,Space.Self);
			}
			
			if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_DOWN))
			{
				dPadBaseX.transform.Rotate(0,0,-7.5f,Space.Self);
			}
			
			if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_LEFT))
			{
				dPadBaseY.transform.Rotate(7.5f,0,0,Space.Self);
			}
			
			if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_LEFT))
			{
				dPadBaseY.transform.Rotate(-7.5f,0,0,Space.Self);
			}
			
			if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_RIGHT))
			{
				dPadBaseY.transform.Rotate(-7.5f,0,0,Space.Self);
			}
			
			if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_RIGHT))
			{
				dPadBaseY.transform.Rotate(7.5f,0,0,Space.Self);
			}

		}
		
		// Face, start and select buttons, on both models, sink 0.03 along local Z while held.
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_A))
		{
			aButton.transform.Translate(0,0,-0.03f);	
		}
		
		if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_A))
		{
			aButton.transform.Translate(0,0,0.03f);
		}
		
		
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_B))
		{
			bButton.transform.Translate(0,0,-0.03f);
		}
		
		if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_B))
		{
			bButton.transform.Translate(0,0,0.03f);	
		}
		
		
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_X))
		{
			xButton.transform.Translate(0,0,-0.03f);	
		}
		
		if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_X))
		{
			xButton.transform.Translate(0,0,0.03f);
		}
		
		
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_Y))
		{
			yButton.transform.Translate(0,0,-0.03f);
		}
		
		if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_Y))
		{
			yButton.transform.Translate(0,0,0.03f);	
		}
		
		
		// Shoulder buttons move along local Y instead of Z.
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_L1))
		{
			l1button.transform.Translate(0,-0.03f,0);	
		}
		
		if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_L1))
		{
			l1button.transform.Translate(0,0.03f,0);	
		}

		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_R1))
		{
			r1button.transform.Translate(0,-0.03f,0);	
		}
		
		if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_R1))
		{
			r1button.transform.Translate(0,0.03f,0);
		}
		
		
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_SELECT))
		{
			selectButton.transform.Translate(0,0,-0.03f);
		}
		
		if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_SELECT))
		{
			selectButton.transform.Translate(0,0,0.03f);
		}
		
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_START))
		{
			startButton.transform.Translate(0,0,-0.03f);
		}
		
		if(MogaInput.GetKeyUp(MogaKeyCode.BUTTON_START))
		{
			startButton.transform.Translate(0,0,0.03f);	
		}
		
		// A and B must both register key-down in the same frame; this stops the active body's
		// rigidbody motion but keeps its orientation.
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_A) && MogaInput.GetKeyDown(MogaKeyCode.BUTTON_B) )
		{	
			if(mogaPro)
			{
				mogaCtrlPro.rigidbody.angularVelocity = Vector3.zero;
				mogaCtrlPro.rigidbody.velocity = Vector3.zero;
			}
			else
			{
				mogaCtrl.rigidbody.angularVelocity = Vector3.zero;
				mogaCtrl.rigidbody.velocity = Vector3.zero;
			}
		}
		
		// L1 and R1 pressed in the same frame also restore startRotation, in addition to stopping
		// the rigidbody.
		if(MogaInput.GetKeyDown(MogaKeyCode.BUTTON_L1) && MogaInput.GetKeyDown(MogaKeyCode.BUTTON_R1) )
		{	
			if(mogaPro)
			{
				mogaCtrlPro.transform.rotation = startRotation;
				mogaCtrlPro.rigidbody.angularVelocity = Vector3.zero;
				mogaCtrlPro.rigidbody.velocity = Vector3.zero;
			}
			else
			{
				mogaCtrl.transform.rotation = startRotation;
				mogaCtrl.rigidbody.angularVelocity = Vector3.zero;
				mogaCtrl.rigidbody.velocity = Vector3.zero;
			}
		}
		
	}
	
	/// <summary>
	/// Exactly one of the two body models is left active.
	/// </summary>
	void showMogaProController(bool showPad)
	{
		if(showPad)
		{
			mogaCtrl.SetActive(false);
			mogaCtrlPro.SetActive(true);
		}
		
		else
		{
			mogaCtrlPro.SetActive(false);
			mogaCtrl.SetActive(true);
		}
	}
	
	/// <summary>
	/// Wraps by 360 once for values beyond ±360, then clamps. For example, 370 becomes 10 and stays
	/// 10 within ±20, while 25 becomes 20.
	/// </summary>
	public static float ClampAngle (float angle, float min, float max) 
	{
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp(angle, min, max);
	}
	
	/// <summary>
	/// Last trigger angles already applied to the models, kept across frames; both start at 0, the
	/// released position.
	/// </summary>
	float r2Trigger;
	float oldR2Value=0;
	
	float l2Trigger;
	float oldL2Value=0;
	
}
