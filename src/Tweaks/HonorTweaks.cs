/*
 * Makes enemies and allies spawn as elites while the elite-only artifact is active. Init patches
 * the umbra, Aurelionite and urchin spawn code with IL hooks, and subscribes to body-start,
 * run-start and reliquary events. Each hook first checks the artifact and its own Options toggle,
 * then sets an elite equipment on the spawned master's inventory. Elite types are picked from
 * CombatDirector.eliteTiers using one shared rng, which Init seeds. Aurelionite can also get items
 * listed in allyAurelioniteItems when giveAurelioniteItems is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using On;
using UnityEngine;
using RoR2;
using EntityStates;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;
using Mono.Cecil.Cil;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

namespace ZenveVel.Tweaks
{
    public class HonorTweaks
    {
        /// <summary>
        /// When false, the item loop in the Aurelionite spawn callback is skipped, so
        /// allyAurelioniteItems may stay null.
        /// </summary>
        public static bool giveAurelioniteItems = false;
        /// <summary>
        /// Maps a partial item name to a stack count. The callback resolves each key with
        /// Utils.GetItemFromPartial and passes its value unchanged to GiveItemPermanent.
        /// </summary>
        public static Dictionary<string, int> allyAurelioniteItems;
        /// <summary>
        /// Quoted names paired with counts, in the same name-to-count shape that
        /// allyAurelioniteItems holds.
        /// </summary>
        public const string defaultAllyAurelioniteItemsString = @"""GoldOnHurt"": 1, ""BonusGoldPackOnKill"": 5, ""Knurl"": 1";

        public static void Init()
        {
            // IL hook for making Artifact of Honor minions gilded
            // Robot and Chef minions are DoppelgangerInvasionManager.<>c.<CreateDoppelganger>bXXX
            MethodInfo createDoppelgangerMethod = typeof(DoppelgangerInvasionManager).GetNestedTypes(ZenveVel.allFlags)?[0]?.GetMethods(ZenveVel.allFlags)?.FirstOrDefault(x => x.Name.Contains(@"<CreateDoppelganger>b__"));
            // If the lookup finds no matching method, the umbra hook is skipped and only an error
            // is logged.
            if (createDoppelgangerMethod != null)
            {
                HookEndpointManager.Modify(createDoppelgangerMethod, (Action<ILContext>)DoppelgangersSpawnElite);
            } else
            {
                Log.Error("Could not find CreateDoppelganger method! Failed to apply DoppelgangersSpawnElite IL hook!");
            }

            // Hook for making Aurelionite minions gilded and give them items
            // Aurelionite minions are GoldTitanManager.<>c__DisplayClass16_0.<TryStartChannelingTitansServer>b__xxx
            MethodInfo titansServerMethod = null;
            Type[] goldTitanManagerNestedTypes = typeof(GoldTitanManager).GetNestedTypes(ZenveVel.allFlags);
            foreach(Type type in goldTitanManagerNestedTypes)
            {
                // This is assigned before Modify runs AllyAurelioniteTweaks, because its ldfld
                // matchers need the nested type that owns the boost fields. After the break, it
                // holds the type where the method was found.
                aurelioniteDisplayClass = type;
                titansServerMethod = type.GetMethods(ZenveVel.allFlags)?.FirstOrDefault(x => x.Name.Contains(@"<TryStartChannelingTitansServer>g__OnSpawnedServer"));
                if(titansServerMethod != null)
                {
                    HookEndpointManager.Modify(titansServerMethod, (Action<ILContext>)AllyAurelioniteTweaks);
                    break;
                }
            }
            if (titansServerMethod == null)
            {
                Log.Error("Could not find TryStartChannelingTitansServer method! Failed to apply AllyAurelioniteTweaks IL hook!");
            }

            // Hook for making minions elite if they don't have one
            CharacterBody.onBodyStartGlobal += MinionsSpawnElite;

            // IL hook for making Malachite urchins elite
            IL.RoR2.GlobalEventManager.OnCharacterDeath += UrchinsSpawnElite;

            // Hook for when a run starts to give all players an elite type equipment (for the artifact)
            Run.onRunStartGlobal += PlayersSpawnElite;

            // Orig hook for when an ArtifactReliquary spawns to make it Gilded
            On.EntityStates.ArtifactShell.WaitForKey.OnEnter += ArtifactReliquarySpawnsGilded;

            // Every random elite pick in this class draws from this generator. The hook handlers
            // only run later, when spawns happen, so setting it last in Init still comes before
            // any use.
            rng = new Xoroshiro128Plus(RoR2Application.rng.nextUlong);   // make a new one since the default is gone by now
        }

        /// <summary>
        /// Copies each pair into a new dictionary, so later changes to the input don't affect the
        /// result. An empty input gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, int> GenerateAllyAurelioniteItems(Dictionary<string, int> jsonObject)
        {
            Dictionary<string, int> items = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> pair in jsonObject)
            {
                items[pair.Key] = pair.Value;
            }
            return items;
        }

        private static void ArtifactReliquarySpawnsGilded(On.EntityStates.ArtifactShell.WaitForKey.orig_OnEnter orig, EntityStates.ArtifactShell.WaitForKey self)
        {
            // The original OnEnter runs first, so the body and health component are ready before
            // they are read.
            orig(self);
            // Only runs on the server, and only when the shell is at full combined health as it
            // enters this state.
            if(NetworkServer.active && self.healthComponent.combinedHealthFraction >= 1f && CombatDirector.IsEliteOnlyArtifactActive() && Options.honorGildedReliquary.Value)
            {
                self.characterBody.master.inventory.SetEquipmentIndex(RoR2.DLC2Content.Elites.AurelioniteHonor.eliteEquipmentDef.equipmentIndex, true);
            }
        }

        /// <summary>
        /// Patches the nested spawn callback. It scales the two boost values it reads, then calls
        /// the delegate below with the spawn result.
        /// </summary>
        private static void AllyAurelioniteTweaks(ILContext il)
        {
            Action<SpawnCard.SpawnResult> spawnAllyAurelioniteResult = (result) =>
            {
                CharacterMaster master = result.spawnedInstance?.GetComponent<CharacterMaster>();
                if (master is not null)
                {
                    if(CombatDirector.IsEliteOnlyArtifactActive() && Options.honorGildedAurelionite.Value)
                    {
                        master.inventory.SetEquipmentIndex(RoR2.DLC2Content.Elites.AurelioniteHonor.eliteEquipmentDef.equipmentIndex, true);
                    }

                    // Each listed item that resolves is given at its configured count. Names that
                    // don't resolve are logged and skipped, and the other items are still given.
                    if (giveAurelioniteItems)
                    {
                        foreach (string itemName in allyAurelioniteItems.Keys)
                        {
                            ItemIndex itemIndex = Utils.GetItemFromPartial(itemName);
                            if (itemIndex != ItemIndex.None)
                            {
                                Log.Info($"Giving {itemName}x{allyAurelioniteItems[itemName]} to Aurelionite");
                                master.inventory.GiveItemPermanent(itemIndex, allyAurelioniteItems[itemName]);
                            } else
                            {
                                Log.Warning($"Couldn't find an item from item name '{itemName}'!");
                            }
                        }
                    }
                }
            };

            ILCursor c = new ILCursor(il);
            if (c.TryGotoNext(
                MoveType.After,
                x => x.MatchLdfld(aurelioniteDisplayClass, "currentBoostHpCoefficient")
            ))
            {
                // The cursor sits right after the HP coefficient is loaded, so multiplying here
                // changes only the value being used. For example, a coefficient of 2 becomes 7.
                c.Emit(OpCodes.Ldc_R4, 3.5f);
                c.Emit(OpCodes.Mul);

                // The search goes on from the HP match, so the damage field must be read after the
                // HP field in the patched method.
                if (c.TryGotoNext(
                    MoveType.After,
                    x => x.MatchLdfld(aurelioniteDisplayClass, "currentBoostDamageCoefficient")
                ))
                {
                    // The damage coefficient is doubled in the same way, for example 1.5 becomes
                    // 3.
                    c.Emit(OpCodes.Ldc_R4, 2f);
                    c.Emit(OpCodes.Mul);
                    // Arg 0 is the closure instance, so arg 1 is the SpawnResult parameter. The
                    // delegate consumes it and leaves the stack as it was.
                    c.Emit(OpCodes.Ldarg_1);
                    c.EmitDelegate(spawnAllyAurelioniteResult);
                } else
                {
                    Log.Error("Part 2 of AurelioniteSpawnsGilded IL hook failed! Aurelionite will not correctly spawn as gilded in Artifact of Honor.");
                }
            }
            else
            {
                Log.Error("Part 1 of AurelioniteSpawnsGilded IL hook failed! Aurelionite will not correctly spawn as gilded in Artifact of Honor.");
            }
        }

        /// <summary>
        /// Runs at run start on the server only. Each player with an inventory gets one elite
        /// equipment.
        /// </summary>
        private static void PlayersSpawnElite(Run run)
        {
            if (!NetworkServer.active)
                return;

            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                Inventory inventory = player?.master?.inventory;
                if (inventory is not null && CombatDirector.IsEliteOnlyArtifactActive() && Options.honorElitePlayers.Value)
                {
                    // Always picks from index 4, whatever the stage count.
                    EliteDef eliteDef = GetRandomAvailableT1EliteDefUnconditional(rng);
                    inventory.SetEquipmentIndex(eliteDef.eliteEquipmentDef.equipmentIndex, true);
                }
            }
        }

        private static void DoppelgangersSpawnElite(ILContext il)
        {
            // Runs inside the umbra spawn callback, with its SpawnResult. Spawns with no
            // CharacterMaster are ignored.
            Action<SpawnCard.SpawnResult> spawnDoppelgangerResult = (result) =>
            {
                CharacterMaster master = result.spawnedInstance?.GetComponent<CharacterMaster>();
                if(master is not null && CombatDirector.IsEliteOnlyArtifactActive() && Options.honorEliteUmbras.Value)
                {
                    EliteDef eliteDef = GetRandomAvailableT1EliteDef(rng);
                    master.inventory.SetEquipmentIndex(eliteDef.eliteEquipmentDef.equipmentIndex, true);
                }
            };

            ILCursor c = new ILCursor(il);
            if(c.TryGotoNext(
                MoveType.After,
                x => x.MatchCallOrCallvirt<CombatSquad>(nameof(CombatSquad.AddMember))
            ))
            {
                // Inserted after the umbra joins its CombatSquad, so the elite equipment is set on
                // a master that has already been added.
                c.Emit(OpCodes.Ldarg_1);
                c.EmitDelegate(spawnDoppelgangerResult);
            } else
            {
                Log.Error("DoppelgangersSpawnElite IL hook failed! Vengeance doppelgangers will be unchanged in Artifact of Honor.");
            }
        }

        /// <summary>
        /// Runs for every body that starts, so cheap checks come first. Only minions with an owner
        /// master that aren't already elite are changed.
        /// </summary>
        private static void MinionsSpawnElite(CharacterBody body)
        {
            if (!Options.honorEliteMinions.Value)
                return;

            if (NetworkServer.active && CombatDirector.IsEliteOnlyArtifactActive() && body && body.gameObject.name != "EquipmentDroneBody(Clone)")
            {
                CharacterMaster master = body.master;
                MinionOwnership minionOwnership = master?.GetComponent<MinionOwnership>();

                if (minionOwnership != null && !body.isElite && minionOwnership.ownerMaster != null)
                {
                    EliteDef eliteDef = GetRandomAvailableT1HonorEliteDef(rng);
                    master.inventory.SetEquipmentIndex(eliteDef.eliteEquipmentDef.equipmentIndex, false);
                    if (Options.minionEliteBuffs.Value)
                    {
                        // One stack per 0.1 of coefficient above 1, rounded. For example, a health
                        // coefficient of 3 gives 20 BoostHp and 1.5 gives 5. A coefficient of 1
                        // gives none.
                        master.inventory.GiveItemPermanent(RoR2.RoR2Content.Items.BoostHp, Mathf.RoundToInt((eliteDef.healthBoostCoefficient - 1f) * 10f));
                        master.inventory.GiveItemPermanent(RoR2.RoR2Content.Items.BoostDamage, Mathf.RoundToInt((eliteDef.damageBoostCoefficient - 1f) * 10f));
                    }
                }
            }
        }

        private static void UrchinsSpawnElite(ILContext il)
        {
            // Unlike minions, urchins always get the BoostHp and BoostDamage stacks. Only the
            // honorEliteUrchins toggle is checked.
            Action<CharacterMaster> spawnUrchinMaster = (master) =>
            {
                if (master && CombatDirector.IsEliteOnlyArtifactActive() && Options.honorEliteUrchins.Value)
                {
                    EliteDef eliteDef = GetRandomAvailableT1HonorEliteDef(rng);
                    master.inventory.SetEquipmentIndex(eliteDef.eliteEquipmentDef.equipmentIndex, false);
                    master.inventory.GiveItemPermanent(RoR2.RoR2Content.Items.BoostHp, Mathf.RoundToInt((eliteDef.healthBoostCoefficient - 1f) * 10f));
                    master.inventory.GiveItemPermanent(RoR2.RoR2Content.Items.BoostDamage, Mathf.RoundToInt((eliteDef.damageBoostCoefficient - 1f) * 10f));
                }
            };

            // Overwritten by the stloc match below with the index of the local that holds the
            // urchin's master.
            int characterMasterLoc = 0;
            ILCursor c = new ILCursor(il);
            // Three searches in a row: the urchin master path string, then the next GetComponent
            // call, then the store that follows it. If any one fails, no code is emitted.
            if (
                c.TryGotoNext((x) => x.MatchLdstr("Prefabs/CharacterMasters/UrchinTurretMaster")) &&
                c.TryGotoNext((x) => x.MatchCallOrCallvirt<GameObject>(nameof(GameObject.GetComponent))) &&
                c.TryGotoNext(MoveType.After, (x) => x.MatchStloc(out characterMasterLoc))
            )
            {
                // Reloads the stored master right after it is assigned, and hands it to the
                // delegate.
                c.Emit(OpCodes.Ldloc, characterMasterLoc);
                c.EmitDelegate(spawnUrchinMaster);
            } else
            {
                Log.Error("UrchinsSpawnElite IL hook failed! Malachite urchins will be unchanged in Artifact of Honor.");
            }
        }

        private static EliteDef GetRandomAvailableT1EliteDef(Xoroshiro128Plus rng)
        {
            // Chooses the tier by cleared stages. With 0 or 1 stages cleared it uses index 1, and
            // with 2 or more it uses index 4.
            var tier = (Run.instance.stageClearCount >= 2) ? CombatDirector.eliteTiers[4] : CombatDirector.eliteTiers[1];
            return tier.GetRandomAvailableEliteDef(rng);
        }

        private static EliteDef GetRandomAvailableT1EliteDefUnconditional(Xoroshiro128Plus rng)
        {
            var tier = CombatDirector.eliteTiers[4];
            return tier.GetRandomAvailableEliteDef(rng);
        }

        private static EliteDef GetRandomAvailableT1HonorEliteDef(Xoroshiro128Plus rng)
        {
            // Uses index 2 before two stages are cleared and index 3 from then on. This is used
            // for minions and urchins.
            var tier = (Run.instance.stageClearCount >= 2) ? CombatDirector.eliteTiers[3] : CombatDirector.eliteTiers[2];
            return tier.GetRandomAvailableEliteDef(rng);
        }

        /// <summary>
        /// Shared by all hooks and seeded in Init. A handler that fires before Init would find it
        /// null.
        /// </summary>
        private static Xoroshiro128Plus rng;

        private static Type aurelioniteDisplayClass;
    }
}
