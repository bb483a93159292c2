/*
 * Reshapes a run into a repeating loop of bazaar visits and arena cell vents, ending at the moon,
 * by attaching MonoMod "On" hooks to game methods when Awake runs. Static config entries are bound
 * as the class loads, and instance fields copy their values once. Run.Start resets the per-run
 * counters and parses the champion-tier item list, which the scrapper, droplet and shop hooks then
 * read. BazaarController.Start and OnDestroy set inBazaar and bazaarVisitNumber, which
 * SceneExitController.Begin reads to choose the next scene. Most world changes are spawn cards
 * placed at fixed coordinates, or console commands sent as the first player's network user.
 */
using System;
using MonoMod.RuntimeDetour;
using BepInEx;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using EntityStates;
using RoR2;
using RoR2.ExpansionManagement;
using R2API.Utils;
using System.Security;
using System.Security.Permissions;
using BepInEx.Configuration;
using static UnityEngine.Mathf;
using Console = RoR2.Console;

namespace ChampionsRingCore
{
    /// <summary>
    /// The hard dependency makes BepInEx load R2API first; its R2API.Utils helpers (GetFieldValue,
    /// SetFieldValue, InvokeMethod) are used below to reach private game members.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.SyneRel.ChampionsRingCore", "Champion's Ring Core Mod", "1.0.0")]

    public class ChampionsRingCore : BaseUnityPlugin
    {
        //Base
        public int gestureCount = gestureCountConfig.Value;
        /// <summary>
        /// The instance fields from gestureCount down to useEvents copy their ConfigEntry values
        /// when the plugin object is built. The hooks read these fields, not the entries, so edits
        /// to the config file during a session are not seen until the plugin is built again.
        /// </summary>
        public int bannerTime = bannerTimeConfig.Value;
        /// <summary>
        /// Written into the radar ward's BuffWard by the PerformEquipmentAction hook.
        /// </summary>
        public BuffIndex scannerBuffType = scannerBuffTypeConfig.Value;
        /// <summary>
        /// Passed to the ward's TeamFilter when a radar ward is placed.
        /// </summary>
        public string scannerBuffTeam = scannerBuffTeamConfig.Value;
        /// <summary>
        /// Each gift string is pasted into a "give_item &lt;gift&gt; &lt;i&gt;" console command, so
        /// it must read as an item name, a space, then a count, like the default "Infusion 5".
        /// </summary>
        public string newtGift1 = newtGift1Config.Value;
        public string newtGift2 = newtGift2Config.Value;
        public string newtGift3 = newtGift3Config.Value;
        /// <summary>
        /// The three seed values are handed out on a rage respawn in the RespawnExtraLife hook and
        /// removed again on recovery in the NullWard OnExit hook.
        /// </summary>
        public int seedHealthDecay = seedHealthDecayConfig.Value;
        public int seedFocusCrystal = seedFocusCrystalConfig.Value;
        public int seedMonsterTooth = seedMonsterToothConfig.Value;
        /// <summary>
        /// Compared with bazaarVisitNumber in SceneExitController.Begin: while fewer visits than
        /// this have happened, non-bazaar exits go to the bazaar, and after that they go to the
        /// moon.
        /// </summary>
        public int bazaarVisitTotal = bazaarVisitTotalConfig.Value;
        /// <summary>
        /// The lowest starting value for barrelMath in the BuffWard hook; a player's count of item
        /// index 103 replaces it when larger.
        /// </summary>
        public int barrelCount = barrelCountConfig.Value;
        /// <summary>
        /// These four flags, together with the champion-tier blacklist, decide which items the
        /// scrapper hook offers.
        /// </summary>
        public bool scrapAny = scrapAnyConfig.Value;
        public bool scrapReds = scrapRedsConfig.Value;
        public bool scrapLunars = scrapLunarsConfig.Value;
        public bool scrapPSG = scrapPSGConfig.Value;
        /// <summary>
        /// Added to equipmentCount only at Run.Start, so only the first newt spawn of a run gets
        /// these extra barrels.
        /// </summary>
        public int bonusEquipment = bonusEquipmentConfig.Value;
        /// <summary>
        /// Sent as the count in a "give_item TonicAffliction" command for each master when a newt
        /// spawns; the default is -1, a negative count.
        /// </summary>
        public int removeTonic = removeTonicConfig.Value;
        public bool scrapper = scrapperConfig.Value;
        public bool yellowPrinters = yellowPrintersConfig.Value;
        /// <summary>
        /// When yellowPrinters is on, the cost type and amount given to shop terminals whose cost
        /// is one boss item.
        /// </summary>
        public CostTypeIndex yellowCost = yellowCostConfig.Value;
        public int yellowCostNum = yellowCostNumConfig.Value;
        /// <summary>
        /// The cost type and amount set on free lunar-coin terminals that hold a champion-tier
        /// item.
        /// </summary>
        public CostTypeIndex blueCost = blueCostConfig.Value;
        public int blueCostNum = blueCostNumConfig.Value;
        public bool focusPrinters = focusPrintersConfig.Value;
        public bool spawnPrinters = spawnPrintersConfig.Value;
        public bool spawnEquipment = spawnEquipmentConfig.Value;
        public bool useRadarWard = useRadarWardConfig.Value;
        public bool useHalcyon = useHalcyonConfig.Value;
        /// <summary>
        /// These caps are enforced in BazaarController.Update, which removes one surplus stack per
        /// frame from any master over a cap.
        /// </summary>
        public int purityCap = purityCapConfig.Value;
        public int stridesCap = stridesCapConfig.Value;
        public int gougeCap = gougeCapConfig.Value;
        /// <summary>
        /// Gates the ShareSuite loot-credit writes in the NullWard OnEnter hook; the ShareSuite
        /// type is still referenced either way.
        /// </summary>
        public bool useShareSuite = useShareSuiteConfig.Value;
        public int whiteDrops = whiteDropsConfig.Value;
        public int greenDrops = greenDropsConfig.Value;
        public int redDrops = redDropsConfig.Value;
        public int keysToDrops = keysToDropsConfig.Value;
        public int aprToDrops = aprToDropsConfig.Value;
        public int tomeChests = tomeChestsConfig.Value;
        public bool useFuelArray = useFuelArrayConfig.Value;
        public bool useBoss = useBossConfig.Value;
        public bool useEvents = useEventsConfig.Value;
        /// <summary>
        /// The last seen count of item index 82 for each player, indexed by position in
        /// PlayerCharacterMasterController.instances. It has 16 slots and is built again at each
        /// Run.Start.
        /// </summary>
        public int[] seedCount = new int[16];
        /// <summary>
        /// The last seen count of item index 94 for each player, kept the same way as seedCount; a
        /// rise triggers the chest ring in FixedUpdate.
        /// </summary>
        public int[] tomeCount = new int[16];
        /// <summary>
        /// Counts NullWard Active entries since the last bazaar entry or run start, and selects
        /// which loot tier and reward apply.
        /// </summary>
        public int cellVentsCompleted = 0;
        /// <summary>
        /// Goes up on each BazaarController.Start. It drives the cleared-stage count, the run
        /// stopwatch, the lunar scav prefab name and scene routing.
        /// </summary>
        public int bazaarVisitNumber = 0;
        /// <summary>
        /// True between BazaarController.Start and OnDestroy. Decides whether tome chests spawn at
        /// the bazaar's fixed point and whether exits lead to the arena.
        /// </summary>
        public bool inBazaar = false;
        /// <summary>
        /// How many equipment barrels the next newt spawn places. It is set at run start to
        /// players*2 plus bonusEquipment, raised by certain terminal items, and set back to
        /// players*2 after each spawn.
        /// </summary>
        public int equipmentCount = 0;
        /// <summary>
        /// The five lunarMax counters go up when a free lunar terminal is given the matching item.
        /// Any master holding more of that item than the counter loses one stack per bazaar frame.
        /// </summary>
        public int lunarMaxVisions = 0;
        public int lunarMaxCrown = 0;
        public int lunarMaxRachis = 0;
        public int lunarMaxTrans = 0;
        public int lunarMaxBloom = 0;
        /// <summary>
        /// A countdown in FixedUpdate ticks, set to 30 at Run.Start. On the tick it reads 1 the
        /// "next_stage bazaar" command is sent, which is the 30th tick after start, and it then
        /// rests at 0.
        /// </summary>
        public int stageChangeTimer = 0;
        /// <summary>
        /// Its length, set from championsMax when the plugin is built, bounds how many ids
        /// Run.Start can parse into it before Array.Resize trims it to the parsed count.
        /// </summary>
        private ItemIndex[] championTierItems = new ItemIndex[championsMax.Value];
        private readonly ItemIndex[] cappedItems = new ItemIndex[] { (ItemIndex)88, (ItemIndex)43, (ItemIndex)120, (ItemIndex)90, (ItemIndex)74 };

        //Config Main
        public static ConfigFile CustomConfigFile = new ConfigFile(Paths.ConfigPath + "\\SyneRel.ChampionsRingCore.cfg", true);

        //Config Champion Items
        public static string championTierDefault =
            ";" + 86.ToString() +
            ";" + 5.ToString() +
            ";" + 31.ToString() +
            ";" + 2.ToString() +
            ";" + 32.ToString() +
            ";" + 35.ToString() +
            ";" + 50.ToString() +
            ";" + 38.ToString() +
            ";" + 51.ToString() +
            ";" + 97.ToString() +
            ";" + 101.ToString() +
            ";" + 68.ToString() +
            ";" + 75.ToString() +
            ";" + 80.ToString() +
            ";" + 94.ToString() +
            ";" + 112.ToString() +
            ";" + 90.ToString() +
            ";" + 111.ToString() +
            ";" + 43.ToString() +
            ";"
        ;
        /// <summary>
        /// The parser in Run.Start takes the text between each ';' and the next ';', so every id
        /// needs a ';' on both sides: ";86;5;" gives 86 and 5. Text before the first ';' is
        /// ignored, and an empty segment such as ";;" reaches int.Parse as an empty string and
        /// throws.
        /// </summary>
        public static ConfigEntry<string> championTiers = CustomConfigFile.Bind("Champions Ring Config", "Champion Tier Items", championTierDefault, "Items that are treated as Champion Tier. Seperate with ;. Make sure you update the maximum if you go over 20. Uses Item ID Numbers : https://github.com/risk-of-thunder/R2Wiki/wiki/Item-&-Equipment-IDs-and-Names");
        /// <summary>
        /// More parsed ids than this value make the write into championTierItems in Run.Start go
        /// past the end of the array and throw.
        /// </summary>
        public static ConfigEntry<int> championsMax = CustomConfigFile.Bind("Champions Ring Config", "Champions Max Items", 20, "Increase if nessicary. Will result in a IndexOutOfRangeException in the console at the start of the run if this number is to small.");

        //Config Settings

        //Use Fuel Array
        public static ConfigEntry<bool> useFuelArrayConfig = CustomConfigFile.Bind("Champions Ring Config", "Enable Fuel Array", true, "Enable fuel array");

        //Config Rewards
        public static ConfigEntry<int> barrelCountConfig = CustomConfigFile.Bind("Champions Ring Config.Rewards", "Cell Barrel Count", 3, "How many barrels to spawn in the cell vent");

        //Config Events
        public static ConfigEntry<bool> useEventsConfig = CustomConfigFile.Bind("Champions Ring Config.Events", "Enable Events", true, "Enable Random Events");
        /// <summary>
        /// Checked together with cellVentsCompleted == 9 in the NullWard OnEnter hook, which spawns
        /// one lunar scav master for the current bazaar visit number.
        /// </summary>
        public static ConfigEntry<bool> useBossConfig = CustomConfigFile.Bind("Champions Ring Config.Events", "Enable Scav Boss", true, "Enable Lunar Scav Bosses on cell vent 9");

        //Config ShareSuite
        public static ConfigEntry<bool> useShareSuiteConfig = CustomConfigFile.Bind("Champions Ring Config.Rewards", "Enable", true, "Enable Share Suite integration");
        /// <summary>
        /// The three drop bases become ShareSuite's VoidFieldLootCredit: whites for vents 1 to 4,
        /// greens for 5 to 8, and redDrops alone for vent 9.
        /// </summary>
        public static ConfigEntry<int> whiteDropsConfig = CustomConfigFile.Bind("Champions Ring Config.Rewards", "White Drop Base", 3, "How many whites drop on cell vent completion");
        public static ConfigEntry<int> greenDropsConfig = CustomConfigFile.Bind("Champions Ring Config.Rewards", "Green Drop Base", 3, "How many greens drop on cell vent completion");
        public static ConfigEntry<int> redDropsConfig = CustomConfigFile.Bind("Champions Ring Config.Rewards", "Red Drop Base", 1, "How many reds drop on cell vent completion");
        /// <summary>
        /// An integer divisor of the team's count of item index 60. With 12 of them and the
        /// defaults, the credit is 3 + 12/5 = 5. A value of 0 makes that division throw.
        /// </summary>
        public static ConfigEntry<int> keysToDropsConfig = CustomConfigFile.Bind("Champions Ring Config.Rewards", "Keys to drops", 5, "How many keys are needed for an additional whites drop");
        /// <summary>
        /// An integer divisor of the team's count of item index 61. With 5 of them and the
        /// defaults, the credit is 3 + 5/2 = 5.
        /// </summary>
        public static ConfigEntry<int> aprToDropsConfig = CustomConfigFile.Bind("Champions Ring Config.Rewards", "APR to drops", 2, "How many APR are needed for an additional green drop");
        /// <summary>
        /// The number of small chests spawned in a ring when a player's count of item index 94
        /// rises; the players also get 25 money per chest, so 12 chests give 300.
        /// </summary>
        public static ConfigEntry<int> tomeChestsConfig = CustomConfigFile.Bind("Champions Ring Config.Rewards", "Tome Chests", 12, "How many chests to spawn for Ghor's Tome");

        //Use Finisher
        public static ConfigEntry<int> gestureCountConfig = CustomConfigFile.Bind("Champions Ring Config", "Gesture Number", 15, "How many gestures to give players with recycler");

        //Config Bazaar
        public static ConfigEntry<int> purityCapConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Purity Cap", 1, "How many Purity the player is allowed to have");
        /// <summary>
        /// Compared against item index 88 counts in BazaarController.Update.
        /// </summary>
        public static ConfigEntry<int> stridesCapConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Strides Cap", 1, "How many Strides of Heresy the player is allowed to have");
        /// <summary>
        /// Compared against item index 114 counts in BazaarController.Update.
        /// </summary>
        public static ConfigEntry<int> gougeCapConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Gouge Cap", 1, "How many Defiant Gouges the player is allowed to have");

        //Config Scanner
        public static ConfigEntry<bool> useRadarWardConfig = CustomConfigFile.Bind("Champions Ring Config.RadarWard", "Enable", true, "Enable spawning buff zones with radar");
        /// <summary>
        /// Converted to float and written as the ward's expireDuration, in seconds.
        /// </summary>
        public static ConfigEntry<int> bannerTimeConfig = CustomConfigFile.Bind("Champions Ring Config.RadarWard", "Banner Buff Time", 50, "How long safe zones last");
        /// <summary>
        /// The BuffWard.OnEnable hook only spawns shrines and barrels for wards whose buffType is
        /// (BuffIndex)47, so a different value here stops radar wards from meeting that test once
        /// the field is written.
        /// </summary>
        public static ConfigEntry<BuffIndex> scannerBuffTypeConfig = CustomConfigFile.Bind("Champions Ring Config.RadarWard", "Banner Buff Type", (BuffIndex)47, "If you want to change the buff of safe zones");
        public static ConfigEntry<string> scannerBuffTeamConfig = CustomConfigFile.Bind("Champions Ring Config.RadarWard", "Banner Buff Team", "Player", "If you want to change the team of safe zones");

        //Config Seed
        public static ConfigEntry<bool> useHalcyonConfig = CustomConfigFile.Bind("Champions Ring Config.Halcyon", "Enable", true, "Enable respawning in rage mode with Halcyon Seed");
        /// <summary>
        /// On a rage respawn the master gets seedHealthDecay divided by its count of item index 82,
        /// using integer division, so 15 with 2 seeds gives 7. Recovery removes the full
        /// seedHealthDecay.
        /// </summary>
        public static ConfigEntry<int> seedHealthDecayConfig = CustomConfigFile.Bind("Champions Ring Config.Halcyon", "Halcyon: Health Decay", 15, "How many health decay to recieve while in Rage Mode");
        /// <summary>
        /// On a rage respawn the master gets this value multiplied by its seed count, so 15 with 2
        /// seeds gives 30. Recovery removes the unmultiplied value.
        /// </summary>
        public static ConfigEntry<int> seedFocusCrystalConfig = CustomConfigFile.Bind("Champions Ring Config.Halcyon", "Halcyon: Focus Crystal", 15, "How many focus crystal to recieve while in Rage Mode");
        /// <summary>
        /// Multiplied by the seed count on a rage respawn (30 with 2 seeds gives 60); recovery
        /// removes the unmultiplied value.
        /// </summary>
        public static ConfigEntry<int> seedMonsterToothConfig = CustomConfigFile.Bind("Champions Ring Config.Halcyon", "Halcyon: Monster Tooth", 30, "How many monster tooth to recieve while in Rage Mode");

        //Config Transporter
        public static ConfigEntry<int> bazaarVisitTotalConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Bazaar Visits", 4, "How many bazaars to visit before boss");
        /// <summary>
        /// Extra equipment barrels for the first newt spawn of a run only; later spawns use two per
        /// player plus what terminal purchases add.
        /// </summary>
        public static ConfigEntry<int> bonusEquipmentConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Bonus Equipment", 2, "How many extra equipment barrels to spawn in the first bazaar");
        /// <summary>
        /// Used as the count in a give_item TonicAffliction command for each master index when a
        /// newt spawns.
        /// </summary>
        public static ConfigEntry<int> removeTonicConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Remove Affliction", -1, "How many Tonic Afflictions to remove in the bazaar");
        /// <summary>
        /// The whole string follows "give_item" in a console command, so an item name with no
        /// spaces and a count work; "None 0" is the placeholder default for the other two gifts.
        /// </summary>
        public static ConfigEntry<string> newtGift1Config = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Newt Gift 1", "Infusion 5", "Item and amount recieved in bazaar, note that these are given through console command");
        public static ConfigEntry<string> newtGift2Config = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Newt Gift 2", "None 0", "Item and amount recieved in bazaar");
        public static ConfigEntry<string> newtGift3Config = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Newt Gift 3", "None 0", "Item and amount recieved in bazaar");

        //Config Scrapper
        public static ConfigEntry<bool> scrapperConfig = CustomConfigFile.Bind("Champions Ring Config.Scrapper", "Scrapper", true, "Spawn scrapper in bazaar");
        /// <summary>
        /// When true, the scrapper offers items of any tier, subject still to the blacklist, the
        /// seed exclusion and the removability tests.
        /// </summary>
        public static ConfigEntry<bool> scrapAnyConfig = CustomConfigFile.Bind("Champions Ring Config.Scrapper", "Scrap Any", false, "Fully enable scrapper");
        /// <summary>
        /// Lets Tier3 items into the scrapper list.
        /// </summary>
        public static ConfigEntry<bool> scrapRedsConfig = CustomConfigFile.Bind("Champions Ring Config.Scrapper", "Scrap Reds", true, "Allow scrapping reds");
        /// <summary>
        /// Lets Lunar-tier items into the scrapper list.
        /// </summary>
        public static ConfigEntry<bool> scrapLunarsConfig = CustomConfigFile.Bind("Champions Ring Config.Scrapper", "Scrap Blues", true, "Allow trashing lunars");
        /// <summary>
        /// Lets item index 29 into the scrapper list whatever its tier.
        /// </summary>
        public static ConfigEntry<bool> scrapPSGConfig = CustomConfigFile.Bind("Champions Ring Config.Scrapper", "Scrap PSG", false, "Allow scrapping Personal Shield Generators");

        //Config Printers
        public static ConfigEntry<bool> yellowPrintersConfig = CustomConfigFile.Bind("Champions Ring Config.YellowPrinters", "Yellow Printers", true, "Spawn Yellow printers in bazaar");
        /// <summary>
        /// Replaces the cost type on terminals that cost one boss item; the amount comes from
        /// yellowCostNum.
        /// </summary>
        public static ConfigEntry<CostTypeIndex> yellowCostConfig = CustomConfigFile.Bind("Champions Ring Config.YellowPrinters", "Yellow Printers Cost Type", CostTypeIndex.GreenItem, "What type of item printers take");
        /// <summary>
        /// With the defaults, a one-boss-item printer costs three green items instead.
        /// </summary>
        public static ConfigEntry<int> yellowCostNumConfig = CustomConfigFile.Bind("Champions Ring Config.YellowPrinters", "Yellow Printer Cost", 3, "How many of that item it takes");
        /// <summary>
        /// Applied after a free lunar terminal's cost has been set to 0, but only when its item is
        /// in championTierItems.
        /// </summary>
        public static ConfigEntry<CostTypeIndex> blueCostConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Champion Tier Cost Type", CostTypeIndex.RedItem, "What type of item Champion Tiers cost");
        public static ConfigEntry<int> blueCostNumConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Champion Tier Cost", 3, "How many of that item it takes");
        /// <summary>
        /// Gates the equipment barrels and their money at newt spawn, and the equipmentCount bonus
        /// from terminals set to item index 98.
        /// </summary>
        public static ConfigEntry<bool> spawnEquipmentConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Spawn Equipment", true, "Automate spawning equipment barrels, and money");
        /// <summary>
        /// Gates the seven printers placed at newt spawn and, with focusPrinters, the extra
        /// printers from terminals set to item index 107.
        /// </summary>
        public static ConfigEntry<bool> spawnPrintersConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Spawn Printers", true, "Automate spawning printers");
        /// <summary>
        /// When a free lunar terminal is set to item index 107, the terminal is disabled and extra
        /// printers and equipment credit are added.
        /// </summary>
        public static ConfigEntry<bool> focusPrintersConfig = CustomConfigFile.Bind("Champions Ring Config.Bazaar", "Focus Bazaar", true, "Automate Focused Convergence");


        /// <summary>
        /// Registers every hook. Each lambda gets the game's original method as orig, and calling
        /// it before or after the added code decides whether the added code sees the game's state
        /// before or after the game's own work.
        /// </summary>
        public void Awake()
        {
            //Stage Change
            On.RoR2.Run.FixedUpdate += (orig, self) =>
            {
                // A zero timer skips the countdown entirely, so the bazaar jump happens once per
                // run.
                if (stageChangeTimer != 0)
                {
                    if (stageChangeTimer == 1)
                    {
                        // Console commands here and below are submitted as the first player's
                        // network user, so they need at least one PlayerCharacterMasterController.
                        Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "next_stage bazaar");
                    }
                    stageChangeTimer--;
                }

                // seedCount and tomeCount use i as the slot, which ties each slot to the player's
                // position in the instances list rather than to a player identity.
                for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++)
                {
                    // Compares the live count of item index 82 with the last seen value to catch
                    // both gains and losses.
                    if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)82) != seedCount[i])
                    {
                        // Only a rise grants one of item index 66; a fall just moves the baseline,
                        // so losing and then regaining a seed grants again.
                        if (seedCount[i] < PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)82))
                        {
                            PlayerCharacterMasterController.instances[i].master.inventory.GiveItem((ItemIndex)66, 1);
                        }
                        // Recording the new count makes the grant happen once per rise instead of
                        // on every tick.
                        seedCount[i] = PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)82);
                    }

                    // Uses the same change check as above, applied to item index 94 and tomeCount.
                    if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)94) != tomeCount[i])
                    {
                        if (tomeCount[i] < PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)94))
                        {
                            // The placement rule is Direct, and DoSpawn receives the actual
                            // location as its position argument.
                            DirectorPlacementRule placementRule = new DirectorPlacementRule
                            {
                                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                                position = new Vector3(0f, 0f, 0f)
                            };
                            // Loaded once per rise and reused for every chest in the ring.
                            SpawnCard spawnCard = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscChest1");
                            // Mathf.Cos and Sin take radians, so chest j sits 3 units away at
                            // angle j radians. For example, j=0 is at offset (3, -0.5, 0) and j=1
                            // at about (1.62, -0.5, 2.52); twelve chests wrap the circle almost
                            // twice.
                            for(int j = 0; j < tomeChests; j++)
                            {
                                // Inside the bazaar the ring is centred on a fixed point;
                                // elsewhere it follows the body of the player whose count rose.
                                if (inBazaar)
                                {
                                    spawnCard.DoSpawn(new Vector3(-139.4f, -24.6f, -19.3f) + new Vector3(Cos(j) * 3, -0.5f, Sin(j) * 3), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCard, placementRule, new Xoroshiro128Plus(0ul)));
                                } else
                                {
                                    spawnCard.DoSpawn(PlayerCharacterMasterController.instances[i].master.GetBodyObject().transform.position + new Vector3(Cos(j) * 3, -0.5f, Sin(j) * 3), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCard, placementRule, new Xoroshiro128Plus(0ul)));
                                }
                                
                            }
                            // Money equal to 25 per chest is sent with no target argument, once
                            // per rise.
                            Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_money " + (tomeChests*25).ToString());
                        }
                        // Stores the new tome count so the chests spawn once per rise.
                        tomeCount[i] = PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)94);
                    }
                }

                // The game's own FixedUpdate runs after the checks above.
                orig(self);
            };

            //Callback for cell vents
            On.EntityStates.Missions.Arena.NullWard.Active.OnEnter += (orig, self) =>
            {
                // Runs each time a cell vent's ward enters its active state; the value is back at
                // 0 after each bazaar entry.
                cellVentsCompleted++;
                if (useShareSuite)
                {
                    // Vents 1 to 4 set white credit, 5 to 8 green, and 9 red; from the tenth vent
                    // on no branch matches and the credit keeps its last value.
                    if((cellVentsCompleted >= 0) && (cellVentsCompleted < 5))
                    {
                        // The integer division rounds down: 4 of item index 60 at 5 keys per drop
                        // adds nothing.
                        ShareSuite.ShareSuite.VoidFieldLootCredit.Value = whiteDrops + (Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)60, false, false)/keysToDrops);
                    }
                    else if ((cellVentsCompleted >= 5) && (cellVentsCompleted < 9))
                    {
                        ShareSuite.ShareSuite.VoidFieldLootCredit.Value = greenDrops + (Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)61, false, false)/aprToDrops);
                    }
                    else if (cellVentsCompleted == 9)
                    {
                        // The ninth vent ignores item counts and uses the base alone.
                        ShareSuite.ShareSuite.VoidFieldLootCredit.Value = redDrops;
                    }
                }

                // The boss spawns on the same ninth vent that sets red credit.
                if(useBoss && (cellVentsCompleted == 9))
                {
                    // Sums the positions of players that currently have a body and counts them, so
                    // the average below includes only living bodies.
                    Vector3 spawnPosition = new Vector3(0f,0f,0f);
                    int bodies = 0;
                    for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++)
                    {
                        if (PlayerCharacterMasterController.instances[i].master.GetBody())
                        {
                            spawnPosition += PlayerCharacterMasterController.instances[i].master.GetBody().transform.position;
                            bodies++;
                        }
                    }
                    // With two bodies at x=0 and x=10, the average is x=5; the next line raises it
                    // 50 units.
                    spawnPosition /= bodies;
                    spawnPosition.y += 50f;
                    // The prefab name comes from the visit number, so visit 2 looks up
                    // "ScavLunar2Master". The lookup needs a prefab with that name to exist.
                    GameObject scavMasterPrefab = MasterCatalog.FindMasterPrefab("ScavLunar" + bazaarVisitNumber.ToString() + "Master");
                    // The master object is created at the spawn point and registered with
                    // NetworkServer.Spawn before its body is spawned from the prefab's bodyPrefab.
                    GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(scavMasterPrefab, spawnPosition, Quaternion.identity);
                    CharacterMaster component = gameObject.GetComponent<CharacterMaster>();
                    NetworkServer.Spawn(gameObject);
                    component.SpawnBody(scavMasterPrefab.GetComponent<CharacterMaster>().bodyPrefab, spawnPosition, Quaternion.identity);
                }

                //grant finisher
                for (int i = 0; i < CharacterMaster.readOnlyInstancesList.Count; i++)
                {
                    // Every master holding any of item index 74, not only players, loses
                    // gestureCount of it when a vent starts; the OnExit hook and the bazaar sync
                    // give it back.
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)74) > 0)
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)74, gestureCount);
                    }
                }

                //update time
                float time = Run.instance.GetRunStopwatch();
                // Moves the run stopwatch 90 seconds forward through the fixed_time console
                // command, using the float's string form.
                time += 90f;
                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "fixed_time " + time.ToString());
                Chat.AddMessage("Timer updated");

                // The original OnEnter runs after all of the changes above.
                orig(self);
            };

            //Callback for cell vents
            On.EntityStates.Missions.Arena.NullWard.Active.OnExit += (orig, self) =>
            {
                // Runs when a vent's active state ends, and checks each player in turn.
                for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++)
                {
                    // A player who is dead and out of lives is respawned through RespawnExtraLife,
                    // unless they hold item index 73. That call goes through the hook below, so
                    // the seed rage logic can apply here.
                    if (PlayerCharacterMasterController.instances[i].master.IsDeadAndOutOfLivesServer() == true)
                    {
                        if((PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)73) <= 0))
                        { 
                            PlayerCharacterMasterController.instances[i].master.RespawnExtraLife();
                        }
                    }
                    // For players not holding item index 73, one of item index 67 turns into one
                    // of item index 66. This applies to living players too.
                    if ((PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)67) > 0))
                    {
                        if((PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)73) <= 0))
                        {
                            PlayerCharacterMasterController.instances[i].master.inventory.GiveItem((ItemIndex)66, 1);
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)67, 1);
                        }
                    }

                    //give back finisher mid bazaar
                    if ((PlayerCharacterMasterController.instances[i].master.inventory.GetEquipmentIndex() == (EquipmentIndex)34) && (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)74) < 1) && ((PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)73) <= 0)))
                    {
                        // Gives item index 74 back to holders of equipment index 34 who have none
                        // and are not in rage, after OnEnter removed it.
                        PlayerCharacterMasterController.instances[i].master.inventory.GiveItem((ItemIndex)74, gestureCount);
                    }

                    //Recover if Dreg defeated
                    if ((PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)73) > 0) && (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)99) > 0))
                    {
                        // Holding both item index 73 and the marker item index 99 means a rage
                        // respawn happened. Removing the configured amounts and the marker ends
                        // it.
                        Chat.AddMessage("Your mortality is restored");
                        // These amounts are the plain config values, while the respawn gave
                        // amounts scaled by the seed count, so a multi-seed respawn can leave some
                        // stacks behind.
                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)6, seedMonsterTooth);
                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)87, seedFocusCrystal);
                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)73, seedHealthDecay);
                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)99, 1);
                    }
                }

                // The original OnExit runs after each player has been handled.
                orig(self);
            };

            //Radar Ward
            On.RoR2.BuffWard.OnEnable += (orig, self) =>
            {
                // Only wards with this buff type get shrines, money and barrels; other BuffWards
                // pass straight to orig.
                if (self.buffType == (BuffIndex)47)
                {
                    // Filled below with the larger of barrelCount and the highest per-player count
                    // of item index 103.
                    int barrelMath;
                    //Crit Ward
                    if (Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)86, false, true) > 0)
                    {
                        // Any team holding of item index 86 puts one healing shrine 1.75 units
                        // above the ward.
                        DirectorPlacementRule placementRule = new DirectorPlacementRule
                        {
                            placementMode = DirectorPlacementRule.PlacementMode.Direct,
                            position = new Vector3(0f, 0f, 0f)
                        };
                        SpawnCard spawnCard = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineHealing");
                        spawnCard.DoSpawn(self.transform.position + new Vector3(0, 1.75f, 0), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCard, placementRule, new Xoroshiro128Plus(0ul)));
                        
                        // With a team count of 2 to 4, the loop places count-1 more shrines, 26
                        // units out at angle h*90-100 radians. A count of 3 spawns at h=2 (80 rad)
                        // and h=1 (-10 rad).
                        if (Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)86, false, true) > 1 && Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)86, false, true) <= 4)
                        {
                            for (int h = Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)86, false, true) - 1; h > 0; h--)
                            {
                                DirectorPlacementRule placementRule2 = new DirectorPlacementRule
                                {
                                    placementMode = DirectorPlacementRule.PlacementMode.Direct,
                                    position = new Vector3(0f, 0f, 0f)
                                };
                                SpawnCard spawnCard2 = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineHealing");
                                spawnCard2.DoSpawn(self.transform.position + new Vector3(Cos(h * 90 - 100) * 26, 0, Sin(h * 90 - 100) * 26), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCard2, placementRule2, new Xoroshiro128Plus(0ul)));
                            }
                        }
                        else if (Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)86, false, true) > 1)
                        {
                            // Above 4, h starts at count-1 but is clamped to 7, so at most 7 extra
                            // shrines are placed at angle h*45-100 radians; a count of 10 gives h
                            // = 7 down to 1.
                            for (int h = Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)86, false, true) - 1; h > 0; h--)
                            {
                                if (h > 7)
                                {
                                    h = 7;
                                }
                                DirectorPlacementRule placementRule2 = new DirectorPlacementRule
                                {
                                    placementMode = DirectorPlacementRule.PlacementMode.Direct,
                                    position = new Vector3(0f, 0f, 0f)
                                };
                                SpawnCard spawnCard2 = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineHealing");
                                spawnCard2.DoSpawn(self.transform.position + new Vector3(Cos(h * 45 - 100) * 26, 0, Sin(h * 45 - 100) * 26), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCard2, placementRule2, new Xoroshiro128Plus(0ul)));
                            }
                        }
                        // Each master holding item index 86 earns 12 money per stack, with h
                        // passed as the command's extra argument, so 3 stacks give 36.
                        for(int h = 0; h < CharacterMaster.readOnlyInstancesList.Count; h++)
                        {
                            if (CharacterMaster.readOnlyInstancesList[h].inventory.GetItemCount((ItemIndex)86) > 0)
                            {
                                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_money " + (12 * CharacterMaster.readOnlyInstancesList[h].inventory.GetItemCount((ItemIndex)86)).ToString() + " " + h.ToString());
                            }
                        }
                    }

                    

                    //Crowbar Ward
                    if (Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)114, false, true) > 0)
                    {
                        // Any team holding of item index 114 puts one chance shrine at offset
                        // (-10, 8, -10) from the ward.
                        DirectorPlacementRule placementRule = new DirectorPlacementRule
                        {
                            placementMode = DirectorPlacementRule.PlacementMode.Direct,
                            position = new Vector3(0, 0, 0)
                        };
                        SpawnCard spawnCard = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineChance");
                        spawnCard.DoSpawn(self.transform.position + new Vector3(-10, 8, -10), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCard, placementRule, new Xoroshiro128Plus(0ul)));
                        // Each master holding item index 114 gets 40 money, with h passed as the
                        // extra argument.
                        for (int h = 0; h < CharacterMaster.readOnlyInstancesList.Count; h++)
                        {
                            if (CharacterMaster.readOnlyInstancesList[h].inventory.GetItemCount((ItemIndex)114) > 0)
                            {
                                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_money 40 " + h.ToString());
                            }
                        }
                    }

                    // Starts from the config minimum and takes the largest single-player count of
                    // item index 103.
                    barrelMath = barrelCount;
                    for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++)
                    {
                        if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)103) > barrelMath)
                        {
                            barrelMath = PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)103);
                        }
                    }
                    //chests
                    if ((barrelMath/5) < ((PlayerCharacterMasterController.instances.Count/2) + 1))
                    {
                        for (int i = 0; i < PlayerCharacterMasterController.instances.Count/2 + 1; i++)
                        {
                            DirectorPlacementRule placementRule = new DirectorPlacementRule
                            {
                                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                                position = new Vector3(0f, 0f, 0f)
                            };
                            SpawnCard spawnCard2 = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscBarrel1");
                            // Barrel i sits 5 units out at angle i radians and 1 unit up.
                            spawnCard2.DoSpawn(self.transform.position + new Vector3(Cos(i) * 5, 1f, Sin(i) * 5), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCard2, placementRule, new Xoroshiro128Plus(0ul)));
                        }
                    } else
                    {
                        for (int i = 0; i < (barrelMath/5); i++)
                        {
                            DirectorPlacementRule placementRule = new DirectorPlacementRule
                            {
                                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                                position = new Vector3(0f, 0f, 0f)
                            };
                            SpawnCard spawnCard2 = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscBarrel1");
                            spawnCard2.DoSpawn(self.transform.position + new Vector3(Cos(i) * 5, 1f, Sin(i) * 5), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCard2, placementRule, new Xoroshiro128Plus(0ul)));
                        }
                    }
                }
                // orig runs after the spawns, so the ward's own enable logic comes last.
                orig(self);
            };

            //Multiplayer Champion Ring
            On.RoR2.CharacterMaster.RespawnExtraLife += (orig, self) =>
            {
                // orig runs first, so the master has respawned before the rage items are given.
                orig(self);
                //Dreg
                if ((self.inventory.GetItemCount((ItemIndex)82) > 0) && (self.inventory.GetItemCount((ItemIndex)66) == 0) && useHalcyon)
                {
                    Chat.AddMessage("You feel the Bulwark's hand");
                    // The seed count is read before a seed is removed below, so a 2-seed respawn
                    // divides and multiplies by 2.
                    self.inventory.GiveItem((ItemIndex)73, seedHealthDecay / self.inventory.GetItemCount((ItemIndex)82));
                    self.inventory.GiveItem((ItemIndex)99, 1);
                    self.inventory.GiveItem((ItemIndex)87, self.inventory.GetItemCount((ItemIndex)82) * seedFocusCrystal);
                    self.inventory.GiveItem((ItemIndex)6, self.inventory.GetItemCount((ItemIndex)82) * seedMonsterTooth);
                    // Each rage respawn uses up one of item index 67 and one seed.
                    self.inventory.RemoveItem((ItemIndex)67, 1);
                    self.inventory.RemoveItem((ItemIndex)82, 1);
                }
            };

            //Custom Scrapper
            On.RoR2.PickupPickerController.SetOptionsFromInteractor += (orig, self, activator) =>
            {
                // orig fills the options first; the early returns keep those options, and
                // otherwise the list is replaced below.
                orig(self, activator);
                if (!activator)
                {
                    Debug.Log("No activator.");
                    return;
                }
                var body = activator.GetComponent<CharacterBody>();
                if (!body)
                {
                    Debug.Log("No body.");
                    return;
                }
                var inventory = body.inventory;
                if (!inventory)
                {
                    Debug.Log("No inventory.");
                    return;
                }
                // Built from itemAcquisitionOrder, so options appear in the order the items were
                // first picked up.
                var list = new List<PickupPickerController.Option>();
                for (int itemIndex = 0; itemIndex < inventory.itemAcquisitionOrder.Count; itemIndex++)
                {
                    var resultIndex = inventory.itemAcquisitionOrder[itemIndex];
                    var itemDef = ItemCatalog.GetItemDef(resultIndex);
                    var pickupIndex = PickupCatalog.FindPickupIndex(resultIndex);

                    // Items in the parsed champion-tier list are never offered.
                    bool doesntContain = true;
                    //Scrapper Blacklist
                    for (int i = 0; i < championTierItems.Length; i++)
                    {
                        if (resultIndex == championTierItems[i])
                        {
                            doesntContain = false;
                            break;
                        }
                    }

                    // An item is offered when any tier rule matches (Lunar with scrapLunars, Tier3
                    // with scrapReds, scrapAny, or index 29 with scrapPSG). It must also not be
                    // item index 82, not champion tier, removable, not hidden, and without the
                    // CannotSteal tag. White and green items pass only through scrapAny.
                    if ((((itemDef.tier == ItemTier.Lunar && scrapLunars) || (itemDef.tier == ItemTier.Tier3 && scrapReds) || (scrapAny || (scrapPSG && resultIndex == (ItemIndex)29))) && (resultIndex != (ItemIndex)82)) && doesntContain && itemDef.canRemove && !itemDef.hidden && itemDef.DoesNotContainTag(ItemTag.CannotSteal))
                    {
                        list.Add(new PickupPickerController.Option
                        {
                            available = true,
                            pickupIndex = pickupIndex
                        });
                    }
                }
                Debug.Log(list.Count);
                // Replaces whatever orig set, so the picker shows only the filtered list, which
                // may be empty.
                self.SetOptionsServer(list.ToArray());
            };

            //Block Champion Ring drop other than first
            On.RoR2.PickupDropletController.CreatePickupDroplet += (orig, pickupIndex, position, velocity) =>
            {
                // With more than one player, a droplet whose item is in the champion-tier list is
                // not created at all; single-player runs drop everything.
                if (PlayerCharacterMasterController.instances.Count > 1)
                {
                    bool doesntContain = true;
                    // The loop scans the whole list with no early exit; the result is the same as
                    // stopping at the first match.
                    for (int i = 0; i < championTierItems.Length; i++)
                    {
                        if (pickupIndex.itemIndex == championTierItems[i])
                        {
                            doesntContain = false;
                        }
                    }

                    if (doesntContain)
                    {
                        orig(pickupIndex, position, velocity);
                    }
                }
                else
                {
                    orig(pickupIndex, position, velocity);
                }               
            };

            //Gifts
            On.EntityStates.NewtMonster.SpawnState.OnEnter += (orig, self) =>
            {
                // A newt spawn triggers the bazaar setup: gifts, equipment barrels, printers, the
                // scrapper, then the kill command.
                Chat.AddMessage("You are rewarded for your bravery.");
                // The loop runs from 0 to the master count minus one and sends i as the target
                // argument of each give_item command.
                for (int i = 0; i < (CharacterMaster.readOnlyInstancesList.Count - 1); i++)
                {
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_item " + newtGift1 + " " + i.ToString());
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_item " + newtGift2 + " " + i.ToString());
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_item " + newtGift3 + " " + i.ToString());
                    // Uses the same command form as the gifts, with removeTonic as the count.
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_item TonicAffliction " + removeTonic.ToString() + " " + i.ToString());
                }

                if (spawnEquipment)
                {
                    DirectorPlacementRule placementRuleFinal = new DirectorPlacementRule
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Direct,
                        position = new Vector3(0f, 0f, 0f)
                    };
                    // The barrel grid starts here, and each barrel moves x by -2.5 and z by +1.75.
                    float x = -92.3f;
                    float z = -35f;
                    SpawnCard spawnCardEquipmentBarrel = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscEquipmentBarrel");
                    int moneyTotal = 0;
                    for (int i = 0; i < equipmentCount; i++)
                    {
                        // Every 10th barrel after the first starts a new row, moved +25.5 in x and
                        // -14.5 in z from the current point. After 10 barrels the point is
                        // (-117.3, -17.5), so the 11th sits at (-91.8, -32).
                        if (((i % 10) == 0) && (i != 0))
                        {
                            x = x + 25.5f;
                            z = z - 14.5f;
                        }
                        spawnCardEquipmentBarrel.DoSpawn(new Vector3(x, -26, z), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCardEquipmentBarrel, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                        x -= 2.5f;
                        z += 1.75f;
                        // Each barrel adds 25 to the money total paid out below.
                        moneyTotal += 25;

                    }

                    // 6 barrels give 150 money, sent with no target argument.
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_money " + moneyTotal.ToString());
                    // Sets the count back to two per player, dropping the first-visit bonus and
                    // any amounts added from terminal items.
                    equipmentCount = (PlayerCharacterMasterController.instances.Count * 2);
                }
                
                // Seven printers at fixed bazaar coordinates: one military, two large and four
                // regular, each turned a further 90 degrees around y.
                if (spawnPrinters)
                {
                    DirectorPlacementRule placementRuleFinal = new DirectorPlacementRule
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Direct,
                        position = new Vector3(0f, 0f, 0f)
                    };
                    SpawnCard spawnCardMilitaryUpgrade = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorMilitary");
                    spawnCardMilitaryUpgrade.DoSpawn(new Vector3(-77.7f, -22.5f, -77.5f), Quaternion.Euler(new Vector3(0.1f, 90f, 0.1f)), new DirectorSpawnRequest(spawnCardMilitaryUpgrade, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                    SpawnCard spawnCardLarge = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorLarge");
                    spawnCardLarge.DoSpawn(new Vector3(-82.5f, -22.5f, -77.8f), Quaternion.Euler(new Vector3(0.1f, 180f, 0.1f)), new DirectorSpawnRequest(spawnCardLarge, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                    spawnCardLarge.DoSpawn(new Vector3(-85.8f, -22.5f, -76.1f), Quaternion.Euler(new Vector3(0.1f, 270f, 0.1f)), new DirectorSpawnRequest(spawnCardLarge, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                    SpawnCard spawnCardDuplicator = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicator");
                    spawnCardDuplicator.DoSpawn(new Vector3(-88.7f, -22.5f, -70.3f), Quaternion.Euler(new Vector3(0.1f, 360f, 0.1f)), new DirectorSpawnRequest(spawnCardDuplicator, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                    spawnCardDuplicator.DoSpawn(new Vector3(-92.4f, -22.5f, -68.6f), Quaternion.Euler(new Vector3(0.1f, 450f, 0.1f)), new DirectorSpawnRequest(spawnCardDuplicator, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                    spawnCardDuplicator.DoSpawn(new Vector3(-95.9f, -22.5f, -66.3f), Quaternion.Euler(new Vector3(0.1f, 540f, 0.1f)), new DirectorSpawnRequest(spawnCardDuplicator, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                    spawnCardDuplicator.DoSpawn(new Vector3(-101.9f, -22.5f, -64.1f), Quaternion.Euler(new Vector3(0.1f, 630f, 0.1f)), new DirectorSpawnRequest(spawnCardDuplicator, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                }

                // A single scrapper at a fixed point.
                if (scrapper)
                {
                    DirectorPlacementRule placementRuleFinal = new DirectorPlacementRule
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Direct,
                        position = new Vector3(0f, 0f, 0f)
                    };
                    SpawnCard spawnCardScrapper = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscScrapper");
                    spawnCardScrapper.DoSpawn(new Vector3(-71.1f, -24.1f, -29.1f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCardScrapper, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                }

                // Three wild printers at fixed points, whose boss-item cost is later replaced in
                // SetPickupIndex.
                if (yellowPrinters)
                {
                    DirectorPlacementRule placementRuleFinal = new DirectorPlacementRule
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Direct,
                        position = new Vector3(0f, 0f, 0f)
                    };
                    SpawnCard spawnCardWildUpgrade = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorWild");
                    spawnCardWildUpgrade.DoSpawn(new Vector3(-84.5f, -23.8f, -5.7f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCardWildUpgrade, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                    spawnCardWildUpgrade.DoSpawn(new Vector3(-88.8f, -24.4f, -7.9f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCardWildUpgrade, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                    spawnCardWildUpgrade.DoSpawn(new Vector3(-124.4f, -24.2f, -4.1f), Quaternion.Euler(new Vector3(0.1f, 90f, 0.1f)), new DirectorSpawnRequest(spawnCardWildUpgrade, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                }

                
                // Kills every neutral-team character through the console before orig runs.
                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "kill_all neutral");


                // The newt's own spawn state starts after the setup above.
                orig(self);
            };


            //Run Start
            On.RoR2.Run.Start += (orig, self) =>
            {
                // Fresh arrays start every player's baseline at 0, so items kept from before a
                // run's first tick count as a rise.
                seedCount = new int[16];
                tomeCount = new int[16];
                // Starts the 30-tick countdown to the first bazaar jump.
                stageChangeTimer = 30;

                MonoBehaviour.print("Champions Ring Core - Parsing Chapion Tier items from config...");
                int championTierItemsIndex = 0;
                string selected = championTiers.Value;
                // For each ';' at i, the inner loop finds the next ';' at j and parses the text
                // between them. The final ';' has no later ';', so it produces nothing.
                for (int i = 0; i < selected.Length; i++)
                {
                    if (selected.Substring(i, 1) == ";")
                    {
                        for (int j = (i + 1); j < selected.Length; j++)
                        {
                            if (selected.Substring(j, 1) == ";")
                            {
                                MonoBehaviour.print("Parsing Item ID - " + selected.Substring(i + 1, j - i - 1).ToString());
                                MonoBehaviour.print("Parsed ID as ItemIndex - " + ((ItemIndex)int.Parse(selected.Substring(i + 1, j - i - 1))).ToString());
                                // Casts the parsed number straight to ItemIndex.
                                championTierItems[championTierItemsIndex] = (ItemIndex)(int.Parse(selected.Substring(i + 1, j - i - 1)));
                                championTierItemsIndex += 1;
                                break;
                            }
                        }
                    }
                }
                // Trims the array to the parsed count so that later membership loops check only
                // real entries.
                Array.Resize(ref championTierItems, championTierItemsIndex);
                MonoBehaviour.print("Champions Ring Core - Parsed Items succesfully!");


                // orig runs before the counters are reset below, and equipmentCount reads the
                // player count after it.
                orig(self);

                // With 2 players and the default bonus, the first bazaar gets 6 equipment barrels.
                equipmentCount = (PlayerCharacterMasterController.instances.Count * 2 + bonusEquipment);
                cellVentsCompleted = 0;
                bazaarVisitNumber = 0;
                inBazaar = false;
                lunarMaxVisions = 0;
                lunarMaxCrown = 0;
                lunarMaxRachis = 0;
                lunarMaxTrans = 0;
                lunarMaxBloom = 0;
            };

            //Enable Persisting Finisher
            On.RoR2.BazaarController.Update += (orig, self) =>
            {
                // Runs every bazaar frame over all masters. Each check removes at most one stack
                // per frame, so a surplus of three clears in three frames.
                for (int i = 0; i < CharacterMaster.readOnlyInstancesList.Count; i++)
                {
                    // The lunarMax counters are shared by the whole run, so any master holding
                    // more than the number of terminals set to that item loses a stack.
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)44) > lunarMaxCrown)
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)44, 1);
                    }
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)115) > lunarMaxRachis)
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)115, 1);
                    }
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)49) > lunarMaxTrans)
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)49, 1);
                    }
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)71) > lunarMaxBloom)
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)71, 1);
                    }
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)96) > lunarMaxVisions)
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)96, 1);
                    }

                    //Limit Lunar nerf weapons
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)120) > purityCap)
                    {
                        // The three caps on item indexes 120, 88 and 114 are fixed config values,
                        // not counters.
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)120, 1);
                    }
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)88) > stridesCap)
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)88, 1);
                    }
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)114) > gougeCap)
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)114, 1);
                    }

                    //Dreg
                    if (CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)82) > 1)
                    {
                        // Leaves each master with at most one of item index 82 while in the
                        // bazaar.
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)82, 1);
                    }

                    if ((CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)74) == 0) && (CharacterMaster.readOnlyInstancesList[i].inventory.GetEquipmentIndex() == (EquipmentIndex)34))
                    {
                        // The next two checks tie item index 74 to equipment index 34. Holding the
                        // equipment with no stacks gives gestureCount; holding stacks without it
                        // removes gestureCount.
                        CharacterMaster.readOnlyInstancesList[i].inventory.GiveItem((ItemIndex)74, gestureCount);
                    }

                    //Re-give finisher beyond Run start and stage 1
                    if ((CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)74) > 0) && (CharacterMaster.readOnlyInstancesList[i].inventory.GetEquipmentIndex() != (EquipmentIndex)34))
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)74, gestureCount);
                    }
                }

                orig(self);
            };

            //Entering Bazaar
            On.RoR2.BazaarController.Start += (orig, self) =>
            {
                // Marks the bazaar, counts the visit and resets the vent count, so the next arena
                // starts again at white credit.
                inBazaar = true;
                bazaarVisitNumber++;
                cellVentsCompleted = 0;
                Chat.AddMessage("Entering Bazaar visit number " + bazaarVisitNumber.ToString());
                // Sets the cleared stages to 2n-1: visit 1 gives 1 and visit 3 gives 5.
                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "run_set_stages_cleared " + ((bazaarVisitNumber * 2) - 1).ToString());
                // Sets the stopwatch to (n-1)*900+300 seconds: visit 1 gives 300 and visit 3 gives
                // 2100.
                Run.instance.SetRunStopwatch((bazaarVisitNumber - 1) * 900 + 300);
                orig(self);
            };

            //Leaving Bazaar
            On.RoR2.BazaarController.OnDestroy += (orig, self) =>
            {
                // Cleared when the bazaar controller is destroyed, which ends the bazaar placement
                // for tome chests and the arena routing.
                inBazaar = false;
                orig(self);
            };

            //Prevent finisher use if recycler
            On.RoR2.EquipmentSlot.PerformEquipmentAction += (orig, self, equipmentIndex) =>
            {
                // Applies the same item index 74 and equipment index 34 sync as the bazaar Update,
                // to every master, before any equipment action runs.
                for(int i = 0; i < CharacterMaster.readOnlyInstancesList.Count; i++)
                {
                    if ((CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)74) == 0) && (CharacterMaster.readOnlyInstancesList[i].inventory.GetEquipmentIndex() == (EquipmentIndex)34))
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.GiveItem((ItemIndex)74, gestureCount);
                    }
                    //Re-give finisher beyond Run start and stage 1
                    if ((CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount((ItemIndex)74) > 0) && (CharacterMaster.readOnlyInstancesList[i].inventory.GetEquipmentIndex() != (EquipmentIndex)34))
                    {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem((ItemIndex)74, gestureCount);
                    }
                }

                //Radial Projection Lunar Pool
                if ((int)equipmentIndex == 24 && useRadarWard)
                {
                    // Builds the aim ray from the slot's private inputBank, read through
                    // reflection.
                    Ray aimRay = new Ray(self.GetFieldValue<InputBankTest>("inputBank").aimOrigin, self.GetFieldValue<InputBankTest>("inputBank").aimDirection);
                    RaycastHit raycastHit;
                    float rayDistance = 100000f;
                    // Casts against world geometry only, ignoring triggers, up to 100000 units.
                    if (Physics.Raycast(aimRay, out raycastHit, rayDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        // The ward is placed at the hit point and turned to face the surface
                        // normal. If the prefab is active, Unity runs OnEnable inside Instantiate,
                        // before the field writes below.
                        GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/NetworkedObjects/WarbannerWard"), raycastHit.point, Util.QuaternionSafeLookRotation(raycastHit.normal, Vector3.forward));
                        // The BuffWard fields are written by reflection and the object is spawned
                        // on the network afterwards.
                        gameObject.GetComponent<BuffWard>().SetFieldValue<BuffIndex>("buffType", scannerBuffType);
                        gameObject.GetComponent<BuffWard>().SetFieldValue<float>("buffDuration", 0.5f);
                        gameObject.GetComponent<BuffWard>().SetFieldValue<bool>("floorWard", false);
                        gameObject.GetComponent<BuffWard>().SetFieldValue<bool>("expires", true);
                        gameObject.GetComponent<BuffWard>().SetFieldValue<float>("expireDuration", Convert.ToSingle(bannerTime));
                        gameObject.GetComponent<BuffWard>().GetFieldValue<TeamFilter>("teamFilter").SetTeamServer(scannerBuffTeam);
                        NetworkServer.Spawn(gameObject);
                    } else
                    {
                        // Without a world hit, the method returns false and orig is not called.
                        return false;
                    }
                }
                else if((int)equipmentIndex == 34)
                {
                    // Calls the slot's private FindPickupController through reflection with the
                    // slot's aim ray.
                    GenericPickupController pickupController = self.InvokeMethod<GenericPickupController>("FindPickupController", new object[]
                        {
                            self.InvokeMethod<Ray>("GetAimRay", new object[]
                            {

                            }),
                            10f,
                            30f,
                            true,
                            self.equipmentIndex == (EquipmentIndex)34
                        });
                    // A lunar pickup in range makes the action return false without calling orig.
                    if (pickupController && pickupController.pickupIndex.IsLunar())
                    {
                        return false;
                    }
                }

                // All other equipment, and successful radar placements, go on to the original
                // action.
                return orig(self, equipmentIndex);
            };

            //When you purchase an item
            On.RoR2.ShopTerminalBehavior.SetPickupIndex += (orig, self, newPickupIndex, newHidden) =>
            {
                // orig sets the item first; the costs are changed afterwards.
                orig(self, newPickupIndex, newHidden);
                // Only terminals costing exactly 2 lunar coins are changed; they become free.
                if((self.GetComponentInParent<PurchaseInteraction>().costType == CostTypeIndex.LunarCoin) && (self.GetComponentInParent<PurchaseInteraction>().cost == 2))
                {
                    self.GetComponentInParent<PurchaseInteraction>().costType = CostTypeIndex.LunarCoin;
                    self.GetComponentInParent<PurchaseInteraction>().cost = 0;

                    //Bonus Printer Items
                    if ((newPickupIndex.itemIndex == (ItemIndex)107) && focusPrinters)
                    {
                        Chat.AddMessage("The Bazaar is Focused.");
                        self.GetComponentInParent<PurchaseInteraction>().available = false;
                        DirectorPlacementRule placementRuleFinal = new DirectorPlacementRule
                        {
                            placementMode = DirectorPlacementRule.PlacementMode.Direct,
                            position = new Vector3(0f, 0f, 0f)
                        };
                        // The extra printers need spawnPrinters too; the wild printer below needs
                        // yellowPrinters.
                        if (focusPrinters && spawnPrinters)
                        {
                            SpawnCard spawnCardMilitaryUpgrade = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorMilitary");
                            spawnCardMilitaryUpgrade.DoSpawn(new Vector3(-72.2f, -26.5f, -72.7f), Quaternion.Euler(new Vector3(0.1f, 90f, 0.1f)), new DirectorSpawnRequest(spawnCardMilitaryUpgrade, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                            SpawnCard spawnCardLarge = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorLarge");
                            spawnCardLarge.DoSpawn(new Vector3(-74.1f, -24.6f, -65f), Quaternion.Euler(new Vector3(0.1f, 180f, 0.1f)), new DirectorSpawnRequest(spawnCardLarge, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                            spawnCardLarge.DoSpawn(new Vector3(-77.8f, -24.7f, -61.8f), Quaternion.Euler(new Vector3(0.1f, 270f, 0.1f)), new DirectorSpawnRequest(spawnCardLarge, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                            SpawnCard spawnCardDuplicator = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicator");
                            spawnCardDuplicator.DoSpawn(new Vector3(-98.2f, -22.2f, -63.7f), Quaternion.Euler(new Vector3(0.1f, 360f, 0.1f)), new DirectorSpawnRequest(spawnCardDuplicator, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                            spawnCardDuplicator.DoSpawn(new Vector3(-104.3f, -22.3f, -60.4f), Quaternion.Euler(new Vector3(0.1f, 360f, 0.1f)), new DirectorSpawnRequest(spawnCardDuplicator, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                        }
                        if (yellowPrinters && focusPrinters)
                        {
                            SpawnCard spawnCardWildUpgrade = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorWild");
                            spawnCardWildUpgrade.DoSpawn(new Vector3(-107.7f, -24.3f, -5.6f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(spawnCardWildUpgrade, placementRuleFinal, new Xoroshiro128Plus(0ul)));
                        }
                        // Adds one barrel per player to the next newt spawn.
                        equipmentCount += PlayerCharacterMasterController.instances.Count;
                    }
                    else if ((newPickupIndex.itemIndex == (ItemIndex)98) && spawnEquipment)
                    {
                        // Item index 98 with spawnEquipment disables the terminal and adds two
                        // barrels per player.
                        Chat.AddMessage("The Beads of Fealty grant gifts!");
                        self.GetComponentInParent<PurchaseInteraction>().available = false;
                        equipmentCount += (PlayerCharacterMasterController.instances.Count *2);
                    }
                    else if (newPickupIndex.itemIndex == (ItemIndex)49)
                    {
                        // The else-if branches below raise a lunarMax counter each time a terminal
                        // is set to that item, which raises the amount BazaarController.Update
                        // allows.
                        lunarMaxTrans += 1;
                    }
                    else if (newPickupIndex.itemIndex == (ItemIndex)44)
                    {
                        lunarMaxCrown += 1;
                    }
                    else if (newPickupIndex.itemIndex == (ItemIndex)96)
                    {
                        lunarMaxVisions += 1;
                    }
                    else if (newPickupIndex.itemIndex == (ItemIndex)115)
                    {
                        lunarMaxRachis += 1;
                    }
                    else if (newPickupIndex.itemIndex == (ItemIndex)71)
                    {
                        lunarMaxBloom += 1;
                    }

                    //champion tiers
                    for (int i = 0; i < championTierItems.Length; i++)
                    {
                        if (newPickupIndex.itemIndex == championTierItems[i])
                        {
                            // Overrides the free cost with the champion-tier cost; the first match
                            // ends the search.
                            self.GetComponentInParent<PurchaseInteraction>().costType = blueCost;
                            self.GetComponentInParent<PurchaseInteraction>().cost = blueCostNum;
                            break;
                        }
                    }
                }
                else if ((self.GetComponentInParent<PurchaseInteraction>().costType == CostTypeIndex.BossItem) && (self.GetComponentInParent<PurchaseInteraction>().cost == 1) && (yellowPrinters))
                {
                    // With the defaults, a printer that costs one boss item costs three green
                    // items instead.
                    self.GetComponentInParent<PurchaseInteraction>().costType = yellowCost;
                    self.GetComponentInParent<PurchaseInteraction>().cost = yellowCostNum;
                }
            };

            // Replaces SetNoPickup with a no-op and never calls orig, so terminals keep their
            // current pickup.
            On.RoR2.ShopTerminalBehavior.SetNoPickup += (orig, self) =>
            {
                return;
            };
            //When printers are finished
            On.RoR2.ShopTerminalBehavior.SetHasBeenPurchased += (orig, self, newHasBeenPurchased) =>
            {
                // Replaces SetHasBeenPurchased without calling orig. The interaction is made
                // available again and its lock object cleared, so terminals can be used again
                // after a purchase.
                self.GetComponentInParent<PurchaseInteraction>().available = true;
                self.GetComponentInParent<PurchaseInteraction>().lockGameObject = null;
            };
            
            //Leaving Bazaar
            On.RoR2.SceneExitController.Begin += (orig, self) =>
            {
                // Only exits that would follow the run's normal next stage are rerouted; exits
                // with a set destination pass through.
                if (self.useRunNextStageScene)
                {
                    self.useRunNextStageScene = false;
                    if (inBazaar)
                    {
                        // Leaving the bazaar leads to the arena.
                        self.destinationScene = SceneCatalog.GetSceneDefFromSceneName("arena");
                    }
                    else
                    {
                        // With a total of 4, exits after visits 1 to 3 return to the bazaar, and
                        // after the fourth visit they go to the moon.
                        if (bazaarVisitNumber < bazaarVisitTotal)
                        {
                            self.destinationScene = SceneCatalog.GetSceneDefFromSceneName("bazaar");
                        } else
                        {
                            self.destinationScene = SceneCatalog.GetSceneDefFromSceneName("moon");
                        }
                    }
                }

                // orig starts the exit using the destination chosen above.
                orig(self);
            };
        }
    }
}
