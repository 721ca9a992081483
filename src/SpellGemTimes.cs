/*
 * Records the steps of a node-connecting drawing on an internal clock and plays them back through
 * events. While recording, Update advances the clock by frame time, and each Record call stamps a
 * SpellGemTimesEvent with the current clock and appends it. Play and StartManualPlayback switch to
 * playback. In Playing, Update moves the clock at playbackTimeMult speed and fires handlers for
 * each event passed, while SetTime and AddTime scrub to any point: they fire forward handlers when
 * moving ahead, and undo handlers, newest first, when moving back. With startTimeAtFirstEvent, the
 * clock's lower bound is the first event's time instead of zero.
 */
using System.Collections.Generic;
using UnityEngine;

public struct SpellGemTimesEvent {
	public float time;
	public SpellGemTimesEventType type;
	public int nodeIndex;
	public int lastNodeIndex;
	public MagicColor magicColor;

	public SpellGemTimesEvent(float t, SpellGemTimesEventType ty, int n, int l, MagicColor m) {
		time = t;
		type = ty;
		nodeIndex = n;
		lastNodeIndex = l;
		magicColor = m;
	}

	public SpellGemTimesEvent(float t, SpellGemTimesEventType ty, int n, MagicColor m) {
		time = t;
		type = ty;
		nodeIndex = n;
		lastNodeIndex = -1;
		magicColor = m;
	}

	/// <summary>
	/// End events carry no node, so both indices are -1 and the colour is fixed at Red.
	/// </summary>
	public SpellGemTimesEvent(float t, SpellGemTimesEventType ty) {
		time = t;
		type = ty;
		nodeIndex = -1;
		lastNodeIndex = -1;
		magicColor = MagicColor.Red;
	}
}


public class SpellGemTimes {

	public delegate void TouchedFirstNode(SpellGemTimesEvent ev);
	public delegate void ConnectedSegment(SpellGemTimesEvent ev);
	public delegate void EndedIncorrectDrawing(SpellGemTimesEvent ev);
	public delegate void EndedCorrectDrawing(SpellGemTimesEvent ev);

	public event TouchedFirstNode OnTouchedFirstNode;
	public event ConnectedSegment OnConnectedSegment;
	public event EndedIncorrectDrawing OnEndedIncorrectDrawing;
	public event EndedCorrectDrawing OnEndedCorrectDrawing;

	public delegate void UndoTouchedFirstNode(SpellGemTimesEvent ev);
	public delegate void UndoConnectedSegment(SpellGemTimesEvent ev);
	public delegate void UndoEndedIncorrectDrawing(SpellGemTimesEvent ev);
	public delegate void UndoEndedCorrectDrawing(SpellGemTimesEvent ev);

	public event TouchedFirstNode OnUndoTouchedFirstNode;
	public event ConnectedSegment OnUndoConnectedSegment;
	public event EndedIncorrectDrawing OnUndoEndedIncorrectDrawing;
	public event EndedCorrectDrawing OnUndoEndedCorrectDrawing;

	/// <summary>
	/// Scales frame time while Playing; 2 replays twice as fast.
	/// </summary>
	private float playbackTimeMult = 1;

	private List<SpellGemTimesEvent> _events;
	private float _time;
	private SpellGemTimesState _state;
	private bool _startTimeAtFirstEvent;

	public SpellGemTimes() {
		_events = new List<SpellGemTimesEvent>();
		_time = 0;
		_state = SpellGemTimesState.Recording;
	}

	public float PlaybackTimeMult {
		set { playbackTimeMult = value; }
	}

	public bool HasEvents() {
		return _events.Count > 0;
	}

	public void ClearEvents() {
		_events.Clear();
	}

	public bool startTimeAtFirstEvent {
		set { _startTimeAtFirstEvent = value; }
		get { return _startTimeAtFirstEvent; }
	}

	/// <summary>
	/// Only Recording and Playing move the clock here; in ManuallyPlaying it changes only through
	/// SetTime and AddTime.
	/// </summary>
	public void Update() {

		if (_state == SpellGemTimesState.Recording) {
			_time += Time.deltaTime;
		} else if (_state == SpellGemTimesState.Playing) {
			// Example: clock 1.0, deltaTime 0.02 and multiplier 2 give target 1.04, and events
			// stamped in (1.0, 1.04] fire.
			float target = _time + Time.deltaTime*playbackTimeMult;
			ReplayEventsBetween(_time, target);
			_time = target;
		}
	}

	private void ReplayEvent(SpellGemTimesEvent ev) {
		switch(ev.type) {
			case SpellGemTimesEventType.TouchFirstNode:
				if(OnTouchedFirstNode != null) {
					OnTouchedFirstNode(ev);
				}
				break;
			case SpellGemTimesEventType.ConnectSegment:
				if(OnConnectedSegment != null) {
					OnConnectedSegment(ev);
				}
				break;
			case SpellGemTimesEventType.EndDrawingIncorrect:
				if(OnEndedIncorrectDrawing != null) {
					OnEndedIncorrectDrawing(ev);
				}
				break;
			case SpellGemTimesEventType.EndDrawingCorrect:
				if(OnEndedCorrectDrawing != null) {
					OnEndedCorrectDrawing(ev);
				}
				break;
		}
	}

	/// <summary>
	/// The interval excludes begin and includes end, so consecutive frames sharing an endpoint fire
	/// each event once, in list order.
	/// </summary>
	private void ReplayEventsBetween(float begin, float end) {
		int i = 0;
		foreach(var ev in _events) {
			var _ev = ev; 
			if(_ev.time > begin && _ev.time <= end) {
				ReplayEvent(_ev);
			}
			i++;
		}
	}

	private void UndoEventsBetween(float begin, float end) {

		// Walks from the newest event backward so undo handlers run in reverse of recording order.
		for(int i = _events.Count-1; i >= 0; i--) {
			var ev = _events[i];
			if(ev.time > begin && ev.time <= end) {
					switch(ev.type) {
						case SpellGemTimesEventType.TouchFirstNode:
							if(OnUndoTouchedFirstNode != null) {
								OnUndoTouchedFirstNode(ev);
							}
							break;
						case SpellGemTimesEventType.ConnectSegment:
							if(OnUndoConnectedSegment != null) {
								OnUndoConnectedSegment(ev);
							}
							break;
						case SpellGemTimesEventType.EndDrawingIncorrect:
							if(OnUndoEndedIncorrectDrawing != null) {
								OnUndoEndedIncorrectDrawing(ev);
							}
							// After undoing an incorrect end, the strokes of that failed try are
							// replayed: b moves back to the nearest TouchFirstNode (or index 0)
							// and events b..i-1 fire again. For [Touch, Connect, Connect,
							// EndIncorrect] with i=3, b stops at 0 and the three earlier events
							// replay.
							int b = Mathf.Max(0, i-1);
							while(b > 0 && _events[b].type != SpellGemTimesEventType.TouchFirstNode) {
								b--;
							}
							for(int j = b; j < i; j++) {
								ReplayEvent(_events[j]);
							}
							break;
						case SpellGemTimesEventType.EndDrawingCorrect:
							if(OnUndoEndedCorrectDrawing != null) {
								OnUndoEndedCorrectDrawing(ev);
							}
							break;
					}
			}
		}
	}

	public void RecordTouchFirstNode(int index, MagicColor m) {
		_events.Add(new SpellGemTimesEvent(_time, SpellGemTimesEventType.TouchFirstNode, index, m));
	}

	public void RecordConnectSegment(int index, MagicColor m) {
		// The start node is the previous event's nodeIndex, so the list must not be empty; after
		// an end event it is -1.
		int lastIndex = _events[_events.Count-1].nodeIndex;
		_events.Add(new SpellGemTimesEvent(_time, SpellGemTimesEventType.ConnectSegment, index, lastIndex, m));
	}

	public void RecordConnectSegment(int lastIndex, int index, MagicColor m) {
		_events.Add(new SpellGemTimesEvent(_time, SpellGemTimesEventType.ConnectSegment, index, lastIndex, m));
	}

	public void RecordEndIncorrectDrawing() {
		_events.Add(new SpellGemTimesEvent(_time, SpellGemTimesEventType.EndDrawingIncorrect));
	}

	public void RecordEndCorrectDrawing() {
		_events.Add(new SpellGemTimesEvent(_time, SpellGemTimesEventType.EndDrawingCorrect));
	}

	/// <summary>
	/// With startTimeAtFirstEvent the first event is fired directly, since replay intervals exclude
	/// their start time; the list must hold at least one event.
	/// </summary>
	public void StartManualPlayback() {
		if (_startTimeAtFirstEvent) {
			_time = _events[0].time;
			ReplayEvent(_events[0]);
		} else {
			_time = 0;
		}
		_state = SpellGemTimesState.ManuallyPlaying;
	}

	public void Play() {
		// SetTime(0) first undoes everything from the current clock back to the lower bound before
		// automatic playback begins.
		SetTime(0);
		_state = SpellGemTimesState.Playing;
	}
	
	public void AddTime(float t) {
		// The new clock is _time minus t, clamped below to the lower bound; no upper clamp
		// applies.
		float newT = _time - t;
		if (_startTimeAtFirstEvent) {
			if (newT < _events[0].time)
				newT = _events[0].time;
		} else {
			if(newT < 0)
				newT = 0;
		}

		if(newT < _time) {
			UndoEventsBetween(newT, _time);
		} else {
			ReplayEventsBetween(_time, newT);
		}
		_time = newT;
	}


	public void SetTime(float t) {
		float newT = t;
		if (_startTimeAtFirstEvent) {
			if (newT < _events[0].time)
				newT = _events[0].time;
		} else {
			if(newT < 0)
				newT = 0;
		}

		// Moving back undoes events in (newT, _time]; moving forward replays (_time, newT], which
		// is empty when the two are equal.
		if(newT < _time) {
			UndoEventsBetween(newT, _time);
		} else {
			ReplayEventsBetween(_time, newT);
		}
		_time = newT;
	}

	public float TotalTime() {
		if (_events.Count == 0)
			return 0;
		if (_startTimeAtFirstEvent)
			return _events[_events.Count-1].time - _events[0].time;
		else
			return _events[_events.Count-1].time;
	}

	/// <summary>
	/// 0 at the lower bound and 1 at the last event; an empty list throws, and equal first and last
	/// times give a non-finite result.
	/// </summary>
	public float Progress {
		get { 
			if (_startTimeAtFirstEvent) {
				return (_time-_events[0].time) / (_events[_events.Count-1].time-_events[0].time);
			} else {
				return _time / _events[_events.Count-1].time;
			}
		}
	}

	public float TimeSinceCompleted() {
		// Negative before the last event is reached; the list must not be empty.
		return _time - _events[_events.Count-1].time;
	}

	/// <summary>
	/// Writes a fixed six-node path at evenly spaced times: with duration 3 the nodes 5,0,3,7,1,5
	/// are stamped at 0.5, 1.0 ... 3.0, each Connect taking its start node from the event before,
	/// and the correct end shares the final time. The clock is left at duration.
	/// </summary>
	public void RecordStarEvents(float duration, MagicColor c) {
		int total = 6;
		int current = 1;
		_time = ((float)current/(float)total)*duration;
		RecordTouchFirstNode(5, c);
		current++;
		_time = ((float)current/(float)total)*duration;
		RecordConnectSegment(0, c);
		current++;
		_time = ((float)current/(float)total)*duration;
		RecordConnectSegment(3, c);
		current++;
		_time = ((float)current/(float)total)*duration;
		RecordConnectSegment(7, c);
		current++;
		_time = ((float)current/(float)total)*duration;
		RecordConnectSegment(1, c);
		current++;
		_time = ((float)current/(float)total)*duration;
		RecordConnectSegment(5, c);
		current++;

		RecordEndCorrectDrawing();
	}
}
