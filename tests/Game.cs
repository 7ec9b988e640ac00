using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plug-in loaded once, as the example's host loads it, over a config file edited before the start.
public static class Game {
	public static readonly string configPath = Path.GetFullPath("BepInEx/config/milalor.ZenveVel.cfg");
	public static readonly StringWriter log = new StringWriter();

	static Game() {
		Directory.CreateDirectory(Path.GetDirectoryName(configPath));
		File.WriteAllText(configPath, "[Glacial Elites]\nGlacial Slow Duration Multiplier = 3\n");
		Console.SetOut(log);
		Host.LoadPlugin();
	}

	public static void Load() { }

	// Runs the action with the option set to the value, and sets it back after.
	public static void With<T>(BepInEx.Configuration.ConfigEntry<T> option, T value, Action action) {
		T old = option.Value;
		option.Value = value;
		try {
			action();
		} finally {
			option.Value = old;
		}
	}
}
