/*
 * Asks the player to name a city founded at a CityMonument and, when the player has no nation yet,
 * a new nation too. Open fills or locks the nation field, puts the game into the Dialogue state
 * and starts a loop for Tab navigation between fields. CreateCity validates the names and checks
 * them against every existing nation. It then links city, nation and player, tells the monument,
 * and closes, which restores the Playing state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CreateCityWindow : Window {

    public InputField cityNameInput, nationNameInput;

    private CityMonument cityMonument;

    protected override void Start() {
        base.Start();
    }

    public void Open(CityMonument cityMonument) {
        this.cityMonument = cityMonument;
        cityNameInput.text = string.Empty;
        // No stored nation name means the player has none, so the field is left editable and
        // CreateCity will make a new nation; otherwise the name is shown and locked.
        if (string.IsNullOrEmpty(GameManager.Instance.player.nationName)) {
            nationNameInput.text = string.Empty;
            nationNameInput.interactable = true;
        } else {
            nationNameInput.text = GameManager.Instance.player.nationName;
            nationNameInput.interactable = false;
        }

        GameManager.Instance.State = GameState.Dialogue;

        StartCoroutine(TabCoroutine());
        Open();
    }

    public override void Close() {
        GameManager.Instance.State = GameState.Playing;
        StopAllCoroutines();
        base.Close();
    }

    private IEnumerator TabCoroutine() {
        EventSystem system = EventSystem.current;

        // Loops every frame until Close stops it: Tab selects the selectable below the current one
        // and Shift+Tab the one above, and when there is none the selection wraps to the first in
        // Selectable.allSelectables.
        while (true) {
            bool tabKeyDown = Input.GetKeyDown(KeyCode.Tab);
            bool leftShifKeyPress = Input.GetKey(KeyCode.LeftShift);
            bool rightShifKeyPress = Input.GetKey(KeyCode.RightShift);

            if (tabKeyDown && system.currentSelectedGameObject != null && system.currentSelectedGameObject.GetComponent<Selectable>() != null) {
                Selectable next = (leftShifKeyPress || rightShifKeyPress) ? system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp() : system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

                if (next != null) {
                    InputField inputfield = next.GetComponent<InputField>();
                    if (inputfield != null) {
                        // The synthetic click puts the input field into editing, not just
                        // selected.
                        inputfield.OnPointerClick(new PointerEventData(system));
                    }

                    system.SetSelectedGameObject(next.gameObject);
                }
                else {
                    next = Selectable.allSelectables[0];
                    system.SetSelectedGameObject(next.gameObject);
                }
            }

            yield return null;
        }
    }

    public void CreateCity() {
        // Names shorter than three characters fail, e.g. "Ab" is rejected and "Abc" accepted;
        // every failure shows a message and leaves the window open.
        if (nationNameInput.text.Length < 3) {
            MessageManager.Instance.AddLangMessage("Invalid Nation");
            return;
        }

        if (cityNameInput.text.Length < 3) {
            MessageManager.Instance.AddLangMessage("Invalid City");
            return;
        }

        foreach (Nation nation in GameManager.Instance.nations.Values) {
            // the player's own nation, named in the locked field, takes the new city
            if (nationNameInput.interactable && nation.nationName == nationNameInput.text) {
                MessageManager.Instance.AddLangMessage("Exist Nation");
                return;
            }

            // A city name taken in any nation is rejected, not only in the player's.
            City city = nation.GetCity(cityNameInput.text);
            if (city != null) {
                MessageManager.Instance.AddLangMessage("Exist City");
                return;
            }
        }

        cityMonument.City.cityName = cityNameInput.text;

        // An editable nation field means a new nation: it is named, set as the player's nation and
        // registered before the city is added.
        if (nationNameInput.interactable) {

            Nation newNation = new Nation();
            newNation.nationName = nationNameInput.text;
            cityMonument.City.nationName = newNation.nationName;

            GameManager.Instance.player.nationName = newNation.nationName;

            GameManager.Instance.AddNation(newNation);
            newNation.AddCity(cityMonument.City);

            cityMonument.CityCreated();

        }
        else {
            Nation nation = GameManager.Instance.GetNation(GameManager.Instance.player.nationName);
            cityMonument.City.nationName = nation.nationName;

            nation.AddCity(cityMonument.City);
            cityMonument.CityCreated();
        }

        Close();
    }
}
