// Stand-in for R2API's RecalculateStatsAPI: after the game's CharacterBody.RecalculateStats, the handlers' additions
// scale the body's attack and move speed.
using HarmonyLib;
using RoR2;

namespace R2API {
	public static class RecalculateStatsAPI {
		/// <summary>
		/// Only two of R2API's stat fields exist here; the real args also carry health, damage and
		/// more.
		/// </summary>
		public class StatHookEventArgs {
			public float attackSpeedMultAdd;
			public float moveSpeedMultAdd;
		}

		public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

		private static StatHookEventHandler handlers;

		public static event StatHookEventHandler GetStatCoefficients {
			add {
				if (handlers == null) {
					new Harmony("R2API.RecalculateStats").Patch(typeof(CharacterBody).GetMethod(nameof(CharacterBody.RecalculateStats)), postfix: new HarmonyMethod(typeof(RecalculateStatsAPI), nameof(Apply)));
				}
				handlers += value;
			}
			remove => handlers -= value;
		}

		private static void Apply(CharacterBody __instance) {
			StatHookEventArgs args = new StatHookEventArgs();
			handlers?.Invoke(__instance, args);
			__instance.attackSpeed *= 1f + args.attackSpeedMultAdd;
			__instance.moveSpeed *= 1f + args.moveSpeedMultAdd;
		}
	}
}
