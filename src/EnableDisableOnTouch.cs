/*
 * Shows this object only while a drag is in progress. The handlers are attached in Awake and
 * removed only in OnDestroy, so they keep firing while the object is inactive and can switch it
 * back on.
 */
using UnityEngine;

public class EnableDisableOnTouch : MonoBehaviourBase {

	void Awake () {
		EasyTouch.On_DragStart += new EasyTouch.DragStartHandler(OnDragStart); 
		EasyTouch.On_DragEnd +=  new EasyTouch.DragEndHandler(OnDragEnd); 
	}

	void OnDestroy() {
		EasyTouch.On_DragStart -= new EasyTouch.DragStartHandler(OnDragStart); 
		EasyTouch.On_DragEnd -=  new EasyTouch.DragEndHandler(OnDragEnd); 
	}

	void OnDragStart(Gesture gesture) {
		gameObject.SetActive(true);
	}

	void OnDragEnd(Gesture gesture) {
		gameObject.SetActive(false);
	}
	
}
