/*
 * Drives the menu backdrop. Update spins each mover by moverSpinSpeed × moverSpeed degrees per
 * second of unscaled time, so it keeps turning while Time.timeScale is 0; for example 10 × 0.5
 * gives 5. RampDownMovers eases moverSpeed to 0, and OnEnable sets it back to 1. The scrim fades
 * its alpha to darkAlpha or 0. Coroutines need an active object, so while it is inactive both
 * change at once, and a new fade or ramp stops the one running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MenuBackground : MonoBehaviour
{
	public Image darkenScrim;
	public float darkAlpha = 0.75f;
	public float fadeTime = 0.5f;
	
	public Transform[] movers = new Transform[0];
	public float moverSpinSpeed = 10f;
	public float rampDownTime = 1f;
	
	public float moverSpeed { get; private set; }
	
	Coroutine fade;
	Coroutine rampDown;
	
	void OnEnable()
	{
		moverSpeed = 1f;
	}
	
	void Update()
	{
		foreach(Transform mover in movers)
		{
			// Null entries in movers are skipped.
			if(mover != null)
				mover.Rotate(0f, 0f, moverSpinSpeed * moverSpeed * Time.unscaledDeltaTime);
		}
	}
	
	public void DarkenBackground()
	{
		FadeScrimTo(darkAlpha);
	}
	
	public void LightenBackground()
	{
		FadeScrimTo(0f);
	}
	
	public void RampDownMovers()
	{
		if(!gameObject.activeInHierarchy)
		{
			moverSpeed = 0f;
			return;
		}
		
		if(rampDown != null)
			StopCoroutine(rampDown);
		rampDown = StartCoroutine(RampDown());
	}
	
	void FadeScrimTo(float alpha)
	{
		if(darkenScrim == null)
			return;
		
		if(fade != null)
			StopCoroutine(fade);
		
		if(gameObject.activeInHierarchy)
			fade = StartCoroutine(Fade(alpha));
		else
			darkenScrim.color = new Color(darkenScrim.color.r, darkenScrim.color.g, darkenScrim.color.b, alpha);
	}
	
	IEnumerator Fade(float alpha)
	{
		Color from = darkenScrim.color;
		Color to = new Color(from.r, from.g, from.b, alpha);
		
		// Example: fadeTime 0.5, at timer 0.25 the scrim is halfway; a fadeTime of 0 skips the
		// loop and sets the target at once.
		for(float timer = 0f; timer < fadeTime; timer += Time.unscaledDeltaTime)
		{
			darkenScrim.color = Color.Lerp(from, to, timer / fadeTime);
			yield return null;
		}
		
		// Set exactly at the end, since the loop stops short of t=1.
		darkenScrim.color = to;
		fade = null;
	}
	
	IEnumerator RampDown()
	{
		// Starts from the current speed, so a ramp restarted part-way eases on from there.
		float from = moverSpeed;
		
		for(float timer = 0f; timer < rampDownTime; timer += Time.unscaledDeltaTime)
		{
			moverSpeed = Mathf.Lerp(from, 0f, timer / rampDownTime);
			yield return null;
		}
		
		moverSpeed = 0f;
		rampDown = null;
	}
}
