/*
 * Zooms the main camera, and any extra cameras, with the mouse wheel. The wheel moves a target
 * size clamped to the size range, and each frame the current size eases toward it. Wheel input is
 * ignored while the pointer is over UI or outside the view, and in the map editor when zooming is
 * disallowed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using MapEditor;
using System.Collections.Generic;

public class OrthographicZoom : MonoBehaviour {

	//min, max
	[MinMaxSlider(2, 36)]
	public	 Vector2	size;
	
	public float wheelSensitivity;

	public float zoomSpeed = 4f;
	public List<Camera> extraCameras;

	
	/// <summary>
	/// Read from the camera once at Start; after that, any other change to orthographicSize is
	/// overwritten by the next zoom step.
	/// </summary>
	private float currentSize;
	private float targetSize;
	
	void Start ()
	{
		currentSize = Camera.main.orthographicSize;
		targetSize = currentSize;
	}
	
	void Update ()
	{
		Vector3 viewPosition = Camera.main.ScreenToViewportPoint(Input.mousePosition);

		// Viewport coordinates strictly between 0 and 1 mean the cursor is inside the camera's
		// view.
		if(!EventSystem.current.IsPointerOverGameObject() && viewPosition.x > 0 && viewPosition.x < 1 && viewPosition.y > 0 && viewPosition.y < 1)
		{
			if(!(SceneDefinitions.Instance.inMapEditor && !MapEditorManager.Instance.AllowZoom))
			{
				if (cInput.GetKey("WheelUp"))
				{
					targetSize = Mathf.Clamp(targetSize - wheelSensitivity, size.x, size.y);
				}
				else if(cInput.GetKey("WheelDown"))
				{
					targetSize = Mathf.Clamp(targetSize + wheelSensitivity, size.x, size.y);
				}
			}
		}

		if(currentSize != targetSize)
		{
			//slow down when near
			float speedTimeDiff = zoomSpeed * Time.deltaTime;
			// Near the target the step factor gets a boost so the ease does not crawl. Example:
			// zoomSpeed 4 at deltaTime 0.02 gives 0.08, and a gap of 0.1 adds (0.3 - 0.1) / 2 =
			// 0.1, for a factor of 0.18.
			if(Mathf.Abs(targetSize - currentSize) < .3f)
			{
				speedTimeDiff = ((.3f - Mathf.Abs(targetSize - currentSize)) / 2) + speedTimeDiff;
			}

			currentSize = Mathf.Lerp(currentSize, targetSize, speedTimeDiff);
			Camera.main.orthographicSize = currentSize;
			for(int i = 0; i < extraCameras.Count; i++)
			{
				extraCameras[i].orthographicSize = currentSize;
			}
		}
	}
}
