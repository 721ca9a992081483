/*
 * Singleton screen dimmer that fades a black sprite in and out, optionally with a loading sprite,
 * and counts nested activation requests. Start runs once to parent it under the first child of the
 * UIRoot, and SetActive runs Start first if needed. When a fade finishes, a fade-out deactivates
 * the object, while a fade-in fires OnActivated once and then clears its subscribers.
 */
using UnityEngine;

public class UIDimmer : Singleton<UIDimmer> {
    public UISprite loadSprite;
    public UISprite blackSprite;
    public float dimmerOffsetZ = -2f;
    private bool started = false;
    private int activeStack = 0;
    private bool isActive = false;

    public event System.Action OnActivated;

    void Start()
    {
        if (!started)
        {
            UIRoot uiRoot = (UIRoot)GameObject.FindObjectOfType(typeof(UIRoot));
            if (uiRoot != null)
            {
                Transform baseTransform = uiRoot.transform.GetChild(0);
                transform.parent = baseTransform;
                transform.localPosition = new Vector3(0f, 0f, dimmerOffsetZ);
                transform.localScale = Vector3.one;
            }

            started = true;
        }
    }

    void FinishTransition()
    {
        if (!isActive)
        {
            gameObject.SetActive(false);
        }
        else if (OnActivated != null)
        {
            OnActivated();
            OnActivated = null;
        }
    }

    public void SetActive(bool active, bool showLoadSprite)
    {
        if (!started)
        {
            Start();
        }

        if (showLoadSprite)
        {
            loadSprite.gameObject.SetActive(true);
            var loadTween = loadSprite.GetComponent<UITweener>();
            loadTween.Play(active);
        }
        else
        {
            loadSprite.gameObject.SetActive(false);
        }

        // Activations nest, and the black fade plays only when the count goes from 0 to 1 (fade
        // in) or from 1 to 0 (fade out). For example, two activations and then one deactivation
        // leave the count at 1 and play nothing.
        activeStack += active ? 1 : -1;
        if (activeStack < 0)
        {
            Debug.LogError("Clearing UIDimmer when already cleared");
            activeStack = 0;
        }
        else if (activeStack <= 1 && (activeStack != 1 || active))
        {
            isActive = active;
            gameObject.SetActive(true);
            var tween = blackSprite.GetComponent<UITweener>();
            EventDelegate.Set(tween.onFinished, FinishTransition);
            tween.Play(active);
        }
    }
}
