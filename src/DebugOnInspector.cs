using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug text lines shown in the Inspector, each a highlighted heading followed by normal text.
/// </summary>
public class DebugOnInspector : MonoBehaviour
{
	public List<string> Lines = new List<string>();

	public void ReplaceLine(int index, string highlighted, string normal)
	{
		while (Lines.Count <= index)
		{
			Lines.Add(string.Empty);
		}
		Lines[index] = highlighted + " " + normal;
	}
}
