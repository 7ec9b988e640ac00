/*
 * Checks that Utils.GetItemFromPartial finds an item by its catalog index as text or by part of a
 * name, best match first, and gives ItemIndex.None when neither matches.
 */
using RoR2;
using Xunit;
using ZenveVel;

public class UtilsTests {
	public UtilsTests() => Game.Load();

	[Fact]
	public void GetItemFromPartialFindsByIndexOrByPartialNameBestMatchFirst() {
		Assert.Equal(ItemCatalog.FindItemIndex("GoldOnHurt"), Utils.GetItemFromPartial(((int)ItemCatalog.FindItemIndex("GoldOnHurt")).ToString()));
		Assert.Equal(ItemCatalog.FindItemIndex("GoldOnHurt"), Utils.GetItemFromPartial("gold"));
		Assert.Equal(ItemCatalog.FindItemIndex("FlatHealth"), Utils.GetItemFromPartial("steak"));
		Assert.Equal(ItemIndex.None, Utils.GetItemFromPartial("NoSuchItem"));
		Assert.Equal(ItemIndex.None, Utils.GetItemFromPartial("999"));
	}
}
