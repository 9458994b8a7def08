using System;
using UnityEngine;

/// <summary>
/// One sound effect, set in a prefab: each play picks one of its clips at random and plays it with
/// this volume and pitch, looping if Loop is set.
/// </summary>
[Serializable]
public class SFX
{
	public AudioClip[] Clips;
	public float Volume = 1f;
	public float Pitch = 1f;
	public bool Loop;
}
