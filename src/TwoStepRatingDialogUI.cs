using BellaRo;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TwoStepRatingDialogUI : MonoBehaviour
{
    private const string kWelcomMessage = "Do you enjoy Panthera Frontier?\nTap on a star to rate it.";

    public const int DialogResultCancel = 0;
    public const int DialogResultSubmitRating = 1;
    public const int DialogResultGiveFeedback = 2;

    private const uint kNumberOfStarNeedFeedback = 3;

    private static TwoStepRatingDialogUI sInstance;

    [Header("UI Setup")]
    public Sprite ratingStarBlankSprite;
    public Sprite ratingStarFilledSprite;
    public Button[] btnStars;
    public Button btnCancel;
    public Button btnSubmit;
    public Text btnSubmitText;
    public Text txtMessage;
    public GameObject backdrop;

    [Header("Animation")]
    public Animator uiAnimator;

    private Image[] mImgStars;
    uint mSelectedStar;
    CanvasGroup mCanvasGroup;
    private Action<int> mDialogCallback;
    private byte mSavedInpuMask;

    public static TwoStepRatingDialogUI GetInstance()
    {
        return sInstance;
    }

    private void Awake()
    {
        if (sInstance != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            sInstance = this;

            mCanvasGroup = GetComponent<CanvasGroup>();
            mCanvasGroup.alpha = 0;

            this.mImgStars = new Image[btnStars.Length];

            for (uint i = 0; i < btnStars.Length; ++i)
            {
                mImgStars[i] = btnStars[i].GetComponent<Image>();
                btnStars[i].onClick.AddListener(OnBtnStarClicked);
            }

            btnCancel.onClick.AddListener(() =>
            {
                SystemAudio.Instance.UISelect();
                StartCoroutine(Hide());
                if (mDialogCallback != null)
                {
                    mDialogCallback(DialogResultCancel);
                }
            });

            btnSubmit.onClick.AddListener(() =>
            {
                SystemAudio.Instance.UISelect();
                StartCoroutine(Hide());
                if (mDialogCallback != null)
                {
                    if (mSelectedStar <= kNumberOfStarNeedFeedback)
                    {
                        Game.Current.StartCoroutine(ShowConfirmSendFeedbackAfterHide(1));
                    }
                    else
                    {
                        SubmitRating();

                        mDialogCallback(DialogResultSubmitRating);
                    }
                }
            });

            gameObject.SetActive(false);
        }
    }

    private void SubmitRating()
    {
        var url = GetURLForSubmitRating();
        Debug.LogFormat("[TwoStepRatingDialogUI::OnBtnSubmitClicked] opening url: {0}", url);
        try
        {
            Application.OpenURL(url);
        }
        catch (Exception)
        {
            Debug.LogErrorFormat("[TwoStepRatingDialogUI::OnBtnSubmitClicked] failed to open url: {0}", url);
        }
    }

    private IEnumerator ShowConfirmSendFeedbackAfterHide(float delay)
    {
        yield return new WaitForSeconds(delay);

        yield return ConfirmDialogUI.Instance.Show("We would love to get feedback from you for Panthera Frontier. So we can improve and make it better.",
                                                   "Send feedback",
                                                   false,
                                                   "No thanks", false, ConfirmDialogUI.ConfirmTemplate.Custom, "Feedback?", r =>
                                                   {
                                                       if (r.Answer)
                                                       {
                                                           string username = PlayerPrefsWrapper.LastPlayedUsername == string.Empty ? "anonymous" : PlayerPrefsWrapper.LastPlayedUsername;
                                                           Application.OpenURL(string.Format("mailto:support@gamestudio.example?subject=Panthera%20Frontier%20version%20{0}%20feedback%20&body=From%20AccountID:%20{1}%0A", GameVersionControl.VERSION, username));
                                                           mDialogCallback(DialogResultGiveFeedback);
                                                       }
                                                       else
                                                       {
                                                           mDialogCallback(DialogResultCancel);
                                                       }
                                                   });
    }

    private void OnBtnStarClicked()
    {
        SystemAudio.Instance.UISelect();
        var selectedBtn = EventSystem.current.currentSelectedGameObject;
        for (uint i = 0; i < btnStars.Length; ++i)
        {
            if (selectedBtn != btnStars[i].gameObject)
            {
                continue;
            }

            SelectStar(i + 1);
            UpdateTextsWhenSelectedStarChanged();
            break;
        }
    }

    private void SelectStar(uint star)
    {
        mSelectedStar = star;
        for (int i = 0; i < mImgStars.Length; ++i)
        {
            if (i < mSelectedStar)
            {
                mImgStars[i].sprite = ratingStarFilledSprite;
            }
            else
            {
                mImgStars[i].sprite = ratingStarBlankSprite;
            }
        }
    }

    private void UpdateTextsWhenSelectedStarChanged()
    {
        this.txtMessage.text = kWelcomMessage;

        this.btnSubmitText.text = "SUBMIT";
    }

    public IEnumerator Show(Action<int> callback)
    {
        mCanvasGroup.alpha = 0;
        gameObject.SetActive(true);

        mSavedInpuMask = InputWrapper.InputMask;
        InputWrapper.SetEnableOnly((byte)eInputMaskBit.MODAL_GUI);
        
        SelectStar((uint)btnStars.Length);

        this.txtMessage.text = kWelcomMessage;
        
        yield return null;

        mDialogCallback = callback;

        uiAnimator.SetTrigger("Show");
        if (backdrop != null)
        {
            backdrop.SetActive(true);
        }
    }

    private IEnumerator Hide()
    {
        uiAnimator.SetTrigger("Hide");
        InputWrapper.SetEnableOnly(mSavedInpuMask);
        yield return new WaitForSeconds(1);

        mCanvasGroup.alpha = 0;
        gameObject.SetActive(false);
        if (backdrop != null)
        {
            backdrop.SetActive(false);
        }
    }

    private string GetURLForSubmitRating()
    {
        var url = string.Empty;
#if UNITY_ANDROID
        url = string.Format("market://details?id={0}", GameVersionControl.ANDROID_BUNDLE_ID);
#elif UNITY_IOS
        url = "itms-apps://itunes.apple.com/app/co-op.-1-v.-1-offline/id616657337";
#elif UNITY_WSA
        url = "uwp.store";
#else
        Debug.LogWarning("[TwoStepDialogUI::OpenMarketPageForRating] currently for windows phone and ios.");
#endif
        return url;
    }
}
