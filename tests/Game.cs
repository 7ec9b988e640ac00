using System;
using System.IO;
using System.Linq;
using RoR2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plug-in loaded once, as the example's host loads it, over a config file edited before the start.
public static class Game {
	public static readonly string configPath = Path.GetFullPath("BepInEx/config/milalor.ZenveVel.cfg");
	public static readonly StringWriter log = new StringWriter();
	public static readonly string loadLog;

	static Game() {
		Directory.CreateDirectory(Path.GetDirectoryName(configPath));
		File.WriteAllText(configPath, "[Glacial Elites]\nGlacial Slow Duration Multiplier = 3\n");
		Console.SetOut(log);
		Host.LoadPlugin();
		loadLog = log.ToString();
	}

	public static void Load() { }

	// What was logged while the action ran.
	public static string Logged(Action action) {
		int start = log.GetStringBuilder().Length;
		action();
		return log.ToString().Substring(start);
	}

	public static EliteDef EliteOf(CharacterMaster master) => Host.elites.Values.FirstOrDefault(e => e.eliteEquipmentDef.equipmentIndex == master.inventory.currentEquipmentIndex);

	public static int Count(CharacterMaster master, string itemName) => master.inventory.GetItemCount(ItemCatalog.FindItemIndex(itemName));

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
