/*
 * Checks through the BepInEx chain loader that the other plugin is registered at version 1.0.8 or
 * later, and reads its static modEnabled config entry by reflection; GetField yields null when the
 * type or field cannot be found.
 */
using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace AlnoRa.Compatibility.OdinsCraftyBoxes
{
    public class CraftyBoxesPlugin : ModCompat
    {
        internal const string GUID = "odinplus.qol.OdinsCraftyBoxes";
        // Slightly older versions do not support the needed methods.
        static readonly Version MinVersion = new(1, 0, 8);

        private static Type? ClassType()
        {
            return Type.GetType("CraftyBoxes.CraftyBoxesPlugin, CraftyBoxes");
        }

        public static bool IsLoaded()
        {
            return Chainloader.PluginInfos.ContainsKey(GUID) && Chainloader.PluginInfos[GUID].Metadata.Version >= MinVersion;
        }

        public static ConfigEntry<bool>? ModEnabled()
        {
            return GetField<ConfigEntry<bool>>(ClassType(), null, "modEnabled");
        }
    }
}
