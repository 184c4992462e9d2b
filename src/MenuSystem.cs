/*
 * Runs the game's UI. It loads menu prefabs from Resources under the main canvas, caches one
 * instance per full-screen menu and pop-up id, and keeps a history list of full-screen menus with
 * a cursor, so SwitchToMenu can tell forward, back and new navigation apart and pick slide
 * directions. Each frame Update measures real-time delta, switches between mouse and button input,
 * and feeds movement and submit to the input module, or sends back presses to the active menu.
 * Opening a pop-up takes control from the active menu. HidePopUpMenu returns control one frame
 * later to the full-screen menu at the history cursor. The scoreboard and the in-game UI are held
 * outside the history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuSystem : Singleton<MenuSystem>
{
	
	const bool TURN_OFF_INACTIVE_SLIDE_MENUS = true;
	
	/// <summary>
	/// Created once by ShowBackground and afterwards only toggled active or inactive.
	/// </summary>
	public MenuBackground activeBackground { get; private set; }
	
	public Canvas mainCanvas;
	public EventSystem activeEventSystem;
	public InputModule menuSystemInputModule;
	public GraphicRaycaster graphicRaycaster;
		
	/// <summary>
	/// Instances stay cached after the player navigates away, so revisiting a menu reuses the same
	/// object. An id may appear several times in the history, but it always maps to this single
	/// instance.
	/// </summary>
	Dictionary<FullScreenMenus, FullScreenMenu> activeMenus;
	Dictionary<PopUpMenus, PopUpMenu> activePopUps;
	/// <summary>
	/// The menu currently taking input. It can be a full-screen menu, a pop-up or the scoreboard,
	/// and Update sends back presses to it.
	/// </summary>
	Menu activeMenu;
	
	/// <summary>
	/// Ordered like browser history. Entries after the cursor are forward history, and they are
	/// discarded when the player opens a new menu from a point earlier in the list.
	/// </summary>
	List<FullScreenMenus> fullScreenHistory;
	/// <summary>
	/// Index of the current menu in fullScreenHistory. A value of -1 means the history is empty.
	/// </summary>
	int fullScreenHistoryPosition;
	
	Stack<PopUpMenus> popUpHistory;
	/// <summary>
	/// Incremented by each Create*Panel call and reset to 0 by ClearAllMenus.
	/// </summary>
	int popUpHistoryPosition = 0;
	
	public SoundEnum buttonHighlightSound;
	public float vuttonHighlightVolume = 1;	
	public LoadingScreenComponent loadingScreenComponenet;
	
	/// <summary>
	/// When set to anything other than Any, button mode polls only this controller. Text entry
	/// panels use this to lock input to one controller.
	/// </summary>
	ControllerID exclusiveController = ControllerID.Any;
	
	float lastTimeStamp = 0;
	/// <summary>
	/// Built from Time.realtimeSinceStartup, which ignores Time.timeScale, so menu slides keep
	/// animating while the game is paused.
	/// </summary>
	public float uiDeltaTime {get; private set;}
	
	/// <summary>
	/// When false, Update stops feeding the input module, but mouse movement can still switch the
	/// menus to mouse mode.
	/// </summary>
	public bool driveInput = true;

	/// <summary>
	/// Distance a hidden menu is moved sideways. Start replaces the default of 5 with the canvas
	/// width.
	/// </summary>
	float menuOutWidth = 5;


	public int lastPracticeLevel;


	/// <summary>
	/// Allocates every collection before the first SwitchToMenu, which reads them. With the cursor
	/// at -1, that call takes the new-menu branch, giving a history of [mainBase] and a cursor of
	/// 0. menuOutWidth still holds 5 here, because Start measures the canvas later.
	/// </summary>
	void Awake() 
	{
		activeMenus = new Dictionary<FullScreenMenus, FullScreenMenu>();
		activePopUps = new Dictionary<PopUpMenus, PopUpMenu>();
		popUpHistory = new Stack<PopUpMenus>();
		fullScreenHistory = new List<FullScreenMenus>();
		
		fullScreenHistoryPosition = -1;
		
		uiDeltaTime = 0;
		lastTimeStamp = Time.realtimeSinceStartup;
		
		ShowBackground();
		
		SwitchToMenu(FullScreenMenus.mainBase);
	}
	
	// Use this for initialization
	void Start () 
	{
		// Using the full canvas width moves a hidden menu completely off-screen.
		menuOutWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
		menuSystemInputModule.SelectedGameObjectChangedDelegate += NewGameObjectSelectedHandler;
		
		// Falls back to the raycaster on the canvas when none is assigned in the inspector.
		if(graphicRaycaster == null)
		{
			graphicRaycaster = mainCanvas.gameObject.GetComponent<GraphicRaycaster>();
		}
	}
	
	/// <summary>
	/// A null selection, such as the one set when switching to mouse mode, plays no sound.
	/// </summary>
	void NewGameObjectSelectedHandler(GameObject newSelectedGO)
	{
		if(newSelectedGO != null && newSelectedGO.activeInHierarchy)
		{
			AudioController.instance.PlaySound(buttonHighlightSound, Vector3.zero, AudioGroupEnum.UI, vuttonHighlightVolume, false);
		}
	}
	
	/// <summary>
	/// Only enables or disables the canvas component, so every menu keeps its state and position.
	/// </summary>
	public void ToggleMenuVisibility(bool toggled)
	{
		mainCanvas.enabled = toggled;
	}
	
	
	
	// Update is called once per frame
	void Update () 
	{
		uiDeltaTime = Time.realtimeSinceStartup - lastTimeStamp;
		lastTimeStamp = Time.realtimeSinceStartup;
		
		// Shift+F1 toggles the whole menu canvas.
		if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			if(Input.GetKeyDown(KeyCode.F1))
			{
				ToggleMenuVisibility(!mainCanvas.enabled);
			}
		}
		
		// The threshold compares squared length, so a delta of (0.6, 0.6) gives 0.72 and is
		// treated as a still mouse.
		if(!driveInput && menuSystemInputModule.inputMode != InputModule.InputMode.Mouse)
		{
			Vector2 mouseDelta = Singleton<ControllerInputManager>.instance.GetMouseDelta();
			bool mouseIsMoving = mouseDelta.sqrMagnitude > 1.0f;
			
			if(mouseIsMoving)
			{
				Debug.Log("Allow some mouse control");
				Cursor.visible = true;
				graphicRaycaster.enabled = true;
				menuSystemInputModule.inputMode = InputModule.InputMode.Mouse;
			}
		}
		
		if(!driveInput)
			return;
		
		// In mouse mode, any keyboard input or any controller button, Command press or left stick
		// movement switches to button mode. The cursor is hidden and the raycaster is disabled so
		// the pointer stops driving selection. A button in the active menu is then reselected.
		if(menuSystemInputModule.inputMode == InputModule.InputMode.Mouse) // see if we need to switch
		{
			InputDevice currentInput = Singleton<ControllerInputManager>.instance.GetInputInstance(ControllerID.Any);
			
			if(currentInput != null)
			{
				// Tests assignability, so subclasses of KeyboardDeviceInput also take the keyboard
				// path here.
				if(currentInput.GetType().IsAssignableTo(typeof(KeyboardDeviceInput)))
				{
					KeyboardDeviceInput keyboard = currentInput as KeyboardDeviceInput;
					if(keyboard.HasInputThisFrame)
					{
						Cursor.visible = false;
						graphicRaycaster.enabled = false;
						menuSystemInputModule.Clear();
						menuSystemInputModule.inputMode = InputModule.InputMode.Buttons;
						
						HighlightAnyButton(activeMenu);
					}
				}
				else if(currentInput != null)
				{
					if(currentInput.AnyButton || currentInput.Command.WasPressed || currentInput.LeftStick)
					{
						Cursor.visible = false;
						graphicRaycaster.enabled = false;
						menuSystemInputModule.Clear();
						menuSystemInputModule.inputMode = InputModule.InputMode.Buttons;		
						
						HighlightAnyButton(activeMenu);
					}
				}
			}
		} // see if we need to switch to mouse mode
		else if(Singleton<ControllerInputManager>.instance.GetMouseDelta().sqrMagnitude > 1)
		{
			// ignore the mouse being still
			Debug.Log("Switch to mouse control");
			Cursor.visible = true;
			graphicRaycaster.enabled = true;
			menuSystemInputModule.inputMode = InputModule.InputMode.Mouse;
			
			activeEventSystem.SetSelectedGameObject(null);
		}
		
		// Button mode translates the polled device into movement and submit for the input module
		// every frame.
		if(menuSystemInputModule.inputMode == InputModule.InputMode.Buttons)
		{
			InputDevice currentInput = null;
			
			if(exclusiveController == ControllerID.Any)
			{
				currentInput = Singleton<ControllerInputManager>.instance.GetInputInstance(ControllerID.Any);
			}
			else
			{	
				currentInput = Singleton<ControllerInputManager>.instance.GetInputInstance(exclusiveController);
			}
			
			if(currentInput != null)
			{
				// Uses an exact type comparison, unlike the assignability test above, so only
				// KeyboardDeviceInput itself takes the keyboard branch here.
				if(currentInput.GetType() == typeof(KeyboardDeviceInput))
				{
					KeyboardDeviceInput keyboard = currentInput as KeyboardDeviceInput;
					// A back press goes to the active menu and returns early, so no movement or
					// submit is sent on that frame.
					if(keyboard.BackButtonDown)
					{
						if(activeMenu != null)
						{
							activeMenu.BackButtonPressed();
						}
						return;
					}
					
					Vector2 movementVector = keyboard.dPad;
					menuSystemInputModule.SetMovementVector(movementVector);
					menuSystemInputModule.SetSubmitButtonPressed( keyboard.StartButtonDown || keyboard.AButtonDown);			
				}
				else
				{
					// On controllers, Action2 acts as back.
					if(currentInput.Action2.WasPressed)
					{
						if(activeMenu != null)
						{
							activeMenu.BackButtonPressed();
						}
						return;
					}
					
					Vector2 movementVector = Vector2.zero;
					
					// The left stick takes priority over the D-pad. Each axis is snapped to -1, 0
					// or 1 once it passes 0.5, and up and left win over down and right. For
					// example, a stick at right 0.7 and up 0.3 gives (1, 0).
					if(currentInput.LeftStick.IsPressed)
					{
						if(currentInput.LeftStickUp.Value > .5f)
							movementVector.y = 1;
						else if(currentInput.LeftStickDown.Value > .5f)
							movementVector.y = -1;
						
						if(currentInput.LeftStickLeft.Value > .5f)
							movementVector.x = -1;
						else if(currentInput.LeftStickRight.Value > .5f)
							movementVector.x = 1;				
					}
					else if(currentInput.DPad.IsPressed)
					{
						if(currentInput.DPadUp.Value > .5f)
							movementVector.y = 1;
						else if(currentInput.DPadDown.Value > .5f)
							movementVector.y = -1;
						
						if(currentInput.DPadLeft.Value > .5f)
							movementVector.x = -1;
						else if(currentInput.DPadRight.Value > .5f)
							movementVector.x = 1;
					}
					
					menuSystemInputModule.SetMovementVector(movementVector);
					// Submit comes from Action1, from Start when the device has that control, or
					// from Command.
					menuSystemInputModule.SetSubmitButtonPressed(
						currentInput.Action1.WasPressed || 
						(currentInput.HasControl(InputControlType.Start) && currentInput.GetControl(InputControlType.Start).WasPressed) || 
						currentInput.Command.WasPressed);		
				} // not keyboard device input
			} // if current input isn't null
		}
	}
	
	/// <summary>
	/// Calling this with no argument restores input from any controller.
	/// </summary>
	public void SetExclusiveControl(ControllerID controller = ControllerID.Any)
	{
		exclusiveController = controller;
	}
	
	/// <summary>
	/// Gets how many active popups or full screen menus with background scrims are active. 
	/// This should tell us how many background items need to be made active.
	/// The one deepest in the list will always be the topper, the one on top of the stack
	/// </summary>
	/// <returns>The active menu count.</returns>
	public int GetActiveMenuCount()
	{
		return activeMenus.Count + activePopUps.Count;
	}
	
	/// <summary>
	/// Returns null for menus that have never been created or were removed by ClearAllMenus.
	/// </summary>
	public FullScreenMenu GetFullScreenMenu(FullScreenMenus menu)
	{
		if(activeMenus.ContainsKey(menu))
		{
			return activeMenus[menu];
		}
		
		return null;
	}
	
	
	/// <summary>
	/// The first sibling renders behind every menu on the canvas. Later calls only reactivate the
	/// existing instance.
	/// </summary>
	public void ShowBackground()
	{
		if(activeBackground == null)
		{
			GameObject menuBackground = Instantiate(Resources.Load("Menus/menuBackgroundPrefab")) as GameObject;
			activeBackground = menuBackground.GetComponent<MenuBackground>();
			
			activeBackground.gameObject.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
			activeBackground.gameObject.GetComponent<RectTransform>().SetAsFirstSibling();
		}
		else
			activeBackground.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Keeps the instance so ShowBackground can reactivate it.
	/// </summary>
	public void HideBackground()
	{
		activeBackground.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Destroys every cached full-screen menu and pop-up and empties the history, so the next
	/// SwitchToMenu starts a fresh history at index 0. The background, the scoreboard and the
	/// in-game UI are not in these dictionaries and survive.
	/// </summary>
	public void ClearAllMenus()
	{
		foreach(KeyValuePair<FullScreenMenus, FullScreenMenu> entry in activeMenus)
		{
			Destroy(entry.Value.gameObject);
		}
		
		fullScreenHistoryPosition = -1;
		fullScreenHistory.Clear();
		activeMenus.Clear();
		
		foreach(KeyValuePair<PopUpMenus, PopUpMenu> entry in activePopUps)
		{
			Destroy(entry.Value.gameObject);
		}
		
		popUpHistoryPosition = 0;
		popUpHistory.Clear();
		activePopUps.Clear();
		
		activeMenu = null;
	}
	
	/// <summary>
	/// Expects at least one menu in the history, because the cursor is used as an index. At the
	/// first entry, a menu that reports an implicit back menu has that menu inserted before itself.
	/// For example, with [levelSelect] and the cursor at 0, the history becomes [mainBase,
	/// levelSelect] with the cursor at 1. The switch to index 0 then takes SwitchToMenu's back
	/// branch.
	/// </summary>
	public void GoBackMenu()
	{
		int desiredIndex = fullScreenHistoryPosition - 1;
		if(desiredIndex < 0)
		{
			if(activeMenus[fullScreenHistory[fullScreenHistoryPosition]].GetImplicitBackMenu() != FullScreenMenus.none)
			{
				FullScreenMenus implicitMenu = activeMenus[fullScreenHistory[fullScreenHistoryPosition]].GetImplicitBackMenu();
				fullScreenHistory.Insert(fullScreenHistoryPosition, implicitMenu);
				fullScreenHistoryPosition++;
				SwitchToMenu(fullScreenHistory[fullScreenHistoryPosition - 1]);
				Debug.Log("move back implicit");
			}
			else
				Debug.Log("too far back");
		}
		else
			SwitchToMenu(fullScreenHistory[desiredIndex]);
	}
	
	/// <summary>
	/// Reuses the cached instance or creates one. The history neighbours then decide the case: the
	/// next entry means forward, the previous entry means back, anything else means a new entry.
	/// For example, with [A, B, C] and the cursor at 2, switching to B moves the cursor to 1.
	/// Switching to D after that writes D at index 2 and drops nothing, giving [A, B, D].
	/// </summary>
	public void SwitchToMenu(FullScreenMenus nextMenu)
	{
		FullScreenMenu potentialMenu = null;
		
		if(activeMenus.ContainsKey(nextMenu) && activeMenus[nextMenu] != null)
		{
			potentialMenu = activeMenus[nextMenu];
		}
		else
		{
			potentialMenu = CreateFullScreenMenu(nextMenu);
			activeMenus.Add(nextMenu, potentialMenu);
		}
		
				
		// Forward is checked first, so when both neighbours equal the target, forward wins.
		if(fullScreenHistory.Count > fullScreenHistoryPosition + 1 && fullScreenHistory[fullScreenHistoryPosition + 1] == nextMenu)
		{
			// check forwards
			if(activeMenu != null)
			{
				// Forward and new moves use the incoming menu's transition. The outgoing menu
				// exits with direction 1, to the left, and the incoming menu enters with -1, from
				// the right.
				HideFullScreenMenu((FullScreenMenu)activeMenu, fullScreenHistoryPosition, potentialMenu.transition, 1);
			}
			
			fullScreenHistoryPosition = fullScreenHistoryPosition + 1;
			ShowFullScreenMenu(potentialMenu, fullScreenHistoryPosition, potentialMenu.transition, -1);
		}
		else if(fullScreenHistoryPosition - 1 >= 0 && fullScreenHistory[fullScreenHistoryPosition - 1] == nextMenu)
		{
			// Only this back branch accepts a pop-up as the active menu. The forward and new
			// branches cast activeMenu to FullScreenMenu.
			if(activeMenu != null)
			{
				if(activeMenu is FullScreenMenu)
					HideFullScreenMenu((FullScreenMenu)activeMenu, fullScreenHistoryPosition, activeMenu.transition, -1);
				else if(activeMenu is PopUpMenu)
					HidePopUpMenu(activeMenu as PopUpMenu);
				else
				{
					Debug.LogWarning("Active menu is neither pop up nor full?");
					Destroy(activeMenu.gameObject);
				}
			}
			
			
			// Back moves use the outgoing menu's transition with reversed directions. The cursor
			// is decremented only after the show call receives the old position.
			ShowFullScreenMenu(potentialMenu, fullScreenHistoryPosition, activeMenu != null ? activeMenu.transition : MenuTransition.none, 1);
			fullScreenHistoryPosition = fullScreenHistoryPosition - 1;
		}
		else
		{
			if(activeMenu != null)
			{
				HideFullScreenMenu((FullScreenMenu)activeMenu, fullScreenHistoryPosition, potentialMenu.transition, 1);
			}
			
			fullScreenHistoryPosition++;
			
			// Overwrites the slot after the cursor and removes everything beyond it. When the
			// cursor is already at the end, the list grows instead.
			if(fullScreenHistory.Count > fullScreenHistoryPosition)
			{
				fullScreenHistory[fullScreenHistoryPosition] = nextMenu;
				fullScreenHistory.RemoveRange(fullScreenHistoryPosition + 1, fullScreenHistory.Count - (fullScreenHistoryPosition + 1));
			}
			else
			{
				fullScreenHistory.Add(nextMenu);
			}
			ShowFullScreenMenu(potentialMenu, fullScreenHistoryPosition, potentialMenu.transition, -1);
		}

		
		// With a slide transition, the menu becomes active here but receives hasControl only when
		// SlideMenu finishes.
		activeMenu = potentialMenu;
		potentialMenu.OnActivate();
	}
	
	/// <summary>
	/// Control is removed immediately, even when the slide is still running. Without a slide, the
	/// menu shifts left by menuOutWidth relative to its current position.
	/// </summary>
	void HideFullScreenMenu (FullScreenMenu menu, int position, MenuTransition menuTransition, int direction)
	{
		menu.hasControl = false;
		
		if(menuTransition == MenuTransition.slide)
			StartCoroutine(SlideMenu(menu, position, direction, false));
		else
			menu.gameObject.transform.localPosition += menuOutWidth * Vector3.left;
	}
	
	/// <summary>
	/// Reparenting as the last sibling draws the menu above all others. Without a slide, it snaps
	/// to the centre and takes control at once.
	/// </summary>
	void ShowFullScreenMenu (FullScreenMenu menu, int position, MenuTransition menuTransition, int direction)
	{
		if(menuTransition == MenuTransition.slide)
		{
			menu.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
			menu.GetComponent<RectTransform>().SetAsLastSibling();
			StartCoroutine(SlideMenu(menu, position, direction, true));
		}
		else
		{
			menu.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
			menu.GetComponent<RectTransform>().SetAsLastSibling();
			menu.transform.localPosition = Vector3.zero;
			HighlightAnyButton(menu);
			menu.hasControl = true;
		}
	}

	
	/// <summary>
	/// Direction 1 places the off-screen point at -menuOutWidth on x, and -1 places it at
	/// +menuOutWidth. For example, with a width of 1920 sliding in from the right, x starts at 1920
	/// and is about 960 after 0.125 s. The null checks stop the work if the menu is destroyed
	/// mid-slide.
	/// </summary>
	IEnumerator SlideMenu(FullScreenMenu menu, int position, int direction, bool moveIn)
	{
		if(menu != null)
			menu.gameObject.SetActive(true);
		
		Debug.Log("Slide started");
		Vector3 inPosition = Vector3.zero;
		Vector3 outPosition = inPosition + direction * menuOutWidth * Vector3.left;
		
		float moveTime = .25f;
		float moveTimer = 0;
		
		while(moveTimer < moveTime && menu != null)
		{
			moveTimer += uiDeltaTime;
			
			if(moveIn)
				menu.transform.localPosition = Vector3.Lerp(outPosition, inPosition, moveTimer / moveTime);
			else
				menu.transform.localPosition = Vector3.Lerp(inPosition, outPosition, moveTimer / moveTime);
			
			yield return null;
		}
		
		// Snaps to the exact end point, since the last lerp step can stop short of or overshoot
		// the timer.
		if(menu != null)
		{
			if(moveIn)
				menu.transform.localPosition = inPosition;
			else 
				menu.transform.localPosition = outPosition;
		}
		
		// After a further 0.05 s, an incoming menu gets a highlighted button and control, while an
		// outgoing one is deactivated.
		moveTime = .05f;
		moveTimer = 0;
		
		while(moveTimer < moveTime)
		{
			moveTimer += uiDeltaTime;
			
			yield return null;
		}
		
		if(moveIn)
		{
			HighlightAnyButton(menu);
			if(menu != null)
				menu.hasControl = true;
		}
		else 
		{
			if(menu != null)
				menu.gameObject.SetActive(false);	
		}
	}
	
	/// <summary>
	/// Does nothing in mouse mode or when the menu reports no selected button. The parameter hides
	/// the field of the same name.
	/// </summary>
	public void HighlightAnyButton(Menu activeMenu)
	{
		if(menuSystemInputModule.inputMode == InputModule.InputMode.Buttons && activeMenu != null && activeEventSystem != null && activeMenu.GetSelectedButton() != null)
		{
			activeEventSystem.SetSelectedGameObject(activeMenu.GetSelectedButton().gameObject);		
		}
	}
	
	
	/// <summary>
	/// The resource path is built from the enum name, so FullScreenMenus.levelDetail loads
	/// "Menus/levelDetailPrefab". A missing prefab yields an empty placeholder with a bare
	/// FullScreenMenu, so navigation still works. Callers must add the result to activeMenus
	/// themselves.
	/// </summary>
	FullScreenMenu CreateFullScreenMenu(FullScreenMenus menu)
	{	
		GameObject menuToLoad = Resources.Load("Menus/" + menu + "Prefab") as GameObject;
		GameObject menuToCreate;
		if(menuToLoad != null)
		{
			menuToCreate = Instantiate(menuToLoad);
			menuToCreate.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
			return menuToCreate.GetComponent<FullScreenMenu>();
		}
		else
		{
			menuToCreate = new GameObject("dummy " + menu + " menu", typeof(RectTransform));
			menuToCreate.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
			return menuToCreate.AddComponent<FullScreenMenu>();
		}

	}
	
	/// <summary>
	/// Initializes the detail menu with the level before SwitchToMenu, which finds this cached
	/// instance and activates it.
	/// </summary>
	public void SwitchToLevelDetail(LevelNames levelToDetail)
	{
		LevelDetailMenu potentialMenu = null;
		
		if(activeMenus.ContainsKey(FullScreenMenus.levelDetail) && activeMenus[FullScreenMenus.levelDetail] != null)
		{
			potentialMenu = activeMenus[FullScreenMenus.levelDetail] as LevelDetailMenu;
		}
		else
		{
			potentialMenu = CreateFullScreenMenu(FullScreenMenus.levelDetail) as LevelDetailMenu;
			activeMenus.Add(FullScreenMenus.levelDetail, potentialMenu);
		}
		
		potentialMenu.Initialize(levelToDetail);
		
		SwitchToMenu(FullScreenMenus.levelDetail);
	}
	
	/// <summary>
	/// Requires a non-null activeMenu, whose control is taken away first. The cached pop-up is
	/// reused, or the prefab is instantiated and cached. It is then filled with text and delegates
	/// and drawn on top at the centre, which also undoes the offset HidePopUpMenu applies. It
	/// becomes the active menu.
	/// </summary>
	public void CreateConfirmationPanel(Action<PopUpMenu> yesButtonDelegate, Action<PopUpMenu> noButtonDelegate, string content, string yesButtonText, string noButtonText)
	{
		activeMenu.hasControl = false;
		
		ConfirmationPopUp potentialMenu = null;
		
		if(activePopUps.ContainsKey(PopUpMenus.confirmation))
		{
			if(activePopUps[PopUpMenus.confirmation] != null)
			{
				potentialMenu = (ConfirmationPopUp)activePopUps[PopUpMenus.confirmation];
			}
			else
			{
				GameObject menuToLoad = Instantiate(Resources.Load("Menus/confirmationPrefab")) as GameObject;
				potentialMenu = menuToLoad.GetComponent<ConfirmationPopUp>();
				
				activePopUps[PopUpMenus.confirmation] = potentialMenu;
			}
		}
		else
		{
			GameObject menuToLoad = Instantiate(Resources.Load("Menus/confirmationPrefab")) as GameObject;
			potentialMenu = menuToLoad.GetComponent<ConfirmationPopUp>();
			activePopUps[PopUpMenus.confirmation] = potentialMenu;
		}
		
		
		
		
		
		potentialMenu.InitializePopUp(content, yesButtonText, noButtonText, yesButtonDelegate, noButtonDelegate);
		
		popUpHistoryPosition++;
		
		potentialMenu.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
		potentialMenu.GetComponent<RectTransform>().SetAsLastSibling();
		potentialMenu.transform.localPosition = Vector3.zero;
		
		HighlightAnyButton(potentialMenu);
		
		potentialMenu.hasControl = true;
		
		activeMenu = potentialMenu;
	}	
	
	/// <summary>
	/// The new player's slot is the registered count plus one, so two registered players give 3.
	/// </summary>
	public void CreateAddPlayerPanel()
	{
		activeMenu.hasControl = false;
		
		AddPlayerPopUp potentialMenu = null;
		
		if(activePopUps.ContainsKey(PopUpMenus.addPlayer))
		{
			if(activePopUps[PopUpMenus.addPlayer] != null)
			{
				potentialMenu = (AddPlayerPopUp)activePopUps[PopUpMenus.addPlayer];
			}
			else
			{
				GameObject menuToLoad = Instantiate(Resources.Load("Menus/addPlayerPrefab")) as GameObject;
				potentialMenu = menuToLoad.GetComponent<AddPlayerPopUp>();
				
				activePopUps[PopUpMenus.addPlayer] = potentialMenu;
			}
		}
		else
		{
			GameObject menuToLoad = Instantiate(Resources.Load("Menus/addPlayerPrefab")) as GameObject;
			potentialMenu = menuToLoad.GetComponent<AddPlayerPopUp>();
		}
		
		
		potentialMenu.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
		potentialMenu.GetComponent<RectTransform>().SetAsLastSibling();
		

		// Toggling the active state makes any OnDisable and OnEnable handlers on a reused pop-up
		// run again.
		potentialMenu.gameObject.SetActive(false);
		potentialMenu.gameObject.SetActive(true);
		
		potentialMenu.Initialize(Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() + 1);
		
		popUpHistoryPosition++;
		
		HighlightAnyButton(potentialMenu);
		
		potentialMenu.hasControl = true;
		
		activeMenu = potentialMenu;
	}
	
	/// <summary>
	/// Hiding the sender first returns activeMenu to the full-screen menu, and that menu's control
	/// is then taken away again. The coroutine started by HidePopUpMenu runs next frame against
	/// whatever activeMenu is then, which is this pop-up. Input is locked to controllerID.
	/// </summary>
	public void CreateTextEntryPanel(PopUpMenu sender, ControllerID controllerID)
	{
		if(sender != null)
			HidePopUpMenu(sender);
		
		SetExclusiveControl(controllerID);
		
		activeMenu.hasControl = false;
		
		TextEntryPopUp potentialMenu = null;
		
		if(activePopUps.ContainsKey(PopUpMenus.textEntry))
		{
			if(activePopUps[PopUpMenus.textEntry] != null)
			{
				potentialMenu = (TextEntryPopUp)activePopUps[PopUpMenus.textEntry];
			}
			else
			{
				GameObject menuToLoad = Instantiate(Resources.Load("Menus/textEntryPrefab")) as GameObject;
				potentialMenu = menuToLoad.GetComponent<TextEntryPopUp>();
				
				activePopUps[PopUpMenus.textEntry] = potentialMenu;
			}
		}
		else
		{
			GameObject menuToLoad = Instantiate(Resources.Load("Menus/textEntryPrefab")) as GameObject;
			potentialMenu = menuToLoad.GetComponent<TextEntryPopUp>();
			activePopUps[PopUpMenus.textEntry] = potentialMenu;
		}
		
		
		potentialMenu.gameObject.SetActive(false);
		potentialMenu.gameObject.SetActive(true);
		
		potentialMenu.Initialize(controllerID);
		
		popUpHistoryPosition++;
		
		potentialMenu.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
		potentialMenu.GetComponent<RectTransform>().SetAsLastSibling();
		potentialMenu.transform.localPosition = Vector3.zero;
		
		HighlightAnyButton(potentialMenu);
		
		potentialMenu.hasControl = true;
		
		activeMenu = potentialMenu;
	}
	
	
	/// <summary>
	/// The same create-or-reuse sequence as the text entry panel, with the callback handed to the
	/// pop-up and input locked to controllerID.
	/// </summary>
	public void CreateGenericTextEntryPanel(Action<string> callback, ControllerID controllerID)
	{

		
		SetExclusiveControl(controllerID);
		
		activeMenu.hasControl = false;
		
		GenericTextEntryPopUp potentialMenu = null;
		
		if(activePopUps.ContainsKey(PopUpMenus.genericTextEntry))
		{
			if(activePopUps[PopUpMenus.genericTextEntry] != null)
			{
				potentialMenu = (GenericTextEntryPopUp)activePopUps[PopUpMenus.genericTextEntry];
			}
			else
			{
				GameObject menuToLoad = Instantiate(Resources.Load("Menus/genericTextEntryPrefab")) as GameObject;
				potentialMenu = menuToLoad.GetComponent<GenericTextEntryPopUp>();
				
				activePopUps[PopUpMenus.genericTextEntry] = potentialMenu;
			}
		}
		else
		{
			GameObject menuToLoad = Instantiate(Resources.Load("Menus/genericTextEntryPrefab")) as GameObject;
			potentialMenu = menuToLoad.GetComponent<GenericTextEntryPopUp>();
			activePopUps[PopUpMenus.genericTextEntry] = potentialMenu;
		}
		
		
		potentialMenu.gameObject.SetActive(false);
		potentialMenu.gameObject.SetActive(true);
		
		potentialMenu.Initialize(controllerID, callback);
		
		popUpHistoryPosition++;
		
		potentialMenu.GetComponent<RectTransform>().SetParent(mainCanvas.transform, false);
		potentialMenu.GetComponent<RectTransform>().SetAsLastSibling();
		potentialMenu.transform.localPosition = Vector3.zero;
		
		HighlightAnyButton(potentialMenu);
		
		potentialMenu.hasControl = true;
		
		activeMenu = potentialMenu;
	}		
	
	
	
	/// <summary>
	/// Control goes back to the full-screen menu at the history cursor, so the history must not be
	/// empty.
	/// </summary>
	public void HidePopUpMenu(PopUpMenu popUpMenu)
	{
		popUpMenu.hasControl = false;
		popUpMenu.OnHide();
		
		activeMenu = activeMenus[fullScreenHistory[fullScreenHistoryPosition]];
		StartCoroutine(WaitAFrameToReturnControl());
		
		// A cached pop-up is kept off-screen for reuse, while any other pop-up is destroyed.
		if(activePopUps.ContainsKey(popUpMenu.popUpType))
		{
			// hack so that we don't have to reinit the popup if we do the remove/comeback dance w/ textentry menu
			popUpMenu.gameObject.transform.localPosition += menuOutWidth * Vector3.left;
		}
		else
		{
			Destroy(popUpMenu.gameObject);
		}
	}
	
	/// <summary>
	/// Acts on activeMenu as it is one frame later, not on the menu that was active when the
	/// coroutine started.
	/// </summary>
	IEnumerator WaitAFrameToReturnControl()
	{
		yield return null;
		
		activeMenu.hasControl = true;
		HighlightAnyButton(activeMenu);
	}
	
	/// <summary>
	/// Saves before asking, and QuitGameYesHandler saves again before quitting. The null
	/// no-delegate gives Cancel no extra action.
	/// </summary>
	public void QuitGame()
	{
		Debug.Log("Show quit confirmation");
		
		Singleton<SaveModel>.instance.Save( true );



		CreateConfirmationPanel(QuitGameYesHandler, null, Singleton<LocalizationModel>.instance.GetLocalizedString("Quit Game?"), 
		                        Singleton<LocalizationModel>.instance.GetLocalizedString("Quit"), Singleton<LocalizationModel>.instance.GetLocalizedString("Cancel"));
	}
	
	void QuitGameYesHandler(PopUpMenu sender)
	{
		Debug.Log("Quit game!");
		Singleton<SaveModel>.instance.Save( true );
		Application.Quit();
	}
	
	/// <summary>
	/// Only refreshes a multiplayer menu that has already been created.
	/// </summary>
	public void RefreshMultiplayerMenu()
	{
		if(activeMenus.ContainsKey(FullScreenMenus.multiplayerSetup))
		{
			MultiplayerMenu menu = (MultiplayerMenu)activeMenus[FullScreenMenus.multiplayerSetup];
			if(menu != null)
				menu.RefreshMutliplayerMenu();
		}
	}
	
	/// <summary>
	/// Kept out of activeMenus and the history, so SwitchToMenu, GoBackMenu and ClearAllMenus never
	/// touch it.
	/// </summary>
	public ScoreboardMenu activeScoreboardMenu { get; private set; }
	
	/// <summary>
	/// Created lazily, and Initialize runs only when a new instance is made.
	/// </summary>
	void CheckAndCreateScoreboard()
	{
		if(activeScoreboardMenu == null)
		{
			FullScreenMenu menu = CreateFullScreenMenu(FullScreenMenus.scoreboard);
			((ScoreboardMenu)menu).Initialize();
			activeScoreboardMenu = (ScoreboardMenu)menu;
		}
	}
	
	/// <summary>
	/// Takes control without hiding the current full-screen menu or changing the history.
	/// </summary>
	public void ShowScoreboard()
	{
		CheckAndCreateScoreboard();
		
		activeScoreboardMenu.gameObject.SetActive( true );
		activeMenu = activeScoreboardMenu;
		activeMenu.transform.localPosition = Vector3.zero;
		activeMenu.hasControl = true;
		HighlightAnyButton(activeMenu);
	}
	
	public void HideScoreboard()
	{
		if(activeScoreboardMenu != null)
			activeScoreboardMenu.gameObject.SetActive(false);
	}
	
	public ScoreboardMenu GetScoreboard()
	{
		CheckAndCreateScoreboard();
		return activeScoreboardMenu;
	}
	
	/// <summary>
	/// Uses activeInHierarchy, so this also reports false when a parent object is inactive.
	/// </summary>
	public bool ScoreboardActive()
	{
		if(activeScoreboardMenu == null)
			return false;
		else
			return activeScoreboardMenu.gameObject.activeInHierarchy;
	}
	
	/// <summary>
	/// Once the object is destroyed, Unity's null comparison in CheckAndCreateScoreboard sees null
	/// and builds a new scoreboard.
	/// </summary>
	public void AbsolutelyClearScoreboard()
	{
		if(activeScoreboardMenu != null)
			Destroy(activeScoreboardMenu.gameObject);
	}
	
	
	InGameUIBase activeInGameUIBase;
	
	public InGameUIBase GetInGameUIBase()
	{
		return activeInGameUIBase;
	}
	
	/// <summary>
	/// A coroutine that replaces any previous in-game UI. It loads the prefab asynchronously and
	/// places it first on the canvas, behind the background and every menu. It finishes only after
	/// the UI's own Initialize coroutine completes, so callers can yield on it.
	/// </summary>
	public IEnumerator CreateInGameUI(LevelDefinition levelDefinition)
	{
		if(activeInGameUIBase != null)
		{
			Destroy(activeInGameUIBase.gameObject);
		}
		
		ResourceRequest request = Resources.LoadAsync("Menus/InGameUIBase");
		yield return request;
		GameObject inGameUIGO = GameObject.Instantiate(request.asset as GameObject);
		
		
		inGameUIGO.transform.SetParent(mainCanvas.transform, false);
		inGameUIGO.transform.SetAsFirstSibling();
		
		
		activeInGameUIBase = inGameUIGO.GetComponent<InGameUIBase>();
		
		yield return StartCoroutine(activeInGameUIBase.Initialize(levelDefinition));
	}
	
	/// <summary>
	/// Valid only after CreateInGameUI has finished, since it indexes the UI's activeUIs by player.
	/// </summary>
	public InGameUI GetInGameUI(int player)
	{
		return activeInGameUIBase.activeUIs[player];
	}
	
	/// <summary>
	/// Team keys are read as indices from 0 to Count-1. Null ready menus are skipped, so this
	/// returns true when no team has a ready menu that is not ready.
	/// </summary>
	public bool ArePlayersReady()
	{
		for(int teamID = 0; teamID < activeInGameUIBase.activeReadyMenus.Keys.Count; teamID++)
		{
			foreach(InGameReadyUp readyMenu in  activeInGameUIBase.activeReadyMenus[teamID].Values)
			{
				if(readyMenu == null)
					continue;
				
				if(readyMenu.ready == false)
					return false;
			}
		}
		
		return true;
	}
	
	
}
