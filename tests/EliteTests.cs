/*
 * Checks each elite option against the stubbed game: a test spawns elites and player bodies
 * through Host, drives the game method the option touches, and asserts the result at the loaded
 * value and again inside Game.With. Game.Load runs before every test, and state such as the
 * projectile list is shared, so Fired measures differences.
 */
using System.Linq;
using RoR2;
using RoR2.Projectile;
using Xunit;
using ZenveVel;
using ZenveVel.Tweaks;

public class EliteTests {
	public EliteTests() => Game.Load();

	/// <summary>
	/// Spawns a new elite of the named kind, on the monster team unless one is given, and returns
	/// its body.
	/// </summary>
	private static CharacterBody Elite(string elite, TeamIndex team = TeamIndex.Monster) => Host.SpawnElite(elite, team).body;

	private static CharacterBody Body() => Host.Spawn("CommandoBody", TeamIndex.Player).body;

	/// <summary>
	/// Both attacker and victim are new on each call, so no buff from an earlier hit can make this
	/// true.
	/// </summary>
	private static bool Inflicts(string elite, BuffDef buff) {
		CharacterBody victim = Body();
		Host.Hit(Elite(elite), victim, 1f);
		return victim.HasBuff(buff);
	}

	/// <summary>
	/// ProjectileManager's list only ever grows across tests, so the count is its growth during the
	/// action.
	/// </summary>
	private static int Fired(System.Action action) {
		int before = ProjectileManager.instance.firedProjectiles.Count;
		action();
		return ProjectileManager.instance.firedProjectiles.Count - before;
	}

	[Fact]
	public void GlacialSlowIsMultipliedOnceByTheMultiplierWithItsFraction() {
		Game.With(Options.glacialSlowDurationMult, 1.5f, () => {
			CharacterBody victim = Body();
			DamageInfo damageInfo = new DamageInfo { attacker = Elite("Ice").gameObject, damage = 1f, procCoefficient = 0.5f };
			GlobalEventManager.instance.ProcessHitEnemy(damageInfo, victim.gameObject);
			// 1.125 is 1.5 × 0.5 × 1.5: a 1.5-second slow scaled by the 0.5 proc coefficient and
			// once by the 1.5 multiplier; applying it twice would give 1.6875.
			Assert.Equal(1.125f, victim.timedBuffs[RoR2Content.Buffs.Slow80]);
		});
	}

	[Fact]
	public void GlacialExplosionIsSkippedWithTheOptionOn() {
		// At the loaded value a 1000-damage hit on an Ice elite fires nothing; switched off, the
		// same hit fires one projectile.
		Assert.Equal(0, Fired(() => Host.Hit(Body(), Elite("Ice"), 1000f)));
		Game.With(Options.glacialSkipExplosion, false, () => Assert.Equal(1, Fired(() => Host.Hit(Body(), Elite("Ice"), 1000f))));
	}

	[Fact]
	public void CollectiveExplosionIsSkippedInBothMethodsWithTheOptionOn() {
		AffixCollectiveAttachmentBehaviour collective = Elite("Fire").gameObject.AddComponent<AffixCollectiveAttachmentBehaviour>();
		// Switched off, each method fires one projectile, hence 2, so a skip missing from either
		// would show as 1.
		Assert.Equal(0, Fired(() => { collective.DeathChainUpdate(); collective.HandleDeath(); }));
		Game.With(Options.collectiveSkipExplosion, false, () => Assert.Equal(2, Fired(() => { collective.DeathChainUpdate(); collective.HandleDeath(); })));
	}

	[Fact]
	public void StygianAttackerDisablesHealing() {
		CharacterBody victim = Body();
		victim.healthComponent.health = 50f;
		Host.Hit(Elite("Death"), victim, 1f);
		// After the hit, a 10-point heal at 50 health restores nothing.
		Assert.Equal(0f, victim.healthComponent.Heal(10f, default));
		Game.With(Options.stygiansDisableHealing, false, () => Assert.False(Inflicts("Death", RoR2Content.Buffs.HealingDisabled)));
	}

	[Fact]
	public void LosingStygianSparesPlayerMinionsOnly() {
		// A Stygian on the given team owns a Lemurian; after KillAllGhostsServer the minion's
		// health shows whether it was spared (100) or killed (0).
		float MinionHealthAfterLoss(TeamIndex team) {
			CharacterBody stygian = Elite("Death", team);
			CharacterMaster minion = Host.Spawn("LemurianBody", team, stygian.master);
			NetworkedAffixDeathBehaviour affix = stygian.gameObject.AddComponent<NetworkedAffixDeathBehaviour>();
			affix.attachedBody = stygian;
			affix.KillAllGhostsServer();
			return minion.body.healthComponent.health;
		}
		Assert.Equal(100f, MinionHealthAfterLoss(TeamIndex.Player));
		Assert.Equal(0f, MinionHealthAfterLoss(TeamIndex.Monster));
		Game.With(Options.stygiansDontKillPlayerMinions, false, () => Assert.Equal(0f, MinionHealthAfterLoss(TeamIndex.Player)));
	}

	[Fact]
	public void StygianJoinsAndLeavesTheT2PoolOnce() {
		// The final call asks for the Death elite while it is already in tier 5, so a second copy
		// would make the count 2.
		int InPool() => CombatDirector.eliteTiers[5].eliteTypes.Count(e => e == DLC4Content.Elites.Death);
		Assert.Equal(1, InPool());
		Game.With(Options.stygianInT2Pool, false, () => Assert.Equal(0, InPool()));
		EliteTweaks.SetStygianInT2Pool(true);
		Assert.Equal(1, InPool());
	}

	[Fact]
	public void TwistedAttackerCripples() {
		Assert.True(Inflicts("Bead", RoR2Content.Buffs.Cripple));
		Game.With(Options.twistedInflictsCripple, false, () => Assert.False(Inflicts("Bead", RoR2Content.Buffs.Cripple)));
	}

	[Fact]
	public void CelestineRaisesAttackAndMoveSpeedByAFifth() {
		CharacterBody celestine = Elite("Haunted");
		// 1 × 1.2 and 7 × 1.2, a 0.2 addition to each multiplier; compared to four decimals
		// because 8.4 is not exact in float.
		Assert.Equal(1.2f, celestine.attackSpeed, 4);
		Assert.Equal(8.4f, celestine.moveSpeed, 4);
		Game.With(Options.celestineBuffsSpeeds, false, () => Assert.Equal(7f, Elite("Haunted").moveSpeed));
	}

	[Fact]
	public void MendingHealsMendingAlliesWithTheOptionOn() {
		float HealthAfterTick(string allyElite) {
			CharacterBody ally = Elite(allyElite);
			ally.healthComponent.health = 50f;
			HealNearbyController healer = Elite("Earth").gameObject.AddComponent<HealNearbyController>();
			healer.nearbyHurtBoxes = new[] { ally.mainHurtBox };
			healer.Tick();
			return ally.healthComponent.health;
		}
		Assert.Equal(60f, HealthAfterTick("Earth"));
		// Switched off, a Mending ally stays at 50 while a Fire ally still gains 10, so only
		// Mending-to-Mending healing is blocked.
		Game.With(Options.mendingCanHealMending, false, () => Assert.Equal((50f, 60f), (HealthAfterTick("Earth"), HealthAfterTick("Fire"))));
	}

	[Fact]
	public void MendingAttackerHealsATenthOfTheDamage() {
		float HealthAfterHit() {
			CharacterBody mending = Elite("Earth");
			mending.healthComponent.health = 50f;
			Host.Hit(mending, Body(), 40f);
			return mending.healthComponent.health;
		}
		// The 40-damage hit heals the Mending attacker by 4, a tenth, taking it from 50 to 54.
		Assert.Equal(54f, HealthAfterHit());
		Game.With(Options.mendingLifeSteal, false, () => Assert.Equal(50f, HealthAfterHit()));
	}
}
