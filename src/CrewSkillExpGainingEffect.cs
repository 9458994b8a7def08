/*
 * Plays a looping arrow animation. While shown, each fixed step lights the next arrow label and
 * then waits DURATION seconds; once all arrows are lit, it hides them, waits once more and starts
 * again. mState alternates between lighting (0) and waiting (1), and Show and Hide turn the loop
 * on and off with every arrow hidden.
 */
using UnityEngine;

using BellaRo;

public class CrewSkillExpGainingEffect : MonoBehaviour
{
    private const float DURATION = 0.5f; // duration between levels (seconds).

    public UILabel[] LblArrows;
    private GameObject[] mCachedLblArrowGameObjects;
    private GameObject mCachedGameObject;

    private int mNumberOfArrows;
    private int mIndex;
    private bool mIsShowing;

    private int mCurrentShownArrow;


    private int mState;
    private float mTimer;

    #region - MonoBehaviour

    private void Awake()
    {
        this.mNumberOfArrows = this.LblArrows.Length;

        this.mCachedLblArrowGameObjects = new GameObject[this.mNumberOfArrows];

        for (int i = 0; i < this.mNumberOfArrows; i++)
        {
            this.mCachedLblArrowGameObjects[i] = this.LblArrows[i].gameObject;
        }

        this.mCachedGameObject = this.gameObject;

        this.mIndex = 0;

        // mIsShowing is set true first because Hide returns early when it is already false; this
        // forces every arrow off at start.
        this.mIsShowing = true;
        this.Hide();

        this.mState = 0;
        this.mTimer = 0f;
    }

    #endregion

    #region - Public

    public void Show()
    {
        if (this.mIsShowing)
        {
            return;
        }

        // With no arrows, the effect never starts.
        if (this.mNumberOfArrows <= 0)
        {
            return;
        }
        
        // Restarts from the first arrow with all arrows off.
        this.mIndex = 0;
        for (int i = 0; i < this.mNumberOfArrows; i++)
        {
            this.mCachedLblArrowGameObjects[i].SetActive(false);
        }

        this.mIsShowing = true;
    }

    public void Hide()
    {
        if (!this.mIsShowing)
        {
            return;
        }
        this.mIsShowing = false;

        for (int i = 0; i < this.mNumberOfArrows; i++)
        {
            this.mCachedLblArrowGameObjects[i].SetActive(false);
        }
    }

    #endregion

    #region - MonoBehaviour

    private void FixedUpdate()
    {
        if (!this.mIsShowing)
        {
            return;
        }

        if (this.mState == 0)
        {
            // After the last arrow, a full wait passes with all arrows off before the sequence
            // restarts.
            if (mIndex >= this.mNumberOfArrows)
            {
                for (int i = 0; i < this.mNumberOfArrows; i++)
                {
                    this.mCachedLblArrowGameObjects[i].SetActive(false);
                }

                mIndex = 0;

                this.mState = 1;
                this.mTimer = 0f;
            }
            else
            {
                this.mCachedLblArrowGameObjects[this.mIndex].SetActive(true);
                this.mState = 1;
                this.mTimer = 0f;
                this.mIndex++;
            }
        }
        else if (this.mState == 1)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed timestep, so the timer counts fixed
            // steps until more than 0.5 seconds have passed.
            this.mTimer += Time.deltaTime;
            if (this.mTimer > DURATION)
            {
                this.mTimer = 0f;

                this.mState = 0;
            }
        }
    }

    #endregion

}
