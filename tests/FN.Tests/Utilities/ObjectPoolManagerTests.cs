/*
 * Gets a pool from the ProbePool preset and checks immediate and delayed deactivation. PoolProbe
 * counts the pool's IObjectPoolObject callbacks on each instance.
 */
using DORDANOR.Utilities.ObjectPooling;
using UnityEngine;
using Xunit;

/// <summary>Counts the pool's calls on the pooled object it sits on.</summary>
public class PoolProbe : MonoBehaviour, IObjectPoolObject
{
	public int activations;
	public int deactivations;

	public void OnActivateFromPool() => activations++;
	public void OnDeactivateFromPool() => deactivations++;
}

public class ObjectPoolManagerTests : PlayerTest
{
	[Fact]
	public void HandsOutPooledObjectsFromAPresetAndTakesThemBack()
	{
		ObjectPool pool = ObjectPoolManager.Instance.GetObjectPoolFromPreset("Pools/ProbePool");
		GameObject first = pool.Activate();
		GameObject second = pool.Activate();

		Assert.True(first.activeInHierarchy);
		Assert.NotSame(first, second);
		Assert.Same(pool, ObjectPoolManager.Instance.GetObjectPoolFromGameObject(first));
		// Activate calls OnActivateFromPool once per hand-out.
		Assert.Equal(1, first.GetComponent<PoolProbe>().activations);

		ObjectPoolManager.Instance.DeactivateGameObject(first);

		Assert.False(first.activeSelf);
		Assert.Equal(1, first.GetComponent<PoolProbe>().deactivations);
		// The deactivated first instance is handed out again before any new one, and the preset
		// lookup returns the same pool each time.
		Assert.Same(first, pool.Activate());
		Assert.Same(pool, ObjectPoolManager.Instance.GetObjectPoolFromPreset("Pools/ProbePool"));
	}

	[Fact]
	public void DelayedDeactivationWaitsForItsTime()
	{
		ObjectPool pool = ObjectPoolManager.Instance.GetObjectPoolFromPreset("Pools/ProbePool");
		GameObject instance = pool.Activate();

		pool.Deactivate(instance, 0.1f);
		// One frame is too short for the 0.1 s delay, so the instance must still be active.
		EngineLoop.RunFrames(1);
		Assert.True(instance.activeSelf);

		Assert.True(EngineLoop.RunUntil(() => !instance.activeSelf, 2f));
		Assert.Equal(1, instance.GetComponent<PoolProbe>().deactivations);
	}
}
