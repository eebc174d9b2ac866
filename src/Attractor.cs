using UnityEngine;
using UnityEngine.EventSystems;

public class Attractor : MonoBehaviour {
    [SerializeField]
    protected string attractorName;
    public int radius;

	// Use this for initialization
	protected virtual void Start () {
        if (!SceneDefinitions.Instance.inMapEditor)
        {
            Register();
        }

	}

    public string Name
    {
        get { return attractorName; }
    }

    public void Register()
    {
        GameManager.Instance.attractors.Add(this);
    }

    void OnDestroy()
    {
        if (!SceneDefinitions.Instance.inMapEditor)
        {
            GameManager.Instance.attractors.Remove(this);
        }
    }
}
