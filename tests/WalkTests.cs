/*
 * These tests cover the village: walking to points on and off the floor, facing by step direction,
 * story-driven walking, camera bounds, inventory and held items, pathfinding across neighbouring
 * floor polygons, and writing positions and activations to a zip archive and reading them back.
 * The walking tests sample the hero every 0.02 seconds to check the route, facing and scale along
 * the way.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Utilities;
using Ionic.Zip;
using UnityEngine;
using Xunit;

/// <summary>Walking, camera, inventory, paths over the floor and the save archive.</summary>
public class WalkTests : GameTest
{
    /// <summary>
    /// These expression-bodied helpers are evaluated on each access rather than cached, so they
    /// fetch the component again after the game is restarted.
    /// </summary>
    static PlayerController Hero => One<PlayerController>();
    static NavigationMap Floor => One<NavigationMap>();
    static InventoryController Inventory => One<InventoryController>();
    static Vector2 V(float x, float y) => new Vector2(x, y);
    /// <summary>
    /// Single throws unless exactly one component of type T lives in the scene named Village.
    /// </summary>
    static T Village<T>() where T : Component => Object.FindObjectsOfType<T>().Single(c => c.gameObject.scene.name == "Village");

    [Fact]
    public void ClickOnTheFloorWalksAcrossItsPolygons()
    {
        StartGame();
        Run("click 3.5 -4.4");
        var steps = Hero.footsteps;
        Assert.True(steps.isPlaying);
        // Scale is rounded to three places so float noise cannot add distinct values to the scale
        // check below.
        var seen = new List<(Vector3 at, FaceDirection face, double scale)> { (Hero.transform.position, Hero.Facing, System.Math.Round(Hero.transform.localScale.x, 3)) };
        // The 500-sample cap ends the loop even if the hero never leaves the Walk state.
        while (Hero.AnimState == ActorAnimState.Walk && seen.Count < 500)
        {
            Run("wait 0.02");
            seen.Add((Hero.transform.position, Hero.Facing, System.Math.Round(Hero.transform.localScale.x, 3)));
        }
        // West -> Square -> East; right along y -3, then down to the target.
        Assert.Contains(new Vector3(-3, -3, -3), seen.Select(w => w.at));
        Assert.Contains(new Vector3(3, -3, -3), seen.Select(w => w.at));
        for (int i = 1; i < seen.Count; i++)
        {
            var (at, face, _) = seen[i];
            Assert.NotEmpty(Floor.GetCollidersByPoint(at));
            // x below 3 means the hero is still on the rightward leg along y -3; y below -3 means
            // the downward leg to the target.
            if (at.x < 3) Assert.Equal(FaceDirection.Right, face);
            if (at.y < -3) Assert.Equal(FaceDirection.Down, face);
        }
        // Distinct keeps first-seen order, so the scale must step up through 0.9, 0.95 and 1.0 in
        // that order.
        Assert.Equal(new[] { 0.9, 0.95, 1.0 }, seen.Select(w => w.scale).Distinct());
        // The z coordinate equals y, as it does at every checked position.
        Assert.Equal(new Vector3(3.5f, -4.4f, -4.4f), Hero.transform.position);
        // Footsteps keep playing briefly after arrival at a reduced volume, then stop with volume
        // 0.
        Run("wait 0.1");
        Assert.True(steps.isPlaying);
        Assert.InRange(steps.volume, 0.1f, 0.9f);
        Run("wait 0.3");
        Assert.False(steps.isPlaying);
        Assert.Equal(0f, steps.volume);
    }

    /// <summary>Off the floor: the ray back toward the hero (vertical, else horizontal, else straight) finds the edge.</summary>
    [Theory]
    [InlineData("0 2", 0, -2.51f, 0.001f)]          // above the square: down onto its top edge
    [InlineData("-9.5 -4", -8.99f, -4, 0.001f)]     // beside the floor: the vertical ray misses
    [InlineData("-9.5 -5", -8.625f, -4.49f, 0.001f)] // below and beside: the ray straight at the hero
    public void ClickOffTheFloorWalksToItsEdge(string click, float x, float y, float within)
    {
        StartGame();
        Run("click " + click, "wait 3");
        var at = Hero.transform.position;
        Assert.NotEmpty(Floor.GetCollidersByPoint(at));
        // Each case is allowed to land within its tolerance of the expected edge point.
        Assert.InRange(Vector2.Distance(at, V(x, y)), 0, within);
        Assert.Equal(ActorAnimState.Idle, Hero.AnimState);
    }

    [Fact]
    public void FacingFollowsTheQuadrantOfTheStep()
    {
        Run("click NewGame", "wait 3");
        var hero = Hero;
        Vector2 at = hero.transform.position;
        // One component of each offset is 1 and the other 0.9, so the larger axis decides:
        // horizontal gives Left or Right, vertical gives Up or Down.
        foreach (var (dx, dy, face) in new[] {
            (1f, .9f, FaceDirection.Right), (.9f, 1f, FaceDirection.Up), (-.9f, 1f, FaceDirection.Up), (-1f, .9f, FaceDirection.Left),
            (-1f, -.9f, FaceDirection.Left), (-.9f, -1f, FaceDirection.Down), (.9f, -1f, FaceDirection.Down), (1f, -.9f, FaceDirection.Right) })
        {
            hero.UpdateSpriteFacing(at + V(dx, dy));
            Assert.Equal(face, hero.Facing);
        }
    }

    [Fact]
    public void StoryWalkToHoldsTheNextLineWhileTheHeroWalks()
    {
        StartGame();
        // After four seconds the hero is still walking; the first line has printed and the fox's
        // reply is held back.
        string walking = Run("click Fox", "click Use", "wait 4");
        Assert.Equal(ActorAnimState.Walk, Hero.AnimState);
        Assert.Contains("Player: Psst, fox!", walking);
        string arrived = Run("wait 4");
        Assert.Equal(new Vector3(6, -1.5f, -1.5f), Hero.transform.position);
        // The fox's line turns up only in the output after arrival at (6, -1.5).
        Assert.Contains("Fox: Zzz...", walking + arrived);
        Assert.DoesNotContain("Zzz", walking);
    }

    [Fact]
    public void CameraFollowsTheHeroWithinItsBounds()
    {
        StartGame();
        var camera = Camera.main.transform;
        // The hero starts at x -6, yet the camera sits at -3.3, which is its left bound.
        Assert.Equal(new Vector3(-3.3f, 0, -10), camera.position);
        Run("click 6 -2", "wait 2");
        Assert.InRange(Hero.transform.position.x, -3, 3);
        // While the hero is between -3 and 3, the camera's x equals the hero's x.
        Assert.Equal(new Vector3(Hero.transform.position.x, 0, -10), camera.position);
        Run("wait 4");
        // At the far right the camera stops at its right bound of 3.3.
        Assert.Equal(new Vector3(3.3f, 0, -10), camera.position);
    }

    [Fact]
    public void InventoryShowsPickedUpItemsAndHoldsThem()
    {
        StartGame();
        // Opening the inventory after clicking the fox hides the action menu by scaling it to
        // zero.
        Run("click Fox", "press Inventory");
        Assert.True(Inventory.visible);
        Assert.Equal(Vector3.zero, One<ActionMenu>().transform.localScale);
        Run("press Inventory");
        Assert.False(Inventory.visible);
        Assert.Contains("Player: Got it.", Run("click Key", "click Use", "wait 3"));
        Assert.True(Inventory.IsInInventory("Key"));
        // Using the key from the inventory makes it the held item and switches the cursor to
        // keyPointer.
        Run("press Inventory", "click Key", "click Use");
        Assert.Equal("Key", Inventory.currentItem.name);
        Assert.Equal("keyPointer", Cursor.current.name);
        // Giving the key to the fox removes it from the inventory and clears both the held item
        // and the cursor.
        Assert.Contains("Player: Here, a key for you.\nFox: Thank you kindly.", Run("click Fox", "wait 6"));
        Assert.False(Inventory.IsInInventory("Key"));
        Assert.Null(Inventory.currentItem);
        Assert.Null(Cursor.current);
    }

    [Fact]
    public void HeldItemFallsBackToNoAndWorksOnOtherItems()
    {
        StartGame();
        Run("click Key", "click Use", "wait 3", "press Inventory");
        Assert.Contains("Player: Honk!", Run("click Apple", "click Use", "wait 3"));
        Assert.Null(Inventory.currentItem);
        // Using the key on the rock fails and drops the held item, but the key stays in the
        // inventory.
        Assert.Contains("Player: That won't work.", Run("click Key", "click Use", "click Rock", "wait 3"));
        Assert.Null(Inventory.currentItem);
        Assert.Null(Cursor.current);
        // Key on apple prints its own line with no wait, and the held item is cleared again.
        Assert.Contains("Player: The key won't peel the apple.", Run("click Key", "click Use", "click Apple"));
        Assert.Null(Inventory.currentItem);
        Assert.True(Inventory.IsInInventory("Key"));
    }

    [Fact]
    public void PathGoesAcrossNeighbouringPolygons()
    {
        Run("click NewGame", "wait 3");
        var floor = Floor;
        var finder = new PathFinder();
        // The west polygon has only Area1 as a neighbour; the middle polygon links to Area0 and
        // Area2.
        Assert.Equal(new[] { "Area1" }, floor.GetNavPolygonsByPoint(V(-6, -3)).Single().Neighbours.Select(n => n.Name));
        Assert.Equal(new[] { "Area0", "Area2" }, floor.GetNavPolygonsByPoint(V(0, -3)).Single().Neighbours.Select(n => n.Name));
        // Start and end lie in one polygon, so the path is just the end point.
        Assert.Equal(new[] { V(-4, -4) }, finder.FindShortest(floor, V(-8, -2), V(-4, -4)));
        // A path across polygons holds the start, the crossing points and the end.
        Assert.Equal(new[] { V(-6, -3), V(-3, -3), V(3, -3), V(6, -2) }, finder.FindShortest(floor, V(-6, -3), V(6, -2)));
        // A target with no reachable path gives an empty result.
        Assert.Empty(finder.FindShortest(floor, V(-6, -3), V(0, 0)));
    }

    [Fact]
    public void PositionsAndActivationsRoundTripThroughTheArchive()
    {
        StartGame();
        Run("click Rock", "click Use", "click Key", "click Use", "wait 3");
        var archive = new MemoryStream();
        // Both components save into the same zip, which is written to the memory stream.
        using (var zip = new ZipFile())
        {
            ((IPersistent)Village<PersistPosition>()).Save(zip);
            ((IPersistent)Village<PersistActivation>()).Save(zip);
            zip.Save(archive);
        }
        Host.Start(saves);
        StartGame();
        var parts = new IPersistent[] { Village<PersistPosition>(), Village<PersistActivation>() };
        var (rock, key) = (Named("Rock").transform, Village<PersistActivation>());
        // Loading from an empty archive leaves the defaults: the rock at y -3.5 and the key still
        // visible.
        foreach (var part in parts) part.Load(new ZipFile());
        Assert.Equal(-3.5f, rock.position.y);
        Assert.True(key.GetComponent<Renderer>().enabled);
        // The stream must be rewound before the archive can be read back.
        archive.Position = 0;
        using (var zip = ZipFile.Read(archive))
            foreach (var part in parts) part.Load(zip);
        Assert.Equal(new Vector3(0, -4.5f, 0), rock.position);
        Assert.False(key.GetComponent<Renderer>().enabled);
        // The picked-up key comes back hidden, with its collider disabled.
        Assert.False(key.GetComponent<Collider2D>().enabled);
    }
}
