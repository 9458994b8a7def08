/*
 * Shows a mission result banner for a fixed time. Show picks the success or failure header and
 * tint and starts a countdown that Update runs down; Hide then raises OnHide and deactivates the
 * object.
 */
using UnityEngine;

public class MissionResultUI : MonoBehaviour
{
    public UISprite MissionCompleteHeader;
    public UISprite MissionFailHeader;
    public UISprite MissionResultItemPanel;

    public float ShowTime = 5.0f;

    public event System.Action<MissionResultUI> OnHide;

    private float mCountdownShowTime;

    private bool mHasEnabledOnce;

    void OnEnable()
    {
        if (!this.mHasEnabledOnce)
        {
        }

        this.mHasEnabledOnce = true;
    }

    /// <summary>
    /// Shows this Widget.
    /// </summary>
    public void Show(bool missionSuccess)
    {
        this.gameObject.SetActive(true);

        if (missionSuccess)
        {
            MissionFailHeader.gameObject.SetActive(false);
            MissionCompleteHeader.gameObject.SetActive(true);

            // Success leaves the panel white; the failure branch tints it pink, with green and
            // blue at 0.5.
            this.MissionResultItemPanel.color = new Color(1, 1, 1);
        }
        else
        {
            MissionFailHeader.gameObject.SetActive(true);
            MissionCompleteHeader.gameObject.SetActive(false);

            this.MissionResultItemPanel.color = new Color(1, 0.5f, 0.5f );
        }

        // Restarting the countdown here means a repeated Show displays the banner for a full
        // ShowTime again.
        this.mCountdownShowTime = this.ShowTime;
    }

    /// <summary>
    /// Hides this Widget
    /// </summary>
    private void Hide()
    {
        // OnHide is raised while the object is still active.
        if (this.OnHide != null)
        {
            this.OnHide(this);
        }

        this.gameObject.SetActive(false);
    }

    void Update()
    {
        // Runs only while the object is active. If the object is enabled without Show, the
        // countdown is still at or below 0, so the first Update hides it.
        this.mCountdownShowTime -= Time.deltaTime;
        if (mCountdownShowTime <= 0.0f)
        {
            Hide();
        }
    }

    /// <summary>
    /// Event handler for the Ok/Cancel/Any touch listener.
    /// </summary>
    /// <param name="sender"></param>
    private void OnAnyTouch(NGUIButtonEvent sender)
    {
    }
}
