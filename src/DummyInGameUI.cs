/*
 * Stands in for the in-game HUD: each override, including Start, has an empty body, so timer,
 * circle and god calls do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class DummyInGameUI : InGameUI
{
	public override void InitializeGods (List<GameObject> godAnimatorPrefabs)
	{
	}
	
	public override void SetCircleProgress (float progress)
	{
	}
	
	protected override void Start ()
	{
	}
	
	public override void ToggleCircle (bool isIn)
	{
	}
	
	public override void UpdateTimer (float totalTime, float timeLeft)
	{
	}

	public override void MakeDummy ()
	{
	}
}
