/*
 * Holds a Text and an Image for other code to reach.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuItemTextPair : MonoBehaviour
{
	public Text text;
	public Image image;
}
