using System;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs on a fresh engine with the player's scene list and its own save folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "crew-tests", Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
		Host.Reset();
		FreshLaunch();
		Program.RegisterScenes();
		// The game unpacks its initial data once a process; each test is a fresh launch with its own save folder.
		typeof(BellaRo.FileManager).GetField("mHasInitialAllData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
	}

	// The game unpacks its initial data once a process and keeps its input mask in a static: each test (and the next,
	// whatever its class) is a fresh launch.
	static void FreshLaunch()
	{
		typeof(BellaRo.FileManager).GetField("mHasInitialAllData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		InputWrapper.SetEnableOnly(BellaRo.Settings.INPUT_LAYER_ALL);
	}

	public void Dispose()
	{
		Host.Reset();
		FreshLaunch();
		if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}
