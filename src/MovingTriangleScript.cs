/*
 * Fades a white marker as the pushed object gets farther ahead along z. The marker is opaque
 * within startFadeDistance and fully transparent beyond fullyFadedDistance.
 */
using UnityEngine;

public class MovingTriangleScript : MonoBehaviour {

    public GameObject pushedObject;
    public Renderer  myRenderer;

    public float startFadeDistance = 2f;
    public float fullyFadedDistance = 15f;

	// Update is called once per frame
	void Update () {
        float distance = pushedObject.transform.position.z - transform.position.z;
        if (distance < startFadeDistance) {
            myRenderer.material.color = Color.white;
            return;
        }
        if (distance > fullyFadedDistance) {
            myRenderer.material.color = Vector4.zero;
            return;
        }
        // This is a linear fade between the two distances. With the defaults, a distance of 8.5
        // gives 1 − 6.5/13 = 0.5 alpha.
        float alphaPercent = 1 - (distance - startFadeDistance) / (fullyFadedDistance - startFadeDistance);
        myRenderer.material.color = new Color(1, 1, 1, alphaPercent);
    }
}
