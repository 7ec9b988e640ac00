/*
 * Checks how the Artifact of Honor options make minions, urchins, umbras, players, Aurelionite and
 * the reliquary elite. Each case spawns through Host in a run started with StartRun(true) or
 * StartRun(false) and reads the elite and item counts back through Game. Tiers are looked up by
 * index in CombatDirector.eliteTiers and shifted by setting the run's stageClearCount before the
 * next spawn. Each option is then changed inside Game.With to show the other result.
 */
using System.Linq;
using EntityStates.ArtifactShell;
using RoR2;
using Xunit;
using ZenveVel;

public class HonorTests {
	public HonorTests() => Game.Load();

	/// <summary>
	/// Asks whether the master's elite, as Game.EliteOf reports it, is listed in that tier.
	/// </summary>
	private static bool InTier(CharacterMaster master, int tier) => CombatDirector.eliteTiers[tier].eliteTypes.Contains(Game.EliteOf(master));

	// The stat items an elite's coefficient gives.
	private static int StatItems(float coefficient) => UnityEngine.Mathf.RoundToInt((coefficient - 1f) * 10f);

	[Fact]
	public void MinionSpawnsAsAHonorT1EliteWithStatItemsLeavingElitesAndEquipmentDronesAlone() {
		// With no stages cleared, the minion's elite comes from tier 2, and isElite must also hold
		// through its equipment's buff.
		Run run = Host.StartRun(true);
		CharacterMaster owner = Host.Spawn("CommandoBody", TeamIndex.Player);
		CharacterMaster minion = Host.Spawn("EngiTurretBody", TeamIndex.Player, owner);
		Assert.True(InTier(minion, 2) && minion.body.isElite);
		// Each tenth above 1 in a coefficient is one item, so a coefficient of 3 gives 20; the
		// minion's counts must match its own elite's coefficients.
		Assert.Equal((StatItems(Game.EliteOf(minion).healthBoostCoefficient), StatItems(Game.EliteOf(minion).damageBoostCoefficient)), (Game.Count(minion, "BoostHp"), Game.Count(minion, "BoostDamage")));
		// Only spawns after this change see it; the next minion's elite comes from tier 3.
		run.stageClearCount = 2;
		Assert.True(InTier(Host.Spawn("EngiTurretBody", TeamIndex.Player, owner), 3));
		// A minion spawned already as Fire keeps that elite and gets no stat items.
		CharacterMaster fireMinion = Host.Spawn("EngiTurretBody", TeamIndex.Player, owner, Host.elites["Fire"]);
		Assert.Equal((Host.elites["Fire"], 0), (Game.EliteOf(fireMinion), Game.Count(fireMinion, "BoostHp")));
		Assert.Null(Game.EliteOf(Host.Spawn("EquipmentDroneBody", TeamIndex.Player, owner)));
		Game.With(Options.minionEliteBuffs, false, () => Assert.Equal(0, Game.Count(Host.Spawn("EngiTurretBody", TeamIndex.Player, owner), "BoostHp")));
		// Once a run starts with false, minions spawn plain.
		Host.StartRun(false);
		Assert.Null(Game.EliteOf(Host.Spawn("EngiTurretBody", TeamIndex.Player, owner)));
	}

	[Fact]
	public void MalachiteUrchinSpawnsAsAnEliteWithStatItems() {
		// Kills a new Malachite with a 1000-damage hit and picks the newest urchin master by its
		// clone name, since the test holds no reference to it.
		CharacterMaster Urchin() {
			CharacterMaster malachite = Host.SpawnElite("Poison");
			Host.Hit(Host.Spawn("CommandoBody", TeamIndex.Player).body, malachite.body, 1000f);
			return CharacterMaster.instancesList.Last(m => m.name == "UrchinTurretMaster(Clone)");
		}
		Host.StartRun(true);
		CharacterMaster urchin = Urchin();
		Assert.True(InTier(urchin, 2));
		Assert.Equal(StatItems(Game.EliteOf(urchin).healthBoostCoefficient), Game.Count(urchin, "BoostHp"));
		Game.With(Options.honorEliteUrchins, false, () => Assert.Null(Game.EliteOf(Urchin())));
	}

	[Fact]
	public void UmbraGetsAT1EliteEquipment() {
		// Makes an umbra of a new player master; the last squad member is the one just made.
		CharacterMaster Umbra() {
			DoppelgangerInvasionManager.CreateDoppelganger(Host.Spawn("CommandoBody", TeamIndex.Player));
			return DoppelgangerInvasionManager.combatSquad.membersList.Last();
		}
		Run run = Host.StartRun(true);
		Assert.True(InTier(Umbra(), 1));
		run.stageClearCount = 2;
		Assert.True(InTier(Umbra(), 4));
		Game.With(Options.honorEliteUmbras, false, () => Assert.Null(Game.EliteOf(Umbra())));
	}

	[Fact]
	public void PlayersStartWithAT1EliteEquipmentWhenTheOptionIsOn() {
		// The player exists before the run starts, so the elite can only come at run start, and
		// only a run started with the option on gives it.
		CharacterMaster player = Host.SpawnPlayer();
		Host.StartRun(true);
		Assert.Null(Game.EliteOf(player));
		Game.With(Options.honorElitePlayers, true, () => Host.StartRun(true));
		Assert.True(InTier(player, 4));
	}

	[Fact]
	public void AllyAurelioniteIsGildedWithTheConfiguredItemsAndStrongerBoosts() {
		// Starts channeling one titan and takes the newest master as the one it spawned.
		CharacterMaster Titan() {
			GoldTitanManager.TryStartChannelingTitansServer(1);
			return CharacterMaster.instancesList.Last();
		}
		Host.StartRun(true);
		CharacterMaster titan = Titan();
		Assert.Equal(DLC2Content.Elites.AurelioniteHonor, Game.EliteOf(titan));
		Assert.Equal((35, 10, 1, 5, 1), (Game.Count(titan, "BoostHp"), Game.Count(titan, "BoostDamage"), Game.Count(titan, "GoldOnHurt"), Game.Count(titan, "BonusGoldPackOnKill"), Game.Count(titan, "Knurl")));
		// The lower-case 'knurl' still gives two Knurl, and the unknown name is only logged while
		// the rest of the list applies.
		string logged = Game.Logged(() => Game.With(Options.allyAurelioniteItemsJson, "\"knurl\": 2, \"NoSuchItem\": 1", () => Assert.Equal(2, Game.Count(Titan(), "Knurl"))));
		Assert.Contains("Couldn't find an item from item name 'NoSuchItem'!", logged);
		Game.With(Options.honorGildedAurelionite, false, () => Assert.Null(Game.EliteOf(Titan())));
	}

	[Fact]
	public void ArtifactReliquaryAtFullHealthIsGilded() {
		// Spawns a neutral reliquary body, sets its health and runs WaitForKey.OnEnter; only the
		// 100 case, full health, comes out gilded.
		CharacterMaster Reliquary(float health) {
			CharacterMaster reliquary = Host.Spawn("ArtifactShellBody", TeamIndex.Neutral);
			reliquary.body.healthComponent.health = health;
			new WaitForKey { characterBody = reliquary.body }.OnEnter();
			return reliquary;
		}
		Host.StartRun(true);
		Assert.Equal(DLC2Content.Elites.AurelioniteHonor, Game.EliteOf(Reliquary(100f)));
		Assert.Null(Game.EliteOf(Reliquary(50f)));
		Game.With(Options.honorGildedReliquary, false, () => Assert.Null(Game.EliteOf(Reliquary(100f))));
	}
}
