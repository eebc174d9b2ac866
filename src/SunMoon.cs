/*
 * Moves a sun or moon sprite vertically with the in-game hour, read from the map editor when
 * editing and from the game otherwise. Between start and end time it moves from startY to endY,
 * and between end and accelerate time from endY to accelerateToY. At all other hours it rests at
 * startY, and x always follows the background camera plus xOffset.
 */
using UnityEngine;

public class SunMoon : MonoBehaviour {

	public Transform backgroundCamera;
	public float xOffset;
	public float startY;
	public float endY;
	public float accelerateToY;
	[Range(0f, 24f)] public float startTime;
	[Range(0f, 24f)] public float endTime;
	[Range(0f, 24f)] public float accelerateTime;

	private void Update()
	{
		float time = SceneDefinitions.Instance.inMapEditor ? MapEditor.MapEditorManager.Instance.HourDecimal : GameManager.Instance.Hour;

		// Comparisons are strict, so an hour exactly equal to a boundary falls through to a later
		// branch.
		if (time > startTime && time < endTime 
			|| (endTime < startTime && (time > startTime || time < endTime)))
		{
			if (endTime < startTime)
			{
				// A window crossing midnight is unrolled: hours before startTime gain 24, so start
				// 18, end 6 and hour 2 give 26 inside 18..30.
				if (time < startTime)
				{
					time += 24f;
				}
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset,
													  Mathf.Lerp(startY, endY, Utils.Normalize(time, startTime, endTime + 24f)),
													  transform.position.z);
			}
			else
			{
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset,
													  Mathf.Lerp(startY, endY, Utils.Normalize(time, startTime, endTime)),
													  transform.position.z);
			}
		}
		else if (time > endTime && time < accelerateTime
				 || (accelerateTime < endTime && (time > endTime || time < accelerateTime)))
		{
			if (accelerateTime < endTime)
			{
				if (time < endTime)
				{
					time += 24f;
				}
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset,
													  Mathf.Lerp(endY, accelerateToY, Utils.Normalize(time, endTime, accelerateTime + 24f)),
													  transform.position.z);
			}
			else
			{
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset,
													  Mathf.Lerp(endY, accelerateToY, Utils.Normalize(time, endTime, accelerateTime)),
													  transform.position.z);
			}
		}
		else if (transform.localPosition.y != startY)
		{
			transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset,
													  startY,
													  transform.position.z);
		}
	}
}
