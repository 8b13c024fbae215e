/*
 * Runs the host through whole interactions and checks the printed dialog lines, the action menu,
 * the choice panel, cursors, sounds and the story state the InkController keeps. Most tests call
 * StartGame first, then click objects and menu entries. They put a wait of a few seconds between
 * interactions so that the running dialog can end before the next click. Some tests replace the
 * story with a short inline script through Story and start a knot directly with StartDialog.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Interacting, dialog, and the story functions.</summary>
public class DialogTests : GameTest
{
    static InkController Ink => One<InkController>();
    static PlayerController Hero => One<PlayerController>();
    static InventoryController Inventory => One<InventoryController>();
    static Text Said(string display) => Named(display).GetComponent<Text>();
    /// <summary>
    /// The key lying in the scene is the one Item that is not an InventoryItem; Single throws if
    /// there is not exactly one such Item.
    /// </summary>
    static Renderer VillageKey => Object.FindObjectsOfType<Item>().Single(i => !(i is InventoryItem)).GetComponent<Renderer>();
    static AudioClip Clip(string name) => Resources.Load<AudioClip>("Audio/" + name);

    /// <summary>Gives the InkController another script, as a scene could, and lets it bind it.</summary>
    static void Story(string knots)
    {
        // A '|' stands for a line break, so "=== T ===|= say" becomes a knot line followed by a
        // stitch line.
        Ink.script = new TextAsset(knots.Replace('|', '\n'));
        // Awake is called again through the engine so the controller binds the replaced script.
        Engine.Call(Ink, "Awake");
    }

    [Fact]
    public void ClicksAndHoversActOnObjects()
    {
        StartGame();
        Run("hover Fox");
        Assert.Equal("talk", Cursor.current.name);
        var look = Said("Look");
        var colour = look.color;
        Run("hover Look");
        Assert.Equal((Color.red, "hand"), (look.color, Cursor.current.name));
        Run("hover Gate");
        Assert.Equal(colour, look.color);

        Run("click Fox");
        var menu = One<ActionMenu>();
        // After a click on the Fox, the menu shows at full scale, targets the Fox and is parented
        // to it.
        Assert.Equal((Vector3.one, "Fox", Named("Fox")), (menu.transform.localScale, menu.target.name, menu.GetComponent<ParentToGameObject>().parent));
        Assert.Contains("Player: A fox, fast asleep.", Run("click Look"));
        // Picking an entry hides the menu by scaling it to zero rather than disabling it.
        Assert.Equal(Vector3.zero, menu.transform.localScale);
        Assert.Contains("Player: Hello? Nobody answers.", Run("wait 3", "click Scarecrow", "click Talk"));
        Assert.Contains("Player: That won't work.", Run("wait 3", "click Scarecrow", "click Use"));
        Run("wait 3", "click Rock", "click Use", "click Rock", "click Use");
        // Each Use moves the rock down one unit: one use leaves it at -4.5 (see SaveTests), two
        // leave it at -5.5, checked to three decimal places.
        Assert.Equal(-5.5f, Named("Rock").transform.position.y, 3);

        Run("click Gate", "wait 0.1");
        Assert.Equal(Vector3.zero, menu.transform.localScale);
        Assert.NotNull(Named("Owl"));
    }

    [Fact]
    public void DialogShowsLinesAndChoicesThenGivesBackTheWorld()
    {
        StartGame();
        Run("press Inventory");
        Assert.Contains("Fox: What do you want?", Run("click Fox", "click Talk"));
        // Starting dialog hides the open inventory, and while the dialog runs the world refuses
        // clicks.
        Assert.False(Inventory.visible);
        Assert.Contains("refused: Rock: its raycaster is off", Run("click Rock"));
        var line = Said("PartnerDialog");
        // The partner's line stays fully opaque at 1.9 s and is part-way faded by 2.2 s.
        Run("wait 1.9");
        Assert.Equal(1, line.color.a);
        Run("wait 0.3");
        Assert.InRange(line.color.a, 0.1f, 0.9f);

        Run("wait 0.4");
        Assert.Equal(Vector3.zero, Named("Choice0").transform.localScale);
        // The three answers fill the bottom three slots, leaving Choice0 unused, and the panel top
        // drops 32 per unused slot: one gives -32 here, two give -64 in the two-choice test.
        Assert.Equal(-32, Named("Panel").GetComponent<RectTransform>().offsetMax.y);
        Assert.Contains("Player: Who are you?", Run("click Choice1"));
        // A click on world point (0, 0) while the player's line shows must move on to the fox's
        // reply.
        Assert.Contains("Fox: I am the fox of this village.", Run("wait 0.5", "click 0 0", "wait 0.1"));

        Run("wait 3");
        Assert.True(Inventory.visible);
        Assert.Contains("Player: A heavy rock.", Run("click Rock", "click Look"));
        // The knot the choice led to is counted as visited exactly once.
        Assert.Equal(1, Ink.VisitCountAt("Fox.who"));
    }

    [Fact]
    public void VillageKnotsCallTheirFunctions()
    {
        StartGame();
        Run("click Scarecrow", "click Talk");
        Assert.Equal(FaceDirection.Left, Hero.Facing);
        Run("wait 3", "click Scarecrow", "click Look");
        // Talk and Look on the scarecrow turn the hero to different sides, Left and then Up.
        Assert.Equal(FaceDirection.Up, Hero.Facing);

        Run("wait 3");
        // The owl clip is already playing on the effect source; the key's thud must be added
        // beside it rather than replace it.
        Ink.effectSource.PlayOneShot(Clip("owl"));
        // The Glint renderer, a child of the key, is there to check at the end that showing the
        // key again also enables its children.
        var glint = new GameObject("Glint").AddComponent<SpriteRenderer>();
        glint.transform.SetParent(VillageKey.transform, false);
        Run("click Key", "click Use");
        Assert.Equal(new[] { "owl", "thud" }, Ink.effectSource.Playing());
        Assert.True(Inventory.IsInInventory("Key"));
        Assert.False(VillageKey.enabled);
        Assert.Contains("Player: A sleeping fox. Maybe it wants my key.", Run("wait 3", "click Fox", "click Look"));

        // Using the Apple from the inventory turns the hero into a goose, and the later Key use on
        // the Fox takes the key out of the inventory.
        Assert.Contains("Player: Honk!", Run("wait 6", "press Inventory", "click Apple", "click Use"));
        Assert.True(Hero.IsGoose);
        Run("wait 3", "click Key", "click Use", "click Fox", "wait 6");
        Assert.False(Inventory.IsInInventory("Key"));
        Run("click Rock", "click Talk");
        Assert.True(VillageKey.enabled && glint.enabled);
        Assert.False(Inventory.IsInInventory("Key"));
        // The story variable playerGoose reads 1 while the hero is a goose; eating the apple again
        // ends it.
        Assert.Equal(1, Ink.GetVariableState("playerGoose"));
        Assert.Contains("Player: Another bite", Run("wait 3", "click Apple", "click Use"));
        Assert.False(Hero.IsGoose);

        // Fox.bye sends the fox to Special after its last line.
        Run("wait 3", "click Fox", "click Talk", "wait 2.6", "click Choice3", "wait 6");
        Assert.Equal(ActorAnimState.Special, Named("Fox").GetComponent<Character>().AnimState);
    }

    [Fact]
    public void ForestKnotsPlayDialogAndWait()
    {
        StartGame();
        Run("click Gate", "wait 3");
        Ink.dialogSource.clip = Clip("thud");
        Ink.dialogSource.Play();
        Run("click Owl", "click Talk");
        // The Owl's line replaces the clip that was playing on the dialog source, so only owl is
        // heard.
        Assert.Equal(new[] { "owl" }, Ink.dialogSource.Playing());

        // The first line takes 2.5 s, but Wait(4) holds the next one until 4 s have passed.
        string printed = Run("wait 4", "click Owl", "click Look", "wait 3.8");
        Assert.Contains("Player: An owl. Let me wait and see.", printed);
        Assert.DoesNotContain("It blinks.", printed);
        Assert.Contains("Player: It blinks.", Run("wait 0.3"));
    }

    [Fact]
    public void LinesGoToTheirSpeakers()
    {
        StartGame();
        // A line written "Fox # Hi." is said by Fox and "# Me." by the player; the plain line
        // without '#' goes to the target's parent.
        Story("=== T ===|= say|Fox # Hi.|# Me.|Plain, and long enough to stay for twice the time of a short line.");
        // The parent is set to the Scarecrow so the plain line shows under that name.
        Ink.target.parent = Named("Scarecrow").GetComponent<Interactable>();
        Assert.True(Ink.StartDialog("T.say"));
        // By 5.1 s all three lines have printed; the long plain line is still opaque 3.5 s later
        // and cleared 1.5 s after that.
        Assert.Contains("Fox: Hi.\nPlayer: Me.\nScarecrow: Plain", Run("wait 5.1"));
        Run("wait 3.5");
        Assert.Equal(1, Said("PartnerDialog").color.a);
        Run("wait 1.5");
        Assert.Equal("", Said("PartnerDialog").text);
    }

    [Fact]
    public void TwoChoicesSitAtTheBottomAndMapToTheirOwn()
    {
        StartGame();
        Story("=== T ===|= ask|* First -> T.a|* Second -> T.b|= a|# A.|= b|# B.");
        Ink.StartDialog("T.ask");
        Run("wait 0.1");
        Assert.Equal(new[] { Vector3.zero, Vector3.zero }, new[] { "Choice0", "Choice1" }.Select(c => Named(c).transform.localScale));
        Assert.Equal(-64, Named("Panel").GetComponent<RectTransform>().offsetMax.y);
        // With two answers the bottom slot Choice3 holds the second one, so clicking it says
        // "Second" and goes on to T.b.
        Assert.Contains("Player: Second\n", Run("click Choice3"));
        Assert.Contains("Player: B.", Run("wait 3"));
    }

    [Fact]
    public void MissingPathFailsAndLeavesTheWorldClickable()
    {
        StartGame();
        // An unknown path returns false and leaves no dialog running, so the Fox can still be
        // clicked and its action menu shows.
        Assert.False(Ink.StartDialog("Nobody.here"));
        Assert.Contains("action menu: Fox", Run("click Fox", "show"));
    }
}
