/*
 * Checks what Game.Load leaves behind: the config file written at startup, the options added to
 * the RiskOfOptions stub, the loaded icon, and the log, including how the JSON settings parse at
 * load and on change.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RiskOfOptions;
using Xunit;
using ZenveVel;
using ZenveVel.Tweaks;

public class LoadTests {
	public LoadTests() => Game.Load();

	/// <summary>
	/// Every option value from Options' static properties, skipping rooEnabled, which is not
	/// expected among the menu entries.
	/// </summary>
	private static object[] AllOptions() => typeof(Options).GetProperties().Where(p => p.Name != nameof(Options.rooEnabled)).Select(p => p.GetValue(null)).ToArray();

	[Fact]
	public void AwakeWritesEverySettingKeepsTheEditedOneLoadsTheIconAndAppliesEveryHook() {
		string config = File.ReadAllText(Game.configPath);
		// A setting line starts with neither '#' nor '[' and holds ' = ', so comments and section
		// headers are not counted.
		Assert.Equal(20, Regex.Matches(config, "^[^#\\[].* = ", RegexOptions.Multiline).Count);
		Assert.Contains("[Artifact of Honor]", config);
		// The test expects the edited 3 to survive loading, in both the file and the option,
		// instead of the default.
		Assert.Contains("Glacial Slow Duration Multiplier = 3", config);
		Assert.Equal(3f, Options.glacialSlowDurationMult.Value);
		Assert.NotNull(Assets.icon);
		Assert.DoesNotContain("[Error", Game.loadLog);
	}

	[Fact]
	public void WithRiskOfOptionsLoadedEveryOptionIsAddedWithDescriptionAndIcon() {
		Assert.Equal(20, ModSettingsManager.options.Count);
		Assert.All(AllOptions(), option => Assert.Contains(option, ModSettingsManager.options.Select(o => (object)o.entry)));
		Assert.Equal("Various tweaks relating to elites, minions, and the Artifact of Honor.", ModSettingsManager.description);
		Assert.Same(Assets.icon, ModSettingsManager.icon);
	}

	[Fact]
	public void JsonSettingsAreParsedAtLoadAndOnChangeAndInvalidInputWarnsAndTurnsTheListOff() {
		Assert.Contains("Blacklist valid!", Game.loadLog);
		Assert.True(SyncItems.useCustomBlacklist);
		Assert.True(HonorTweaks.giveAurelioniteItems);
		// An unclosed JSON array turns the blacklist off while set; once Game.With puts the value
		// back it is on again.
		Assert.Contains("Blacklist currently invalid!", Game.Logged(() => Game.With(Options.blacklistJson, "\"all\":[", () => Assert.False(SyncItems.useCustomBlacklist))));
		Assert.True(SyncItems.useCustomBlacklist);
		Assert.Contains("Item list currently invalid!", Game.Logged(() => Game.With(Options.allyAurelioniteItemsJson, "\"Knurl\": \"many\"", () => Assert.False(HonorTweaks.giveAurelioniteItems))));
		Assert.True(HonorTweaks.giveAurelioniteItems);
	}
}
