// Stand-in for SpineBone (spine-unity 2.x, global namespace): inspector attribute naming a bone field; stores its arguments.
using UnityEngine;

public class SpineBone : PropertyAttribute
{
	public string startsWith;
	public string dataField;

	public SpineBone(string startsWith = "", string dataField = "")
	{
		this.startsWith = startsWith;
		this.dataField = dataField;
	}
}
