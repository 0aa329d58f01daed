using System;
using System.IO;
using Forgekeeper;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The plug-in keeps its stations, chests and pass timer in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Forgekeeper.Tests
{
    // Each test loads the plug-in as the loader does, into a new world: what earlier tests built is
    // destroyed, the config file is new, the log is read from the console, and the clock has moved
    // on so that the first pass runs at once.
    public abstract class World
    {
        protected const string Cfg = "BepInEx/config/dalvolin.Forgekeeper.cfg";
        protected readonly StringWriter Log = new StringWriter();
        protected GameObject Loader;
        protected ItemDrop Wood, FineWood, Coal, Ore, Copper, Stone;

        protected World()
        {
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) UnityEngine.Object.Destroy(go);
            if (File.Exists(Cfg)) File.Delete(Cfg);
            Console.SetOut(Log);
            Time.time += 100f;
            Load();

            new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            Wood = Program.Item("Wood");
            FineWood = Program.Item("FineWood");
            Coal = Program.Item("Coal");
            Ore = Program.Item("CopperOre");
            Copper = Program.Item("Copper");
            Stone = Program.Item("Stone");
            Program.Me(At(0));
        }

        // The loader's part; the plug-in a test loaded before is unpatched first, as the game
        // loads it only once.
        protected void Load()
        {
            new Harmony(Plugin.GUID).UnpatchAll(Plugin.GUID);
            Loader = new GameObject("BepInEx");
            Loader.AddComponent<Plugin>();
        }

        // One pass with the default Interval: five frames of a second.
        protected void Pass()
        {
            Program.Frames(Loader, 5);
        }

        protected static Vector3 At(float x)
        {
            return new Vector3(x, 0, 0);
        }

        protected static int Held(Container c, ItemDrop item)
        {
            return c.GetInventory().CountItems(item.m_itemData.m_shared.m_name, -1, true);
        }

        protected int Times(string line)
        {
            return Log.ToString().Split(new string[] { line }, StringSplitOptions.None).Length - 1;
        }
    }
}
