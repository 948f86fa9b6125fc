// Stand-in for the WelteraCraftyBoxes mod: its plug-in, range config, container API and item bank.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace WelteraCraftyBoxes
{
    [BepInPlugin("weltera.WelteraCraftyBoxes", "WelteraCraftyBoxes", "1.0.0")]
    public class WelteraCraftyBoxesPlugin : BaseUnityPlugin
    {
        public static ConfigEntry<float> mRange;
        void Awake() => mRange = Config.Bind("General", "Range", 20f, "Range of the containers to use");
    }

    public static class API
    {
        public static List<Container> GetNearbyContainers<T>(T character, float range) where T : Component
            => Object.FindObjectsOfType<Container>().Where(c => Vector3.Distance(c.transform.position, character.transform.position) <= range).ToList();
    }
}

namespace WelteraCraftyBoxes.Util.Functions
{
    public static class UiItemBank
    {
        static List<Container> _containers = new List<Container>();

        public static void Begin(List<Container> containers)
        {
            _containers = containers ?? new List<Container>();
            Boxes.QueryFrame.FrameId++;
        }

        public static int GetTotalAnyQuality(string sharedName)
        {
            var player = Player.m_localPlayer;
            int total = player != null ? player.GetInventory().CountItems(sharedName) : 0;
            foreach (var c in _containers)
                if (c != null) total += c.GetInventory().CountItems(sharedName);
            return total;
        }
    }

    public static class MiscFunctions
    {
        public static bool Prevent;
        public static bool ShouldPrevent() => Prevent;
    }

    public static class Boxes
    {
        public static class QueryFrame { public static int FrameId; }
    }
}
