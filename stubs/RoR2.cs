// Stand-in for the game (RoR2, RoR2.Projectile, EntityStates, HG): its content, catalogs and the components the plug-in
// calls. The content itself is set up by the host, as the game's content loading would. The hooked methods are in
// RoR2.Hooked.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace HG {
	public static class ArrayUtils {
		public static void ArrayAppend<T>(ref T[] array, ref T value) {
			Array.Resize(ref array, array.Length + 1);
			array[array.Length - 1] = value;
		}

		public static void ArrayRemoveAtAndResize<T>(ref T[] array, int position) {
			array = array.Where((_, i) => i != position).ToArray();
		}
	}
}

namespace RoR2 {
	public enum ItemIndex { None = -1 }
	public enum EquipmentIndex { None = -1 }
	public enum BodyIndex { None = -1 }
	/// <summary>
	/// The game's TeamIndex goes on with Lunar, Void and Count after Monster; this stub stops at
	/// Monster.
	/// </summary>
	public enum TeamIndex { None = -1, Neutral, Player, Monster }

	public class BuffDef : ScriptableObject {
		public bool isElite;
	}

	public class ItemDef : ScriptableObject {
		public ItemIndex itemIndex;
		public string nameToken;
	}

	public class EquipmentDef : ScriptableObject {
		public EquipmentIndex equipmentIndex;
		public BuffDef passiveBuffDef;
	}

	public class EliteDef : ScriptableObject {
		public EquipmentDef eliteEquipmentDef;
		public float healthBoostCoefficient = 1f;
		public float damageBoostCoefficient = 1f;
	}

	public static class RoR2Content {
		public static class Buffs {
			public static BuffDef AffixWhite, AffixPoison, AffixLunar, AffixHaunted, AffixHauntedRecipient, LifeSteal, HealingDisabled, Slow80, Cripple;
		}

		public static class Items {
			public static ItemDef BoostHp, BoostDamage;
		}
	}

	public static class DLC1Content {
		public static class Buffs {
			public static BuffDef EliteEarth;
		}
	}

	public static class DLC2Content {
		public static class Buffs {
			public static BuffDef EliteBead;
		}

		public static class Elites {
			public static EliteDef AurelioniteHonor;
		}
	}

	public static class DLC4Content {
		public static class Buffs {
			public static BuffDef EliteDeath;
		}

		public static class Elites {
			public static EliteDef Death;
		}
	}

	public static class ItemCatalog {
		public static ItemDef[] allItemDefs = Array.Empty<ItemDef>();

		public static int itemCount => allItemDefs.Length;

		public static void SetItemDefs(ItemDef[] itemDefs) {
			allItemDefs = itemDefs;
			for (int i = 0; i < itemDefs.Length; i++) itemDefs[i].itemIndex = (ItemIndex)i;
		}

		public static bool IsIndexValid(ref ItemIndex itemIndex) => (uint)itemIndex < (uint)itemCount;

		public static ItemIndex FindItemIndex(string name) => allItemDefs.FirstOrDefault(d => d.name == name)?.itemIndex ?? ItemIndex.None;
	}

	public static class EquipmentCatalog {
		private static EquipmentDef[] equipmentDefs = Array.Empty<EquipmentDef>();

		public static void SetEquipmentDefs(EquipmentDef[] defs) {
			equipmentDefs = defs;
			for (int i = 0; i < defs.Length; i++) defs[i].equipmentIndex = (EquipmentIndex)i;
		}

		public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => (uint)index < (uint)equipmentDefs.Length ? equipmentDefs[(int)index] : null;
	}

	// A body name gets its index the first time a body of that name spawns.
	public static class BodyCatalog {
		private static readonly List<string> bodyNames = new List<string>();

		public static BodyIndex FindBodyIndex(string bodyName) {
			// Unlike the game, where an unknown name gives BodyIndex.None, every name is added
			// here and gets an index.
			if (!bodyNames.Contains(bodyName)) bodyNames.Add(bodyName);
			return (BodyIndex)bodyNames.IndexOf(bodyName);
		}

		/// <summary>
		/// An index out of range throws here, where the game gives null.
		/// </summary>
		public static string GetBodyName(BodyIndex bodyIndex) => bodyNames[(int)bodyIndex];
	}

	public static class Language {
		public static readonly Dictionary<string, string> english = new Dictionary<string, string>();

		public static string GetString(string token) => english.TryGetValue(token, out string text) ? text : token;
	}

	public static class TextSerialization {
		public static bool TryParseInvariant(string s, out int result) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
	}

	// xoroshiro128+, seeded through splitmix64.
	public class Xoroshiro128Plus {
		private ulong state0, state1;

		public Xoroshiro128Plus(ulong seed) {
			state0 = SplitMix(ref seed);
			state1 = SplitMix(ref seed);
		}

		private static ulong SplitMix(ref ulong x) {
			ulong z = x += 0x9E3779B97F4A7C15UL;
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
			return z ^ (z >> 31);
		}

		public ulong nextUlong {
			get {
				ulong s0 = state0, s1 = state1, result = s0 + s1;
				s1 ^= s0;
				state0 = BitOperations.RotateLeft(s0, 24) ^ s1 ^ (s1 << 16);
				state1 = BitOperations.RotateLeft(s1, 37);
				return result;
			}
		}

		public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
	}

	public static class RoR2Application {
		public static Xoroshiro128Plus rng = new Xoroshiro128Plus((ulong)DateTime.Now.Ticks);
		// Raised by the host once the content is loaded.
		public static Action onLoadFinished;
	}

	public class Run : MonoBehaviour {
		public static Run instance;
		public static event Action<Run> onRunStartGlobal;

		public int stageClearCount;
		public bool eliteOnlyArtifactEnabled;

		public void Start() {
			instance = this;
			onRunStartGlobal?.Invoke(this);
		}
	}

	public struct ProcChainMask { }

	public class DamageInfo {
		public GameObject attacker;
		public float damage;
		public float procCoefficient = 1f;
		public ProcChainMask procChainMask;
		public bool poisonOnHit;
	}

	public class DamageReport {
		public CharacterBody victimBody;
		public CharacterBody attackerBody;
	}

	public class TeamComponent : MonoBehaviour {
		public TeamIndex teamIndex;
	}

	public class HurtBox : MonoBehaviour {
		public HealthComponent healthComponent;
	}

	public class MinionOwnership : MonoBehaviour {
		public CharacterMaster ownerMaster;
	}

	public class Inventory : MonoBehaviour {
		private readonly Dictionary<ItemIndex, int> itemStacks = new Dictionary<ItemIndex, int>();

		public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;

		public event Action onInventoryChanged;

		public int GetItemCount(ItemIndex itemIndex) => itemStacks.GetValueOrDefault(itemIndex);

		public void GiveItemPermanent(ItemIndex itemIndex, int count) {
			itemStacks[itemIndex] = Math.Max(0, GetItemCount(itemIndex) + count);
			onInventoryChanged?.Invoke();
		}

		public void GiveItemPermanent(ItemDef itemDef, int count) => GiveItemPermanent(itemDef.itemIndex, count);

		public void RemoveItemPermanent(ItemIndex itemIndex, int count) => GiveItemPermanent(itemIndex, -count);

		// The second argument plays no part in this stand-in.
		public void SetEquipmentIndex(EquipmentIndex equipmentIndex, bool unused) {
			currentEquipmentIndex = equipmentIndex;
			onInventoryChanged?.Invoke();
		}
	}

	public class CharacterMaster : MonoBehaviour {
		public static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();

		public Inventory inventory;
		public TeamIndex teamIndex;
		public CharacterBody body;

		// Stand-in for instantiating a master prefab: a master with an inventory and a minion ownership.
		public static GameObject Instantiate(string prefabPath) {
			GameObject masterObject = new GameObject(prefabPath.Substring(prefabPath.LastIndexOf('/') + 1) + "(Clone)");
			CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
			master.inventory = masterObject.AddComponent<Inventory>();
			masterObject.AddComponent<MinionOwnership>();
			instancesList.Add(master);
			return masterObject;
		}

		public CharacterBody SpawnBody(string bodyName) {
			GameObject bodyObject = new GameObject(bodyName + "(Clone)");
			body = bodyObject.AddComponent<CharacterBody>();
			body.master = this;
			body.bodyIndex = BodyCatalog.FindBodyIndex(bodyName);
			body.healthComponent = bodyObject.AddComponent<HealthComponent>();
			body.healthComponent.body = body;
			body.teamComponent = bodyObject.AddComponent<TeamComponent>();
			body.teamComponent.teamIndex = teamIndex;
			body.mainHurtBox = bodyObject.AddComponent<HurtBox>();
			body.mainHurtBox.healthComponent = body.healthComponent;
			body.Start();
			return body;
		}
	}

	public class PlayerCharacterMasterController : MonoBehaviour {
		public static readonly List<PlayerCharacterMasterController> instances = new List<PlayerCharacterMasterController>();

		public CharacterMaster master;
	}

	public class CharacterBody : MonoBehaviour {
		public static event Action<CharacterBody> onBodyStartGlobal;

		public CharacterMaster master;
		public BodyIndex bodyIndex;
		public HealthComponent healthComponent;
		public TeamComponent teamComponent;
		public HurtBox mainHurtBox;
		public float baseMoveSpeed = 7f, baseAttackSpeed = 1f, moveSpeed, attackSpeed;
		// Each timed buff with the time it lasts.
		public readonly Dictionary<BuffDef, float> timedBuffs = new Dictionary<BuffDef, float>();

		// An elite's equipment gives its buff.
		private BuffDef equipmentBuff => EquipmentCatalog.GetEquipmentDef(master.inventory.currentEquipmentIndex)?.passiveBuffDef;

		/// <summary>
		/// Only the equipment's passive buff counts here; the game marks a body elite when it has
		/// any elite buff, timed ones included.
		/// </summary>
		public bool isElite => equipmentBuff?.isElite ?? false;

		public void Start() {
			RecalculateStats();
			onBodyStartGlobal?.Invoke(this);
		}

		public bool HasBuff(BuffDef buffDef) => timedBuffs.ContainsKey(buffDef) || equipmentBuff == buffDef;

		/// <summary>
		/// Timed buffs never count down or expire in this stub, unlike the game, and a stacking
		/// buff gets no extra stack.
		/// </summary>
		public void AddTimedBuff(BuffDef buffDef, float duration) => timedBuffs[buffDef] = Math.Max(duration, timedBuffs.GetValueOrDefault(buffDef));

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RecalculateStats() {
			moveSpeed = baseMoveSpeed;
			attackSpeed = baseAttackSpeed;
		}
	}

	public class CombatSquad {
		public readonly List<CharacterMaster> membersList = new List<CharacterMaster>();

		public void AddMember(CharacterMaster memberMaster) => membersList.Add(memberMaster);
	}

	// Stand-in for a spawn card: it instantiates its master, spawns the body and hands the result on.
	public class SpawnCard : ScriptableObject {
		public struct SpawnResult {
			public GameObject spawnedInstance;
		}

		public string prefabPath, bodyName;

		public void Spawn(TeamIndex teamIndex, Action<SpawnResult> onSpawnedServer) {
			GameObject masterObject = CharacterMaster.Instantiate(prefabPath);
			CharacterMaster master = masterObject.GetComponent<CharacterMaster>();
			master.teamIndex = teamIndex;
			master.SpawnBody(bodyName);
			onSpawnedServer(new SpawnResult { spawnedInstance = masterObject });
		}
	}

	public static class Util {
		// There is no sound device here: nothing plays, and the play id is 0.
		public static uint PlaySound(string soundString, GameObject gameObject) => 0;
	}
}

namespace RoR2.Projectile {
	public struct FireProjectileInfo {
		public GameObject projectilePrefab;
		public GameObject owner;
	}

	public class ProjectileManager {
		public static readonly ProjectileManager instance = new ProjectileManager();

		public readonly List<FireProjectileInfo> firedProjectiles = new List<FireProjectileInfo>();

		/// <summary>
		/// Nothing is spawned: the info is only recorded, where the game creates the projectile.
		/// </summary>
		public void FireProjectile(FireProjectileInfo fireProjectileInfo) => firedProjectiles.Add(fireProjectileInfo);
	}
}
