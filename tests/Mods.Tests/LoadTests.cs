/*
 * Checks in one test that plugin loading went as planned: the plugin and log counts, the items and
 * buffs added after the base catalogs, their name tokens and network compatibility, and the config
 * written to disk.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using R2API.Utils;
using RoR2;
using Xunit;

namespace Mods.Tests
{
    public class LoadTests
    {
        [Fact]
        public void EveryPluginLoadsAndRegistersItsItemsBuffsAndTokens()
        {
            Game.Fresh();
            // 25 plugins load, but only 23 log "Awake done.", so two of them never write that
            // line.
            Assert.Equal(25, Chainloader.PluginInfos.Count);
            Assert.Equal(23, Game.LoadLines.Count(l => l.EndsWith("Awake done.")));
            Assert.Single(Game.LoadLines, l => l.Contains(":       ATG]"));
            // Item indices below 122 count as the base game's, so the range from 122 to itemCount
            // holds what the plugins added: 21 items.
            var items = Enumerable.Range(122, ItemCatalog.itemCount - 122).Select(i => ItemCatalog.GetItemDef((ItemIndex)i)).ToList();
            Assert.Equal(21, items.Count);
            // Only ATG, which adds no item, lets players without the mod join.
            Assert.Equal(new[] { "ATG" }, Chainloader.PluginInfos.Values.Where(p => p.Instance.GetType().GetCustomAttribute<NetworkCompatibility>()?.CompatibilityLevel == CompatibilityLevel.NoNeedForSync).Select(p => p.Metadata.Name));
            // The count of distinct tokens equals the item count, so no two added items share a
            // name token.
            Assert.Equal(items.Count, items.Select(d => d.nameToken).Distinct().Count());
            var judas = Game.Item("EXAMPLE_Judas_NAME");
            Assert.True(judas.itemIndex >= (ItemIndex)122);
            Assert.Equal("Judas' Dagger", Language.GetString(judas.nameToken));
            Assert.True(Game.Buff("HenbaneBuff").buffIndex >= (BuffIndex)60);
            // Checks registration order: EmpoweredNextAttack gets a higher index than ScytheBuff.
            Assert.True(Game.Buff("EmpoweredNextAttack").buffIndex > Game.Buff("ScytheBuff").buffIndex);
            var config = File.ReadAllText(Game.ChampionsConfig);
            // The plugin wrote Cell Barrel Count itself, while Tome Chests keeps the 2 seeded by
            // Game's static constructor.
            Assert.Contains("Cell Barrel Count = 3", config);
            Assert.Contains("Tome Chests = 2", config);
        }
    }
}
