/*
 * Fills one level card in the level-select carousel for a single level and forwards its button
 * press to the owning menu. Initialize picks one of three looks. A level with no LevelInfo shows a
 * "Coming Soon" card; a locked level is greyed out and shows the previous level's stars against
 * the unlock requirement; an unlocked level shows how many stars it has earned.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectScrollItem : MonoBehaviour {

	//*************************
	//Constructor for the oject
	//*************************
	#region Constructor
	#endregion



	//*************************
	//Public Variables
	//*************************
	#region Public Variables
	public Button selectButton;
	/// <summary>
	/// The first three star foreground objects show earned stars for unlocked levels, and the
	/// locked group instead shows what is needed to unlock.
	/// </summary>
	public Text selectButtonText;
	public Image levelImage;
	public Text levelName;
	public GameObject lockedImageGO;
	
	public GameObject lockedStarGroup;
	public Text lockedStarRequirementText;
	public Image previousLevelImage;
	public Text previousLevelText;
	public GameObject unlockedStarGroup;
	public GameObject starFG1;
	public GameObject starFG2;
	public GameObject starFG3;
	#endregion

	//*************************
	//Private Variables
	//*************************
	#region Private Variables
	#endregion


	//*************************
	//Public Properties
	//*************************
	#region Public Properties
	public LevelNames myLevel {
		// Both are set only in Initialize; SelectButtonPressed relies on myMenu, so Initialize
		// must run first.
		get;
		protected set;
	}
	
	public LevelSelectMenu myMenu {
		get;
		protected set;
	}
	#endregion



	//*************************
	//MonoBehaviour Functions
	//*************************
	#region MonoBehaviour Functions
	#endregion



	//*************************
	//Private Methods
	//*************************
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

	public void Initialize(LevelNames levelName, LevelSelectMenu levelSelectMenu) {
		myLevel = levelName;
		myMenu = levelSelectMenu;
		LevelInfo chosenLevelInfo = null;
		LevelModel.instance.allLevelInfo.TryGetValue(levelName, out chosenLevelInfo);
		if(chosenLevelInfo != null) {
			this.levelName.text = chosenLevelInfo.writtenLevelName;
			// Sprites are loaded from Resources by the level enum's name, so each level needs a
			// matching sprite under that folder.
			levelImage.sprite = Resources.Load<Sprite>("Images/LevelSelectSprites/"+levelName);
			selectButtonText.text = "Select";
			if(!chosenLevelInfo.LevelLocked()) {
				lockedStarGroup.SetActive(false);
				unlockedStarGroup.SetActive(true);
				lockedImageGO.SetActive(false);
				levelImage.color = Color.white;
				// Lights as many star foregrounds as stars earned, from 0 to 3.
				if(chosenLevelInfo.earnedStars == 0) {
					starFG1.SetActive(false);
					starFG2.SetActive(false);
					starFG3.SetActive(false);
				} else if(chosenLevelInfo.earnedStars == 1) {
					starFG1.SetActive(true);
					starFG2.SetActive(false);
					starFG3.SetActive(false);
				} else if(chosenLevelInfo.earnedStars == 2) {
					starFG1.SetActive(true);
					starFG2.SetActive(true);
					starFG3.SetActive(false);
				} else if(chosenLevelInfo.earnedStars == 3) {
					starFG1.SetActive(true);
					starFG2.SetActive(true);
					starFG3.SetActive(true);
				}
			} else {
				lockedStarGroup.SetActive(true);
				unlockedStarGroup.SetActive(false);
				selectButtonText.text = "Locked";
				lockedImageGO.SetActive(true);
				levelImage.color = Color.grey;
				LevelInfo previousLevelInfo = null;
				LevelModel.instance.allLevelInfo.TryGetValue(chosenLevelInfo.previousLevelName, out previousLevelInfo);
				if(previousLevelInfo != null) {
					// Shows stars earned on the previous level over stars needed, for example
					// "1/2". This stays unset if the previous level has no LevelInfo.
					string starRequirement = previousLevelInfo.earnedStars + "/" + chosenLevelInfo.starsToUnlock;
					lockedStarRequirementText.text = starRequirement;
					previousLevelImage.sprite = Resources.Load<Sprite>("Images/LevelSelectSprites/"+previousLevelInfo.levelName);
					previousLevelText.text = previousLevelInfo.writtenLevelName;
				}
			}
		} else {
			// A level with no LevelInfo shows a placeholder card with three empty stars.
			this.levelName.text = "Coming Soon";
			levelImage.sprite = Resources.Load<Sprite>("Images/LevelSelectSprites/ComingSoon");
			lockedStarGroup.SetActive(false);
			unlockedStarGroup.SetActive(true);
			starFG1.SetActive(false);
			starFG2.SetActive(false);
			starFG3.SetActive(false);
		}
	}

	public void SelectButtonPressed() {
		myMenu.SelectLevel(this);
	}
	#endregion



	//*************************
	//Coroutines and Events
	//*************************
	#region Coroutines and Events
	#endregion

}
