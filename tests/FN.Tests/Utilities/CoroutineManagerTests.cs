/*
 * Exercises coroutines started through a ref slot. A delay runs its action, and starting into a
 * held slot stops the coroutine already there. StopCoroutine on the slot stops a duration or a
 * wrapped delay before their end actions and nulls the slot.
 */
using System.Collections;
using DORDANOR.Utilities.Coroutines;
using UnityEngine;
using Xunit;

public class CoroutineManagerTests : PlayerTest
{
	[Fact]
	public void RunsADelayToItsEndAndStopsADurationHeldInARefSlot()
	{
		IEnumerator slot = null;
		bool delayEnded = false, durationStarted = false, durationEnded = false;

		CoroutineManager.Instance.StartDelayCoroutine(ref slot, 0.1f, () => delayEnded = true);
		Assert.True(EngineLoop.RunUntil(() => delayEnded, 2f));

		CoroutineManager.Instance.StartDurationCoroutine(ref slot, 0.1f, () => durationStarted = true, () => durationEnded = true);
		// The start action has already run on starting; stopping the slot keeps the end action
		// from running and nulls the slot.
		CoroutineManager.Instance.StopCoroutine(ref slot);
		EngineLoop.RunUntil(() => durationEnded, 0.5f);

		Assert.True(durationStarted);
		Assert.False(durationEnded);
		Assert.Null(slot);
	}

	[Fact]
	public void StartingInAHeldSlotStopsTheCoroutineItHeld()
	{
		IEnumerator slot = null;
		bool firstEnded = false, secondEnded = false;

		CoroutineManager.Instance.StartDelayCoroutine(ref slot, 0.05f, () => firstEnded = true);
		// The 0.05 s delay would end first, so secondEnded arriving alone shows the second start
		// cancelled it.
		CoroutineManager.Instance.StartDelayCoroutine(ref slot, 0.1f, () => secondEnded = true);

		Assert.True(EngineLoop.RunUntil(() => secondEnded, 2f));
		Assert.False(firstEnded);
	}

	[Fact]
	public void StoppingTheInnerCoroutineOfACompletionSkipsItsAction()
	{
		IEnumerator slot = null;
		bool innerEnded = false, completed = false;

		CoroutineManager.Instance.StartCoroutine(ref slot, CoroutineManager.Instance.Delay(0.05f, () => innerEnded = true), () => completed = true);
		// Stopping the wrapper must also stop the inner delay, so neither action runs.
		CoroutineManager.Instance.StopCoroutine(ref slot);
		EngineLoop.RunUntil(() => completed, 0.3f);

		Assert.False(innerEnded);
		Assert.False(completed);
	}
}
