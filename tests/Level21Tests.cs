using System.IO;
using UnityEngine;
using Xunit;
using L = LevelBase21;

public class Level21Tests
{
    // A tap on an element, as Game leaves it for the level on the pointer's release.
    static void tap(Element element)
    {
        Assert.True(element.usable && element.visible, element.name + " is not tappable");
        Stage.tap(() => Level21.processEvent(InteractionEvent.Up), element);
    }

    // An inventory item dropped on a place.
    static void use(Element item, Element place)
    {
        LevelBase.selectedItem = item;
        place.hit = true;
        Level21.processEvent(InteractionEvent.Up);
        place.hit = false;
        LevelBase.selectedItem = null;
    }

    // The level with its coin places apart, as they sit in the scene.
    static Game start()
    {
        Stage.begin();
        Game game = Stage.level(typeof(LevelBase21), 20);
        for (int i = 1; i <= 24; i++)
            game.cage.transform.Find("empCoinSmalls_" + i.ToString("00")).localPosition = new Vector3(i * 0.01f, 0, 0);
        Stage.frames(2);
        // The scene camera is the main one.
        foreach (Camera camera in Object.FindObjectsOfType<Camera>()) camera.enabled = camera == game.sceneCamera;
        return game;
    }

    // A coin picked, then the one it swaps with, each once it has settled.
    static void swap(int first, int second)
    {
        tap(L.coinSmallsClicks_List[first]);
        Stage.run(0.5f);
        tap(L.coinSmallsClicks_List[second]);
        Stage.run(1.5f);
    }

    // Only a full pull sends the ball high enough to press its button and free the coin.
    [Fact]
    public void AHalfPullDoesNotPressTheButton()
    {
        start();
        L.leverSpring1.current = 0.5f;
        Stage.run(3);
        Assert.False(LevelBase.isAtEnd(L.buttonBall1));
        Assert.False(L.coinPickupMain.usable);
    }

    // A ball in flight when the level was left is at rest on the next visit.
    [Fact]
    public void ASecondVisitStartsWithTheBallsAtRest()
    {
        start();
        L.leverSpring1.current = 1;
        Stage.run(0.3f);
        start();
        Stage.run(0.5f);
        Assert.Equal(0, L.ball1.current);
    }

    // In AR each visit starts the balls with the same stop limit.
    [Fact]
    public void EveryArVisitKeepsTheBallStopLimit()
    {
        float visit()
        {
            ArModeTests.level(GameMode.AR);
            Stage.frames(1);
            return (float)typeof(Level21).GetField("ballStopSpeedLimit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        }
        Assert.Equal(visit(), visit());
    }

    [Fact]
    public void PlayedThroughToTheKey()
    {
        Game game = start();
        SpellTests.drawer(game);
        Assert.True(LevelBase.hasItem(L.itemWand));

        // Pinball 1: the lever pulled back and let go launches the ball to its button.
        L.leverSpring1.current = 1;
        Stage.run(3);
        Assert.True(LevelBase.isAtEnd(L.buttonBall1));
        tap(L.coinPickupMain);
        Assert.True(LevelBase.hasItem(L.itemDragonCoin));

        // The coin placed on the lever box shows the squares; each lever pushes its square out.
        use(L.itemDragonCoin, L.mainCoinPlacedZoom);
        Assert.False(LevelBase.hasItem(L.itemDragonCoin));
        Stage.run(1.2f);
        Assert.True(L.squarePickup_1.visible);
        for (int i = 0; i < 3; i++)
        {
            L.leverCoin_List[i].current = 0.8f;
            Level21.processEvent(InteractionEvent.Update);
        }
        Stage.run(1.2f);
        for (int i = 0; i < 3; i++) tap(L.squarePickup_List[i]);
        Assert.All(L.itemSquare_List, square => Assert.True(LevelBase.hasItem(square)));
        Assert.Equal(2, Game.currentPuzzle);

        // Button box: a square turns it; two coin swaps meet the four sums and free the first eye.
        use(L.itemSquare_1, L.placeSquareButtons);
        Stage.run(2.2f);
        Assert.Equal(3, Game.currentPuzzle);
        swap(10, 7);
        Assert.Equal(0, L.empRotator.current);
        swap(19, 4);
        Stage.run(2);
        tap(L.eye1Part);
        Assert.True(LevelBase.hasItem(L.itemEye1));
        Assert.Equal(4, Game.currentPuzzle);

        // Four box: each field button pressed while the main buttons show its pattern frees the cross.
        use(L.itemSquare_2, L.placeSquareFour);
        Stage.run(2.2f);
        int[][] patterns = { new[] { 1 }, new[] { 2 }, new[] { 1, 2 }, new[] { 2, 3 } };
        for (int i = 0; i < 4; i++)
        {
            tap(L.fieldButtons_List[i]);
            Stage.run(1.1f);
            foreach (int main in patterns[i]) tap(L.mainButtons_List[main]);
            Stage.run(1.1f);
        }
        Stage.run(2.2f);
        tap(L.crossPickup);
        Assert.Equal(6, Game.currentPuzzle);

        // Eye box turned by the last square; the cross smashed by a Force spell cast with the wand
        // becomes the spring.
        use(L.itemSquare_3, L.placeSquareEye);
        Stage.run(2.2f);
        use(L.itemCross, L.placeCrossClick);
        Stage.run(2.2f);
        use(L.itemWand, L.castForceZoom);
        Assert.Same(L.castForceZoom, LevelBase.wandElement);
        game.setActiveSpell((int)GestureType.Force - 1);
        Stage.run(5);
        Assert.True(L.springMade.visible);
        tap(L.springMade);
        Assert.Equal(8, Game.currentPuzzle);

        // Pinball 2 with the spring frees the second eye; both eyes open the eye and show the key.
        use(L.itemSpring, L.spring2Place);
        L.leverSpring2.current = 1;
        Stage.run(3);
        tap(L.eye2Part);
        use(L.itemEye1, L.placeEye1);
        use(L.itemEye2, L.placeEye2);
        Stage.run(2.2f);
        tap(L.Key);
        Assert.Equal(10, Game.currentPuzzle);

        // The key put in the hole and turned opens the door: the level is finished and saved.
        use(L.itemKey, L.keyHole);
        Stage.run(1.1f);
        Vector2 centre = Camera.main.WorldToScreenPoint(L.keySolved.gameObject.transform.position) / CustomSizeRenderTarget.screenPercentage;
        LevelBase.pointerPosition = centre + new Vector2(0, -200);
        LevelBase.changeInPixels = new Vector2(-20, 0);
        for (int i = 0; i < 40; i++)
        {
            L.keySolved.focused = L.keySolved.usable;
            Level21.processEvent(InteractionEvent.Update);
        }
        Stage.run(2.2f);
        Assert.True(LevelBase.levelCompleted);
        Assert.True(LevelBase.isAtEnd(L.doorCage));
        Assert.Equal(1, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, PlayerSave.SAVE_FILE_NAME))[16 + 20]);
        Assert.Equal(21, Game.currentSelectedLevel);
    }
}
