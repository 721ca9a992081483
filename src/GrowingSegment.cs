using UnityEngine;

/// <summary>
/// A segment sprite that grows from one circle node to another over a duration, then reports that
/// it is grown.
/// </summary>
public class GrowingSegment : SpriteBase {

	public delegate void GrownDelegate(GrowingSegment segment);

	SpellShapeSegment segment;
	Vector3 start, end;
	float duration, time;
	bool isGrown;
	GrownDelegate onGrown;

	public SpellShapeSegment Segment {
		get { return segment; }
	}

	public bool IsGrown {
		get { return isGrown; }
	}

	public void StartGrowth(SpellShapeSegment segment, Vector3 start, Vector3 end, float duration, GrownDelegate onGrown) {
		this.segment = segment;
		this.start = start;
		this.end = end;
		this.duration = duration;
		this.onGrown = onGrown;
		time = 0f;
		isGrown = false;
		SetEndPoints(start, start, 0f, 0f, true);
	}

	void Update() {
		if (isGrown || onGrown == null) {
			return;
		}
		time += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
		SetEndPoints(start, Vector3.Lerp(start, end, t), 0f, 0f, true);
		if (t >= 1f) {
			isGrown = true;
			onGrown(this);
		}
	}
}
