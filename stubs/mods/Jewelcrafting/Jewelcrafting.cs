// Stand-in for the Jewelcrafting mod: its plug-in and the socket tab state (a test sets the field).
using BepInEx;

namespace Jewelcrafting
{
    [BepInPlugin("org.bepinex.plugins.jewelcrafting", "Jewelcrafting", "1.0.0")]
    public class JewelcraftingPlugin : BaseUnityPlugin { }

    public static class GemStones
    {
        public static class AddSocketAddingTab
        {
            public static bool tabOpen;
            public static bool TabOpen() => tabOpen;
        }
    }
}
