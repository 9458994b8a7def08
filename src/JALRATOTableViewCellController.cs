/*
 * Abstract base for table cells: it requires a BoxCollider, calls a per-frame hook that subclasses
 * can override, and turns a click into a selection on its owning table view, but only when the
 * cell's input layer is enabled. Subclasses render data by overriding UpdateContent.
 */
using UnityEngine;

public abstract class JALRATOTableViewCellController 
    : MonoBehaviour, IInputLayerAdjustable
{
	#region Public Variables
    public JALRATOTableViewController TableView;
	public int Row;
	public int Col;
	public GameObject Content;
    #endregion
	
	#region Public Properties
	public BoxCollider BoxCollider
	{
		get;
		protected set;
	}

    public byte InputLayer
    {
        get { return mInputLayer; }
        set { mInputLayer = value; }
    }
    #endregion

    #region Unity Functions
    /// <summary>
    /// A cell without a BoxCollider logs an error and destroys its game object, so it cannot
    /// receive clicks.
    /// </summary>
    protected virtual void Awake ()
	{
		BoxCollider = GetComponent<BoxCollider> ();
		if (null == BoxCollider) 
        {
			Debug.LogError ("Require BoxCollider Component");
			Destroy(gameObject);
		}
	}
	#endregion

	#region Interface Functions
	/// <summary>
	/// Does nothing here; subclasses show or hide their content according to data and selection.
	/// </summary>
	public virtual void UpdateContent( object data, bool isSelected)
	{
	}
	#endregion

	#region Internal Functions
	protected virtual void InteralFrameUpdate()
	{
	}
	#endregion

    #region Internal Functions
    protected void OnClick()
    {
        // Clicks are dropped while InputWrapper reports this cell's layer as disabled; the log
        // shows the layer and the current mask.
        if (!InputWrapper.IsEnable(InputLayer))
        {
            Debug.Log(string.Format("JALRATOTableViewCellController: Input is disabled: {0} {1}", InputLayer, InputWrapper.InputMask));
            return;
        }

        Debug.Log("JALRATOTableViewCellController: OnClick");
        TableView.SelectCell(this);
    }

    #endregion

    #region Private Variables
    /// <summary>
    /// New cells use layer 1 until InputLayer is set.
    /// </summary>
    private byte mInputLayer = 1;	//Default input layer is: 1
    #endregion

    #region Private Functions

    // Update is called once per frame
    void Update ()
	{
		// Passes each frame to the overridable hook, so subclasses need not declare their own
		// Update.
		InteralFrameUpdate();
	}
	#endregion
}
