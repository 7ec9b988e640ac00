// Stand-in for the MMHOOK assembly that HookGen generates from the game: an IL.* event modifies its method through
// HookEndpointManager.Modify, an On.* event hooks it through HookEndpointManager.Add.
using System;
using System.Reflection;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;

namespace IL.RoR2 {
	internal static class HookGen {
		internal static void Modify(Type type, string method, Delegate manipulator) =>
			HookEndpointManager.Modify(type.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static), manipulator);
	}

	public static class GlobalEventManager {
		/// <summary>
		/// Removing a manipulator throws in this stub, unlike the generated MMHOOK events, whose
		/// remove undoes the change through HookEndpointManager.
		/// </summary>
		public static event ILContext.Manipulator ProcessHitEnemy { add => HookGen.Modify(typeof(global::RoR2.GlobalEventManager), nameof(ProcessHitEnemy), value); remove => throw new NotSupportedException(); }
		public static event ILContext.Manipulator OnCharacterDeath { add => HookGen.Modify(typeof(global::RoR2.GlobalEventManager), nameof(OnCharacterDeath), value); remove => throw new NotSupportedException(); }
	}

	public static class NetworkedAffixDeathBehaviour {
		public static event ILContext.Manipulator KillAllGhostsServer { add => HookGen.Modify(typeof(global::RoR2.NetworkedAffixDeathBehaviour), nameof(KillAllGhostsServer), value); remove => throw new NotSupportedException(); }
	}

	public static class AffixCollectiveAttachmentBehaviour {
		public static event ILContext.Manipulator DeathChainUpdate { add => HookGen.Modify(typeof(global::RoR2.AffixCollectiveAttachmentBehaviour), nameof(DeathChainUpdate), value); remove => throw new NotSupportedException(); }
		public static event ILContext.Manipulator HandleDeath { add => HookGen.Modify(typeof(global::RoR2.AffixCollectiveAttachmentBehaviour), nameof(HandleDeath), value); remove => throw new NotSupportedException(); }
	}

	public static class HealthComponent {
		public static event ILContext.Manipulator TakeDamageProcess { add => HookGen.Modify(typeof(global::RoR2.HealthComponent), nameof(TakeDamageProcess), value); remove => throw new NotSupportedException(); }
	}

	public static class HealNearbyController {
		public static event ILContext.Manipulator Tick { add => HookGen.Modify(typeof(global::RoR2.HealNearbyController), nameof(Tick), value); remove => throw new NotSupportedException(); }
	}
}

namespace On.EntityStates.ArtifactShell {
	public static class WaitForKey {
		public delegate void orig_OnEnter(global::EntityStates.ArtifactShell.WaitForKey self);
		public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.ArtifactShell.WaitForKey self);

		public static event hook_OnEnter OnEnter { add => HookEndpointManager.Add(typeof(global::EntityStates.ArtifactShell.WaitForKey).GetMethod(nameof(OnEnter)), value); remove => throw new NotSupportedException(); }
	}
}
