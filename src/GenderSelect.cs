/*
 * Two-option gender picker that swaps the male and female sprites to show the selection and
 * disables the beard and beard-colour buttons while female is chosen. Each real change raises
 * GenderChanged so listeners can react; the initial Male state set in Start does not raise it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenderSelect : MonoBehaviour {
    public Image male;
    public Image female;

    public Sprite maleSelected;
    public Sprite maleUnselected;
    public Sprite femaleSelected;
    public Sprite femaleUnselected;

    public Button leftBeard;
    public Button rightBeard;

    public Button leftBeardColor;
    public Button rightBeardColor;

    public Button okButton;

    private Gender currentGender;
    public Gender CurrentGender {
        get { return currentGender; }
    }

    public event System.EventHandler GenderChanged;

    public void OnGenderChanged() {
        if (GenderChanged != null)
            GenderChanged(this, System.EventArgs.Empty);
    }

    private void Start() {
        // Start sets sprites only; the beard buttons keep whatever interactable state they were
        // given in the scene.
        currentGender = Gender.Male;
        male.sprite = maleSelected;
        female.sprite = femaleUnselected;
    }

    public void SelectMale() {
        // Reselecting the current gender returns early, so no sprites change and GenderChanged is
        // not raised.
        if (currentGender == Gender.Male)
            return;
        currentGender = Gender.Male;
        male.sprite = maleSelected;
        female.sprite = femaleUnselected;
        leftBeard.interactable = true;
        rightBeard.interactable = true;
        leftBeardColor.interactable = true;
        rightBeardColor.interactable = true;

        OnGenderChanged();
    }

    public void SelectFemale() {
        if (currentGender == Gender.Female)
            return;
        currentGender = Gender.Female;
        male.sprite = maleUnselected;
        female.sprite = femaleSelected;
        leftBeard.interactable = false;
        rightBeard.interactable = false;
        leftBeardColor.interactable = false;
        rightBeardColor.interactable = false;

        OnGenderChanged();
    }
}
