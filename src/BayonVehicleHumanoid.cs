/*
 * Drives a humanoid pusher inside a vehicle with one analog stick, which stick depending on
 * isLeft. Stick input is turned into movement relative to the camera and converted into this
 * object's local frame. Its local position is clamped to a box of ±widthBound by ±depthBound. The
 * character model turns to face the direction of travel with pitch and roll removed. After
 * duplication it can copy the original's position and scale.
 */
using InControl;
using UnityEngine;

public class BayonVehicleHumanoid : HumanoidPusher {
    public float widthBound = .34f;
    public float depthBound = .35f;
    public bool applyDuplicatefix = true;
    public float fixAmount = 0.15f;

    protected override void FixedUpdate() {
        var inputDevice = GetInput();
        Vector2 inputStick;
        if (isLeft) {
            // Keyboard input keeps its own stick vectors, so it is read through the cast instead
            // of the InControl stick controls.
            if (GetInput().GetType() == typeof(KeyboardDeviceInput)) {
                inputStick = ((KeyboardDeviceInput) inputDevice).leftStick;
            } else {
                inputStick = inputDevice.LeftStick.Value;
            }
        } else {
            if (GetInput().GetType() == typeof(KeyboardDeviceInput)) {
                inputStick = ((KeyboardDeviceInput)inputDevice).rightStick;
            } else {
                inputStick = inputDevice.RightStick.Value;
            }
        }

        var camForward = playerCamera.transform.TransformDirection(Vector3.forward);
        camForward.y = 0;
        camForward = camForward.normalized;

        // This is the flattened forward vector turned 90° about the y axis. For example, forward
        // (0,0,1) gives right (1,0,0).
        var right = new Vector3(camForward.z, 0.0f, -camForward.x);

        var moveVelocity = movementSpeed * Time.fixedDeltaTime;

        Vector3 movement = inputStick.x * right + inputStick.y * camForward;
        // Normalizing makes any non-zero stick input move at full speed, diagonals included. Zero
        // input stays zero.
        movement = moveVelocity * movement.normalized;
        movement = transform.InverseTransformDirection(movement);
        movement = new Vector3(movement.x, 0.0f, movement.z);

        var tempMove = transform.localPosition + movement;

        SetCharacterRotation(tempMove - transform.localPosition);
        // Without input the position is left alone, so no clamping is applied then.
        if (movement.sqrMagnitude > 0) {
            if (tempMove.z > depthBound) {
                tempMove.z = depthBound;
            }
            if (tempMove.z < -depthBound) {
                tempMove.z = -depthBound;
            }
            if (tempMove.x > widthBound) {
                tempMove.x = widthBound;
            }
            if (tempMove.x < -widthBound) {
                tempMove.x = -widthBound;
            }
            transform.localPosition = tempMove;
        }

        // This is the distance per physics step, not units per second.
        var speed = movement.magnitude;
        animator.SetSpeed(speed);
    }

    protected override void SetCharacterRotation(Vector3 movementVector) {
        if (movementVector.sqrMagnitude > 0) {
            animator.transform.localRotation = Quaternion.LookRotation(!invertAnimator ? movementVector :  -movementVector, Vector2.up);
        }
        //"dirty fix"
        Vector3 temp = animator.transform.rotation.eulerAngles;
        temp.z = 0;
        temp.x = 0;
        animator.transform.rotation = Quaternion.Euler(temp);
    }

    public override void FixAfterDuplicate(GameObject original) {
        base.FixAfterDuplicate(original);
        if (applyDuplicatefix) {
            // Places the copy fixAmount behind the original along -z, so the two do not overlap.
            transform.localPosition = original.transform.localPosition + fixAmount * Vector3.back;
            transform.localScale = original.transform.localScale;
        }
    }
}
