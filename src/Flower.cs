/*
 * Drives this flower's looping Spine track "animation" from the wind strength. Strong wind plays
 * it at a random speed of 0.8–1.1 and normal wind at 0.1–0.25, while any other wind clears track 0
 * so the flower stands still. Start applies the current wind and, outside the map editor,
 * subscribes to the game manager's wind-change event, which reapplies the same mapping. OnDestroy
 * removes that subscription unless the application is quitting.
 */
using UnityEngine;
using Spine.Unity;

public class Flower : MonoBehaviour {

	/* ================================================================================ */
	#region + Variables & Properties +
	#endregion
	/* ================================================================================ */

    private SkeletonAnimation skeleton;
    /// <summary>
    /// Set in OnApplicationQuit so that OnDestroy does not reach the game manager during shutdown.
    /// </summary>
    private bool quitting = false;

    /* ================================================================================ */
	#region + Messages +
	/* ================================================================================ */

    private void Start()
    {
        skeleton = GetComponent<SkeletonAnimation>();
        // In the map editor the wind is treated as Weak, which falls to the default case and
        // leaves the flower still.
        switch (SceneDefinitions.Instance.inMapEditor ? WindForce.Weak : GameManager.Instance.Wind)
        {
            case WindForce.Strong:
                // Each flower draws its own speed, so neighbouring flowers sway out of step.
                skeleton.state.SetAnimation(0, "animation", true).TimeScale = Random.Range(0.8f, 1.1f);
                break;
            case WindForce.Normal:
                skeleton.state.SetAnimation(0, "animation", true).TimeScale = Random.Range(0.1f, 0.25f);
                break;
            default:
                skeleton.state.ClearTrack(0);
                break;
        }
        if (!SceneDefinitions.Instance.inMapEditor)
        {
            GameManager.Instance.WindChange += OnWindChange;
        }
    }

    private void OnApplicationQuit()
    {
        quitting = true;
    }

    private void OnDestroy()
    {
        // Mirrors the condition in Start, so the handler is only removed where it was added.
        if (!quitting && !SceneDefinitions.Instance.inMapEditor)
        {
            GameManager.Instance.WindChange -= OnWindChange;
        }
    }

    /// <summary>
    /// Uses the same wind-to-speed mapping as Start, so the two must be changed together.
    /// </summary>
    private void OnWindChange(object sender, WindEventArgs args)
    {
        if (args.CurrentWind == WindForce.Strong)
        {
            skeleton.state.SetAnimation(0, "animation", true).TimeScale = Random.Range(0.8f, 1.1f);
        }
        else if (args.CurrentWind == WindForce.Normal)
        {
            skeleton.state.SetAnimation(0, "animation", true).TimeScale = Random.Range(0.1f, 0.25f);
        }
        else
        {
            skeleton.state.ClearTrack(0);
        }
    }

    #endregion
}
