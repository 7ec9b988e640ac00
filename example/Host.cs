// The host's part, shared by the example and the tests: BepInEx's chainloader loading the plug-in, the game loading
// its content (items with English names, buffs, elites and their tiers), and the game spawning and hitting bodies.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

public static class Host {
	/// <summary>
	/// Filled by LoadContent under the first name of each eliteData row. Tier, SpawnElite and
	/// Program look elites up by that name, so an unknown name throws KeyNotFoundException.
	/// </summary>
	public static readonly Dictionary<string, EliteDef> elites = new Dictionary<string, EliteDef>();

	/// <summary>
	/// Marks three GUIDs as loaded, then creates the plug-in on a new GameObject and calls Awake by
	/// hand. It then fills the catalogs, makes the server active and raises onLoadFinished.
	/// Handlers of that event therefore run with content loaded and NetworkServer.active true.
	/// </summary>
	public static ZenveVel.ZenveVel LoadPlugin() {
		// These entries are set before Awake runs, so any lookup of the three GUIDs in PluginInfos
		// during Awake finds them.
		foreach (string guid in new[] { "com.bepis.r2api.recalculatestats", "com.rune580.riskofoptions", ZenveVel.ZenveVel.PluginGUID }) {
			Chainloader.PluginInfos[guid] = new PluginInfo();
		}
		ZenveVel.ZenveVel plugin = new GameObject("BepInEx_Manager").AddComponent<ZenveVel.ZenveVel>();
		plugin.Awake();
		LoadContent();
		NetworkServer.active = true;
		RoR2Application.onLoadFinished?.Invoke();
		return plugin;
	}

	/// <summary>
	/// Every call builds a new BuffDef. The two Buff("AffixRed", true) calls below therefore give
	/// Fire and FireHonor distinct buffs with one name, while Ice and IceHonor share AffixWhite.
	/// </summary>
	private static BuffDef Buff(string name, bool isElite = false) => new BuffDef { name = name, isElite = isElite };

	private static void LoadContent() {
		string[,] items = {
			{ "BoostHp", "" }, { "BoostDamage", "" }, { "GoldOnHurt", "Roll of Pennies" }, { "BonusGoldPackOnKill", "Ghor's Tome" },
			{ "Knurl", "Titanic Knurl" }, { "BeetleGland", "Queen's Gland" }, { "Syringe", "Soldier's Syringe" },
			{ "FlatHealth", "Bison Steak" }, { "Hoof", "Paul's Goat Hoof" }, { "WardOnLevel", "Warbanner" },
			{ "MinorConstructOnKill", "Defense Nucleus" }, { "DroneWeapons", "Spare Drone Parts" }, { "RoboBallBuddy", "Empathy Cores" },
			{ "FocusConvergence", "Focused Convergence" }, { "TitanGoldDuringTP", "Halcyon Seed" }, { "TPHealingNova", "Lepton Daisy" },
			{ "VoidMegaCrabItem", "Newly Hatched Zoea" }, { "PhysicsProjectile", "Chronic Expansion" }, { "DronesDropDynamite", "Box of Dynamite" }
		};
		List<ItemDef> itemDefs = new List<ItemDef>();
		for (int i = 0; i < items.GetLength(0); i++) {
			// For example, "Syringe" gives ITEM_SYRINGE_NAME, which the English table maps to
			// "Soldier's Syringe".
			string token = $"ITEM_{items[i, 0].ToUpperInvariant()}_NAME";
			Language.english[token] = items[i, 1];
			itemDefs.Add(new ItemDef { name = items[i, 0], nameToken = token });
		}
		// The catalog gets the defs in row order. BoostHp and BoostDamage are then taken by list
		// positions 0 and 1, so those two rows must stay first.
		ItemCatalog.SetItemDefs(itemDefs.ToArray());
		RoR2Content.Items.BoostHp = itemDefs[0];
		RoR2Content.Items.BoostDamage = itemDefs[1];

		RoR2Content.Buffs.LifeSteal = Buff("LifeSteal");
		RoR2Content.Buffs.HealingDisabled = Buff("HealingDisabled");
		RoR2Content.Buffs.Slow80 = Buff("Slow80");
		RoR2Content.Buffs.Cripple = Buff("Cripple");
		RoR2Content.Buffs.AffixHauntedRecipient = Buff("AffixHauntedRecipient");
		RoR2Content.Buffs.AffixWhite = Buff("AffixWhite", true);
		RoR2Content.Buffs.AffixPoison = Buff("AffixPoison", true);
		RoR2Content.Buffs.AffixLunar = Buff("AffixLunar", true);
		RoR2Content.Buffs.AffixHaunted = Buff("AffixHaunted", true);
		DLC1Content.Buffs.EliteEarth = Buff("EliteEarth", true);
		DLC2Content.Buffs.EliteBead = Buff("EliteBead", true);
		DLC4Content.Buffs.EliteDeath = Buff("EliteDeath", true);

		// Elites with their buff, health and damage coefficients; Honor's own elites are weaker.
		(string, BuffDef, float, float)[] eliteData = {
			("Fire", Buff("AffixRed", true), 4f, 2f), ("Ice", RoR2Content.Buffs.AffixWhite, 4f, 2f), ("Earth", DLC1Content.Buffs.EliteEarth, 4f, 2f),
			("FireHonor", Buff("AffixRed", true), 2.5f, 1.5f), ("IceHonor", RoR2Content.Buffs.AffixWhite, 2.5f, 1.5f), ("EarthHonor", DLC1Content.Buffs.EliteEarth, 2.5f, 1.5f),
			("Poison", RoR2Content.Buffs.AffixPoison, 18f, 6f), ("Haunted", RoR2Content.Buffs.AffixHaunted, 18f, 6f), ("Lunar", RoR2Content.Buffs.AffixLunar, 2f, 2f),
			("Bead", DLC2Content.Buffs.EliteBead, 2f, 2f), ("Death", DLC4Content.Buffs.EliteDeath, 18f, 6f), ("AurelioniteHonor", Buff("AffixAurelionite", true), 2.5f, 1.5f)
		};
		// Each elite gets its own EquipmentDef whose passive buff is the row's buff, named Elite
		// plus the row name, e.g. EliteDeathEquipment. A repeated name would overwrite the earlier
		// entry.
		foreach ((string name, BuffDef buff, float health, float damage) in eliteData) {
			elites[name] = new EliteDef { name = name, healthBoostCoefficient = health, damageBoostCoefficient = damage, eliteEquipmentDef = new EquipmentDef { name = "Elite" + name + "Equipment", passiveBuffDef = buff } };
		}
		EquipmentCatalog.SetEquipmentDefs(elites.Values.Select(e => e.eliteEquipmentDef).ToArray());
		DLC2Content.Elites.AurelioniteHonor = elites["AurelioniteHonor"];
		DLC4Content.Elites.Death = elites["Death"];

		// Tier 0 is empty, tiers 2 and 3 hold only Honor elites, and Death is in no tier. Program
		// reads tier 5 to check whether Death was added to that pool.
		CombatDirector.eliteTiers = new[] {
			Tier(), Tier("Fire", "Ice"), Tier("FireHonor", "IceHonor"), Tier("FireHonor", "IceHonor", "EarthHonor"), Tier("Fire", "Ice", "Earth"), Tier("Poison", "Haunted", "Lunar")
		};
	}

	/// <summary>
	/// Names resolve through elites, so Tier only works after the loop that fills it.
	/// </summary>
	private static CombatDirector.EliteTierDef Tier(params string[] names) => new CombatDirector.EliteTierDef { eliteTypes = names.Select(n => elites[n]).ToArray() };

	public static Run StartRun(bool honor) {
		Run run = new GameObject("Run").AddComponent<Run>();
		// Set before Start, so Start already sees the Honor artifact as enabled.
		run.eliteOnlyArtifactEnabled = honor;
		run.Start();
		return run;
	}

	/// <summary>
	/// The master prefab path is the body name with every "Body" replaced by "Master", e.g.
	/// LemurianBody gives Prefabs/CharacterMasters/LemurianMaster. Team, owner and elite equipment
	/// are set before SpawnBody, so the body is created with them in place.
	/// </summary>
	public static CharacterMaster Spawn(string bodyName, TeamIndex team, CharacterMaster owner = null, EliteDef elite = null) {
		CharacterMaster master = CharacterMaster.Instantiate("Prefabs/CharacterMasters/" + bodyName.Replace("Body", "Master")).GetComponent<CharacterMaster>();
		master.teamIndex = team;
		master.GetComponent<MinionOwnership>().ownerMaster = owner;
		if (elite) master.inventory.SetEquipmentIndex(elite.eliteEquipmentDef.equipmentIndex, false);
		master.SpawnBody(bodyName);
		return master;
	}

	/// <summary>
	/// Every elite spawned this way is a Lemurian, on the monster team unless another team is
	/// passed.
	/// </summary>
	public static CharacterMaster SpawnElite(string elite, TeamIndex team = TeamIndex.Monster) => Spawn("LemurianBody", team, elite: elites[elite]);

	public static CharacterMaster SpawnPlayer() {
		CharacterMaster player = Spawn("CommandoBody", TeamIndex.Player);
		PlayerCharacterMasterController controller = player.gameObject.AddComponent<PlayerCharacterMasterController>();
		controller.master = player;
		PlayerCharacterMasterController.instances.Add(controller);
		return player;
	}

	/// <summary>
	/// One DamageInfo goes through damage processing first and the on-hit event second, so whatever
	/// the first step writes into it is seen by the second. Only attacker and damage are set on it.
	/// </summary>
	public static void Hit(CharacterBody attacker, CharacterBody victim, float damage) {
		DamageInfo damageInfo = new DamageInfo { attacker = attacker.gameObject, damage = damage };
		victim.healthComponent.TakeDamageProcess(damageInfo);
		GlobalEventManager.instance.ProcessHitEnemy(damageInfo, victim.gameObject);
	}
}
