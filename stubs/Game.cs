// A plain stand-in for the game's own classes, which can't be had here: only what the plug-in,
// the example and the tests call. Chests hold their items in slots of limited stacks, stations
// fill their fuel and queue by RPC while there is room, network views own a ZDO of values by key,
// and the scene knows the prefabs.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
}

public class Player : Character
{
    public static Player m_localPlayer;

    public long m_playerID;
    public bool m_dead;

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public bool IsDead()
    {
        return m_dead;
    }
}

// The marker components: a built piece, a tombstone, a ship, a wagon.
public class Piece : MonoBehaviour
{
}

public class TombStone : MonoBehaviour
{
}

public class Ship : MonoBehaviour
{
}

public class Wagon : MonoBehaviour
{
}

public static class Utils
{
    // "Coal(Clone)" -> "Coal"
    public static string GetPrefabName(GameObject go)
    {
        int i = go.name.IndexOf('(');
        return (i >= 0 ? go.name.Substring(0, i) : go.name).Trim();
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public int m_stack = 1;
        public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();

        // What all items of one kind share: a stack of them holds at most m_maxStackSize.
        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
        }
    }
}

// Items in slots, one stack a slot; stacks of the same item (by its shared name) fill up first.
public class Inventory
{
    private readonly int m_slots;
    private readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    public Inventory(int slots)
    {
        m_slots = slots;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_items;
    }

    // Every quality counts here, whatever is asked.
    public int CountItems(string name, int quality, bool anyLevel)
    {
        int n = 0;
        foreach (ItemDrop.ItemData d in m_items)
            if (d.m_shared.m_name == name) n += d.m_stack;
        return n;
    }

    public bool CanAddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        int room = (m_slots - m_items.Count) * shared.m_maxStackSize;
        foreach (ItemDrop.ItemData d in m_items)
            if (d.m_shared.m_name == shared.m_name) room += shared.m_maxStackSize - d.m_stack;
        return amount <= room;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        if (!CanAddItem(prefab, amount)) return false;
        ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        foreach (ItemDrop.ItemData d in m_items)
        {
            if (d.m_shared.m_name != shared.m_name) continue;
            int n = Math.Min(amount, shared.m_maxStackSize - d.m_stack);
            d.m_stack += n;
            amount -= n;
        }
        while (amount > 0)
        {
            int n = Math.Min(amount, shared.m_maxStackSize);
            m_items.Add(new ItemDrop.ItemData { m_stack = n, m_dropPrefab = prefab, m_shared = shared });
            amount -= n;
        }
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_items.Contains(item) || item.m_stack < amount) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_items.Remove(item);
        return true;
    }
}

public class Container : MonoBehaviour
{
    public Wagon m_wagon;
    // A private chest opens only for the player who built it.
    public bool m_private;
    public long m_creator;

    private Inventory m_inventory;

    private void Awake()
    {
        m_inventory = new Inventory(8);
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public bool CheckAccess(long playerID)
    {
        return !m_private || playerID == m_creator;
    }
}

// A ward: within its radius, only the player who placed it has access.
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    public long m_creator;

    public static bool CheckAccess(Vector3 point, float radius, bool show, bool warn)
    {
        foreach (PrivateArea a in UnityEngine.Object.FindObjectsOfType<PrivateArea>())
        {
            float r = a.m_radius + radius;
            if (a.m_creator != Player.m_localPlayer.GetPlayerID() && (a.transform.position - point).sqrMagnitude <= r * r)
                return false;
        }
        return true;
    }
}

public class Smelter : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public int m_maxFuel = 20;
    public int m_fuelPerProduct = 1;
    public int m_maxOre = 10;
    public float m_secPerProduct = 30f;
    public bool m_spawnStack;
    public Transform m_outputPoint;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private float m_fuel;
    private List<string> m_queue;

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    private void Awake()
    {
        m_queue = new List<string>();
    }

    public float GetFuel()
    {
        return m_fuel;
    }

    public int GetQueueSize()
    {
        return m_queue.Count;
    }

    public ItemConversion GetItemConversion(string itemName)
    {
        foreach (ItemConversion c in m_conversion)
            if (c.m_from.gameObject.name == itemName) return c;
        return null;
    }

    // One item of fuel, while a whole one fits.
    private void RPC_AddFuel()
    {
        if (m_fuel + 1 <= m_maxFuel) m_fuel += 1;
    }

    // One item into the queue, if the station turns it into something and the queue has room.
    private void RPC_AddOre(string itemName, bool flag)
    {
        if (GetItemConversion(itemName) != null && m_queue.Count < m_maxOre) m_queue.Add(itemName);
    }
}

// A network view: this game may change its ZDO only while it owns it; RPCs run the method of that
// name on the object.
public class ZNetView : MonoBehaviour
{
    internal ZDO m_zdo;

    private void Awake()
    {
        m_zdo = new ZDO();
    }

    public bool IsValid()
    {
        return m_zdo != null;
    }

    public bool IsOwner()
    {
        return IsValid() && m_zdo.GetOwner() == ZDO.s_thisGame;
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public void InvokeRPC(string method, params object[] parameters)
    {
        if (IsValid()) gameObject.SendMessage(method, parameters);
    }
}

// An object's shared values by key, and the game that owns it.
public class ZDO
{
    // The id of this game; a ZDO it makes is its own.
    public static readonly long s_thisGame = 1;

    private long m_owner = s_thisGame;
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public long GetOwner()
    {
        return m_owner;
    }

    public void SetOwner(long owner)
    {
        m_owner = owner;
    }

    public string GetString(string key, string defaultValue)
    {
        object v;
        return m_values.TryGetValue(key, out v) ? (string)v : defaultValue;
    }

    public int GetInt(string key, int defaultValue)
    {
        object v;
        return m_values.TryGetValue(key, out v) ? (int)v : defaultValue;
    }

    public void Set(string key, string value)
    {
        m_values[key] = value;
    }

    public void Set(string key, int value)
    {
        m_values[key] = value;
    }
}

public static class ZDOVars
{
    // What a station that keeps a stack has made: the item it came from, and how many.
    public static readonly string s_spawnOre = "spawnOre";
    public static readonly string s_spawnAmount = "spawnAmount";
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name)
    {
        foreach (GameObject p in m_prefabs)
            if (p.name == name) return p;
        return null;
    }

    // The object and its ZDO are gone.
    public void Destroy(GameObject go)
    {
        ZNetView nv = go.GetComponent<ZNetView>();
        if (nv != null) nv.m_zdo = null;
        UnityEngine.Object.Destroy(go);
    }
}
