// Stand-in for MinMaxSliderAttribute (MinMaxSlider editor package): a marker that stores its limits.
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
