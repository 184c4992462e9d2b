/*
 * Mirrors selection onto the flanking MultiButtons and turns left and right moves into clicks on
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// A button that fronts a group: its back / forward buttons light with it, and left / right press them.
public class ButtongroupButton : Button
{
	public MultiButton backButton;
	public MultiButton forwardButton;
	
	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		
		if(backButton != null)
			backButton.Highlight();
		if(forwardButton != null)
			forwardButton.Highlight();
	}
	
	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);
		
		if(backButton != null)
			backButton.Deselect();
		if(forwardButton != null)
			forwardButton.Deselect();
	}
	
	public override void OnMove(AxisEventData eventData)
	{
		MultiButton pressed = null;
		
		if(eventData.moveDir == MoveDirection.Left)
			pressed = backButton;
		else if(eventData.moveDir == MoveDirection.Right)
			pressed = forwardButton;
		
		// Up and down moves, a missing flank, or either button being non-interactable all fall
		// back to ordinary navigation.
		if(pressed == null || !IsInteractable() || !pressed.IsInteractable())
		{
			base.OnMove(eventData);
			return;
		}
		
		pressed.onClick.Invoke();
		StartCoroutine(pressed.PulsePressed());
	}
}
