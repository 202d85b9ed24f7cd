/*
 * Each frame, feeds keyboard axes and buttons into the latched base properties, with steering
 * negated.
 */
using UnityEngine;

public class KeyboardInputController : InputControllerBase {

	void Start(){

	}

	void Update(){
		SteeringAxis = -Input.GetAxis("Steering Keyboard");
		Throttle	 =  Input.GetButton("Throttle Keyboard");
		Brake 		 =  Input.GetButton("Brake Keyboard");
	}
}
