/*
 * Serializable bundle of three prefab references, set together in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class RecordingPrefabs
{
    public GameObject indicator;
    public GameObject saved;
    public GameObject errored;
}
