/*
 * Eases the object toward the world point under the latest tap or drag, zDepth in front of the
 * main camera. The gesture handlers set the target and the smoothing factor t, and Update moves
 * toward the target every frame.
 */
using UnityEngine;

public class FollowTouch : MonoBehaviourBase {

	public float zDepth;
    public float tapSpeed = 0.2f; // bigger = more responsive
    public float dragSpeed = 0.4f; // bigger = more responsive

	Vector3 followPos;
    /// <summary>
    /// This is the fraction of the remaining distance covered per frame. It keeps this starting
    /// value until the first tap or drag start replaces it.
    /// </summary>
    float t = 0.6f;

	void OnEnable () {
		EasyTouch.On_Drag += new EasyTouch.DragHandler(OnDrag); 
		EasyTouch.On_DragStart += new EasyTouch.DragStartHandler(OnDragStart); 
        EasyTouch.On_SimpleTap +=  new EasyTouch.SimpleTapHandler(OnTap); 
    }
	
	void OnDisable () {
		EasyTouch.On_Drag -= new EasyTouch.DragHandler(OnDrag); 
		EasyTouch.On_DragStart -= new EasyTouch.DragStartHandler(OnDragStart); 
	    EasyTouch.On_SimpleTap -=  new EasyTouch.SimpleTapHandler(OnTap); 
    }
    
    void OnDestroy(){
		EasyTouch.On_Drag -= new EasyTouch.DragHandler(OnDrag); 
		EasyTouch.On_DragStart -= new EasyTouch.DragStartHandler(OnDragStart); 
	    EasyTouch.On_SimpleTap -=  new EasyTouch.SimpleTapHandler(OnTap); 
    }

    void OnTap(Gesture gesture) {
        followPos = Camera.main.ScreenToWorldPoint(new Vector3(gesture.position.x, gesture.position.y, zDepth));
        t = tapSpeed;
    }
    
	void OnDrag(Gesture gesture) {
		followPos = Camera.main.ScreenToWorldPoint(new Vector3(gesture.position.x, gesture.position.y, zDepth));
	}

	void OnDragStart(Gesture gesture) {
		t = dragSpeed;
		followPos = Camera.main.ScreenToWorldPoint(new Vector3(gesture.position.x, gesture.position.y, zDepth));
        // A drag start snaps the object straight to the touch; the drag updates after it are
        // eased.
        transform.position = followPos;
    }

	void Update() {
		// The blend runs once per frame, so speed depends on frame rate: with t at 0.2 and 10
		// units left, one frame leaves 8 and the next leaves 6.4.
		transform.position = (1 - t) * transform.position + t * followPos;
	}
}
