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
}
