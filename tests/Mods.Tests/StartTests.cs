/*
 * Checks behaviour the plugins set up at start: debug keys that log and drop items at the player's
 * position, the custom music on the arena scene, and a click counter drawn as a GUI button. Input
 * is faked with Engine.PressKey or Engine.Click, followed by a frame.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;
using CustomMusicTrackDef = R2API.SoundAPI.Music.CustomMusicTrackDef;

namespace Mods.Tests
{
    public class StartTests
    {
        [Fact]
        public void DebugKeysLogThePlayerPositionAndDropTheirItems()
        {
            Game.Fresh();
            Game.Player().transform.position = new Vector3(3f, 0f, 4f);
            Engine.PressKey(KeyCode.F2);
            Game.Frame();
            Assert.Equal(12, ManualLogSource.Lines.Count(l => l.EndsWith("Player pressed F2. Spawning our custom item at coordinates (3.00, 0.00, 4.00)")));
            var droplet = Assert.Single(PickupDropletController.droplets);
            Assert.Equal(Game.Item("Syphilis").itemIndex, droplet.pickupIndex.itemIndex);
            Assert.Equal(new Vector3(3f, 0f, 4f), droplet.position);

            Engine.PressKey(KeyCode.F4);
            Game.Frame();
            Assert.Equal(Game.Item("Gonorrhea").itemIndex, PickupDropletController.droplets[1].pickupIndex.itemIndex);
            // After F4, the count of lines containing "Player pressed F2." rises from 12 to 17, so
            // the F4 handlers log that text too.
            Assert.Equal(17, ManualLogSource.Lines.Count(l => l.Contains("Player pressed F2.")));
            // A frame without a key press drops nothing more, so a press acts for one frame only.
            Game.Frame();
            Assert.Equal(2, PickupDropletController.droplets.Count);
        }

        [Fact]
        public void ArenaPlaysTheCustomTrack()
        {
            Game.Fresh();
            var track = Assert.IsType<CustomMusicTrackDef>(SceneCatalog.GetSceneDefFromSceneName("arena").mainTrack);
            Assert.Equal("customMusic", track.cachedName);
            Assert.Equal("AHerzogEventuallySpeaks", track.SoundBankName);
            Assert.Equal(new uint[] { 1741660947u, 792781730u }, track.CustomStates.Select(s => s.GroupId));
            Assert.Equal(new uint[] { 145640315u, 89505537u }, track.CustomStates.Select(s => s.StateId));
            var data = Assert.Single(SoundAPI.Music.Added);
            // The sound banks load from a folder inside the plugin's own directory under the
            // plugin path.
            Assert.Equal(Path.Combine(Paths.PluginPath, "AlroLio-AHerzogEventuallySpeaks", "Soundbanks"), data.BanksFolderPath);
        }

        [Fact]
        public void ClickCounterCountsClicksOnItsButton()
        {
            Game.Fresh();
            var button = Assert.Single(GUI.drawn);
            Assert.Equal(new Rect(0, 0, 100, 50), button.Key);
            // The starting count is read from the label instead of being taken as zero, because
            // the plugin stays loaded across tests.
            int before = int.Parse(button.Value.Substring("Clicked: ".Length));
            // The point (150, 25) is right of the 100-wide button and doesn't count, while (99,
            // 49) is inside it. So the count rises by one, and the extra frame adds nothing.
            Engine.Click(150f, 25f);
            Game.Frame();
            Engine.Click(99f, 49f);
            Game.Frame();
            Game.Frame();
            Assert.Equal("Clicked: " + (before + 1), Assert.Single(GUI.drawn).Value);
        }
    }
}
