/*
 * Runs the plug-in through each job with the World base class. Each test builds stations, chests
 * and piles with Program, runs one or more passes, then asserts on chest contents, station data
 * and the log text. Settings are set straight on Plugin entries before a pass, so they act in the
 * same test.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Forgekeeper.Tests
{
    // One test a job (../shared/JOBS.md), through the plug-in as the loader and the game join it.
    public class Jobs : World
    {
        [Fact]
        public void Load_BindsTheSettingsTakesTheUsersValuesAndPatches()
        {
            // The file is written before Load, so Bind finds these values. Interval 12 is kept,
            // while StationRange 500 lies above its range of 5 to 100 and is written back as 100.
            File.WriteAllText(Cfg, "[1 - General]\nInterval = 12\nStationRange = 500\n");
            Load();

            string cfg = File.ReadAllText(Cfg);
            Assert.Contains("[2 - What it does]", cfg);
            Assert.Contains("# Acceptable values: From 5 to 100\nStationRange = 100\n", cfg);
            Assert.Contains("Interval = 12\n", cfg);
            Assert.Contains("NeverFeed = FineWood,RoundLog,ElderBark,YggdrasilWood,Blackwood\n", cfg);
            // DetailedLog was not in the file, so it is written with its default, false, in its
            // own section.
            Assert.Contains("[9 - Debug]\n\n## Writes details to the BepInEx log.\n# Default value: false\nDetailedLog = false\n", cfg);
            Assert.Equal(12f, Plugin.Interval.Value);

            Smelter s = Program.Station("smelter", At(5), Coal, 10, false, Ore, Copper);
            Program.Chest(At(6), Ore, 4);
            Pass();
            Assert.Equal(4, s.GetQueueSize());
        }

        [Fact]
        public void StationList_IsWrittenOnceWhenTheSceneAndAPlayerExist()
        {
            // _listed is static and outlives a test, so it is set back to false to make the list
            // be written in this test.
            typeof(Stations).GetField("_listed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Program.Station("smelter", At(5), Coal, 10, false, Ore, Copper);
            Program.Station("blast_furnace", At(9), null, 20, true, Ore, Copper);
            Object.Destroy(Player.m_localPlayer.gameObject);
            Pass();
            Assert.DoesNotContain("station", Log.ToString());

            // With a player present, two passes must still give only one list line per station.
            Program.Me(At(0));
            Pass();
            Pass();
            Assert.Equal(1, Times("[Info   :Forgekeeper] [forge] station smelter: fuel Coal (max 20, 1 per item), holds 10, 30 s each, drops each: CopperOre>Copper\n"));
            Assert.Contains("[forge] station blast_furnace: fuel none, holds 20, 30 s each, keeps a stack: CopperOre>Copper\n", Log.ToString());
        }

        [Fact]
        public void Stations_WithinStationRangeOfThePlayerAreLookedAfter()
        {
            // The chest at 40 lies 10 from both stations, so only station range decides. The
            // station at 30 fills to its 10 and the one at 50 gets nothing.
            Smelter near = Program.Station("smelter", At(30), Coal, 10, false, Ore, Copper);
            Smelter far = Program.Station("smelter", At(50), Coal, 10, false, Ore, Copper);
            Program.Chest(At(40), Ore, 20);
            Pass();
            Assert.Equal(10, near.GetQueueSize());
            Assert.Equal(0, far.GetQueueSize());
        }

        [Fact]
        public void Chests_WithinChestRangeAreUsedNearestFirst()
        {
            Smelter s = Program.Station("smelter", At(10), Coal, 10, false, Ore, Copper);
            // Trace: the chest at 12 is nearest, so its 8 ore go first and the 2 still missing
            // come from the chest at 20, which keeps 6. Fuel takes the near chest's 5 coal, while
            // the coal at 45 lies 35 away, beyond chest range.
            Container far = Program.Chest(At(20), Ore, 8), near = Program.Chest(At(12), Ore, 8, Coal, 5);
            Program.Chest(At(45), Coal, 30);
            Pass();
            Assert.Equal(0, Held(near, Ore));
            Assert.Equal(6, Held(far, Ore));
            Assert.Equal(5f, s.GetFuel());
        }

        [Fact]
        public void Fuel_IsTakenFromTheChestsUpToTheMax()
        {
            Smelter s = Program.Station("smelter", At(5), Coal, 10, false, Ore, Copper);
            Container c = Program.Chest(At(6), Coal, 30);
            Pass();
            // The station allows 20 fuel, so 20 of the 30 coal are taken and 10 stay in the chest.
            Assert.Equal(20f, s.GetFuel());
            Assert.Equal(10, Held(c, Coal));
            Assert.DoesNotContain("OK", Log.ToString());
        }

        // Conversions in their order up to the room: fine wood never, wood and stone down to what
        // KeepInChests keeps.
        [Fact]
        public void Input_IsQueuedInOrderUpToTheRoomAboveWhatTheChestsKeep()
        {
            // Trace for a room of 22: fine wood is never fed, the 20 ore go in whole, and wood
            // gives 1 of its 101 before reaching the 100 kept. The last place then takes 1 stone,
            // leaving 149.
            Smelter s = Program.Station("furnace", At(5), null, 22, false, FineWood, Coal, Ore, Copper, Wood, Coal, Stone, Copper);
            Container c = Program.Chest(At(6), Ore, 20, Wood, 101, FineWood, 10, Stone, 150);
            Pass();
            Assert.Equal(22, s.GetQueueSize());
            Assert.Equal(0, Held(c, Ore));
            Assert.Equal(100, Held(c, Wood));
            Assert.Equal(10, Held(c, FineWood));
            Assert.Equal(149, Held(c, Stone));
            Assert.DoesNotContain("PROBLEM", Log.ToString());
        }

        // What does not fit stays in the station until a chest has room.
        [Fact]
        public void StoredOutput_TheStationsStackGoesIntoTheChests()
        {
            Smelter s = Program.Station("blast_furnace", At(5), null, 10, true, Ore, Copper);
            ZDO z = s.GetComponent<ZNetView>().GetZDO();
            // The station's data is set to hold a stack of 80 made from CopperOre.
            z.Set(ZDOVars.s_spawnOre, "CopperOre");
            z.Set(ZDOVars.s_spawnAmount, 80);
            // The 350 stone leave room for only 50 copper, so 30 stay in the station and the ore
            // name is kept.
            Container full = Program.Chest(At(6), Stone, 350);
            Pass();
            Assert.Equal(50, Held(full, Copper));
            Assert.Equal(30, z.GetInt(ZDOVars.s_spawnAmount, 0));
            Assert.Equal("CopperOre", z.GetString(ZDOVars.s_spawnOre, ""));

            Container empty = Program.Chest(At(7));
            Pass();
            Assert.Equal(30, Held(empty, Copper));
            // The defaults none and -1 prove the values were written as empty and 0, not just
            // removed.
            Assert.Equal("", z.GetString(ZDOVars.s_spawnOre, "none"));
            Assert.Equal(0, z.GetInt(ZDOVars.s_spawnAmount, -1));
        }

        [Fact]
        public void StoredOutput_WhatTheStationMadeLyingAtItsOutputIsPickedUp()
        {
            Smelter s = Program.Station("charcoal_kiln", At(5), null, 25, false, Wood, Coal);
            Container c = Program.Chest(At(7));
            Vector3 at = s.m_outputPoint.position;
            // Only a pile of what the station makes, lying at its output, is taken. The stone
            // there and the coal 3 away stay where they are.
            ItemDrop made = Program.Pile(Coal, 5, at), other = Program.Pile(Stone, 3, at), away = Program.Pile(Coal, 4, at + new Vector3(0, 0, -3));
            Pass();
            Assert.Equal(5, Held(c, Coal));
            Assert.True(made == null);
            Assert.False(other == null || away == null);
            Assert.Equal(0, Held(c, Stone));
        }

        [Fact]
        public void DetailedLog_WritesEachChangeOfStateAndTheChecks()
        {
            Plugin.DetailedLog.Value = true;
            Program.Station("smelter", At(5), Coal, 10, false, Ore, Copper);
            Container c = Program.Chest(At(6), Ore, 4);
            Pass();
            Pass();
            // This line counts once over two passes because it is written when the state changes,
            // not on every pass.
            Assert.Equal(1, Times("[forge] smelter at (5, 0, 0): looked after, with 1 chest(s)\n"));
            Assert.Contains("[forge][check] OK  smelter: took 4 CopperOre from the chests: 4 -> 0\n", Log.ToString());
            Assert.Contains("[forge][check] OK  smelter: 4 CopperOre put in: queue 0 -> 4 (holds 10)\n", Log.ToString());

            Object.Destroy(c.gameObject);
            Pass();
            // With its only chest destroyed, the station changes state again and the reason is
            // written.
            Assert.Contains("[forge] smelter at (5, 0, 0): no chest to use within 30 m (0 chests near: 0 run by another player's game, 0 private or warded)\n", Log.ToString());
        }
    }
}
