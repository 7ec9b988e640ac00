using BepInEx;
using UnityEngine;

namespace ZenveVel
{
    /// <summary>
    /// Loads the embedded asset bundle once at startup; Options reads icon from here, so Init must
    /// run before the settings menu is built.
    /// </summary>
    public class Assets
    {
        public static AssetBundle assetBundle;
        public static Sprite icon;

        public static void Init()
        {
            GetAssetBundle();
            icon = assetBundle.LoadAsset<Sprite>("icon");
        }

        private static void GetAssetBundle()
        {
            using (var assetStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ZenveVel.zenvevel"))
            {
                // A missing resource leaves assetBundle null, and the LoadAsset call in Init then
                // throws.
                if (assetStream != null)
                {
                    assetBundle = AssetBundle.LoadFromStream(assetStream);
                }
            }
        }
    }
}
