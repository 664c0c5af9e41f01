/*
 * Drives the example host with text commands and reads the map back in two ways: from lines of the
 * host's Show text, and from the MapCustomEntity components found in the scene. The first two
 * tests go through the menu's toggles. The rest build a LocalMap and call its Tick directly
 * through Scan, so each rule of the scan is checked without the menu. Every test starts a new Host
 * in its own working folder.
 */
using Example;
using RepoPlus;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace RepoPlus.Tests;

/// <summary>The better map through the plug-in, then the rules of LocalMap.Tick on the example's level.</summary>
public class MapTests
{
    /// <summary>
    /// Each test gets a new, empty temporary folder as its working folder, so files one test writes
    /// there are not read by another.
    /// </summary>
    public MapTests() => Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);

    /// <summary>
    /// First throws when Show has no line with that start, so a missing line fails the test.
    /// </summary>
    static string Line(Host host, string start) => host.Show().Split('\n').First(l => l.StartsWith(start));

    /// <summary>The map's custom markers by the name of what each follows.</summary>
    static Dictionary<string, MapCustom> Markers() => Object.FindObjectsByType<MapCustomEntity>(FindObjectsSortMode.None)
        .ToDictionary(e => e.mapCustom.gameObject.name, e => e.mapCustom);

    /// <summary>
    /// Scan waits before ticking and waits 0 after it. Destroy only takes effect at the end of an
    /// engine frame, so markers or rooms queued for removal are still found until a frame has
    /// ended; every marker check follows such a wait.
    /// </summary>
    static void Scan(LocalMap map, Host host)
    {
        host.Run("wait 0.3");
        // All six flags are on here; the test of a new map instance passes only the first and the
        // last.
        map.Tick(true, true, true, true, true, true);
        host.Run("wait 0");
    }

    [Fact]
    public void BetterMapMarksPlayersEnemiesValuablesAndRoomsAndClearsThem()
    {
        var host = new Host();
        host.Run("press F10");
        foreach (var toggle in new[] { "Better Map", "Show All Valuables", "Explore All Rooms" }) host.Run("click " + toggle);
        host.Run("wait 0.3");
        // With shapes on, the difficulty picks the shape: Easy square, Medium disc, Hard triangle.
        // The player's marker is blue and the enemies' markers are red.
        Assert.Equal("markers: Ann blue square, Easy body red square, Hard body red triangle, Medium body red disc", Line(host, "markers"));
        Assert.Equal("valuables on map: Vase, Painting", Line(host, "valuables"));
        Assert.Equal("rooms explored: 3/3", Line(host, "rooms"));
        // The first valuable found is Vase, as the next check shows; once it is discovered, only
        // Painting is still listed.
        Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None)[0].discovered = true;
        host.Run("click Enemy Difficulty Shapes");
        host.Run("click Player Markers");
        host.Run("wait 0.3");
        // With difficulty shapes off every enemy falls back to the disc, and with player markers
        // off Ann's entry is gone.
        Assert.Equal("markers: Easy body red disc, Hard body red disc, Medium body red disc", Line(host, "markers"));
        Assert.Equal("valuables on map: Painting", Line(host, "valuables"));
        host.Run("click Show All Valuables");
        // With Show All Valuables off the list is empty, and the discovered Vase is not listed
        // either.
        Assert.Equal("valuables on map: ", Line(host, "valuables"));
        host.Run("leave");
        // Leaving the level clears every marker even though Better Map is still on.
        Assert.Equal("markers: ", Line(host, "markers"));
    }

    [Fact]
    public void BetterMapOffRemovesAllMarkers()
    {
        var host = new Host();
        host.Run("press F10");
        host.Run("click Better Map");
        host.Run("wait 0.3");
        host.Run("click Better Map");
        // The second click turns the map off; this wait lets a frame end, so the markers' destroys
        // take effect before the check.
        host.Run("wait 0");
        Assert.Empty(Markers());
    }

    [Fact]
    public void ScanWaitsForTheLevelToBeGenerated()
    {
        var host = new Host();
        var map = new LocalMap();
        // While the level is not generated, Tick adds nothing. Once it is generated, four markers
        // appear: Ann and the three enemy bodies.
        LevelGenerator.Instance.Generated = false;
        Scan(map, host);
        Assert.Empty(Markers());
        LevelGenerator.Instance.Generated = true;
        Scan(map, host);
        Assert.Equal(4, Markers().Count);
    }

    [Fact]
    public void EnemyMarkerMovesToTheEnemyWhenItsBodyIsInactive()
    {
        var host = new Host();
        var map = new LocalMap();
        Scan(map, host);
        // Once the body's object is inactive, the next scan gives the marker to the enemy named
        // "Easy" and leaves the other three as they were; Order sorts the keys, so the check does
        // not depend on find order.
        Markers()["Easy body"].gameObject.SetActive(false);
        Scan(map, host);
        Assert.Equal(["Ann", "Easy", "Hard body", "Medium body"], Markers().Keys.Order());
    }

    [Fact]
    public void DifficultyOutOfRangeGivesTheSquare()
    {
        var host = new Host();
        var map = new LocalMap();
        Scan(map, host);
        var square = Markers()["Easy body"].sprite;
        // 7 is none of the difficulty's named values. The Hard marker then gets the very sprite
        // instance Easy uses (the square), so that sprite is shared rather than built again.
        Object.FindObjectsByType<EnemyParent>(FindObjectsSortMode.None).First(e => e.name == "Hard").difficulty = (EnemyParent.Difficulty)7;
        Scan(map, host);
        Assert.Same(square, Markers()["Hard body"].sprite);
    }

    [Fact]
    public void ExploringIsRetriedWhileNoRoomExists()
    {
        var host = new Host();
        var map = new LocalMap();
        // All rooms are queued for destroying, and the first Scan waits before it ticks, so its
        // tick finds no room.
        foreach (var room in Object.FindObjectsByType<RoomVolume>(FindObjectsSortMode.None)) Object.Destroy(room.gameObject);
        Scan(map, host);
        // The Attic room appears only after a tick that found no room; the second tick still
        // explores it, so finding no room does not end exploring.
        var late = new GameObject("Attic").AddComponent<RoomVolume>();
        Scan(map, host);
        Assert.True(late.Explored);
    }

    [Fact]
    public void NewMapInstanceClearsEverything()
    {
        var host = new Host();
        var map = new LocalMap();
        Scan(map, host);
        var old = Map.Instance;
        // The old map's first entry is kept so its destruction can be checked after the new map
        // appears.
        var entry = old.OverLayerParent.GetChild(0);
        new GameObject("New map").AddComponent<Map>();
        map.Tick(true, false, false, false, false, true);
        host.Run("wait 0");
        // The bool conversion of a destroyed engine object is false, so this shows the old map's
        // entry was destroyed.
        Assert.False(entry);
        Assert.Empty(Markers());
    }

    [Fact]
    public void IconsHaveTheirShapes()
    {
        var host = new Host();
        var map = new LocalMap();
        Scan(map, host);
        // A pixel counts as filled when its alpha is above zero.
        bool Filled(string marker, int x, int y) => Markers()[marker].sprite.texture.GetPixel(x, y).a > 0;
        Assert.True(Filled("Ann", 0, 0) && Filled("Ann", 4, 4));
        // The disc is filled at (9,5) but not at (0,5).
        Assert.True(Filled("Medium body", 9, 5) && !Filled("Medium body", 0, 5));
        Assert.True(Filled("Hard body", 1, 1) && Filled("Hard body", 8, 1) && !Filled("Hard body", 0, 1));
        // The triangle's bottom row runs from x 1 to 8 on row 1, and its tip is a single pixel at
        // (5,9).
        Assert.True(Filled("Hard body", 5, 9) && !Filled("Hard body", 4, 9) && !Filled("Hard body", 6, 9));
    }
}
