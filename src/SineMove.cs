using UnityEngine;

// Bobs its transform along a local offset by the sine of the timer its owner drives (PogoPusher's bounce).
public class SineMove : MonoBehaviour
{
    public Vector3 movement = Vector3.up;

    private Vector3 startPosition;

    private void Awake()
    {
        startPosition = transform.localPosition;
    }

    public void UpdateSineTimer(float sineTimer)
    {
        transform.localPosition = startPosition + Mathf.Abs(Mathf.Sin(sineTimer)) * movement;
    }
}
