using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SaveList : MonoBehaviour {
    // Variables
    public Animator anim; // Animator for the Slide Menu
    public Transform container; // Parent of the save entries
    public GameObject savePrefab; // Save entry: a Button with a Text
    private List<GameObject> saves = new List<GameObject>(); // Entries listed right now

    // Lists the saves and shows the list
    public void Show() {
        Refresh();
        anim.Play("MenuIntro");
    }

    // Hides the list
    public void Hide() {
        anim.Play("MenuOut");
    }

    // Lists every save folder under Save/ with the name of its character
    void Refresh() {
        for(int i = 0; i < saves.Count; i++) {
            Destroy(saves[i]);
        }
        saves.Clear();

        string path = Application.dataPath + "/../Save";
        if(!Directory.Exists(path)) {
            return;
        }

        string[] folders = Directory.GetDirectories(path);
        System.Array.Sort(folders);
        for(int i = 0; i < folders.Length; i++) {
            string saveName = Path.GetFileName(folders[i]);
            string playerFile = folders[i] + "/Player/player.pf";
            if(!File.Exists(playerFile)) {
                continue;
            }

            GameObject save = Instantiate(savePrefab);
            save.name = saveName;
            save.transform.SetParent(container, false);
            save.GetComponentInChildren<Text>().text = ReadCharName(playerFile);
            save.GetComponent<Button>().onClick.AddListener(() => LoadSave(saveName));
            saves.Add(save);
        }
    }

    // Reads the character name of player.pf: gender, region name, x, y and visibility come before it
    string ReadCharName(string playerFile) {
        using(FileStream fs = File.Open(playerFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
            using(BinaryReader reader = new BinaryReader(fs)) {
                reader.ReadByte();
                reader.ReadString();
                reader.ReadSingle();
                reader.ReadSingle();
                reader.ReadBoolean();
                return reader.ReadString();
            }
        }
    }

    // Starts the game with the save
    void LoadSave(string saveName) {
        PlayerPrefs.SetString("saveName", saveName);
        SceneManager.LoadScene("Region");
    }
}
