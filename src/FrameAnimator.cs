/*
 * Plays frame-range animations on a SpriteRenderer. Each FrameAnim gives a start and end frame, a
 * per-frame time and a loop flag, and sprites come from the sheet that ColorPalette selects.
 */
using UnityEngine;

public class FrameAnimator : MonoBehaviour {

	public Transform body = null;
	public SpriteRenderer sprite = null;
	public FrameAnim[] animations;
	public SpriteSheet[] sheets;
	public int defaultIndex;
	[HideInInspector] public bool justCycle = false;

	private int currentSheet;
	private float frameTime;
	private int currentFrame;
	private FrameAnim currentAnim;
	public bool playOnAwake = true;
	private bool playing = false;
	private Facing facing;

	public Facing Facing
	{
		get
		{
			return facing;
		}
		set
		{
			facing = value;
			body.localScale = new Vector3((int)facing, 1, 1);
		}
	}

	public int ColorPalette
	{
		get
		{
			return currentSheet;
		}
		set
		{
			currentSheet = value;
		}
	}

	void Start()
	{
		if(playOnAwake)
			Play(defaultIndex);
	}

	public void Play(int index)
	{
		// Asking for the current animation again does not restart it, even after Stop or after a
		// one-shot has ended.
		if(currentAnim == animations[index])
			return;

		currentAnim = animations[index];
		currentFrame = currentAnim.startFrame;
		frameTime = currentAnim.frameTime;

		sprite.sprite = sheets[currentSheet].sprites[currentFrame];
        justCycle = false;

        playing = true;
	}

	public void Stop()
	{
		playing = false;
	}

	void Update ()
	{
        justCycle = false;
        if (playing)
        {
            frameTime -= Time.deltaTime;

            // Example: frames 2 to 4 show 2, 3, 4; at 5 justCycle is set, and a looped clip
            // returns to 2 while a one-shot stays on 4. The timer resets in full, so at most one
            // frame advances per Update.
            if (frameTime <= 0)
            {
                currentFrame++;

                if (currentFrame > currentAnim.endFrame)
                {
                    justCycle = true;

                    if (currentAnim.looped)
                    {
                        currentFrame = currentAnim.startFrame;
                        sprite.sprite = sheets[currentSheet].sprites[currentFrame];
                        frameTime = currentAnim.frameTime;
                    }
                    else
                        playing = false;
                }
                else
                {
                    sprite.sprite = sheets[currentSheet].sprites[currentFrame];
                    frameTime = currentAnim.frameTime;
                }
            }
        }
	}
}
