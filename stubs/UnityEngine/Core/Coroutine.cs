// Stands in for UnityEngine.Coroutine and the yield instructions: stepping, waiting, nesting and stopping, as Unity runs them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Child }

		/// <summary>Every running coroutine, in the order they started; the loop resumes them in that order.</summary>
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		private readonly List<Coroutine> waiters = new List<Coroutine>();
		private Wait wait;
		private int resumeFrame;
		private float resumeTime;
		private bool done;

		private Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(owner, routine);
			owner.coroutines.Add(coroutine);
			running.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		/// <summary>Runs the routine to its next yield and records what it waits for.</summary>
		private void Step()
		{
			if (done)
				return;
			object current;
			try
			{
				if (!routine.MoveNext())
				{
					Finish();
					return;
				}
				current = routine.Current;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Finish();
				return;
			}
			wait = Wait.NextFrame;
			resumeFrame = Time.frameCount + 1;
			switch (current)
			{
				case WaitForSeconds seconds:
					wait = Wait.Seconds;
					resumeTime = Time.time + seconds.seconds;
					break;
				case WaitForEndOfFrame _:
					wait = Wait.EndOfFrame;
					resumeFrame = EngineLoop.FrameOfNextPhase(EngineLoop.Phase.EndOfFrame);
					break;
				case WaitForFixedUpdate _:
					wait = Wait.FixedUpdate;
					resumeFrame = EngineLoop.FrameOfNextPhase(EngineLoop.Phase.FixedUpdate);
					break;
				case IEnumerator nested:
					WaitFor(Start(owner, nested));
					break;
				case Coroutine other:
					WaitFor(other);
					break;
			}
		}

		/// <summary>A yielded coroutine resumes this one when it finishes; one already finished costs a frame.</summary>
		private void WaitFor(Coroutine child)
		{
			if (child.done)
				return;
			wait = Wait.Child;
			child.waiters.Add(this);
		}

		private void Finish()
		{
			Stop();
			foreach (Coroutine waiter in waiters)
				waiter.Step();
		}

		/// <summary>Ends it; a coroutine waiting on it is not resumed (it waits until its own host stops it).</summary>
		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
			running.Remove(this);
		}

		/// <summary>Resumes, in start order, the coroutines whose wait ends in this phase.</summary>
		internal static void Resume(EngineLoop.Phase phase)
		{
			foreach (Coroutine coroutine in running.ToArray())
				if (!coroutine.done && coroutine.Due(phase))
					coroutine.Step();
		}

		private bool Due(EngineLoop.Phase phase)
		{
			switch (wait)
			{
				case Wait.NextFrame: return phase == EngineLoop.Phase.Coroutines && Time.frameCount >= resumeFrame;
				case Wait.Seconds: return phase == EngineLoop.Phase.Coroutines && Time.frameCount >= resumeFrame && Time.time >= resumeTime;
				case Wait.EndOfFrame: return phase == EngineLoop.Phase.EndOfFrame && Time.frameCount >= resumeFrame;
				case Wait.FixedUpdate: return phase == EngineLoop.Phase.FixedUpdate && Time.frameCount >= resumeFrame;
				default: return false;
			}
		}
	}
}
