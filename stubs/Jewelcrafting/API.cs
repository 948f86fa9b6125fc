// Stand-in for the Jewelcrafting mod's API file (compiled into a mod that talks to Jewelcrafting).
using BepInEx.Bootstrap;

namespace Jewelcrafting
{
    public static class API
    {
        public static bool IsLoaded() => Chainloader.PluginInfos.ContainsKey("org.bepinex.plugins.jewelcrafting");
    }
}
