using UnityEngine;

public class BarMask : MonoBehaviour
{
	public Attribute		attribute;		// Attribute shown by the bar
	public float			fadeDelay = 3f;	// Seconds the bar stays visible after the last change
	public float			fadeTime = 0.5f;	// Seconds the bar takes to fade out

	private SpriteRenderer[]	renderers;	// Sprites of the whole bar
	private float			lastChange;
	private float			alpha;

	void Awake()
	{
		renderers = GetComponentInParent<FloatBar>().GetComponentsInChildren<SpriteRenderer>();
		SetAlpha(0f);
	}

	// Fills the bar to the percentage of the attribute and shows it
	public void OnChange(object sender, AttributeEventArgs args)
	{
		transform.localScale = new Vector3(args.Percentage, transform.localScale.y, transform.localScale.z);
		lastChange = Time.time;
		SetAlpha(1f);
	}

	// Hides the bar and forgets the last change, before the bar goes back to the pool
	public void RefreshDelay()
	{
		lastChange = 0f;
		SetAlpha(0f);
	}

	void Update()
	{
		if(alpha > 0f && Time.time > lastChange + fadeDelay)
		{
			SetAlpha(Mathf.MoveTowards(alpha, 0f, Time.deltaTime / fadeTime));
		}
	}

	void SetAlpha(float value)
	{
		alpha = value;
		for(int i = 0; i < renderers.Length; i++)
		{
			Color color = renderers[i].color;
			color.a = value;
			renderers[i].color = color;
		}
	}
}
