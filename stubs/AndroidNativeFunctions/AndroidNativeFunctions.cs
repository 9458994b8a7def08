// Stands in for the AndroidNativeFunctions asset (native alert dialog, app settings page).
using System;
using UnityEngine;

public static class AndroidNativeFunctions
{
	/// <summary>
	/// Logs the alert and answers at once as if its positive button were pressed.
	/// </summary>
	public static void ShowAlert(string message, string title, string positiveButton, string negativeButton, string neutralButton, Action<DialogInterface> onClick)
	{
		Debug.Log("[AndroidNativeFunctions] alert \"" + title + "\": " + message + " -> " + positiveButton);
		if (onClick != null)
		{
			onClick(DialogInterface.Positive);
		}
	}

	public static void ShowApplicationDetail()
	{
		Debug.Log("[AndroidNativeFunctions] ShowApplicationDetail: no settings page here");
	}
}
