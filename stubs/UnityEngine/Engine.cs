// Stand-in for the engine's runtime: the frame loop the example drives (Start, Update, invokes,
// coroutines, LateUpdate, end of frame, deferred destroys, scene loads), script messages found by
// name, Instantiate, coroutines and time. Engine is this stand-in's own entry point, not an engine API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeCall> invokes = new List<InvokeCall>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
		static bool loading;
		static readonly HashSet<GameObject> refreshing = new HashSet<GameObject>();
		static string pendingScene;

		internal static float time, unscaledTime, deltaTime, unscaledDeltaTime, levelLoadTime;
		internal static float timeScale = 1f;
		internal static float fixedDeltaTime = 0.02f;
		internal static int frameCount;
		internal static string activeScene = "";

		/// <summary>Exceptions thrown by scripts; each is logged and the frame goes on, as in the engine.</summary>
		public static int ExceptionCount { get; private set; }

		/// <summary>Raised after every scene load, once the scene's objects are awake.</summary>
		public static event Action<string> SceneLoaded;

		/// <summary>Raised after every frame, once its destroys and scene load are done.</summary>
		public static event Action FrameEnded;

		/// <summary>Raised by Reset, for the stand-ins that keep static state.</summary>
		public static event Action Resetting;

		/// <summary>Destroys every object and starts a new run with a fresh clock.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) DestroyNow(go, false);
			objects.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			coroutines.Clear();
			invokes.Clear();
			sceneBuilders.Clear();
			pendingScene = null;
			activeScene = "";
			time = unscaledTime = deltaTime = unscaledDeltaTime = levelLoadTime = 0f;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
			ExceptionCount = 0;
			SceneLoaded = null;
			FrameEnded = null;
			Application.ResetQuit();
			PlayerPrefs.Unload();
			Resetting?.Invoke();
		}

		public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

		/// <summary>A template object for Instantiate and the pool: never active in the scene, never unloaded.</summary>
		public static GameObject CreatePrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.isAsset = true;
			return go;
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		/// <summary>The live objects of the scene and the kept ones, prefabs left out, in creation order.</summary>
		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && !go.transform.root.gameObject.isAsset) yield return go;
		}

		public static IEnumerable<GameObject> ActiveObjects()
		{
			foreach (GameObject go in SceneObjects())
				if (go.activeInHierarchy) yield return go;
		}

		internal static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in ActiveObjects())
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) behaviours.Add(mb);
			Refresh(c.gameObject);
		}

		// ---- lifecycle ----

		/// <summary>
		/// Brings every script below go in line with its object's state: Awake once the object is
		/// active, OnEnable and OnDisable as it turns on and off; coroutines stop when it is inactive.
		/// </summary>
		internal static void Refresh(GameObject go)
		{
			if (loading || go.destroyed || !refreshing.Add(go)) return;
			try { RefreshObject(go); }
			finally { refreshing.Remove(go); }
			foreach (Transform child in go.transform.children.ToArray())
				if (!child.destroyed) Refresh(child.gameObject);
		}

		static void RefreshObject(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (go.activeInHierarchy && !mb.awoken)
				{
					mb.awoken = true;
					CallMessage(mb, "Awake", null);
				}
				bool shouldBeOn = mb.enabled && go.activeInHierarchy && !mb.destroyed;
				if (shouldBeOn && !mb.onEnableDelivered)
				{
					mb.onEnableDelivered = true;
					CallMessage(mb, "OnEnable", null);
				}
				else if (!shouldBeOn && mb.onEnableDelivered)
				{
					mb.onEnableDelivered = false;
					CallMessage(mb, "OnDisable", null);
				}
				if (!go.activeInHierarchy) StopCoroutines(mb);
			}
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			MethodInfo m;
			if (messageCache.TryGetValue((type, name), out m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (candidate.Name == name && candidate.GetParameters().Length <= 1 && !candidate.IsGenericMethod) { m = candidate; break; }
				if (m != null) break;
			}
			messageCache[(type, name)] = m;
			return m;
		}

		/// <summary>Calls a script's method by name, private ones too; an exception is logged, not thrown.</summary>
		internal static object CallMessage(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) return null;
			ParameterInfo[] ps = m.GetParameters();
			try
			{
				object result = m.Invoke(mb, ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
				if (result is IEnumerator && (name == "Start" || name == "Awake")) StartCoroutine(mb, (IEnumerator)result);
				return result;
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static void LogException(Exception e)
		{
			ExceptionCount++;
			Debug.LogException(e);
		}

		// ---- destroy ----

		internal static void Destroy(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed || pendingDestroy.Contains(obj)) return;
			pendingDestroy.Add(obj);
		}

		static void ProcessDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				Object obj = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				if (obj.destroyed) continue;
				// A Transform queued here takes its whole GameObject with it, whereas Unity
				// refuses to destroy a Transform component and only logs an error.
				GameObject go = obj as GameObject;
				if (go != null) DestroyNow(go, true);
				else if (obj is Transform) DestroyNow(((Transform)obj).gameObject, true);
				else if (obj is Component) DestroyComponent((Component)obj, true);
				else obj.destroyed = true;
			}
		}

		static void DestroyComponent(Component c, bool notify)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && notify)
			{
				if (mb.onEnableDelivered) { mb.onEnableDelivered = false; CallMessage(mb, "OnDisable", null); }
				if (mb.awoken) CallMessage(mb, "OnDestroy", null);
			}
			Remove(c);
		}

		static void Remove(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) { StopCoroutines(mb); behaviours.Remove(mb); invokes.RemoveAll(i => ReferenceEquals(i.owner, mb)); }
			c.gameObject.components.Remove(c);
			c.destroyed = true;
		}

		/// <summary>Turns the object off (OnDisable), then OnDestroy down the hierarchy, then removes it.</summary>
		static void DestroyNow(GameObject go, bool notify)
		{
			if (go.destroyed) return;
			if (notify && go.selfActive && go.activeInHierarchy)
			{
				go.selfActive = false;
				Refresh(go);
			}
			if (notify) NotifyDestroy(go);
			RemoveTree(go);
			Transform parent = go.transform.parent;
			if ((object)parent != null) parent.children.Remove(go.transform);
		}

		/// <summary>OnDestroy on every woken script below go, while all of them can still be reached.</summary>
		static void NotifyDestroy(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && mb.awoken) CallMessage(mb, "OnDestroy", null);
			}
			foreach (Transform child in go.transform.children.ToArray()) NotifyDestroy(child.gameObject);
		}

		static void RemoveTree(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray()) RemoveTree(child.gameObject);
			foreach (Component c in go.components.ToArray())
				if (!(c is Transform)) Remove(c);
			go.transform.destroyed = true;
			go.destroyed = true;
			objects.Remove(go);
		}

		// ---- instantiate ----

		internal static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			if (go != null) return Clone(go, null, null);
			Component c = original as Component;
			if (c != null)
			{
				GameObject copy = Clone(c.gameObject, null, null);
				return copy.components[c.gameObject.components.IndexOf(c)];
			}
			return original.CloneAsset();
		}

		internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject go = original as GameObject;
			if (go != null) return Clone(go, position, rotation);
			Component c = original as Component;
			GameObject copy = Clone(c.gameObject, position, rotation);
			return copy.components[c.gameObject.components.IndexOf(c)];
		}

		/// <summary>
		/// Copies the whole hierarchy with every component's serialized fields; references into the
		/// original point into the copy. The copy wakes only once it is complete.
		/// </summary>
		static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(original, map);
			copy.name = original.name + "(Clone)";
			copy.isAsset = true;
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform)) ObjectCopier.CopyFields(from, pair.Value, map);
			}
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			copy.isAsset = false;
			Refresh(copy);
			return copy;
		}

		static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
		{
			bool wasLoading = loading;
			loading = true;
			GameObject copy = new GameObject(original.name);
			copy.layer = original.layer;
			copy.tag = original.tag;
			copy.selfActive = original.selfActive;
			map[original] = copy;
			Transform t = original.transform;
			copy.transform.localPosition = t.localPosition;
			copy.transform.localRotation = t.localRotation;
			copy.transform.localScale = t.localScale;
			map[t] = copy.transform;
			foreach (Component c in original.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = copy.AddComponent(c.GetType());
				if (c is Behaviour) SetEnabledQuiet((Behaviour)cc, ((Behaviour)c).enabled);
				map[c] = cc;
			}
			foreach (Transform child in t.children)
			{
				if (child.destroyed) continue;
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.SetParent(copy.transform, false);
			}
			loading = wasLoading;
			return copy;
		}

		static void SetEnabledQuiet(Behaviour b, bool value)
		{
			bool wasLoading = loading;
			loading = true;
			b.enabled = value;
			loading = wasLoading;
		}

		// ---- coroutines and invokes ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines)
				if (ReferenceEquals(co.owner, owner)) co.done = true;
		}

		static void Advance(Coroutine co)
		{
			co.wait = null;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { LogException(e); co.done = true; break; }
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator && !(current is CustomYieldInstruction))
				{
					co.stack.Push((IEnumerator)current);
					continue;
				}
				co.wait = current;
				co.waitFrame = frameCount;
				WaitForSeconds ws = current as WaitForSeconds;
				if (ws != null) co.resumeAt = time + ws.seconds;
				break;
			}
			if (co.done) coroutines.Remove(co);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is WaitForSeconds) return time >= co.resumeAt;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			return frameCount > co.waitFrame;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.owner.destroyed) { co.done = true; coroutines.Remove(co); continue; }
				if (Ready(co, endOfFrame)) Advance(co);
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			invokes.Add(new InvokeCall { owner = owner, method = method, due = time + delay, repeat = repeat, frame = frameCount });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeCall call in invokes.ToArray())
			{
				if (!invokes.Contains(call) || time < call.due || call.frame >= frameCount) continue;
				if (call.owner.destroyed) { invokes.Remove(call); continue; }
				if (call.repeat > 0f) call.due += call.repeat;
				else invokes.Remove(call);
				CallMessage(call.owner, call.method, null);
			}
		}

		class InvokeCall
		{
			public MonoBehaviour owner;
			public string method;
			public float due, repeat;
			public int frame;
		}

		// ---- scenes ----

		internal static void RequestScene(string name)
		{
			if (!sceneBuilders.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			pendingScene = name;
		}

		/// <summary>
		/// Destroys every root object not kept by DontDestroyOnLoad, runs the scene's builder, then wakes
		/// the new objects with the values the builder gave them.
		/// </summary>
		public static void LoadSceneNow(string name)
		{
			Action builder;
			if (!sceneBuilders.TryGetValue(name, out builder)) throw new ArgumentException("No scene named " + name);
			pendingScene = null;
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && (object)go.transform.parent == null && !go.persistent && !go.isAsset) DestroyNow(go, true);
			ProcessDestroys();
			activeScene = name;
			levelLoadTime = time;
			int first = objects.Count;
			loading = true;
			try { builder(); }
			finally { loading = false; }
			foreach (GameObject go in objects.GetRange(first, objects.Count - first).ToArray())
				Refresh(go);
			SceneLoaded?.Invoke(name);
		}

		// ---- frames ----

		/// <summary>Runs one frame of 1/60 s.</summary>
		public static void Step()
		{
			frameCount++;
			unscaledDeltaTime = FrameTime;
			deltaTime = FrameTime * timeScale;
			unscaledTime += unscaledDeltaTime;
			time += deltaTime;
			Input.NextFrame();

			// Scripts made while others start are started in the same frame, before any update.
			for (bool started = true; started; )
			{
				started = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
				{
					if (mb.destroyed || mb.started || !mb.onEnableDelivered) continue;
					mb.started = started = true;
					CallMessage(mb, "Start", null);
				}
			}
			// No FixedUpdate is ever sent and no physics step runs in these frames, whereas Unity
			// calls FixedUpdate on its own fixed-step clock.
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.started && mb.onEnableDelivered) CallMessage(mb, "Update", null);
			RunInvokes();
			RunCoroutines(false);
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.started && mb.onEnableDelivered) CallMessage(mb, "LateUpdate", null);
			// OnGUI runs once per frame here, whereas Unity calls it once for every GUI event, so
			// at least a layout and a repaint pass each frame.
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.started && mb.onEnableDelivered) CallMessage(mb, "OnGUI", null);
			RunCoroutines(true);
			ProcessDestroys();
			if (pendingScene != null) LoadSceneNow(pendingScene);
			FrameEnded?.Invoke();
		}

		/// <summary>Runs frames for the given seconds of game time (real frames while time is paused).</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>Sends a message to every active script that has it, as the engine does for OnApplicationPause.</summary>
		public static void Broadcast(string message, object value)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.onEnableDelivered) CallMessage(mb, message, value);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame;
		internal float resumeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}
	}

	/// <summary>Waits in scaled game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public static class Time
	{
		/// <summary>
		/// Always FrameTime times timeScale here, so 1/60 s at scale 1 and 0 while paused, whereas
		/// Unity measures the real length of each frame.
		/// </summary>
		public static float deltaTime { get { return Engine.deltaTime; } }
		public static float unscaledDeltaTime { get { return Engine.unscaledDeltaTime; } }
		public static float time { get { return Engine.time; } }
		/// <summary>Real time of the frames run, whatever the time scale.</summary>
		public static float realtimeSinceStartup { get { return Engine.unscaledTime; } }
		public static float timeSinceLevelLoad { get { return Engine.time - Engine.levelLoadTime; } }
		public static int frameCount { get { return Engine.frameCount; } }
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
		/// <summary>
		/// Only stored and read back in this stub, since nothing here steps at this interval; in
		/// Unity it sets how often FixedUpdate and physics run.
		/// </summary>
		public static float fixedDeltaTime { get { return Engine.fixedDeltaTime; } set { Engine.fixedDeltaTime = value; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>Loads at the end of the current frame, in place of every object not kept.</summary>
		public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }

		public static Scene GetActiveScene() { Scene s = new Scene(); s.name = Engine.activeScene; return s; }
	}
}
