/*
 * Forwards press, drag and scroll input from this button to a scroll view, found among the parents
 * when none is assigned. Presses also go to that view's page-snapping component.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIButtonDragPage : MonoBehaviour
{
    public UIScrollView draggablePanel;

	private UISnapPageContents snapPage;

    void Start()
    {
        if (draggablePanel == null)
        {
            draggablePanel = NGUITools.FindInParents<UIScrollView>(gameObject);
        }

        if (draggablePanel != null)
        {
            snapPage = draggablePanel.GetComponent<UISnapPageContents>();
        }
    }

    public void OnPress(bool pressed)
    {
        if (enabled && gameObject.activeInHierarchy && draggablePanel != null)
		{
			draggablePanel.Press(pressed);
            // Presses rely on a UISnapPageContents on the same object as the scroll view, looked
            // up once in Start.
            snapPage.Press(pressed);
		}
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && gameObject.activeInHierarchy && draggablePanel != null)
		{
			draggablePanel.Drag();
		}
    }

    void OnScroll(float delta)
    {
        if (enabled && gameObject.activeInHierarchy && draggablePanel != null)
		{
			draggablePanel.Scroll(delta);
		}
    }
}
