// Stand-in for UniRate (the app-store rating prompt): asks once, after usesUntilPrompt uses, and
// prints the prompt.
using UnityEngine;

public class UniRate : MonoBehaviour
{
	static UniRate instance;

	public int usesUntilPrompt = 3;

	public static UniRate Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("UniRate");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<UniRate>();
			}
			return instance;
		}
	}

	/// <summary>Counts a use; true once enough uses have passed and no prompt was shown yet.</summary>
	public bool ShouldPromptForRating()
	{
		int uses = PlayerPrefs.GetInt("UniRate.uses") + 1;
		PlayerPrefs.SetInt("UniRate.uses", uses);
		return uses >= usesUntilPrompt && PlayerPrefs.GetInt("UniRate.prompted") == 0;
	}

	public void PromptIfNetworkAvailable()
	{
		PlayerPrefs.SetInt("UniRate.prompted", 1);
		Debug.output("Rating prompt shown");
	}
}
