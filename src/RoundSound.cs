/*
 * Starts a looping sound through the shared audio controller when enabled, passing this transform,
 * and destroys the source's game object when disabled.
 */
using UnityEngine;

public class RoundSound : MonoBehaviour {
	
	public SoundEnum theSound;
	private AudioSource theSource;
	
	[Range(0.0f,1.0f)]
	public float volume = .5f;
	
	private void OnEnable () {
		theSource = AudioController.instance.PlayMovingPositioned(theSound, transform, null, 1f);
		theSource.loop = true;
		// Overrides the 1f volume passed above with the inspector value.
		theSource.volume = volume;
	}
	
	private void OnDisable () {
		if (theSource != null) {
			GameObject.Destroy(theSource.gameObject);
		}
	}
}
