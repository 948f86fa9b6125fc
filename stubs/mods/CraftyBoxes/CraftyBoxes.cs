// Stand-in for the OdinsCraftyBoxes mod: its plug-in, config and nearby-container lookup.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace CraftyBoxes
{
    [BepInPlugin("odinplus.qol.OdinsCraftyBoxes", "OdinsCraftyBoxes", "1.0.8")]
    public class CraftyBoxesPlugin : BaseUnityPlugin
    {
        public static ConfigEntry<bool> modEnabled;
        public static ConfigEntry<float> range;

        void Awake()
        {
            modEnabled = Config.Bind("General", "Enabled", true, "Enable this mod");
            range = Config.Bind("General", "ContainerRange", 10f, "The maximum range to use containers from");
        }
    }
}

namespace CraftyBoxes.Utils
{
    public static class Functions
    {
        public static List<Container> GetNearbyContainers(Vector3 point)
            => Object.FindObjectsOfType<Container>().Where(c => Vector3.Distance(c.transform.position, point) <= CraftyBoxesPlugin.range.Value).ToList();
    }
}
