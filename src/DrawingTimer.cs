/*
 * Times one attempt to draw a shape and reports it to a web server. The caller fills in the
 * descriptive properties, calls BeginDrawing when drawing starts, FailedAttempt for each failed
 * try and CompleteDrawing on success. CompleteDrawing counts the final try, builds a form of
 * elapsed time, attempt count, drawing settings, device details and shape data, then starts the
 * request and returns it.
 */
using UnityEngine;

public class DrawingTimer {
	private ShapesReader.Shape _shape;
	/// <summary>
	/// Time.time captured by BeginDrawing; elapsed time is measured from it, so without
	/// BeginDrawing it stays 0 and the report measures from game start.
	/// </summary>
	private float _beginTime;
	/// <summary>
	/// Counts failed tries plus the successful one: two FailedAttempt calls then CompleteDrawing
	/// report 3.
	/// </summary>
	private int _attempts;
	private string _startQuadrant;
	private bool _implicitTransform;
	private int _rotated;
	private bool _flippedVertically;
	private bool _flippedHorizontally;
	private string _category;
	private string _directionalSegments = string.Empty;
	private bool _hideWhileDrawing;
	/// <summary>
	/// -1 means no hidden segment, and the field is then left out of the form.
	/// </summary>
	private int _hiddenSegment = -1;

	public DrawingTimer() {
	}

	public ShapesReader.Shape shape {
		set {
			_shape = value;
		}
		get {
			return _shape;
		}
	}

	public string directionalSegments {
		set {
			_directionalSegments = value;
		}
		get {
			return _directionalSegments;
		}
	}

	public bool hideWhileDrawing {
		set {
			_hideWhileDrawing = value;
		}
		get {
			return _hideWhileDrawing;
		}
	}

	public int hiddenSegment {
		set {
			_hiddenSegment = value;
		}
		get {
			return _hiddenSegment;
		}
	}

	public string startQuadrant {
		set {
			_startQuadrant = value;
		}
		get {
			return _startQuadrant;
		}
	}

	public bool implicitTransform {
		set {
			_implicitTransform = value;
		}
		get {
			return _implicitTransform;
		}
	}
	
	public int rotated {
		set {
			_rotated = value;
		}
		get {
			return _rotated;
		}
	}

	public bool flippedVertically {
		set {
			_flippedVertically = value;
		}
		get {
			return _flippedVertically;
		}
	}

	public bool flippedHorizontally {
		set {
			_flippedHorizontally = value;
		}
		get {
			return _flippedHorizontally;
		}
	}

	public string category {
		set {
			_category = value;
		}
		get {
			return _category;
		}
	}

	public void BeginDrawing() {
		_beginTime = Time.time;
		_attempts = 0;
	}

	public void FailedAttempt() {
		_attempts++;
	}

	public WWW CompleteDrawing() {
		_attempts++;

		return RecordTimeData();
	}

	private WWW RecordTimeData() {
		// Time.time is scaled game time in seconds, so time spent with timeScale at 0 is not
		// counted.
		float time = Time.time - _beginTime;
		WWWForm form = new WWWForm();
		form.AddField("drawing[time]", time.ToString());
		form.AddField("drawing[attempts]", _attempts.ToString());
		form.AddField("drawing[start_quadrant]", _startQuadrant);
		form.AddField("drawing[implicit]", _implicitTransform.ToString());
		form.AddField("drawing[rotated]", _rotated.ToString());
		form.AddField("drawing[flipped_vertically]", _flippedVertically.ToString());
		form.AddField("drawing[flipped_horizontally]", _flippedHorizontally.ToString());
		form.AddField("drawing[category]", _category);
		form.AddField("drawing[hide_while_drawing]", _hideWhileDrawing.ToString());
		if (_directionalSegments.Length > 0)
			form.AddField("drawing[directional_segments]", _directionalSegments);
		if (_hiddenSegment != -1)
			form.AddField("drawing[hiddensegment]", _hiddenSegment);

		form.AddField("device[unique_id]", SystemInfo.deviceUniqueIdentifier);
		form.AddField("device[name]", SystemInfo.deviceName);
		form.AddField("device[model]", SystemInfo.deviceModel);

		form.AddField("shape[name]", _shape.name);
		form.AddField("shape[vertices]", _shape.vertices);

		// Constructing WWW with a form issues a POST at once; the caller yields on or polls the
		// returned object to learn the outcome.
		WWW w = new WWW("https://drawing-reports.example/drawing", form);
		return w;
	}
}
