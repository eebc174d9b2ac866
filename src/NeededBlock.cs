/*
 * Serializable integer x, y position paired with a NeededType.
 */
using UnityEngine;

[System.Serializable]
public struct NeededBlock
{
	public int x;
	public int y;
	public NeededType type;

	public NeededBlock(int x, int y, NeededType type)
	{
		this.x = x;
		this.y = y;
		this.type = type;
	}

	public override string ToString()
	{
		// Prints coordinates only; type is omitted.
		return "(x: " + x + ", y: " + y + ")";
	}
}
