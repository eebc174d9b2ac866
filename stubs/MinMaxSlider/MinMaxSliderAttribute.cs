// Stand-in for MinMaxSliderAttribute (MinMaxSlider editor package): marks a Vector2 field as a min/max range in the
// inspector; stores its limits.
using UnityEngine;

public class MinMaxSliderAttribute : PropertyAttribute
{
	public readonly float min;
	public readonly float max;

	public MinMaxSliderAttribute(float min, float max)
	{
		this.min = min;
		this.max = max;
	}
}
