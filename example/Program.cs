// The host's part: what BepInEx and the game do to start the plugins of src/ and play one second.
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using RoR2;
using UnityEngine;

Paths.SetGameRootPath(System.IO.Path.Combine(System.AppContext.BaseDirectory, "game"));
Chainloader.LoadPlugins(typeof(ChampionsRingCore.ChampionsRingCore).Assembly);
new GameObject("Player 1").AddComponent<NetworkUser>();
new GameObject("Run").AddComponent<Run>();
for (int frame = 0; frame < 50; frame++)
{
    Engine.RunFrame(0.02f);
}
System.Console.WriteLine($"{Chainloader.PluginInfos.Count} plugins, {ManualLogSource.Lines.Count} log lines, {RoR2.Console.submitted.Count} console commands, {PickupDropletController.droplets.Count} droplets");
