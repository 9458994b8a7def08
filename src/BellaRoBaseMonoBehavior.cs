/*
 * Splits Unity's Update and LateUpdate into virtual hooks: FrameUpdate and LateFrameUpdate run
 * every frame, while DeferUpdate and DeferLateUpdate run every few frames with the delta time
 * summed since their last call.
 */
using UnityEngine;

public class BellaRoBaseMonoBehavior : MonoBehaviour {

	private void Start ()
	{
	
	}

	public int FrameDeferUpdate = 4;
	private int mFrameCount;
	private float mDeltaTime;
	private void Update ()
	{
		mFrameCount++;
		mDeltaTime += Time.deltaTime;
		
		FrameUpdate(Time.deltaTime);
		
		// The check is strictly greater, so with the default 4 DeferUpdate runs on every fifth
		// frame and receives five frames of summed delta time.
		if (mFrameCount > FrameDeferUpdate) {
			DeferUpdate(mDeltaTime);
			mDeltaTime = 0;
			mFrameCount = 0;
		}
	}

	public int LateFrameDeferUpdate = 10;
	private int mLateFrameCount;
	private float mLateFrameDeltaTime;
	private void LateUpdate ()
	{
    	mLateFrameCount++;
		mLateFrameDeltaTime += Time.deltaTime;
		
		LateFrameUpdate(Time.deltaTime);

		if (mLateFrameCount > LateFrameDeferUpdate) {
			DeferLateUpdate(mLateFrameDeltaTime);
			mLateFrameDeltaTime = 0;
			mLateFrameCount = 0;
		}
	}

	public virtual void FrameUpdate(float deltaTime)
	{
		
	}
	
	public virtual void DeferUpdate(float deltaTime)
	{
		
	}

	public virtual void LateFrameUpdate(float deltaTime)
    {
		
    }

    public virtual void DeferLateUpdate(float deltaTime)
    {
		
    }
}
