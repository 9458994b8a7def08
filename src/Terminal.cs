/*
 * Runs an in-game chat and command console drawn with Unity's immediate-mode GUI. Each OnGUI pass
 * draws the message list above a bottom text box, then advances a three-state key handler: T or
 * slash opens the box, Escape closes it, and Enter passes the line to ProcessText. ProcessText
 * sends slash lines as OnTerminalCommand and other lines as OnTerminalChat to this GameObject's
 * components, including this class's own handlers. WriteLine trims the oldest messages so the list
 * fits the screen height.
 */
using UnityEngine;
using System.Collections.Generic;

public class Terminal : MonoBehaviour
{
	// Public Variables ===================================================
	public GUISkin Skin;
	
	public string Username = "?";

	public Color InfoColor = new Color(0.0f, 1.0f, 1.0f);
	public Color ErrorColor = new Color(1.0f, 0.4f, 0.4f);

	// Private Variables ==================================================
	private const float LINE_HEIGHT = 28f;
	private const float TEXT_BOX_HEIGHT = 28f;
	private const float PADDING = 10f;
	
	private string mText;
	/// <summary>
	/// Text box state: 0 means hidden and waiting for T or slash, 1 means just opened and waiting
	/// to take focus, and 2 means editing.
	/// </summary>
	private byte mTextBoxState;
	
	private List<TerminalMessage> mMessages;
	
	private Dictionary<string, Color> mTagColors;
	/// <summary>
	/// Last colour slot handed out by GetTagColor. It starts at 0 and is incremented before use, so
	/// the first new tag gets slot 1.
	/// </summary>
	private int mTagColorIndex;
	
	// Unity Functions ====================================================
	void Start()
	{
		
	}

	void Update()
	{
		
	}

	void Awake()
	{
		mMessages = new List<TerminalMessage>();
		mTagColors = new Dictionary<string, Color>();
	}

	// Public Functions ===================================================
	public void HideTerminal()
	{
		GUI.FocusControl(null);
		mTextBoxState = 0;
	}
	
	public void ClearTerminal()
	{
		mMessages.Clear();
		
		HideTerminal();
	}
	
	public void ProcessText(string text)
	{
		// An empty line, such as pressing Enter in an empty box, closes the box instead of being
		// sent.
		if (text.Length > 0)
		{
			if (text.StartsWith("/"))
			{
				// SendMessage reaches every component on this GameObject, and DontRequireReceiver
				// avoids an error when none handles the message.
				SendMessage("OnTerminalCommand", text, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				SendMessage("OnTerminalChat", text, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			HideTerminal();
		}
	}

	// text related
    public TerminalMessage WriteLine(string text, Color color)
	{
		TerminalMessage message = new TerminalMessage();
		message.Text = text;
		message.Color = color;
		
		// Keeps the message count at most the number of whole lines that fit above the text box.
		// For example, at a screen height of 600 the area is 552, so maxLines is 19, and adding a
		// 20th message first removes the oldest one.
		int numLines = mMessages.Count;
		float areaHeight = Screen.height - PADDING - TEXT_BOX_HEIGHT - PADDING;
		int maxLines = (int)Mathf.Floor(areaHeight / LINE_HEIGHT);
		if (numLines + 1 > maxLines)
		{
			mMessages.RemoveRange(0, numLines + 1 - maxLines);
		}
		
		mMessages.Add(message);
		
        return message;
	}
	
	public TerminalMessage WriteLine(string text)
	{
		return WriteLine(text, Color.white);
	}
	
	public Color GetTagColor(string tag)
	{
		Color tagColor;
		if (!mTagColors.TryGetValue(tag, out tagColor))
		{
			// Slots cycle 1 through 5 and then 0, so a seventh distinct tag reuses the first tag's
			// colour. A tag seen before returns its cached colour.
			mTagColorIndex++;
			mTagColorIndex %= 6;
			
			switch (mTagColorIndex)
			{
				case 0:
					tagColor = new Color(1.0f, 0.8f, 0.4f);
					break;
				case 1:
					tagColor = new Color(0.8f, 1.0f, 0.4f);
					break;
				case 2:
					tagColor = new Color(0.4f, 1.0f, 0.8f);
					break;
				case 3:
					tagColor = new Color(0.4f, 1.0f, 1.0f);
					break;
				case 4:
					tagColor = new Color(0.4f, 0.4f, 1.0f);
					break;
				case 5:
					tagColor = new Color(1.0f, 0.4f, 1.0f);
					break;
			}
			
			mTagColors[tag] = tagColor;
		}
		
		return tagColor;
	}
	
	// UI related
	private void OnGUI()
	{
		GUI.skin = Skin;
		
		MessageBoardGUI();
		TextBoxGUI();
	}
	
	private string ShowTextBox(string text)
	{
		GUI.SetNextControlName("TerminalTextBox");
		return GUI.TextField(new Rect(PADDING, Screen.height - TEXT_BOX_HEIGHT - PADDING, Screen.width - PADDING - PADDING, TEXT_BOX_HEIGHT), text);
	}
	
	#region private functions
	
	private void MessageBoardGUI()
	{
		int numLines = mMessages.Count;
		
		if (numLines > 0)
		{
			float areaHeight = mMessages.Count * LINE_HEIGHT;
			
			// Starts high enough that the last line ends at the top padding of the text box. For
			// example, with a height of 600 and 3 messages, y starts at 468 and the lines sit at
			// 468, 496 and 524.
			float y = Screen.height - PADDING - TEXT_BOX_HEIGHT - PADDING - areaHeight;
			
			Color originalColor = GUI.color;
			
			for (int i = 0; i < numLines; i++)
			{
				TerminalMessage message = mMessages[i];
				GUI.color = message.Color;
				GUI.Label(new Rect(PADDING, y, Screen.width - PADDING - PADDING, LINE_HEIGHT), message.Text);
				
				y += LINE_HEIGHT;
			}
			
			GUI.color = originalColor;
		}
	}
	
	private void TextBoxGUI()
	{
		if (mTextBoxState == 0)
		{
			if (Event.current.isKey)
			{
				if (Event.current.keyCode == KeyCode.T)
				{
					mText = string.Empty;
					mTextBoxState++;
				}
				else if (Event.current.keyCode == KeyCode.Slash)
				{
					mText = "/";
					mTextBoxState++;
				}
			}
		}
		else if (mTextBoxState == 1)
		{
			ShowTextBox(mText);
			// The slash case focuses at once because mText is non-empty. After T, focusing waits
			// until no key is held.
			if (mText.Length > 0 || !Input.anyKey)
			{
				GUI.FocusControl("TerminalTextBox");
				mTextBoxState++;
			}
		}
		else if (mTextBoxState == 2)
		{
			if (Event.current.isKey)
			{
				if (Event.current.keyCode == KeyCode.Escape)
				{
					GUI.FocusControl(null);
					mText = string.Empty;
					mTextBoxState = 0;
					return;
				}
				else if (Event.current.character == '\n')
				{
					ProcessText(mText);
					mText = string.Empty;
					return;
				}
			}
			
			GUI.FocusControl("TerminalTextBox");
			mText = ShowTextBox(mText);
		}
	}
	
	#endregion
	#region OnCommand
	
	public void OnTerminalChat(string text)
	{
		WriteChat(Username, text);
	}
	
	public void WriteChat(string username, string text)
	{
		WriteLine(string.Format("<{0}> {1}", username, text), GetTagColor(username));
	}
	
	public void OnTerminalCommand(string text)
	{
		// This is a prefix match, so any text starting with /clear also clears the terminal.
		if (text.StartsWith("/clear"))
		{
			ClearTerminal();
			return;
		}
	}
	
	#endregion
}

public class TerminalMessage
{
	public string Text;
	public Color Color;
}
