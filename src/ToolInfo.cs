/*
 * Serializable action settings adding particle and action timing values to ActionInfo.
 */
using System;
using UnityEngine;

[Serializable]
public class ToolInfo : ActionInfo {

	public float		particlesTime;
	public float		actionTime;

}
