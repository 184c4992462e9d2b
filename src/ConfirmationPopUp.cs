using System;
using UnityEngine;
using UnityEngine.UI;

// A question with a yes and a no button; either hides it and then calls its delegate (which may be null). Back is no.
public class ConfirmationPopUp : PopUpMenu
{
	public Text contentText;
	public Text yesButtonText;
	public Text noButtonText;
	
	Action<PopUpMenu> yesButtonDelegate;
	Action<PopUpMenu> noButtonDelegate;
	
	public void InitializePopUp(string content, string yesText, string noText, Action<PopUpMenu> yesDelegate, Action<PopUpMenu> noDelegate)
	{
		contentText.text = content;
		yesButtonText.text = yesText;
		noButtonText.text = noText;
		
		yesButtonDelegate = yesDelegate;
		noButtonDelegate = noDelegate;
		
		Debug.Log("Confirmation: " + content + " (" + yesText + " / " + noText + ")");
	}
	
	public void YesButtonPressed()
	{
		Answer(yesButtonDelegate);
	}
	
	public void NoButtonPressed()
	{
		Answer(noButtonDelegate);
	}
	
	public override void BackButtonPressed()
	{
		NoButtonPressed();
	}
	
	void Answer(Action<PopUpMenu> answerDelegate)
	{
		if(!hasControl)
			return;
		
		HideMenu();
		
		if(answerDelegate != null)
			answerDelegate(this);
	}
}
