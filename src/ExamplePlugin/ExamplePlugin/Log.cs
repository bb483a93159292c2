/*
 * Keeps one log source, set by Init, through which LogInfo writes; Init must run before any
 * LogInfo call.
 */
using BepInEx.Logging;

namespace ExamplePlugin
{
    internal static class Log
    {
        internal static ManualLogSource _logSource;

        internal static void Init(ManualLogSource logSource)
        {
            _logSource = logSource;
        }

        internal static void LogInfo(object data) => _logSource.LogInfo(data);
    }
}
