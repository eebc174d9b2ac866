/*
 * Scene-wide sound helper. Awake stores the instance for the static accessor, and Spawn clones an
 * SFX prefab at a world point or under a transform. The UI helpers spawn their clip at the manager
 * and play it.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public SFX collectDrop;
    public SFX arrowHit;
    public SFX arrowStick;
    public SFX bowPull;
    public SFX bowRelease;

    [Header("UI")]
    public SFX click;
    public SFX mouseOver;
    public SFX dialogOpen;

    private static AudioManager instance;

    void Awake()
    {
        // The last AudioManager to run Awake wins, and Instance is null before any has run.
        instance = this;
    }

    public static AudioManager Instance
    {
        get { return instance; }
    }

    // A copy, not yet playing, at the world point
    public SFX Spawn(SFX sfx, Vector2 position)
    {
        return Spawn(sfx, null, position);
    }

    // A copy, not yet playing, following parent at offset (or at the world point offset)
    public SFX Spawn(SFX sfx, Transform parent, Vector2 offset = default(Vector2))
    {
        SFX sound = Instantiate(sfx);
        // With a parent, offset is relative to the parent's position and the sound then moves with
        // it; without one, offset is the world point itself.
        if (parent)
        {
            sound.transform.SetParent(parent);
            sound.transform.position = parent.position + (Vector3)offset;
        }
        else
        {
            sound.transform.position = offset;
        }
        return sound;
    }

    public void Click()
    {
        Spawn(click, transform).Play();
    }

    public void MouseOver()
    {
        Spawn(mouseOver, transform).Play();
    }

    public void DialogOpen()
    {
        Spawn(dialogOpen, transform).Play();
    }
}
