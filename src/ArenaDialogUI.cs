/*
 * Runs a single shared arena pop-up with four panels: confirm a challenge, arena closed with a
 * countdown, offline, and checking. Each static Show method creates the instance on first use,
 * turns on exactly one panel, records a mode and stores a result callback. Button handlers play a
 * sound and route into Close, which hides the object and hands the chosen result to that callback
 * once. While the mode is Close, Update rewrites the countdown label from the stored available
 * time. Two lookup methods expose the stored reward items as a grid of rows and columns, with null
 * meaning an empty cell.
 */
using UnityEngine;

public class ArenaDialogUI : MonoBehaviour {

    public enum AreanaDialogUIResult {
        BeginBattle,
        Close,
    }

    public enum ArenaDialogShowModeEnum {
        Confirm,
        Close,
    }


    /// <summary>
    /// Created lazily by CreateOnce; every static Show method works on this one object.
    /// </summary>
    private static ArenaDialogUI mInstance;

    [Header("Confirm")]
    public GameObject ConfirmDialog;
    public UILabel LblConfirmBattleMessage;
    public NGUIButtonEvent BttnLetsBattle;
    public NGUIButtonEvent BttnNotNow;

    [Header("Close")]
    public GameObject CloseDialog;
    public GameObject OfflineDialog;
    public GameObject CheckingDialog;
    public UILabel LblCountdownTime;
    public NGUIButtonEvent BttnClose;
    public NGUIButtonEvent BttnWatchAd;
    public NGUIButtonEvent BttnOfflineClose;
    public NGUIButtonEvent BttnCheckingClose;

    /// <summary>
    /// Only Close mode drives the countdown in Update, and ShowArenaOfflineUI sets Close as well.
    /// </summary>
    private ArenaDialogShowModeEnum mMode;
    /// <summary>
    /// Replaced by each Show method and cleared by Close after a single call.
    /// </summary>
    private System.Action<AreanaDialogUIResult> mCallback;
    
    //Close Area.
    private System.DateTime mArenaAvailableTime;
    /// <summary>
    /// Seconds left before the next countdown label refresh.
    /// </summary>
    private float mUpdateCountdownTimeDisplayTimer;

    //Reward
    private BellaRo.Item[] mRewardItems;


    /// <summary>
    /// Only the first call loads and instantiates the prefab, at x = -2000, and runs Initialize, so
    /// the button handlers are subscribed once; later calls reuse the instance.
    /// </summary>
    private static void CreateOnce() {
        if (mInstance == null) {
            GameObject prefab = Resources.Load("Prefab/UI/InGameMenu/ArenaDialogUI") as GameObject;
            GameObject go = GameObject.Instantiate(prefab, new Vector3(-2000, 0, 0), Quaternion.identity);
            mInstance = go.GetComponent<ArenaDialogUI>();
            mInstance.Initialize();
        }
    }

    public static void ShowCheckingUI(System.Action<AreanaDialogUIResult> callback) {
        CreateOnce();

        // Each Show method activates the root object and one panel, and hides the other three.
        mInstance.gameObject.SetActive(true);
        mInstance.ConfirmDialog.SetActive(false);
        mInstance.CloseDialog.SetActive(false);
        mInstance.OfflineDialog.SetActive(false);
        mInstance.CheckingDialog.SetActive(true);
        mInstance.mCallback = callback;
    }

    public static void ShowConfirmUI(string username, BellaRo.Item[] rewardItems, System.Action<AreanaDialogUIResult> callback) {
        CreateOnce();

        mInstance.gameObject.SetActive(true);
        mInstance.ConfirmDialog.SetActive(true);
        mInstance.CloseDialog.SetActive(false);
        mInstance.OfflineDialog.SetActive(false);
        mInstance.CheckingDialog.SetActive(false);

        // A null or empty name falls back to a fixed placeholder.
        if (username == string.Empty || string.IsNullOrEmpty(username)) {
            username = "Mysterious Commander";
        }

        // The [00FFFF]...[-] pair is NGUI color markup that tints the name cyan.
        mInstance.LblConfirmBattleMessage.text = string.Format("Challenge [00FFFF]\"{0}\"[-] to battle?", username);
        mInstance.mMode = ArenaDialogShowModeEnum.Confirm;
        mInstance.mRewardItems = rewardItems;
        mInstance.mCallback = callback;
    }

    public static void ShowArenaCloseUI(System.DateTime availableTime, System.Action<AreanaDialogUIResult> callback) {
        CreateOnce();

        mInstance.gameObject.SetActive(true);
        mInstance.ConfirmDialog.SetActive(false);
        mInstance.CloseDialog.SetActive(true);
        mInstance.OfflineDialog.SetActive(false);
        mInstance.CheckingDialog.SetActive(false);

        mInstance.mArenaAvailableTime = availableTime;
        // A zero timer makes the first Update refresh the label at once instead of a second later.
        mInstance.mUpdateCountdownTimeDisplayTimer = 0f;

        mInstance.mMode = ArenaDialogShowModeEnum.Close;
        mInstance.mCallback = callback;

        // The close button is made visible and moved to a fixed local position each time this
        // panel opens.
        mInstance.BttnClose.gameObject.SetActive(true);
        mInstance.BttnClose.transform.localPosition = new Vector3(0f, -160f, -2f);
    }

    public static void ShowArenaOfflineUI(System.Action<AreanaDialogUIResult> callback) {
        CreateOnce();

        mInstance.gameObject.SetActive(true);
        mInstance.ConfirmDialog.SetActive(false);
        mInstance.CloseDialog.SetActive(false);
        mInstance.OfflineDialog.SetActive(true);
        mInstance.CheckingDialog.SetActive(false);

        mInstance.mMode = ArenaDialogShowModeEnum.Close;
        mInstance.mCallback = callback;

        mInstance.BttnOfflineClose.gameObject.SetActive(true);
        mInstance.BttnOfflineClose.transform.localPosition = new Vector3(0f, -160f, -2f);
    }

	private void Initialize() {
        this.BttnLetsBattle.OnClicked += BttnLetsBattle_OnClicked;
        this.BttnNotNow.OnClicked     += BttnNotNow_OnClicked;
        this.BttnClose.OnClicked      += BttnClose_OnClicked;
        this.BttnWatchAd.OnClicked    += BttnWatchAdOnClicked;
        // The offline close button reuses the same handler as the closed-panel close button.
        this.BttnOfflineClose.OnClicked += BttnClose_OnClicked;
        this.BttnCheckingClose.OnClicked += BttnCheckingClose_OnClicked;
	}

    /// <summary>
    /// Makes the arena available and asks the battle to show the arena dialog again; Close is not
    /// called here, so the stored callback stays in place.
    /// </summary>
    private void BttnWatchAdOnClicked(NGUIButtonEvent obj) {
        BellaRo.Entity.ArenaManager.Instance.MakeAvailableNow();

        Battle.Current.ShowArenaDialog();
    }


    private void BttnClose_OnClicked(NGUIButtonEvent obj) {
        SystemAudio.Instance.UISelect();
        this.Close(AreanaDialogUIResult.Close);
    }

    private void BttnNotNow_OnClicked(NGUIButtonEvent obj) {
        SystemAudio.Instance.UISelect();
        this.Close(AreanaDialogUIResult.Close);
    }

    /// <summary>
    /// The battle is entered before Close runs, so the callback receives BeginBattle after that
    /// call.
    /// </summary>
    private void BttnLetsBattle_OnClicked(NGUIButtonEvent obj) {
        SystemAudio.Instance.UIOk();
        Battle.Current.EnterArenaBattle();
        this.Close(AreanaDialogUIResult.BeginBattle);
    }

    private void BttnCheckingClose_OnClicked(NGUIButtonEvent obj) {
        SystemAudio.Instance.UISelect();
        this.Close(AreanaDialogUIResult.Close);
    }

    /// <summary>
    /// Hides the object first, then invokes the stored callback at most once and clears it, so a
    /// second Close with no new Show fires nothing.
    /// </summary>
    public void Close(AreanaDialogUIResult result) {
        this.gameObject.SetActive(false);

        if (mCallback != null) {
            mCallback(result);
            mCallback = null;
        }
    }

    /// <summary>
    /// Items are laid out row by row, with the column count derived from the table's row count.
    /// Example: 5 items and 2 rows give ceil(2.5) = 3 columns, so row 1, col 1 maps to index 4 (the
    /// last item), while row 1, col 2 maps to index 5 and returns null.
    /// </summary>
    private BellaRo.Item RewardTableViewGetItemDataAt(JALRATOTableViewController sender, int row, int col) {
        if (mRewardItems == null) {
            return null;
        }

        int index = -1;
        int itemColumns = Mathf.CeilToInt((float)mRewardItems.Length / (float)sender.Rows);
        if (col >= 0 && col < itemColumns) {
            index = (row * itemColumns) + col;
        }

        if (index >= 0 && index < mRewardItems.Length) {
            return mRewardItems[index];
        } else {
            return null;
        }
    }

    /// <summary>
    /// A null reward list counts as zero items.
    /// </summary>
    private int RewardTableViewGetNumberOfItems(JALRATOTableViewController sender) {
        if (mRewardItems == null) {
            return 0;
        }
        return mRewardItems.Length;
    }

    private void Update() {
        if (mMode == ArenaDialogShowModeEnum.Close) {
            mUpdateCountdownTimeDisplayTimer -= Time.deltaTime;
            // Limits label updates to about once per second rather than every frame.
            if (mUpdateCountdownTimeDisplayTimer <= 0f) {
                mUpdateCountdownTimeDisplayTimer = 1f;

                System.TimeSpan time = mArenaAvailableTime.Subtract(System.DateTime.Now);
                // Once the available time has passed, the label keeps whatever text it last
                // showed.
                if (time.TotalSeconds > 0) {
                    LblCountdownTime.text = string.Format("[00FFFF]{0:00}:{1:00}:{2:00}[-]", time.Hours, time.Minutes, time.Seconds);
                }
            }
        }
    }
}
