using UnityEngine;

// Spins its transform about its own axes, spinSpeed in turns per second (the helicopter rotor).
public class AutoSpinScript : MonoBehaviour
{
    public Vector3 spinSpeed;

    private void Update()
    {
        transform.Rotate(360f * Time.deltaTime * spinSpeed, Space.Self);
    }
}
