using UnityEngine;

public static class Rotation2D
{
    public static Quaternion LookAt(Transform transform, Vector3 target)
    {
        return Quaternion.Euler(0f, 0f, AngleTo(transform, target));
    }

    // Turns a part of the way each frame: the higher the speed, the faster it faces the target
    public static Quaternion SmoothLookAt(Transform transform, Vector3 target, float speed)
    {
        float current = transform.eulerAngles.z;
        float delta = AngleTo(transform, target) - current;
        delta = ((delta % 360f) + 540f) % 360f - 180f; // shortest way, -180..180
        return Quaternion.Euler(0f, 0f, current + delta * Mathf.Clamp01(speed * Time.deltaTime));
    }

    static float AngleTo(Transform transform, Vector3 target)
    {
        return Mathf.Atan2(target.y - transform.position.y, target.x - transform.position.x) * 180f / Mathf.PI;
    }
}
