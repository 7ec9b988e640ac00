/*
 * Checks that a minion copies its owner's items, less the blacklist entries for all bodies and for
 * its own body name, follows later changes to the owner's stacks and keeps items given to it
 * directly, and that building the blacklist drops names matching no item.
 */
using System.Collections.Generic;
using RoR2;
using Xunit;
using ZenveVel;
using ZenveVel.Tweaks;

public class SyncItemsTests {
	public SyncItemsTests() => Game.Load();

	[Fact]
	public void MinionSharesOwnerItemsLessBlacklistFollowsChangesAndKeepsItsOwn() {
		Host.StartRun(false);
		CharacterMaster owner = Host.Spawn("CommandoBody", TeamIndex.Player);
		owner.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("Syringe"), 2);
		owner.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("BeetleGland"), 1);
		owner.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("Hoof"), 1);
		// 'all' bars BeetleGland from every minion, while the EngiTurretBody list bars Hoof from
		// turrets only, so the drone still gets Hoof.
		Game.With(Options.blacklistJson, "\"all\":[\"BeetleGland\"], \"EngiTurretBody\":[\"Hoof\"]", () => {
			CharacterMaster turret = Host.Spawn("EngiTurretBody", TeamIndex.Player, owner);
			CharacterMaster drone = Host.Spawn("Drone1Body", TeamIndex.Player, owner);
			Assert.Equal((2, 0, 0), (Game.Count(turret, "Syringe"), Game.Count(turret, "BeetleGland"), Game.Count(turret, "Hoof")));
			Assert.Equal(1, Game.Count(drone, "Hoof"));
			turret.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("FlatHealth"), 1);
			owner.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("Syringe"), 1);
			Assert.Equal(3, Game.Count(turret, "Syringe"));
			// Removing the owner's 3 Syringe takes the turret to 0 as well, while the FlatHealth
			// given to the turret itself stays.
			owner.inventory.RemoveItemPermanent(ItemCatalog.FindItemIndex("Syringe"), 3);
			Assert.Equal((0, 1), (Game.Count(turret, "Syringe"), Game.Count(turret, "FlatHealth")));
		});
		// With syncing off, a new turret gets no Hoof from its owner.
		Game.With(Options.syncMinionItems, false, () => Assert.Equal(0, Game.Count(Host.Spawn("EngiTurretBody", TeamIndex.Player, owner), "Hoof")));
	}

	[Fact]
	public void BlacklistSkipsANameThatIsNoItemWithAWarning() {
		Dictionary<string, HashSet<ItemIndex>> blacklist = null;
		// Names are matched exactly: 'syringe' finds no item, is logged and skipped, and the set
		// keeps only Syringe.
		string logged = Game.Logged(() => blacklist = SyncItems.GenerateBlacklist(new Dictionary<string, string[]> { ["all"] = new[] { "Syringe", "syringe" } }));
		Assert.Equal(new[] { ItemCatalog.FindItemIndex("Syringe") }, blacklist["all"]);
		Assert.Contains("Couldn't find an item named 'syringe'", logged);
	}
}
