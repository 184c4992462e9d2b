/*
 * Shows a floating hint telling one player which lock-in button to press, then fades it out and
 * removes it once that button is pressed. Initialize must run first: until it supplies the camera,
 * Update does nothing. Each frame, Update polls the player's device and turns the hint to face
 * along the camera-to-hint direction. A press starts a one-second fade coroutine that destroys the
 * object when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class PushedLockTutorial : MonoBehaviour {
	public Image controlImage;
	public Text tutorialText1;
	public Text tutorialText2;
	public Sprite keyboardImage;
	public Sprite controllerImage;
	public Text keycodeText;

	private ControllerID playerControls;

	private bool destroying;

	private Transform cameraPosition;

	public void Initialize(ControllerID controllerID, Transform cameraPosition) {
		playerControls = controllerID;
		this.cameraPosition = cameraPosition;

		// With no specific player, the shared device decides the icon: a keyboard turns the local
		// ID into KB here, but playerControls keeps Any for polling.
		if (controllerID == ControllerID.Any) {
			InputDevice device = ControllerInputManager.instance.GetInputInstance(ControllerID.Any);

			if (device is KeyboardDeviceInput) {
				controllerID = ControllerID.KB;
			}
		}

		if (controllerID == ControllerID.KB) {
			controlImage.sprite = keyboardImage;
			keycodeText.gameObject.SetActive(true);
			// Keyboard players also see the name of the key currently bound to lock-in.
			keycodeText.text = OptionsModel.instance.keyBindings[OptionsModel.BoundKeys.Lock_In_or_Confirm].ToString().ToUpper();
		} else {
			controlImage.sprite = controllerImage;
			keycodeText.gameObject.SetActive(false);
		}
	}

	private void CheckAndRemove() {
		InputDevice device = ControllerInputManager.instance.GetInputInstance(playerControls);
		if (device != null) {
			if (device.GetType() != typeof(KeyboardDeviceInput)) {
				if (device.Action1.IsPressed) {
					// Set before the fade starts so Update stops polling and a held button cannot
					// start a second fade.
					destroying = true;
					FadeOutAndDestroy();
				}
			} else {
				KeyboardDeviceInput kbInput = (KeyboardDeviceInput)(device);
				if (kbInput.AButtonPressed) {
					destroying = true;
					FadeOutAndDestroy();
				}
			}
		}
	}

	public void FadeOutAndDestroy() {
		StartCoroutine(this.DoFadeOutAndDestroy());
	}

	IEnumerator DoFadeOutAndDestroy() {
		var time = 1.0f;
		var timer = time;

		var spriteColor = controlImage.color;
		var textColor = tutorialText1.color;
		var keyTextColor = keycodeText.color;
		while (timer > 0.0f) {
			yield return null;
			timer -= Time.deltaTime;

			// Alpha falls linearly with the remaining time: 0.25 s into the fade, alpha is 0.75.
			var percent = timer / time;
			spriteColor.a = percent;
			controlImage.color = spriteColor;

			textColor.a = percent;
			tutorialText1.color = textColor;
			// Both texts take tutorialText1's color, so tutorialText2's own tint is replaced by
			// it.
			tutorialText2.color = textColor;

			keyTextColor.a = percent;
			keycodeText.color = keyTextColor;
		}

		Destroy(this.gameObject);
	}

	void Update() {
		if (cameraPosition == null) {
			return;
		}

		if(!destroying) {
			CheckAndRemove();
		}

		transform.rotation = Quaternion.LookRotation(transform.position - cameraPosition.gameObject.transform.position, Vector3.up);
	}
}
