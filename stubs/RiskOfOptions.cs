// Stand-in for RiskOfOptions: the in-game settings menu is not drawn; ModSettingsManager keeps what is added to it.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions {
	public static class ModSettingsManager {
		public static readonly List<BaseOption> options = new List<BaseOption>();
		public static string description;
		public static Sprite icon;

		public static void AddOption(BaseOption option) => options.Add(option);
		public static void SetModDescription(string modDescription) => description = modDescription;
		public static void SetModIcon(Sprite modIcon) => icon = modIcon;
	}
}

namespace RiskOfOptions.OptionConfigs {
	/// <summary>
	/// RiskOfOptions' slider config also has a format string and the base config fields; this stub
	/// leaves them out.
	/// </summary>
	public class StepSliderConfig {
		public float min, max, increment;
	}
}

namespace RiskOfOptions.Options {
	public abstract class BaseOption {
		public ConfigEntryBase entry;
	}

	public class CheckBoxOption : BaseOption {
		public CheckBoxOption(ConfigEntry<bool> configEntry) {
			entry = configEntry;
		}
	}

	public class StepSliderOption : BaseOption {
		public StepSliderConfig config;

		public StepSliderOption(ConfigEntry<float> configEntry, StepSliderConfig config) {
			entry = configEntry;
			this.config = config;
		}
	}

	public class StringInputFieldOption : BaseOption {
		public StringInputFieldOption(ConfigEntry<string> configEntry) {
			entry = configEntry;
		}
	}
}
