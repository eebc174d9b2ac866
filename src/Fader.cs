/*
 * Fades the alpha of up to three assigned materials toward 0 while any collider is inside this
 * trigger, and back toward 1 once none remain. Each frame, Update picks the direction from
 * isToFade, which the trigger callbacks keep in step with a count of overlapping colliders.
 */
using UnityEngine;

public class Fader : MonoBehaviour 
{
	public Material mat1;
	public Material mat2;
    public Material mat3;
	public float fadespeed = 2;

	bool isToFade;
	int inside;

	void Update () 
	{
		if (isToFade) {
			FadeOut ();
		}

		if (!isToFade) {
			FadeIn ();
		}
	}

	void FadeOut()
	{
		if (mat1) {
			if (mat1.color.a != 0) {
				Color color = mat1.color;
				// Lerp moves alpha by a fraction deltaTime*fadespeed of the remaining gap each
				// frame, so it eases toward the target: at 60 fps with speed 2, alpha goes from 1
				// to about 0.967.
				color.a = Mathf.Lerp (mat1.color.a, 0, Time.deltaTime * fadespeed);
				mat1.color = color;
			}
		}

		if(mat2)
		{
			if (mat2.color.a != 0) {
				Color color = mat2.color;
				color.a = Mathf.Lerp (mat2.color.a, 0, Time.deltaTime * fadespeed);
				mat2.color = color;
			}
		}

	    if (!mat3) return;
	    if (!(mat3.color.a != 0)) return;
	    Color mat3Color = mat3.color;
	    mat3Color.a = Mathf.Lerp (mat3.color.a, 0, Time.deltaTime * fadespeed);
	    mat3.color = mat3Color;
	}

	void FadeIn()
	{
		if (mat1) {
			if (mat1.color.a != 1) {
				Color color = mat1.color;
				color.a = Mathf.Lerp (mat1.color.a, 1, Time.deltaTime * fadespeed);
				mat1.color = color;
			}
		}

		if(mat2)
		{
			if (mat2.color.a != 1) {
				Color color = mat2.color;
				color.a = Mathf.Lerp (mat2.color.a, 1, Time.deltaTime * fadespeed);
				mat2.color = color;
			}
		}

	    if (!mat3) return;
	    if (!(mat3.color.a != 1)) return;
	    Color mat3Color = mat3.color;
	    mat3Color.a = Mathf.Lerp (mat3.color.a, 1, Time.deltaTime * fadespeed);
	    mat3.color = mat3Color;
	}

	void OnTriggerEnter(Collider other)
	{
		inside++;
		isToFade = true;
	}

	void OnTriggerExit(Collider other)
	{
		inside--;
		isToFade = inside > 0;
	}
}
