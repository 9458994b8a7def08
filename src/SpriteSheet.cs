/*
 * One palette's sprites, indexed by frame number in FrameAnimator.
 */
using UnityEngine;

[System.Serializable]
public class SpriteSheet
{
	public Sprite[] sprites;
}
