/*
 * Pairs a liquid kind with its mass for one cell.
 */
using UnityEngine;


public struct LiquidBlock
{
	public LiquidID id;
	public ushort mass;

	public LiquidBlock(LiquidID id, ushort mass)
	{
		this.id = id;
		this.mass = mass;
	}
}
