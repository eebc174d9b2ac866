/*
 * Camera follow for the player. Each late frame the tracked point eases toward the player plus
 * offset and YAdditional, a shift kick decays back to zero, and a random shake is added while it
 * lasts. The three are summed into the camera's x and y, and z is kept. SetToPlayerPosition snaps
 * straight to the player and clears the shift.
 */
using UnityEngine;

public class CameraTrack : MonoBehaviour
{
    public Vector2 offset = new Vector2(0f, 1f); // from the player's position
    public float followSpeed = 5f;
    public float shiftRecoverSpeed = 8f;

    private Vector3 tracked; // followed point, without kick and shake
    private Vector3 shift;
    private float shakeTime;
    private float shakeMagnitude;
    private float yAdditional;

    public float YAdditional
    {
        get { return yAdditional; }
        set { yAdditional = value; }
    }

    public void SetToPlayerPosition()
    {
        if (!HasPlayer())
        {
            return;
        }
        tracked = PlayerPoint();
        shift = Vector3.zero;
        transform.position = new Vector3(tracked.x, tracked.y, transform.position.z);
    }

    public void Shake(float duration, float magnitude)
    {
        // A new shake replaces any running one rather than adding to it.
        shakeTime = duration;
        shakeMagnitude = magnitude;
    }

    /// <summary>
    /// Only Down is handled. It pushes the view down by amount, and repeated calls add up before
    /// LateUpdate eases them away.
    /// </summary>
    public void Shift(Direction direction, float amount)
    {
        if (direction == Direction.Down)
        {
            shift.y -= amount;
        }
    }

    void LateUpdate()
    {
        if (!HasPlayer())
        {
            return;
        }

        Vector3 target = PlayerPoint();
        // At followSpeed 5 with 0.02 s frames, each frame closes 10% of the gap; a frame longer
        // than 1 / followSpeed snaps straight to the target.
        float t = Mathf.Clamp01(followSpeed * Time.deltaTime);
        tracked = new Vector3(Mathf.Lerp(tracked.x, target.x, t), Mathf.Lerp(tracked.y, target.y, t));

        float back = Mathf.Clamp01(shiftRecoverSpeed * Time.deltaTime);
        // At shiftRecoverSpeed 8 with 0.02 s frames, each frame removes 16% of the remaining
        // shift.
        shift = new Vector3(Mathf.Lerp(shift.x, 0f, back), Mathf.Lerp(shift.y, 0f, back));

        Vector3 shake = Vector3.zero;
        if (shakeTime > 0f)
        {
            shakeTime -= Time.deltaTime;
            shake = new Vector3(Random.Range(-shakeMagnitude, shakeMagnitude), Random.Range(-shakeMagnitude, shakeMagnitude));
        }

        Vector3 position = tracked + shift + shake;
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    Vector3 PlayerPoint()
    {
        Vector3 player = GameManager.Instance.player.transform.position;
        return new Vector3(player.x + offset.x, player.y + offset.y + yAdditional);
    }

    bool HasPlayer()
    {
        return GameManager.isActive && GameManager.Instance.player;
    }
}
