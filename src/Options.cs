/*
 * Declares the plugin's BepInEx config entries, binds them with defaults and descriptions, and
 * wires change handlers that push values into EliteTweaks, SyncItems and HonorTweaks. Init reads
 * ZenveVel.config, so it must run after the plugin has stored its ConfigFile, and it registers the
 * entries with the Risk Of Options settings menu only when that plugin is loaded. The two JSON
 * text settings are parsed into the minion item blacklist and the ally Aurelionite item list, and
 * OnLoadFinished applies the saved values once the game has finished loading.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Newtonsoft.Json;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using System;
using System.Collections.Generic;
using ZenveVel.Tweaks;

namespace ZenveVel {
	public class Options {
		/// <summary>
		/// Null until rooEnabled is first read; afterwards it holds the cached result of the plugin
		/// lookup.
		/// </summary>
		private static bool? _rooEnabled;
		/// <summary>
		/// The assignment inside the cast stores the lookup result, so the Chainloader dictionary
		/// is searched only on the first read.
		/// </summary>
		public static bool rooEnabled => _rooEnabled ?? (bool)(_rooEnabled = Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"));

		public static ConfigEntry<bool> syncMinionItems { get; set; }
		public static ConfigEntry<bool> honorEliteMinions { get; set; }
		public static ConfigEntry<bool> honorEliteUrchins { get; set; }
		public static ConfigEntry<bool> honorEliteUmbras { get; set; }
		public static ConfigEntry<bool> honorElitePlayers { get; set; }
		public static ConfigEntry<bool> honorGildedAurelionite { get; set; }
		public static ConfigEntry<bool> honorGildedReliquary { get; set; }
		public static ConfigEntry<bool> minionEliteBuffs { get; set; }
		public static ConfigEntry<float> glacialSlowDurationMult { get; set; }
		public static ConfigEntry<bool> glacialSkipExplosion { get; set; }
		public static ConfigEntry<bool> collectiveSkipExplosion { get; set; }
		public static ConfigEntry<bool> stygiansDisableHealing { get; set; }
		public static ConfigEntry<bool> twistedInflictsCripple { get; set; }
		public static ConfigEntry<bool> celestineBuffsSpeeds { get; set; }
		public static ConfigEntry<bool> mendingCanHealMending { get; set; }
		public static ConfigEntry<bool> mendingLifeSteal { get; set; }
		public static ConfigEntry<bool> stygiansDontKillPlayerMinions { get; set; }
		public static ConfigEntry<bool> stygianInT2Pool { get; set; }
		public static ConfigEntry<string> blacklistJson { get; set; }
		public static ConfigEntry<string> allyAurelioniteItemsJson { get; set; }

		/// <summary>
		/// The config text holds only the body of a JSON object, so braces are added before
		/// parsing; the default "all":[...] text becomes {"all":[...]}, a map from a minion name to
		/// an array of item names.
		/// </summary>
		private static void BlacklistChanged() {
			try {
				var dict = JsonConvert.DeserializeObject<Dictionary<string, string[]>>("{" + blacklistJson.Value + "}");
				SyncItems.blacklist = SyncItems.GenerateBlacklist(dict);
				Log.Info("Blacklist valid!");
				SyncItems.useCustomBlacklist = true;
			} catch (Exception e) {
				if (e is JsonReaderException || e is JsonSerializationException) {
					Log.Warning("Blacklist currently invalid!");
				} else {
					Log.Error(e.ToString());
				}
				SyncItems.useCustomBlacklist = false;
			}
		}

		private static void AllyAurelioniteItemsChanged() {
			try {
				// Same brace wrapping but with integer counts: the default text parses to
				// {"GoldOnHurt":1,"BonusGoldPackOnKill":5,"Knurl":1}, which
				// GenerateAllyAurelioniteItems turns into the item list.
				var dict = JsonConvert.DeserializeObject<Dictionary<string, int>>("{" + allyAurelioniteItemsJson.Value + "}");
				HonorTweaks.allyAurelioniteItems = HonorTweaks.GenerateAllyAurelioniteItems(dict);
				Log.Info("Item list valid!");
				HonorTweaks.giveAurelioniteItems = true;
			} catch (Exception e) {
				if (e is JsonReaderException || e is JsonSerializationException) {
					Log.Warning("Item list currently invalid!");
				} else {
					Log.Error(e.ToString());
				}
				HonorTweaks.giveAurelioniteItems = false;
			}
		}

		/// <summary>
		/// Bind returns the value already saved in the config file when the entry exists, so the
		/// defaults here only apply to fresh files. Every property must be bound here before
		/// RoOInit or OnLoadFinished reads it, since until then each one is null.
		/// </summary>
		public static void Init() {
			syncMinionItems = ZenveVel.config.Bind("General", "Sync Minion Items", true, "Whether or not minions share most of their owner's items (like Engi turrets).");
			glacialSlowDurationMult = ZenveVel.config.Bind("Glacial Elites", "Glacial Slow Duration Multiplier", 2f, "A multiplier for how long Glacial elites inflict the slow debuff for. At a multiplier of 1, the slow lasts for 1.5s, scaled by proc coefficient.");
			glacialSkipExplosion = ZenveVel.config.Bind("Glacial Elites", "Disable Glacial Explosion", true, "Whether or not Glacial elites should no longer generate the freeze explosion on death.");
			collectiveSkipExplosion = ZenveVel.config.Bind("Collective Elites", "Disable Collective Explosion", true, "Whether or not Collective elites should no longer generate the inventory-disabling explosion on death.");
			twistedInflictsCripple = ZenveVel.config.Bind("Twisted Elites", "Twisted Inflicts Cripple", true, "Whether or not Twisted elites should inflict the Cripple debuff on hit, like Perfected elites.");
			celestineBuffsSpeeds = ZenveVel.config.Bind("Celestine Elites", "Celestine Buffs Speeds", true, "Whether or not Celestine elites and allies within their radius gain a 20% increase to attack and movement speed.");
			mendingCanHealMending = ZenveVel.config.Bind("Mending Elites", "Mending Can Heal Mending", true, "Whether or not Mending elites can heal other Mending elites.");
			mendingLifeSteal = ZenveVel.config.Bind("Mending Elites", "Mending Life Steal", true, "Whether or not Mending elites heal for 10% of their damage dealt.");
			stygianInT2Pool = ZenveVel.config.Bind("Stygian Elites", "Stygian In T2 Pool", true, "Whether or not Stygian elites should be part of the T2 elite pool.");
			// Handlers attached here fire only on later changes; the starting value is applied by
			// OnLoadFinished.
			stygianInT2Pool.SettingChanged += (obj, args) => { EliteTweaks.SetStygianInT2Pool(stygianInT2Pool.Value); };
			stygiansDisableHealing = ZenveVel.config.Bind("Stygian Elites", "Stygians Disable Healing", true, "Whether or not Stygian elites disable healing on hit, like Malachite elites.");
			stygiansDontKillPlayerMinions = ZenveVel.config.Bind("Stygian Elites", "Prevent Killing Player Minions", true, "Whether or not minions are no longer automatically killed when an entity on the Player team loses the Stygian affix.");
			honorEliteMinions = ZenveVel.config.Bind("Artifact of Honor", "Elite Minions", true, "Whether or not minions spawn as a tier 1 elite while the Artifact of Honor is active.");
			minionEliteBuffs = ZenveVel.config.Bind("Artifact of Honor", "Elite Minion Stat Buffs", true, "Whether or not minions spawning as a tier 1 elites also acquire the elite stat buff while the Artifact of Honor is active.");
			honorEliteUrchins = ZenveVel.config.Bind("Artifact of Honor", "Elite Urchins", true, "Whether or not Malachite urchins spawn as a tier 1 elite while the Artifact of Honor is active.");
			honorEliteUmbras = ZenveVel.config.Bind("Artifact of Honor", "Elite Umbras", true, "Whether or not Artifact of Vengeance umbras are given a tier 1 elite equipment while the Artifact of Honor is active.");
			honorElitePlayers = ZenveVel.config.Bind("Artifact of Honor", "Elite Players", false, "Whether or not players start with a tier 1 elite equipment while the Artifact of Honor is active.");
			honorGildedAurelionite = ZenveVel.config.Bind("Artifact of Honor", "Gilded Aurelionite", true, "Whether or not ally Aurelionite spawns as a gilded elite while the Artifact of Honor is active.");
			honorGildedReliquary = ZenveVel.config.Bind("Artifact of Honor", "Gilded Artifact Reliquary", true, "Whether or not the Artifact Reliquary spawns as a gilded elite while the Artifact of Honor is active.");
			blacklistJson = ZenveVel.config.Bind("General", "Minion Item Blacklist", "\"all\":[\"MinorConstructOnKill\", \"DroneWeapons\", \"RoboBallBuddy\", \"FocusConvergence\", \"TitanGoldDuringTP\", \"TPHealingNova\", \"VoidMegaCrabItem\", \"BeetleGland\", \"WardOnLevel\", \"PhysicsProjectile\", \"DronesDropDynamite\"]", "What items shouldn't be inherited by all or specific minions. Format example: `\"internal_enemy_name_1\":[\"internal_item_name_1\",\"internal_item_name_2\"], \"internal_enemy_name_2\":[\"internal_item_name_3\",\"internal_item_name_4\"]`");
			// Editing the blacklist re-runs both parsers, so the ally Aurelionite list is rebuilt
			// as well.
			blacklistJson.SettingChanged += (obj, args) => {
				BlacklistChanged();
				AllyAurelioniteItemsChanged();
			};
			allyAurelioniteItemsJson = ZenveVel.config.Bind("General", "Ally Aurelionite Items", "\"GoldOnHurt\": 1, \"BonusGoldPackOnKill\": 5, \"Knurl\": 1",
				"What items ally Aurelionite should spawn with. Format example: `\"item_1_name:\" item_1_count, \"item_2_name:\" item_2_count`.\n\nThe logic for finding items from names is copied from DebugToolkit - names are not strict, unlike with the minion item blacklist, and approximate names will work.");
			// Editing the Aurelionite list re-parses only that setting.
			allyAurelioniteItemsJson.SettingChanged += (obj, args) => AllyAurelioniteItemsChanged();

			// Keeping every RiskOfOptions call inside RoOInit means those calls are only reached
			// when the soft dependency is actually loaded.
			if (rooEnabled) RoOInit();
		}

		/// <summary>
		/// Registers all twenty bound entries with the in-game settings menu; the icon comes from
		/// Assets.icon, so Assets.Init has to run first, as ZenveVel.Awake does.
		/// </summary>
		private static void RoOInit() {
			ModSettingsManager.AddOption(new CheckBoxOption(syncMinionItems));
			// Whole-number steps from 0 to 30 for the glacial slow duration multiplier.
			ModSettingsManager.AddOption(new StepSliderOption(glacialSlowDurationMult, new StepSliderConfig {
				min = 0f, max = 30f, increment = 1f
			}));
			ModSettingsManager.AddOption(new CheckBoxOption(glacialSkipExplosion));
			ModSettingsManager.AddOption(new CheckBoxOption(stygianInT2Pool));
			ModSettingsManager.AddOption(new CheckBoxOption(stygiansDisableHealing));
			ModSettingsManager.AddOption(new CheckBoxOption(twistedInflictsCripple));
			ModSettingsManager.AddOption(new CheckBoxOption(celestineBuffsSpeeds));
			ModSettingsManager.AddOption(new CheckBoxOption(stygiansDontKillPlayerMinions));
			ModSettingsManager.AddOption(new CheckBoxOption(mendingCanHealMending));
			ModSettingsManager.AddOption(new CheckBoxOption(mendingLifeSteal));
			ModSettingsManager.AddOption(new CheckBoxOption(collectiveSkipExplosion));
			ModSettingsManager.AddOption(new CheckBoxOption(honorEliteMinions));
			ModSettingsManager.AddOption(new CheckBoxOption(minionEliteBuffs));
			ModSettingsManager.AddOption(new CheckBoxOption(honorEliteUrchins));
			ModSettingsManager.AddOption(new CheckBoxOption(honorEliteUmbras));
			ModSettingsManager.AddOption(new CheckBoxOption(honorElitePlayers));
			ModSettingsManager.AddOption(new CheckBoxOption(honorGildedAurelionite));
			ModSettingsManager.AddOption(new CheckBoxOption(honorGildedReliquary));
			// The two text fields take the raw JSON bodies; changes made here reach the parsers
			// through the SettingChanged handlers bound in Init.
			ModSettingsManager.AddOption(new StringInputFieldOption(blacklistJson));
			ModSettingsManager.AddOption(new StringInputFieldOption(allyAurelioniteItemsJson));
			ModSettingsManager.SetModDescription("Various tweaks relating to elites, minions, and the Artifact of Honor.");
			ModSettingsManager.SetModIcon(Assets.icon);
		}

		/// <summary>
		/// Called from ZenveVel once RoR2Application reports that loading has finished; it applies
		/// the stored setting values a first time, since the SettingChanged handlers react only to
		/// later edits.
		/// </summary>
		public static void OnLoadFinished() {
			BlacklistChanged();
			AllyAurelioniteItemsChanged();
			EliteTweaks.SetStygianInT2Pool(stygianInT2Pool.Value);
		}
	}
}
