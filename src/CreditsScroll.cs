/*
 * Runs the credits screen: on activation it puts the list back at the top, then a coroutine waits
 * and scrolls the content down at a constant speed. Meanwhile a second, endless coroutine fades
 * and slides the god images in one at a time. Both coroutines live on this component, so
 * reactivating the screen stops them together, and godPosition carries the next image index from
 * one cycle to the next.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

public class CreditsScroll : FullScreenMenu
{
	public ScrollRect scrollRect;
	public Image[] gods;
	/// <summary>
	/// Index into gods of the next image to show; OnActivate does not reset it, so a reopened
	/// credits screen continues the rotation where it stopped.
	/// </summary>
	int godPosition = 0;
	
	public override void OnActivate ()
	{
		base.OnActivate();
		
		MenuSystem.instance.activeBackground.DarkenBackground();
		
		// In ScrollRect's normalized space 1 is the top of the content, so the credits start again
		// from the beginning.
		scrollRect.verticalNormalizedPosition = 1;
		
		for (int i=0; i< gods.Length; i++)
		{
			// Hidden because DoAGodScroll shows them one at a time and may have been stopped
			// partway through a fade.
			gods[i].gameObject.SetActive(false);
		}
		
		// Stops an earlier DoScroll and the self-restarting god loop; otherwise reactivating would
		// run overlapping animations.
		StopAllCoroutines();
		StartCoroutine(DoScroll());
	}
	
	public override void BackButtonPressed ()
	{
		base.BackButtonPressed ();
		
		MenuSystem.instance.activeBackground.LightenBackground();
	}
	
	IEnumerator DoScroll ()
	{
		yield return new WaitForSeconds (1.05f);
		StartCoroutine(DoAGodScroll());
		float height = scrollRect.content.rect.height;
		Debug.Log ("Interpreted height as " + height);
		// Constant speed of 80 units per second, so content 2400 units high scrolls for 30
		// seconds.
		float scrollTime = height/80;
		float timer = 0;
		while (timer < scrollTime)
		{
			timer += Time.deltaTime;
			yield return null;
			float percent = timer/scrollTime;
			scrollRect.verticalNormalizedPosition = 1 - percent;
		}
		// On the last frame percent can pass 1, so the final position is set exactly to the
		// bottom.
		scrollRect.verticalNormalizedPosition = 0;
	}
	
	/// <summary>
	/// Animates two images per call and then restarts itself, so it runs until StopAllCoroutines.
	/// gods must hold at least one image, and the index wraps by modulo, so three images go 0, 1,
	/// 2, 0.
	/// </summary>
	IEnumerator DoAGodScroll ()
	{
		float fadeTime = 1.25f;
		float slideDistance = 45;
		Image goddo = gods[godPosition];
		goddo.color = new Color(1,1,1,0);
		goddo.gameObject.SetActive(true);
		
		RectTransform rect = goddo.rectTransform;
		rect.localScale = new Vector3(1,1,1);
		Vector2 startPos = rect.anchoredPosition;
		
		float timer = 0;
		// Alpha reaches full at fadeTime because Lerp clamps, while the slide from +45 to +22.5
		// takes 1.5 times as long.
		while (timer < 1.5f*fadeTime)
		{
			timer += Time.deltaTime;
			yield return null;
			goddo.color = Color.Lerp(new Color(1,1,1,0), Color.white, timer/fadeTime);
			rect.anchoredPosition = startPos + Mathf.Lerp(slideDistance, slideDistance/2, timer/(1.5f*fadeTime))*Vector2.right;
		}
		goddo.color = Color.white;
		
		timer = 0;
		while (timer < 2*fadeTime)
		{
			timer += Time.deltaTime;
			yield return null;
			rect.anchoredPosition = startPos + Mathf.Lerp(slideDistance/2, -slideDistance/2, timer/(2*fadeTime))*Vector2.right;
		}
		goddo.color = Color.white;
		
		timer = 0;
		while (timer < fadeTime)
		{
			timer += Time.deltaTime;
			yield return null;
			goddo.color = Color.Lerp(Color.white, new Color(1,1,1,0), timer/fadeTime);
			// Vector2.left with 22.5 to 45 gives offsets from -22.5 to -45, which carries on from
			// where the middle phase stopped.
			rect.anchoredPosition = startPos + Mathf.Lerp(slideDistance/2, slideDistance, timer/fadeTime)*Vector2.left;
		}
		goddo.color = new Color(1,1,1,0);
		goddo.gameObject.SetActive(false);
		rect.anchoredPosition = startPos;
		
		yield return new WaitForSeconds (0.1f);
		
		godPosition++;
		godPosition = godPosition % gods.Length;
		
		goddo = gods[godPosition];
		goddo.color = new Color(1,1,1,0);
		goddo.gameObject.SetActive(true);
		
		rect = goddo.rectTransform;
		// Negative x scale mirrors the second image, and its phases use the opposite directions so
		// it crosses the other way.
		rect.localScale = new Vector3(-1,1,1);
		startPos = rect.anchoredPosition;
		
		timer = 0;
		while (timer < 1.5f*fadeTime)
		{
			timer += Time.deltaTime;
			yield return null;
			goddo.color = Color.Lerp(new Color(1,1,1,0), Color.white, timer/fadeTime);
			rect.anchoredPosition = startPos + Mathf.Lerp(slideDistance, slideDistance/2, timer/(1.5f*fadeTime))*Vector2.left;
		}
		goddo.color = Color.white;
		
		timer = 0;
		while (timer < 2*fadeTime)
		{
			timer += Time.deltaTime;
			yield return null;
			rect.anchoredPosition = startPos + Mathf.Lerp(slideDistance/2, -slideDistance/2, timer/(2*fadeTime))*Vector2.left;
		}
		goddo.color = Color.white;
		
		timer = 0;
		while (timer < fadeTime)
		{
			timer += Time.deltaTime;
			yield return null;
			goddo.color = Color.Lerp(Color.white, new Color(1,1,1,0), timer/fadeTime);
			rect.anchoredPosition = startPos + Mathf.Lerp(slideDistance/2, slideDistance, timer/fadeTime)*Vector2.right;
		}

		goddo.color = new Color(1,1,1,0);
		goddo.gameObject.SetActive(false);
		rect.anchoredPosition = startPos;
		
		yield return new WaitForSeconds (0.1f);
		
		godPosition++;
		godPosition = godPosition % gods.Length;

		// Each image takes about 5.6 seconds plus a 0.1 second gap.
		StartCoroutine(DoAGodScroll());
	}
}
