/*
 * Detects another plugin through the BepInEx chain loader and reads its static modEnabled config
 * entry by reflection. IsLoaded needs the plugin registered under GUID at MinVersion or later, so
 * 3.1.1 gives false and 3.1.2 true. ModEnabled returns null when the target type cannot be
 * resolved.
 */
using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace AlnoRa.Compatibility.CraftFromContainers
{
   public class CFCPlugin : ModCompat
    {
        internal const string GUID = "samplemodder.CraftFromContainers";
        // Slightly older versions do not support the needed methods.
        static readonly Version MinVersion = new(3, 1, 2);
        
        private static Type? ClassType()
        {
            return Type.GetType("CraftFromContainers.BepInExPlugin, CraftFromContainers");
        }

        public static bool IsLoaded()
        {
            return Chainloader.PluginInfos.ContainsKey(GUID) && Chainloader.PluginInfos[GUID].Metadata.Version >= MinVersion;
        }

        public static ConfigEntry<bool>? ModEnabled()
        {
            if (ClassType() == null)
            {
                return null;
            }
            return GetField<ConfigEntry<bool>>(ClassType(), null, "modEnabled");
        }
    }
}
