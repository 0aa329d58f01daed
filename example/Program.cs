// The start: it does the loader's part and the game's part, as they would, and no more. The loader
// adds the plug-in to a game object; the game builds a small world around the local player and
// runs frames. The settings are in BepInEx/config/dalvolin.Forgekeeper.cfg in the folder it runs in.
using System;
using System.Collections.Generic;
using Forgekeeper;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // the loader's part: Awake binds the settings and patches the game
        GameObject loader = new GameObject("BepInEx");
        loader.AddComponent<Plugin>();

        // the game's part: the scene with its prefabs, the local player, and near him a charcoal
        // kiln, a smelter and a windmill that keeps what it makes as a stack, with chests beside them
        new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        ItemDrop wood = Item("Wood"), fineWood = Item("FineWood"), coal = Item("Coal"), ore = Item("CopperOre"),
            copper = Item("Copper"), barley = Item("Barley"), flour = Item("BarleyFlour");
        Me(new Vector3(0, 0, 0));
        Smelter kiln = Station("charcoal_kiln", new Vector3(5, 0, 0), null, 25, false, wood, coal, fineWood, coal);
        Smelter smelter = Station("smelter", new Vector3(10, 0, 0), coal, 10, false, ore, copper);
        Smelter windmill = Station("windmill", new Vector3(15, 0, 0), null, 20, true, barley, flour);
        var chests = new List<Container>();
        chests.Add(Chest(new Vector3(5, 0, 3), wood, 120, fineWood, 20));
        chests.Add(Chest(new Vector3(10, 0, 3), coal, 30, ore, 15));
        chests.Add(Chest(new Vector3(15, 0, 3), barley, 50));
        // coal the kiln made, lying at its output point, and flour the windmill made
        Pile(coal, 5, kiln.m_outputPoint.position);
        windmill.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_spawnOre, "Barley");
        windmill.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_spawnAmount, 12);

        // frames: a second each
        Frames(loader, 12);

        foreach (Container c in chests)
        {
            var items = new List<string>();
            foreach (ItemDrop.ItemData d in c.GetInventory().GetAllItems()) items.Add(d.m_stack + " " + d.m_dropPrefab.name);
            Console.WriteLine("chest at " + c.transform.position.ToString("0") + ": " + string.Join(", ", items.ToArray()));
        }
        foreach (Smelter s in new Smelter[] { kiln, smelter, windmill })
            Console.WriteLine(Utils.GetPrefabName(s.gameObject) + ": fuel " + s.GetFuel() + ", " + s.GetQueueSize() + " queued, a stack of "
                + s.GetComponent<ZNetView>().GetZDO().GetInt(ZDOVars.s_spawnAmount, 0));
    }

    // An item prefab in the scene; its stacks hold 50.
    public static ItemDrop Item(string name)
    {
        GameObject go = new GameObject(name);
        ItemDrop d = go.AddComponent<ItemDrop>();
        d.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
        d.m_itemData.m_shared.m_maxStackSize = 50;
        d.m_itemData.m_dropPrefab = go;
        ZNetScene.instance.m_prefabs.Add(go);
        return d;
    }

    public static Player Me(Vector3 at)
    {
        GameObject go = new GameObject("Player");
        go.transform.position = at;
        Player.m_localPlayer = go.AddComponent<Player>();
        Player.m_localPlayer.m_playerID = 7;
        return Player.m_localPlayer;
    }

    // A station prefab in the scene, and one built from it at a place: a piece with a network view.
    // Its conversions come in pairs, from and to; one with fuel holds 20 of it.
    public static Smelter Station(string name, Vector3 at, ItemDrop fuel, int holds, bool stack, params ItemDrop[] fromTo)
    {
        Smelter built = null;
        for (int i = 0; i < 2; i++)
        {
            GameObject go = new GameObject(i == 0 ? name : name + "(Clone)");
            go.transform.position = at;
            if (i == 1)
            {
                go.AddComponent<Piece>();
                go.AddComponent<ZNetView>();
            }
            built = go.AddComponent<Smelter>();
            built.m_fuelItem = fuel;
            built.m_maxFuel = fuel != null ? 20 : 0;
            built.m_maxOre = holds;
            built.m_spawnStack = stack;
            built.m_outputPoint = new GameObject("output").transform;
            built.m_outputPoint.position = at + new Vector3(0, 0, -1);
            for (int j = 0; j + 1 < fromTo.Length; j += 2)
                built.m_conversion.Add(new Smelter.ItemConversion { m_from = fromTo[j], m_to = fromTo[j + 1] });
            if (i == 0) ZNetScene.instance.m_prefabs.Add(go);
        }
        return built;
    }

    // A built chest at a place, holding items and amounts in pairs.
    public static Container Chest(Vector3 at, params object[] items)
    {
        GameObject go = new GameObject("piece_chest_wood(Clone)");
        go.transform.position = at;
        go.AddComponent<Piece>();
        go.AddComponent<ZNetView>();
        Container c = go.AddComponent<Container>();
        for (int i = 0; i + 1 < items.Length; i += 2) c.GetInventory().AddItem(((ItemDrop)items[i]).gameObject, (int)items[i + 1]);
        return c;
    }

    // A pile of an item lying on the ground.
    public static ItemDrop Pile(ItemDrop item, int n, Vector3 at)
    {
        GameObject go = new GameObject(item.name + "(Clone)");
        go.transform.position = at;
        go.layer = LayerMask.NameToLayer("item");
        go.AddComponent<ZNetView>();
        go.AddComponent<Collider>();
        ItemDrop d = go.AddComponent<ItemDrop>();
        d.m_itemData = new ItemDrop.ItemData { m_stack = n, m_dropPrefab = item.gameObject, m_shared = item.m_itemData.m_shared };
        return d;
    }

    // Frames of a second each: the game's clock moves on and the plug-in's Update runs.
    public static void Frames(GameObject loader, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Time.time += 1f;
            loader.SendMessage("Update");
        }
    }
}
