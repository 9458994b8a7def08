using System;
using UnityEngine;
namespace BellaRo
{
	public class DebugWrapper
	{		
		/// <summary>
		/// A format string that does not match the arguments is logged raw instead of throwing.
		/// Each line is prefixed with "JALRATO-" and the local time.
		/// </summary>
		public static void Log(string format, params object[] args)
		{
			string o = string.Empty;
			try {
				o = String.Format(format, args);
			} catch (Exception) {
				o = format;
			}
			
			o = String.Format("JALRATO-[{0}] {1}", DateTime.Now.ToLongTimeString(), o);
			
			Debug.Log (o);
		}
	}
}
