/*
 * Drives the level-select screen, which is a horizontal carousel of level cards with the current
 * card in the center and its neighbours scaled down on either side. Two frames after Start,
 * InitializeOnStart builds one LevelSelectScrollItem per level in LevelModel order, links their
 * left/right navigation, and places the first two cards. When a card gets focus, whether through
 * the input module's selection event or ScrollLeft/ScrollRight, ScrollListTo updates listPosition.
 * It also repoints the bottom buttons' "up" target at the centered card and runs MoveLevelMenuItem
 * coroutines to slide neighbours between the five slots. A name-change group is shown only when
 * one player is registered.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class LevelSelectMenu : FullScreenMenu {

	//*************************
	//Constructor for the oject
	//*************************
	#region Constructor
	#endregion



	//*************************
	//Public Variables
	//*************************
	#region Public Variables
	public GameObject scrollListContentPrefab;
	/// <summary>
	/// Not used anywhere in this class.
	/// </summary>
	public GameObject scrollListContentEmptyPrefab;
	public RectTransform scrollContentParent;
	
	/// <summary>
	/// Slot anchors for the left, center and right visible cards; the two offscreen slots are
	/// derived from them.
	/// </summary>
	public RectTransform leftItemPosition;
	public RectTransform centerItemPosition;
	public RectTransform rightItemPosition;
	#endregion

	//*************************
	//Private Variables
	//*************************
	#region Private Variables
	public List<LevelSelectScrollItem> scrollListItems;
	/// <summary>
	/// Set in InitializeOnStart by extending the center-to-side vector 1.5 times past the side
	/// slot. For example, left at x=-300 and center at 0 give -300 + 1.5*(-300) = -750.
	/// </summary>
	private Vector3 offscreenLeftItemPosition;
	private Vector3 offscreenRightItemPosition;
	/// <summary>
	/// Index in scrollListItems of the centered card, starting at 0; ScrollListTo changes it only
	/// for in-range indices.
	/// </summary>
	private int listPosition;
	
	public GameObject nameChangeGroup;
	public Button nameChangeButton;
	public Text nameText;
	
	/// <summary>
	/// Card scales: full size in the center, 0.9 in the side slots, 0.8 while offscreen.
	/// </summary>
	private Vector3 bigScale = Vector3.one;
	private Vector3 medScale = 0.9f*Vector3.one;
	private Vector3 smallScale = 0.8f*Vector3.one;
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

	public override FullScreenMenus GetImplicitBackMenu() {
		// With more than one registered player, Back goes to a setup screen: megaTeamSetup only
		// for cooperative play with more than one team, otherwise multiplayerSetup.
		if(MultiplayerController.instance.GetRegisteredPlayerCount() > 1) {
			if(MultiplayerController.instance.isCooperativeMode && MultiplayerController.instance.teams.Count > 1) {
				return FullScreenMenus.megaTeamSetup;
			} else {
				return FullScreenMenus.multiplayerSetup;
			}
		} else {
			return base.GetImplicitBackMenu();
		}
	}
	
	public override void OnActivate() {
		base.OnActivate();

		// Navigation is a struct, so it is copied, edited and assigned back; editing the copy
		// alone would change nothing. In multiplayer, pressing right from both bottom buttons
		// leads nowhere, because the name-change button is hidden.
		Navigation tempNav = menuButtons[0].navigation;
		if(MultiplayerController.instance.GetRegisteredPlayerCount() > 1) {
			tempNav.selectOnRight = null;
		} else {
			tempNav.selectOnRight = nameChangeButton;
		}
		menuButtons[0].navigation = tempNav;
		
		tempNav = menuButtons[1].navigation;
		if(MultiplayerController.instance.GetRegisteredPlayerCount() > 1) {
			tempNav.selectOnRight = null;
		} else {
			tempNav.selectOnRight = nameChangeButton;
		}
		menuButtons[1].navigation = tempNav;

		if(MultiplayerController.instance.GetRegisteredPlayerCount() > 1) {
			nameChangeGroup.SetActive(false);
		} else {
			nameChangeGroup.SetActive(true);
			// Refreshes the label each time the menu opens, so a name set elsewhere shows up.
			nameText.text = MultiplayerController.instance.singlePlayerName;
		}
	}

	protected override void Start() {
		base.Start();
		// Setup runs as a coroutine because it waits two frames before building the list.
		StartCoroutine(InitializeOnStart());
	}

	public void ScrollLeft() {
		StartCoroutine(ScrollListTo(listPosition-1));
	}

	public void ScrollRight() {
		StartCoroutine(ScrollListTo(listPosition+1));
	}

	public override Selectable GetSelectedButton() {
		// A listPosition of 0 falls through to the second branch, which returns the same first
		// card.
		if(listPosition > 0 && scrollListItems.Count > listPosition && scrollListItems[listPosition] != null) {
			return scrollListItems[listPosition].selectButton;
		} else if(scrollListItems.Count > 0 && scrollListItems[0] != null) {
			return scrollListItems[0].selectButton;
		} else {
			return base.GetSelectedButton();
		}
	}
	#endregion



	//*************************
	//Coroutines and Events
	//*************************
	#region Coroutines and Events

	private IEnumerator InitializeOnStart() {
		// Let everything initialize first
		yield return null;
		// The two empty frames give other objects, such as LevelModel and MenuSystem, time to
		// initialise before they are read.
		yield return null;
		scrollListItems = new List<LevelSelectScrollItem>();
		offscreenLeftItemPosition = leftItemPosition.transform.localPosition + 1.5f*(leftItemPosition.transform.localPosition - centerItemPosition.transform.localPosition);
		offscreenRightItemPosition = rightItemPosition.transform.localPosition + 1.5f*(rightItemPosition.transform.localPosition - centerItemPosition.transform.localPosition);

		List<LevelNames> orderedLevelList = LevelModel.instance.GetOrderedLevelList();
		for(int i=0; i < orderedLevelList.Count; i++) {
			GameObject newListContent = GameObject.Instantiate(scrollListContentPrefab);
			newListContent.transform.SetParent(scrollContentParent, false);
			newListContent.transform.SetAsLastSibling();
			// Every card starts parked offscreen right; only the first two are moved into view
			// below.
			newListContent.transform.localPosition = offscreenRightItemPosition;
			LevelSelectScrollItem newItem = newListContent.GetComponent<LevelSelectScrollItem>();
			scrollListItems.Add(newItem);
			Navigation tempNav = newItem.selectButton.navigation;
			// Down from any card reaches the first bottom button, and each new card is
			// cross-linked with the previous one for left/right navigation.
			tempNav.selectOnDown = menuButtons[0];
			if(i>0) {
				tempNav.selectOnLeft = scrollListItems[i-1].selectButton;
				Navigation leftNav = scrollListItems[i-1].selectButton.navigation;
				leftNav.selectOnRight = newItem.selectButton;
				scrollListItems[i-1].selectButton.navigation = leftNav;
			}
			newItem.selectButton.navigation = tempNav;
			newItem.Initialize(orderedLevelList[i], this);
		}
		Navigation defaultNavigation = menuButtons[0].navigation;
		// Up from either bottom button starts at the first card; ScrollListTo repoints this as the
		// list moves.
		defaultNavigation.selectOnUp = scrollListItems[0].selectButton;
		menuButtons[0].navigation = defaultNavigation;
		defaultNavigation = menuButtons[1].navigation;
		defaultNavigation.selectOnUp = scrollListItems[0].selectButton;
		menuButtons[1].navigation = defaultNavigation;
		
		// From here on, focusing a card by any means scrolls it into the center; OnDestroy removes
		// this subscription.
		MenuSystem.instance.menuSystemInputModule.SelectedGameObjectChangedDelegate += NewGameObjectSelectedHandler;

		// Indexes cards 0 and 1, so the level list must hold at least two entries.
		scrollListItems[0].transform.localPosition = centerItemPosition.localPosition;
		scrollListItems[1].transform.localPosition = rightItemPosition.localPosition;
		scrollListItems[1].transform.localScale = medScale;
		
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
		// Null checks cover teardown, where the menu system or its input module may already be
		// destroyed.
		if(MenuSystem.instance != null && MenuSystem.instance.menuSystemInputModule != null) {
			MenuSystem.instance.menuSystemInputModule.SelectedGameObjectChangedDelegate -= NewGameObjectSelectedHandler;
		}
	}

	private void NewGameObjectSelectedHandler(GameObject newSelectedGO) {
		// Ignores focus changes while this menu lacks control, so the carousel does not scroll
		// underneath another panel.
		if(!hasControl) {
			return;
		}
		// A card's button is a direct child of the card, so the card component is looked up on the
		// selected object's parent.
		LevelSelectScrollItem levelSelectItem = newSelectedGO.transform.parent.GetComponent<LevelSelectScrollItem>();
		if(levelSelectItem != null && scrollListItems.Contains(levelSelectItem)) {
			StartCoroutine(ScrollListTo(scrollListItems.IndexOf(levelSelectItem)));
		}
	}
	
	private IEnumerator ScrollListTo(int newListPosition) {
		// Out-of-range targets and the current position do nothing, so ScrollLeft at 0 or
		// ScrollRight at the last card is a no-op.
		if(newListPosition < scrollListItems.Count && newListPosition >= 0) {
			// Moving right: the card two left goes offscreen left, the old center goes left, the
			// new center comes in from the right, and the next card enters from offscreen right.
			// The start positions are those of a one-step move.
			if(newListPosition > listPosition) {
				listPosition = newListPosition;
				Navigation defaultNavigation = menuButtons[0].navigation;
				defaultNavigation.selectOnUp = scrollListItems[listPosition].selectButton;
				menuButtons[0].navigation = defaultNavigation;
				defaultNavigation = menuButtons[1].navigation;
				defaultNavigation.selectOnUp = scrollListItems[listPosition].selectButton;
				menuButtons[1].navigation = defaultNavigation;
				if(listPosition - 2 >= 0) {
					StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition - 2].gameObject, leftItemPosition.localPosition, offscreenLeftItemPosition, medScale, smallScale));
				}
				if(listPosition - 1 >= 0) {
					StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition - 1].gameObject, centerItemPosition.localPosition, leftItemPosition.localPosition, bigScale, medScale));
				}
				if(listPosition+1 < scrollListItems.Count) {
					StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition + 1].gameObject, offscreenRightItemPosition, rightItemPosition.localPosition, smallScale, medScale));
				}
				// Only the centered card's slide is awaited; the neighbour slides run alongside it
				// and take the same 0.15 s.
				yield return StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition].gameObject, rightItemPosition.localPosition, centerItemPosition.localPosition, medScale, bigScale));
			} else if(newListPosition < listPosition) {
				listPosition = newListPosition;
				Navigation defaultNavigation = menuButtons[0].navigation;
				defaultNavigation.selectOnUp = scrollListItems[listPosition].selectButton;
				menuButtons[0].navigation = defaultNavigation;
				defaultNavigation = menuButtons[1].navigation;
				defaultNavigation.selectOnUp = scrollListItems[listPosition].selectButton;
				menuButtons[1].navigation = defaultNavigation;
				
				// Moving left mirrors the right case: cards enter from offscreen left, and the
				// card two to the right leaves offscreen right.
				if(listPosition-1 >= 0) {
					StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition - 1].gameObject, offscreenLeftItemPosition, leftItemPosition.localPosition, smallScale, medScale));
				}
				if(listPosition+1 < scrollListItems.Count) {
					StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition+1].gameObject, centerItemPosition.localPosition, rightItemPosition.localPosition, bigScale, medScale));
				}
				if(listPosition+2 < scrollListItems.Count) {
					StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition+2].gameObject, rightItemPosition.localPosition, offscreenRightItemPosition, medScale, smallScale));
				}
				yield return StartCoroutine(MoveLevelMenuItem(scrollListItems[listPosition].gameObject, leftItemPosition.localPosition, centerItemPosition.localPosition, medScale, bigScale));
			}
		}
	}
	
	protected IEnumerator MoveLevelMenuItem(GameObject item, Vector3 startPos, Vector3 endPos, Vector3 startScale, Vector3 endScale) {
		// Interpolates over 0.15 s of MenuSystem UI time. For example, 0.05 s steps give percent
		// 0, 1/3 and 2/3, then the final assignment snaps the card exactly to its end position and
		// scale.
		float moveTime = 0.15f;
		float moveTimer = 0;
		while(moveTimer < moveTime) {
			float percent = moveTimer/moveTime;
			item.transform.localPosition = Vector3.Lerp(startPos, endPos, percent);
			item.transform.localScale = Vector3.Lerp(startScale, endScale, percent);
			yield return null;
			moveTimer += MenuSystem.instance.uiDeltaTime;
		}
		item.transform.localPosition = endPos;
		item.transform.localScale = endScale;
		yield return null;
	}

	public void SelectLevel(LevelSelectScrollItem item) {
		LevelNames levelName = item.myLevel;
		LevelInfo chosenLevelInfo = null;
		LevelModel.instance.allLevelInfo.TryGetValue(levelName, out chosenLevelInfo);
		// A level with no LevelInfo or a locked level only logs; nothing else happens.
		if(chosenLevelInfo == null || chosenLevelInfo.LevelLocked()) {
			Debug.Log("Can't start level : " + levelName);
		} else {
			Debug.Log("Start level : " + levelName);
			MenuSystem.instance.SwitchToLevelDetail(levelName);
		}
	}

	public void NameChangeButtonPressed() {
		// Opens a text-entry panel for any controller; NameChangeComplete runs as its callback
		// with the entered text.
		MenuSystem.instance.CreateGenericTextEntryPanel(NameChangeComplete, ControllerID.Any);
	}

	public void NameChangeComplete(string newName) {
		MultiplayerController.instance.singlePlayerName = newName;
		nameText.text = MultiplayerController.instance.singlePlayerName;
		// Saves immediately after updating the label so the new name persists.
		SaveModel.instance.Save(false);
	}

	#endregion

}
