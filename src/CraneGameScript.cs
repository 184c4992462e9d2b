/*
 * Drives a crane whose buttons move a rigidbody's local position within a square area. FixedUpdate
 * reads the button states, and Update copies the resulting x and z onto two bars and a sphere.
 * Pressing down starts a coroutine that lowers the mover and raises it again through the shared
 * dist field, which FixedUpdate writes into y. doingCraneDip blocks a second dip until the first
 * finishes. Two looping servo sounds are created on enable, made audible only while moving or
 * dipping, and destroyed on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CraneGameScript : MonoBehaviour {
	public GameObject xBar;
	public GameObject zBar;

	public GameObject sphere;

	public BayonVehicleButton forwardButton;
	public BayonVehicleButton backwardButton;
	public BayonVehicleButton leftButton;
	public BayonVehicleButton rightButton;
	public BayonVehicleButton downButton;

	public SpringJoint craneJoint;
	public Rigidbody craneMover;
	/// <summary>
	/// True from the moment a dip starts until the coroutine's last step, so holding down never
	/// stacks dips.
	/// </summary>
	private bool doingCraneDip;
	
	private AudioSource servoSound; 
	private AudioSource dipServoSound;

	public float craneBounds = 64.0f;

	/// <summary>
	/// Current dip depth; FixedUpdate sets y to its negative, so a depth of 7.5 puts the mover at y
	/// = -7.5.
	/// </summary>
	private float dist;

	public float craneMoveSpeed = 4.0f;

	void OnEnable() {
		// Both loops start muted and only their volume changes later; the different pitches (0.25
		// and 0.5) tell horizontal motion from dipping.
		servoSound = AudioController.instance.PlayMovingPositioned(SoundEnum.ServoLoop,transform,null,1.0f);
		servoSound.loop = true;
		servoSound.volume = 0.0f;
		servoSound.pitch = 0.25f;
				
		dipServoSound = AudioController.instance.PlayMovingPositioned(SoundEnum.ServoLoop,transform,null,1.0f);
		dipServoSound.loop = true;
		dipServoSound.volume = 0.0f;
		dipServoSound.pitch = 0.5f;
	}

	void OnDisable() {
		// Clearing the flag and depth means the crane comes back level and able to dip on the next
		// enable.
		doingCraneDip = false;
		dist = 0.0f;
		if(servoSound != null) {
			Destroy(servoSound.gameObject);
		}
		if(dipServoSound != null) {
			Destroy(dipServoSound.gameObject);
		}
	}

	void Update() {
		xBar.transform.localPosition = craneMover.transform.localPosition.x*Vector3.right;
		zBar.transform.localPosition = craneMover.transform.localPosition.z*Vector3.forward;
		sphere.transform.localPosition = craneMover.transform.localPosition.z*Vector3.forward + craneMover.transform.localPosition.x*Vector3.right;
	}

	void FixedUpdate() {
		Vector3 dir = Vector3.zero;

		// Forward lowers z and left raises x, so each button moves opposite to the positive local
		// axis it changes.
		if(forwardButton.buttonPressed) {
			dir.z -= 1.0f;
		}
		if(backwardButton.buttonPressed) {
			dir.z += 1.0f;
		}
		if(leftButton.buttonPressed) {
			dir.x += 1.0f;
		}
		if(rightButton.buttonPressed) {
			dir.x -= 1.0f;
		}

		// One button gives sqrMagnitude 1, and a diagonal gives 2; an opposing pair cancels to 0
		// and keeps the servo silent.
		if(dir.sqrMagnitude >= 1.0f) {
			servoSound.volume = 0.5f;
		} else {
			servoSound.volume = 0.0f;
		}

		// dir is not normalized. For example, with fixedDeltaTime 0.02 and speed 4, each pressed
		// axis moves 0.08 units per step.
		var newPos = craneMover.transform.localPosition + Time.fixedDeltaTime*craneMoveSpeed*dir;
		// Clamps x and z separately to the square from -craneBounds to +craneBounds.
		if(newPos.x > craneBounds) {
			newPos.x = craneBounds;
		}
		if(newPos.z > craneBounds) {
			newPos.z = craneBounds;
		}
		
		if(newPos.x < -craneBounds) {
			newPos.x = -craneBounds;
		}
		if(newPos.z < -craneBounds) {
			newPos.z = -craneBounds;
		}

		newPos.y = -dist;
		craneMover.transform.localPosition = newPos;

		if(downButton.buttonPressed && !doingCraneDip) {
			doingCraneDip = true;
			StartCoroutine(DoCraneDip());
		}
	}

	/// <summary>
	/// Lowers dist from 0 to 7.5 over 3 seconds, then reverses the same timer back to 0. At 0.02 s
	/// steps that is about 150 steps each way.
	/// </summary>
	IEnumerator DoCraneDip() {
		var startDist = 0.0f;
		var endDist = 7.5f;
		var dipTime = 3.0f;

		dipServoSound.volume = 0.5f; 

		var timer = 0.0f;
		while(timer < dipTime) {
			yield return new WaitForFixedUpdate();
			timer += Time.fixedDeltaTime;
			dist = Mathf.Lerp(startDist,endDist,timer/dipTime);
		}
		dist = endDist;
		
		// Holds the crane at the bottom for one extra fixed step before it rises.
		yield return new WaitForFixedUpdate();
		
		while(timer > 0.0f) {
			yield return new WaitForFixedUpdate();
			timer -= Time.fixedDeltaTime;
			dist = Mathf.Lerp(startDist,endDist,timer/dipTime);
		}
		dist = startDist;
		
		yield return new WaitForFixedUpdate();

		doingCraneDip = false;
		dipServoSound.volume=0.0f;
	}
}
