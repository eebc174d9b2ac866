/*
 * Reusable modal dialog driven from code. Each public Popup overload rewires the confirm and
 * cancel buttons to its callbacks and shows or hides the input field. It then hands off to the
 * private Popup, which activates the dialog, fills the title and optional description, and labels
 * the buttons through LanguageManager. Every button handler hides the dialog before running its
 * callback. One instance serves every request, so each call replaces the previous listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class Confirmation : MonoBehaviour
    {
        public Text title;
        public Text description;
        public InputField inputField;
        public Button confirm;
        public Button cancel;

        /// <summary>
        /// These are the button captions; the private Popup rewrites them from the language strings
        /// for the chosen ButtonType on every call.
        /// </summary>
        public Text confirmText;
        public Text cancelText;

        /// <summary>
        /// Chooses only the button captions; which buttons are visible is decided by the overload
        /// that was called.
        /// </summary>
        public enum ButtonType
        {
            ConfirmCancel,
            YesNo,
            SaveCancel,
            Ok
        }

        /// <summary>
        /// Shows a message with a single button: confirm is hidden, and cancel, labelled Ok through
        /// ButtonType.Ok, just closes the dialog without a callback.
        /// </summary>
        public void PopupOk(string title, string desc)
        {
            confirm.gameObject.SetActive(false);

            // RemoveAllListeners clears listeners added at runtime, so a callback from an earlier
            // popup cannot fire on this reused button.
            cancel.onClick.RemoveAllListeners();
            cancel.onClick.AddListener(delegate
            {
                transform.gameObject.SetActive(false);
            });

            inputField.gameObject.SetActive(false);

            Popup(title, desc, ButtonType.Ok);
        }

        /// <summary>
        /// yesParameter and noParameter are captured when the popup opens and passed unchanged to
        /// actionYes or actionNo when the matching button is clicked.
        /// </summary>
        public void Popup(string title, string desc, System.Action<string> actionYes, System.Action<string> actionNo, string yesParameter, string noParameter, ButtonType buttonType)
        {
            confirm.gameObject.SetActive(true);

            confirm.onClick.RemoveAllListeners();
            confirm.onClick.AddListener(delegate
            {
                // Closing comes before the callback, so a callback that opens another popup on
                // this same dialog is not hidden again straight after.
                transform.gameObject.SetActive(false);
                actionYes(yesParameter);
            });

            cancel.onClick.RemoveAllListeners();
            cancel.onClick.AddListener(delegate
            {
                transform.gameObject.SetActive(false);
                actionNo(noParameter);
            });

            inputField.gameObject.SetActive(false);

            Popup(title, desc, buttonType);
        }

        public void Popup(string title, string desc, System.Action actionYes, System.Action actionNo, ButtonType buttonType)
        {
            confirm.gameObject.SetActive(true);

            confirm.onClick.RemoveAllListeners();
            confirm.onClick.AddListener(delegate
            {
                transform.gameObject.SetActive(false);
                actionYes();
            });

            cancel.onClick.RemoveAllListeners();
            cancel.onClick.AddListener(delegate
            {
                transform.gameObject.SetActive(false);
                actionNo();
            });

            inputField.gameObject.SetActive(false);

            Popup(title, desc, buttonType);
        }

        /// <summary>
        /// Prompt variant: the field is emptied and focused on every open, and confirm passes
        /// whatever text the field holds at click time to action; cancel only closes.
        /// </summary>
        public void Popup(string title, string desc, System.Action<string> action, ButtonType buttonType)
        {
            confirm.gameObject.SetActive(true);

            confirm.onClick.RemoveAllListeners();
            confirm.onClick.AddListener(delegate
            {
                transform.gameObject.SetActive(false);
                action(inputField.text);
            });

            cancel.onClick.RemoveAllListeners();
            cancel.onClick.AddListener(delegate
            {
                transform.gameObject.SetActive(false);
            });

            inputField.text = string.Empty;
            inputField.gameObject.SetActive(true);
            inputField.Select();

            Popup(title, desc, buttonType);
        }

        public void Popup(string title, string desc, System.Action action, ButtonType buttonType)
        {
            confirm.gameObject.SetActive(true);

            confirm.onClick.RemoveAllListeners();
            confirm.onClick.AddListener(delegate
            {
                transform.gameObject.SetActive(false);
                action();
            });

            cancel.onClick.RemoveAllListeners();
            cancel.onClick.AddListener(delegate
            {
                transform.gameObject.SetActive(false);
            });

            inputField.gameObject.SetActive(false);

            Popup(title, desc, buttonType);
        }

        /// <summary>
        /// Shared tail of every public overload; it runs after their listeners and input field are
        /// set up, and it activates the dialog itself.
        /// </summary>
        void Popup(string title, string desc, ButtonType buttonType)
        {
            gameObject.SetActive(true);

            this.title.text = title;

            // A null or empty description hides the description line instead of showing a blank
            // one.
            if (!string.IsNullOrEmpty(desc))
            {
                description.gameObject.SetActive(true);
                description.text = desc;
            }
            else
            {
                description.gameObject.SetActive(false);
            }

            switch (buttonType)
            {
                case ButtonType.ConfirmCancel:
                    confirmText.text = LanguageManager.Instance.GetLanguageString("Confirm");
                    cancelText.text = LanguageManager.Instance.GetLanguageString("Cancel");
                    break;
                case ButtonType.YesNo:
                    confirmText.text = LanguageManager.Instance.GetLanguageString("Yes");
                    cancelText.text = LanguageManager.Instance.GetLanguageString("No");
                    break;
                case ButtonType.SaveCancel:
                    confirmText.text = LanguageManager.Instance.GetLanguageString("Save");
                    cancelText.text = LanguageManager.Instance.GetLanguageString("Cancel");
                    break;
                case ButtonType.Ok:
                    cancelText.text = LanguageManager.Instance.GetLanguageString("Ok");
                    break;
            }
        }
    }
}
