/*
 * Turns NGUI's click, hover and press messages on this object into C# events and into SendMessage
 * calls on a Receiver object. Each path first asks InputWrapper whether InputLayer is enabled.
 * Clicks are debounced to one per 0.3 seconds, and while a press is held, Update sends the press
 * handler every frame.
 */
using System;
using UnityEngine;

public class NGUIButtonEvent : MonoBehaviour
{
    public event Action<NGUIButtonEvent> OnClicked = null;
    public event Action<NGUIButtonEvent> OnPressed = null;
    public event Action<NGUIButtonEvent> OnReleased = null;

    public GameObject Receiver;
    public string OnClickHandler;
    public string OnHoverHandler;
    public string OnPressHandler;

    /// <summary>
    /// Zero means no click has been accepted since the last OnEnable.
    /// </summary>
    private float mLastTimeClicked = 0;
    private bool mHasPressed;

    public byte InputLayer = 1;

    void OnEnable()
    {
        this.mLastTimeClicked = 0;
    }

    void Start()
    {
        mHasPressed = false;

        UILabel[] labels = this.gameObject.GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; i++)
        {
            Vector3 position = labels[i].transform.localPosition;
            // Labels are kept at local z -5 or lower: z 0 becomes -5, while z -8 is kept.
            if (position.z > -5)
            {
                position.z = -5;
            }
            labels[i].transform.localPosition = position;
        }
    }

    void Update()
    {
        // OnPress sets this flag, so the handler repeats each frame until release or until input
        // for the layer is disabled.
        if (this.mHasPressed)
        {
            if (this.Receiver != null && !string.IsNullOrEmpty(this.OnPressHandler))
            {
                this.Receiver.SendMessage(this.OnPressHandler, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void OnClick()
    {
        // Rejects the click when the layer is off or this component is disabled, and logs both the
        // layer and the mask in binary.
        if (!InputWrapper.IsEnable(InputLayer) || !this.enabled)
        {
            Debug.LogFormat("<color=red>Button {0} clicked - Input is disabled: InputLayer: {1}, InputMask: {2}</color>",
                gameObject.name,
                Convert.ToString(InputLayer, 2),
                Convert.ToString(InputWrapper.InputMask, 2)
            );
            return;
        }

        // Example: clicks at 10.0, 10.2 and 10.4 seconds; the second is dropped (0.2 apart) and
        // the third accepted, as the gap is measured from the last accepted click at 10.0.
        if (mLastTimeClicked == 0 || Time.timeSinceLevelLoad - mLastTimeClicked > 0.3f)
        {
            mLastTimeClicked = Time.timeSinceLevelLoad;
        }
        else
        {
            return;
        }

        if (this.Receiver != null && !string.IsNullOrEmpty(this.OnClickHandler))
        {
            this.Receiver.SendMessage(this.OnClickHandler, SendMessageOptions.DontRequireReceiver);
        }

        if (this.OnClicked != null)
        {
            this.OnClicked(this);
        }
    }

    void OnHover()
    {
        if (!InputWrapper.IsEnable(InputLayer))
        {
            return;
        }

        if (this.Receiver != null && !string.IsNullOrEmpty(this.OnHoverHandler))
        {
            this.Receiver.SendMessage(this.OnHoverHandler, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnPress(bool isDown)
    {
        if (!InputWrapper.IsEnable(InputLayer))
        {
            // Clearing the flag stops Update from repeating the press handler.
            mHasPressed = false;
            Debug.LogFormat("<color=red>Button {0} clicked - Input is disabled: InputLayer: {1}, InputMask: {2}</color>",
                gameObject.name,
                Convert.ToString(InputLayer, 2),
                Convert.ToString(InputWrapper.InputMask, 2)
            );
            return;
        }

        mHasPressed = isDown;
        if (isDown)
        {
            if (this.OnPressed != null)
            {
                this.OnPressed(this);
            }
        }
        else 
        {
            if (this.OnReleased != null)
            {
                this.OnReleased(this);
            }   
        }
    }

    /// <summary>
    /// Simulate click event by call OnClicked event/callback
    /// </summary>
    /// <param name="ignoreInputLayer">true is will simulate even this button is not enable (eg. InputLayer is disable).</param>
    public void SimulateClickEvent(bool ignoreInputLayer = false)
    {
        // Skips every check in OnClick, the 0.3-second debounce included, and fires only the
        // OnClicked event, not the Receiver message.
        if (ignoreInputLayer)
        {
            if (this.OnClicked != null)
            {
                this.OnClicked(this);
            }
        }
        else
        {
            // Goes through the same input, enabled and debounce checks as a real click.
            this.OnClick();
        }
    }
}
