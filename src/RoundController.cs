/*
 * Runs one player's or one team's sequence of rounds as a state machine over RoundState, starting
 * in None. Initialize or InitializeCooperative must come first: they store the level definition,
 * controls, camera and UI and prepare every round of the level. StartRound picks the next round,
 * cloning it in practice mode, and sets the timer, camera, fog and clipping, then waits for the
 * round to finish starting before entering InRound. InRound counts the timer down and fills a
 * lock-in gauge while the action button is held; time running out, a full gauge or ForceEndRound
 * enters EndRound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;
using MonsterLove.StateMachine;

public class RoundController : MonoBehaviour 
{
    /// <summary>
    /// MonsterLove binds this machine by name to the State_Enter, State_Update and State_Exit
    /// methods below.
    /// </summary>
    private StateMachine<RoundState> roundStateMachine;
    /// <summary>
    /// In cooperative setup this holds the team index, which InRound_Update uses to look up the
    /// team's members.
    /// </summary>
    private int playerIndex;
    private LevelDefinition playerLevelDefiniton;
    private ControllerID playerControls;
    private GameCamera playerCamera;
    private InGameUI playerUI;
  
    /// <summary>
    /// Seconds of hold built up toward lockInTime; the gauge shows lockInTimer / lockInTime.
    /// </summary>
    protected float lockInTimer;
    /// <summary>
    /// Practice-mode clones keyed by round index, so a replayed round can replace its earlier clone
    /// and be scored.
    /// </summary>
    private Dictionary<int, RoundInstance> instatiatedRounds;
	/// <summary>
	/// Looping charge sound while the gauge fills; checked against null before each create or
	/// destroy.
	/// </summary>
	private AudioSource chargeSound = null;

    /// <summary>
    /// Both are overwritten from the current round's roundTime at each round start; roundTimer
    /// counts down and roundTime is the total shown beside it.
    /// </summary>
    protected float roundTime = 60.0f;
    protected float roundTimer = 10.0f;
    protected float lockInTime = 1.0f;


	/// <summary>
	/// Pitch and volume ranges for the charge sound, interpolated by gauge fill: at half fill the
	/// pitch is 1.2 and the volume 0.475.
	/// </summary>
	float freqLow = .95f;
	float freqHigh = 1.45f;
	float vollow = .25f;
	float volhigh = .7f;

	/// <summary>
	/// Index of the next round to start; it is incremented once a round is chosen, so during a
	/// round it is one past that round's index.
	/// </summary>
	public int roundNumber { get; set; }
	public RoundInstance currentRound { get; protected set; }


	// Called by the following:
	// GameController, after DeactivatedPlayers dictionary is populated
	public void Initialize(int playerIndex, ControllerID playerControls, LevelDefinition playerLevelDefiniton, GameCamera playerCamera, InGameUI playerUI)
	{
		// Replaces any dictionary from an earlier setup, so earlier clones are no longer found
		// when scoring.
		this.instatiatedRounds = new Dictionary<int, RoundInstance>();

		this.playerIndex = playerIndex;
		this.playerLevelDefiniton = playerLevelDefiniton;
		this.playerControls = playerControls;
		this.playerCamera = playerCamera;
		this.playerUI = playerUI;

        // This will initialize each of the round instances when the level initalizes, rather than when the round starts
		for (int i = 0; i < playerLevelDefiniton.GetRoundCount(); i++)
		{
			// Every round of the level is prepared with this player's controls and camera and a
			// reference back to this controller.
			playerLevelDefiniton.GetRoundInstance(i).Initialize(playerControls, playerCamera, this);
		}

		// The first StartRound then plays round 0.
		roundNumber = 0;
	}

	// Called by GameController, when AreAllOtherPlayersReady is false
	//   in the initializeLevelState. playerControls are set to ANY
	public void InitializeCooperative(LevelDefinition playerLevelDefiniton, GameCamera playerCamera, InGameUI playerUI, int teamIndex)
	{
		this.instatiatedRounds = new Dictionary<int, RoundInstance>();

		// The team index goes into playerIndex so the cooperative lock-in code can find this
		// team's members.
		this.playerIndex = teamIndex;
		this.playerLevelDefiniton = playerLevelDefiniton;
		this.playerControls = ControllerID.Any;
		this.playerCamera = playerCamera;
		this.playerUI = playerUI;

        // This will initialize each of the round instances when the level initalizes, rather than when the round starts
		for (int i = 0; i < playerLevelDefiniton.GetRoundCount(); i++)
		{
			playerLevelDefiniton.GetRoundInstance(i).InitializeCooperative(playerCamera, this, teamIndex);
		}

		roundNumber = 0;
	}

	private void Awake()
	{
		roundStateMachine = StateMachine<RoundState>.Initialize(this);
		// Entering None gives the machine a defined state, reported by GetCurrentRoundState,
		// before any StartRound request.
		roundStateMachine.ChangeState(RoundState.None);
	}

	public RoundState GetCurrentRoundState()
	{
		return roundStateMachine.State;
	}

	public int GetRoundScore (int round) 
	{
		float score = 0f;	

		// Practice mode scores the clone that was actually played; the dictionary indexer throws
		// if that round was never started in practice mode.
		if (Singleton<GameController>.instance.isPracticeMode) {
			score = instatiatedRounds[round].ScoreRound();
		} else {
			score = playerLevelDefiniton.GetRoundInstance(round).ScoreRound();
		}
			
		// Rounds up, then clamps to 0–100: 99.2 gives 100, 150.4 gives 151 then 100, and -3.5
		// gives -3 then 0.
		int intScore = Mathf.CeilToInt(score);

		if (intScore > 100) {
			intScore = 100;
		}
		if (intScore < 0) {
			intScore = 0;
		}
		return intScore;
	}

	public void StartRound()
	{
        // StartRound_Enter returns IEnumerator, so the state machine runs it as a coroutine.
        roundStateMachine.ChangeState(RoundState.StartRound);
	}

    private IEnumerator StartRound_Enter()
    {
        // Past the last round nothing starts and the machine stays in StartRound.
        if (roundNumber >= playerLevelDefiniton.GetRoundCount())
        {
            Debug.Log("end that round already");
            yield break;
        }

        // if practice mode, instatiate the round first
        if (Singleton<GameController>.instance.isPracticeMode)
        {
 
            // Replaying a round in practice mode destroys its earlier clone first.
            if (instatiatedRounds.ContainsKey(roundNumber) && instatiatedRounds[roundNumber] != null)
            {
                Destroy(instatiatedRounds[roundNumber].gameObject);
            }

            // Unity's Destroy takes effect at the end of the frame, so waiting one frame lets the
            // old clone go before the new one is made.
            yield return null;
            RoundInstance prototypeRI = playerLevelDefiniton.GetRoundInstance(roundNumber);
            // The level's round acts as a prototype; the clone is what gets played, tracked and
            // scored.
            GameObject roundInstanceGO = Instantiate(prototypeRI.gameObject);
            currentRound = roundInstanceGO.GetComponent<RoundInstance>();
            instatiatedRounds[roundNumber] = currentRound;
			// In cooperative mode each Pusher on the clone gets the controls and camera of the
			// Pusher at the same list index on the prototype, but the clone's own target and
			// pushed object; this relies on both lists having the same order.
			if (Singleton<MultiplayerController>.instance.isCooperativeMode) {
				for (int i = 0; i < currentRound.inputComponents.Count; i++) {
					var inputComponent = currentRound.inputComponents[i];
					if (inputComponent is Pusher) {
						var pusher = (Pusher)inputComponent;
						var prototypePusher = prototypeRI.inputComponents[i] as Pusher;
						pusher.Initialize(prototypePusher.playerControls, prototypePusher.playerCamera, currentRound.targetPosition, currentRound.activePushedObject.transform);
					}
				}
			} else {
				// Single-player clones reuse the prototype's controls and camera.
				currentRound.Initialize(prototypeRI.playerControls, prototypeRI.playerCamera, this);
			}
        }
        else
        {
            currentRound = playerLevelDefiniton.GetRoundInstance(roundNumber);
        }

        roundNumber += 1;
		playerUI.SetCircleProgress(0.0f);

		// Both start at the round's duration; InRound_Update counts roundTimer down against
		// roundTime.
		roundTime = currentRound.roundTime;
		roundTimer = currentRound.roundTime;
		playerUI.UpdateTimer(roundTime, roundTimer);
        currentRound.StartRound(playerCamera);
		playerCamera.InitializeRoundCamera(currentRound, currentRound.otherTrackedObjects);

        playerCamera.SetFogDistance(currentRound.fogDistance);
        playerCamera.SetClippingDistance(currentRound.nearClippingDistance);

        // wait for  round to finish sequence
        StartCoroutine(WaitForRoundInstanceStarted());
    }

    IEnumerator WaitForRoundInstanceStarted()
    {
        while (currentRound.startingRound)
        {
            yield return null;
        }

        roundStateMachine.ChangeState(RoundState.InRound);
    }

    private void InRound_Enter()
    {
		lockInTimer = 0.0f;
    }

    private void InRound_Update()
    {

		// Timer expiry ends the round and returns before any lock-in handling; the UI is pinned at
		// 0 rather than showing a negative remainder.
		roundTimer -= Time.deltaTime;
		playerUI.UpdateTimer(roundTime, roundTimer);
		if (roundTimer <= 0) {
			playerUI.UpdateTimer(roundTime, 0);
            roundStateMachine.ChangeState(RoundState.EndRound);
			return;
		}

		if (Singleton<MultiplayerController>.instance.isCooperativeMode) {
			bool lockin = false;
			// Each team member holding the button adds deltaTime × 1.25 / team size, so the whole
			// team holding fills the gauge at 1.25× real time. With two members at 60 fps, both
			// holding add 1/48 s per frame and fill a 1 s gauge in 0.8 s, while one alone takes
			// 1.6 s.
			float lockInStep = Time.deltaTime / Singleton<MultiplayerController>.instance.teams [playerIndex].Count;
			lockInStep *= 1.25f;
			for (var i = 0; i < Singleton<MultiplayerController>.instance.teams [playerIndex].Count; i++) {
				// Maps the team's i-th member to its registered player and fetches that player's
				// device; players without a device are skipped.
				InputDevice playerInput = Singleton<ControllerInputManager>.instance.GetInputInstance (Singleton<MultiplayerController>.instance.registeredPlayers [Singleton<MultiplayerController>.instance.teams [playerIndex] [i]].playerControllerID);
				if (playerInput != null) {
					// Keyboard devices report their own button flags; other InControl devices use
					// Action1.
					if (playerInput.GetType () == typeof(KeyboardDeviceInput)) {
						var keyInput = playerInput as KeyboardDeviceInput;
						// A fresh press disables the round's inputs and starts the looping charge
						// sound only if none is playing, so one sound serves the whole team.
						if (keyInput.AButtonDown) {
							currentRound.ToggleInputsEnabled (false);
							lockin = true;
							if (chargeSound == null) {
								chargeSound = AudioController.instance.PlaySound (SoundEnum.SparkleLoop, transform.position, AudioGroupEnum.SoundEffects, .3f, false);						
								chargeSound.loop = true;
								chargeSound.pitch = freqLow;
								chargeSound.volume = vollow;
							}

						}
						if (keyInput.AButtonPressed) {
							lockInTimer += lockInStep;
							playerUI.SetCircleProgress (lockInTimer / lockInTime);
							if (chargeSound != null) {
								chargeSound.pitch = Mathf.Lerp (freqLow, freqHigh, lockInTimer / lockInTime);
								chargeSound.volume = Mathf.Lerp (vollow, volhigh, lockInTimer / lockInTime);
							}
							// A full gauge stops the charge sound, plays a ting and ends the
							// round.
							if (lockInTimer > lockInTime) {
								if (chargeSound != null)
									Destroy (chargeSound.gameObject);
								AudioController.instance.PlaySound (SoundEnum.Ting, transform.position, AudioGroupEnum.SoundEffects, .3f, false);						

								roundStateMachine.ChangeState (RoundState.EndRound);
							}
							lockin = true;
						}
					} else {
						if (playerInput.Action1.WasPressed) {
							currentRound.ToggleInputsEnabled (false);
							lockin = true;
							if (chargeSound == null) {
								chargeSound = AudioController.instance.PlaySound (SoundEnum.SparkleLoop, transform.position, AudioGroupEnum.SoundEffects, .3f, false);						
								chargeSound.loop = true;
								chargeSound.pitch = freqLow;
								chargeSound.volume = vollow;
							}
						}
						if (playerInput.Action1) {
							lockInTimer += lockInStep;
							playerUI.SetCircleProgress (lockInTimer / lockInTime);
							if (chargeSound != null) {
								chargeSound.pitch = Mathf.Lerp (freqLow, freqHigh, lockInTimer / lockInTime);
								chargeSound.volume = Mathf.Lerp (vollow, volhigh, lockInTimer / lockInTime);
							}
							if (lockInTimer > lockInTime) {
								if (chargeSound != null)
									Destroy (chargeSound.gameObject);
								AudioController.instance.PlaySound (SoundEnum.Ting, transform.position, AudioGroupEnum.SoundEffects, .3f, false);						

								roundStateMachine.ChangeState (RoundState.EndRound);
							}
							lockin = true;
						}
					}
				}
			}
			// When no member held the button this frame, inputs come back, the gauge empties and
			// the charge sound stops.
			if (!lockin) {
				currentRound.ToggleInputsEnabled (true);
				lockInTimer = 0.0f;
				playerUI.SetCircleProgress (0.0f);
				// Unity's null comparison treats a destroyed source as null, so a later press
				// starts a new sound.
				if (chargeSound != null) {
					Destroy (chargeSound.gameObject);
				}
			}
		} else {
			var playerInput = playerControls == ControllerID.Any ? Singleton<ControllerInputManager>.instance.GetInputInstance (ControllerID.Any) : Singleton<ControllerInputManager>.instance.GetInputInstance (playerControls);
			if (playerInput != null) {
				if (playerInput.GetType () == typeof(KeyboardDeviceInput)) {
					var keyInput = playerInput as KeyboardDeviceInput;
					// Each new press restarts the charge sound from its lowest pitch and volume.
					if (keyInput.AButtonDown) {
						currentRound.ToggleInputsEnabled (false);

						if (chargeSound != null)
							Destroy (chargeSound.gameObject);

						chargeSound = AudioController.instance.PlaySound (SoundEnum.SparkleLoop, transform.position, AudioGroupEnum.SoundEffects, .3f, false);						
						chargeSound.loop = true;
						chargeSound.pitch = freqLow;
						chargeSound.volume = vollow;
					}
					if (keyInput.AButtonPressed) {
						// Here the gauge fills at real time, so with lockInTime at 1 the button
						// must be held just over one second.
						lockInTimer += Time.deltaTime;
						playerUI.SetCircleProgress (lockInTimer / lockInTime);

						if (chargeSound != null) {
							chargeSound.pitch = Mathf.Lerp (freqLow, freqHigh, lockInTimer / lockInTime);
							chargeSound.volume = Mathf.Lerp (vollow, volhigh, lockInTimer / lockInTime);
						}

						if (lockInTimer > lockInTime) {						
							if (chargeSound != null)
								Destroy (chargeSound.gameObject);
							AudioController.instance.PlaySound (SoundEnum.Ting, transform.position, AudioGroupEnum.SoundEffects, .3f, false);						

							roundStateMachine.ChangeState (RoundState.EndRound);
						}
					}
					// Releasing the button before the gauge fills cancels the lock-in and restores
					// the round's inputs.
					if (keyInput.AButtonUp) {
						currentRound.ToggleInputsEnabled (true);
						lockInTimer = 0.0f;
						playerUI.SetCircleProgress (0.0f);
						if (chargeSound != null)
							Destroy (chargeSound.gameObject);
					}
				} else {
					if (playerInput.Action1.WasPressed) {
						currentRound.ToggleInputsEnabled (false);

						if (chargeSound != null)
							Destroy (chargeSound.gameObject);

						chargeSound = AudioController.instance.PlaySound (SoundEnum.SparkleLoop, transform.position, AudioGroupEnum.SoundEffects, .3f, false);						
						chargeSound.loop = true;
						chargeSound.pitch = freqLow;
						chargeSound.volume = vollow;
					}
					if (playerInput.Action1) {
						lockInTimer += Time.deltaTime;
						playerUI.SetCircleProgress (lockInTimer / lockInTime);

						if (chargeSound != null) {
							chargeSound.pitch = Mathf.Lerp (freqLow, freqHigh, lockInTimer / lockInTime);
							chargeSound.volume = Mathf.Lerp (vollow, volhigh, lockInTimer / lockInTime);
						}

						if (lockInTimer > lockInTime) {
							roundStateMachine.ChangeState (RoundState.EndRound);
							AudioController.instance.PlaySound (SoundEnum.Ting, transform.position, AudioGroupEnum.SoundEffects, .3f, false);						
							if (chargeSound != null)
								Destroy (chargeSound.gameObject);						
						}
					}
					if (playerInput.Action1.WasReleased) {
						currentRound.ToggleInputsEnabled (true);
						lockInTimer = 0.0f;
						playerUI.SetCircleProgress (0.0f);
						if (chargeSound != null)
							Destroy (chargeSound.gameObject);
					}
				}
			}

		}
		
    }

    private void InRound_Exit()
    {
		// Stops any charge sound on every exit from InRound, including timer expiry and a forced
		// end.
		if (chargeSound != null)
			Destroy (chargeSound.gameObject);    }

    // Called when any part of the game controller decides to force the round to end
    // e.g. GameController's EndRoundState, or a Pushed component
    public virtual void ForceEndRound(GameObject requester)
    {
        Debug.Log("End round " + currentRound.roundNumber + " forced from " + requester.name);

        // A request from a pushed object that belongs to a round other than the current one is
        // ignored; requesters without Pushed always end the round.
        Pushed pushed = requester.GetComponent<Pushed>();
		if (pushed != null) {
			Debug.Log ("End round requested from round " + pushed.ownerRoundInstance.roundNumber);
			if (pushed.ownerRoundInstance.roundNumber != currentRound.roundNumber) {
				Debug.Log ("Request from wrong round return");
				return;
			}
		}

		roundStateMachine.ChangeState(RoundState.EndRound);
    }

    private void EndRound_Enter()
	{
		if (chargeSound != null)
			Destroy(chargeSound.gameObject);

		// Shows the gauge full, then ends the round, disables its inputs and switches the camera
		// to its end-of-round view.
		playerUI.SetCircleProgress(1.0f);
		currentRound.EndRound();		
		currentRound.ToggleInputsEnabled(false);
		playerCamera.SwitchToEndRound();
	}
}
