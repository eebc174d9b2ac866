using UnityEngine;

// Definicoes da cena atual (jogo ou editor de mapas)
public class SceneDefinitions : MonoBehaviour {

    public bool inMapEditor;

    // Campo simples: lido tambem pelas threads de carregamento
    private static SceneDefinitions instance;
    public static SceneDefinitions Instance { get { return instance; } }

    void Awake() {
        instance = this;
    }
}
