using UnityEngine;

/// <summary>
/// Structure including different variables for saving default player options
/// </summary>
[System.Serializable]
public struct DefaultPlayerCustomizationSetting
{
	public SkinTone skinTone;
	public TeamColor teamColor;
	public HatID hatID;
	public ControllerID teamControllerID;
}
