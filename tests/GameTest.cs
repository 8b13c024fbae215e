using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example host at the main menu with a fresh save folder and keeps what it prints; a
/// script exception logged during the test fails it.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string saves = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        Console.SetOut(output);
        Host.Start(saves);
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    protected string Run(params string[] lines)
    {
        int from = output.GetStringBuilder().Length;
        foreach (var line in lines) Host.Run(line);
        return output.ToString().Substring(from);
    }

    /// <summary>New Game, the intro, and the opening lines played out: the hero stands in the Village.</summary>
    protected void StartGame() => Run("click NewGame", "wait 3", "wait 6");

    protected static T One<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    protected static GameObject Named(string name) => Host.Find(name);

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(saves, true);
        Assert.Null(Engine.lastError);
    }
}
