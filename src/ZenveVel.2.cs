using BepInEx;
using BepInEx.Configuration;
using MonoMod.RuntimeDetour;
using UnityEngine;
using RoR2;
using HG.Reflection;

namespace ZenveVel
{
    /// <summary>
    /// R2API modules are required; RiskOfOptions is optional and detected at runtime.
    /// </summary>
    [BepInDependency("com.bepis.r2api.items", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class ZenveVel : BaseUnityPlugin
    {
        public const string PluginGUID = "milalor.ZenveVel";
        public const string PluginAuthor = "milalor";
        public const string PluginName = "ZenveVel";
        public const string PluginVersion = "1.1.1";
        public static ConfigFile config;
        public static BaseUnityPlugin plugin;

        // The Awake() method is run at the very start when the game is initialized.
        public void Awake()
        {
            // Order matters: logging first, then config and assets, since Options uses both and
            // the tweaks read the options.
            Log.Init(Logger);
            config = Config;
            plugin = this;
            Assets.Init();
            Options.Init();
            Tweaks.HonorTweaks.Init();
            Tweaks.SyncItems.Init();
            // Settings are parsed only after the item catalog exists; parsing them in Awake would
            // find no items.
            RoR2Application.onLoadFinished += OnLoadFinished;
        }

        private void OnLoadFinished()
        {
            Options.OnLoadFinished();
        }
    }
}
