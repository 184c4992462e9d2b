/*
 * Menu that names a full-screen menu to return to, which subclasses may override.
 */
using UnityEngine;

public class FullScreenMenu : Menu {

    public FullScreenMenus implicitBackMenu;

    public virtual FullScreenMenus GetImplicitBackMenu()
    {
        return implicitBackMenu;
    }
}
