// Stand-in for the game methods that the plug-in hooks. Each holds the IL shape its hook looks for and plays the one
// game rule the hook changes; they are built optimised and never inlined, so every patch takes effect.
using System;
using System.Runtime.CompilerServices;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2 {
	public class GlobalEventManager : MonoBehaviour {
		public static readonly GlobalEventManager instance = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
		public static readonly GameObject iceExplosionPrefab = new GameObject("AffixWhiteExplosion");

		// On-hit effects of the attacker's affixes: Malachite disables healing, Glacial slows, life steal heals.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ProcessHitEnemy(DamageInfo damageInfo, GameObject victim) {
			CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
			CharacterBody victimBody = victim.GetComponent<CharacterBody>();
			if (attackerBody.HasBuff(RoR2Content.Buffs.AffixPoison) || damageInfo.poisonOnHit) {
				victimBody.AddTimedBuff(RoR2Content.Buffs.HealingDisabled, 8f * damageInfo.procCoefficient);
			}
			if (attackerBody.HasBuff(RoR2Content.Buffs.AffixWhite)) {
				int slowStacks = 1;
				victimBody.AddTimedBuff(RoR2Content.Buffs.Slow80, 1.5f * damageInfo.procCoefficient * slowStacks);
			}
			if (attackerBody.HasBuff(RoR2Content.Buffs.LifeSteal)) {
				float lifeSteal = damageInfo.damage * 0.2f;
				attackerBody.healthComponent.Heal(lifeSteal, damageInfo.procChainMask);
			}
			ProcDeathMark(victimBody);
		}

		// Death Mark is not played here.
		public static void ProcDeathMark(CharacterBody victimBody) { }

		// A Glacial victim leaves an ice explosion; a Malachite victim leaves an urchin on its team.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnCharacterDeath(DamageReport damageReport) {
			CharacterBody victimBody = damageReport.victimBody;
			if (victimBody.HasBuff(RoR2Content.Buffs.AffixWhite)) {
				FireProjectileInfo explosion = default;
				explosion.projectilePrefab = iceExplosionPrefab;
				explosion.owner = victimBody.gameObject;
				ProjectileManager.instance.FireProjectile(explosion);
			}
			if (victimBody.HasBuff(RoR2Content.Buffs.AffixPoison)) {
				GameObject urchinObject = CharacterMaster.Instantiate("Prefabs/CharacterMasters/UrchinTurretMaster");
				CharacterMaster urchinMaster = urchinObject.GetComponent<CharacterMaster>();
				urchinMaster.teamIndex = victimBody.teamComponent.teamIndex;
				urchinMaster.SpawnBody("UrchinTurretBody");
			}
		}
	}

	public class HealthComponent : MonoBehaviour {
		public CharacterBody body;
		public float health = 100f, fullHealth = 100f;

		public float combinedHealthFraction => health / fullHealth;

		// Healing does nothing while HealingDisabled lasts.
		public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true) {
			if (body.HasBuff(RoR2Content.Buffs.HealingDisabled)) return 0f;
			float healed = Math.Min(amount, fullHealth - health);
			health += healed;
			return healed;
		}

		// A Perfected attacker cripples. The death is reported through a lambda that captures the attacker, which
		// makes attackerBody a field of a display class.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TakeDamageProcess(DamageInfo damageInfo) {
			CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
			Action reportDeath = () => GlobalEventManager.instance.OnCharacterDeath(new DamageReport { victimBody = body, attackerBody = attackerBody });
			if (attackerBody.HasBuff(RoR2Content.Buffs.AffixLunar)) {
				body.AddTimedBuff(RoR2Content.Buffs.Cripple, 3f * damageInfo.procCoefficient);
			}
			health -= damageInfo.damage;
			if (health <= 0f) reportDeath();
		}
	}

	// A Mending elite's healing of the allies near it, except Mending ones.
	public class HealNearbyController : MonoBehaviour {
		public HurtBox[] nearbyHurtBoxes = Array.Empty<HurtBox>();
		public float healFraction = 0.1f;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Tick() {
			foreach (HurtBox hurtBox in nearbyHurtBoxes) {
				if (hurtBox.healthComponent.body.HasBuff(DLC1Content.Buffs.EliteEarth)) continue;
				hurtBox.healthComponent.Heal(hurtBox.healthComponent.fullHealth * healFraction, default);
			}
		}
	}

	// A Collective elite's death explosion, fired both in the death chain and on the death itself.
	public class AffixCollectiveAttachmentBehaviour : MonoBehaviour {
		public static readonly GameObject explosionPrefab = new GameObject("AffixCollectiveExplosion");

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DeathChainUpdate() {
			FireProjectileInfo chainExplosion = default;
			chainExplosion.projectilePrefab = explosionPrefab;
			ProjectileManager.instance.FireProjectile(chainExplosion);
			Util.PlaySound("Play_affix_collective_chain", gameObject);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void HandleDeath() {
			FireProjectileInfo deathExplosion = default;
			deathExplosion.owner = gameObject;
			ProjectileManager.instance.FireProjectile(deathExplosion);
			Util.PlaySound("Play_affix_collective_death", gameObject);
		}
	}

	// When a body loses the Stygian affix, the minions of its master die.
	public class NetworkedAffixDeathBehaviour : MonoBehaviour {
		public CharacterBody attachedBody;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void KillAllGhostsServer() {
			if (attachedBody) {
				foreach (CharacterMaster minion in CharacterMaster.instancesList) {
					if (minion.GetComponent<MinionOwnership>().ownerMaster == attachedBody.master) minion.body.healthComponent.health = 0f;
				}
			}
		}
	}

	public class CombatDirector : MonoBehaviour {
		public class EliteTierDef {
			public EliteDef[] eliteTypes;

			public EliteDef GetRandomAvailableEliteDef(Xoroshiro128Plus rng) => eliteTypes[rng.RangeInt(0, eliteTypes.Length)];
		}

		public static EliteTierDef[] eliteTiers;

		public static bool IsEliteOnlyArtifactActive() => Run.instance && Run.instance.eliteOnlyArtifactEnabled;
	}

	// An umbra of a player joins the invasion's combat squad.
	public class DoppelgangerInvasionManager : MonoBehaviour {
		public static readonly CombatSquad combatSquad = new CombatSquad();

		public static void CreateDoppelganger(CharacterMaster srcCharacterMaster) {
			new SpawnCard { prefabPath = "Prefabs/CharacterMasters/DoppelgangerMaster", bodyName = srcCharacterMaster.body.name.Replace("(Clone)", "") }.Spawn(TeamIndex.Monster, result => {
				combatSquad.AddMember(result.spawnedInstance.GetComponent<CharacterMaster>());
			});
		}
	}

	// The ally Aurelionite of Halcyon Seeds, boosted by the seeds the team holds.
	public class GoldTitanManager : MonoBehaviour {
		public static bool TryStartChannelingTitansServer(int seedCount) {
			float currentBoostHpCoefficient = seedCount;
			float currentBoostDamageCoefficient = 0.5f * seedCount;
			new SpawnCard { prefabPath = "Prefabs/CharacterMasters/TitanGoldAllyMaster", bodyName = "TitanGoldBody" }.Spawn(TeamIndex.Player, OnSpawnedServer);
			return true;

			void OnSpawnedServer(SpawnCard.SpawnResult result) {
				Inventory inventory = result.spawnedInstance.GetComponent<CharacterMaster>().inventory;
				inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, Mathf.RoundToInt(currentBoostHpCoefficient * 10f));
				inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, Mathf.RoundToInt(currentBoostDamageCoefficient * 10f));
			}
		}
	}
}

namespace EntityStates {
	public class EntityState {
		public RoR2.CharacterBody characterBody;

		public RoR2.HealthComponent healthComponent => characterBody.healthComponent;

		public virtual void OnEnter() { }
	}
}

namespace EntityStates.ArtifactShell {
	// The Artifact Reliquary waiting for the Artifact Key.
	public class WaitForKey : EntityState {
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnEnter() {
			base.OnEnter();
		}
	}
}
