/*
 * Records a marked grid cell by x, y and a MarkedType. ToString prints only the coordinates.
 */
using UnityEngine;

[System.Serializable]
public struct MarkedBlock
{
	public int x;
	public int y;
	public MarkedType type;

	public MarkedBlock(int x, int y, MarkedType type)
	{
		this.x = x;
		this.y = y;
		this.type = type;
	}

	public override string ToString()
	{
		return "(x: " + x + ", y: " + y + ")";
	}
}
