// Stands in for the Android runtime-permission plugin's PermissionProvider: a desktop grants storage.
using System;
using UnityEngine;

namespace Platform.Android
{
	public class PermissionProvider : MonoBehaviour
	{
		public void VerifyStorage(Action<bool> granted)
		{
			if (granted != null)
			{
				granted(true);
			}
		}
	}
}
