/*
 * Drives the example host with scripted clicks, hovers and waits, then reads scene objects found
 * by name to check the effects. One test checks animation states, particles and the animation
 * camera as the intro and the fox's brawl play out. The other checks that hover recolours menu
 * texts and swaps the cursor.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The animation helpers and the hover texts.</summary>
public class AnimationTests : GameTest
{
    [Fact]
    public void AnimationEventsAndHelpersRunInTheScene()
    {
        string printed = Run("click NewGame", "wait 3");
        Assert.Contains("AnimatorStateInfo(FoxSleep)", printed);
        Assert.True(Named("SleepingDust").GetComponent<ParticleSystem>().isPlaying);

        // Answering the fox's Talk dialog with Choice2 is expected to start the brawl, which
        // switches the fox's animator state, the AnimRoot camera and the Stage animator together.
        Run("wait 6", "click Fox", "click Talk", "wait 3", "click Choice2", "wait 3");
        Assert.Equal("Brawl", Named("Fox").GetComponent<Animator>().currentState);
        Assert.True(Named("AnimRoot").GetComponent<Camera>().enabled);
        Assert.Equal("BrawlAnim", Named("Stage").GetComponent<Animator>().currentState);

        var scarecrow = Named("Scarecrow").GetComponent<Character>();
        // Forcing Idle from the test and then letting one short frame pass must find the scarecrow
        // back in Special.
        scarecrow.AnimState = ActorAnimState.Idle;
        Run("wait 0.1");
        Assert.Equal(ActorAnimState.Special, scarecrow.AnimState);
    }

    [Fact]
    public void HoverTextsTurnRedAndBack()
    {
        var newGame = Named("NewGame").GetComponent<Text>();
        var before = newGame.color;
        Run("hover NewGame");
        Assert.Equal(Color.red, newGame.color);
        Assert.Equal("hand", Cursor.current.name);
        // Hovering a second text gives the first one back its earlier colour, so at most one of
        // these texts is red at a time.
        Run("hover Exit");
        Assert.Equal(before, newGame.color);
        Assert.Equal(Color.red, Named("Exit").GetComponent<Text>().color);
        // Leaving Exit for other texts, here Site and then Load, must also restore Exit's colour.
        Run("hover Site", "hover Load");
        Assert.Equal(before, Named("Exit").GetComponent<Text>().color);
    }
}
