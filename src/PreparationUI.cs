/*
 * Loading screen that animates a progress bar toward ProgressPercent and shows a random hint.
 * Callers move the target with AddProgress or SetProgress. A coroutine started in Start eases the
 * bar toward that target each frame and pauses while a confirm dialog or the name dialog is
 * active. Dispose drops the bar and label references and makes later public calls return early.
 */
using System;
using System.Collections;
using UnityEngine;

public class PreparationUI : MonoBehaviour
{
    private static PreparationUI mCurrent;

    public static PreparationUI Current
    {
        get
        {
            return mCurrent;
        }
    }

    public int ProgressPercent;

    public UIProgressBar ProgressBar;

    public UILabel ProgressLabel;

    public UILabel VersionLabel;

    public UILabel HintLabel;

    public FirstTimeAskDisplayNameDialog AskNameDialog;

    private float mTargetProgressBarValue;

    private int mProgressBarWidth;

    void Awake()
    {
        // Only the first instance is kept; a later one destroys its own object.
        if (mCurrent != null)
        {
            Destroy(this.gameObject);
            return;
        }

        wasDisposed = false;
        mCurrent = this;
    }

	void Start () 
    {
        this.ProgressPercent = 0;
        this.ProgressBar.value = 0;
        VersionLabel.text = "Version 1.6.0";

        ChangeHint();

        this.StartCoroutine(AnimateProgressBar());
	}

    public void AddProgress(int p)
    {
        if (wasDisposed)
        {
            return;
        }

        if (ProgressPercent + p <= 100)
        {
            ProgressPercent += p;
        }
        else
        {
            // 95 + 5 gives exactly 100, but 95 + 10 stops at 99.
            ProgressPercent = 99;
        }
        
        Debug.LogFormat("[PreparationUI] add progress: {0} current progress: {1}", p, ProgressPercent);
    }

    public void SetProgress(int p)
    {
        if (wasDisposed)
        {
            return;
        }

        if (p <= 100)
        {
            ProgressPercent = p;
        }
        else
        {
            ProgressPercent = 100;
        }
    }

    private bool wasDisposed;

    private int mRandomHintIndex;

    public void ChangeHint()
    {
        if (wasDisposed)
        {
            return;
        }

        // Random.Range with int bounds excludes the upper one, so every index of HINTS_TEXT can be
        // chosen.
        mRandomHintIndex = UnityEngine.Random.Range(0, BellaRo.Settings.HINTS_TEXT.Length);
        HintLabel.text = BellaRo.Settings.HINTS_TEXT[mRandomHintIndex];
    }

    public void Dispose()
    {
        ProgressBar = null;
        ProgressLabel = null;
        VersionLabel = null;
        HintLabel = null;
        wasDisposed = true;
    }

    private IEnumerator AnimateProgressBar()
    {
        while (true)
        {
            if (!ConfirmDialogUI.Instance.isActiveAndEnabled &&
                !AskNameDialog.isActiveAndEnabled)
            {
                float v = this.ProgressBar.value;
                float tv = (float)ProgressPercent / 100;

                // At the target nothing moves, so the label is not rewritten.
                if (Mathf.Approximately(ProgressBar.value, tv))
                {
                    yield return null;
                    continue;
                }

                float dv = 0f;

                // A target above 0.99 moves the bar at 10 per second, closing any gap within a
                // tenth of a second.
                if (tv > .99f)
                {
                    dv = 10f;
                }
                else if (dv > .5f)
                {
                    dv *= 10;
                }
                else if (dv > .1f)
                {
                    dv *= 1f;
                }
                else if (dv > .05f)
                {
                    dv = 0.05f;
                }
                else
                {
                    // At 0.02 per second, going from 0 to 0.5 takes 25 seconds.
                    dv = 0.02f;
                }

                // The step is capped at the target, so the bar stops there for the next
                // Approximately check.
                ProgressBar.value = Mathf.MoveTowards(ProgressBar.value, tv, dv * Time.deltaTime);
                // The label floors the shown value: 0.456 reads 45%.
                ProgressLabel.text = string.Format("{0}%", Mathf.FloorToInt(ProgressBar.value * 100));
            }

            yield return null;
        }
    }

    public IEnumerator WaitWhileProgressBarFull()
    {
        // Yields each frame until the bar's displayed value, not ProgressPercent, reaches 0.99.
        while (ProgressBar.value < .99f)
        {
            yield return null;
        }
    }
}
