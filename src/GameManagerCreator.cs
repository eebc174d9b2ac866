/*
 * Creates, registers and persists a GameManager from the prefab unless an object tagged
 * GameController exists, then removes itself.
 */
using UnityEngine;

public class GameManagerCreator : MonoBehaviour {

    public GameObject gameManagerPrefab;

    void Start () {

        if(GameObject.FindWithTag("GameController") == null)
        {
            GameObject gm = Instantiate(gameManagerPrefab);
            gm.name = "GameManager";
            GameManager.SetInstance(gm.GetComponent<GameManager>());
            DontDestroyOnLoad(gm);
        }
       
        Destroy(gameObject);
	}
}
