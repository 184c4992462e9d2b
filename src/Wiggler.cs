/*
 * Wiggle starts a timed squash-and-stretch that Update plays each frame until the timer passes the
 * time, then restores the Awake scale.
 */
using UnityEngine;

// Wobbles its transform's scale for a while, fading out (a bumper that was hit).
public class Wiggler : MonoBehaviour
{
    public float wigglesPerSecond = 6f;
    public float maxStretch = 0.25f;

    private Vector3 startScale;
    private float wiggleTime;
    private float wiggleTimer;
    private float wiggleAmount;

    private void Awake()
    {
        startScale = transform.localScale;
    }

    public void Wiggle(float time, float amount)
    {
        wiggleTime = time;
        wiggleTimer = 0f;
        wiggleAmount = amount;
    }

    private void Update()
    {
        // Idle once the timer reaches the time, so a zero or negative time does nothing.
        if (wiggleTimer >= wiggleTime)
        {
            return;
        }

        wiggleTimer += Time.deltaTime;
        if (wiggleTimer >= wiggleTime)
        {
            transform.localScale = startScale;
            return;
        }

        float fade = 1f - wiggleTimer / wiggleTime;
        // Example: with maxStretch 0.25, amount 1 and fade 1, stretch peaks at 0.25, so y grows to
        // 1.25 while x and z shrink to 0.75.
        float stretch = maxStretch * wiggleAmount * fade * Mathf.Sin(2f * Mathf.PI * wigglesPerSecond * wiggleTimer);
        transform.localScale = new Vector3(startScale.x * (1f - stretch), startScale.y * (1f + stretch), startScale.z * (1f - stretch));
    }
}
