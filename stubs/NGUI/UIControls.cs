// Stand-in for the NGUI plugin: UIButton, UIInput, UIProgressBar, UISlider and UITextList.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	// A button takes touches while its collider is on; without a collider, while the script is enabled.
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = NGUITools.Get<Collider>(gameObject);
			return col != null && col.enabled;
		}
		set
		{
			Collider col = NGUITools.Get<Collider>(gameObject);
			if (col != null) col.enabled = value;
			else enabled = value;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	// A local addition to NGUI: raised when the input becomes selected.
	public event Action onDidSelected;
	[SerializeField] protected string mValue = "";
	static UIInput selection;

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			if (label != null) label.text = value;
			if (current == null && onChange != null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (value) UICamera.selectedObject = gameObject;
			else if (isSelected) UICamera.selectedObject = null;
		}
	}

	// Sent by the UICamera when this object is selected or deselected.
	void OnSelect(bool isSelected)
	{
		if (isSelected)
		{
			selection = this;
			if (onDidSelected != null) onDidSelected();
		}
		else if (selection == this) selection = null;
	}

	// What the return key does: runs onSubmit (the host's `type` command ends with it).
	public void Submit()
	{
		if (!gameObject.activeInHierarchy || current != null || onSubmit == null) return;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = null;
	}
}

public class UIProgressBar : MonoBehaviour
{
	[SerializeField] protected UIWidget mFG;
	[SerializeField] protected float mValue = 1f;

	public UIWidget foregroundWidget { get { return mFG; } set { mFG = value; ForceUpdate(); } }

	public float value
	{
		get { return mValue; }
		set
		{
			mValue = Mathf.Clamp01(value);
			ForceUpdate();
		}
	}

	// A sprite foreground shows the value as its fill amount.
	void ForceUpdate()
	{
		UIBasicSprite sprite = mFG as UIBasicSprite;
		if (sprite != null) sprite.fillAmount = mValue;
	}
}

public class UISlider : UIProgressBar
{
}

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	public int paragraphHistory = 100;
	readonly List<string> mParagraphs = new List<string>();

	public void Add(string text)
	{
		mParagraphs.Add(text);
		if (mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
		if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs);
	}
}
