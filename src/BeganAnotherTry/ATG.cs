/*
 * Registers a BepInEx plugin for Risk of Rain 2 that depends on R2API and its item, item-drop,
 * language and buff submodules, and declares that it needs no network sync but every player must
 * run the same mod version. On load it only sets up a logging helper and writes one message.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Items;
using UnityEngine.Networking;


namespace ATG
{
    //main stuff
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]
    [NetworkCompatibility(CompatibilityLevel.NoNeedForSync, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Atg : BaseUnityPlugin
    {
        // Banner stuff
        public const string PluginGUID = PluginAuthor + "." + PluginName;
        /// <summary>
        /// These constants feed the BepInPlugin attribute; PluginGUID joins author and name with a
        /// dot, so changing either changes the plugin's identity.
        /// </summary>
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "ATG";
        public const string PluginVersion = "1.0.0";


        /// <summary>
        /// Unity calls Awake once on load; Init receives the plugin's Logger before any LogInfo
        /// call.
        /// </summary>
        public void Awake()
        {
            // Init our logging class so that we can properly log for debugging
            ExamplePlugin.Log.Init(Logger);
            ExamplePlugin.Log.LogInfo("Awake done.");

           
        }

        private void NetworkSync(int p)
        {
            if (!NetworkServer.active) return;
            NetworkUser networkUser = NetworkUser.instancesList[0];
            CharacterBody body = networkUser.masterController.body;
            
        }

        public bool active = false;

        private void Update()
        {
           
        }
    }
}
