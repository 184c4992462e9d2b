/*
 * Holds one player icon's sprite choices and UI references for team setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class MegaTeamIconGroup : MonoBehaviour
{
    public Sprite keyboardRef;
    public Sprite controllerRef;
    public Image myIcon;
    public Text nameText;
    public Text controllerNumber;
}
