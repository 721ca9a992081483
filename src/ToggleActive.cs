/*
 * Sets its object's active state from startActive on Start and flips it on each Toggle call.
 */
using UnityEngine;

public class ToggleActive : MonoBehaviour 
{
	public bool startActive;

	void Start()
	{
		gameObject.SetActive( startActive );
	}

	public void Toggle()
	{
		gameObject.SetActive( ! gameObject.activeSelf );
	}
}
