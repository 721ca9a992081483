using UnityEngine;

//UIAnchorToWorld will maintain a position on screen for a gameobject.

// Note: when debugging this in the unity editor, the UI movement will lag if you are scrolling the scene view and UIAnchorToWorld's ExecuteInEditMode is set


/// <summary>
/// UIAnchorToWorld componenet will attempt to keep this game object in the same screen position
/// as the target transform (3D object) is located. 
/// </summary>
[ExecuteInEditMode]
public class UIAnchorToWorld : MonoBehaviour {
    public Transform targetTransform;   // The 3D object to stay within sight of
    public float zOffset;
    Camera gameCamera;									// the camera used in the game, what the player sees, not a ui camera unless that is what the player sees
    Camera uiCamera;                                    // the camera of the first UICamera


    /// <summary>
    /// Runs once, so both cameras are cached here and never looked up again; a camera created later
    /// is not picked up.
    /// </summary>
    void Start()
    {
        // Cache the camera used in the game, or the camera that renders what the player sees, not a UI camera
        gameCamera = Camera.main;

        // Find the UI camera
        UICamera uiCameraObj = UICamera.first;
        if (uiCameraObj != null)
        {
            uiCamera = uiCameraObj.GetComponent<Camera>();
        }

        // Reached when there is no UICamera or it has no Camera component; Update then does
        // nothing for the life of this component.
        if (uiCamera == null)
        {
            Debug.LogError("Could not find camera associated with the uiCamera.");
        }
    }



    void Update()
    {
        // If we cant find the camera used to see the game, or a ui camera, or a target to track, dont do anything
        if ((this.gameCamera == null) || (this.uiCamera == null) || (this.targetTransform == null))
        {
            return;
        }

        // The target is projected into 0..1 viewport space by the game camera, then mapped to the
        // same screen spot in the UI camera's world space.
        var thisPos = gameCamera.WorldToViewportPoint(targetTransform.transform.position);
        var newPos = uiCamera.ViewportToWorldPoint(thisPos);

        // ViewportToWorldPoint returns a world space position, which is applied with our own z offset
        transform.position = new Vector3(newPos.x, newPos.y, zOffset);
    }

}
