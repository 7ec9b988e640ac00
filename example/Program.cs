// The start: BepInEx loads the plug-in and the game its content, then one short run under the Artifact of Honor
// plays each event that the plug-in hooks once, printing what the game did.
using System;
using System.Linq;
using EntityStates.ArtifactShell;
using RoR2;
using RoR2.Projectile;

public static class Program {
	/// <summary>
	/// Lists every catalog item the master holds with its count, e.g. "Syringe x3, BeetleGland x1".
	/// A master with no items gives an empty string.
	/// </summary>
	private static string Items(CharacterMaster master) => string.Join(", ", ItemCatalog.allItemDefs.Where(d => master.inventory.GetItemCount(d.itemIndex) > 0).Select(d => $"{d.name} x{master.inventory.GetItemCount(d.itemIndex)}"));

	/// <summary>
	/// Gives "none" when the current equipment index has no def.
	/// </summary>
	private static string Equipment(CharacterMaster master) => EquipmentCatalog.GetEquipmentDef(master.inventory.currentEquipmentIndex)?.name ?? "none";

	public static void Main() {
		// Must run first, since it loads the plug-in, its config and every catalog the lookups
		// below use.
		Host.LoadPlugin();
		Console.WriteLine($"Config file: {ZenveVel.ZenveVel.config.ConfigFilePath}");
		CharacterMaster player = Host.SpawnPlayer();
		player.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("Syringe"), 3);
		player.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("BeetleGland"), 1);
		Host.StartRun(true);
		Console.WriteLine($"Run starts under Honor; the player's equipment: {Equipment(player)}");

		CharacterMaster turret = Host.Spawn("EngiTurretBody", TeamIndex.Player, player);
		Console.WriteLine($"Minion turret: equipment {Equipment(turret)}, items {Items(turret)}");
		// Given after the turret exists, so the next print shows whether the turret follows a
		// change in its owner's inventory.
		player.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("Hoof"), 2);
		Console.WriteLine($"The player picks up 2 Hoof; the turret's items: {Items(turret)}");
		CharacterMaster drone = Host.Spawn("EquipmentDroneBody", TeamIndex.Player, player);
		Console.WriteLine($"Equipment drone: equipment {Equipment(drone)}");

		// Each row holds the printed elite kind, the key into Host.elites and the debuff looked
		// for on the victim. A fresh player-team Commando is hit for 10 by a fresh monster
		// Lemurian of that elite.
		foreach ((string kind, string elite, BuffDef buff) in new[] { ("Glacial", "Ice", RoR2Content.Buffs.Slow80), ("Malachite", "Poison", RoR2Content.Buffs.HealingDisabled), ("Stygian", "Death", RoR2Content.Buffs.HealingDisabled), ("Perfected", "Lunar", RoR2Content.Buffs.Cripple), ("Twisted", "Bead", RoR2Content.Buffs.Cripple) }) {
			CharacterMaster victim = Host.Spawn("CommandoBody", TeamIndex.Player);
			Host.Hit(Host.SpawnElite(elite).body, victim.body, 10f);
			Console.WriteLine($"A {kind} elite hits: {buff.name} {(victim.body.timedBuffs.TryGetValue(buff, out float time) ? $"for {time} s" : "not inflicted")}");
		}
		CharacterMaster mending = Host.SpawnElite("Earth");
		// Health is set to 50 first, so any change the hit makes to the attacker's own health
		// shows in the printed value.
		mending.body.healthComponent.health = 50f;
		Host.Hit(mending.body, player.body, 50f);
		Console.WriteLine($"A Mending elite at 50 health hits for 50: it has {mending.body.healthComponent.health} health");
		CharacterMaster mendingAlly = Host.SpawnElite("Earth");
		mendingAlly.body.healthComponent.health = 50f;
		// The healer is added by hand with only the ally's hurt box listed, and a single Tick runs
		// it once.
		HealNearbyController healer = mending.body.gameObject.AddComponent<HealNearbyController>();
		healer.nearbyHurtBoxes = new[] { mendingAlly.body.mainHurtBox };
		healer.Tick();
		Console.WriteLine($"A Mending tick heals a Mending ally at 50 health: it has {mendingAlly.body.healthComponent.health} health");
		CharacterMaster celestine = Host.SpawnElite("Haunted");
		// Stats are recalculated before the speeds are read, so the printed values include the
		// elite's current buffs.
		celestine.body.RecalculateStats();
		Console.WriteLine($"A Celestine elite: attack speed {celestine.body.attackSpeed:0.##}, move speed {celestine.body.moveSpeed:0.##}");

		// Projectiles are counted before and after the kill, and the difference is what the death
		// fired.
		int projectiles = ProjectileManager.instance.firedProjectiles.Count;
		Host.Hit(player.body, Host.SpawnElite("Ice").body, 1000f);
		Console.WriteLine($"A Glacial elite dies: {ProjectileManager.instance.firedProjectiles.Count - projectiles} ice explosion");
		CharacterMaster malachite = Host.SpawnElite("Poison");
		// Assuming new masters are appended to instancesList, the count taken before the kill is
		// the index of the first master the death creates.
		int masters = CharacterMaster.instancesList.Count;
		Host.Hit(player.body, malachite.body, 1000f);
		CharacterMaster urchin = CharacterMaster.instancesList[masters];
		Console.WriteLine($"A Malachite elite dies: {urchin.name} with equipment {Equipment(urchin)}, items {Items(urchin)}");
		AffixCollectiveAttachmentBehaviour collective = Host.SpawnElite("Fire").body.gameObject.AddComponent<AffixCollectiveAttachmentBehaviour>();
		projectiles = ProjectileManager.instance.firedProjectiles.Count;
		// Both methods are called directly on a Fire Lemurian, chain update first, and the
		// explosions fired by either are counted together.
		collective.DeathChainUpdate();
		collective.HandleDeath();
		Console.WriteLine($"A Collective elite's death chain and death: {ProjectileManager.instance.firedProjectiles.Count - projectiles} explosions");

		// Each team gets a Stygian Lemurian with a Lemurian minion it owns. KillAllGhostsServer
		// runs with attachedBody set by hand, and the minion's health shows what happened to it.
		foreach (TeamIndex team in new[] { TeamIndex.Player, TeamIndex.Monster }) {
			CharacterMaster stygian = Host.SpawnElite("Death", team);
			CharacterMaster ghost = Host.Spawn("LemurianBody", team, stygian);
			NetworkedAffixDeathBehaviour affix = stygian.body.gameObject.AddComponent<NetworkedAffixDeathBehaviour>();
			affix.attachedBody = stygian.body;
			affix.KillAllGhostsServer();
			Console.WriteLine($"A {team} body loses Stygian: its minion has {ghost.body.healthComponent.health} health");
		}
		Console.WriteLine($"Stygian in the T2 pool: {CombatDirector.eliteTiers[5].eliteTypes.Contains(DLC4Content.Elites.Death)}");

		DoppelgangerInvasionManager.CreateDoppelganger(player);
		// The umbra is taken as the last member of the invasion's combat squad.
		Console.WriteLine($"An umbra of the player: equipment {Equipment(DoppelgangerInvasionManager.combatSquad.membersList.Last())}");
		GoldTitanManager.TryStartChannelingTitansServer(1);
		// The titan is taken as the last master in the list once channeling starts.
		CharacterMaster titan = CharacterMaster.instancesList.Last();
		Console.WriteLine($"Ally Aurelionite: equipment {Equipment(titan)}, items {Items(titan)}");
		CharacterMaster reliquary = Host.Spawn("ArtifactShellBody", TeamIndex.Neutral);
		// The state gets its body directly, and only OnEnter runs.
		new WaitForKey { characterBody = reliquary.body }.OnEnter();
		Console.WriteLine($"The Artifact Reliquary waits for the key: equipment {Equipment(reliquary)}");
	}
}
