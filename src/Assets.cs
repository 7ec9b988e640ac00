using System.IO;
using System.Reflection;
using UnityEngine;

namespace ZenveVel {
	public class Assets {
		public static AssetBundle assetBundle;
		public static Sprite icon;

		public static void Init() {
			GetAssetBundle();
			icon = assetBundle.LoadAsset<Sprite>("icon");
		}

		/// <summary>
		/// Init needs the embedded resource named "&lt;assembly name&gt;.zenvevel"; without it
		/// assetBundle stays null.
		/// </summary>
		private static void GetAssetBundle() {
			string baseName = Assembly.GetExecutingAssembly().GetName().Name;
			using (Stream bundleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{baseName}.zenvevel")) {
				if (bundleStream != null) {
					assetBundle = AssetBundle.LoadFromStream(bundleStream);
				}
			}
		}
	}
}
