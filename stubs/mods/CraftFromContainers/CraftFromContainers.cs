// Stand-in for the CraftFromContainers mod: its plug-in, config and nearby-container lookup.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace CraftFromContainers
{
    [BepInPlugin("samplemodder.CraftFromContainers", "CraftFromContainers", "3.1.2")]
    public class BepInExPlugin : BaseUnityPlugin
    {
        public static ConfigEntry<bool> modEnabled;
        public static ConfigEntry<float> range;

        void Awake()
        {
            modEnabled = Config.Bind("General", "Enabled", true, "Enable this mod");
            range = Config.Bind("General", "ContainerRange", 10f, "The maximum range to use containers from");
        }

        public static List<Container> GetNearbyContainers(Vector3 point)
            => Object.FindObjectsOfType<Container>().Where(c => Vector3.Distance(c.transform.position, point) <= range.Value).ToList();
    }
}
