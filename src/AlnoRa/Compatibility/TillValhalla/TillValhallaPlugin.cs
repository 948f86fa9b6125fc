/*
 * Checks by GUID and minimum version 2.4.6 whether the plugin is loaded. It reads two static
 * config entries by reflection from the plugin's crafting-station configuration type: the
 * craft-from-chests toggle and the chest range. Each lookup logs an error and returns null when
 * the type or field is missing. ClassType logs as well, so an unresolved type produces two errors
 * per call.
 */
using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace AlnoRa.Compatibility.TillValhalla
{
    public class TillValhallaPlugin : ModCompat
    {
        internal const string GUID = "examplemodder.TillValhalla";
        // Slightly older versions do not support the needed methods.
        static readonly Version MinVersion = new(2, 4, 6);

        private static Type? ClassType()
        {
            Type? type = Type.GetType("TillValhalla.Configurations.Sections.CraftingStationConfiguration, TillValhalla");

            if (type == null)
            {
                AlnoRaPlugin.AntiArthriticCraftingLogger.LogError("TillValhallaPlugin.ClassType() failed to find type");
            }
            return type;
        }

        public static bool IsLoaded()
        {
            return Chainloader.PluginInfos.ContainsKey(GUID) && Chainloader.PluginInfos[GUID].Metadata.Version >= MinVersion;
        }

        public static ConfigEntry<bool>? CFCEnabled()
        {
            // GetField tolerates a null type, so an unresolved class falls through to the null
            // check below instead of throwing.
            ConfigEntry<bool>? e = GetField<ConfigEntry<bool>>(ClassType(), null, "craftFromChests");
            if (e == null)
            {
                AlnoRaPlugin.AntiArthriticCraftingLogger.LogError("TillValhallaPlugin.CFCEnabled() failed to find config entry");
            }
            return e;
        }

        public static ConfigEntry<int>? GetCraftingRange()
        {
            ConfigEntry<int>? e = GetField<ConfigEntry<int>>(ClassType(), null, "craftFromChestRange");
            if (e == null)
            {
                AlnoRaPlugin.AntiArthriticCraftingLogger.LogError("TillValhallaPlugin.GetCraftingRange() failed to find config entry");
            }
            return e;
        }
    }
}
