// Stand-in for UnbiasedTime (cheat-resistant device time): the machine's clock.
using System;
using UnityEngine;

public class UnbiasedTime : MonoBehaviour
{
	static UnbiasedTime instance;

	public static UnbiasedTime Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("UnbiasedTime");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<UnbiasedTime>();
			}
			return instance;
		}
	}

	public DateTime Now() { return DateTime.Now; }
}
