/*
 * Gives each minion its owner's items when the minion's body starts, and again whenever the
 * owner's inventory changes. A table keyed by minion inventory records how many of each item
 * sharing has given. Each sync therefore gives or removes only the difference from that record. A
 * blacklisted item counts as zero, which takes back copies already shared, and nothing happens
 * while the option is off.
 */
using RoR2;
using System.Collections.Generic;

namespace ZenveVel.Tweaks {
	/// <summary>
	/// Minions share their owner's items while "Sync Minion Items" is on. Only the shared counts are tracked, so
	/// items a minion has from elsewhere stay when the owner's items change.
	/// </summary>
	public static class SyncItems {
		/// <summary>
		/// Keys are body names, plus "all" for every minion. The table is only read while
		/// useCustomBlacklist is true.
		/// </summary>
		public static Dictionary<string, HashSet<ItemIndex>> blacklist = new Dictionary<string, HashSet<ItemIndex>>();
		public static bool useCustomBlacklist = false;

		private static readonly Dictionary<Inventory, Dictionary<ItemIndex, int>> sharedItems = new Dictionary<Inventory, Dictionary<ItemIndex, int>>();

		public static void Init() {
			CharacterBody.onBodyStartGlobal += MinionSharesItems;
		}

		/// <summary>
		/// Item names are strict internal names; a name that is no item is skipped with a warning.
		/// </summary>
		public static Dictionary<string, HashSet<ItemIndex>> GenerateBlacklist(Dictionary<string, string[]> jsonObject) {
			Dictionary<string, HashSet<ItemIndex>> items = new Dictionary<string, HashSet<ItemIndex>>();
			foreach (KeyValuePair<string, string[]> pair in jsonObject) {
				// A repeated item name is stored once, and an empty list gives an empty set.
				items[pair.Key] = new HashSet<ItemIndex>();
				foreach (string itemName in pair.Value) {
					ItemIndex itemIndex = ItemCatalog.FindItemIndex(itemName);
					if (itemIndex != ItemIndex.None) {
						items[pair.Key].Add(itemIndex);
					} else {
						Log.Warning($"Couldn't find an item named '{itemName}' for the minion item blacklist!");
					}
				}
			}
			return items;
		}

		private static void MinionSharesItems(CharacterBody body) {
			CharacterMaster minion = body.master;
			CharacterMaster owner = minion ? minion.GetComponent<MinionOwnership>()?.ownerMaster : null;
			if (!owner) return;
			string bodyName = BodyCatalog.GetBodyName(body.bodyIndex);
			Sync(owner.inventory, minion.inventory, bodyName);
			// The handler keeps both inventories and the body name read at spawn, and uses them
			// for every later sync.
			owner.inventory.onInventoryChanged += () => Sync(owner.inventory, minion.inventory, bodyName);
		}

		private static bool IsBlacklisted(ItemIndex itemIndex, string bodyName) {
			if (!useCustomBlacklist) return false;
			return (blacklist.TryGetValue("all", out HashSet<ItemIndex> all) && all.Contains(itemIndex)) ||
				(blacklist.TryGetValue(bodyName, out HashSet<ItemIndex> own) && own.Contains(itemIndex));
		}

		private static void Sync(Inventory ownerInventory, Inventory minionInventory, string bodyName) {
			// This returns before the table is touched, so turning the option on later gives the
			// full difference at the next sync.
			if (!Options.syncMinionItems.Value) return;
			if (!sharedItems.TryGetValue(minionInventory, out Dictionary<ItemIndex, int> shared)) {
				sharedItems[minionInventory] = shared = new Dictionary<ItemIndex, int>();
			}
			for (ItemIndex itemIndex = 0; (int)itemIndex < ItemCatalog.itemCount; itemIndex++) {
				int count = IsBlacklisted(itemIndex, bodyName) ? 0 : ownerInventory.GetItemCount(itemIndex);
				// Example: the owner has 3 Syringe and 1 was shared before, so change is 2 and the
				// minion is given 2. If Syringe is then blacklisted, count is 0 and the 3 shared
				// are removed.
				int change = count - shared.GetValueOrDefault(itemIndex);
				if (change == 0) continue;
				shared[itemIndex] = count;
				if (change > 0) {
					minionInventory.GiveItemPermanent(itemIndex, change);
				} else {
					minionInventory.RemoveItemPermanent(itemIndex, -change);
				}
			}
		}
	}
}
