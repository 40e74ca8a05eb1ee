/*
 * Checks the rules beneath the jobs: the order of tiles a RoadMachine hands out, weighted draws in
 * Terrain, Tile and PropSet, RoadMachine.RandomProp, parked-car placement, RouteMaker routes, lane
 * and position mapping, money, VoxelFont line measures and AudioLooper stopping. Most tests build
 * these objects directly, fix the seed through Setup or UnityEngine.Random.InitState, draw many
 * times and check counts, ranges or neighbours. A few load the road and run frames instead, as the
 * jobs do. Minimum terrain lengths come from RoadMachine.MIN_TILES_PER_TERRAIN, so they follow any
 * change to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The rules the jobs rest on: the road's tiles and props, the safe route, lanes and money, fonts and music.
public class RuleTests : GameTest
{
    /// <summary>
    /// This prefix is cut off by length only, so every tile name is expected to start with it.
    /// </summary>
    const string TILES = "RoadTiles/RoadTile ";
    /// <summary>
    /// The tile names that can stand in a cliff run before its "Cliff End".
    /// </summary>
    static readonly string[] CLIFF = { "Cliff", "Cliff Alt", "Lookout" };

    // The tile names one road machine hands out, without the folder.
    static List<string> Tiles(int count)
    {
        // A new machine for each call, so each list starts from the beginning of a road.
        var machine = new RoadMachine();
        var names = new List<string>();
        for (int i = 0; i < count; i++) names.Add(machine.NextTile().tileName.Substring(TILES.Length));
        return names;
    }

    [Fact]
    public void RoadStartsInFarmTerrainForTheMinimumRun()
    {
        Setup(20);
        // Fifty roads, each checked over its first MIN_TILES_PER_TERRAIN + 1 tiles.
        for (int i = 0; i < 50; i++)
            foreach (string tile in Tiles(RoadMachine.MIN_TILES_PER_TERRAIN + 1))
                Assert.Contains(tile, new[] { "Farm", "Barn Left", "Barn Right" });
    }

    [Fact]
    public void TerrainEndsOnlyAfterItsMinimumAndThenChanges()
    {
        Setup(21);
        List<string> road = Tiles(10000);
        int cliffs = 0, tunnels = 0;
        for (int i = 0; i < road.Count - 1; i++) {
            // Counts the cliff tiles just before "Cliff End"; for Farm, Cliff, Cliff Alt, Cliff,
            // Cliff End with i at 4, run ends at 3, which must exceed the minimum.
            if (road[i] == "Cliff End") {
                int run = 0;
                while (i - run > 0 && CLIFF.Contains(road[i - run - 1])) run++;
                Assert.True(run > RoadMachine.MIN_TILES_PER_TERRAIN, "cliff of " + run + " tiles");
                // After a cliff ends the next tile must belong to another terrain.
                Assert.DoesNotContain(road[i + 1], CLIFF);
                cliffs++;
            } else if (road[i] == "Tunnel Entrance") {
                // The last tunnel tile of the run is the exit.
                int run = 1;
                while (i + run < road.Count && road[i + run] == "Tunnel") run++;
                // A tunnel that runs to the end of the list cannot be measured, so the scan stops
                // there.
                if (i + run == road.Count) break;
                // For Tunnel Entrance, Tunnel, Tunnel, Farm, run ends at 3, giving 2 tunnel tiles,
                // which must exceed the minimum.
                Assert.True(run - 1 > RoadMachine.MIN_TILES_PER_TERRAIN, "tunnel of " + (run - 1) + " tiles");
                Assert.NotEqual("Tunnel Entrance", road[i + run]);
                tunnels++;
            }
        }
        // More than ten of each proves the checks above ran often enough to mean something.
        Assert.True(cliffs > 10 && tunnels > 10);
    }

    [Fact]
    public void ZeroWeightTilesAreNeverDrawnByATerrain()
    {
        Setup(22);
        var terrain = new Terrain("test", 100, false);
        var tile = new Tile("tile", 5, terrain);
        terrain.AddTransition(new Tile("zero", 0, terrain));
        terrain.AddTransition(tile);
        terrain.AddTransition(new Tile("zero too", 0, terrain));
        // With two weight-0 tiles and one of weight 5, every one of the 100 draws returns the
        // weighted tile.
        for (int i = 0; i < 100; i++) Assert.Same(tile, terrain.GetTransition());

        // On the road they come only after the tiles whose transitions lead to them.
        List<string> road = Tiles(10000);
        // Each key is a tile that may only follow one of the listed tiles.
        var after = new Dictionary<string, string[]> {
            { "Intersection", new[] { "City Block" } },
            { "Tunnel", new[] { "Tunnel Entrance", "Tunnel" } },
            { "Cliff Alt", new[] { "Cliff" } },
            { "Lookout", new[] { "Cliff" } },
            { "Cliff End", new[] { "Cliff" } },
        };
        for (int i = 1; i < road.Count; i++)
            if (after.ContainsKey(road[i])) Assert.Contains(road[i - 1], after[road[i]]);
        // Each listed tile must appear at least once, so the neighbour check is not passed by
        // their absence.
        foreach (string name in after.Keys) Assert.Contains(name, road);
    }

    [Fact]
    public void TileLeavesOutEndingTransitionsUntilItCanEnd()
    {
        UnityEngine.Random.InitState(23);
        var tile = new Tile("tile", 1, null);
        var ending = new Tile("ending", 1, null) { terrainEnding = true };
        var plain = new Tile("plain", 1, null);
        // The ending tile outweighs the plain one 1000 to 1; with false it is left out, so plain
        // always comes back.
        tile.AddTransition(ending, 1000);
        tile.AddTransition(plain, 1);

        int ended = 0;
        for (int i = 0; i < 200; i++) {
            Assert.Same(plain, tile.GetTransition(false));
            if (tile.GetTransition(true) == ending) ended++;
        }
        // With true the ending is expected about 1000 times in 1001, roughly 199.8 of 200 draws,
        // and the test allows more than 190.
        Assert.True(ended > 190);
    }

    [Fact]
    public void PropSetDrawsByWeight()
    {
        UnityEngine.Random.InitState(24);
        var set = new PropSet("Test");
        set.AddProp("a", 1000);
        set.AddProp("never", 0);
        // Weights of 1000, 0 and 3000 out of 4000 expect "a" about 1000 times, "b" about 3000 and
        // "never" not at all.
        set.AddProp("b", 3000);

        var drawn = new Dictionary<string, int> { { "a", 0 }, { "never", 0 }, { "b", 0 } };
        for (int i = 0; i < 4000; i++) drawn[set.GetProp().name]++;
        Assert.InRange(drawn["a"], 850, 1150);
        Assert.Equal(0, drawn["never"]);
        Assert.Equal(4000, drawn["a"] + drawn["b"]);
    }

    [Fact]
    public void RandomPropOfUnknownTypeIsNothing()
    {
        Setup(25);
        var machine = new RoadMachine();
        Vector3 offset;
        // An unknown prop type gives null and sets the offset to zero.
        Assert.Null(machine.RandomProp("Unknown", out offset));
        Assert.Equal(Vector3.zero, offset);
        Assert.NotNull(machine.RandomProp("Barn", out offset));
    }

    [Fact]
    public void ParkedCarsStandBesideTheirSpawnerWhereverItsTileIs()
    {
        StartRoad(31);
        Do("wait 1");
        var tile = new GameObject("Tile");
        tile.transform.position = new Vector3(100f, 0f, 50f);
        // The tile is moved far from the lanes, to x 100, with a parking shape 2.5 units to its
        // left.
        GameObject parking = Prefabs.Shape("Parking", tile, new Vector3(-2.5f, 0f, 0f), new Vector3(3f, 0.05f, 12f));
        // A chance of 1 fills every parking spot.
        parking.AddComponent<PlaceCarsScript>().carChance = 1f;

        Do("wait 1");
        NonPlayerCar[] parked = tile.GetComponentsInChildren<NonPlayerCar>();
        // The cars come back as children of the tile, three for a 12-unit-long parking shape.
        Assert.Equal(3, parked.Length);
        // An x between 80 and 100 shows the cars were placed relative to the moved tile, not near
        // the road's lanes.
        foreach (NonPlayerCar car in parked) Assert.InRange(car.transform.position.x, 80f, 100f);
    }

    [Fact]
    public void RouteStaysInLanesZeroToFive()
    {
        UnityEngine.Random.InitState(26);
        foreach (int first in new[] { 0, 5 }) {
            // Starts at each edge lane, 0 and 5, from a first segment ending at 5, and asks for a
            // route reaching 5000.
            List<RouteSegment> route = RouteMaker.MakeRoute(new RouteSegment(0f, first, 5f), 5000f, 2f);
            float pos = 5f;
            int lane = first;
            foreach (RouteSegment s in route) {
                // Segments must join end to start, each starting in the lane the one before it was
                // heading to.
                Assert.Equal(pos, s.start);
                Assert.Equal(lane, s.lane);
                Assert.InRange(s.targetLane, 0, 5);
                // A segment changes by at most one lane.
                Assert.InRange(Math.Abs(s.targetLane - s.lane), 0, 1);
                pos += s.distance;
                lane = s.targetLane;
            }
            Assert.True(pos >= 5000f);
        }
    }

    [Fact]
    public void CarsOnTheSafeRouteAreNotSpawned()
    {
        StartRoad(27);
        Do("wait 1");
        // A safe route that keeps to the player's lane all the way.
        var route = new List<RouteSegment>();
        // 400 ten-unit segments in lane 3 cover z -50 to 3950.
        for (int i = 0; i < 400; i++) route.Add(new RouteSegment(i * 10f - 50f, 3, 10f));
        // The private route is replaced before Play, so the run uses it.
        typeof(MainGame).GetField("safeRoute", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Road(), route);

        Do("click Play");
        var lanes = new HashSet<int>();
        for (int i = 0; i < 900; i++) {
            Engine.Frame();
            foreach (NonPlayerCar car in UnityEngine.Object.FindObjectsOfType<NonPlayerCar>())
                lanes.Add(Constants.GetClosestLaneForPosition(car.transform.position.x));
        }
        Assert.False(Road().gameOver);
        // After 900 frames without a crash, cars have been seen in every lane except the safe lane
        // 3.
        Assert.Equal(new[] { 0, 1, 2, 4, 5 }, lanes.OrderBy(l => l));
    }

    [Fact]
    public void LanesMapToPositionsAndBack()
    {
        Assert.Equal(5.25f, Constants.GetXPositionForLane(3));
        for (int lane = 0; lane < 6; lane++) {
            float x = Constants.GetXPositionForLane(lane);
            // Positions 0.7 either side of a lane centre still map back to that lane.
            Assert.Equal(lane, Constants.GetClosestLaneForPosition(x - 0.7f));
            Assert.Equal(lane, Constants.GetClosestLaneForPosition(x + 0.7f));
        }
        // Positions beyond either edge are held to lane 0 or lane 5.
        Assert.Equal(0, Constants.GetClosestLaneForPosition(-10f));
        Assert.Equal(5, Constants.GetClosestLaneForPosition(100f));
    }

    [Fact]
    public void MoneyIsGivenChargedAndRewarded()
    {
        Setup(28);
        Constants.GiveMoney(130);
        Constants.ChargeMoney(100);
        // 130 given minus 100 charged leaves 30.
        Assert.Equal(30, Constants.GetPlayerCoins());

        var rewards = new HashSet<int>();
        for (int i = 0; i < 2000; i++) rewards.Add(Constants.GetRandomRewardAmount());
        // 2000 draws are enough to reach both ends of the 10 to 30 range.
        Assert.Equal(10, rewards.Min());
        Assert.Equal(30, rewards.Max());
    }

    [Fact]
    public void VoxelFontMeasuresItsLines()
    {
        Setup(29);
        VoxelFont font = new GameObject("Font").AddComponent<VoxelFont>();
        font.text = "Pickup\nTruck Two";
        Assert.Equal(2, font.GetNumLines());
        // Two lines, and the longest, "Truck Two", is 9 characters with its space counted.
        Assert.Equal(9, font.GetMaxLineLength());
    }

    class Holder : MonoBehaviour { }

    [Fact]
    public void AudioLooperCallsBackOnceTheStoppedClipEnds()
    {
        Setup(30);
        var go = new GameObject("Music");
        AudioSource source = go.AddComponent<AudioSource>();
        go.AddComponent<Holder>();
        // One frame runs before the looper is made.
        Do("wait 1");
        int stops = 0;
        var looper = new AudioLooper(Resources.Load<AudioClip>("Sounds/Music"), 0.1f, 0.5f, () => stops++);
        looper.Prepare(source);
        looper.Play();

        Do("wait 120");
        Assert.True(source.isPlaying);
        Assert.Equal(0, stops);

        // Stop does not cut the clip: one frame later it still plays and the callback has not run.
        looper.Stop();
        Do("wait 1");
        Assert.True(source.isPlaying);
        Assert.Equal(0, stops);
        Do("wait 90");
        // Within 90 more frames the clip has ended and the callback has run exactly once.
        Assert.False(source.isPlaying);
        Assert.Equal(1, stops);
    }
}
