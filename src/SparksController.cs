/*
 * Spawns a pooled spark at this position every 0.25 seconds, starting at once. Each spark gets a
 * random horizontal velocity of up to 100 along x and z.
 */
using UnityEngine;

public class SparksController : MonoBehaviourBase
{
	public GameObject sparkPrefab;
	
	void Start () 
	{
		InvokeRepeating("CreateSpark", 0, 0.25f);
	}

	void CreateSpark()
	{
		GameObject obj = ObjectPoolController.Instantiate(sparkPrefab);
		obj.transform.position = this.transform.position;
		obj.GetComponent<Rigidbody>().velocity = 200f * new Vector3(Random.value -0.5f, 0, Random.value -0.5f);
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
