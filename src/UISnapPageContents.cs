/*
 * Makes an NGUI scroll view move one whole page at a time. Press, drag and scroll on this object
 * are forwarded to the panel, and on release the panel springs to a page chosen by the drag
 * direction. Every page change goes through UpdatePage, which clamps the index to the grid's
 * children, moves the panel, and refreshes the page toggles and the next and previous buttons.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISnapPageContents : MonoBehaviour {
	public UIScrollView draggablePanel;
	public UIGrid pageGrid;
	public Transform radioButtonRoot;
	public GameObject pageNextButton;
	public GameObject pagePreviousButton;
	public string functionName;
	
	public float pageSnapThreshold = 20; // pixels to drag in order to advance a page
	
	private int page = 0;
	private Vector3 pressPosition;
	
	/// <summary>
	/// Setting Page jumps there without the spring animation, and UpdatePage may clamp the stored
	/// value.
	/// </summary>
	public int Page { 
		get 
		{ return page; } 
		set 
		{ 
			page = value;
			UpdatePage(false);
		} 
	}

	void Start () {
		if (draggablePanel == null) {
			draggablePanel = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
		if (pageGrid == null) {
			// Without an assigned grid, the first UIGrid under the scroll view is used, so the
			// scroll view has to be found first.
			pageGrid = draggablePanel.GetComponentInChildren<UIGrid>();
		}
	}

	void OnPress (bool pressed) {
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) {
			draggablePanel.Press(pressed);
			Press(pressed);
		}
	}

	public void Press(bool pressed) {
		if (pressed) {
			// The panel's position at press time is the reference for how far the release has
			// moved it.
			pressPosition = draggablePanel.transform.localPosition;
		}
		else {
			// determine pointer move direction
			Vector3 delta = draggablePanel.transform.localPosition - pressPosition;
			// advance/retreat page
			if (delta.x < -pageSnapThreshold) {
				// If the content has moved left past the threshold, the next page shows: with a
				// threshold of 20, a move of -35 advances one page, and any move within 20 either
				// way snaps back to the current page.
				page ++;
			}
			else if (delta.x > pageSnapThreshold) {
				page --;
			}
			
			UpdatePage(true);
		}
	}
	
	public void PageNext() {
		page ++;
		UpdatePage(true);
	}

	public void PagePrevious() {
		page --;
		UpdatePage(true);
	}
	
	private void UpdatePage(bool useSpring) {
		int numPages = pageGrid.transform.childCount;
		
		// There is one page per grid child, so the index stays between 0 and the last child.
		page = Mathf.Clamp(page, 0, numPages-1);
		
		Vector3 pagePosition = draggablePanel.transform.localPosition;
		// The offset is page times cellWidth, negated below; page 2 with a cellWidth of 400 puts
		// the panel at x -800.
		pagePosition.x = page * pageGrid.cellWidth;

		if (useSpring) {
			SpringPanel.Begin(draggablePanel.gameObject, -pagePosition,13);
		}
		else {
			draggablePanel.transform.localPosition = -pagePosition;
		}
		
		UpdateCheckbox ();
		UpdateButtons ();
	}
	
	// check the radio button for this page
	private void UpdateCheckbox() {
		if (radioButtonRoot != null) {
			for (int i=0; i < radioButtonRoot.childCount; i++) {
				UIToggle toggle = radioButtonRoot.GetChild(i).GetComponent<UIToggle> ();
				if (toggle != null) {
					// Toggles are matched to pages by child index, so their order under
					// radioButtonRoot must follow the grid's order.
					toggle.value = (i == page);
				}
			}
		}
	}

	private void UpdateButtons() {
		if (pagePreviousButton != null) {
			pagePreviousButton.SetActive(page > 0);
		}
		if (pageNextButton != null){
			// The last page is counted from the grid, as in UpdatePage.
			pageNextButton.SetActive(page < (pageGrid.transform.childCount-1));
		}
	}
	
	void OnDrag(Vector2 delta) {
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) {
			draggablePanel.Drag();
		}
	}
	
	void OnScroll(float delta) {
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) {
			draggablePanel.Scroll(delta);
		}
	}
}
