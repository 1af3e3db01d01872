// Job 12: the levels whose code is not in this part are bare LevelTemplate levels; each index of Game's
// delegate tables still starts its level and runs its frames.
using UnityEngine;
using Xunit;

public class LevelTemplateTests
{
    [Theory]
    [InlineData(0)]    // Level1
    [InlineData(499)]  // Level500, the menu's suitcase
    [InlineData(500)]  // Level501, the end flight
    [InlineData(999)]  // Level1000, the tutorial
    [InlineData(1000)] // Level1001, the secret level
    public void TemplateLevelStartsAndGetsItsEvents(int levelIndex)
    {
        Stage.begin();
        LevelBase.levelCompleted = true;
        LevelBase.currentEventType = InteractionEvent.Animation;
        Stage.level(typeof(LevelBase19), levelIndex);
        Stage.frames(5);
        Assert.False(LevelBase.levelCompleted); // its init ran initBase
        Assert.Equal(InteractionEvent.Update, LevelBase.currentEventType); // its processEvent got the frame's events
        Assert.DoesNotContain(EngineLoop.log, line => line.StartsWith("Exception"));
    }
}
