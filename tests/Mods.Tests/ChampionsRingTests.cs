/*
 * Tests for the ChampionsRingCore plugin, run inside a simulated game harness in which Game.Fresh
 * starts a run with a chosen number of players and Game.Frame advances one tick. The plugin is
 * fetched by its id, and its public fields are written directly to set up a scenario. The plugin
 * reacts through game hooks: spawn states, controllers being added or destroyed, purchases,
 * equipment use and respawns. Results are read from what the harness records: console commands in
 * RoR2.Console.submitted, chat lines in Chat.messages, spawned cards with their positions,
 * droplets and inventories. Most tests start with Game.Fresh so these records and the plugin's
 * counters begin empty.
 */
using System.IO;
using System.Linq;
using R2API.Utils;
using RoR2;
using UnityEngine;
using Xunit;
using Active = EntityStates.Missions.Arena.NullWard.Active;
using Ring = ChampionsRingCore.ChampionsRingCore;

namespace Mods.Tests
{
    public class ChampionsRingTests
    {
        /// <summary>
        /// The object returned here is the one whose fields the plugin's hooks read, so assignments
        /// such as Plugin.inBazaar = true change what later frames do.
        /// </summary>
        static Ring Plugin => Game.Plugin<Ring>("com.SyneRel.ChampionsRingCore");

        /// <summary>
        /// Player indices follow PlayerCharacterMasterController.instances, so an index is only
        /// valid below the player count passed to Game.Fresh.
        /// </summary>
        static Inventory Inventory(int player = 0) => PlayerCharacterMasterController.instances[player].master.inventory;

        /// <summary>
        /// Counts come back in the order the item indices were passed, so expected arrays line up
        /// position by position with the indices listed in each call.
        /// </summary>
        static int[] Counts(Inventory inventory, params int[] items) => items.Select(i => inventory.GetItemCount((ItemIndex)i)).ToArray();

        /// <summary>
        /// Builds text in the same "card at position" form as Spawns, so expected and recorded
        /// spawns are compared as Vector3.ToString text rather than as exact floats; small float
        /// differences from the Cos and Sin offsets then disappear in the formatting.
        /// </summary>
        static string Spawn(string card, float x, float y, float z) => card + " at " + new Vector3(x, y, z);

        static string[] Spawns() => SpawnCard.spawned.Select(s => s.card + " at " + s.position).ToArray();

        static string[] Cards() => SpawnCard.spawned.Select(s => s.card).ToArray();

        static string[] Repeat(string text, int count) => Enumerable.Repeat(text, count).ToArray();

        /// <summary>
        /// The config file is written once the plugin loads, and the loaded values reflect what is
        /// in that file rather than only the defaults.
        /// </summary>
        [Fact]
        public void ConfigIsWrittenWithDefaultsAndReadsValuesFromTheFile()
        {
            var lines = File.ReadAllLines(Game.ChampionsConfig);
            // Each "# Default value: X" marker is paired with the line right after it, which holds
            // the entry as "Key = value"; the lookup at i + 1 relies on a marker never being the
            // file's last line.
            var entries = Enumerable.Range(0, lines.Length).Where(i => lines[i].StartsWith("# Default value: "))
                .Select(i => (value: lines[i].Substring("# Default value: ".Length), line: lines[i + 1])).ToList();
            Assert.Equal(44, entries.Count);
            Assert.Equal(new[] { ("12", "Tome Chests = 2") }, entries.Where(e => !e.line.EndsWith(" = " + e.value)));
            Assert.Contains("Champion Tier Items = ;86;5;31;2;32;35;50;38;51;97;101;68;75;80;94;112;90;111;43;", lines);
            Assert.Equal((2, 15, CostTypeIndex.GreenItem, (BuffIndex)47), (Plugin.tomeChests, Plugin.gestureCount, Plugin.yellowCost, Plugin.scannerBuffType));
        }

        [Fact]
        public void RunStartParsesChampionsResetsCountersAndGoesToTheBazaarAfter30Ticks()
        {
            var ring = Plugin;
            (ring.bazaarVisitNumber, ring.inBazaar, ring.cellVentsCompleted, ring.lunarMaxCrown, ring.lunarMaxBloom) = (3, true, 5, 2, 1);
            Game.Fresh(2);
            Assert.Equal((0, false, 0, 0, 0, 6), (ring.bazaarVisitNumber, ring.inBazaar, ring.cellVentsCompleted, ring.lunarMaxCrown, ring.lunarMaxBloom, ring.equipmentCount));
            // The private field is read through reflection; the empty pieces produced by the
            // leading and trailing semicolons of the config string are dropped, and the order of
            // the list is kept.
            Assert.Equal(new[] { 86, 5, 31, 2, 32, 35, 50, 38, 51, 97, 101, 68, 75, 80, 94, 112, 90, 111, 43 }, ring.GetFieldValue<ItemIndex[]>("championTierItems").Select(i => (int)i));
            // The loop runs 28 frames with no console command submitted; the bazaar command
            // appears only after the two further frames that follow.
            for (int tick = 2; tick < 30; tick++)
            {
                Game.Frame();
            }
            Assert.Empty(RoR2.Console.submitted);
            Game.Frame();
            Game.Frame();
            Assert.Equal(new[] { "next_stage bazaar" }, RoR2.Console.submitted);
        }

        [Fact]
        public void SeedGivesADioOnceAndTomeSpawnsChestsAroundThePlayerOrTheBazaar()
        {
            Game.Fresh(2);
            // Player 0 receives item 82 and player 1 receives item 94; the effects of the two
            // items are then checked separately.
            Inventory(0).GiveItem((ItemIndex)82);
            Inventory(1).GiveItem((ItemIndex)94);
            Game.Frame();
            Game.Frame();
            // After two frames player 0 has one item 66, not two, so the grant is made once and
            // not repeated on the second frame.
            Assert.Equal(new[] { 1, 0 }, new[] { Inventory(0), Inventory(1) }.Select(i => i.GetItemCount((ItemIndex)66)));
            // Outside the bazaar the two chests (tomeChests = 2) are placed on a circle of radius
            // 3 around x = 2, z = 0, and chest i sits at angle i radians. Chest 0 is therefore at
            // x = 2 + 3 = 5, z = 0, and chest 1 at (2 + 3cos1, 3sin1), both at y = -0.5.
            Assert.Equal(new[] { Spawn("iscChest1", 5f, -0.5f, 0f), Spawn("iscChest1", 2f + Mathf.Cos(1) * 3, -0.5f, Mathf.Sin(1) * 3) }, Spawns());
            Plugin.inBazaar = true;
            // With inBazaar set, a single GiveItem of two units adds only two more chests, the
            // same number as the first gain.
            Inventory(0).GiveItem((ItemIndex)94, 2);
            Game.Frame();
            // In the bazaar the circle is centred on the fixed point (-139.4, -25.1, -19.3)
            // instead of the player, so chest 0 lands at -139.4 + 3 = -136.4.
            Assert.Equal(Spawn("iscChest1", -136.4f, -25.1f, -19.3f), Spawns()[2]);
            Assert.Equal(Spawn("iscChest1", -139.4f + Mathf.Cos(1) * 3, -25.1f, -19.3f + Mathf.Sin(1) * 3), Spawns()[3]);
            Assert.Equal(4, SpawnCard.spawned.Count);
            // One give_money 50 is submitted for each of the two gain events of item 94, not one
            // for each chest.
            Assert.Equal(Repeat("give_money 50", 2), RoR2.Console.submitted);
        }

        [Fact]
        public void EnteringTheBazaarCountsTheVisitAndSetsStagesAndClock()
        {
            Game.Fresh();
            // Set to a nonzero value so that the reset to 0 on entering the bazaar can be
            // observed.
            Plugin.cellVentsCompleted = 4;
            // Adding a BazaarController is what counts as entering; the plugin's effects become
            // visible after the next frame.
            var bazaar = new GameObject("Bazaar").AddComponent<BazaarController>();
            Game.Frame();
            Assert.Equal((true, 1, 0), (Plugin.inBazaar, Plugin.bazaarVisitNumber, Plugin.cellVentsCompleted));
            Assert.Equal(300.1, Run.instance.GetRunStopwatch(), 3);
            // Destroying the controller clears inBazaar at once, without a frame in between.
            Object.Destroy(bazaar.gameObject);
            Assert.False(Plugin.inBazaar);
            new GameObject("Bazaar").AddComponent<BazaarController>();
            Game.Frame();
            Assert.Equal(1200.1, Run.instance.GetRunStopwatch(), 3);
            Assert.Equal(new[] { "Entering Bazaar visit number 1", "Entering Bazaar visit number 2" }, Chat.messages);
            // Visit 1 sets stages cleared to 1 with a clock of 300.1, and visit 2 sets stages
            // cleared to 3 with a clock of 1200.1.
            Assert.Equal(new[] { "run_set_stages_cleared 1", "run_set_stages_cleared 3" }, RoR2.Console.submitted);
        }

        [Fact]
        public void BazaarTakesBackItemsAboveTheirCapsOneATickAndGivesGesturesWithTheRecycler()
        {
            Game.Fresh();
            // The cap for item 44 is taken from lunarMaxCrown, so setting it to 1 keeps one unit
            // of that item.
            Plugin.lunarMaxCrown = 1;
            var items = new[] { 44, 115, 49, 71, 96, 120, 88, 114, 82 };
            foreach (var item in items)
            {
                Inventory().GiveItem((ItemIndex)item, 2);
            }
            // Equipment 34 is held so that the bazaar also hands out gestures: item 74 appears
            // with a count of 15, which is gestureCount.
            Inventory().SetEquipmentIndex((EquipmentIndex)34);
            new GameObject("Bazaar").AddComponent<BazaarController>();
            Game.Frame();
            // The first tick takes one unit from each of the nine items, bringing every stack of
            // two down to 1.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 15 }, Counts(Inventory(), items.Append(74).ToArray()));
            Game.Frame();
            // The second tick removes the last unit of items 115, 49, 71 and 96, while 44 (at its
            // cap of 1), 120, 88, 114 and 82 stay at 1.
            Assert.Equal(new[] { 1, 0, 0, 0, 0, 1, 1, 1, 1, 15 }, Counts(Inventory(), items.Append(74).ToArray()));
            Inventory().SetEquipmentIndex(EquipmentIndex.None);
            Game.Frame();
            // Once equipment 34 is gone, the next frame takes all 15 gestures back.
            Assert.Equal(0, Inventory().GetItemCount((ItemIndex)74));
        }

        [Fact]
        public void NewtGivesGiftsBarrelsMoneyPrintersAndScrapper()
        {
            Game.Fresh(2);
            // A ShopkeeperMaster is present in the scene when the spawn state is entered; kill_all
            // neutral is among the submitted commands.
            Object.Instantiate(MasterCatalog.FindMasterPrefab("ShopkeeperMaster"), Vector3.zero, Quaternion.identity);
            new EntityStates.NewtMonster.SpawnState().OnEnter();
            Assert.Equal(new[] { "You are rewarded for your bravery." }, Chat.messages);
            // Four give_item commands are built for each player index, in the order player 0 then
            // player 1; TonicAffliction -1 takes one away.
            var gifts = new[] { 0, 1 }.SelectMany(i => new[] { "Infusion 5 ", "None 0 ", "None 0 ", "TonicAffliction -1 " }.Select(g => "give_item " + g + i));
            Assert.Equal(gifts.Concat(new[] { "give_money 150", "kill_all neutral" }), RoR2.Console.submitted);
            // The order of cards is checked exactly: six equipment barrels, one military printer,
            // two large, four small, the scrapper, then three wild printers.
            Assert.Equal(Repeat("iscEquipmentBarrel", 6).Concat(new[] { "iscDuplicatorMilitary" }).Concat(Repeat("iscDuplicatorLarge", 2))
                .Concat(Repeat("iscDuplicator", 4)).Concat(new[] { "iscScrapper" }).Concat(Repeat("iscDuplicatorWild", 3)), Cards());
            Assert.Equal(Spawn("iscEquipmentBarrel", -104.8f, -26f, -26.25f), Spawns()[5]);
            // After the spawn state equipmentCount is 4, where Game.Fresh left it at 6.
            Assert.Equal(4, Plugin.equipmentCount);
        }

        [Fact]
        public void LunarShopIsFreeGrantsBonusesRaisesCapsAndPricesChampionsAndPrinters()
        {
            Game.Fresh(2);
            // The plugin reacts as soon as the terminal's pickup is set, which is why the
            // assertions follow each call directly.
            PurchaseInteraction Terminal(CostTypeIndex costType, int cost, int item)
            {
                var purchase = new GameObject("Terminal").AddComponent<PurchaseInteraction>();
                (purchase.costType, purchase.cost) = (costType, cost);
                purchase.gameObject.AddComponent<ShopTerminalBehavior>().SetPickupIndex(new PickupIndex(item));
                return purchase;
            }
            var focus = Terminal(CostTypeIndex.LunarCoin, 2, 107);
            // The terminal for item 107 has its lunar cost set to 0 and is made unavailable; it
            // also raises equipmentCount from 6 to 8 and spawns the six printers checked next.
            Assert.Equal((CostTypeIndex.LunarCoin, 0, false, 8), (focus.costType, focus.cost, focus.available, Plugin.equipmentCount));
            Assert.Equal(new[] { "iscDuplicatorMilitary", "iscDuplicatorLarge", "iscDuplicatorLarge", "iscDuplicator", "iscDuplicator", "iscDuplicatorWild" }, Cards());
            var beads = Terminal(CostTypeIndex.LunarCoin, 2, 98);
            // The terminal for item 98 is also made unavailable, and it raises equipmentCount from
            // 8 to 12.
            Assert.Equal((false, 12), (beads.available, Plugin.equipmentCount));
            Assert.Equal(new[] { "The Bazaar is Focused.", "The Beads of Fealty grant gifts!" }, Chat.messages);
            var crown = Terminal(CostTypeIndex.LunarCoin, 2, 44);
            var dear = Terminal(CostTypeIndex.LunarCoin, 3, 44);
            var champion = Terminal(CostTypeIndex.LunarCoin, 2, 86);
            var boss = Terminal(CostTypeIndex.BossItem, 1, 5);
            // The cap for item 44 reads 1 after both item-44 terminals exist.
            Assert.Equal(1, Plugin.lunarMaxCrown);
            // Only the item-44 terminal priced at 2 coins becomes free, while the one priced at 3
            // keeps its cost. Items 86 and 5, both on the champion list, are repriced to 3 red and
            // 3 green items.
            Assert.Equal(new[] { (CostTypeIndex.LunarCoin, 0), (CostTypeIndex.LunarCoin, 3), (CostTypeIndex.RedItem, 3), (CostTypeIndex.GreenItem, 3) },
                new[] { crown, dear, champion, boss }.Select(p => (p.costType, p.cost)));
            var shop = focus.GetComponent<ShopTerminalBehavior>();
            shop.SetNoPickup();
            shop.SetHasBeenPurchased(true);
            // The focus terminal ignores SetNoPickup and SetHasBeenPurchased: its pickup stays
            // 107, it is not marked purchased, and it becomes available again.
            Assert.Equal(((ItemIndex)107, false, true), (shop.pickupIndex.itemIndex, shop.hasBeenPurchased, focus.available));
        }

        [Fact]
        public void ScrapperOffersOnlyAllowedItemsAndNeedsABody()
        {
            Game.Fresh();
            // Tiers are set before the items are given, so the scrapper sees these tiers when it
            // builds its options.
            foreach (var (item, tier) in new[] { (44, ItemTier.Lunar), (82, ItemTier.Lunar), (3, ItemTier.Tier3), (86, ItemTier.Tier3), (7, ItemTier.Tier3), (29, ItemTier.Tier1), (1, ItemTier.Tier1) })
            {
                ItemCatalog.GetItemDef((ItemIndex)item).tier = tier;
                Inventory().GiveItem((ItemIndex)item);
            }
            ItemCatalog.GetItemDef((ItemIndex)7).canRemove = false;
            var scrapper = new GameObject("Scrapper").AddComponent<PickupPickerController>();
            scrapper.SetOptionsFromInteractor(Game.Player().gameObject.AddComponent<Interactor>());
            // Only 44 (lunar) and 3 (Tier3) are offered. Item 82 is excluded even though it is
            // lunar, 86 is excluded as a champion-list item, 7 is excluded because canRemove is
            // false, and both Tier1 items are excluded.
            Assert.Equal(new[] { (ItemIndex)44, (ItemIndex)3 }, scrapper.options.Select(o => o.pickupIndex.itemIndex));
            Assert.All(scrapper.options, o => Assert.True(o.available));
            // Console output is redirected into a StringWriter so the plugin's "No body." line can
            // be read, and the real writer is restored before the assertions run.
            var output = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            scrapper.SetOptionsFromInteractor(new GameObject("Lever").AddComponent<Interactor>());
            System.Console.SetOut(output);
            Assert.Equal("No body.", log.ToString().Trim());
            // The interactor without a body leaves the options from the earlier call in place.
            Assert.Equal(2, scrapper.options.Length);
        }

        [Fact]
        public void ChampionDropletsAreBlockedOnlyWithMoreThanOnePlayer()
        {
            Game.Fresh(2);
            // With two players the droplet for item 86 is never created, while the droplets for
            // items 3 and 0 are.
            PickupDropletController.CreatePickupDroplet(new PickupIndex(86), Vector3.zero, Vector3.up);
            PickupDropletController.CreatePickupDroplet(new PickupIndex(3), Vector3.zero, Vector3.up);
            PickupDropletController.CreatePickupDroplet(new PickupIndex(0), Vector3.zero, Vector3.up);
            Assert.Equal(new[] { (ItemIndex)3, (ItemIndex)0 }, PickupDropletController.droplets.Select(d => d.pickupIndex.itemIndex));
            Game.Fresh(1);
            PickupDropletController.CreatePickupDroplet(new PickupIndex(86), Vector3.zero, Vector3.up);
            Assert.Equal(new[] { (ItemIndex)86 }, PickupDropletController.droplets.Select(d => d.pickupIndex.itemIndex));
        }

        [Fact]
        public void CellVentStartSetsLootCreditSpawnsTheScavAtVent9TakesGesturesAndAddsTime()
        {
            Game.Fresh(2);
            // The bazaar visit number and the item 60 and 61 counts across the two players feed
            // into the loot credit checked next.
            Plugin.bazaarVisitNumber = 2;
            Inventory(0).GiveItem((ItemIndex)60, 7);
            Inventory(1).GiveItem((ItemIndex)60, 3);
            Inventory(1).GiveItem((ItemIndex)61, 3);
            Inventory(0).GiveItem((ItemIndex)74, 15);
            Run.instance.SetRunStopwatch(100f);
            // Player 1's body is destroyed before the vents start.
            Object.Destroy(Game.Player(1).gameObject);
            // The same OnEnter is run three times with 0, 4 and 8 vents completed, and the loot
            // credit is read after each run: 5, then 4, then 1.
            var credits = new[] { 0, 4, 8 }.Select(done =>
            {
                Plugin.cellVentsCompleted = done;
                new Active().OnEnter();
                return ShareSuite.ShareSuite.VoidFieldLootCredit.Value;
            }).ToArray();
            Assert.Equal(new[] { 5, 4, 1 }, credits);
            // Across the three calls exactly one lunar scavenger master is spawned, and its body
            // is placed at (0, 50, 0).
            var scav = Assert.Single(CharacterMaster.readOnlyInstancesList, m => m.name == "ScavLunar2Master(Clone)");
            Assert.Equal(new Vector3(0f, 50f, 0f).ToString(), scav.GetBody().transform.position.ToString());
            Assert.Equal(0, Inventory(0).GetItemCount((ItemIndex)74));
            // Each call submits fixed_time 190, which is the stopwatch of 100 plus 90. The
            // stopwatch itself does not move, so the value does not build up across calls.
            Assert.Equal(Repeat("fixed_time 190", 3), RoR2.Console.submitted);
            Assert.Equal(Repeat("Timer updated", 3), Chat.messages);
        }

        [Fact]
        public void CellVentEndRevivesRestoresDiosGivesGesturesAndEndsRageForEveryPlayer()
        {
            // A monster's master stands ahead of the players' in the master list.
            Game.Fresh(0);
            // The monster is spawned before the NetworkUsers and the Run exist, so its master
            // comes first in the master list.
            Game.Monster(Vector3.zero);
            new GameObject("Player 1").AddComponent<NetworkUser>();
            new GameObject("Player 2").AddComponent<NetworkUser>();
            new GameObject("Run").AddComponent<Run>();
            Game.Frame();
            Inventory(0).GiveItem((ItemIndex)67);
            Inventory(0).SetEquipmentIndex((EquipmentIndex)34);
            // Player 0 is dead and holds item 67 and equipment 34 when the vent ends.
            Object.Destroy(Game.Player(0).gameObject);
            foreach (var (item, count) in new[] { (67, 1), (73, 15), (99, 1), (87, 20), (6, 30) })
            {
                Inventory(1).GiveItem((ItemIndex)item, count);
            }
            Inventory(1).SetEquipmentIndex((EquipmentIndex)34);
            new Active().OnExit();
            Assert.True(Game.Player(0) && Game.Player(0).healthComponent.alive);
            // The dead player 0 is revived, has item 67 turned back into item 66, and receives 15
            // gestures.
            Assert.Equal(new[] { 1, 0, 15 }, Counts(Inventory(0), 66, 67, 74));
            // The living player 1 keeps item 67 and gets no item 66 or gestures. Items 73, 99 and
            // 6 drop to 0, and item 87 drops from 20 to 5.
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 5, 0 }, Counts(Inventory(1), 66, 67, 74, 73, 99, 87, 6));
            Assert.Equal(new[] { "Your mortality is restored" }, Chat.messages);
        }

        [Fact]
        public void RadarWardSpawnsShrinesMoneyAndBarrelsByItemsAndPlayers()
        {
            Game.Fresh(2);
            Inventory(0).GiveItem((ItemIndex)86, 3);
            Inventory(0).GiveItem((ItemIndex)103, 15);
            Inventory(1).GiveItem((ItemIndex)86);
            Inventory(1).GiveItem((ItemIndex)114);
            var ward = Resources.Load<GameObject>("Prefabs/NetworkedObjects/WarbannerWard");
            // Instantiating the ward prefab is what triggers the plugin; the ward is centred at
            // (10, 0, 10).
            Object.Instantiate(ward, new Vector3(10f, 0f, 10f), Quaternion.identity);
            // Shrines are placed on a radius-26 circle around the ward for h = 3, 2, 1, and the
            // value h × 90 - 100 is passed straight to Mathf.Cos and Mathf.Sin.
            var shrines = new[] { 3, 2, 1 }.Select(h => Spawn("iscShrineHealing", 10f + Mathf.Cos(h * 90 - 100) * 26, 0f, 10f + Mathf.Sin(h * 90 - 100) * 26));
            // Barrels are placed on a radius-5 circle at angles 0, 1 and 2 radians, raised to y =
            // 1.
            var barrels = new[] { 0, 1, 2 }.Select(i => Spawn("iscBarrel1", 10f + Mathf.Cos(i) * 5, 1f, 10f + Mathf.Sin(i) * 5));
            Assert.Equal(new[] { Spawn("iscShrineHealing", 10f, 1.75f, 10f) }.Concat(shrines).Append(Spawn("iscShrineChance", 0f, 8f, 0f)).Concat(barrels), Spawns());
            Assert.Equal(new[] { "give_money 36 0", "give_money 12 1", "give_money 40 1" }, RoR2.Console.submitted);
            Game.Fresh(1);
            Object.Instantiate(ward, new Vector3(10f, 0f, 10f), Quaternion.identity);
            // With one player there is no shrine and no money, and only one barrel is spawned, at
            // angle 0: (10 + 5, 1, 10).
            Assert.Equal(new[] { Spawn("iscBarrel1", 15f, 1f, 10f) }, Spawns());
            Assert.Empty(RoR2.Console.submitted);
        }

        [Fact]
        public void HalcyonRespawnGivesRageItemsOnlyWithoutADio()
        {
            Game.Fresh();
            var master = PlayerCharacterMasterController.instances[0].master;
            Inventory().GiveItem((ItemIndex)82, 2);
            Inventory().GiveItem((ItemIndex)67);
            master.RespawnExtraLife();
            Assert.Equal(new[] { "You feel the Bulwark's hand" }, Chat.messages);
            // The first respawn, made without item 66, uses up item 67, takes one of the two item
            // 82, and gives items 73, 99, 87 and 6.
            Assert.Equal(new[] { 7, 1, 30, 60, 0, 1 }, Counts(Inventory(), 73, 99, 87, 6, 67, 82));
            Inventory().GiveItem((ItemIndex)66);
            master.RespawnExtraLife();
            Assert.Single(Chat.messages);
            // The second respawn, with item 66 held, adds no chat line, changes none of those
            // counts and leaves item 66 in place.
            Assert.Equal(new[] { 7, 1, 30, 60, 0, 1, 1 }, Counts(Inventory(), 73, 99, 87, 6, 67, 82, 66));
            Assert.True(master.GetBody());
        }

        [Fact]
        public void RadarPlacesAWardWhereItAimsAndRecyclerRefusesLunars()
        {
            Game.Fresh();
            var slot = Game.Player().GetComponent<EquipmentSlot>();
            ItemCatalog.GetItemDef((ItemIndex)44).tier = ItemTier.Lunar;
            var lunar = new GameObject("Lunar").AddComponent<GenericPickupController>();
            (lunar.pickupIndex, lunar.transform.position) = (new PickupIndex(44), new Vector3(0f, 0f, 5f));
            Inventory().SetEquipmentIndex((EquipmentIndex)34);
            // Equipment 34 refuses to act while a lunar pickup is in range; the 15 gestures it
            // gives are there as soon as it is equipped.
            Assert.False(slot.ExecuteIfReady());
            Assert.Equal(15, Inventory().GetItemCount((ItemIndex)74));
            lunar.pickupIndex = new PickupIndex(1);
            // Once the pickup is changed to a non-lunar item, the same equipment acts.
            Assert.True(slot.ExecuteIfReady());
            Inventory().SetEquipmentIndex((EquipmentIndex)24);
            var aim = Game.Player().GetComponent<InputBankTest>();
            (aim.aimOrigin, aim.aimDirection) = (new Vector3(3f, 5f, 4f), new Vector3(0f, -1f, 0f));
            Assert.True(slot.ExecuteIfReady());
            var ward = Assert.Single(Object.FindObjectsOfType<BuffWard>());
            Assert.Equal(("(3.00, 0.00, 4.00)", (BuffIndex)47, 0.5f, false, true, 50f), (ward.transform.position.ToString(), ward.buffType, ward.buffDuration, ward.floorWard, ward.expires, ward.expireDuration));
            Assert.Equal(TeamIndex.Player, ward.GetComponent<TeamFilter>().teamIndex);
            // Swapping to equipment 24 takes the gestures back.
            Assert.Equal(0, Inventory().GetItemCount((ItemIndex)74));
            aim.aimDirection = Vector3.up;
            // Aiming up finds nothing to hit, so the use fails and no second ward is created.
            Assert.False(slot.ExecuteIfReady());
            Assert.Single(Object.FindObjectsOfType<BuffWard>());
            // The Recycler with nothing in its aim is left to the game's own action.
            Object.Destroy(lunar.gameObject);
            Inventory().SetEquipmentIndex((EquipmentIndex)34);
            Assert.True(slot.ExecuteIfReady());
        }

        [Fact]
        public void SceneExitsRouteBazaarToArenaThenBazaarUntilTheVisitsAreDoneThenMoon()
        {
            Game.Fresh();
            foreach (var (inBazaar, visits) in new[] { (true, 9), (false, 3), (false, 4) })
            {
                (Plugin.inBazaar, Plugin.bazaarVisitNumber) = (inBazaar, visits);
                new GameObject("Exit").AddComponent<SceneExitController>().Begin();
            }
            var fixedExit = new GameObject("Exit").AddComponent<SceneExitController>();
            (fixedExit.useRunNextStageScene, fixedExit.destinationScene) = (false, SceneCatalog.GetSceneDefFromSceneName("goolake"));
            fixedExit.Begin();
            Assert.Equal(new[] { "arena", "bazaar", "moon", "goolake" }, SceneExitController.exits);
        }
    }
}
