using UnityEngine;
using UnityEngine.UI;

// Asks the next player to press a button on their controller (or Return on the keyboard), then opens the name entry for it.
public class AddPlayerPopUp : PopUpMenu
{
	public Text titleText;
	
	public void Initialize(int playerNumber)
	{
		titleText.text = "Player " + playerNumber + ": press a button";
	}
	
	protected override void Update()
	{
		base.Update();
		
		if(!hasControl)
			return;
		
		ControllerID foundController = Singleton<ControllerInputManager>.instance.LookForController();
		if(foundController != ControllerID.Any)
		{
			Singleton<MenuSystem>.instance.CreateTextEntryPanel(this, foundController);
		}
	}
}
