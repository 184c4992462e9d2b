/*
 * Handles the main menu's buttons. Each handler does nothing without hasControl. The play buttons
 * first set MultiplayerController's cooperative mode and then switch menus: single player and
 * versus non-cooperative, co-op and mega co-op cooperative. The rest open options or credits or
 * quit, and back quits too.
 */
using UnityEngine;

// The main menu screen (FullScreenMenus.main): play modes, options, credits and quit.
public class MainMenu : FullScreenMenu
{
	public override void OnActivate()
	{
		base.OnActivate();
		
		Debug.Log("Main menu");
	}
	
	public void SinglePlayerPressed()
	{
		if(!hasControl)
			return;
		
		// Set explicitly, so a mode left over from an earlier co-op session does not carry into
		// single player.
		Singleton<MultiplayerController>.instance.SetCooperativeMode(false);
		Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.levelSelect);
	}
	
	public void VersusPressed()
	{
		if(!hasControl)
			return;
		
		Singleton<MultiplayerController>.instance.SetCooperativeMode(false);
		Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.multiplayerSetup);
	}
	
	public void CoopPressed()
	{
		if(!hasControl)
			return;
		
		Singleton<MultiplayerController>.instance.SetCooperativeMode(true);
		Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.multiplayerSetup);
	}
	
	public void MegaCoopPressed()
	{
		if(!hasControl)
			return;
		
		Singleton<MultiplayerController>.instance.SetCooperativeMode(true);
		Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.megaMultiplayerSetup);
	}
	
	public void OptionsPressed()
	{
		if(!hasControl)
			return;
		
		Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.options);
	}
	
	public void CreditsPressed()
	{
		if(!hasControl)
			return;
		
		Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.credits);
	}
	
	public void QuitPressed()
	{
		if(!hasControl)
			return;
		
		Singleton<MenuSystem>.instance.QuitGame();
	}
	
	// Back on the main menu asks to quit.
	public override void BackButtonPressed()
	{
		QuitPressed();
	}
}
