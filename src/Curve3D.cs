using UnityEngine;

/// <summary>
/// A smooth curve through control points (Catmull-Rom), walked with t from 0 at the first point to
/// 1 at the last, or back to the first when closed.
/// </summary>
public class Curve3D {

	Vector3[] points;
	bool closed;

	public Curve3D(Vector3[] points, bool closed) {
		this.points = (Vector3[])points.Clone();
		this.closed = closed;
	}

	public Curve3D(Curve3D other) : this(other.points, other.closed) {
	}

	/// <summary>
	/// Takes the source's points, each moved by the matrix.
	/// </summary>
	public void CopyAndTransform(Curve3D source, Matrix4x4 m) {
		if (points.Length != source.points.Length) {
			points = new Vector3[source.points.Length];
		}
		for (int i = 0; i < points.Length; i++) {
			points[i] = m.MultiplyPoint3x4(source.points[i]);
		}
		closed = source.closed;
	}

	Vector3 Point(int i) {
		int n = points.Length;
		if (closed) {
			return points[((i % n) + n) % n];
		}
		return points[Mathf.Clamp(i, 0, n - 1)];
	}

	public Vector3 pointAt(float t) {
		int segments = closed ? points.Length : points.Length - 1;
		if (segments < 1) {
			return points.Length > 0 ? points[0] : Vector3.zero;
		}
		float s = Mathf.Clamp01(t) * segments;
		int i = Mathf.Min((int)s, segments - 1);
		float u = s - i;
		Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
		return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
	}
}
