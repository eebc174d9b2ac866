// Stand-in for SpineSkin (spine-unity 2.x, global namespace): inspector attribute naming a skin field; stores its arguments.
using UnityEngine;

public class SpineSkin : PropertyAttribute
{
	public string startsWith;
	public string dataField;

	public SpineSkin(string startsWith = "", string dataField = "")
	{
		this.startsWith = startsWith;
		this.dataField = dataField;
	}
}
