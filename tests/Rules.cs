/*
 * Checks the rules the jobs rest on: how list settings are read, which stations and chests are
 * left alone, when passes run, and what happens when the game refuses items, when a pile fits no
 * chest and when one station throws. Owner 99 marks a thing run by another player's game
 * throughout.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Forgekeeper.Tests
{
    // The rules and error paths the jobs rest on.
    public class Rules : World
    {
        [Fact]
        public void Lists_IgnoreCaseAndSpaces_KeepTakesTheFirstValidEntry()
        {
            // Trace: Wood:x has no number and Flax no colon, so both give 0. Coal alone is
            // skipped, and coal : 4 is the first valid Coal entry, so the later Coal:9 is never
            // used. Stone:-5 gives 0.
            Plugin.KeepInChests.Value = "Wood:x,Coal, coal : 4 ,Coal:9,Stone:-5,Flax";
            Assert.Equal(4, Stations.Keep("Coal"));
            Assert.Equal(0, Stations.Keep("Stone"));
            Assert.Equal(0, Stations.Keep("Wood"));
            Assert.Equal(0, Stations.Keep("Flax"));
            Assert.True(Stations.InList(" Smelter , charcoal_kiln", "smelter"));
            Assert.False(Stations.InList("", "smelter"));
        }

        [Fact]
        public void Stations_SkippedFuelOnlyOrRunByAnotherGame_AreLeftAlone()
        {
            Plugin.DetailedLog.Value = true;
            Plugin.SkipStations.Value = "windmill, SMELTER ";
            Smelter skipped = Program.Station("smelter", At(5), Coal, 10, false, Ore, Copper);
            // Holding 0 with no conversions, this station only burns fuel.
            Smelter fuelOnly = Program.Station("hot_tub", At(6), Wood, 0, false);
            Smelter other = Program.Station("blast_furnace", At(7), Coal, 10, false, Ore, Copper);
            other.GetComponent<ZNetView>().GetZDO().SetOwner(99);
            Container c = Program.Chest(At(6), Coal, 50, Wood, 150, Ore, 20);
            Pass();
            Assert.Equal(0f, skipped.GetFuel() + fuelOnly.GetFuel() + other.GetFuel());
            Assert.Equal(20, Held(c, Ore));
            Assert.Contains("smelter at (5, 0, 0): left alone: in SkipStations", Log.ToString());
            Assert.Contains("hot_tub at (6, 0, 0): left alone: it only burns fuel (FuelOnlyStations is off)", Log.ToString());
            Assert.Contains("blast_furnace at (7, 0, 0): left alone: another player's game runs it now (owner 99)", Log.ToString());

            // With FuelOnly turned on, the next pass fills the hot tub with 20 of the chest's
            // wood.
            Plugin.FuelOnly.Value = true;
            Pass();
            Assert.Equal(20f, fuelOnly.GetFuel());
        }

        // Off, with a dead player, and before Interval has gone by since the last pass, nothing is fed.
        [Fact]
        public void Passes_NeedEnabledALivePlayerAndInterval()
        {
            Plugin.Interval.Value = 10f;
            Smelter s = Program.Station("smelter", At(5), Coal, 10, false, Ore, Copper);
            Program.Chest(At(6), Ore, 5);
            Plugin.Enabled.Value = false;
            // The first frame runs with the plug-in off and the second with a dead player, and
            // neither feeds. After 9 more frames Interval has not yet passed, so only the frame
            // after those queues the 5 ore.
            Program.Frames(Loader, 1);
            Plugin.Enabled.Value = true;
            Player.m_localPlayer.m_dead = true;
            Program.Frames(Loader, 1);
            Player.m_localPlayer.m_dead = false;
            Program.Frames(Loader, 9);
            Assert.Equal(0, s.GetQueueSize());
            Program.Frames(Loader, 1);
            Assert.Equal(5, s.GetQueueSize());
        }

        // Chests that move or are no built piece are passed over; those of another game, private and
        // warded ones are counted and left out.
        [Fact]
        public void Chests_PassedOverOrLeftOut_LeaveTheStationAsItIs()
        {
            Plugin.DetailedLog.Value = true;
            Smelter s = Program.Station("smelter", At(10), Coal, 10, false, Ore, Copper);
            var chests = new List<Container>();
            for (int i = 0; i < 8; i++) chests.Add(Program.Chest(At(i < 7 ? 12 : 30), Ore, 5));
            // Chests 0 to 4 are passed over and not counted. Chest 5 belongs to another game, 6 is
            // private and 7, at 30 with the ward, is warded, which gives the 3 near in the log.
            chests[0].m_wagon = chests[0].gameObject.AddComponent<Wagon>();
            chests[1].transform.parent = new GameObject("ship").AddComponent<Ship>().transform;
            chests[2].gameObject.AddComponent<TombStone>();
            chests[3].transform.parent = new GameObject("troll").AddComponent<Character>().transform;
            Object.Destroy(chests[4].GetComponent<Piece>());
            chests[5].GetComponent<ZNetView>().GetZDO().SetOwner(99);
            chests[6].m_private = true;
            GameObject ward = new GameObject("guard_stone");
            ward.transform.position = At(30);
            ward.AddComponent<PrivateArea>();
            Pass();
            Assert.Equal(0, s.GetQueueSize());
            Assert.Contains("smelter at (10, 0, 0): no chest to use within 30 m (3 chests near: 1 run by another player's game, 2 private or warded)", Log.ToString());
        }

        private static int s_calls;

        /// <summary>
        /// As a Harmony prefix, returning false skips the patched RPC. From 0, the first call runs,
        /// the second is refused, and so on.
        /// </summary>
        private static bool EveryOther()
        {
            return s_calls++ % 2 == 0;
        }

        [Fact]
        public void Refused_FuelAndInputGoBackToTheChests_AndAProblemIsWritten()
        {
            Smelter s = Program.Station("smelter", At(5), Coal, 10, false, Ore, Copper);
            Container c = Program.Chest(At(6), Coal, 30, Ore, 10);
            var refuse = new Harmony("tests.refuse");
            refuse.Patch(AccessTools.Method(typeof(Smelter), "RPC_AddFuel"), new HarmonyMethod(typeof(Rules), "EveryOther"));
            refuse.Patch(AccessTools.Method(typeof(Smelter), "RPC_AddOre"), new HarmonyMethod(typeof(Rules), "EveryOther"));
            // Reset here because s_calls is static, so the first patched call always runs.
            s_calls = 0;
            try { Pass(); }
            finally { refuse.UnpatchAll("tests.refuse"); }
            // Trace: fuel goes in one coal a call and half the calls are refused, so fuel is 10
            // and the 10 refused return, leaving 20 in the chest. Of the 10 ore, 5 are queued and
            // 5 return.
            Assert.Equal(10f, s.GetFuel());
            Assert.Equal(5, s.GetQueueSize());
            Assert.Equal(20, Held(c, Coal));
            Assert.Equal(5, Held(c, Ore));
            Assert.Contains("[Warning:Forgekeeper] [forge][check] PROBLEM  smelter: 20 Coal as fuel: fuel 0 -> 10 (max 20)", Log.ToString());
        }

        // A pile that no single chest takes whole, and one of another game, stay on the ground.
        [Fact]
        public void Piles_TooBigForAnyChestOrOfAnotherGame_StayLying()
        {
            Smelter s = Program.Station("charcoal_kiln", At(5), null, 25, false, Wood, Coal);
            // Both chests are mostly full of stone, and the 60 coal are not split between them, so
            // neither takes the pile.
            Container a = Program.Chest(At(7), Stone, 350), b = Program.Chest(At(8), Stone, 350);
            ItemDrop big = Program.Pile(Coal, 60, s.m_outputPoint.position), owned = Program.Pile(Coal, 5, s.m_outputPoint.position);
            owned.GetComponent<ZNetView>().GetZDO().SetOwner(99);
            Pass();
            Assert.False(big == null || owned == null);
            Assert.Equal(0, Held(a, Coal) + Held(b, Coal));
        }

        [Fact]
        public void Storing_GoesFirstToTheChestThatHoldsTheItem()
        {
            Smelter s = Program.Station("charcoal_kiln", At(5), null, 25, false, Wood, Coal);
            // The empty chest is nearer, yet the 5 coal go to the chest already holding coal,
            // making 6.
            Container near = Program.Chest(At(6)), holder = Program.Chest(At(9), Coal, 1);
            Program.Pile(Coal, 5, s.m_outputPoint.position);
            Pass();
            Assert.Equal(0, Held(near, Coal));
            Assert.Equal(6, Held(holder, Coal));
        }

        // A station whose made item is broken throws; the warning is written and the next station
        // is still fed.
        [Fact]
        public void AnExceptionInOneStation_IsAWarningAndThePassGoesOn()
        {
            Smelter fed = Program.Station("smelter", At(5), Coal, 10, false, Ore, Copper);
            ItemDrop slag = Program.Item("Slag");
            Smelter broken = Program.Station("blast_furnace", At(6), null, 10, true, Ore, slag);
            // The item data is cleared after the station is built. Handling its stored stack of 3
            // then throws a NullReferenceException, whose message the warning carries.
            slag.m_itemData = null;
            broken.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_spawnOre, "CopperOre");
            broken.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_spawnAmount, 3);
            Program.Chest(At(6), Ore, 4);
            Pass();
            Assert.Contains("[Warning:Forgekeeper] [forge] blast_furnace(Clone): Object reference not set", Log.ToString());
            Assert.Equal(4, fed.GetQueueSize());
        }
    }
}
