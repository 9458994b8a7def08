using System;
using UnityEngine;

/// <summary>
/// One sound effect, set in a prefab: its clip, or one of its clips picked at random each time
/// when it has several, played with this volume and pitch, looping if Loop is set.
/// </summary>
[Serializable]
public class SFX
{
	public AudioClip Clip;
	public AudioClip[] Clips;
	public float Volume = 1f;
	public float Pitch = 1f;
	public bool Loop;
}
