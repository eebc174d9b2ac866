/*
 * Rebuilds a list of city buttons for the player's nation and turns a button's pick into a Select
 * event. Refresh instantiates one prefab copy per city and hands each copy its city and this
 * component, so the copy can call OnSelectCity back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectCity : MonoBehaviour {

    public GameObject cityChoicePrefab; // Prefab with a CityChoice
    public Transform container; // Parent of the city choices

    public event EventHandler<CityEventArgs> Select;

    private List<CityChoice> choices = new List<CityChoice>();

    // Lists the cities of the player's nation
    public void Refresh() {
        for (int i = 0; i < choices.Count; i++) {
            Destroy(choices[i].gameObject);
        }
        choices.Clear();

        string nationName = GameManager.Instance.player.nationName;
        // An empty or null nation name skips the lookup. With no nation the old buttons are still
        // cleared.
        Nation nation = string.IsNullOrEmpty(nationName) ? null : GameManager.Instance.GetNation(nationName);
        if (nation == null) {
            return;
        }

        for (int i = 0; i < nation.cities.Count; i++) {
            GameObject obj = Instantiate(cityChoicePrefab);
            obj.transform.SetParent(container, false);
            CityChoice choice = obj.GetComponent<CityChoice>();
            choice.SetCity(nation.cities[i], this);
            choices.Add(choice);
        }
    }

    // Called from a CityChoice button
    public void OnSelectCity(City city) {
        if (Select != null) {
            Select(this, new CityEventArgs(city));
        }
    }
}
