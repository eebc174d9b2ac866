/*
 * Shows a console input line that Activate toggles, and strips any backtick typed into it. On
 * Return it runs the trimmed text and hides the line again. The only command handled is admin,
 * which flips the game manager's admin mode; any other text is dropped silently.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CommandLine : MonoBehaviour
{
    public InputField inputField; // The console line

    private void Start()
    {
        inputField.gameObject.SetActive(false);
    }

    // Opens or closes the console line
    public void Activate()
    {
        if (inputField.gameObject.activeSelf)
        {
            Close();
        }
        else
        {
            inputField.gameObject.SetActive(true);
            inputField.text = string.Empty;
            // Gives the field keyboard focus so typing goes straight into it.
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
        }
    }

    private void Update()
    {
        if (!inputField.gameObject.activeSelf)
        {
            return;
        }

        // The key that opens the line is not part of a command
        if (inputField.text.Contains("`"))
        {
            inputField.text = inputField.text.Replace("`", string.Empty);
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            Execute(inputField.text.Trim());
            Close();
        }
    }

    private void Execute(string command)
    {
        if (command == "admin")
        {
            GameManager.Instance.AdminMode = !GameManager.Instance.AdminMode;
        }
    }

    private void Close()
    {
        inputField.text = string.Empty;
        inputField.gameObject.SetActive(false);
        // Clears the UI selection so keys stop going to the hidden field.
        EventSystem.current.SetSelectedGameObject(null);
    }
}
