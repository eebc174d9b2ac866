/*
 * Asset holding a CoverageID and a list of NeededBlock entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeededSet : ScriptableObject
{
	public CoverageID neededCoverage;
	public List<NeededBlock> neededSet = new List<NeededBlock>();
}
