/*
 * Exercises a SmoothMoves bone animation. Start plays the standing animation, optionally swaps its
 * material, gives it its own copy of the mesh, tints the Head bone and swaps a texture. Each tap
 * then steps through a three-state animation cycle.
 */
using UnityEngine;
using SmoothMoves;

public class SkullzTest : MonoBehaviourBase {
	public BoneAnimation charAnim;
	public Material origMat;
	public Material newMat;

	public Color headColor;

	private int counter = 0;

	public bool doDuplicateMesh = false;
	public bool doSwapTexture = false;

	// Use this for initialization
	void Start () {
		charAnim.Play("Stand");
		if (newMat != null) {
			charAnim.SwapMaterial(origMat, newMat);
		}
		if (doDuplicateMesh) {
			Mesh origMesh = charAnim.GetComponent<SkinnedMeshRenderer>().sharedMesh;
			// Object.Instantiate copies the mesh, so later mesh changes go to this copy rather
			// than the shared asset.
			Mesh dupMesh = GameObject.Instantiate(origMesh);
			charAnim.GetComponent<SkinnedMeshRenderer>().sharedMesh = dupMesh;
			charAnim.mMesh = dupMesh;
		}

		charAnim.SetBoneColor("Head", headColor, 1.0f);

		if (doSwapTexture) {
			charAnim.SwapTexture("SkullzTest", "wand", "SkullzTest", "head");
			charAnim.HideBone("RArmSkull", false);
		}
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_Tap;
	}
	
	void UnsubscribeEvent()
	{
		EasyTouch.On_TouchStart -= On_Tap;
	}
	
	void OnDisable()
	{ 
		UnsubscribeEvent();
	}
	
	void OnDestroy()
	{ 
		UnsubscribeEvent();
	}
	
	void On_Tap(Gesture gesture)
	{
		// Taps cycle 0 → BeginCast with CastLoop queued, 1 → Defeat, 2 → Stand; setting -1 before
		// the increment wraps the counter back to 0.
		if (counter == 0) {
			charAnim.Play("BeginCast");
			charAnim.PlayQueued("CastLoop");
		}
		else if (counter == 1) {
			charAnim.Play("Defeat");
		}
		else {
			charAnim.Play("Stand");
			counter = -1;
		}
		counter += 1;
	}
}
