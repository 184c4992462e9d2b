/*
 * Shows a floating push hint that fades out over one second and destroys itself once its object
 * has moved more than four units from where Initialize recorded it. Update does nothing until
 * Initialize supplies the camera, and it keeps the hint turned along the camera direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class PushedPushTutorial : MonoBehaviour {
	public Text tutorialText;

	private Transform cameraPosition;

	private bool destroying;

	private Vector3 startPos;

	public void Initialize(Transform cameraPosition) {
		this.cameraPosition = cameraPosition;
		startPos = transform.position;
	}

	private void CheckAndRemove() {
		// Squared distance is compared with 16, so the limit is 4 units.
		if ((transform.position - startPos).sqrMagnitude > 16.0f) {
			destroying = true;
			FadeOutAndDestroy();
		}
	}
	
	public void FadeOutAndDestroy() {
		StartCoroutine(this.DoFadeOutAndDestroy());
	}

	IEnumerator DoFadeOutAndDestroy() {
		var time = 1.0f;
		var timer = time;

		var textColor = tutorialText.color;
		while (timer > 0.0f) {
			yield return null;
			timer -= Time.deltaTime;
			
			var percent = timer / time;
			textColor.a = percent;
			tutorialText.color = textColor;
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
