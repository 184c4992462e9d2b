/*
 * Ready-up panel that needs no input: Awake marks it ready without calling the base Awake, and
 * hat, colour, setup and Update are all empty.
 */
using UnityEngine;

public class DummyReady : InGameReadyUp
{
	public override void MakeDummy ()
	{
	}
	
	protected override void Awake ()
	{
		ready = true;
	}
	
	public override void BackHat ()
	{
	}
	
	public override void BackTeamColor ()
	{
	}

	public override void ForwardHat ()
	{
	}
	
	public override void ForwardTeamColor ()
	{
	}

	public override void Initialize (LevelCustomizationGroup customizationGroup, int playerID)
	{
	}
	
	protected override void Update ()
	{
	}
}
