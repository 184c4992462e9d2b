/*
 * Swings this object about a vertical axis through its start position, toward ninetyMeasure or
 * zeroMeasure, depending on matchee's world yaw. Each frame the yaw, plus additionalOffset, is
 * folded to a 0 to 90 value, and a hysteresis band starts the matching swing.
 */
using UnityEngine;
using System.Collections;

public class GreatWallTargetRotationMatcher : MonoBehaviour {
    public float ninetyMeasure = 90.0f;
    public float zeroMeasure = 0.0f;
    public float additionalOffset = 0.0f;
    public Transform matchee;
    private float rotationTime = 0.75f;
    
    private float lastFrame;
    
    private Vector3 init;
    
    private bool ninetyRotated;
    void Start () {
        init = transform.position;
    }
    
    void Update() {
        Quaternion eulies = matchee.transform.rotation;
        Vector3 localEulies = eulies.eulerAngles;
        localEulies.x = 0;
        localEulies.z = 0;
        var comparer = localEulies.y + additionalOffset;
        while (comparer < 0)
            comparer += 360;
        float scale = 180.0f;
        // Near 0 or 180 degrees this gives 90, and near 90 or 270 it gives 0. For example, a yaw
        // of 80 gives 10, which is below 40, so RotateToNinety starts. A yaw of 10 gives 80, which
        // is above 50, so RotateToZero starts. Between 40 and 50 nothing switches.
        comparer = Mathf.Abs(comparer % scale - scale/2.0f);
        if (ninetyRotated) {
            if (comparer < scale/4-5) {
                ninetyRotated = false;
                // Cancels any swing in progress so the two coroutines never run together.
                StopAllCoroutines();
                StartCoroutine(RotateToNinety());
            }
        }
        else {
            if (comparer > scale/4+5) {
                ninetyRotated = true;
                StopAllCoroutines();
                StartCoroutine(RotateToZero());
            }
        }
    }
    
    /// <summary>
    /// LerpAngle picks the shorter way from the current yaw to the target, and only the change
    /// since the last frame is applied about init. After 0.75 s the remaining difference is added
    /// so the swing ends exactly on target.
    /// </summary>
    IEnumerator RotateToNinety() {
        var timer = 0.0f;
        var start = transform.rotation.eulerAngles.y;
        var lastFrame = start;
        var target = ninetyMeasure;
        while (timer < rotationTime) {
            var eulies = Mathf.LerpAngle(start, target, timer/rotationTime);
            var delta = eulies-lastFrame;
            lastFrame = eulies;
            transform.RotateAround(init, Vector3.up, delta);
            timer += Time.deltaTime;
            yield return null;
        }
        var eulies2 = target;
        var delta2 = eulies2-lastFrame;
        lastFrame = eulies2;
        transform.RotateAround(init, Vector3.up, delta2);
    }
    
    IEnumerator RotateToZero() {
        var timer = 0.0f;
        var start = transform.rotation.eulerAngles.y;
        var lastFrame = start;
        var target = zeroMeasure;
        while (timer < rotationTime) {
            var eulies = Mathf.LerpAngle(start, target, timer/rotationTime);
            var delta = eulies-lastFrame;
            lastFrame = eulies;
            transform.RotateAround(init, Vector3.up, delta);
            timer += Time.deltaTime;
            yield return null;
        }
        var eulies2 = target;
        var delta2 = eulies2-lastFrame;
        lastFrame = eulies2;
        transform.RotateAround(init, Vector3.up, delta2);
    }
}
