/*
 * Rotates the object by single-finger drag, then lets the spin decay frame by frame until it
 * stops.
 */
using UnityEngine;



public class ModelSpin: MonoBehaviour {
	
	public float rotationRate = 0.2f;
	
	private float rotationDampening = 0.95f;
	
	private Quaternion originalRotation;
	
	private Vector2 lastTouchPos;
	
	private int staticTouchCount = 0;
	
	private float rotationSpeedX = 0;
	
	private float rotationSpeedY = 0;
	
	private bool touchSpinActive = false;
	
	
	void Start() {
		originalRotation = transform.rotation;
	}
	
	void Update() {
		if(Input.touchCount == 1) 
		{
			Touch touch = Input.touches[0];
			
			touchSpinActive = true;
			
			if(touch.phase == TouchPhase.Moved) 
			{
				staticTouchCount = 0;
	
				// Speed is the pixel change since the last frame times rotationRate; for example,
				// a 10-pixel drag at 0.2 turns 2 degrees per frame.
				rotationSpeedX = (touch.position.x - lastTouchPos.x) * rotationRate;
				rotationSpeedY = (touch.position.y - lastTouchPos.y) * rotationRate;
				
				lastTouchPos.x = touch.position.x;
				lastTouchPos.y = touch.position.y;
	
			} 
			else if(touch.phase == TouchPhase.Began) {
				lastTouchPos.x = touch.position.x;
				lastTouchPos.y = touch.position.y;
			}
			else if(touch.phase == TouchPhase.Stationary) {
				staticTouchCount++;
				
				// A finger held still for more than one frame stops the spin.
				if(staticTouchCount > 1)
					touchSpinActive = false;
			}
			else if(touch.phase == TouchPhase.Ended) {
				if(staticTouchCount > 0) {
					staticTouchCount = 0;
					touchSpinActive = false;
				}
			}
		}
		
		if(touchSpinActive) {
			transform.Rotate (rotationSpeedY, rotationSpeedX, 0, Space.World);
			
			// Speed shrinks by 5% each frame. The spin stops when both squared speeds fall below
			// 0.05, which is under about 0.22 degrees per frame.
			rotationSpeedX *= rotationDampening;
			rotationSpeedY *= rotationDampening;
			
			if(rotationSpeedX * rotationSpeedX < (0.05) && rotationSpeedY * rotationSpeedY < (0.05))
				touchSpinActive = false;
		}
	}
}
