using UnityEngine;

/// <summary>
/// Glow sprite laid over a drawn segment: it fades in and out, can briefly widen, and after a fade
/// out either hides or, with destroyOnFade, goes back to the pool.
/// </summary>
public class SegmentGlow : SpriteBase {

	public bool destroyOnFade;

	float fadeFrom, fadeTo, fadeDuration, fadeTime;
	bool fading;

	float boostMultiplier = 1f;
	float boostDuration, boostTimer;
	float baseWidth = -1f;

	void OnEnable() {
		fading = false;
		boostTimer = 0f;
	}

	public void DoFadeIn(float duration) {
		gameObject.SetActive(true);
		StartFade(0f, 1f, duration);
	}

	public void DoFadeOut(float duration) {
		StartFade(Sprite.color.a, 0f, duration);
	}

	void StartFade(float from, float to, float duration) {
		fadeFrom = from;
		fadeTo = to;
		fadeDuration = duration;
		fadeTime = 0f;
		fading = true;
		SetAlpha(duration > 0f ? from : to);
		if (duration <= 0f) {
			FadeDone();
		}
	}

	/// <summary>
	/// Widens the glow by the multiplier, easing back to its width over the duration.
	/// </summary>
	public void BoostWidth(float multiplier, float duration) {
		if (baseWidth < 0f || boostTimer <= 0f) {
			baseWidth = Sprite.scale.x;
		}
		boostMultiplier = multiplier;
		boostDuration = duration;
		boostTimer = duration;
	}

	void SetAlpha(float a) {
		Color c = Sprite.color;
		c.a = a;
		Sprite.color = c;
	}

	void FadeDone() {
		fading = false;
		if (fadeTo > 0f) {
			return;
		}
		if (destroyOnFade) {
			GameManager.Destroy(gameObject);
		}
		else {
			gameObject.SetActive(false);
		}
	}

	void Update() {
		if (fading) {
			fadeTime += Time.deltaTime;
			SetAlpha(Mathf.Lerp(fadeFrom, fadeTo, fadeTime / fadeDuration));
			if (fadeTime >= fadeDuration) {
				FadeDone();
			}
		}
		if (boostTimer > 0f) {
			boostTimer -= Time.deltaTime;
			float weight = Mathf.Clamp01(boostTimer / boostDuration);
			Vector3 s = Sprite.scale;
			s.x = baseWidth * Mathf.Lerp(1f, boostMultiplier, weight);
			Sprite.scale = s;
		}
	}
}
