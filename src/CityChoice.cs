/*
 * One entry in a city list showing name and population; its button is enabled only while
 * population is below the maximum, so 10 / 10 disables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityChoice : MonoBehaviour {

	public Text 		cityName;
	public Text			population;
	public Button		button;

	private City		city;
	private SelectCity	selectCity;
	

	public City City {
		get { return city; }
	}

	public void SetCity(City city, SelectCity selectCity)
	{
		this.city = city;
		this.selectCity = selectCity;
		cityName.text = city.cityName;
		population.text = city.Population + " / " + city.MaxPopulation;
		button.interactable = city.MaxPopulation - city.Population > 0;
	}

	public void Select()
	{
		// Relies on SetCity having stored the selector first.
		selectCity.OnSelectCity(city);
	}
}
