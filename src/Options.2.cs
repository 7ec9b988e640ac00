using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;

namespace ZenveVel
{
    public class Options
    {
        private static bool? _rooEnabled;
        /// <summary>
        /// Checked once and cached, since the plugin list does not change after the chainloader has
        /// run.
        /// </summary>
        public static bool rooEnabled
        {
            get
            {
                if (!_rooEnabled.HasValue)
                {
                    _rooEnabled = Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions");
                }

                return _rooEnabled.Value;
            }
        }

        public static ConfigEntry<bool> syncMinionItems { get; set; }
        public static ConfigEntry<bool> honorEliteMinions { get; set; }
        public static ConfigEntry<bool> honorEliteUrchins { get; set; }
        public static ConfigEntry<bool> honorEliteUmbras { get; set; }
        public static ConfigEntry<bool> honorElitePlayers { get; set; }
        public static ConfigEntry<bool> honorGildedAurelionite { get; set; }
        public static ConfigEntry<bool> honorGildedReliquary { get; set; }
        public static ConfigEntry<bool> minionEliteBuffs { get; set; }
        public static ConfigEntry<float> glacialSlowDurationMult { get; set; }
        public static ConfigEntry<bool> glacialExplosion { get; set; }
        public static ConfigEntry<string> blacklistJson { get; set; }
        public static ConfigEntry<string> allyAurelioniteItemsJson { get; set; }

        /// <summary>
        /// Rebuilds the minion blacklist from the setting; on failure the custom list is switched
        /// off rather than left half-built.
        /// </summary>
        private static void BlacklistChanged()
        {
            try
            {
                // The setting stores only the body of a JSON object, so braces are added here; an
                // empty value parses as an empty map.
                Dictionary<string, string[]> parsed = JsonConvert.DeserializeObject<Dictionary<string, string[]>>("{" + blacklistJson.Value + "}");
                Tweaks.SyncItems.blacklist = Tweaks.SyncItems.GenerateBlacklist(parsed);
                Log.Info("Blacklist valid!");
                Tweaks.SyncItems.useCustomBlacklist = true;
            }
            catch (Exception e)
            {
                // Parse errors are expected while the user is still typing, so they only warn;
                // anything else is logged in full.
                if (e is JsonReaderException || e is JsonSerializationException)
                {
                    Log.Warning("Blacklist currently invalid!");
                }
                else
                {
                    Log.Error(e.ToString());
                }
                Tweaks.SyncItems.useCustomBlacklist = false;
            }
        }

        /// <summary>
        /// Same pattern as the blacklist: a failed parse turns off the ally item grant instead of
        /// keeping a stale list.
        /// </summary>
        private static void AllyAurelioniteItemsChanged()
        {
            try
            {
                // Values must be whole numbers, for example "Knurl": 1 gives one Knurl.
                Dictionary<string, int> parsed = JsonConvert.DeserializeObject<Dictionary<string, int>>("{" + allyAurelioniteItemsJson.Value + "}");
                Tweaks.HonorTweaks.allyAurelioniteItems = Tweaks.HonorTweaks.GenerateAllyAurelioniteItems(parsed);
                Log.Info("Item list valid!");
                Tweaks.HonorTweaks.giveAurelioniteItems = true;
            }
            catch (Exception e)
            {
                if (e is JsonReaderException || e is JsonSerializationException)
                {
                    Log.Warning("Item list currently invalid!");
                }
                else
                {
                    Log.Error(e.ToString());
                }
                Tweaks.HonorTweaks.giveAurelioniteItems = false;
            }
        }

        /// <summary>
        /// Binding order sets the config file layout; the settings menu is only built when the
        /// optional menu plugin is loaded.
        /// </summary>
        public static void Init()
        {
            syncMinionItems = ZenveVel.config.Bind("General", "Sync Minion Items", true, "Whether or not minions share most of their owner's items (like Engi turrets).");
            glacialSlowDurationMult = ZenveVel.config.Bind("General", "Glacial Slow Duration Multiplier", 2.0f, "A multiplier for how long glacial elites inflict the slow debuff for. At a multiplier of 1, the slow lasts for 1.5s, scaled by proc coefficient.");
            glacialExplosion = ZenveVel.config.Bind("General", "Glacial Explosion", false, "Whether or not glacial elites should generate the freeze explosion on death.");
            honorEliteMinions = ZenveVel.config.Bind("Artifact of Honor", "Elite Minions", true, "Whether or not minions spawn as a tier 1 elite while the Artifact of Honor is active.");
            minionEliteBuffs = ZenveVel.config.Bind("Artifact of Honor", "Elite Minion Stat Buffs", true, "Whether or not minions spawning as a tier 1 elites also acquire the elite stat buff while the Artifact of Honor is active.");
            honorEliteUrchins = ZenveVel.config.Bind("Artifact of Honor", "Elite Urchins", true, "Whether or not malachite urchins spawn as a tier 1 elite while the Artifact of Honor is active.");
            honorEliteUmbras = ZenveVel.config.Bind("Artifact of Honor", "Elite Umbras", true, "Whether or not Artifact of Vengeance umbras are given a tier 1 elite equipment while the Artifact of Honor is active.");
            honorElitePlayers = ZenveVel.config.Bind("Artifact of Honor", "Elite Players", false, "Whether or not players start with a tier 1 elite equipment while the Artifact of Honor is active.");
            honorGildedAurelionite = ZenveVel.config.Bind("Artifact of Honor", "Gilded Aurelionite", true, "Whether or not ally Aurelionite spawns as a gilded elite while the Artifact of Honor is active.");
            honorGildedReliquary = ZenveVel.config.Bind("Artifact of Honor", "Gilded Artifact Reliquary", true, "Whether or not the Artifact Reliquary spawns as a gilded elite while the Artifact of Honor is active.");
            blacklistJson = ZenveVel.config.Bind("General", "Minion Item Blacklist", "\"all\":[\"MinorConstructOnKill\", \"DroneWeapons\", \"RoboBallBuddy\", \"FocusConvergence\", \"TitanGoldDuringTP\", \"TPHealingNova\", \"VoidMegaCrabItem\", \"BeetleGland\", \"WardOnLevel\", \"PhysicsProjectile\", \"DronesDropDynamite\"]", "What items shouldn't be inherited by all or specific minions. Format example: `\"internal_enemy_name_1\":[\"internal_item_name_1\",\"internal_item_name_2\"], \"internal_enemy_name_2\":[\"internal_item_name_3\",\"internal_item_name_4\"]`");
            // A blacklist change also reparses the ally item list, so both lists are rebuilt
            // against the same state.
            blacklistJson.SettingChanged += (obj, args) =>
            {
                BlacklistChanged();
                AllyAurelioniteItemsChanged();
            };
            allyAurelioniteItemsJson = ZenveVel.config.Bind("General", "Ally Aurelionite Items", "\"GoldOnHurt\": 1, \"BonusGoldPackOnKill\": 5, \"Knurl\": 1", "What items ally Aurelionite should spawn with. Format example: `\"item_1_name:\" item_1_count, \"item_2_name:\" item_2_count`.\n\nThe logic for finding items from names is copied from DebugToolkit - names are not strict, unlike with the minion item blacklist, and approximate names will work.");
            allyAurelioniteItemsJson.SettingChanged += (obj, args) => AllyAurelioniteItemsChanged();

            // Guarding the call keeps RiskOfOptions types out of reach when that soft dependency
            // is absent.
            if (rooEnabled)
            {
                RoOInit();
            }
        }

        private static void RoOInit()
        {
            ModSettingsManager.AddOption(new CheckBoxOption(syncMinionItems));
            // The slider runs from 0 to 30 in whole steps; a value of 0 leaves no slow at all.
            ModSettingsManager.AddOption(new StepSliderOption(glacialSlowDurationMult, new StepSliderConfig{ min=0f, max=30f, increment=1f }));
            ModSettingsManager.AddOption(new CheckBoxOption(glacialExplosion));
            ModSettingsManager.AddOption(new CheckBoxOption(honorEliteMinions));
            ModSettingsManager.AddOption(new CheckBoxOption(minionEliteBuffs));
            ModSettingsManager.AddOption(new CheckBoxOption(honorEliteUrchins));
            ModSettingsManager.AddOption(new CheckBoxOption(honorEliteUmbras));
            ModSettingsManager.AddOption(new CheckBoxOption(honorElitePlayers));
            ModSettingsManager.AddOption(new CheckBoxOption(honorGildedAurelionite));
            ModSettingsManager.AddOption(new CheckBoxOption(honorGildedReliquary));
            ModSettingsManager.AddOption(new StringInputFieldOption(blacklistJson, new InputFieldConfig()));
            ModSettingsManager.AddOption(new StringInputFieldOption(allyAurelioniteItemsJson, new InputFieldConfig()));

            ModSettingsManager.SetModDescription("Various tweaks relating to elites, minions, and the Artifact of Honor.");
            // Needs Assets.Init to have run first, or the icon is null.
            ModSettingsManager.SetModIcon(Assets.icon);
        }

        /// <summary>
        /// Parsing waits until the game has finished loading, because item names resolve through
        /// the catalogs filled during load.
        /// </summary>
        public static void OnLoadFinished()
        {
            BlacklistChanged();
            AllyAurelioniteItemsChanged();
        }
    }
}
