/*
 * Runs the loading overlay: a fill-based progress bar, a rotating tip, and two panels that slide
 * in from above and below. Awake records each panel's resting position and parks it 500 units
 * outside. MoveBitsIn picks the next tip and animates both panels back over half a second, while
 * MoveBitsOut snaps them out again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class LoadingScreenComponent : MonoBehaviour {

	//*************************
	//Constructor for the oject
	//*************************
	#region Constructor
	#endregion



	//*************************
	//Public Variables
	//*************************
	#region Public Variables
	public Image loadingBarFG;
	public Text tipText;
	public RectTransform topPieceTransform;
	public RectTransform bottomPieceTransform;
	#endregion



	//*************************
	//Private Variables
	//*************************
	#region Private Variables
	private Vector2 topInPos;
	private Vector2 bottomInPos;
	#endregion


	//*************************
	//Public Properties
	//*************************
	#region Public Properties
	#endregion

	//*************************
	//MonoBehaviour Functions
	//*************************
	#region MonoBehaviour Functions
	#endregion

	string[] tips = new string[] {
		"Push the monument piece to the target position. The gods judge you on position and rotation.",
		"The gods are fickle. Levels are judged differently based on the level’s difficulty.",
		"50 points earns 1 star, 70 points earns 2 stars, and 90 points earns 3 stars.",
		"A new hat is unlocked for each newly earned star.",
		"Stars can be earned in any game mode: single player, versus, or cooperative.",
		"If you lose a team member, don’t worry, the others can pick up the slack!",
		"Practice mode is unlocked after earning 1 Star in a world. Practice mode lets you jump to your favourite level.",
		"Thank you for playing Monumental Failure."
	};

	private void Awake() {
		topInPos = topPieceTransform.anchoredPosition;
		topPieceTransform.anchoredPosition = topInPos + 500f*Vector2.up;
		bottomInPos = bottomPieceTransform.anchoredPosition;
		bottomPieceTransform.anchoredPosition = bottomInPos + 500f*Vector2.down;
		// Starts the bar empty.
		SetLoadingBarProgress(0);
	}

	public void SetLoadingBarProgress(float percent) {
		// Clamps to 0–1, so 1.3 fills the bar completely and -0.2 empties it.
		percent = Mathf.Clamp01(percent);
		loadingBarFG.fillAmount = percent;
	}

	public IEnumerator MoveBitsIn() {
		// The tip index lives on MultiplayerController, so it survives between loading screens;
		// each call shows the current tip and advances it, wrapping from the last of the eight
		// tips back to 0.
		int tipIndex = MultiplayerController.instance.loadingTipIndex;
		tipText.text = tips[tipIndex];
		tipIndex++;
		if(tipIndex >= tips.Length) {
			tipIndex = 0;
		}
		MultiplayerController.instance.loadingTipIndex = tipIndex;
		// Starts from wherever the panels currently are, usually the parked offscreen positions.
		Vector2 topOut = topPieceTransform.anchoredPosition;
		Vector2 bottomOut = bottomPieceTransform.anchoredPosition;
		float time = 0.5f;
		float timer = 0;
		while(timer < time) {
			// Uses game Time.deltaTime over 0.5 s; the closing assignments put both panels exactly
			// at rest.
			timer += Time.deltaTime;
			yield return null;
			float percent = timer/time;
			topPieceTransform.anchoredPosition = Vector2.Lerp(topOut, topInPos, percent);
			bottomPieceTransform.anchoredPosition = Vector2.Lerp(bottomOut, bottomInPos, percent);
		}
		topPieceTransform.anchoredPosition = topInPos;
		bottomPieceTransform.anchoredPosition = bottomInPos;
	}

	public void MoveBitsOut() {
		// Snaps out instantly with no animation, to the same offsets Awake used.
		topPieceTransform.anchoredPosition = topInPos + 500f*Vector2.up;
		bottomPieceTransform.anchoredPosition = bottomInPos + 500f*Vector2.down;
	}

	#region Private Methods
	#endregion



	//*************************
	//Protected Methods
	//*************************
	#region Protected Methods
	#endregion



	//*************************
	//Public Methods
	//*************************
	#region Public Methods
	#endregion



	//*************************
	//Coroutines and Events
	//*************************
	#region Coroutines and Events
	#endregion
}
