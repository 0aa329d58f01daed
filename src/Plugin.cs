/*
 * Lets nearby smelting stations feed themselves from chests around them and store what they make
 * there. Awake binds the settings and applies the Harmony patches, whose postfixes on Smelter and
 * Container Awake collect every station and chest into two static lists. Each frame, Update calls
 * Stations.ListOnce and Stations.Update. At most once per Interval, Stations.Update runs Look on
 * each owned station within range, which gathers usable chests nearest first and then stores
 * output, adds fuel and adds input, in that order. Items move through Take/Remove and Store/Put,
 * which recount the chests before and after, and GiveBack returns anything a station did not
 * accept.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Forgekeeper
{
    // ----- Forgekeeper -----
    //
    // A self-keeping forge. The stations (coal kiln, forges, blast furnace and
    // the rest) look in the chests near them and feed themselves, and what
    // they make goes into the chests too:
    //   - fuel                           : put into the station
    //   - what it turns into something   : put into the station
    //   - what it makes                  : taken from the station and put in the chests
    //
    // Only for stations owned by the player's own game. A station run by
    // someone else's game is left alone.
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "dalvolin.Forgekeeper";
        public const string NAME = "Forgekeeper";
        public const string VERSION = "0.1.0";

        /// <summary>
        /// Set in Awake; Debug and every warning below write through it, so nothing may log before
        /// Awake has run.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Read through .Value at each use, so a changed setting counts from the next check on.
        /// </summary>
        internal static ConfigEntry<bool> Enabled, Fuel, Input, Output, FuelOnly, DetailedLog;
        internal static ConfigEntry<float> ChestRange, StationRange, Interval;
        internal static ConfigEntry<string> NeverFeed, SkipStations, KeepInChests;

        private void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("1 - General", "Enabled", true,
                "Stations near you feed themselves from nearby chests and put what they make into them.");
            StationRange = Config.Bind("1 - General", "StationRange", 40f,
                new ConfigDescription("Stations within this distance of you (metres) are looked after.",
                    new AcceptableValueRange<float>(5f, 100f)));
            ChestRange = Config.Bind("1 - General", "ChestRange", 30f,
                new ConfigDescription("How far from a station (metres) its chests may stand.",
                    new AcceptableValueRange<float>(1f, 50f)));
            Interval = Config.Bind("1 - General", "Interval", 5f,
                new ConfigDescription("Seconds between two checks.", new AcceptableValueRange<float>(0.5f, 30f)));

            Fuel = Config.Bind("2 - What it does", "AddFuel", true,
                "Fuel (coal, wood, soft tissue...) is taken from the chests and put in.");
            Input = Config.Bind("2 - What it does", "AddInput", true,
                "What a station turns into something else (ore, scrap, wood, sap, flax, barley...) is taken from the chests and put in.");
            Output = Config.Bind("2 - What it does", "StoreOutput", true,
                "What the station made (ingots, coal, eitr, linen, flour...) is collected and stored in the chests instead of piling up or lying on the ground.");
            // Parsed by Stations.Keep on every Take: entries are prefab:amount, with the name
            // matched without regard to case.
            KeepInChests = Config.Bind("2 - What it does", "KeepInChests",
                "Wood:100,Stone:100,Flax:40,Barley:40,Sap:0,Softtissue:40",
                "Least of an item (prefab name:amount, comma separated) that always stays in the chests around a station: it only takes what is above it. " +
                "Wood:100 = the kiln makes coal only while the chests hold more than 100 wood. Items not listed (ores, scrap, coal) may be used up to the last one.");
            NeverFeed = Config.Bind("2 - What it does", "NeverFeed", "FineWood,RoundLog,ElderBark,YggdrasilWood,Blackwood",
                "Items (prefab names, comma separated) never taken from the chests to be turned into something else: so the kiln doesn't burn your fine wood or core wood. Fuel is not affected.");
            FuelOnly = Config.Bind("2 - What it does", "FuelOnlyStations", false,
                "Also keep fueled the stations that only burn fuel and make nothing: the hot tub (wood) and the frost kiln (ice). Off by default.");
            SkipStations = Config.Bind("2 - What it does", "SkipStations", "",
                "Stations (prefab names, comma separated) left alone, e.g. charcoal_kiln,windmill.");

            DetailedLog = Config.Bind("9 - Debug", "DetailedLog", false, "Writes details to the BepInEx log.");

            // Applies the [HarmonyPatch] members of Stations: SeenStation and SeenChest fill the
            // lists Update works on. Without them no station or chest is ever known.
            new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);
        }

        private void Update()
        {
            // With Enabled off, nothing runs, not even the one-time station list.
            if (!Enabled.Value) return;
            // ListOnce returns at once until the scene and the local player exist, and after its
            // single run.
            Stations.ListOnce();
            Stations.Update();
        }

        internal static void Debug(string s)
        {
            // Detailed lines are dropped unless DetailedLog is on; warnings from Check bypass
            // this.
            if (DetailedLog.Value) Log.LogInfo(s);
        }
    }

    // --- Feeds the stations near the player: fuel and what they turn into
    //     come from the chests around them, what they make goes back there.

    [HarmonyPatch]
    internal static class Stations
    {
        // One pass over all stations within range of the player.
        internal static void Update()
        {
            // _next starts at 0, so the first pass runs at once. With Interval 5, a pass at 12.3 s
            // sets the next for 17.3 s, and every frame in between returns here.
            if (Time.time < _next) return;
            _next = Time.time + Plugin.Interval.Value;

            Player p = Player.m_localPlayer;
            // QueueSizeM and FuelM come from reflection and are null if the methods were not
            // found; then no station is ever fed.
            if (p == null || p.IsDead() || QueueSizeM == null || FuelM == null) return;

            // Unity compares destroyed objects equal to null, so chests gone from the world are
            // dropped here before Near reads them.
            Chests.RemoveAll(c => c == null);

            // Squared distance avoids a square root: 40 m becomes 1600.
            float d2 = Plugin.StationRange.Value * Plugin.StationRange.Value;
            Vector3 me = p.transform.position;
            // Walking backwards lets RemoveAt drop a destroyed station without skipping the one
            // after it.
            for (int i = All.Count - 1; i >= 0; i--)
            {
                Smelter s = All[i];
                if (s == null) { All.RemoveAt(i); continue; }
                if ((s.transform.position - me).sqrMagnitude > d2) continue;
                // A failure at one station is logged as a warning and the pass goes on with the
                // rest.
                try { Look(p, s); }
                catch (Exception e) { Plugin.Log.LogWarning("[forge] " + s.name + ": " + e.Message); }
            }
        }

        // what a station did the last time: kept, so the detailed log tells
        // only a change
        internal static void Say(Smelter s, string name, string state)
        {
            string was;
            // The same state string as last time is not logged again.
            if (State.TryGetValue(s, out was) && was == state) return;
            State[s] = state;
            // The cache is emptied past 300 entries, so every station logs its state once more on
            // its next pass.
            if (State.Count > 300) State.Clear();

            Plugin.Debug("[forge] " + name + " at " + s.transform.position.ToString("0") + ": " + state);
        }

        internal static void Look(Player p, Smelter s)
        {
            // Only built pieces are looked after.
            if (s.GetComponent<Piece>() == null) return;
            string name = Utils.GetPrefabName(s.gameObject);
            ZNetView nv = s.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid()) return;

            if (!nv.IsOwner())
            {
                // another game owns it: two games must not put ore in it at the same time
                Say(s, name, "left alone: another player's game runs it now (owner " + nv.GetZDO().GetOwner() + ")");
                return;
            }
            if (InList(Plugin.SkipStations.Value, name)) { Say(s, name, "left alone: in SkipStations"); return; }
            // Stations that only burn fuel and make nothing are not touched
            // unless FuelOnlyStations is on.
            if (!Plugin.FuelOnly.Value && (s.m_conversion == null || s.m_conversion.Count == 0))
            {
                Say(s, name, "left alone: it only burns fuel (FuelOnlyStations is off)");
                return;
            }

            int all, other, locked;
            // all, other and locked are filled only for the log message when no chest qualifies.
            var chests = Near(p, s.transform.position, out all, out other, out locked);
            if (chests.Count == 0)
            {
                Say(s, name, "no chest to use within " + Plugin.ChestRange.Value.ToString("0") + " m (" + all + " chests near: "
                    + other + " run by another player's game, " + locked + " private or warded)");
                return;
            }

            Say(s, name, "looked after, with " + chests.Count + " chest(s)"
                + (other + locked > 0 ? " (" + other + " run by another game, " + locked + " private or warded, left out)" : ""));

            // Storing what the station made comes first
            if (Plugin.Output.Value) StoreOutput(s, nv, chests, name);
            // Fuel and input each have their own switch; either runs without the other.
            if (Plugin.Fuel.Value) AddFuel(s, nv, chests, name);
            if (Plugin.Input.Value) AddInput(s, nv, chests, name);
        }

        // The chests this game may use near a station, nearest first: not one
        // on a wagon or on a ship, not a private or warded one, and not one
        // run by another player's game.
        //
        // other / locked are counted apart, so the log says that chests are
        // near and why they are not used.
        internal static List<Container> Near(Player p, Vector3 at, out int near, out int others, out int locked)
        {
            // near counts chests in range that pass the placement filters; others and locked are
            // the part of those left out.
            near = others = locked = 0;
            float lim = Plugin.ChestRange.Value * Plugin.ChestRange.Value;
            long id = p.GetPlayerID();
            var list = new List<Container>();
            foreach (Container c in Chests)
            {
                if (c == null) continue;
                if ((c.transform.position - at).sqrMagnitude > lim) continue;
                // Chests on wagons or ships, items that are not pieces, tombstones and chests
                // carried by a character are never counted.
                if (c.m_wagon != null) continue;                                      // it moves: not at the station
                if (c.GetComponentInParent<Ship>() != null) continue;
                if (c.GetComponent<Piece>() == null) continue;
                if (c.GetComponent<TombStone>() != null) continue;
                if (c.GetComponentInParent<Character>() != null) continue;
                near++;

                ZNetView nv = c.GetComponent<ZNetView>();
                // Only chests this game owns are changed; the rest are counted as others.
                if (nv == null || !nv.IsValid() || !nv.IsOwner()) { others++; continue; } // another player's game's
                // CheckAccess is called by reflection with the player ID; if the method was not
                // found this check is skipped and only the ward check below applies.
                if (AccessM != null && !(bool)AccessM.Invoke(c, new object[] { id })) { locked++; continue; }
                // Ward check at the chest's own position.
                if (!PrivateArea.CheckAccess(c.transform.position, 0f, false, false)) { locked++; continue; }

                // A chest without an inventory is counted as near but not used.
                if (c.GetInventory() != null) list.Add(c);
            }
            // Nearest first, so Remove takes from and Put fills the closest chests before farther
            // ones.
            list.Sort((a, b) => (a.transform.position - at).sqrMagnitude.CompareTo(
                                 (b.transform.position - at).sqrMagnitude));
            return list;
        }

        // Every count is checked: a match goes to the detailed log, a
        // mismatch is written as a warning.
        static void Check(string name, bool ok, string what)
        {
            // Matches only reach the log with DetailedLog on; mismatches always do.
            if (ok) Plugin.Debug("[forge][check] OK  " + name + ": " + what);
            else Plugin.Log.LogWarning("[forge][check] PROBLEM  " + name + ": " + what);
        }

        internal static void AddFuel(Smelter s, ZNetView nv, List<Container> chests, string name)
        {
            // No fuel item or a maximum of 0 means the station takes no fuel.
            if (s.m_fuelItem == null || s.m_maxFuel <= 0) return;

            float fuel = (float)FuelM.Invoke(s, null);
            // Floored, so fuel never goes past the maximum: max 10 with 6.4 in it gives 3.
            int need = Mathf.FloorToInt(s.m_maxFuel - fuel);
            if (need <= 0) return;

            string prefab = s.m_fuelItem.gameObject.name;
            // Take may give less than need, or 0, because of KeepInChests or a short supply.
            int amount = Take(chests, prefab, need, name);
            if (amount <= 0) return;

            // One RPC per unit of fuel.
            for (int i = 0; i < amount; i++) nv.InvokeRPC("RPC_AddFuel");

            // Fuel is read again right away; what it did not rise by goes back to the chests.
            float now = (float)FuelM.Invoke(s, null);
            int got = Mathf.RoundToInt(now - fuel);
            Check(name, got == amount, amount + " " + prefab + " as fuel: fuel " + fuel.ToString("0.#") + " -> "
                + now.ToString("0.#") + " (max " + s.m_maxFuel + ")");
            // Max(0, got) keeps the return from growing past amount if fuel fell meanwhile: took
            // 3, fuel rose by 1, so 2 go back.
            if (got < amount) GiveBack(chests, s.m_fuelItem.gameObject, amount - Mathf.Max(0, got), name);
        }

        // What a station turns into something else: ore, wood, scrap, sap,
        // flax, barley. Filled only up to what it can hold; what it did not
        // take goes back to the chests.
        internal static void AddInput(Smelter s, ZNetView nv, List<Container> chests, string name)
        {
            if (s.m_conversion == null || s.m_maxOre <= 0) return;

            // Room left in the queue: holds 10 with 7 queued gives 3.
            int free = s.m_maxOre - (int)QueueSizeM.Invoke(s, null);
            // Conversions are filled in list order and share the same room, so an earlier input
            // can use it all before a later one is tried.
            foreach (Smelter.ItemConversion c in s.m_conversion)
            {
                if (free <= 0) break;
                if (c == null || c.m_from == null) continue;
                string from = c.m_from.gameObject.name;
                if (InList(Plugin.NeverFeed.Value, from)) continue;      // not burned: fine wood, core wood...

                // Read per conversion, so each check compares only this input's change.
                int before = (int)QueueSizeM.Invoke(s, null);
                int amount = Take(chests, from, free, name);
                if (amount <= 0) continue;

                // One RPC per item, naming the input prefab.
                for (int i = 0; i < amount; i++) nv.InvokeRPC("RPC_AddOre", from, false);
                int after = (int)QueueSizeM.Invoke(s, null);

                Check(name, after - before == amount, amount + " " + from + " put in: queue " + before
                    + " -> " + after + " (holds " + s.m_maxOre + ")");
                // The shortfall goes back to the chests, as with fuel.
                if (after - before < amount) GiveBack(chests, c.m_from.gameObject, amount - Mathf.Max(0, after - before), name);
                // Room drops by what was taken from the chests, not by what the queue rose.
                free -= amount;
            }
        }

        // The least of an item that always stays in the chests around a
        // station: none for one that is not listed.
        internal static int Keep(string prefab)
        {
            // With "Wood:100,Sap:0", Keep("wood") gives 100, Keep("Sap") gives 0 and Keep("Coal")
            // gives 0.
            string list = Plugin.KeepInChests.Value;
            if (string.IsNullOrEmpty(list)) return 0;

            foreach (string part in list.Split(','))
            {
                string[] kv = part.Split(':');
                // Entries without exactly one colon are skipped.
                if (kv.Length != 2) continue;
                if (!string.Equals(kv[0].Trim(), prefab, StringComparison.OrdinalIgnoreCase)) continue;
                int amount;
                // The first matching entry with a number wins; a negative amount counts as 0, and
                // an entry that does not parse falls through to later ones.
                if (int.TryParse(kv[1].Trim(), out amount)) return Mathf.Max(0, amount);
            }
            return 0;
        }

        internal static int Count(List<Container> chests, string prefab)
        {
            // Sums stack sizes across all chests by the drop prefab's name, matched exactly.
            int n = 0;
            foreach (Container c in chests)
                foreach (ItemDrop.ItemData d in c.GetInventory().GetAllItems())
                    if (d != null && d.m_dropPrefab != null && d.m_dropPrefab.name == prefab) n += d.m_stack;
            return n;
        }

        // if the station did not take it, it goes back
        internal static void GiveBack(List<Container> chests, GameObject prefab, int n, string name)
        {
            // Store does the placing; a short count is reported as a problem and the rest stays
            // wherever it is.
            int given = Store(chests, prefab, n, name);
            Check(name, given == n, "gave back " + given + " of " + n + " " + prefab.name + " the station didn't take");
        }

        internal static int Take(List<Container> chests, string prefab, int max, string name)
        {
            int have = Count(chests, prefab);
            int keep = Keep(prefab);
            // With 130 wood and Keep 100, max 3 stays 3 (130-100=30). With 90 wood, max becomes
            // -10 and nothing is taken. Keep 0 sets no limit.
            if (keep > 0) max = Mathf.Min(max, have - keep);
            if (max <= 0 || have <= 0) return 0;

            int removed = Remove(chests, prefab, max);
            // The chests are counted again; if the drop differs from what Remove reports, the real
            // drop is returned, so the station is given what actually left the chests.
            int left = Count(chests, prefab);
            Check(name, have - left == removed, "took " + removed + " " + prefab + " from the chests: " + have + " -> " + left
                + (keep > 0 ? " (keeps " + keep + ")" : ""));
            if (have - left != removed) return Mathf.Max(0, have - left);
            return removed;
        }

        internal static int Remove(List<Container> chests, string prefab, int max)
        {
            int taken = 0;
            foreach (Container c in chests)
            {
                if (taken >= max) break;
                Inventory inv = c.GetInventory();
                // The item list is copied because RemoveItem changes the inventory while it is
                // walked.
                foreach (ItemDrop.ItemData d in new List<ItemDrop.ItemData>(inv.GetAllItems()))
                {
                    if (taken >= max) break;
                    if (d == null || d.m_dropPrefab == null || d.m_dropPrefab.name != prefab) continue;
                    if (d.m_stack <= 0) continue;

                    // Takes from one stack at most what is still wanted: stacks of 50 and 20 with
                    // max 60 give 50, then 10.
                    int want = Mathf.Min(d.m_stack, max - taken);
                    // A failed removal leaves that stack and goes on.
                    if (!inv.RemoveItem(d, want)) continue;
                    taken += want;
                }
            }
            return taken;
        }

        internal static void StoreOutput(Smelter s, ZNetView nv, List<Container> chests, string name)
        {
            // Stacking stations keep their product in the station's ZDO under s_spawnOre (what was
            // put in) and s_spawnAmount.
            if (s.m_spawnStack)
            {
                // A station that keeps its output as a stack: what the chests
                // take is removed from it, the rest stays in the station.
                ZDO z = nv.GetZDO();
                string spawn = z.GetString(ZDOVars.s_spawnOre, "");
                int amount = z.GetInt(ZDOVars.s_spawnAmount, 0);
                if (amount <= 0 || spawn == "" || ConversionM == null) return;

                // GetItemConversion, by reflection, maps the stored input name to its conversion,
                // whose m_to is the product stored.
                Smelter.ItemConversion conv = ConversionM.Invoke(s, new object[] { spawn }) as Smelter.ItemConversion;
                if (conv == null || conv.m_to == null) return;

                int got = Store(chests, conv.m_to.gameObject, amount, name);
                if (got <= 0) return;

                // All stored: both values are cleared. Part stored: 12 made and 8 taken leaves 4
                // in the station.
                if (got >= amount)
                {
                    z.Set(ZDOVars.s_spawnOre, "");
                    z.Set(ZDOVars.s_spawnAmount, 0);
                }
                else z.Set(ZDOVars.s_spawnAmount, amount - got);
                // Read back from the ZDO to check the new amount took.
                int left = z.GetInt(ZDOVars.s_spawnAmount, 0);
                Check(name, left == amount - got, "its stack of " + amount + " " + conv.m_to.gameObject.name + ": "
                    + got + " into the chests, " + left + " left in the station");
                return;
            }

            // Other stations drop what they make at their output point: items
            // lying there that this station makes are picked up into the chests.
            if (s.m_outputPoint == null || s.m_conversion == null) return;

            // Names of every product this station makes; only those are picked up.
            HashSet<string> made = new HashSet<string>();
            foreach (Smelter.ItemConversion c in s.m_conversion)
                if (c != null && c.m_to != null) made.Add(c.m_to.gameObject.name);

            Vector3 at = s.m_outputPoint.position;
            const float range = 2f;
            // Items within 2 m of the output point, trigger colliders included.
            Collider[] hits = Physics.OverlapSphere(at, range, LayerMask.GetMask("item"), QueryTriggerInteraction.Collide);
            foreach (Collider hit in hits)
            {
                // The collider may sit on a child of the drop, so the ItemDrop is looked up
                // through the parents.
                ItemDrop d = hit != null ? hit.GetComponentInParent<ItemDrop>() : null;
                if (d == null || d.m_itemData == null) continue;

                ZNetView onv = d.GetComponent<ZNetView>();
                // Only drops this game owns, since only those are destroyed here.
                if (onv == null || !onv.IsValid() || !onv.IsOwner()) continue;
                // GetPrefabName gives the prefab's name without the instance suffix, so it can
                // match made.
                string prefab = Utils.GetPrefabName(d.gameObject);
                if (!made.Contains(prefab)) continue;

                // The registered prefab is what gets added to the chests, not the drop itself.
                GameObject item = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefab) : null;
                int n = d.m_itemData.m_stack;
                if (item == null || n <= 0) continue;
                if (!Fits(chests, item, n)) continue; // the dropped pile goes into the chests whole or not at all
                if (Store(chests, item, n, name) != n) continue;

                // The drop is destroyed only after the full stack was stored.
                ZNetScene.instance.Destroy(d.gameObject);
                // After a destroy the view is expected to be invalid or to have no ZDO.
                Check(name, !onv.IsValid() || onv.GetZDO() == null,
                    "picked up " + n + " " + prefab + " from the ground into the chests"
                    + (onv.IsValid() && onv.GetZDO() != null ? ", but it is still on the ground" : ""));
            }
        }

        internal static bool Fits(List<Container> chests, GameObject prefab, int amount)
        {
            // True when any single chest can take the whole amount; room split over several chests
            // does not count.
            foreach (Container c in chests)
                if (c.GetInventory().CanAddItem(prefab, amount)) return true;
            return false;
        }

        internal static int Store(List<Container> chests, GameObject prefab, int amount, string name)
        {
            // A prefab without ItemDrop cannot go into an inventory.
            ItemDrop d = prefab.GetComponent<ItemDrop>();
            if (d == null) return 0;

            int before = Count(chests, prefab.name);
            int put = Put(chests, prefab, d, amount);
            int after = Count(chests, prefab.name);
            Check(name, after - before == put, "stored " + put + " of " + amount + " " + prefab.name
                + " in the chests: " + before + " -> " + after);
            // Like Take, the real change in the chests is returned when it differs from Put's own
            // count.
            if (after - before != put) return Mathf.Max(0, after - before); // what is there is there
            return put;
        }

        // First the chest that already holds it, then any chest with room.
        internal static int Put(List<Container> chests, GameObject prefab, ItemDrop d, int amount)
        {
            // The shared item name is what CountItems matches on in the first pass.
            string name = d.m_itemData.m_shared.m_name;
            int left = amount;
            // Pass 0 only fills chests that already hold the item; pass 1 fills any chest with
            // room.
            for (int pass = 0; pass < 2 && left > 0; pass++)
            {
                foreach (Container c in chests)
                {
                    if (left <= 0) break;
                    Inventory inv = c.GetInventory();
                    if (pass == 0 && inv.CountItems(name, -1, true) == 0) continue;

                    // the largest amount that fits in this chest
                    int fit = left;
                    while (fit > 0 && !inv.CanAddItem(prefab, fit)) fit--;
                    if (fit <= 0) continue;
                    // If the add fails, the next chest is tried.
                    if (!inv.AddItem(prefab, fit)) continue;

                    left -= fit;
                }
            }
            // What was placed; anything that fitted nowhere is not counted.
            return amount - left;
        }

        // The stations and what they take and make, once, to the log.
        private static bool _listed;

        internal static void ListOnce()
        {
            // Waits for the scene and the player; _listed then keeps it to one run.
            if (_listed || ZNetScene.instance == null || Player.m_localPlayer == null) return;
            _listed = true;

            // Every registered prefab carrying a Smelter is written once, whether or not one is
            // built.
            foreach (var prefab in ZNetScene.instance.m_prefabs)
            {
                Smelter s = prefab != null ? prefab.GetComponent<Smelter>() : null;
                if (s == null) continue;
                var made = new List<string>();
                if (s.m_conversion != null)
                    foreach (Smelter.ItemConversion c in s.m_conversion)
                        if (c != null && c.m_from != null && c.m_to != null)
                            made.Add(c.m_from.gameObject.name + ">" + c.m_to.gameObject.name);
                Plugin.Log.LogInfo("[forge] station " + prefab.name + ": fuel "
                    + (s.m_fuelItem != null ? s.m_fuelItem.gameObject.name + " (max " + s.m_maxFuel + ", "
                        + s.m_fuelPerProduct + " per item)" : "none")
                    + ", holds " + s.m_maxOre
                    + ", " + s.m_secPerProduct + " s each, " + (s.m_spawnStack ? "keeps a stack" : "drops each")
                    + ": " + string.Join(", ", made.ToArray()));
            }
        }

        /// <summary>
        /// Comma-separated, trimmed and matched without regard to case; an empty list holds
        /// nothing.
        /// </summary>
        internal static bool InList(string list, string name)
        {
            if (string.IsNullOrEmpty(list)) return false;
            foreach (string s in list.Split(','))
                if (string.Equals(s.Trim(), name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Filled by SeenStation and pruned of destroyed stations in Update.
        /// </summary>
        private static readonly List<Smelter> All = new List<Smelter>();
        /// <summary>
        /// Filled by SeenChest and pruned of destroyed chests in Update.
        /// </summary>
        private static readonly List<Container> Chests = new List<Container>();
        /// <summary>
        /// Each MethodInfo is null if the game has no such method; Update and the methods using
        /// them check for that first.
        /// </summary>
        private static readonly System.Reflection.MethodInfo QueueSizeM =
            AccessTools.Method(typeof(Smelter), "GetQueueSize");
        private static readonly System.Reflection.MethodInfo FuelM =
            AccessTools.Method(typeof(Smelter), "GetFuel");
        private static readonly System.Reflection.MethodInfo AccessM =
            AccessTools.Method(typeof(Container), "CheckAccess", new Type[] { typeof(long) });
        private static readonly System.Reflection.MethodInfo ConversionM =
            AccessTools.Method(typeof(Smelter), "GetItemConversion", new Type[] { typeof(string) });
        /// <summary>
        /// Last logged state per station, used only by Say.
        /// </summary>
        private static readonly Dictionary<Smelter, string> State = new Dictionary<Smelter, string>();
        /// <summary>
        /// Time of the next pass, set by Update.
        /// </summary>
        private static float _next;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Smelter), "Awake")]
        private static void SeenStation(Smelter __instance)
        {
            // Every Smelter that wakes is listed; Update drops it once it is destroyed.
            All.Add(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Container), "Awake")]
        private static void SeenChest(Container __instance)
        {
            // Every Container that wakes is listed, including ones Near then filters out.
            Chests.Add(__instance);
        }
    }
}
