/*
 * Drives a sibling EmittingEffect from EasyTouch gestures: a tap emits a half-second burst, and a
 * drag emits from its start until it ends. Start fetches the effect and switches emission off, and
 * every handler then works through that shared reference.
 */
using UnityEngine;

public class EmitOnTouch : MonoBehaviourBase {

    EmittingEffect effect;

    void OnEnable () {
        // Handlers follow the component's enabled state. OnDestroy repeats the removals, and
        // removing a handler that is no longer attached has no effect.
        EasyTouch.On_DragStart += new EasyTouch.DragStartHandler(OnDragStart); 
        EasyTouch.On_DragEnd +=  new EasyTouch.DragEndHandler(OnDragEnd); 
        EasyTouch.On_SimpleTap +=  new EasyTouch.SimpleTapHandler(OnTap); 
    }
    
    void OnDisable () {
        EasyTouch.On_DragStart -= new EasyTouch.DragStartHandler(OnDragStart); 
        EasyTouch.On_DragEnd -=  new EasyTouch.DragEndHandler(OnDragEnd);
        EasyTouch.On_SimpleTap -=  new EasyTouch.SimpleTapHandler(OnTap); 
    }
    
    void OnDestroy(){
        EasyTouch.On_DragStart -= new EasyTouch.DragStartHandler(OnDragStart); 
        EasyTouch.On_DragEnd -=  new EasyTouch.DragEndHandler(OnDragEnd);
        EasyTouch.On_SimpleTap -=  new EasyTouch.SimpleTapHandler(OnTap); 
    }

	void Start() {
        effect = GetComponent<EmittingEffect>();
		effect.StopEmitting();
	}

    void StartEmitting() {
		effect.StartEmitting();
	}

	void StopEmitting() {
		effect.StopEmitting();
	}

    void OnTap(Gesture gesture) {
        StartEmitting();
        // A tap gives a half-second burst; a drag starting inside that window cancels this pending
        // stop.
        Invoke("StopEmitting", 0.5f);
    }

    void OnDragStart(Gesture gesture) {
        // Cancels every pending Invoke on this component, including a tap's scheduled stop, so the
        // drag keeps emitting until it ends.
        CancelInvoke();
        StartEmitting();
    }
    
    void OnDragEnd(Gesture gesture) {
        StopEmitting();
    }
}
