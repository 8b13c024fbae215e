/*
 * Checks that the game keeps state across scene changes, writes and reads save archives, and lists
 * and deletes saves from the options panel. A test first sets up state through clicks, then saves
 * through the options menu. It reads the .save file as a zip or loads it back, and compares rock
 * positions, key visibility, inventory and the story's visit counts. The last test calls
 * DeleteSave directly with a path that points outside the save folder.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using UnityEngine;
using Xunit;

/// <summary>Scene change, save, load, options and the save list.</summary>
public class SaveTests : GameTest
{
    static float RockY => Named("Rock").transform.position.y;

    /// <summary>
    /// Writes the save as "&lt;name&gt;.save" in the test's own save folder, where later lines open
    /// it.
    /// </summary>
    void Save(string name) => Run("press Menu", "type Filename " + name, "click OptionsPanel/Save");

    [Fact]
    public void PortalsChangeTheSceneAndKeepState()
    {
        StartGame();
        Run("click Rock", "click Use");
        string printed = Run("click Gate", "wait 0.1");
        // Only built scenes count here: Bootstrap stays loaded while Village gives way to Forest.
        Assert.Equal(new[] { "Bootstrap", "Forest" }, Engine.scenes.Where(s => s.buildIndex >= 0).Select(s => s.name));
        Assert.Null(Named("Fox"));
        var hero = One<PlayerController>();
        Assert.Equal(new Vector3(-7, -3, -3), hero.transform.position);
        Assert.Equal(FaceDirection.Right, hero.Facing);
        Assert.Contains("Owl: Who goes there?", printed);

        // Returning through the Path brings the Village back with the rock where the one Use left
        // it, at -4.5.
        Run("wait 3", "click Path", "wait 0.1");
        Assert.Equal(-4.5f, RockY, 3);
        Assert.Equal(FaceDirection.Left, hero.Facing);
        Assert.Equal(1, One<InkController>().VisitCountAt("Gate.use"));

        // Clicked mid-walk, the Gate ends the walk and its footsteps.
        Run("wait 3", "click -6 -3", "wait 1", "click Gate", "wait 3");
        Assert.Equal((ActorAnimState.Idle, false), (hero.AnimState, hero.footsteps.isPlaying));
    }

    [Fact]
    public void SaveWritesTheArchive()
    {
        StartGame();
        Run("click Rock", "click Use");
        Save("one");
        // The archive holds the current scene name under "bootstrap", and per-scene positions and
        // activations keyed by object id, plus the story state.
        using var zip = ZipFile.Read(Path.Combine(saves, "one.save"));
        Assert.Equal("Village", zip.Load<string>("bootstrap"));
        var rock = zip.Load<PersistPosition.SerializableVector3>("Village/positions/village-rock");
        Assert.Equal((0f, -4.5f, 0f), (rock.x, rock.y, rock.z));
        Assert.True(zip.Load<Reference<bool>>("Village/activations/village-key").value);
        Assert.True(zip.ContainsEntry("storyStates"));
    }

    [Fact]
    public void LoadBringsBackSceneStateAndStory()
    {
        StartGame();
        Run("click Key", "click Use", "wait 3", "click Rock", "click Use");
        Save("one");
        Run("press Cancel", "click Rock", "click Use", "click Fox", "click Look", "wait 6", "click Gate", "wait 3");
        // Loading a name with no save behind it leaves the game where it is, still in the Forest.
        Run("press Menu", "type Filename nosuch", "click OptionsPanel/Load", "wait 0.1");
        Assert.Equal("Forest", Named("Owl").scene.name);

        // Loading "one" restores the Village as saved: the rock moved, the key hidden and held.
        // Fox.look reads 0 because the look happened after the save.
        Run("type Filename one", "click OptionsPanel/Load", "wait 0.1");
        Assert.Null(Named("Owl"));
        Assert.Equal(-4.5f, RockY, 3);
        Assert.Equal(0f, Named("Rock").transform.position.z, 3);
        Assert.False(UnityEngine.Object.FindObjectsOfType<Item>().Single(i => !(i is InventoryItem)).GetComponent<Renderer>().enabled);
        Assert.True(One<InventoryController>().IsInInventory("Key"));
        Assert.Equal(0, One<InkController>().VisitCountAt("Fox.look"));
        Assert.Equal(1, One<InkController>().VisitCountAt("Key.use"));
    }

    [Fact]
    public void OptionsListTheSaves()
    {
        StartGame();
        Save("one");
        Save("two");
        var options = One<OptionsController>();
        Run("press Menu");
        Assert.True(options.visible);
        Run("press Cancel", "press Menu");
        // The rows under Content may come in any order, so they are sorted before the comparison.
        var rows = Named("Content").transform.Cast<Transform>().Select(r => r.Find("FileName").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(new[] { "one", "two" }, rows.OrderBy(n => n));

        // Clicking a row's FileName text overwrites what was typed with that save's name.
        Run("type Filename x", "click FileName");
        Assert.Equal("one", Named("Filename").GetComponent<UnityEngine.UI.InputField>().text);
        // The X button deletes one.save from disk and the list is rebuilt with only two.
        Run("click X");
        Assert.False(File.Exists(Path.Combine(saves, "one.save")));
        Assert.Equal(new[] { "two" }, Named("Content").transform.Cast<Transform>().Select(r => r.Find("FileName").GetComponent<UnityEngine.UI.Text>().text));
    }

    [Fact]
    public void CancelClosesOptionsButNotOnTheOpeningPress()
    {
        StartGame();
        // Cancel is already down in the same frame as the Menu press that opens the options. The
        // panel must still stay open; only a later Cancel press, after the frame has ended, closes
        // it.
        Input.buttons.Add("Cancel");
        Run("press Menu");
        Assert.True(One<OptionsController>().visible);
        Run("wait 0.1", "press Cancel");
        Assert.False(One<OptionsController>().visible);
    }

    [Fact]
    public void DeleteSaveStaysInTheSaveFolder()
    {
        string outside = Path.Combine(Path.GetDirectoryName(saves), Path.GetFileName(saves) + "-outside.save");
        File.WriteAllText(outside, "");
        // A name that climbs out with "../" must not delete the file beside the save folder.
        GameController.DeleteSave("../" + Path.GetFileName(saves) + "-outside");
        Assert.True(File.Exists(outside));
        File.Delete(outside);
    }
}
