/*
 * Base class of the menus: empty virtual hooks, a back button that goes back only with hasControl,
 * and a default selection of the first of menuButtons, or null when there are none.
 */
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
	public bool hasControl;
	public MenuTransition transition = MenuTransition.slide;
	public Selectable[] menuButtons = new Selectable[0];
	
	protected virtual void Start()
	{
	}
	
	protected virtual void Update()
	{
	}
	
	protected virtual void OnDestroy()
	{
	}
	
	public virtual void OnActivate()
	{
	}
	
	public virtual void BackButtonPressed()
	{
		if(!hasControl)
			return;
		
		Singleton<MenuSystem>.instance.GoBackMenu();
	}
	
	public virtual Selectable GetSelectedButton()
	{
		if(menuButtons != null && menuButtons.Length > 0)
			return menuButtons[0];
		
		return null;
	}
}
