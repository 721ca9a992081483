/*
 * Pulsing highlight circle built on HOTween. CreateAndShow spawns the prefab under a parent when
 * needed and starts an endless scale pulse; if highlightDuration is positive, the object is
 * destroyed after that time. CreateOneShot spawns a circle that grows from zero scale while its
 * colour fades out, ignoring time scale, and then destroys itself. highlightTweener holds one
 * scale tween at a time.
 */
using UnityEngine;

using Holoville.HOTween;

public class UIHighlightCircle : MonoBehaviourBase {
	private Tweener highlightTweener;

	public float highlightScale = 1.2f;
	public float highlightLoopDuration = 0.3f;
	public float highlightDuration = 5.0f;
	public float highlightOneShotDuration = 1.0f;

	public void Start() {
	}
	
	void StartHighlight() {
		// The old pulse is killed and forgotten, so a new one starts below.
		if(highlightTweener!=null) {
			highlightTweener.Kill();
			highlightTweener = null;
		}
		
		if(highlightTweener ==null) {
			// The pulse target is relative to the current scale, e.g. a scale of 1 with
			// highlightScale 1.2 swings between 1 and 1.2 every highlightLoopDuration seconds.
			var scaleTarget = transform.localScale * highlightScale;
			highlightTweener = HOTween.To(transform, highlightLoopDuration, new TweenParms()
				.Prop("localScale", scaleTarget, false)
				.Loops(-1, LoopType.Yoyo)
				.Ease(EaseType.EaseInOutQuad));
			
			if(highlightDuration > 0.0f) {
				Invoke(OnDuration, highlightDuration);
			}
		}
	}
	
	void StartOneShot(Color color) {
		if(highlightTweener!=null)
			highlightTweener.Kill();
		
		
		var scaleTarget = Vector3.zero;
		highlightTweener = HOTween.From(transform, highlightOneShotDuration, new TweenParms()
			.Prop("localScale", scaleTarget, false)
			.Ease(EaseType.Linear)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate));
		
		UISprite sprite = gameObject.GetComponent<UISprite>();
		sprite.color = color;
		HOTween.To(sprite, highlightOneShotDuration, new TweenParms()
			.Prop("color", new Color(color.r, color.g, color.b, 0.0f))
			.Ease(EaseType.EaseOutQuad)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate));
		
		if(highlightOneShotDuration > 0.0f) {
			Invoke(OnDuration, highlightOneShotDuration);
		}
	}
	
	public void OnDuration() {
		highlightTweener.Kill();
		GameManager.Destroy(gameObject);
	}
	
	public static UIHighlightCircle CreateAndShow(UIHighlightCircle highlightCircle, GameObject goPrefab, GameObject parentGo, bool show, Color color) {
		if(show && highlightCircle==null) {
			GameObject newChild = MyNGUITools.AddChildNoScale(parentGo, goPrefab);
			highlightCircle = newChild.GetComponent<UIHighlightCircle>();
			UISprite sprite = newChild.GetComponent<UISprite>();
			sprite.color = color;
		}
		
		if(highlightCircle!=null) {
			// An existing circle is reused and show false deactivates it, while no circle with
			// show false creates nothing and returns null.
			highlightCircle.gameObject.SetActive(show);
			highlightCircle.StartHighlight();
		}
		
		return highlightCircle;
	}
	
	public static UIHighlightCircle CreateOneShot(GameObject goPrefab, GameObject parentGo, Color color) {
		GameObject newChild = MyNGUITools.AddChildNoScale(parentGo, goPrefab);
		UIHighlightCircle highlightCircle = newChild.GetComponent<UIHighlightCircle>();
		if(highlightCircle!=null) {
			highlightCircle.gameObject.SetActive(true);
			highlightCircle.StartOneShot(color);
		}
		
		return highlightCircle;
	}
}
