using System;
using System.IO;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

/// <summary>The game's tests share static state (singletons, the engine stand-in's run loop), so they run one at a time.</summary>
[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection { }

/// <summary>The player's hands for the tests: typed commands, and objects found by name as the commands find them.</summary>
public static class PlayerCommands
{
	public static void run(params string[] commands) { foreach (string c in commands) Assert.True(Commands.Run(c)); }
	public static GameObject find(string name) { return Commands.Find(name, false); }

	/// <summary>A new start of the game: a fresh engine, no account, level lists or save left in memory (the save is read again on first use), the data folder given (else a new one).</summary>
	public static void NewGame(bool offline, string data = null)
	{
		Runtime.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", data ?? Directory.CreateTempSubdirectory("game").FullName);
		ClearAccount();
		IdentityHandler.StayOffline = offline;
		LevelDataManager.ResetLevelData();
		typeof(SaveGame).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	/// <summary>No account in memory (as at a new start): none from an earlier test logs in by itself.</summary>
	public static void ClearAccount()
	{
		foreach (Type t in new[] { typeof(IdentityHandler), typeof(SocialRequests) })
			foreach (PropertyInfo p in t.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (p.SetMethod != null) p.SetValue(null, p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null);
		typeof(IdentityHandler).TypeInitializer.Invoke(null, null);
	}
}
