// The start: BepInEx loads the plug-in, the game loads its content, then a short run shows what the tweaks change.
using System;
using RoR2;

public static class Program {
	public static void Main() {
		Host.LoadPlugin();
		Host.StartRun(true);
		CharacterMaster player = Host.Spawn("CommandoBody", TeamIndex.Player);
		CharacterMaster monster = Host.Spawn("LemurianBody", TeamIndex.Monster, elite: Host.elites["Ice"]);
		Host.Hit(monster.body, player.body, 10f);
		Console.WriteLine($"Glacial hit: slow lasts {player.body.timedBuffs[RoR2Content.Buffs.Slow80]} s");
	}
}
