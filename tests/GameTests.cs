using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test plays the scene that the example builds, through the scripts as the game joins them.</summary>
public class GameTests
{
    readonly StringWriter log = new StringWriter();

    public GameTests() => Console.SetOut(log);

    /// <summary>A level as the main menu starts it, with the tutorial already seen, after its first frame.</summary>
    static Game Start(int level = 0)
    {
        Game game = new Game(level);
        PlayerPrefs.SetInt("Tutorial", 1);
        Do(game, "1");
        return game;
    }

    static void Do(Game game, params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.True(game.Do(line), line);
        }
    }

    [Fact]
    public void LevelStartShowsTheStoredLevelAndSendsLevelStart()
    {
        Game game = Start(3);
        Assert.Equal(new[] { 3 }, Enumerable.Range(0, 30).Where(i => game.levelManager.levels[i].activeSelf));
        Assert.Contains("Analytics: level_start level_index=3", log.ToString());
    }

    [Fact]
    public void PauseFreezesTheGameAndResumeBringsTheEngineSoundBack()
    {
        Game game = Start();
        Do(game, "PauseGameButton");
        Assert.True(game.general.pausePanel.activeSelf);
        Assert.False(game.general.mainControls.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.False(game.car.engineSound.isPlaying);
        Assert.EndsWith("BottomLeft shown", Lines("medium rectangle").Last());
        Do(game, "ResumeGameButton");
        Assert.False(game.general.pausePanel.activeSelf);
        Assert.True(game.general.mainControls.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.True(game.car.engineSound.isPlaying);
        Assert.EndsWith("BottomLeft hidden", Lines("medium rectangle").Last());
    }

    [Fact]
    public void DestroyLargeBannerRemovesIt()
    {
        Game game = Start();
        Do(game, "DestroyLargeBanner", "PauseGameButton");
        Assert.EndsWith("BottomLeft destroyed", Lines("medium rectangle").Last());
    }

    string[] Lines(string containing) => log.ToString().Split('\n').Where(l => l.Contains(containing)).Select(l => l.TrimEnd()).ToArray();
}
