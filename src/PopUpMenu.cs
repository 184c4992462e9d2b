/*
 * Base pop-up: the back button hides it through MenuSystem, and OnHide is an empty hook for
 * subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpMenu : Menu
{
    public PopUpMenus popUpType;

    protected virtual void HideMenu()
    {
        Singleton<MenuSystem>.instance.HidePopUpMenu(this);
    }

    public override void BackButtonPressed()
    {
        HideMenu();
    }

    public virtual void OnHide()
    {

    }

}
