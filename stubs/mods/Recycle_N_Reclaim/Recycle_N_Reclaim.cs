// Stand-in for the Recycle_N_Reclaim mod: its plug-in and the recycling-tab state (a test sets the field).
using BepInEx;

namespace Recycle_N_Reclaim
{
    [BepInPlugin("Renberex.Recycle_N_Reclaim", "Recycle_N_Reclaim", "1.0.0")]
    public class Recycle_N_ReclaimPlugin : BaseUnityPlugin { }
}

namespace Recycle_N_Reclaim.GamePatches.UI
{
    public static class StationRecyclingTabHolder
    {
        public static bool inRecycleTab;
        public static bool InRecycleTab() => inRecycleTab;
    }
}
