/*
 * One row of the save window's file list. SetFile stores the row's label, path and kind and picks
 * the matching icon. When the row is activated, GoToPath either opens the folder's path in
 * MapEditorManager.Instance.saveWindow or hands the row's displayed text to it as the file name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class FileItem : MonoBehaviour
    {
        public enum fileType
        {
            Folder,
            File
        }

        public Image icon;
        public Text text;
        public Sprite folderIcon;
        public Sprite fileIcon;

        fileType type;
        string path;

        public void SetFile(string text, string path, fileType type)
        {
            this.text.text = text;
            this.path = path;
            this.type = type;

            switch (type)
            {
                case fileType.Folder:
                    icon.sprite = folderIcon;
                    break;
                case fileType.File:
                    icon.sprite = fileIcon;
                    break;
            }
        }

        public void GoToPath()
        {
            switch (type)
            {
                case fileType.Folder:
                    MapEditorManager.Instance.saveWindow.GoToPath(path);
                    break;
                case fileType.File:
                    // For files the label is sent, not the stored path.
                    MapEditorManager.Instance.saveWindow.SetFile(text.text);
                    break;
            }
        }
    }
}
