/*
 * Makes a Light flicker. Every speed seconds, Refresh picks a random range and intensity within
 * the slider bounds, and each frame Update eases the light toward them.
 */
using UnityEngine;

public class FlickeringLight : MonoBehaviour
{

    [MinMaxSlider(0f, 15f)]
    public Vector2 range = new Vector2(1f, 4f);
    [MinMaxSlider(0f, 8f)]
    public Vector2 intensity = new Vector2(1f, 1f);
    public float speed = 0.4f;
    private float targetRange;
    private float targetIntensity;

    void Start()
    {
        // speed is read only here, so changing it later does not alter the refresh interval.
        this.InvokeRepeating("Refresh", 0f, this.speed);
    }

    void Update()
    {
        // A Lerp factor of 2·deltaTime closes about 2% of the gap per frame at 100 fps, so changes
        // are smoothed rather than snapped.
        this.GetComponent<Light>().range = Mathf.Lerp(this.GetComponent<Light>().range, this.targetRange, 2f * Time.deltaTime);
        this.GetComponent<Light>().intensity = Mathf.Lerp(this.GetComponent<Light>().intensity, this.targetIntensity, 2f * Time.deltaTime);
    }

    void Refresh()
    {
        this.targetRange = Random.Range(this.range.x, this.range.y);
        this.targetIntensity = Random.Range(this.intensity.x, this.intensity.y);
    }
}
