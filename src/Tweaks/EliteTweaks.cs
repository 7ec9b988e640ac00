/*
 * Changes how elites behave by rewriting the IL of several game methods and adding a stat hook.
 * Init registers each hook. Each IL hook looks for an instruction pattern and inserts a delegate.
 * The delegate reads an Options value on every call, so changing a setting needs no re-hooking.
 * When a pattern is not found, the hook logs an error and emits nothing. SetStygianInT2Pool
 * separately edits the combat director's elite tier arrays.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using RoR2;
using HG;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using R2API;
using RoR2.Projectile;

namespace ZenveVel.Tweaks {
	public static class EliteTweaks {
		/// <summary>
		/// Subscribes with +=, so calling it twice would apply every hook twice. ProcessHitEnemy
		/// receives three separate manipulators.
		/// </summary>
		public static void Init() {
			IL.RoR2.GlobalEventManager.ProcessHitEnemy += StygianDisablesHealing;
			IL.RoR2.NetworkedAffixDeathBehaviour.KillAllGhostsServer += StygianAdjustKillMinionsBehaviour;
			IL.RoR2.AffixCollectiveAttachmentBehaviour.DeathChainUpdate += CollectiveSkipExplosion;
			IL.RoR2.AffixCollectiveAttachmentBehaviour.HandleDeath += CollectiveSkipExplosion;
			IL.RoR2.GlobalEventManager.OnCharacterDeath += GlacialSkipExplosion;
			IL.RoR2.GlobalEventManager.ProcessHitEnemy += GlacialAdjustSlow;
			IL.RoR2.HealthComponent.TakeDamageProcess += TwistedInflictsCripple;
			IL.RoR2.HealNearbyController.Tick += MendingCanHealMending;
			IL.RoR2.GlobalEventManager.ProcessHitEnemy += MendingLifeSteal;
			RecalculateStatsAPI.GetStatCoefficients += CelestineBuffsSpeeds;
		}

		/// <summary>
		/// Matches the life-steal check only to learn which local holds the attacker body and which
		/// argument holds the DamageInfo. It then inserts a heal after the ProcDeathMark call. That
		/// heal is 10% of the hit's damage, so a 200 damage hit heals 20, passed with nonRegen and
		/// the hit's proc chain mask.
		/// </summary>
		private static void MendingLifeSteal(ILContext il) {
			Action<CharacterBody, DamageInfo> MendingHealing = (body, damageInfo) => {
				if(Options.mendingLifeSteal.Value && body.HasBuff(DLC1Content.Buffs.EliteEarth)) {
					body.healthComponent.Heal(0.1f * damageInfo.damage, damageInfo.procChainMask, nonRegen: true);
				}
			};
			ILCursor c = new ILCursor(il);
			int bodyLoc = 0;
			int damageInfoArg = 0;
			if(c.TryGotoNext(MoveType.Before,
				x => x.MatchLdloc(out bodyLoc),
				x => x.MatchLdsfld(typeof(RoR2Content.Buffs), nameof(RoR2Content.Buffs.LifeSteal)),
				x => x.MatchCallOrCallvirt<CharacterBody>(nameof(CharacterBody.HasBuff)),
				x => x.MatchBrfalse(out _),
				x => x.MatchLdarg(out damageInfoArg))) {
				// Rewinds so the ProcDeathMark search starts at the method's beginning rather than
				// at the life-steal match.
				c.Goto(0, MoveType.Before);
				if(c.TryGotoNext(MoveType.After,
					x => x.MatchCallOrCallvirt(typeof(GlobalEventManager), nameof(GlobalEventManager.ProcDeathMark)))) {
					c.Emit(OpCodes.Ldloc, bodyLoc);
					c.Emit(OpCodes.Ldarg, damageInfoArg);
					c.EmitDelegate(MendingHealing);
				} else {
					Log.Error("Part 2 of MendingLifeSteal IL hook failed! Mending elites will not have life steal.");
				}
			} else {
				Log.Error("Part 1 of MendingLifeSteal IL hook failed! Mending elites will not have life steal.");
			}
		}

		/// <summary>
		/// The six matched instructions skip targets that already carry EliteEarth. A delegate call
		/// is inserted before them, and when the option is on it branches past all six, so those
		/// targets can be healed too.
		/// </summary>
		private static void MendingCanHealMending(ILContext il) {
			Func<bool> MayApplyAffix = () => {
				return Options.mendingCanHealMending.Value;
			};
			ILCursor c = new ILCursor(il);
			ILLabel retAddress = c.DefineLabel();
			if(c.TryGotoNext(MoveType.Before,
				x => x.MatchLdloc(out _),
				x => x.MatchLdfld<HurtBox>(nameof(HurtBox.healthComponent)),
				x => x.MatchLdfld<HealthComponent>(nameof(HealthComponent.body)),
				x => x.MatchLdsfld(typeof(DLC1Content.Buffs), nameof(DLC1Content.Buffs.EliteEarth)),
				x => x.MatchCallOrCallvirt<CharacterBody>(nameof(CharacterBody.HasBuff)),
				x => x.MatchBrtrue(out _))) {
				c.EmitDelegate(MayApplyAffix);
				c.Emit(OpCodes.Brtrue, retAddress);
				// Moves past exactly the six matched instructions. The label therefore lands on
				// the instruction that follows the original brtrue.
				c.Index += 6;
				c.MarkLabel(retAddress);
			} else {
				Log.Error("MendingCanHealMending IL hook failed! Mending elites cannot heal each other.");
			}
		}

		/// <summary>
		/// Applies to the Haunted elite itself and to bodies with the recipient buff. The values
		/// are additive multiplier bonuses, so a multiplier of 1 becomes 1.2.
		/// </summary>
		private static void CelestineBuffsSpeeds(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args) {
			if(!body)
				return;

			if(Options.celestineBuffsSpeeds.Value && (body.HasBuff(RoR2Content.Buffs.AffixHaunted) || body.HasBuff(RoR2Content.Buffs.AffixHauntedRecipient))) {
				args.attackSpeedMultAdd += 0.2f;
				args.moveSpeedMultAdd += 0.2f;
			}
		}

		/// <summary>
		/// Inserts a check ahead of the AffixLunar test. When the attacker has EliteBead, control
		/// jumps straight to the code that runs when that test passes, so these attackers share the
		/// lunar elite's on-hit effect.
		/// </summary>
		private static void TwistedInflictsCripple(ILContext il) {
			Func<CharacterBody, bool> HasTwisted = (body) => {
				return Options.twistedInflictsCripple.Value && body.HasBuff(DLC2Content.Buffs.EliteBead);
			};
			ILCursor c = new ILCursor(il);
			ILLabel retAddress = c.DefineLabel();
			int displayClassLoc = 0;
			// The attacker body is read from a nested type of HealthComponent that has an
			// attackerBody field, found by reflection. If no such type exists, the field is null
			// and the hook logs an error without searching.
			FieldInfo attackerField = typeof(HealthComponent).GetNestedTypes(ZenveVel.allFlags)?.FirstOrDefault(x => x.GetField("attackerBody") != null)?.GetField("attackerBody");
			if(attackerField != null && c.TryGotoNext(MoveType.Before,
				x => x.MatchLdloc(out displayClassLoc),
				x => x.MatchLdfld(attackerField),
				x => x.MatchLdsfld(typeof(RoR2Content.Buffs), nameof(RoR2Content.Buffs.AffixLunar)),
				x => x.MatchCallOrCallvirt<CharacterBody>(nameof(CharacterBody.HasBuff)),
				x => x.MatchBrfalse(out _))) {
				c.Emit(OpCodes.Ldloc, displayClassLoc);
				c.Emit(OpCodes.Ldfld, attackerField);
				c.EmitDelegate(HasTwisted);
				c.Emit(OpCodes.Brtrue, retAddress);
				// Skips the five matched instructions, so the label sits on the first instruction
				// reached when the AffixLunar check passes.
				c.Index += 5;
				c.MarkLabel(retAddress);
			} else {
				Log.Error("TwistedInflictsCripple IL hook failed! Twisted elites cannot apply cripple on hit.");
			}
		}

		private static void CollectiveSkipExplosion(ILContext il) {
			Func<bool> ShouldSkip = () => Options.collectiveSkipExplosion.Value;
			ILCursor c = new ILCursor(il);
			// We need to be earlier than (before) PlaySound or we dont return early enough for the FireProjectileInfo to be set
			// thus we need to mark that sound call for later
			if(c.TryGotoNext(MoveType.After,
				x => x.MatchCallOrCallvirt(typeof(Util), nameof(Util.PlaySound)))) {
				// The label marks the instruction right after PlaySound. It becomes the jump
				// target for the skip branch inserted below.
				ILLabel retAddress = c.MarkLabel();
				c.Goto(0);
				if(c.TryGotoNext(MoveType.Before,
					x => x.MatchInitobj<FireProjectileInfo>())) {
					// When the option is on, execution branches from just before the
					// FireProjectileInfo initialisation to after PlaySound.
					c.EmitDelegate(ShouldSkip);
					c.Emit(OpCodes.Brtrue, retAddress);
				} else {
					Log.Error("Part 2 of CollectiveSkipExplosion IL hook failed! Collective elite death explosions will still occur.");
				}
			} else {
				Log.Error("Part 1 of CollectiveSkipExplosion IL hook failed! Collective elite death explosions will still occur.");
			}
		}

		private static void StygianAdjustKillMinionsBehaviour(ILContext il) {
			// Unity's bool conversion guards attachedBody and teamComponent, so a missing body or
			// team yields false and the original behaviour is kept.
			Func<NetworkedAffixDeathBehaviour, bool> ShouldSkip = (affixBehaviour) => {
				return Options.stygiansDontKillPlayerMinions.Value && affixBehaviour.attachedBody && affixBehaviour.attachedBody.teamComponent && affixBehaviour.attachedBody.teamComponent.teamIndex == TeamIndex.Player;
			};
			ILCursor c = new ILCursor(il);
			ILLabel retAddress = c.DefineLabel();
			if(c.TryGotoNext(MoveType.After,
				x => x.MatchBrfalse(out retAddress))) {
				c.Emit(OpCodes.Ldarg_0);
				c.EmitDelegate(ShouldSkip);
				c.Emit(OpCodes.Brtrue, retAddress);
			} else {
				Log.Error("StygianAdjustKillMinionsBehaviour IL hook failed! Losing the Stygian affix may still kill all minions for entities on the Player team.");
			}
		}

		private static void StygianDisablesHealing(ILContext il) {
			// Inserted right after the AffixPoison brtrue and branching to the same target. A
			// Stygian attacker therefore runs the poison elite's on-hit code.
			Func<CharacterBody, bool> HasStygian = (body) => {
				return Options.stygiansDisableHealing.Value && body.HasBuff(DLC4Content.Buffs.EliteDeath);
			};
			ILCursor c = new ILCursor(il);
			ILLabel afterAffixAddress = c.DefineLabel();
			// This initial value is replaced by the local index captured in the match.
			int bodyLoc = 1;
			if(c.TryGotoNext(MoveType.After,
				x => x.MatchLdloc(out bodyLoc),
				x => x.MatchLdsfld(typeof(RoR2Content.Buffs), nameof(RoR2Content.Buffs.AffixPoison)),
				x => x.MatchCallOrCallvirt<CharacterBody>(nameof(CharacterBody.HasBuff)),
				x => x.MatchBrtrue(out afterAffixAddress))) {
				c.Emit(OpCodes.Ldloc, bodyLoc);
				c.EmitDelegate(HasStygian);
				c.Emit(OpCodes.Brtrue, afterAffixAddress);
			} else {
				Log.Error("StygianDisablesHealing IL hook failed! Stygians cannot apply DisabledHealing on hit.");
			}
		}

		private static void GlacialSkipExplosion(ILContext il) {
			// Consumes the bool from HasBuff(AffixWhite) and pushes a replacement. With hasGlacial
			// true and the option on, it returns false, so the original branch behaves as if the
			// buff were absent.
			Func<bool, bool> ShouldSkip = (hasGlacial) => {
				return hasGlacial && !Options.glacialSkipExplosion.Value;
			};
			ILCursor c = new ILCursor(il);
			if(c.TryGotoNext(
				x => x.MatchLdsfld(typeof(RoR2Content.Buffs), nameof(RoR2Content.Buffs.AffixWhite))) &&
			   c.TryGotoNext(MoveType.After,
				x => x.MatchCallOrCallvirt<CharacterBody>(nameof(CharacterBody.HasBuff)))) {
				c.EmitDelegate(ShouldSkip);
			} else {
				Log.Error("GlacialSkipExplosion IL hook failed! Glacial elite explosion behaviour will always occur.");
			}
		}

		private static void GlacialAdjustSlow(ILContext il) {
			Func<float, float> ModSlow = (slowMult) => {
				if(slowMult > 0) {
					// Applied after the original 1 is converted to float, so a fractional
					// multiplier such as 1.5 is kept. An input of 0 stays 0.
					return Options.glacialSlowDurationMult.Value * slowMult;
				}
				// Negative inputs also become 0, not only zero.
				return 0;
			};
			ILCursor c = new ILCursor(il);
			// Looks after the AffixWhite load for the first ldc.i4 1 and the conversion that
			// follows it. The delegate then filters that float value.
			if(c.TryGotoNext(
				x => x.MatchLdsfld(typeof(RoR2Content.Buffs), nameof(RoR2Content.Buffs.AffixWhite))) &&
			   c.TryGotoNext(MoveType.After,
				x => x.MatchLdcI4(1)) &&
			   c.TryGotoNext(MoveType.After,
				x => x.MatchConvR4())) {
				c.EmitDelegate(ModSlow);
			} else {
				Log.Error("DoubleGlacialSlow IL hook failed! Glacial elite slow duration is unchanged.");
			}
		}

		/// <summary>
		/// Uses Contains checks, so repeated adds do not duplicate the entry and removing an absent
		/// entry does nothing. It returns early if the tier array or the elite def is missing.
		/// </summary>
		public static void SetStygianInT2Pool(bool setInPool) {
			EliteDef stygianAffix = DLC4Content.Elites.Death;
			// Yield when no tiers or the elite is not found
			if(CombatDirector.eliteTiers == null || CombatDirector.eliteTiers.Length == 0 || !stygianAffix) {
				return;
			}
			// Always edits the tier at index 5 of eliteTiers.
			CombatDirector.EliteTierDef eliteTierT2 = CombatDirector.eliteTiers[5];
			if(setInPool) {
				if(!eliteTierT2.eliteTypes.Contains(stygianAffix)) {
					ArrayUtils.ArrayAppend(ref eliteTierT2.eliteTypes, ref stygianAffix);
				}
			} else {
				if(eliteTierT2.eliteTypes.Contains(stygianAffix)) {
					// Removes only the first occurrence, which is the only one when additions go
					// through this method.
					ArrayUtils.ArrayRemoveAtAndResize(ref eliteTierT2.eliteTypes, Array.IndexOf(eliteTierT2.eliteTypes, stygianAffix));
				}
			}
		}
	}
}
