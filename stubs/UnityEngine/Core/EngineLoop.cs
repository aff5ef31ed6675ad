// Stands in for Unity's player loop: start-up methods, the frame's phases, deferred destruction, quitting.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>The entry points of the player and of the tests.</summary>
	public static partial class EngineLoop
	{
		/// <summary>Lays out the UI before the frame's end; the UI stand-in, which has the layout groups, implements it.</summary>
		static partial void RebuildLayout();

		/// <summary>The phases of a frame in their order; Idle is the time between frames.</summary>
		internal enum Phase { FixedUpdate, Start, Update, Coroutines, LateUpdate, EndOfFrame, Idle }

		private const double FrameSeconds = 1.0 / 60.0;

		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly HashSet<MonoBehaviour> tracked = new HashSet<MonoBehaviour>();
		private static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		private static readonly List<GameObject> sceneRoots = new List<GameObject>();
		private static Phase phase = Phase.Idle;
		private static bool beforeSceneDone;
		private static bool started;
		private static bool ended;

		/// <summary>The frame in which a wait for the given phase ends: this one if the phase is still ahead.</summary>
		internal static int FrameOfNextPhase(Phase next) => phase < next ? Time.frameCount : Time.frameCount + 1;

		internal static void Track(MonoBehaviour behaviour)
		{
			if (tracked.Add(behaviour))
				behaviours.Add(behaviour);
		}

		internal static void ScheduleDestroy(Object target, float delay) => destroys.Add(new KeyValuePair<Object, float>(target, Time.time + delay));

		/// <summary>
		/// Once a run: the BeforeSceneLoad methods, the scene roots' Awake and OnEnable, then the other
		/// [RuntimeInitializeOnLoadMethod] methods of the loaded assemblies.
		/// </summary>
		public static void Start()
		{
			if (started)
				return;
			BeforeScene();
			started = true;
			foreach (GameObject root in sceneRoots)
				root.RefreshTree();
			sceneRoots.Clear();
			Initialize(RuntimeInitializeLoadType.AfterSceneLoad);
		}

		internal static void AddRoot(GameObject root)
		{
			if (started)
				root.RefreshTree();
			else
				sceneRoots.Add(root);
		}

		internal static void BeforeScene()
		{
			if (beforeSceneDone)
				return;
			beforeSceneDone = true;
			Initialize(RuntimeInitializeLoadType.BeforeSceneLoad);
		}

		private static void Initialize(RuntimeInitializeLoadType loadType)
		{
			foreach (MethodInfo method in Reflection.InitializeMethods())
				if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == loadType)
					method.Invoke(null, null);
		}

		/// <summary>Runs one frame, at most 60 a second.</summary>
		public static void Frame()
		{
			if (ended)
				return;
			Start();
			double wait = FrameSeconds - Time.SinceFrameStart;
			if (Time.frameCount > 0 && wait > 0)
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			Time.BeginFrame();
			phase = Phase.FixedUpdate;
			Coroutine.Resume(phase);
			phase = Phase.Start;
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
				if (behaviour.Running && !behaviour.started)
				{
					behaviour.started = true;
					Messages.SendStart(behaviour);
				}
			phase = Phase.Update;
			Send("Update");
			phase = Phase.Coroutines;
			Coroutine.Resume(phase);
			phase = Phase.LateUpdate;
			Send("LateUpdate");
			foreach (KeyValuePair<Object, float> due in destroys.Where(d => d.Value <= Time.time).ToArray())
			{
				destroys.Remove(due);
				if (due.Key)
					due.Key.DestroyNow();
			}
			behaviours.RemoveAll(b => b.destroyed && tracked.Remove(b));
			RebuildLayout();
			phase = Phase.EndOfFrame;
			Coroutine.Resume(phase);
			phase = Phase.Idle;
			if (Application.quitRequested)
				Teardown();
		}

		private static void Send(string message)
		{
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
				if (behaviour.Running && behaviour.started && Messages.Find(behaviour.GetType(), message) != null)
					Messages.Send(behaviour, message);
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n && !ended; i++)
				Frame();
		}

		/// <summary>Runs frames until the condition holds or the time is up; answers whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!condition())
			{
				if (ended || clock.Elapsed.TotalSeconds > timeoutSeconds)
					return false;
				Frame();
			}
			return true;
		}

		/// <summary>Runs frames until Application.Quit.</summary>
		public static void Run()
		{
			while (!ended)
				Frame();
		}

		/// <summary>The end of a run: OnApplicationQuit, Application.quitting, then every object is destroyed.</summary>
		private static void Teardown()
		{
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
				if (!behaviour.destroyed)
					Messages.Send(behaviour, "OnApplicationQuit");
			Application.RaiseQuitting();
			Application.isPlaying = false;
			foreach (GameObject root in Object.all.OfType<GameObject>().Where(g => g.transform.parent == null).ToArray())
				root.DestroyNow();
			foreach (Object remaining in Object.all.ToArray())
				remaining.DestroyNow();
			Object.all.Clear();
			ended = true;
		}

		/// <summary>For tests: ends the run if it still goes, then clears the engine's state for the next one.</summary>
		public static void Reset()
		{
			if (!ended)
				Teardown();
			behaviours.Clear();
			tracked.Clear();
			destroys.Clear();
			sceneRoots.Clear();
			Coroutine.running.Clear();
			Resources.Clear();
			Time.Restart();
			Application.Restart();
			beforeSceneDone = started = ended = false;
			phase = Phase.Idle;
		}
	}
}
