/*
 * Each frame, reads steering, throttle and brake from the MOGA gamepad into the latched base-class
 * properties, with the steering axis negated. Whenever the controller state changes to connected,
 * it registers the axis and button names again.
 */
using System.Linq;
using UnityEngine;

public class GamepadInputController : InputControllerBase {
	private int m_iCurrentMogaConnectionState;

	void Update(){
		SteeringAxis = -MogaInput.GetAxis("Steering Gamepad");
		Throttle	 = MogaInput.GetButton("Throttle Gamepad");
		Brake 		 = MogaInput.GetButton("Brake Gamepad");

		checkForMogaController();
	}
	
	private void checkForMogaController() {
		// Remapping runs only when the reported state differs from the cached one, so it happens
		// once per connection and not every frame.
		if(MogaInput.GetControllerState() != m_iCurrentMogaConnectionState) {
			m_iCurrentMogaConnectionState = MogaInput.GetControllerState();
			if(m_iCurrentMogaConnectionState == ControllerState.Connected) {
				updateMogaMapping();
			}
			
		}
	}

	private void updateMogaMapping() {
		Screen.sleepTimeout = -1;
		MogaInput.RegisterInputAxis("Steering Gamepad", MogaControllerAxis.X);
		MogaInput.RegisterInputButton("Throttle Gamepad", MogaControllerButton.A);
		MogaInput.RegisterInputButton("Brake Gamepad", MogaControllerButton.X);
		
		MogaInput.RegisterInputButton("Menu", MogaControllerButton.Start);
		MogaInput.RegisterInputButton("Reset Car", MogaControllerButton.Select);
	}
}
