/*
 * These tests drive the game's start-up through scripted input commands: the main-menu buttons,
 * Cancel handling in the load dialog, loading a typed save, the two-clip intro that hands over to
 * the Bootstrap scene, and the opening in the village. Each test issues commands through Run and
 * then checks the printed output or the state of scene objects.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The main menu, the intro, and the game start.</summary>
public class StartTests : GameTest
{
    [Fact]
    public void MainMenuButtons()
    {
        Assert.Contains("Opening http://studio.example", Run("click Site"));
        Run("click Load");
        Assert.True(One<MainMenuController>().visible);
        Run("press Cancel");
        Assert.False(One<MainMenuController>().visible);
        Run("click Exit");
        Assert.True(Host.quitting);
    }

    [Fact]
    public void CancelDoesNotCloseOnTheFrameThatOpened()
    {
        // Cancel is queued before Load is clicked, so the frame that opens the dialog also carries
        // Cancel; the dialog must still be open afterwards.
        Input.buttons.Add("Cancel");
        Run("click Load");
        Assert.True(One<MainMenuController>().visible);
    }

    [Fact]
    public void LoadCarriesTheTypedSaveIntoBootstrap()
    {
        StartGame();
        Run("click Rock", "click Use", "press Menu", "type Filename first", "click Save");
        // The host starts again with the same saves, so the rock's y of -4.5 checked below can
        // only come from loading "first".
        Host.Start(saves);
        Run("click Load", "click FileName", "click OptionsPanel/Load", "wait 0.1");
        Assert.Equal("first", LoadInfo.instance.saveToLoad);
        Assert.Equal(-4.5f, Named("Rock").transform.position.y, 3);
    }

    [Fact]
    public void IntroPlaysItsClipsThenOpensBootstrap()
    {
        Run("click NewGame");
        var intro = One<IntroHelper>().GetComponent<AudioSource>();
        Assert.Equal("intro1", intro.clip.name);
        // Each one-second wait moves the intro on by one step: first to the second clip, then into
        // Bootstrap.
        Run("wait 1");
        Assert.Equal("intro2", intro.clip.name);
        Assert.True(intro.isPlaying);
        Run("wait 1");
        Assert.NotNull(Bootstrap.instance);
        Assert.Equal("Bootstrap", Named("GameController").scene.name);
    }

    [Fact]
    public void GameStartsInTheVillageWithTheOpening()
    {
        // Output from both Runs is concatenated, so the opening dialogue can be checked even
        // though it spans them.
        string printed = Run("click NewGame", "wait 3");
        Assert.NotNull(Named("Fox"));
        var hero = One<PlayerController>();
        Assert.Equal(new Vector3(-6, -3, -3), hero.transform.position);
        Assert.Equal(0.9f, hero.transform.localScale.x, 3);
        Assert.Equal(Vector3.zero, One<ActionMenu>().transform.localScale);
        printed += Run("wait 6");
        Assert.Contains("Player: What a lovely morning in the village.\nPlayer: I should have a look around.", printed);
    }
}
