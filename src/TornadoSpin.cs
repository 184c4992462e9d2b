/*
 * Moves this object along a rising, widening spiral around centerTransform in repeated passes.
 * Over movementTime seconds the radius grows from minRadius to maxRadius, the object turns
 * rotationTimes full circles about the world up axis and it climbs verticalDisplacement. When a
 * pass ends the particle system stops and the timer drops to -10, giving a ten-second pause before
 * the next pass restarts the particles.
 */
using UnityEngine;

public class TornadoSpin : MonoBehaviour {

	public Transform centerTransform;
	public ParticleSystem myPS;
	public float timerStart;
	float timer;
	public float verticalDisplacement = 30f;
	public float movementTime = 5f;
	public float minRadius = 5f;
	public float maxRadius = 6.5f;
	public float rotationTimes = 10f;
	public Vector3 thisforward = Vector3.forward;

	// Use this for initialization
	void Start () {
		timer = timerStart;
	}
	
	// Update is called once per frame
	void Update () {

		timer += Time.deltaTime;
		if(timer > movementTime) {
			timer = -10;
			myPS.Stop();
		} else if(timer < 0 && timer > -Time.deltaTime) {
			timer = 0;
			float ct = 0;
			Vector3 displace = Mathf.Lerp (minRadius, maxRadius, ct) * thisforward;
			displace = Quaternion.AngleAxis (Mathf.Lerp (0, 360f*rotationTimes, ct), Vector3.up) * displace;
			Vector3 verticalPosition = Mathf.Lerp(0, verticalDisplacement, ct) * Vector3.up;
			transform.position = centerTransform.position + displace + verticalPosition;
			myPS.Play();
		} else {
			// During the pause ct is negative, and Mathf.Lerp clamps it to 0, so the object rests
			// at the spiral start.
			float ct = timer/movementTime;
			Vector3 displace = Mathf.Lerp (minRadius, maxRadius, ct) * thisforward;
			displace = Quaternion.AngleAxis (Mathf.Lerp (0, 360f*rotationTimes, ct), Vector3.up) * displace;
			Vector3 verticalPosition = Mathf.Lerp(0, verticalDisplacement, ct) * Vector3.up;
			transform.position = centerTransform.position + displace + verticalPosition;
		}
	}
}
