/*
 * Runs a Bayon round where the pushed piece and its helicopter men start locked to a slingshot.
 * Initialization freezes the piece's physics, disables the helicopter input scripts and records
 * each man's offset from the piece. Activation starts a countdown. Until launch, Update carries
 * the slingshot, piece and men along with any movement of the pull-man. At zero, the slingshot
 * snaps toward its middle over 0.25 s, physics returns and everything is given the same launch
 * velocity.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoundInstanceBayonSlingshot : RoundInstanceBayon {
    public List<MonoBehaviour> helicopterInputScripts;

    public SpringJoint pullManConnection;
    public LineRenderer pullManRenderer;
    public LineRenderHelper pullManHelper;
    public Transform thePullMan;
    private Vector3 thePullManPositon;

    public List<GameObject> helicopterMenGos;
    /// <summary>
    /// Offsets of each helicopter man from the pushed object, taken at initialization and reused to
    /// pin the men until launch.
    /// </summary>
    public List<Vector3> helimanOffsets;

    public GameObject slingShotGO;
    public Transform SlingShotMiddle;
    /// <summary>
    /// Last known slingshot position. Each frame's movement of the slingshot is taken as a delta
    /// from this value.
    /// </summary>
    private Vector3 slingShotPos;

    public TextMesh countdownSign;

    private bool launched;
    private bool initialized;
    /// <summary>
    /// Used once only: the first tracked Update merely resyncs both snapshots, so no stale delta
    /// jolts the slingshot.
    /// </summary>
    private bool waitAFrame = true;

    public override void Initialize(ControllerID playerControls, GameCamera playerCamera, RoundController ownerRoundController) {
        // Cleared before base setup so that Update does no pull-man tracking until the countdown
        // coroutine has captured fresh positions.
        initialized = false;
        base.Initialize(playerControls, playerCamera, ownerRoundController);

        activePushedObject.GetComponent<Rigidbody>().isKinematic = true;
        // Every entry is cast to HumanoidHelicopterMan and initialized while disabled. The scripts
        // are only switched on at launch.
        foreach (var component in helicopterInputScripts) {
            component.enabled = false;
            (component as HumanoidHelicopterMan).Initialize(playerControls, playerCamera.gameObject, targetPosition, activePushedObject.transform);
        }
        slingShotPos = slingShotGO.transform.position;
        helimanOffsets = new List<Vector3>();
        for (int i = 0; i < helicopterMenGos.Count; i++) {
            helimanOffsets.Add(helicopterMenGos[i].transform.position - activePushedObject.transform.position);
        }
    }

    public override void InitializeCooperative(GameCamera playerCamera, RoundController ownerRoundController, int teamIndex) {
        initialized = false;
        base.InitializeCooperative(playerCamera, ownerRoundController, teamIndex);
        // Uses the first helicopter script, so the list must not be empty in cooperative rounds.
        DoCoopRulesCheck(helicopterInputScripts[0], playerCamera, teamIndex);

        activePushedObject.GetComponent<Rigidbody>().isKinematic = true;
        foreach (var inputComponent in helicopterInputScripts) {
            inputComponent.enabled = false;
        }
        slingShotPos = slingShotGO.transform.position;
        helimanOffsets = new List<Vector3>();
        for (int i = 0; i < helicopterMenGos.Count; i++) {
            helimanOffsets.Add(helicopterMenGos[i].transform.position - activePushedObject.transform.position);
        }
        StartCoroutine(DoubleCheckHelimans());
    }

    /// <summary>
    /// Disables the helicopter scripts again one frame later and two frames later. Anything that
    /// turns them on during those frames is undone before launch.
    /// </summary>
    private System.Collections.IEnumerator DoubleCheckHelimans() {
        yield return null;
        foreach (var inputComponent in helicopterInputScripts) {
            inputComponent.enabled = false;
        }
        yield return null;
        foreach (var inputComponent in helicopterInputScripts) {
            inputComponent.enabled = false;
        }
    }

    public override void StartRound(GameCamera gameCamera) {
        base.StartRound(gameCamera);
        ToggleTargetGraphicObject(true);
    }

    public override void ActivateRound() {
        base.ActivateRound();
        foreach(var comp in helicopterInputScripts) {
            if (comp == null) {
                continue;
            }
            
            // Only helicopter scripts that are Pusher components get a tutorial. Null entries are
            // skipped.
            if (comp is Pusher){
                (comp as Pusher).CreateTutorial();
            }
        }
        StartCoroutine(SlingShotCountDown());
    }

    private System.Collections.IEnumerator SlingShotCountDown() {
        // The position is taken before and after a one-frame yield. initialized is set only after
        // the second read.
        thePullManPositon = thePullMan.position;
        yield return null;
        thePullManPositon = thePullMan.position;
        initialized = true;
        Debug.Log("12");
        countdownSign.text = "10";

        // Twelve waits of 1.05 s each, so launch comes about 12.6 s after activation.
        yield return new WaitForSeconds(1.05f);
        Debug.Log("11");
        countdownSign.text = "10";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("10");
        countdownSign.text = "10";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("9");
        countdownSign.text = "9";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("8");
        countdownSign.text = "8";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("7");
        countdownSign.text = "7";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("6");
        countdownSign.text = "6";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("5");
        countdownSign.text = "5";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("4");
        countdownSign.text = "4";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("3");
        countdownSign.text = "3";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("2");
        countdownSign.text = "2";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("1");
        countdownSign.text = "1";
        yield return new WaitForSeconds(1.05f);
        Debug.Log("Launch!");
        countdownSign.text = "0";
        launched = true;
        // The rope visuals are removed at launch, and Update stops dragging the slingshot once
        // launched is true.
        Destroy(pullManRenderer);
        Destroy(pullManHelper);

        var distance = SlingShotMiddle.position - slingShotGO.transform.position;
        var start = slingShotGO.transform.position;
        float launchTimer = 0;
        float launchTime = 0.25f;
        // Eases in with a squared fraction; at half the time, the slingshot has moved a quarter of
        // the way. Each frame's movement of the slingshot is added to the piece and the men.
        // Vector3.Lerp clamps the fraction, so an overshooting final step stops exactly at start +
        // distance.
        while (launchTimer < launchTime) {
            launchTimer += Time.deltaTime;
            yield return null;
            float percent = (launchTimer / launchTime);
            percent = percent * percent;
            slingShotGO.transform.position = Vector3.Lerp(start, start + distance, percent);
            var deltaPush = slingShotGO.transform.position - slingShotPos;
            slingShotPos = slingShotGO.transform.position;
            activePushedObject.transform.position += deltaPush;
            foreach (var helimanGo in helicopterMenGos) {
                helimanGo.transform.position += deltaPush;
            }
        }
        // Turned non-kinematic before AddForce, because a kinematic body would ignore the force.
        activePushedObject.GetComponent<Rigidbody>().isKinematic = false;
        foreach (var component in helicopterInputScripts) {
            component.enabled = true;
        }
        // The launch speed equals the travel distance divided by 0.25 s. For example, a 2 m pull
        // gives 8 m/s, applied to the piece and to every man's Rigidbody.
        activePushedObject.GetComponent<Rigidbody>().AddForce(distance * (1/launchTime), ForceMode.VelocityChange);
        foreach (var helimanGo in helicopterMenGos) {
            helimanGo.GetComponent<Rigidbody>().AddForce(distance * (1 / launchTime), ForceMode.VelocityChange);
        }
    }

    protected override void Update() {
        base.Update();
        if (!launched && initialized) {
            // On the first tracked frame, only the snapshots are refreshed.
            if (waitAFrame) {
                waitAFrame = false;
                thePullManPositon = thePullMan.position;
                slingShotPos = slingShotGO.transform.position;
                return;
            }
            // Any pull-man movement goes into the slingshot, and the slingshot's movement goes
            // into the piece. The men are then re-placed at their recorded offsets rather than
            // moved by the delta.
            var deltaPullMan = thePullMan.position - thePullManPositon;
            thePullManPositon = thePullMan.position;
            slingShotGO.transform.position += deltaPullMan;
            var deltaPush = slingShotGO.transform.position - slingShotPos;
            slingShotPos = slingShotGO.transform.position;
            activePushedObject.transform.position += deltaPush;
            for (int i = 0; i < helicopterMenGos.Count; i++) {
                helicopterMenGos[i].transform.position = activePushedObject.transform.position + helimanOffsets[i];
            }
        } else if (!launched && helimanOffsets != null && helimanOffsets.Count >= helicopterMenGos.Count) {
            for (int i = 0; i < helicopterMenGos.Count; i++) {
                helicopterMenGos[i].transform.position = activePushedObject.transform.position + helimanOffsets[i];
            }
        }
    }
    
    /// <summary>
    /// Returns early when the requested state is already in effect, judged by inputLocked.
    /// Helicopter scripts are never touched here, so only the launch enables them.
    /// </summary>
    public override void ToggleInputsEnabled(bool enabled) {
        if (enabled != inputLocked) {
            return;
        }
        foreach (var component in inputComponents) {
            if (component == null) {
                continue;
            }
            if (!helicopterInputScripts.Contains(component)) {
                component.enabled = enabled;
            }
        }
        inputLocked = !enabled;
    }
}
