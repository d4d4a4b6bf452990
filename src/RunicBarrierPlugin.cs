using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace RunicBarrier
{
    // The plugin's start: the loader creates it and calls Awake, then Update every frame.
    [BepInPlugin(GUID, NAME, VERSION)]
    public class RunicBarrierPlugin : BaseUnityPlugin
    {
        public const string GUID = "runicbarrier";
        public const string NAME = "RunicBarrier";
        public const string VERSION = "1.0.0";

        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            new Harmony(GUID).PatchAll(typeof(RunicBarrierPlugin).Assembly);
        }

        private void Update()
        {
            VFXMap.TryOnce();
        }
    }
}
