using UnityEngine;

/// <summary>
/// Shows a float field as a slider from min to max in the Inspector.
/// </summary>
public class FloatSliderAttribute : PropertyAttribute
{
	public readonly float min;
	public readonly float max;

	public FloatSliderAttribute(float min, float max)
	{
		this.min = min;
		this.max = max;
	}
}
