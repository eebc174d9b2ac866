/*
 * Opens the project's crowdfunding, Facebook and Twitter pages in the system browser, as actions
 * for UI buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class Marketing : MonoBehaviour
{
	public void OpenCrowFunding()
	{
		Application.OpenURL("http://crowdfunding.example/");
	}
	
	public void OpenFacebook()
	{
		Application.OpenURL("https://www.facebook.com/examplestudio/");
	}

	public void OpenTwitter()
	{
		Application.OpenURL("https://twitter.com/ExampleStudio");
	}
}
