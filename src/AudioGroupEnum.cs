using UnityEngine.Audio;

/// <summary>
/// Enum meant to reference same-indexed elements in an array of AudioMixerGroup
/// </summary>
public enum AudioGroupEnum
{
	Music = 1,
	SoundEffects = 2,
	UI = 3,
}

/// <summary>
/// Pairs an AudioGroupEnum value with its AudioMixerGroup
/// </summary>
[System.Serializable]
public struct AudioGroupEnumPair
{
	public AudioGroupEnum groupEnum;
	public AudioMixerGroup mixerGroup;
}
