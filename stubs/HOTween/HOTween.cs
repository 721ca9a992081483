// Stand-in for HOTween 1.x: tweens of named properties and fields found by reflection, stepped each
// frame by the HOTween component (in scaled time, or real time for TimeScaleIndependentUpdate), with
// the eases, loops, callbacks, sequences and overwrite manager that the game uses.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType { Linear, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseInCubic, EaseOutCubic, EaseInOutCubic, EaseInOutQuint, EaseOutExpo }

	public enum LoopType { Restart, Yoyo, Incremental }

	public enum UpdateType { Update, LateUpdate, FixedUpdate, TimeScaleIndependentUpdate }

	public interface IHOTweenComponent
	{
	}

	public class TweenEvent
	{
		public IHOTweenComponent tween { get; private set; }
		public object[] parms { get; private set; }

		internal TweenEvent(IHOTweenComponent tween, object[] parms) { this.tween = tween; this.parms = parms; }
	}

	public class HOTween : MonoBehaviour
	{
		internal static readonly List<ABSTweenComponent> tweens = new List<ABSTweenComponent>();
		static HOTween it;
		static bool overwrite;
		static bool permanent;

		static HOTween()
		{
			Engine.Resetting += () => { tweens.Clear(); overwrite = false; };
		}

		/// <summary>
		/// p_renameInstanceToCountTweens is ignored here; HOTween renames its object to show how
		/// many tweens are running.
		/// </summary>
		public static void Init(bool p_permanentInstance, bool p_renameInstanceToCountTweens, bool p_allowOverwriteManager)
		{
			permanent = p_permanentInstance;
			overwrite = p_allowOverwriteManager;
		}

		/// <summary>
		/// p_logWarnings is ignored here; HOTween logs a warning each time one tween overwrites
		/// another.
		/// </summary>
		public static void EnableOverwriteManager(bool p_logWarnings) { overwrite = true; }

		/// <summary>HOTween makes its own object on the first tween when the scene holds none.</summary>
		static void Ensure()
		{
			if (it != null) return;
			it = (HOTween)FindObjectOfType(typeof(HOTween));
			if (it != null) return;
			GameObject go = new GameObject("HOTween");
			if (permanent) DontDestroyOnLoad(go);
			it = go.AddComponent<HOTween>();
		}

		void Update()
		{
			foreach (ABSTweenComponent t in tweens.ToArray())
				t.Step(t.updateType == UpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
		}

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms) { return Add(new Tweener(p_target, p_duration, p_parms, false)); }
		public static Tweener To(object p_target, float p_duration, string p_propName, object p_endVal) { return To(p_target, p_duration, new TweenParms().Prop(p_propName, p_endVal)); }
		public static Tweener From(object p_target, float p_duration, TweenParms p_parms) { return Add(new Tweener(p_target, p_duration, p_parms, true)); }
		public static Tweener From(object p_target, float p_duration, string p_propName, object p_fromVal) { return From(p_target, p_duration, new TweenParms().Prop(p_propName, p_fromVal)); }

		static Tweener Add(Tweener t)
		{
			Ensure();
			if (overwrite)
				foreach (ABSTweenComponent other in tweens.ToArray())
				{
					Tweener o = other as Tweener;
					if (o != null && ReferenceEquals(o.target, t.target) && o.RemoveProps(t.PropNames) == 0) o.Kill();
				}
			tweens.Add(t);
			return t;
		}

		internal static void Remove(ABSTweenComponent t) { tweens.Remove(t); }

		/// <summary>Kills every tween; returns how many.</summary>
		public static int Kill()
		{
			int n = tweens.Count;
			foreach (ABSTweenComponent t in tweens.ToArray()) t.Kill();
			return n;
		}

		public static List<Tweener> GetTweenersByTarget(object p_target, bool p_includeNestedTweens)
		{
			List<Tweener> found = new List<Tweener>();
			foreach (ABSTweenComponent t in tweens)
			{
				Tweener tw = t as Tweener;
				if (tw != null && ReferenceEquals(tw.target, p_target)) found.Add(tw);
				Sequence s = t as Sequence;
				if (s != null && p_includeNestedTweens)
					foreach (Sequence.Item item in s.items)
						if (ReferenceEquals(item.tween.target, p_target)) found.Add(item.tween);
			}
			return found;
		}

		internal static float Ease(EaseType ease, float t)
		{
			switch (ease)
			{
				case EaseType.Linear: return t;
				case EaseType.EaseInQuad: return t * t;
				case EaseType.EaseOutQuad: return -t * (t - 2f);
				case EaseType.EaseInOutQuad: return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
				case EaseType.EaseInCubic: return t * t * t;
				case EaseType.EaseOutCubic: t -= 1f; return t * t * t + 1f;
				case EaseType.EaseInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
				case EaseType.EaseInOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f + 16f * (float)Math.Pow(t - 1f, 5);
				default: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
			}
		}
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal readonly List<bool> relative = new List<bool>();
		internal EaseType ease = EaseType.EaseOutExpo;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal UpdateType updateType = Holoville.HOTween.UpdateType.Update;
		internal bool autoKill = true;
		internal TweenDelegate.TweenCallback onComplete, onStepComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;

		public TweenParms Prop(string p_propName, object p_endValOrPlugin) { return Prop(p_propName, p_endValOrPlugin, false); }
		public TweenParms Prop(string p_propName, object p_endValOrPlugin, bool p_isRelative)
		{
			// A plugin object passed here is stored as a plain end value; in HOTween a plugin
			// decides how the property is tweened, such as along a path.
			props.Add(new KeyValuePair<string, object>(p_propName, p_endValOrPlugin));
			relative.Add(p_isRelative);
			return this;
		}
		public TweenParms Ease(EaseType p_easeType) { ease = p_easeType; return this; }
		public TweenParms Loops(int p_loops, LoopType p_loopType) { loops = p_loops; loopType = p_loopType; return this; }
		public TweenParms UpdateType(UpdateType p_updateType) { updateType = p_updateType; return this; }
		public TweenParms AutoKill(bool p_active) { autoKill = p_active; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function) { onComplete = p_function; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms) { onCompleteWParms = p_function; onCompleteParms = p_funcParms; return this; }
		public TweenParms OnStepComplete(TweenDelegate.TweenCallback p_function) { onStepComplete = p_function; return this; }
	}

	public class SequenceParms
	{
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal bool autoKill = true;
		internal TweenDelegate.TweenCallback onComplete;

		public SequenceParms Loops(int p_loops, LoopType p_loopType) { loops = p_loops; loopType = p_loopType; return this; }
		public SequenceParms AutoKill(bool p_active) { autoKill = p_active; return this; }
		public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function) { onComplete = p_function; return this; }
	}

	public class Tweener : ABSTweenComponent
	{
		class PropTween
		{
			public string name;
			public object value;
			public bool relative;
			public MemberInfo member;
			public object start, end;
		}

		internal readonly object target;
		readonly List<PropTween> props = new List<PropTween>();
		readonly EaseType ease;
		readonly bool isFrom;
		bool startedUp;

		internal Tweener(object target, float duration, TweenParms p, bool isFrom)
		{
			this.target = target;
			this.duration = duration;
			this.isFrom = isFrom;
			ease = p.ease;
			loops = p.loops;
			loopType = p.loopType;
			updateType = p.updateType;
			autoKill = p.autoKill;
			onComplete = p.onComplete;
			onStepComplete = p.onStepComplete;
			onCompleteWParms = p.onCompleteWParms;
			onCompleteParms = p.onCompleteParms;
			for (int i = 0; i < p.props.Count; i++)
			{
				PropTween pt = new PropTween { name = p.props[i].Key, value = p.props[i].Value, relative = p.relative[i] };
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				pt.member = (MemberInfo)target.GetType().GetProperty(pt.name, flags) ?? target.GetType().GetField(pt.name, flags);
				if (pt.member == null) Debug.LogWarning("HOTween: no property " + pt.name + " on " + target.GetType().Name);
				else props.Add(pt);
			}
			// A From tween jumps to the given value at once and plays back to the current one.
			if (isFrom) Startup();
		}

		internal IEnumerable<string> PropNames { get { foreach (PropTween p in props) yield return p.name; } }

		internal int RemoveProps(IEnumerable<string> names)
		{
			foreach (string n in names) props.RemoveAll(p => p.name == n);
			return props.Count;
		}

		object Get(MemberInfo m) { PropertyInfo p = m as PropertyInfo; return p != null ? p.GetValue(target) : ((FieldInfo)m).GetValue(target); }
		void Set(MemberInfo m, object v) { PropertyInfo p = m as PropertyInfo; if (p != null) p.SetValue(target, v); else ((FieldInfo)m).SetValue(target, v); }

		void Startup()
		{
			if (startedUp) return;
			startedUp = true;
			foreach (PropTween p in props)
			{
				object current = Get(p.member);
				object given = Convert(p.value, current);
				object other = p.relative ? Add(current, given, 1f) : given;
				p.start = isFrom ? other : current;
				p.end = isFrom ? current : other;
				if (isFrom) Set(p.member, p.start);
			}
		}

		static object Convert(object v, object like)
		{
			if (like is float && !(v is float)) return System.Convert.ToSingle(v);
			if (like is int && !(v is int)) return System.Convert.ToInt32(v);
			return v;
		}

		/// <summary>a + (b * k), for the value types the game tweens.</summary>
		static object Add(object a, object b, float k)
		{
			if (a is float) return (float)a + (float)b * k;
			if (a is int) return (int)a + (int)Math.Round((int)b * k);
			if (a is Vector3) return (Vector3)a + (Vector3)b * k;
			if (a is Vector2) return (Vector2)a + (Vector2)b * k;
			if (a is Color) return (Color)a + (Color)b * k;
			return b;
		}

		static object Sub(object a, object b)
		{
			if (a is float) return (float)a - (float)b;
			if (a is int) return (int)a - (int)b;
			if (a is Vector3) return (Vector3)a - (Vector3)b;
			if (a is Vector2) return (Vector2)a - (Vector2)b;
			if (a is Color) return (Color)a - (Color)b;
			return b;
		}

		internal override void ApplyAt(int loop, float localTime)
		{
			if (target is UnityEngine.Object && (UnityEngine.Object)target == null) { Kill(); return; }
			Startup();
			float f = duration > 0f ? Mathf.Clamp01(localTime / duration) : 1f;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) f = 1f - f;
			float e = HOTween.Ease(ease, f);
			foreach (PropTween p in props)
			{
				object change = Sub(p.end, p.start);
				if (p.start is Quaternion)
				{
					Set(p.member, Quaternion.Slerp((Quaternion)p.start, (Quaternion)p.end, e));
					continue;
				}
				// Types other than these and Quaternion jump to the end value only when the loop
				// finishes; HOTween interpolates more types, such as strings and Rects, through
				// its plugins.
				if (!(p.start is float || p.start is int || p.start is Vector3 || p.start is Vector2 || p.start is Color))
				{
					if (f >= 1f) Set(p.member, p.end);
					continue;
				}
				float k = loopType == LoopType.Incremental ? loop + e : e;
				Set(p.member, Add(p.start, change, k));
			}
		}

		internal override void Rewind() { ApplyAt(0, 0f); }
	}

	public class Sequence : ABSTweenComponent
	{
		internal class Item
		{
			public float start;
			public Tweener tween;
		}

		internal readonly List<Item> items = new List<Item>();

		/// <summary>A sequence waits for Play.</summary>
		public Sequence(SequenceParms p)
		{
			loops = p.loops;
			loopType = p.loopType;
			autoKill = p.autoKill;
			onComplete = p.onComplete;
			paused = true;
			HOTween.tweens.Add(this);
		}

		/// <summary>Plays the tween after the ones appended before it; returns the sequence's length.</summary>
		public float Append(IHOTweenComponent p_twMember)
		{
			Tweener tw = (Tweener)p_twMember;
			HOTween.Remove(tw);
			tw.autoKill = false;
			items.Add(new Item { start = duration, tween = tw });
			duration += tw.FullDuration;
			return duration;
		}

		internal override void ApplyAt(int loop, float localTime)
		{
			float t = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - localTime : localTime;
			foreach (Item item in items)
				if (t >= item.start || item.tween.elapsed > 0f) item.tween.GoTo(Mathf.Clamp(t - item.start, 0f, item.tween.FullDuration));
		}

		internal override void Rewind()
		{
			for (int i = items.Count - 1; i >= 0; i--) items[i].tween.Restart();
		}
	}
}

namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}

	public abstract class ABSTweenComponent : IHOTweenComponent
	{
		internal float duration;
		internal float elapsed;
		internal int loops = 1;
		internal LoopType loopType;
		internal UpdateType updateType;
		internal bool autoKill = true;
		internal bool paused, complete, killed;
		internal TweenDelegate.TweenCallback onComplete, onStepComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		internal abstract void ApplyAt(int loop, float localTime);
		internal abstract void Rewind();

		public void Kill()
		{
			killed = true;
			HOTween.Remove(this);
		}

		public void Play() { paused = false; }
		public void Pause() { paused = true; }

		public void Restart()
		{
			elapsed = 0f;
			complete = false;
			paused = false;
			Rewind();
			if (killed) return;
			if (!HOTween.tweens.Contains(this) && this is Sequence) HOTween.tweens.Add(this);
		}

		/// <summary>Jumps to the given time (clamped to the end); true if that completes the tween.</summary>
		public bool GoTo(float p_time)
		{
			SetTime(p_time);
			return complete;
		}

		internal void Step(float dt)
		{
			if (paused || complete || killed) return;
			SetTime(elapsed + dt);
		}

		void SetTime(float t)
		{
			float full = FullDuration;
			if (t > full) t = full;
			int previousLoop = duration > 0f ? (int)(elapsed / duration) : 0;
			elapsed = t;
			int loop = duration > 0f ? (int)(t / duration) : 0;
			float local = t - loop * duration;
			if (t >= full) { loop = Math.Max(0, loops - 1); local = duration; }
			ApplyAt(loop, local);
			if (killed) return;
			for (int i = previousLoop; i < loop; i++) onStepComplete?.Invoke();
			if (t >= full && !complete)
			{
				complete = true;
				onStepComplete?.Invoke();
				onComplete?.Invoke();
				onCompleteWParms?.Invoke(new TweenEvent(this, onCompleteParms));
				if (autoKill) Kill();
			}
		}
	}
}
