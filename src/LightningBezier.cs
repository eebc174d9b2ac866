/*
 * Draws a lightning bolt as a chain of quadratic Bezier curves on a LineRenderer, then flashes it
 * for animTime seconds. Seven control points hold the shape. SetStart and SetEnd fix the two ends
 * and rebuild the three inner points along the straight line between them. Calculate bends the
 * inner points at random, samples the curves into line vertices and restarts the fade coroutine.
 * Init must run before Calculate, because it fetches the LineRenderer and UVTextureAnimator that
 * Calculate uses.
 */
using UnityEngine;
using System;
using System.Collections;

public class LightningBezier : MonoBehaviour
{
	//min, max
	[MinMaxSlider(0, 10)]
	public Vector2 control1Distance;
	[MinMaxSlider(0, 10)]
	public Vector2 control2Distance;
	public Color startColor = Color.white;
	public Color endColor = Color.white;
	public float width = 1f;
	public int numberOfPoints = 20;
	public bool vertical;

	public float animTime;

	/// <summary>
	/// Indices 0 and 1 both hold the start, and 5 and 6 both hold the end. Index 3 is the midpoint,
	/// and 2 and 4 are the quarter points. Doubling the ends makes the first curve begin exactly at
	/// the start and the last one finish exactly at the end.
	/// </summary>
	private Vector3[] controlPoints = new Vector3[7];
	private float timer;
	private LineRenderer lineRenderer;
	private UVTextureAnimator animator;

	public void Init()
	{
		lineRenderer = GetComponent<LineRenderer>();
		if(lineRenderer == null)
		{
			lineRenderer = gameObject.AddComponent(typeof(LineRenderer)) as LineRenderer;
		}
		lineRenderer.useWorldSpace = true;

		animator = GetComponent<UVTextureAnimator>();
	}

	public void SetStart(Vector3 position)
	{
		controlPoints[0] = position;
		controlPoints[1] = position;
		// This reads point 5, so the end should already be set. Example: start (0,0) and end (8,0)
		// give point 3 = (4,0), point 2 = (2,0) and point 4 = (6,0).
		controlPoints[3] = (controlPoints[5] - controlPoints[1]) / 2 + controlPoints[1];
		controlPoints[2] = (controlPoints[3] - controlPoints[1]) / 2 + controlPoints[1];
		controlPoints[4] = (controlPoints[5] - controlPoints[3]) / 2 + controlPoints[3];
	}

	public void SetEnd(Vector3 position)
	{
		controlPoints[6] = position;
		controlPoints[5] = position;
		controlPoints[3] = (controlPoints[5] - controlPoints[1]) / 2 + controlPoints[1];
		controlPoints[2] = (controlPoints[3] - controlPoints[1]) / 2 + controlPoints[1];
		controlPoints[4] = (controlPoints[5] - controlPoints[3]) / 2 + controlPoints[3];
	}

	private void RandomControlsHeight()
	{
		// Only bolts whose ends are more than 3 units apart get bent; shorter ones keep their
		// inner points on the straight line.
		if(Vector3.Distance(controlPoints[1], controlPoints[5]) > 3)
		{
			// The int overload excludes the maximum, so this yields 0 or 1, which is mapped to -1
			// or 1. Point 4 moves opposite to point 2, which gives the bolt an S shape.
			int rand = UnityEngine.Random.Range(0, 2);
			if(rand == 0)
			{
				rand = -1;
			}
			controlPoints[2] = new Vector3(controlPoints[2].x, controlPoints[2].y + UnityEngine.Random.Range(control1Distance.x, control1Distance.y) * rand, controlPoints[2].z);
			controlPoints[4] = new Vector3(controlPoints[4].x, controlPoints[4].y + UnityEngine.Random.Range(control2Distance.x, control2Distance.y) * rand * -1, controlPoints[4].z);
		}
	}

	private void RandomControlsWidth()
	{
		if(Vector3.Distance(controlPoints[1], controlPoints[5]) > 3)
		{
			int rand = UnityEngine.Random.Range(0, 2);
			if(rand == 0)
			{
				rand = -1;
			}
			controlPoints[2] = new Vector3(controlPoints[2].x + UnityEngine.Random.Range(control1Distance.x, control1Distance.y) * rand, controlPoints[2].y, controlPoints[2].z);
			controlPoints[4] = new Vector3(controlPoints[4].x + UnityEngine.Random.Range(control2Distance.x, control2Distance.y) * rand * -1, controlPoints[4].y, controlPoints[4].z);
		}
	}

	/// <summary>
	/// Brightness rises by 30 per second until it passes 5, then falls by 50 per second and is
	/// clamped at 1. It holds there until the timer expires and the line is hidden. At 60 fps the
	/// rise takes about 11 frames.
	/// </summary>
	IEnumerator DoTimer()
	{
		lineRenderer.enabled = true;
		timer = Time.time + animTime;
		bool increasing = true;
		float bright = 0;
		while(Time.time < timer)
		{
			//dummy fade in fade out
			if(increasing)
			{
				bright += Time.deltaTime * 30;
				if(bright > 5)
				{
					increasing = false;
				}
			}
			else if(bright > 1)
			{
				bright -= Time.deltaTime * 50;
				if(bright < 1)
				{
					bright = 1;
				}
			}
			lineRenderer.material.SetFloat("_TintStrength", bright);
			yield return null;
		}

		lineRenderer.enabled = false;
	}

	public void Calculate()
	{
		animator.Reset();

		if(vertical)
		{
			RandomControlsWidth();
		}
		else
		{
			RandomControlsHeight();
		}
		
		lineRenderer.SetColors(startColor, endColor);
		lineRenderer.SetWidth(width, width);
		// The last segment divides by numberOfPoints - 1, so fewer than 2 points would divide by
		// zero.
		if(numberOfPoints < 2)
		{
			numberOfPoints = 2;
		}
		// There are five segments, one per inner control point. With 20 points per segment this
		// gives 100 vertices.
		lineRenderer.SetVertexCount(numberOfPoints * (controlPoints.Length - 2));

		Vector3 p0, p1, p2;
		for(int i = 0; i < controlPoints.Length - 2; i++)
		{
			// Each segment runs from the midpoint before a control point to the midpoint after it,
			// with that control point pulling the curve. Neighbouring segments therefore meet
			// smoothly.
			p0 = 0.5f * (controlPoints[i] + controlPoints[i + 1]);
			p1 = controlPoints[i + 1];
			p2 = 0.5f * (controlPoints[i + 1] + controlPoints[i + 2]);

			Vector3 pixel;
			float t;
			float division = 1f / numberOfPoints;
			// Other segments stop short of t = 1 because the next segment starts at that point.
			// The last one spans 0 to 1 inclusive, so its final vertex lands on the end point.
			if(i == controlPoints.Length - 3)
			{
				division = 1f / (numberOfPoints - 1f);
			}
			for(int j = 0; j < numberOfPoints; j++)
			{
				t = j * division;
				pixel = (1f - t) * (1f - t) * p0 + 2f * (1f - t) * t * p1 + t * t * p2;
				lineRenderer.SetPosition(j + i * numberOfPoints, pixel);
			}
		}

		// Stops any fade still running, so a new strike restarts the timer instead of two fades
		// overlapping.
		StopAllCoroutines();
		StartCoroutine(DoTimer());
	}
}
