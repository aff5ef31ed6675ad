using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine is global state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: loads the player's main scene and starts the engine; after the test it ends
/// the run and fails the test if the engine caught an exception on the way.
/// </summary>
public abstract class PlayerTest : IDisposable
{
	private readonly List<string> exceptions = new List<string>();

	protected PlayerTest()
	{
		Application.logMessageReceived += Collect;
		FNPlayer.MainScene.Load();
		EngineLoop.Start();
	}

	private void Collect(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
			exceptions.Add(condition + "\n" + stackTrace);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Application.logMessageReceived -= Collect;
		Assert.Empty(exceptions);
	}
}
