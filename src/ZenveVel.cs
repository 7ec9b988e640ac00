using BepInEx;
using System.Reflection;
using ZenveVel.Tweaks;

namespace ZenveVel {
	[BepInDependency("com.bepis.r2api.recalculatestats")]
	[BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
	// This attribute is required, and lists metadata for your plugin.
	[BepInPlugin(PluginGUID, PluginName, PluginVersion)]

	// This is the main declaration of our plugin class.
	// BepInEx searches for all classes inheriting from BaseUnityPlugin to initialize on startup.
	public class ZenveVel : BaseUnityPlugin {
		// The Plugin GUID should be a unique ID for this plugin,
		// which is human readable (as it is used in places like the config).
		public const string PluginGUID = PluginAuthor + "." + PluginName;
		/// <summary>
		/// The GUID is built from author and name and also names the config file. Changing either
		/// starts users on fresh settings.
		/// </summary>
		public const string PluginAuthor = "milalor";
		public const string PluginName = "ZenveVel";
		public const string PluginVersion = "1.2.0";

		public static BepInEx.Configuration.ConfigFile config;
		public static BaseUnityPlugin plugin;

		/// <summary>
		/// DeclaredOnly limits reflection lookups to members declared on the exact type, excluding
		/// inherited ones.
		/// </summary>
		public const BindingFlags allFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

		// The Awake() method is run at the very start when the game is initialized.
		public void Awake() {
			// Logging is set up first so every later init step can log.
			Log.Init(Logger);

			// Options.Init binds through these statics, so they must be set before it runs.
			config = Config;
			plugin = this;

			// Must precede Options.Init, whose settings menu uses the icon.
			Assets.Init();

			Options.Init();

			HonorTweaks.Init();
			
			EliteTweaks.Init();

			SyncItems.Init();

			RoR2.RoR2Application.onLoadFinished += OnLoadFinished;
		}

		private void OnLoadFinished() {
			Options.OnLoadFinished();
		}
	}
}
