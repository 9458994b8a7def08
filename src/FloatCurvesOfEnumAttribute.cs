using UnityEngine;

/// <summary>
/// Shows a list of curves in the Inspector under the label, one curve per value of the named
/// enum.
/// </summary>
public class FloatCurvesOfEnumAttribute : PropertyAttribute
{
	public readonly string enumName;
	public readonly string label;

	public FloatCurvesOfEnumAttribute(string enumName, string label)
	{
		this.enumName = enumName;
		this.label = label;
	}
}
