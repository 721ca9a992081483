/*
 * Routes the Escape key to registered on-screen back buttons. Registered colliders are kept in a
 * list in the order they were added. On Escape, the first registered collider that is the first UI
 * hit under its own position and has a UIEventTrigger receives OnClick. If none qualifies, the
 * OnBackButtonPressed event fires instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BackButtonManager : Singleton<BackButtonManager>
{
    List<Collider> colliders = new List<Collider>();
    public event Action OnBackButtonPressed;

    void Start()
    {
        UICamera.onKey += OnKey;
    }

    void OnDisable()
    {
        UICamera.onKey -= OnKey;
    }

    void OnKey(GameObject currentTouchGo, KeyCode keyCode)
    {
        if (keyCode == KeyCode.Escape)
        {
            Debug.Log("Searching for back button");
            // Colliders are tried in the order they were registered, and the search stops at the
            // first one clicked.
            foreach (Collider collider in colliders)
            {
                // Destroyed colliders compare equal to null in Unity, so they are skipped here.
                if (collider == null)
                    continue;
                Debug.Log("Searching " + collider.gameObject.name);

                Transform colliderT = collider.transform;
                // The ray starts 1000 units toward negative z from the collider and points along
                // +z, limited to 5000 units and the UI layer mask. It only counts when the first
                // hit is this collider, so a button covered by another UI collider is passed over.
                Ray ray = new Ray(colliderT.position + new Vector3(0.0f, 0.0f, -1000.0f),
                    new Vector3(0.0f, 0.0f, 1.0f));
                RaycastHit rayHit;
                // Send OnClick via keyboard to any object in stack that has a collider
                if (Physics.Raycast(ray, out rayHit, 5000.0f, SingletonPersistent<Constants>.Instance.UILayerMask)
                    && rayHit.collider == collider)
                {
                    UIEventTrigger eventTrigger = collider.GetComponent<UIEventTrigger>();
                    if (eventTrigger != null)
                    {
                        Debug.Log("Found back button on " + collider.gameObject.name);
                        eventTrigger.SendMessage("OnClick");
                        return;
                    }
                }
            }

            // Reached only when no registered collider was both uncovered under its ray and
            // carried a UIEventTrigger.
            if (OnBackButtonPressed != null)
            {
                Debug.Log ("Falling through to default back button");
                OnBackButtonPressed ();
            }
        }
    }

    public void AddBackButton(GameObject go)
    {
        Collider colliderGo = go.GetComponent<Collider>();
        if (colliderGo == null)
        {
            Debug.LogError("No collider found for AddBackButton on " + go.name);
        }
        // Registering the same object twice leaves a single entry. RemoveBackButton drops it by
        // looking up the same Collider component.
        if (!colliders.Contains(colliderGo))
        {
            colliders.Add(colliderGo);
        }
    }

    public void RemoveBackButton(GameObject go)
    {
        Collider colliderGo = go.GetComponent<Collider>();
        colliders.Remove(colliderGo);
    }
}
