/*
 * When the plugin wakes, it attaches a Guis component to its own game object.
 */
using BepInEx;

namespace PrisaRiaBepInEx
{
    [BepInPlugin("PrisaRia.PrisaRiaBepInEx", "PrisaRiaBepInEx", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            gameObject.AddComponent<Guis>();
        }
    }
}
