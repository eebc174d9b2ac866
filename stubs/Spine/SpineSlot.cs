// Stand-in for SpineSlot (spine-unity 2.x, global namespace): inspector attribute naming a slot field; stores its arguments.
using UnityEngine;

public class SpineSlot : PropertyAttribute
{
	public string startsWith;
	public string dataField;
	public bool containsBoundingBoxes;

	public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false)
	{
		this.startsWith = startsWith;
		this.dataField = dataField;
		this.containsBoundingBoxes = containsBoundingBoxes;
	}
}
