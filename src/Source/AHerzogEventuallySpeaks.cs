/*
 * Registers one custom music track with R2API's SoundAPI when the plugin loads. Awake describes
 * where the plugin's soundbanks are and which events start them, builds a track carrying two
 * group/state pairs, maps it to the arena scene, and then hands the finished data to Music.Add.
 */
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using BepInEx;
using R2API.Utils;
using UnityEngine;
using System.Runtime.CompilerServices;
using CustomMusicData = R2API.SoundAPI.Music.CustomMusicData;
using CustomMusicTrackDef = R2API.SoundAPI.Music.CustomMusicTrackDef;
using MainAndBossTracks = R2API.SoundAPI.Music.MainAndBossTracks;
using Music = R2API.SoundAPI.Music;
using RoR2;

[module: UnverifiableCode]
#pragma warning disable CS0618 // Type or member is obsolete
[assembly: SecurityPermission(SecurityAction.RequestMinimum, SkipVerification = true)]
#pragma warning restore CS0618 // Type or member is obsolete
namespace ExamplePlugin
{
    /// <summary>
    /// As a hard dependency, BepInEx loads this plugin only when R2API is present.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency("SoundAPI")]

    public class AHerzogEventuallySpeaks : BaseUnityPlugin
    {
        /// <summary>
        /// Built by const concatenation, so the GUID is fixed at compile time as author, a dot,
        /// then name.
        /// </summary>
        public const string PluginGUID = PluginAuthor + "." + PluginName;
        public const string PluginAuthor = "AlroLio";
        public const string PluginName = "AHerzogEventuallySpeaks";
        public const string PluginVersion = "1.0.0";

        public void Awake()
        {
            Log.Init(Logger);
            // The banks folder is under the BepInEx plugins path and is named after the GUID with
            // dots turned into dashes, so "Author.Name" gives "Author-Name/Soundbanks".
            var myMusicData = new CustomMusicData
            {
                BanksFolderPath = Path.Combine(Paths.PluginPath, PluginGUID.Replace('.', '-'), "Soundbanks"),
                BepInPlugin = Info.Metadata,
                InitBankName = "Init_AHerzogEventuallySpeaks",
                PlayMusicSystemEventName = "Play_Music_System_AHerzogEventuallySpeaks",
                SoundBankName = PluginName,
                SceneDefToTracks = new Dictionary<SceneDef, IEnumerable<MainAndBossTracks>>(),
            };

            SceneDef myScene = Resources.Load<SceneDef>("SceneDefs/arena");

            var myTrackDef = ScriptableObject.CreateInstance<CustomMusicTrackDef>();
            myTrackDef.cachedName = "customMusic";
            // Points the track at the same soundbank name as the music data, which is the plugin
            // name.
            myTrackDef.SoundBankName = myMusicData.SoundBankName;
            myTrackDef.CustomStates = new List<CustomMusicTrackDef.CustomState>();
            CustomMusicTrackDef.CustomState myCustomState = default(CustomMusicTrackDef.CustomState);
            // Each CustomState pairs a group id with a state id, and these numbers are used
            // exactly as written.
            myCustomState.GroupId = 1741660947u;
            myCustomState.StateId = 145640315u;
            myTrackDef.CustomStates.Add(myCustomState);
            CustomMusicTrackDef.CustomState myOtherCustomState = default(CustomMusicTrackDef.CustomState);
            myOtherCustomState.GroupId = 792781730u;
            myOtherCustomState.StateId = 89505537u;
            myTrackDef.CustomStates.Add(myOtherCustomState);


            // The scene gets a one-entry list whose second argument is null, and the mapping is
            // filled in before Music.Add receives the data.
            myMusicData.SceneDefToTracks.Add(myScene, new List<MainAndBossTracks> { new MainAndBossTracks(myTrackDef, null) });
            Music.Add(myMusicData);

            Log.LogInfo("Awake done.");
        }
    }
}
