/*
 * Runs the menus' UI events on the EventSystem. Process runs on each EventSystem update: in Mouse
 * mode it raycasts the pointer and sends hover, press, release and click events, and in both modes
 * it then reports a changed selection. SetMovementVector and SetSubmitButtonPressed are called
 * from outside and send move and submit events straight to the current selection. heldDirection
 * and nextMoveTime carry the key-repeat timing from call to call, and lastSelected lets
 * SelectedGameObjectChangedDelegate fire once per change. Clear drops the repeat timing, the hover
 * and any pending press.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

// The menus' input module on the EventSystem. In Buttons mode MenuSystem feeds it a movement vector and the submit button each
// frame (from the keyboard or a pad); in Mouse mode it moves the pointer over the UI and clicks with the left button.
public class InputModule : BaseInputModule
{
	public enum InputMode
	{
		Mouse,
		Buttons
	}
	
	/// <summary>
	/// Only Process reads this: it gates the mouse path, while SetMovementVector and
	/// SetSubmitButtonPressed work in either mode.
	/// </summary>
	public InputMode inputMode = InputMode.Buttons;
	
	public float repeatDelay = 0.5f;
	public float repeatInterval = 0.1f;
	
	/// <summary>
	/// Called with the new selection when it changes to a live object; a change to null only
	/// updates lastSelected.
	/// </summary>
	public Action<GameObject> SelectedGameObjectChangedDelegate;
	
	/// <summary>
	/// The direction of the last call that moved, or None after a neutral vector, so a new
	/// direction or a release restarts the repeat.
	/// </summary>
	MoveDirection heldDirection = MoveDirection.None;
	/// <summary>
	/// Unscaled time before which the held direction may not move again, so repeats keep going
	/// while Time.timeScale is 0.
	/// </summary>
	float nextMoveTime;
	GameObject lastSelected;
	PointerEventData pointerData;
	
	EventSystem system
	{
		// Falls back to EventSystem.current when the module's own eventSystem field is null.
		get { return eventSystem != null ? eventSystem : EventSystem.current; }
	}
	
	public void Clear()
	{
		heldDirection = MoveDirection.None;
		nextMoveTime = 0f;
		
		if(pointerData != null)
		{
			// Passing null as the new target sends exit events to everything hovered; clearing
			// pointerPress means a later mouse release sends no pointer-up or click.
			HandlePointerExitAndEnter(pointerData, null);
			pointerData.pointerPress = null;
			pointerData.eligibleForClick = false;
		}
	}
	
	// Moves the selection along its Navigation: at once when a direction starts, then again after repeatDelay and every repeatInterval while it is held.
	public void SetMovementVector(Vector2 movement)
	{
		// A vector inside the base class's dead zone yields None and counts as letting go.
		MoveDirection direction = DetermineMoveDirection(movement.x, movement.y);
		if(direction == MoveDirection.None)
		{
			heldDirection = MoveDirection.None;
			return;
		}
		
		// Example with the defaults: Left starts at t=10 and moves, nextMoveTime=10.5; further
		// Left calls return until 10.5, then move again with nextMoveTime=10.6. Switching to Up
		// moves at once and waits 0.5 again.
		if(direction == heldDirection && Time.unscaledTime < nextMoveTime)
			return;
		
		// The timing is updated before the selection check, so repeats are paced even when nothing
		// is selected.
		nextMoveTime = Time.unscaledTime + (direction == heldDirection ? repeatInterval : repeatDelay);
		heldDirection = direction;
		
		GameObject selected = system != null ? system.currentSelectedGameObject : null;
		if(selected == null || !selected.activeInHierarchy)
			return;
		
		// The axis data is built from the same vector with the same 0.6 dead zone, so its move
		// direction matches the one chosen above.
		ExecuteEvents.Execute(selected, GetAxisEventData(movement.x, movement.y, 0.6f), ExecuteEvents.moveHandler);
		// The move handler may change the selection, so it is reported now rather than at the next
		// Process.
		NotifySelectionChange();
	}
	
	// Clicks the selected button.
	public void SetSubmitButtonPressed(bool pressed)
	{
		// Every call with true submits once; there is no press-edge check here.
		if(!pressed || system == null || system.currentSelectedGameObject == null)
			return;
		
		ExecuteEvents.Execute(system.currentSelectedGameObject, GetBaseEventData(), ExecuteEvents.submitHandler);
		NotifySelectionChange();
	}
	
	public override void Process()
	{
		if(inputMode == InputMode.Mouse)
			ProcessMouse();
		
		// Runs in both modes, so selection changes made by the button calls or by other code are
		// also reported.
		NotifySelectionChange();
	}
	
	void NotifySelectionChange()
	{
		GameObject selected = system != null ? system.currentSelectedGameObject : null;
		// Unity's equality makes a destroyed selection compare equal to null.
		if(selected == lastSelected)
			return;
		
		lastSelected = selected;
		if(selected != null && SelectedGameObjectChangedDelegate != null)
			SelectedGameObjectChangedDelegate(selected);
	}
	
	void ProcessMouse()
	{
		// Made once and kept, so delta, hover and press state carry from frame to frame.
		if(pointerData == null)
			pointerData = new PointerEventData(system);
		
		Vector2 position = Input.mousePosition;
		pointerData.delta = position - pointerData.position;
		pointerData.position = position;
		
		system.RaycastAll(pointerData, m_RaycastResultCache);
		RaycastResult hit = FindFirstRaycast(m_RaycastResultCache);
		// The shared cache is emptied right after use so the next raycast starts empty.
		m_RaycastResultCache.Clear();
		pointerData.pointerCurrentRaycast = hit;
		HandlePointerExitAndEnter(pointerData, hit.gameObject);
		
		if(Input.GetKeyDown(KeyCode.Mouse0))
		{
			// Pressing on anything other than the current selection, or on nothing, deselects it;
			// any new selection is left to the pressed object's handlers.
			if(ExecuteEvents.GetEventHandler<ISelectHandler>(hit.gameObject) != system.currentSelectedGameObject)
				system.SetSelectedGameObject(null, pointerData);
			
			pointerData.pressPosition = position;
			pointerData.pointerPressRaycast = hit;
			pointerData.rawPointerPress = hit.gameObject;
			pointerData.pointerPress = ExecuteEvents.ExecuteHierarchy(hit.gameObject, pointerData, ExecuteEvents.pointerDownHandler);
			// With no pointer-down handler up the hierarchy, the click handler is taken as the
			// pressed object, so a click can still land.
			if(pointerData.pointerPress == null)
				pointerData.pointerPress = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject);
			pointerData.eligibleForClick = true;
		}
		
		// A release acts only if a press was recorded; after Clear or a release with no press it
		// does nothing.
		if(Input.GetKeyUp(KeyCode.Mouse0) && pointerData.pointerPress != null)
		{
			GameObject pressed = pointerData.pointerPress;
			ExecuteEvents.Execute(pressed, pointerData, ExecuteEvents.pointerUpHandler);
			
			// The click fires only when the release is over the same click handler that was
			// pressed.
			if(pointerData.eligibleForClick && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject))
				ExecuteEvents.Execute(pressed, pointerData, ExecuteEvents.pointerClickHandler);
			
			pointerData.pointerPress = null;
			pointerData.rawPointerPress = null;
			pointerData.eligibleForClick = false;
		}
	}
}
