/*
 * Formats a message, optionally echoes it to the Unity console at the matching severity, and
 * appends it to a UITextList wrapped in an NGUI color tag chosen by its message type. The three
 * public log methods differ only in the console call and the type they pass on.
 */
using UnityEngine;

public class DebugWindowUI : MonoBehaviour 
{
	public enum MessageType
	{
		Log,
		Warning,
		Error,
	}
	public UITextList TextList;
	
	public bool ALSO_LOG_TO_UNITY_CONSOLE = true;
	
	
	/// <summary>
	/// Warnings become [FF5500], errors [FF0000] and everything else [000000]; the trailing [-]
	/// ends the color so later text is unaffected.
	/// </summary>
	private void AppendMessage(MessageType messageType, string message)
	{
		if(messageType == MessageType.Warning)
			message = string.Format("[FF5500]{0}[-]", message);
		else if(messageType == MessageType.Error)
			message = string.Format("[FF0000]{0}[-]", message);
		else 
			message = string.Format("[000000]{0}[-]", message);
		
		TextList.Add(message);
	}
	
	public void Log(string format, params object[] args)
	{
		// The format goes through string.Format, so a literal brace in it must be doubled.
		string s = string.Format(format, args);
		
		if(ALSO_LOG_TO_UNITY_CONSOLE)
			Debug.Log(s);
		
		AppendMessage(MessageType.Log, s);
	}
	
	public void LogWarning(string format, params object[] args)
	{
		string s = string.Format(format, args);
		
		if(ALSO_LOG_TO_UNITY_CONSOLE)
			Debug.LogWarning(s);
		
		AppendMessage(MessageType.Warning, s);
	}
	
	public void LogError(string format, params object[] args)
	{
		string s = string.Format(format, args);
		
		if(ALSO_LOG_TO_UNITY_CONSOLE)
			Debug.LogError(s);
		
		AppendMessage(MessageType.Error, s);
	}
		
}
