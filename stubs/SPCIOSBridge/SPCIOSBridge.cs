// Stands in for the game's native iOS plugin SPCIOSBridge (its alerts): an alert is logged and answered with its first button.
using System;
using UnityEngine;

/// <summary>
/// The game's bridge to iOS native alerts. There is no iOS here: an alert is logged and answered
/// with its first button.
/// </summary>
public class SPCIOSBridge
{
	private static SPCIOSBridge mInstance;

	public static SPCIOSBridge Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new SPCIOSBridge();
			}
			return mInstance;
		}
	}

	/// <summary>
	/// result gets 1 for the first button, 2 for the second.
	/// </summary>
	public void ShowRateAppWith2Buttons(string title, string message, string button1, string button2, Action<int> result)
	{
		Debug.Log(string.Format("SPCIOSBridge - alert \"{0}\": {1} [{2}] [{3}] -> {2}", title, message, button1, button2));
		if (result != null)
		{
			result(1);
		}
	}
}
