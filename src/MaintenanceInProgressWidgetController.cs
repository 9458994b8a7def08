/*
 * Shows a running team maintenance job: a line naming the maintained parts, a countdown text and,
 * if a label is present, the gem price for finishing at once. The buttons do not act on the job
 * themselves. They raise events for an owner to handle, and a purchase is raised only when the
 * profile has enough gems. SetMaintenanceJob must be called first, because DeferUpdate does
 * nothing while no job is set. After that, DeferUpdate rebuilds the countdown whenever the job's
 * time left changes and raises OnFinishProgress once it is at or below zero.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using BellaRo;

public class MaintenanceInProgressWidgetController : BellaRoBaseMonoBehavior 
{
	public NGUIButtonEvent BttnCancel;
	public NGUIButtonEvent BttnPurchaseNow;
    public NGUIButtonEvent BttnWatchAds;

	private TeamMaintenanceJob 			mMaintenanceJob;
	/// <summary>
	/// Every event passes this widget as its argument and is null-checked before it is raised, so
	/// having no subscribers is allowed.
	/// </summary>
	public event System.Action<MaintenanceInProgressWidgetController> 	OnFinishProgress;
	public event System.Action<MaintenanceInProgressWidgetController> 	OnCancel;
	public event System.Action<MaintenanceInProgressWidgetController> 	OnPurchase;
	public event System.Action<MaintenanceInProgressWidgetController> 	OnGoToCashStore;
	public event System.Action<MaintenanceInProgressWidgetController> 	OnWatchAdsFinished;

	public UILabel LblLine1Text;
	public UILabel LblTimeLeft;
	public UILabel LblNumberOfGems;

	private StringBuilder mTimeLeftTextBuilder;

	/// <summary>
	/// Starts at -1 so the first DeferUpdate always formats the text. After that the text is
	/// rebuilt only when the tick count differs from the last one shown.
	/// </summary>
	private long mLastTicks;
	private float mSavedBGMVolume;

	/// <summary>
	/// When this is true, the next FrameUpdate assigns a job due in two hours and resets the flag,
	/// so it takes effect only once per setting.
	/// </summary>
	public bool DebugAssignJob = false;

	// Use this for initialization
	void Awake () 
	{
		mTimeLeftTextBuilder = new StringBuilder(30);
		mLastTicks = -1;
		BttnCancel.OnClicked 		+= BttnCancel_OnClicked;
		BttnPurchaseNow.OnClicked 	+= BttnPurchaseNow_OnClicked;
        // The watch-ads button is optional, so the widget also works without one.
        if(BttnWatchAds != null) {
            BttnWatchAds.OnClicked      += HandleOnBttnWatchAdsClicked;
        }
	}

	/// <summary>
	/// Fades linearly from the current volume to the target, advancing by each frame's delta time.
	/// The last value written is the one from the last frame with t below duration. A duration of 0
	/// leaves the volume unchanged.
	/// </summary>
	IEnumerator Step_AdjustBGMVolume( float volume, float duration )
	{
		float t = 0;
		float T = duration;
		float v1 = BgmPlayer.Instance.BgmVolume;
		float v2 = volume;
		while (t < T) {
			float v = Mathf.Lerp (v1, v2, t / T);
			BgmPlayer.Instance.BgmVolume = v;
			t += Time.deltaTime;
			yield return null;
		}
	}
	
    void HandleOnBttnWatchAdsClicked (NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        mSavedBGMVolume = BgmPlayer.Instance.BgmVolume;
        // The fade runs as a coroutine on Battle.Current, so Battle.Current must be non-null when
        // the button is clicked.
        Battle.Current.StartCoroutine (
			Step_AdjustBGMVolume( 0f, 0.25f )
		);

        // Raised in the same click right after the fade starts, not after any later step.
        if(OnWatchAdsFinished != null) {
            OnWatchAdsFinished(this);
        }
    }

    void BttnPurchaseNow_OnClicked (NGUIButtonEvent obj)
	{
		// If the profile has fewer gems than the job's instant price, an error dialog shows the
		// required amount, the disabled sound plays, and no event is raised.
		if(Game.Current.CurrentPlayerProfile.Gem < mMaintenanceJob.GetNumberOfGemToPayForInstantMaintenance())
		{
			ConfirmDialogUI.Instance.Show("Not enough Gem.\n[ff0000]Require " + mMaintenanceJob.GetNumberOfGemToPayForInstantMaintenance() + " Gem for repairing.[-]", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
            SystemAudio.Instance.UIDisabled();
			return;
		}
        SystemAudio.Instance.UIOk();
		if(OnPurchase != null)
		{
			OnPurchase(this);
		}
	}

	void ConfirmGoToCashStorePage( ConfirmDialogUI.ConfirmDialogResult result )
	{
		// Raised only for a positive dialog answer and only when there is a subscriber.
		if(result.Answer && OnGoToCashStore != null)
		{
			OnGoToCashStore(this);
		}
	}

	void BttnCancel_OnClicked (NGUIButtonEvent obj)
	{
        SystemAudio.Instance.UIOk();
		if(OnCancel != null)
		{
			OnCancel(this);
		}
	}

	public override void DeferUpdate (float deltaTime)
	{
		base.DeferUpdate (deltaTime);
		if(mMaintenanceJob == null){ return; }
		// The builder is cleared on every call and reused, which avoids allocating a new one each
		// frame.
		mTimeLeftTextBuilder.Remove(0, mTimeLeftTextBuilder.Length);
		System.TimeSpan timeLeft = mMaintenanceJob.GetTimeLeft();
		long ticks = timeLeft.Ticks;
		if(mLastTicks != ticks)
		{
			mLastTicks = ticks;
			
			// Uses the TimeSpan Hours and Minutes components. A word gets an "S" only when its
			// count is greater than 1. For example, 1h 5m 3s becomes "1 HOUR 5 MINUTES 3 SECONDS".
			// With 0 hours the text starts with a space, as in " 2 MINUTES 0 SECOND".
			if(timeLeft.Hours > 0)
			{
				mTimeLeftTextBuilder.Append(timeLeft.Hours);
				mTimeLeftTextBuilder.Append(" HOUR"); if(timeLeft.Hours > 1) { mTimeLeftTextBuilder.Append("S"); }
			}
			
			if(timeLeft.Hours > 0 || timeLeft.Minutes > 0)
			{
				mTimeLeftTextBuilder.Append(" ");
				mTimeLeftTextBuilder.Append(timeLeft.Minutes);
				mTimeLeftTextBuilder.Append(" MINUTE"); if(timeLeft.Minutes > 1) { mTimeLeftTextBuilder.Append("S"); }
			}
			
			mTimeLeftTextBuilder.Append(" ");
			mTimeLeftTextBuilder.Append(timeLeft.Seconds);
			mTimeLeftTextBuilder.Append(" SECOND"); if(timeLeft.Seconds > 1) { mTimeLeftTextBuilder.Append("S"); }
			
			LblTimeLeft.text 	= mTimeLeftTextBuilder.ToString();

			// Checked only when the tick count has changed. The event therefore fires for each new
			// value at or below zero, not once per frame.
			if(timeLeft.TotalSeconds <= 0 && OnFinishProgress != null)
			{
				OnFinishProgress(this);
			}
		}
	}

	public override void FrameUpdate (float deltaTime)
	{
		base.FrameUpdate (deltaTime);
		if(DebugAssignJob)
		{
			SetMaintenanceJob(new TeamMaintenanceJob{ AppointmentDate = System.DateTime.Now.AddHours(2) });
			DebugAssignJob = false;
		}
	}

	/// <summary>
	/// A null job is rejected with an error. Assigning the same instance again is rejected with a
	/// warning. So the labels are rebuilt only when a different job arrives.
	/// </summary>
	public void SetMaintenanceJob( TeamMaintenanceJob job )
	{
		if(job == null)
		{
			Debug.LogError("Assign job as null");
			return;
		} 

		if(mMaintenanceJob != job)
		{
			mMaintenanceJob = job;

			System.Text.StringBuilder builder = new System.Text.StringBuilder();

			builder.Append("Maintenance [05F1FF]");
			// Each maintained part adds its quoted name inside the NGUI colour tags. For example,
			// hull and fuel give: Maintenance [05F1FF]"HULL" "FUEL" [-] complete in.
			if( job.IsMaintenanceHull() )
			{
				builder.Append("\"HULL\" ");
			}
			if( job.IsMaintenanceFuel() )
			{
				builder.Append("\"FUEL\" ");
			}
			if( job.IsMaintenanceMissile() )
			{
				builder.Append("\"MISSILES\" "); 
			}
			builder.Append("[-] complete in");
			LblLine1Text.text 	= builder.ToString();

			// The gem label is optional, and the price is filled in once per assigned job.
			if(LblNumberOfGems != null)
			{
				int numGem = job.GetNumberOfGemToPayForInstantMaintenance();
				LblNumberOfGems.text = numGem.ToString();
			}
		}
		else 
		{
			Debug.LogWarning("Assign the same job ... cancel!!");
		}
	}
	
}
