/*
 * File browser window of the map editor for opening and saving .roamap maps. Popup stores the mode
 * and any follow-up actions, shows the window over the screen mask and lists a starting folder.
 * GoToPath rebuilds the list each time the folder changes. Confirm turns the typed name into a
 * path inside currentPath and then saves or loads the editor's map. currentPath is kept between
 * popups, so the next Open, or a Save of an unnamed map, starts in the last folder used.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class SaveWindow : MonoBehaviour
    {
        public enum Type
        {
            Open,
            Save
        }

        public Text title;
        public Text confirmText;
        public InputField fileName;
        public RectTransform list;
        public GameObject fileItemPrefab;

        Type type;
        /// <summary>
        /// Map to load once saving is done, when the save comes before a load.
        /// </summary>
        string loadPath;
        /// <summary>
        /// Run after a successful plain save, that is only when loadPath is null.
        /// </summary>
        System.Action next;
        /// <summary>
        /// Full path of the listed folder; null until GoToPath first runs.
        /// </summary>
        string currentPath;
        List<GameObject> items = new List<GameObject>();

        public void Popup(Type type, string loadPath = null, System.Action next = null)
        {
            this.type = type;
            this.loadPath = loadPath;
            this.next = next;

            gameObject.SetActive(true);
            MapEditorManager.Instance.ActivateScreenMask();

            // The mode name doubles as the language key, so without an entry the raw text Open or
            // Save is shown.
            title.text = LanguageManager.Instance.GetLanguageString(type.ToString());
            confirmText.text = title.text;

            string path = MapEditorManager.Instance.map.path;
            // A map that already has a path is offered under its own name and folder; e.g.
            // Maps/cave.roamap fills in cave and lists Maps.
            if (type == Type.Save && !string.IsNullOrEmpty(path))
            {
                fileName.text = Path.GetFileNameWithoutExtension(path);
                GoToPath(Path.GetDirectoryName(path));
            }
            else
            {
                fileName.text = string.Empty;
                // Maps folder next to the data folder, created if missing so that it exists before
                // it is listed.
                string maps = Application.dataPath + "/../Maps";
                if (!Directory.Exists(maps))
                {
                    Directory.CreateDirectory(maps);
                }
                GoToPath(currentPath ?? maps);
            }
        }

        // Lists the folders and the maps of the path
        public void GoToPath(string path)
        {
            // Normalised to an absolute path so GetParent and the listing work on it.
            currentPath = Path.GetFullPath(path);

            foreach (GameObject item in items)
            {
                Destroy(item);
            }
            items.Clear();

            // At a file system root GetParent returns null, so no .. entry is added there.
            DirectoryInfo parent = Directory.GetParent(currentPath);
            if (parent != null)
            {
                AddItem("..", parent.FullName, FileItem.fileType.Folder);
            }

            string[] folders = Directory.GetDirectories(currentPath);
            // Folders are sorted by name and listed first, then the sorted maps.
            System.Array.Sort(folders);
            foreach (string folder in folders)
            {
                AddItem(Path.GetFileName(folder), folder, FileItem.fileType.Folder);
            }

            // Only .roamap files are listed, and they are shown without their extension.
            string[] files = Directory.GetFiles(currentPath, "*.roamap");
            System.Array.Sort(files);
            foreach (string file in files)
            {
                AddItem(Path.GetFileNameWithoutExtension(file), file, FileItem.fileType.File);
            }
        }

        void AddItem(string text, string path, FileItem.fileType fileType)
        {
            GameObject item = Instantiate(fileItemPrefab);
            item.name = text;
            item.transform.SetParent(list, false);
            item.GetComponent<FileItem>().SetFile(text, path, fileType);
            items.Add(item);
        }

        public void SetFile(string fileName)
        {
            this.fileName.text = fileName;
        }

        // Called from the Confirm button
        public void Confirm()
        {
            // A blank name does nothing and leaves the window open. The extension is added when it
            // is missing, so cave and cave.roamap name the same file.
            string name = fileName.text.Trim();
            if (name.Length == 0)
            {
                return;
            }
            if (!name.EndsWith(".roamap"))
            {
                name += ".roamap";
            }
            string path = Path.Combine(currentPath, name);
            Map map = MapEditorManager.Instance.map;

            gameObject.SetActive(false);

            if (type == Type.Save)
            {
                // A save made on the way to a load saves to the chosen path and then loads
                // loadPath; next is not called in that case.
                if (loadPath != null)
                {
                    map.SaveAndLoad(path, loadPath);
                }
                else if (map.Save(path) && next != null)
                {
                    next();
                }
            }
            else if (map.Saved)
            {
                // Open loads at once when map.Saved is true.
                map.Load(path);
            }
            else
            {
                // Otherwise it asks whether to save first: Yes calls SaveAndLoad(path), and No
                // loads without saving.
                MapEditorManager.Instance.confirmation.Popup(LanguageManager.Instance.GetLanguageString("Save"), LanguageManager.Instance.GetLanguageString("Save Before Load"), delegate { map.SaveAndLoad(path); }, delegate { map.Load(path); }, Confirmation.ButtonType.YesNo);
            }
        }

        // Called from the Cancel button
        public void Cancel()
        {
            gameObject.SetActive(false);
            MapEditorManager.Instance.DeactivateScreenMask();
        }
    }
}
