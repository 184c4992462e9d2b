/*
 * Main-menu screen: Back quits the game, and asking for the selected button first makes sure the
 * main menu is active when it is the only menu open or none is.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuBaseScript : FullScreenMenu {

	//*************************
	//Constructor for the oject
	//*************************
	#region Constructor
	#endregion



	//*************************
	//Public Variables
	//*************************
	#region Public Variables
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
	#endregion



	//*************************
	//MonoBehaviour Functions
	//*************************
	#region MonoBehaviour Functions

	
	
	//*************************
	//Private Methods
	//*************************
	#region Private Methods
	#endregion



	//*************************
	//Protected Methods
	//*************************
	protected override void Start() {
	}
	#endregion



	//*************************
	//Public Methods
	//*************************
	#region Public Methods

	public override void BackButtonPressed() {
		Debug.Log("Back button pressed");
		MenuSystem.instance.QuitGame();
	}
	
	public override Selectable GetSelectedButton() {
		// With no more than one active menu, switches to the main menu before returning the base
		// selection.
		if(MenuSystem.instance.GetActiveMenuCount() <= 1) {
			MenuSystem.instance.SwitchToMenu(FullScreenMenus.main);
		}
		return base.GetSelectedButton();
	}

	#endregion



	//*************************
	//Coroutines and Events
	//*************************
	#region Coroutines and Events
	#endregion

}
