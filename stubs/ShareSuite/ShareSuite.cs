// Replacement for the ShareSuite mod: its void field loot credit, a config entry.
using System.IO;
using BepInEx;
using BepInEx.Configuration;

namespace ShareSuite
{
    public static class ShareSuite
    {
        public static ConfigEntry<int> VoidFieldLootCredit = new ConfigFile(Path.Combine(Paths.ConfigPath, "ShareSuite.cfg"), true)
            .Bind("Settings", "VoidFieldLootCredit", 1, "How many items each player gets from a cell vent.");
    }
}
