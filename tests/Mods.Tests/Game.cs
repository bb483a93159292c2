/*
 * Shared harness for every test class. Its static constructor builds a scratch game folder under
 * the temp path, seeds one config value and loads every plugin from the assembly once, keeping the
 * load log. Each test then calls Fresh to destroy the last scene's objects, empty the recording
 * lists and start a new run, and moves time forward through Frame. The other helpers find players,
 * catalog items and buffs by name, spawn a monster and apply a hit. Plugins, catalogs and
 * recording lists are static and shared, so the assembly attribute turns off parallel tests to
 * keep one test from seeing another's state.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mods.Tests
{
    // The plugins load once per test run, as BepInEx loads them; each test starts a fresh run.
    public static class Game
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ror2-mods-tests");
        public static readonly string ChampionsConfig = Path.Combine(Root, "BepInEx", "config", "SyneRel.ChampionsRingCore.cfg");
        public static readonly string[] LoadLines;

        static Game()
        {
            // Deleting the folder first means no config left by an earlier run can change what the
            // plugins read.
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Paths.SetGameRootPath(Root);
            // A value already in the file is read instead of the default.
            File.WriteAllText(ChampionsConfig, "[Champions Ring Config.Rewards]\nTome Chests = 2\n");
            // The config file has to exist before this call, because the plugins read their
            // settings while they load.
            Chainloader.LoadPlugins(typeof(ChampionsRingCore.ChampionsRingCore).Assembly);
            // The log is copied now because Fresh clears ManualLogSource.Lines before each test,
            // which would lose the load messages.
            LoadLines = ManualLogSource.Lines.ToArray();
        }

        /// <summary>
        /// This throws if no plugin has the given GUID. The cast goes through object because C#
        /// won't convert the instance straight to an unconstrained T.
        /// </summary>
        public static T Plugin<T>(string guid) => (T)(object)Chainloader.PluginInfos[guid].Instance;

        // Clears the last test's objects and records, then starts a run with players.
        public static void Fresh(int players = 1)
        {
            // The Chainloader manager object is kept because it holds the loaded plugins, which
            // must last for the whole test run.
            foreach (var gameObject in Object.FindObjectsOfType<GameObject>().Where(g => g != Chainloader.ManagerObject))
            {
                Object.Destroy(gameObject);
            }
            ManualLogSource.Lines.Clear();
            RoR2.Console.submitted.Clear();
            Chat.messages.Clear();
            SpawnCard.spawned.Clear();
            DotController.inflicted.Clear();
            DamageNumberManager.spawned.Clear();
            PickupDropletController.droplets.Clear();
            SceneExitController.exits.Clear();
            Debug.exceptions.Clear();
            for (int i = 1; i <= players; i++)
            {
                new GameObject("Player " + i).AddComponent<NetworkUser>();
            }
            new GameObject("Run").AddComponent<Run>();
            Frame();
        }

        /// <summary>
        /// Each frame defaults to 0.1 s. Tests that time effects pass their own step so that
        /// triggers land on known frames.
        /// </summary>
        public static void Frame(float deltaTime = 0.1f) => Engine.RunFrame(deltaTime);

        /// <summary>
        /// Index 0 is the first player Fresh created, and an index past the player count throws.
        /// </summary>
        public static CharacterBody Player(int i = 0) => PlayerCharacterMasterController.instances[i].body;

        public static CharacterBody Monster(Vector3 position)
        {
            // The master is created from its prefab at the position, and its body is then spawned
            // at the same spot, so the returned body starts where the caller asked.
            var master = Object.Instantiate(MasterCatalog.FindMasterPrefab("LemurianMaster"), position, Quaternion.identity).GetComponent<CharacterMaster>();
            return master.SpawnBody(master.bodyPrefab, position, Quaternion.identity);
        }

        /// <summary>
        /// This scans every index from 0 to itemCount. Single throws when no item, or more than
        /// one, has the name, so a misspelled or duplicated name fails the test at once.
        /// </summary>
        public static ItemDef Item(string name) => Enumerable.Range(0, ItemCatalog.itemCount).Select(i => ItemCatalog.GetItemDef((ItemIndex)i)).Single(d => d.name == name);

        public static BuffDef Buff(string name) => Enumerable.Range(0, BuffCatalog.buffCount).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).Single(d => d.name == name);

        /// <summary>
        /// A null or destroyed attacker becomes a null attacker object through Unity's bool
        /// conversion, and the damage goes straight to the victim's health component.
        /// </summary>
        public static void Hit(CharacterBody attacker, CharacterBody victim, float damage, float procCoefficient = 1f, DamageType damageType = DamageType.Generic, bool crit = false) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker ? attacker.gameObject : null, damage = damage, procCoefficient = procCoefficient, damageType = damageType, crit = crit });
    }
}
