using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using L = LevelBase21;

public class SpellTests
{
    // The drawer's scene values: how far in front of the camera it draws and its point spacing.
    public static TrailDrawer drawer(Game game)
    {
        TrailDrawer drawer = game.gestureTrailDrawer;
        Stage.set(drawer, "drawDistance", 1f);
        Stage.set(drawer, "stepLength", 0.002f);
        return drawer;
    }

    // Level 21 with the wand aimed at the smasher's spell area.
    static TrailDrawer wandOut()
    {
        Stage.begin();
        Game game = Stage.level(typeof(L), 20);
        TrailDrawer trailDrawer = drawer(game);
        Stage.frames(1);
        Assert.True(LevelBase.updateWandTarget(L.itemWand, L.castForceZoom, overrideBool: true));
        return trailDrawer;
    }

    // The spell button draws the spell by itself: the trail it leaves is recognised as that spell
    // by the gestures a hand-drawn trail is checked against, and the spell lands as the one cast.
    [Theory]
    [InlineData(GestureType.Reveal)]
    [InlineData(GestureType.Fire)]
    [InlineData(GestureType.Unlock)]
    [InlineData(GestureType.Freeze)]
    [InlineData(GestureType.Force)]
    public void AutoDrawnSpellIsRecognisedAsItself(GestureType spell)
    {
        TrailDrawer trailDrawer = wandOut();
        Trail trail = Program.field<Trail>(trailDrawer, "trail");
        Game.instance.setActiveSpell((int)spell - 1);
        List<Vector2> drawn = null;
        for (int frame = 0; frame < 200 && trailDrawer.getAutoDrawGesture() != GestureType.None; frame++)
        {
            if (!trail.isEmpty()) drawn = trail.GetPointsOnPlane();
            EngineLoop.RunFrame(1f / 60);
        }
        Assert.Equal(spell, LevelBase.currentSpellGesture);
        Assert.True(trail.isEmpty());

        List<Vector2> reversed = Enumerable.Reverse(drawn).ToList();
        var matches = Program.field<List<Gesture>>(trailDrawer, "testGestures")
            .Where(gesture => gesture.checkTrail(drawn) || gesture.checkTrail(reversed)).Select(gesture => gesture.getType());
        Assert.Equal(new[] { spell }, matches);
    }

    // A finger drawing the Unlock shape casts Unlock; a straight stroke casts nothing.
    [Theory]
    [InlineData(true, GestureType.Unlock)]
    [InlineData(false, GestureType.None)]
    public void HandDrawnStrokeIsRecognised(bool unlockShape, GestureType cast)
    {
        wandOut();
        Vector2[] corners = unlockShape
            ? new[] { new Vector2(0.25f, 0.2f), new Vector2(-0.25f, 0.2f), new Vector2(-0.25f, -0.2f), new Vector2(0.25f, -0.2f) }
            : new[] { new Vector2(-0.25f, 0f), new Vector2(0.25f, 0f) };
        var centre = new Vector2(540, 960);
        TouchPhase phase = TouchPhase.Began;
        for (int corner = 1; corner < corners.Length; corner++)
            for (float t = 0; t < 1; t += 0.05f)
            {
                Vector2 position = centre + Vector2.Lerp(corners[corner - 1], corners[corner], t) * 800;
                EngineLoop.touches.Clear();
                EngineLoop.touches.Add(new Touch { position = position, phase = phase });
                EngineLoop.RunFrame(1f / 60);
                phase = TouchPhase.Moved;
            }
        EngineLoop.touches[0] = new Touch { position = EngineLoop.touches[0].position, phase = TouchPhase.Ended };
        EngineLoop.RunFrame(1f / 60);
        Assert.Equal(cast, LevelBase.currentSpellGesture);
        Assert.True(Program.field<Trail>(Game.instance.gestureTrailDrawer, "trail").isEmpty());
    }
}
