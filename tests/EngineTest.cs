using System;
using System.IO;
using BellaRo;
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
		Program.RegisterScenes();
		InputWrapper.SetEnableOnly(Settings.INPUT_LAYER_ALL);
		InputWrapper.EnableMainInputWarpper();
		InputWrapper.UnsetLimitedClickableArea();
		// The game unpacks its initial data once a process; each test is a fresh launch with its own save folder.
		typeof(BellaRo.FileManager).GetField("mHasInitialAllData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
	}

	public void Dispose()
	{
		Host.Reset();
		if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}
