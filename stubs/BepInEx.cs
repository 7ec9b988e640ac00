// Stand-in for BepInEx: plug-in attributes, the chainloader's plug-in list, the log source and the config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx {
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute {
		public string GUID, Name, Version;

		public BepInPlugin(string GUID, string Name, string Version) {
			this.GUID = GUID;
			this.Name = Name;
			this.Version = Version;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute {
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

		public string DependencyGUID;
		public DependencyFlags Flags;

		public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) {
			this.DependencyGUID = DependencyGUID;
			this.Flags = Flags;
		}
	}

	/// <summary>
	/// Empty in this stub, unlike BepInEx, whose PluginInfo carries the plug-in's metadata,
	/// instance and location.
	/// </summary>
	public class PluginInfo { }

	// Logger and Config are made from the plug-in's own BepInPlugin attribute, as BepInEx does.
	public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour {
		protected ManualLogSource Logger { get; }
		protected ConfigFile Config { get; }

		protected BaseUnityPlugin() {
			BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
			Logger = new ManualLogSource(metadata.Name);
			Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"), true);
		}
	}
}

namespace BepInEx.Bootstrap {
	public static class Chainloader {
		public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
	}
}

namespace BepInEx.Logging {
	public class ManualLogSource {
		public string SourceName { get; }

		public ManualLogSource(string sourceName) {
			SourceName = sourceName;
		}

		/// <summary>
		/// Lines go straight to the console here, unlike BepInEx, which hands log events to its
		/// registered listeners.
		/// </summary>
		private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");

		public void LogDebug(object data) => Log("Debug", data);
		public void LogError(object data) => Log("Error", data);
		public void LogFatal(object data) => Log("Fatal", data);
		public void LogInfo(object data) => Log("Info", data);
		public void LogMessage(object data) => Log("Message", data);
		public void LogWarning(object data) => Log("Warning", data);
	}
}

namespace BepInEx.Configuration {
	public class ConfigDefinition {
		public string Section { get; }
		public string Key { get; }

		public ConfigDefinition(string section, string key) {
			Section = section;
			Key = key;
		}
	}

	public class ConfigDescription {
		public string Description { get; }

		public ConfigDescription(string description) {
			Description = description;
		}
	}

	public abstract class ConfigEntryBase {
		public ConfigFile ConfigFile { get; protected set; }
		public ConfigDefinition Definition { get; protected set; }
		public ConfigDescription Description { get; protected set; }
		public abstract string GetSerializedValue();
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase {
		private T value;

		public event EventHandler SettingChanged;

		internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T value, ConfigDescription description) {
			ConfigFile = file;
			Definition = definition;
			Description = description;
			this.value = value;
		}

		// Setting a new value saves the file and raises SettingChanged.
		public T Value {
			get => value;
			set {
				if (Equals(this.value, value)) return;
				this.value = value;
				ConfigFile.Save();
				SettingChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public override string GetSerializedValue() => value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	// A file of [Section] headers, "## description" lines and "key = value" lines.
	public class ConfigFile {
		private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
		private readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();

		public string ConfigFilePath { get; }

		public ConfigFile(string configPath, bool saveOnInit) {
			ConfigFilePath = Path.GetFullPath(configPath);
			if (File.Exists(ConfigFilePath)) {
				Read();
			} else if (saveOnInit) {
				Save();
			}
		}

		private void Read() {
			string section = "";
			foreach (string line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim())) {
				if (line.StartsWith("[") && line.EndsWith("]")) {
					section = line.Substring(1, line.Length - 2);
				} else if (!line.StartsWith("#") && line.Contains('=')) {
					int split = line.IndexOf('=');
					saved[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
				}
			}
		}

		/// <summary>
		/// Each call adds a new entry here, even for a section and key already bound, unlike
		/// BepInEx, which returns the entry bound before.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
			T value = saved.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
			ConfigEntry<T> entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), value, new ConfigDescription(description));
			entries.Add(entry);
			Save();
			return entry;
		}

		public void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
			using StreamWriter writer = new StreamWriter(ConfigFilePath);
			foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Definition.Section)) {
				writer.WriteLine($"[{section.Key}]");
				foreach (ConfigEntryBase entry in section) {
					writer.WriteLine();
					// Only the description and value are written here, whereas BepInEx also writes
					// each setting's type and default value as comment lines.
					foreach (string line in entry.Description.Description.Split('\n')) writer.WriteLine("## " + line);
					writer.WriteLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}");
				}
				writer.WriteLine();
			}
		}
	}
}
