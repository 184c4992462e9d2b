/*
 * Drives a tracked robot from button components on every physics step. Forward and backward push
 * the rigidbody along its local right axis, left and right add yaw torque, and two more button
 * pairs swivel tallBit about its vertical axis and pitch wideBit between clamped limits. A state
 * number chosen from the button combination picks the tread clips, particle sets and sound
 * volumes, and these are switched only when that number changes. Collision callbacks count terrain
 * contacts: leaving the ground silences the effects, and landing forces them to be re-applied.
 * Enabling runs a coroutine that adjusts the spring joints and creates the looping sounds, and
 * disabling destroys the sounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GreatWallRobot : MonoBehaviour {
    
    private Rigidbody myRigidBody;
    public SpringJoint springJoint1;
    public SpringJoint springJoint2;
    /// <summary>
    /// Spring strength read once from springJoint1 in Awake; JointFix sets both joints relative to
    /// it, so springJoint2 ends up with springJoint1's strength.
    /// </summary>
    private float jointForce;
    
    /// <summary>
    /// Forward push strength. It grows 5 per second while forward is held, is capped at
    /// maxMoveSpeed, and resets to moveSpeed on release. With the defaults it ramps from 14 to 24
    /// in about two seconds. It starts at zero until the first step without forward held.
    /// </summary>
    private float currentAcceleratedSpeed;
    public float moveSpeed = 14.0f;
    public bool useAcceleration = true;
    public float maxMoveSpeed = 24.0f;
    /// <summary>
    /// Yaw torque strength. It jumps to 80% of rotateSpeed when a turn starts, grows by 5% of
    /// rotateSpeed per second up to rotateSpeed, and is zeroed when neither turn button is held.
    /// </summary>
    private float currentRotateSpeed;
    public float rotateSpeed = 10.0f;
    
    public BayonVehicleButton forwardButton;
    public BayonVehicleButton backwardButton;
    public BayonVehicleButton leftButton;
    public BayonVehicleButton rightButton;
    
    public BayonVehicleButton rotateUpButton;
    public BayonVehicleButton rotateDownButton;
    public BayonVehicleButton rotateLeftButton;
    public BayonVehicleButton rotateRightButton;
    
    public GameObject tallBit;
    public GameObject wideBit;
    public float robotRotationSpeed = 30.0f;
    /// <summary>
    /// Swivel ramp for tallBit, growing by half of robotRotationSpeed per second; with 30 it
    /// reaches full speed after two seconds of holding.
    /// </summary>
    private float currentRobotRotationSpeed;
    public float robotRaiseSpeed = 30.0f;
    /// <summary>
    /// Tilt ramp for wideBit, growing by 0.35 of robotRaiseSpeed per second; with 30 it reaches
    /// full speed after about 2.9 seconds.
    /// </summary>
    private float currentRobotRaiseSpeed;
    
    /// <summary>
    /// Applies only to the forward and backward pushes; turning always uses VelocityChange.
    /// </summary>
    public ForceMode forceMode = ForceMode.VelocityChange;

    /// <summary>
    /// Playback speed of the Forward and Back clips; slowSpeed is used for the inner tread while
    /// turning and driving at the same time.
    /// </summary>
    [Range(0.0f, 0.5f)]
    public float regularSpeed = 0.15f;
    
    [Range(0.0f, 0.5f)]
    public float slowSpeed = 0.075f;
    
    public  Animation leftTread;
    public  Animation rightTread;
    
    public  List<ParticleSystem> leftForwardPS;
    public  List<ParticleSystem> leftBackwardPS;
    public  List<ParticleSystem> rightForwardPS;
    public  List<ParticleSystem> rightBackwardPS;
    
    /// <summary>
    /// Number of Terrain-tagged colliders currently touching. Counting rather than a flag keeps the
    /// robot grounded until every contact has exited; zero means airborne.
    /// </summary>
    private int touchedTerrainCounts;
    
    /// <summary>
    /// Motor and movement sounds are created by JointFix, while raise and rotate sounds are created
    /// on first use in FixedUpdate; OnDisable destroys all of them.
    /// </summary>
    private AudioSource motorSound;
    private AudioSource movementSound;
    private AudioSource movementSound2;
    private AudioSource raiseSound;
    private AudioSource rotateSound;
    
    /// <summary>
    /// Both tread Animations need clips named Forward, Back, ForwardSlow and BackSlow, since their
    /// speeds are set here by name.
    /// </summary>
    void Awake () {
        myRigidBody = gameObject.GetComponent<Rigidbody>();
        
        // Read before JointFix changes the spring, so the later plus and minus one adjustments
        // stay relative to the authored value and do not pile up over repeated enables.
        jointForce = springJoint1.spring;
        
        leftTread["Forward"].speed = regularSpeed;
        leftTread["Back"].speed = regularSpeed;
        leftTread["ForwardSlow"].speed = slowSpeed;
        leftTread["BackSlow"].speed = slowSpeed;
        
        rightTread["Forward"].speed = regularSpeed;
        rightTread["Back"].speed = regularSpeed;
        rightTread["ForwardSlow"].speed = slowSpeed;
        rightTread["BackSlow"].speed = slowSpeed;
    }
    
    /// <summary>
    /// Destroys the GameObjects that carry the sources, not just the sources. Unity's null check
    /// then reports the fields as null, so FixedUpdate recreates the raise and rotate sounds on
    /// demand and OnEnable recreates the others.
    /// </summary>
    void OnDisable(){
        if (motorSound != null) {
            Destroy(motorSound.gameObject);
        }
        if (movementSound != null) {
            Destroy(movementSound.gameObject);
        }
        if (movementSound2 != null) {
            Destroy(movementSound2.gameObject);
        }
        if (raiseSound != null) {
            Destroy(raiseSound.gameObject);
        }
        if (rotateSound != null) {
            Destroy(rotateSound.gameObject);
        }
    }
    
    /// <summary>
    /// Enter and exit must pair up per Terrain collider, or the count drifts and the airborne check
    /// never fires again.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.tag == "Terrain") {
            Debug.Log("Yeah yeah terrain!");
            touchedTerrainCounts++;
        }
    }
    private void OnCollisionExit(Collision collision) {
        if (collision.gameObject.tag == "Terrain") {
            Debug.Log("Oh no terrain!");
            touchedTerrainCounts--;
        }
    }
        
    void OnEnable() {
        StartCoroutine(JointFix());
    }
    
    /// <summary>
    /// Waits a frame, sets both springs one below the stored strength, waits another frame, then
    /// sets them one above. The value left in place is jointForce+1, not the original.
    /// </summary>
    IEnumerator JointFix() {
        yield return null;
        springJoint1.spring = jointForce-1.0f;
        springJoint2.spring = jointForce-1.0f;
        yield return null;
        springJoint1.spring = jointForce+1.0f;
        springJoint2.spring = jointForce+1.0f;
        
        // The sounds are created only after the two waits, so for the first frames after enabling
        // these fields can be null; that is why every volume change in FixedUpdate checks for
        // null. Both movement loops start silent and are raised by the state block.
        motorSound = AudioController.instance.PlayMovingPositioned(SoundEnum.MotorLoop1, transform);
        motorSound.loop = true;
        motorSound.volume = 0.25f;
        movementSound = AudioController.instance.PlayMovingPositioned(SoundEnum.TiltRockLoop, transform);
        movementSound.loop = true;
        movementSound.volume = 0;
        movementSound2 = AudioController.instance.PlayMovingPositioned(SoundEnum.MotorLoop2, transform);
        movementSound2.loop = true;
        movementSound2.volume = 0;
    }
    
    /// <summary>
    /// State number from the previous step. 9 means conflicting buttons, 8 forward, 7 backward, 6,
    /// 5 and 4 mean left with forward, with backward or alone, 3, 2 and 1 the same for right, and 0
    /// means no buttons. Because it starts at 0, the idle effects are not applied on the first
    /// step.
    /// </summary>
    private int stateLastFrame;
    /// <summary>
    /// Previous step's terrain count, compared with the current one to detect takeoff and landing.
    /// </summary>
    private int touchedTerrainCountsLastFrame;
    /// <summary>
    /// wideBit pitch kept separately because eulerAngles reports 0 to 360, so a pitch of minus 15
    /// would read back as 345 and break the minus 75 clamp.
    /// </summary>
    private float jointRot;

    /// <summary>
    /// Order within a step is swivel, tilt, yaw torque, drive force, effect state, then terrain
    /// transitions. Inside FixedUpdate, Time.deltaTime returns the fixed step, so the ramps and
    /// motion use the same step size.
    /// </summary>
    void FixedUpdate () {

        bool stopTurning = false;

        // Only one button of the pair may be held; if both or neither are held, the else branch
        // resets the ramp and stops the sound.
        if (rotateLeftButton.buttonPressed && !rotateRightButton.buttonPressed) {
            currentRobotRotationSpeed += robotRotationSpeed * 0.5f * Time.deltaTime;
            if (currentRobotRotationSpeed > robotRotationSpeed)
                currentRobotRotationSpeed = robotRotationSpeed;
            Vector3 updateRot = tallBit.transform.localRotation.eulerAngles;
            // Example with robotRotationSpeed 30 and a 0.02 s step: the ramp reaches 0.3 on the
            // first step, so the yaw changes by only 0.006 degrees at first.
            updateRot.y -= Time.fixedDeltaTime*currentRobotRotationSpeed;
            tallBit.transform.localRotation = Quaternion.Euler(updateRot);
            // The source is created once and kept; later presses only reset its volume and restart
            // it if it has stopped.
            if (rotateSound == null || !rotateSound.isPlaying) {
                if (rotateSound == null) {
                    rotateSound = AudioController.instance.PlayMovingPositioned(SoundEnum.ElectricMotorLoop, transform);
                    rotateSound.loop = true;
                }
                rotateSound.volume = 0.5f;
                rotateSound.Play();
            }
        } else if (!rotateLeftButton.buttonPressed && rotateRightButton.buttonPressed) {
            currentRobotRotationSpeed += robotRotationSpeed * 0.5f * Time.deltaTime;
            if (currentRobotRotationSpeed > robotRotationSpeed)
                currentRobotRotationSpeed = robotRotationSpeed;
            Vector3 updateRot = tallBit.transform.localRotation.eulerAngles;
            updateRot.y += Time.fixedDeltaTime*currentRobotRotationSpeed;
            tallBit.transform.localRotation = Quaternion.Euler(updateRot);
            if (rotateSound == null || !rotateSound.isPlaying) {
                if (rotateSound == null) {
                    rotateSound = AudioController.instance.PlayMovingPositioned(SoundEnum.ElectricMotorLoop, transform);
                    rotateSound.loop = true;
                }
                rotateSound.volume = 0.5f;
                rotateSound.Play();
            }
        } else {
            // Dropping the ramp to zero at once means every new press starts slowly again.
            currentRobotRotationSpeed = 0;
            if (rotateSound != null && rotateSound.isPlaying)
                rotateSound.Stop();
        }
        
        if (rotateUpButton.buttonPressed && !rotateDownButton.buttonPressed) {
            currentRobotRaiseSpeed += robotRaiseSpeed*0.35f * Time.deltaTime;
            if (currentRobotRaiseSpeed > robotRaiseSpeed)
                currentRobotRaiseSpeed = robotRaiseSpeed;
            Vector3 updateRot = wideBit.transform.localRotation.eulerAngles;
            // Up lowers the pitch toward minus 75; down raises it toward 25.
            jointRot -= Time.fixedDeltaTime*currentRobotRaiseSpeed;
            if (jointRot < -75.0f) {
                jointRot = -75.0f;
            }
            // Only x is replaced; y and z keep their current local values.
            updateRot.x = jointRot;
            wideBit.transform.localRotation = Quaternion.Euler(updateRot);
            if (raiseSound == null || !raiseSound.isPlaying) {
                if (raiseSound == null) {
                    raiseSound = AudioController.instance.PlayMovingPositioned(SoundEnum.ElectricMotorLoop, transform);
                    raiseSound.loop = true;
                }
                raiseSound.volume = 0.5f;
                raiseSound.Play();
            }
        } else if (!rotateUpButton.buttonPressed && rotateDownButton.buttonPressed) {
            currentRobotRaiseSpeed += robotRaiseSpeed*0.35f * Time.deltaTime;
            if (currentRobotRaiseSpeed > robotRaiseSpeed)
                currentRobotRaiseSpeed = robotRaiseSpeed;
            Vector3 updateRot = wideBit.transform.localRotation.eulerAngles;
            jointRot += Time.fixedDeltaTime*currentRobotRaiseSpeed;
            if (jointRot > 25.0f) {
                jointRot = 25.0f;
            }
            updateRot.x = jointRot;
            wideBit.transform.localRotation = Quaternion.Euler(updateRot);
            if (raiseSound == null || !raiseSound.isPlaying) {
                if (raiseSound == null) {
                    raiseSound = AudioController.instance.PlayMovingPositioned(SoundEnum.ElectricMotorLoop, transform);
                    raiseSound.loop = true;
                }
                raiseSound.volume = 0.5f;
                raiseSound.Play();
            }
        } else {
            currentRobotRaiseSpeed = 0;
            if (raiseSound != null && raiseSound.isPlaying)
                raiseSound.Stop();
        }
    
        // Right is checked first, so holding both turn buttons still applies right torque, while
        // the state block below treats that as state 9 with no tread animation.
        if (rightButton.buttonPressed && !stopTurning) {
            // Example with rotateSpeed 10 and a 0.02 s step: the first step jumps to 8 and adds
            // 0.01, so it reaches 10 after about four seconds.
            if (currentRotateSpeed < 0.8f*rotateSpeed)
                currentRotateSpeed = 0.8f*rotateSpeed;
            currentRotateSpeed += Time.deltaTime*0.05f*rotateSpeed;
            if (currentRotateSpeed > rotateSpeed)
                currentRotateSpeed = rotateSpeed;
            // VelocityChange ignores mass and inertia, so each step adds currentRotateSpeed times
            // the step to angular velocity about up. For example, 8 times 0.02 gives 0.16 per
            // step.
            myRigidBody.AddTorque(currentRotateSpeed*Time.fixedDeltaTime*Vector3.up, ForceMode.VelocityChange);
        }
        else if (leftButton.buttonPressed && !stopTurning) {
            if (currentRotateSpeed < 0.8f*rotateSpeed)
                currentRotateSpeed = 0.8f*rotateSpeed;
            currentRotateSpeed += Time.deltaTime*0.05f*rotateSpeed;
            if (currentRotateSpeed > rotateSpeed)
                currentRotateSpeed = rotateSpeed;
            myRigidBody.AddTorque(currentRotateSpeed*Time.fixedDeltaTime*Vector3.down, ForceMode.VelocityChange);
        }
        else
        {
            currentRotateSpeed = 0;
        }
        
        if (useAcceleration) {
            if (forwardButton.buttonPressed) {
                // Unlike the other ramps, this one grows by a fixed 5 per second and does not
                // scale with a speed field.
                currentAcceleratedSpeed += 5.0f*Time.deltaTime;
                if (currentAcceleratedSpeed > maxMoveSpeed)
                    currentAcceleratedSpeed = maxMoveSpeed;
                // The robot's driving axis is its local right vector. With the default
                // VelocityChange, each step adds the step times currentAcceleratedSpeed to
                // velocity, for example 0.02 times 14 gives 0.28.
                myRigidBody.AddForce(Time.fixedDeltaTime*currentAcceleratedSpeed*transform.right , forceMode);
            }
            else {
                // On release the push returns to moveSpeed, not zero, so the next press starts
                // from the base speed.
                currentAcceleratedSpeed = moveSpeed;
            }
            if (backwardButton.buttonPressed) {
                // Backward always uses the fixed moveSpeed. If both are held, the ramped forward
                // push outweighs it once currentAcceleratedSpeed exceeds moveSpeed.
                myRigidBody.AddForce(Time.fixedDeltaTime*-moveSpeed*transform.right , forceMode);
            }
        }
        else {
            if (forwardButton.buttonPressed) {
                myRigidBody.AddForce(Time.fixedDeltaTime*moveSpeed*transform.right, forceMode);
            }
            if (backwardButton.buttonPressed) {
                myRigidBody.AddForce(Time.fixedDeltaTime*-moveSpeed*transform.right, forceMode);
            }
        }

        // anim states
        if ((leftButton.buttonPressed && rightButton.buttonPressed) 
                || (forwardButton.buttonPressed && backwardButton.buttonPressed)) { // no animation
            // Each branch applies its clips, particles and volumes only when the state differs
            // from the previous step, so holding the same buttons does not restart them every
            // step.
            if (stateLastFrame != 9) {
                leftTread.Stop();
                rightTread.Stop();
                
                foreach (var ps in leftForwardPS) {
                    ps.Stop();
                }
                foreach (var ps in leftBackwardPS) {
                    ps.Stop();
                }
                foreach (var ps in rightForwardPS) {
                    ps.Stop();
                }
                foreach (var ps in rightBackwardPS) {
                    ps.Stop();
                }
                if (motorSound != null) {
                    motorSound.volume = 0.25f;
                }
                if (movementSound != null) {
                    movementSound.volume = 0;
                }
                if (movementSound2 != null) {
                    movementSound2.volume = 0;
                }
            }
            stateLastFrame = 9;
        } else if (forwardButton.buttonPressed && !leftButton.buttonPressed && !rightButton.buttonPressed) { // straight forward
            if (stateLastFrame != 8) {
                leftTread.Play("Forward");
                rightTread.Play("Forward");
                
                foreach (var ps in leftForwardPS) {
                    ps.Play();
                }
                foreach (var ps in leftBackwardPS) {
                    ps.Stop();
                }
                foreach (var ps in rightForwardPS) {
                    ps.Play();
                }
                foreach (var ps in rightBackwardPS) {
                    ps.Stop();
                }
                if (motorSound != null) {
                    motorSound.volume = 0.5f;
                }
                if (movementSound != null) {
                    movementSound.volume = 0.5f;
                }
                if (movementSound2 != null) {
                    movementSound2.volume = 0.5f;
                }
            }
            stateLastFrame = 8;
        } else if (backwardButton.buttonPressed && !leftButton.buttonPressed && !rightButton.buttonPressed) { // straight backward
            if (stateLastFrame != 7) {
                leftTread.Play("Back");
                rightTread.Play("Back");
                
                foreach (var ps in leftForwardPS) {
                    ps.Stop();
                }
                foreach (var ps in leftBackwardPS) {
                    ps.Play();
                }
                foreach (var ps in rightForwardPS) {
                    ps.Stop();
                }
                foreach (var ps in rightBackwardPS) {
                    ps.Play();
                }
                if (motorSound != null) {
                    motorSound.volume = 0.5f;
                }
                if (movementSound != null) {
                    movementSound.volume = 0.5f;
                }
                if (movementSound2 != null) {
                    movementSound2.volume = 0.5f;
                }
            }
            stateLastFrame = 7;
        } else if (leftButton.buttonPressed) { // turning left
            if (forwardButton.buttonPressed) {
                if (stateLastFrame != 6) {
                    leftTread.Play("ForwardSlow");
                    rightTread.Play("Forward");
                    
                    foreach (var ps in leftForwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in leftBackwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in rightForwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in rightBackwardPS) {
                        ps.Stop();
                    }
                    if (motorSound != null) {
                        motorSound.volume = 0.5f;
                    }
                    if (movementSound != null) {
                        movementSound.volume = 0.5f;
                    }
                    if (movementSound2 != null) {
                        movementSound2.volume = 0.5f;
                    }
                }
                stateLastFrame = 6;
            } 
            else if (backwardButton.buttonPressed) {
                if (stateLastFrame != 5) {
                    leftTread.Play("Back");
                    rightTread.Play("BackSlow");
                    
                    foreach (var ps in leftForwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in leftBackwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in rightForwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in rightBackwardPS) {
                        ps.Play();
                    }
                    if (motorSound != null) {
                        motorSound.volume = 0.5f;
                    }
                    if (movementSound != null) {
                        movementSound.volume = 0.5f;
                    }
                    if (movementSound2 != null) {
                        movementSound2.volume = 0.5f;
                    }
                }
                stateLastFrame = 5;
            } 
            else {
                if (stateLastFrame != 4) {
                    leftTread.Play("Back");
                    rightTread.Play("Forward");
                    
                    foreach (var ps in leftForwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in leftBackwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in rightForwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in rightBackwardPS) {
                        ps.Stop();
                    }
                    if (motorSound != null) {
                        motorSound.volume = 0.5f;
                    }
                    if (movementSound != null) {
                        movementSound.volume = 0.5f;
                    }
                    if (movementSound2 != null) {
                        movementSound2.volume = 0.5f;
                    }
                }
                stateLastFrame = 4;
            }
        } else if (rightButton.buttonPressed) {
        if (forwardButton.buttonPressed) {
                if (stateLastFrame != 3) {
                    leftTread.Play("Forward");
                    rightTread.Play("ForwardSlow");
                    
                    foreach (var ps in leftForwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in leftBackwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in rightForwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in rightBackwardPS) {
                        ps.Stop();
                    }
                    if (motorSound != null) {
                        motorSound.volume = 0.5f;
                    }
                    if (movementSound != null) {
                        movementSound.volume = 0.5f;
                    }
                    if (movementSound2 != null) {
                        movementSound2.volume = 0.5f;
                    }
                }
                stateLastFrame = 3;
            } 
            else if (backwardButton.buttonPressed) {
                if (stateLastFrame != 2) {
                    leftTread.Play("BackSlow");
                    rightTread.Play("Back");
                    
                    foreach (var ps in leftForwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in leftBackwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in rightForwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in rightBackwardPS) {
                        ps.Play();
                    }
                    if (motorSound != null) {
                        motorSound.volume = 0.5f;
                    }
                    if (movementSound != null) {
                        movementSound.volume = 0.5f;
                    }
                    if (movementSound2 != null) {
                        movementSound2.volume = 0.5f;
                    }
                }
                stateLastFrame = 2;
            } 
            else {
                if (stateLastFrame != 1) {
                    leftTread.Play("Forward");
                    rightTread.Play("Back");
                    
                    foreach (var ps in leftForwardPS) {
                        ps.Play();
                    }
                    foreach (var ps in leftBackwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in rightForwardPS) {
                        ps.Stop();
                    }
                    foreach (var ps in rightBackwardPS) {
                        ps.Play();
                    }
                    if (motorSound != null) {
                        motorSound.volume = 0.5f;
                    }
                    if (movementSound != null) {
                        movementSound.volume = 0.5f;
                    }
                    if (movementSound2 != null) {
                        movementSound2.volume = 0.5f;
                    }
                }
                stateLastFrame = 1;
            }
        } else {
            // No buttons: the treads and all particles stop, the motor drops to its 0.25 idle
            // level, and both movement loops go silent.
            if (stateLastFrame != 0) {
                leftTread.Stop();
                rightTread.Stop();
                
                foreach (var ps in leftForwardPS) {
                    ps.Stop();
                }
                foreach (var ps in leftBackwardPS) {
                    ps.Stop();
                }
                foreach (var ps in rightForwardPS) {
                    ps.Stop();
                }
                foreach (var ps in rightBackwardPS) {
                    ps.Stop();
                }
                
                if (movementSound != null) {
                    movementSound.volume = 0;
                }
                if (motorSound != null) {
                    motorSound.volume = 0.25f;
                }
                if (movementSound2 != null) {
                    movementSound2.volume = 0;
                }
            }
            stateLastFrame = 0;
        }
        
        // On takeoff, every particle set stops and movementSound is muted, but stateLastFrame is
        // left unchanged, so nothing restarts them until the buttons change.
        if (touchedTerrainCountsLastFrame > 0 && touchedTerrainCounts == 0) {
            foreach (var ps in leftForwardPS) {
                ps.Stop();
            }
            foreach (var ps in leftBackwardPS) {
                ps.Stop();
            }
            foreach (var ps in rightForwardPS) {
                ps.Stop();
            }
            foreach (var ps in rightBackwardPS) {
                ps.Stop();
            }
            
            if (movementSound != null) {
                movementSound.volume = 0;
            }
        } else if (touchedTerrainCountsLastFrame == 0 && touchedTerrainCounts > 0) {
            // On landing, the state is forced to 0 after this step's state block has already run,
            // so on the next step any held button combination differs and re-applies its effects.
            stateLastFrame = 0;
        }
        
        touchedTerrainCountsLastFrame = touchedTerrainCounts;
    }
}
