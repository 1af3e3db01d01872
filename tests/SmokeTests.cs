using UnityEngine;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Level21Starts()
    {
        Stage.begin();
        Game game = Stage.level(typeof(LevelBase21), 20);
        Stage.frames(10);
        foreach (string line in EngineLoop.log) System.Console.WriteLine(line);
        Assert.DoesNotContain(EngineLoop.log, l => l.StartsWith("Exception"));
    }
}
