// Job 9: each puzzle of src/Puzzles built on elements registered in a blank cage, enabled, and fed the
// events a level's processEvent passes on (Up for a tap, Update each frame, Animation when a play ends).
using System;
using System.Collections.Generic;
using Puzzles;
using UnityEngine;
using Xunit;

public class PuzzleTests
{
    static GameObject cage;

    // A level's frame as its puzzles run in: Game started on a template level, whose cage takes the elements.
    static void begin()
    {
        // Level 19's template runs one frame before LevelBase.cageGameObject is read and used as
        // the parent of every element.
        Stage.begin();
        Stage.level(typeof(LevelBase19), 0);
        Stage.frames(1);
        cage = LevelBase.cageGameObject;
    }

    static Element el(string name, float x, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(cage.transform, false);
        go.transform.position = new Vector3(x, y, 3); // in front of the level's camera
        // The id is taken from elementCount before registerElement runs, so it equals the number
        // of elements registered before this one.
        go.AddComponent<LevelObjectId>().id = LevelBase.elementCount;
        return LevelBase.registerElement(name);
    }

    /// <summary>
    /// Sends count Update events in a row; 120 by default, with 60 and 300 passed below where moves
    /// need fewer or more frames.
    /// </summary>
    static void updates(Action process, int count = 120)
    {
        for (int i = 0; i < count; i++)
        {
            LevelBase.currentEventType = InteractionEvent.Update;
            process();
        }
    }

    // As Game's frame loop ends a play: the element reaches its target hotspot and the level gets Animation.
    static void endAnimations(Action process)
    {
        // Five passes let a play that starts while an Animation event is handled, such as cards
        // turning back, be ended in a later pass; a longer chain would be left animating.
        for (int pass = 0; pass < 5; pass++)
            for (int i = 0; i < LevelBase.elementCount; i++)
            {
                Element element = LevelBase.elements[i];
                if (!element.animating) continue;
                element.current = element.hotspots[element.animTargetHotspot];
                element.animating = false;
                LevelBase.animationEnded = element;
                LevelBase.currentEventType = InteractionEvent.Animation;
                process();
            }
    }

    // A finger dragged round the rotator by the given angle on screen, in one Update.
    static void turn(Action process, Element rotator, float degrees)
    {
        // Center is the rotator's screen point divided by screenPercentage; from is 200 pixels
        // right of it and to is from rotated by degrees, so 90 degrees gives to (0, 200), a
        // pointer at center plus (0, 200) and a change of (-200, 200).
        Vector2 center = (Vector2)(Camera.main.WorldToScreenPoint(rotator.gameObject.transform.position) / CustomSizeRenderTarget.screenPercentage);
        Vector2 from = new Vector2(200, 0);
        Vector2 to = (Vector2)(Quaternion.Euler(0, 0, degrees) * (Vector3)from);
        LevelBase.pointerPosition = center + to;
        LevelBase.changeInPixels = to - from;
        // Focus is set only for this one Update, so later updates see the rotator released.
        rotator.focused = true;
        LevelBase.currentEventType = InteractionEvent.Update;
        process();
        rotator.focused = false;
    }

    static Vector3 at(Element element) => element.gameObject.transform.position;

    [Fact]
    public void SwapPuzzleSolvedBySwappingTheMisplacedPieces()
    {
        begin();
        var places = new List<Element> { el("place0", 0), el("place1", 1), el("place2", 2) };
        var pieces = new List<Element> { el("pieceA", 5), el("pieceB", 6), el("pieceC", 7) };
        // The third list puts pieceA on place1 and pieceB on place0, and the only solution {0, 1,
        // 2} wants each piece on its own index, so one swap of A and B solves it.
        var puzzle = new SwapPuzzle(pieces, places, new List<int> { 1, 0, 2 }, new List<List<int>> { new List<int> { 0, 1, 2 } }, 0.1f, 0.2f, 5f);
        Action process = () => puzzle.process();

        Stage.tap(process, pieces[0]);
        updates(process);
        Assert.Equal(at(places[1]), at(pieces[0])); // not enabled: the tap was ignored

        // Once enabled, the first tap raises pieceA and the second tap swaps it with pieceB.
        puzzle.enable();
        Stage.tap(process, pieces[0]);
        updates(process);
        Assert.False(puzzle.isSolved());
        Assert.NotEqual(at(places[1]), at(pieces[0])); // raised

        Stage.tap(process, pieces[1]);
        updates(process);
        Assert.True(puzzle.isSolved());
        Assert.Equal(at(places[0]), at(pieces[0]));
        Assert.Equal(at(places[1]), at(pieces[1]));
    }

    [Fact]
    public void MathSwapPuzzleSolvedWhenEveryConstraintSums()
    {
        begin();
        var places = new List<Element> { el("place0", 0), el("place1", 1), el("place2", 2) };
        var pieces = new List<Element> { el("one", 0), el("two", 1), el("three", 2) };
        // Pieces worth 1, 2 and 3 start on places 0, 1 and 2, so place0 plus place1 gives 3, not
        // 5; swapping one and three gives 3 + 2 = 5 and leaves 1 on place2, meeting both
        // constraints.
        var constraints = new List<MathSwapPuzzleConstraint>
        {
            new MathSwapPuzzleConstraint(new List<Element> { places[0], places[1] }, 5),
            new MathSwapPuzzleConstraint(new List<Element> { places[2] }, 1),
        };
        var puzzle = new MathSwapPuzzle(pieces, new List<int> { 1, 2, 3 }, places, new List<int> { 0, 1, 2 }, constraints, 0.1f, 0.2f, 5f);
        Action process = () => puzzle.process();
        puzzle.enable();

        updates(process);
        Assert.False(puzzle.isSolved());

        Stage.tap(process, pieces[0]);
        updates(process);
        Stage.tap(process, pieces[2]);
        updates(process);
        Assert.True(puzzle.isSolved());
        Assert.Equal(at(places[2]), at(pieces[0]));
    }

    [Fact]
    public void SwapWithEmptiesPuzzleMovesAPieceOntoAnEmpty()
    {
        begin();
        var places = new List<Element> { el("place0", 0), el("place1", 1) };
        var pieces = new List<Element> { el("four", 0), el("empty", 1) };
        var constraints = new List<MathSwapPuzzleConstraint> { new MathSwapPuzzleConstraint(new List<Element> { places[1] }, 4) };
        // The bool list marks the second piece as the empty; four must reach place1 to meet that
        // place's constraint of 4.
        var puzzle = new SwapWithEmptiesAndMathPuzzle(pieces, places, new List<bool> { false, true }, constraints, new List<int> { 4, 0 }, new List<int> { 0, 1 }, 0.1f, 0.2f, 5f, Vector3.up);
        Action process = () => puzzle.process();
        puzzle.enable();

        Stage.tap(process, pieces[1]); // an empty cannot be picked first
        updates(process);
        Stage.tap(process, pieces[0]); // so this picks the four instead of swapping
        updates(process);
        Assert.False(puzzle.isSolved());

        Stage.tap(process, pieces[1]);
        updates(process);
        Assert.True(puzzle.isSolved());
        Assert.Equal(at(places[1]), at(pieces[0]));
    }

    [Fact]
    public void MemoryPuzzleTurnsBackAMismatchAndIsSolvedByAllPairs()
    {
        begin();
        var cards = new[] { el("card0", 0), el("card1", 1), el("card2", 2), el("card3", 3) };
        // Cards 0 and 2 share value 0 and cards 1 and 3 share value 1, so flip(0, 1) is a mismatch
        // that sends both back to 0, while flip(0, 2) matches and card 2 stays at 1.
        var puzzle = new MemoryPuzzle(cards, new[] { 0, 1, 0, 1 });
        Action process = () => puzzle.process();
        puzzle.enable();
        // Taps two cards, then ends the plays those taps started along with any turn-back that
        // follows.
        void flip(int a, int b) { Stage.tap(process, cards[a]); Stage.tap(process, cards[b]); endAnimations(process); }

        flip(0, 1);
        Assert.Equal(0f, cards[0].current);
        Assert.Equal(0f, cards[1].current);
        flip(0, 2);
        Assert.Equal(1f, cards[2].current);
        Assert.False(puzzle.isSolved());
        flip(1, 3);
        Assert.True(puzzle.isSolved());
    }

    [Fact]
    public void ArrowsPuzzleSolvedByFollowingTheArrowsToTheEnd()
    {
        begin();
        // Two rows of three: the grid need not be square.
        var b = new Element[,] { { el("b00", 0), el("b01", 1), el("b02", 2) }, { el("b10", 0, 1), el("b11", 1, 1), el("b12", 2, 1) } };
        var a = new Element[,] { { el("a00", 0), el("a01", 1), el("a02", 2) }, { el("a10", 0, 1), el("a11", 1, 1), el("a12", 2, 1) } };
        // Directions index as [row, column] like the grids, with x moving along a row and a
        // negative y moving down a row: (1, 0) at [0, 0] leads to [0, 1], and (0, -1) at [0, 1]
        // leads to [1, 1].
        var directions = new Vector2Int[,] { { new Vector2Int(1, 0), new Vector2Int(0, -1), Vector2Int.zero }, { Vector2Int.zero, Vector2Int.zero, Vector2Int.zero } };
        var puzzle = new ArrowsPuzzle(a, b, directions, 0, 0, 1, 1);
        Action process = () => puzzle.process();
        puzzle.enable();
        void press(Element button) { Stage.tap(process, button); endAnimations(process); }
        // Ends any play that enable started, so the start is read as lit before the first press.
        endAnimations(process);

        Assert.Equal(1f, a[0, 0].current); // the start is lit
        press(b[1, 1]); // not lit: starts over
        Assert.False(puzzle.isSolved());
        press(b[0, 0]);
        Assert.Equal(1f, a[0, 1].current);
        press(b[0, 1]);
        Assert.Equal(1f, a[1, 1].current);
        Assert.False(puzzle.isSolved());
        // Pressing the lit cell [1, 1], whose direction is zero, solves the path.
        press(b[1, 1]);
        Assert.True(puzzle.isSolved());
    }

    [Fact]
    public void ArrowBoxSlidesTheChosenArrowIntoTheWindowAndWraps()
    {
        begin();
        Element window = el("window", 0);
        var arrows = new Element[2, 3]; // two rows of three
        for (int y = 0; y < 2; y++)
            for (int x = 0; x < 3; x++)
                arrows[y, x] = el("arrow" + y + x, 5 + x, 5 + y);
        var puzzle = new ArrowBoxPuzzle(window, arrows, 1f, 0, 0, 0.05f);
        Action process = () => puzzle.process();
        puzzle.enable();

        updates(process, 300);
        Assert.True(Vector3.Distance(at(window), at(arrows[0, 0])) < 0.002f);
        // Neighbouring columns sit one unit apart, so with three columns the last one is drawn one
        // unit from the window rather than two.
        Assert.Equal(1f, Vector3.Distance(at(window), at(arrows[0, 2])), 3); // the last column wraps to the left
        puzzle.moveRight();
        puzzle.moveRight(); // the box is still sliding: ignored
        updates(process, 300);
        Assert.Equal(1, puzzle.currentX);
        Assert.True(Vector3.Distance(at(window), at(arrows[0, 1])) < 0.002f);
        // With two rows, going up from row 0 lands on row 1.
        puzzle.moveUp(); // wraps to the last row
        updates(process, 300);
        Assert.Equal(1, puzzle.currentY);
        Assert.True(Vector3.Distance(at(window), at(arrows[1, 1])) < 0.002f);
    }

    [Theory]
    [InlineData(0f, 100f, true)]
    [InlineData(0f, 60f, false)] // less than a quarter turn shifts nothing
    [InlineData(0f, -100f, false)] // shifts the other way
    [InlineData(60f, 60f, false)] // part turns of two rotators do not add up
    public void RotatingColorPuzzleShiftsTheRingByAQuarterTurn(float otherDegrees, float degrees, bool solved)
    {
        begin();
        Element rotator = el("rotator", 0);
        Element other = el("otherRotator", 10);
        LevelBase.setHotspots(rotator, 4, true);
        LevelBase.setHotspots(other, 4, true);
        var slots = new[] { el("slot0", 1), el("slot1", 0, 1), el("slot2", -1), el("slot3", 0, -1) };
        var otherSlots = new[] { el("slot4", 11), el("slot5", 9) };
        var squares = new[] { el("red", 1), el("green", 0, 1), el("blue", -1), el("yellow", 0, -1), el("red2", 11), el("green2", 9) };
        var R = ColorSquareColor.Red; var G = ColorSquareColor.Green; var B = ColorSquareColor.Blue; var Y = ColorSquareColor.Yellow;
        // Red, green, blue and yellow start in slots 0 to 3, and the first ring's goal (Y, R, G,
        // B) is that ring shifted by one slot, so red must move to slot1; the second ring's goal
        // (R, G) already holds.
        var puzzle = new RotatingColorPuzzle(new[] { rotator, other }, new[] { slots, otherSlots }, squares, new[] { R, G, B, Y, R, G }, new[] { new[] { Y, R, G, B }, new[] { R, G } }, 5f);
        Action process = () => puzzle.process();
        puzzle.enable();

        updates(process, 2);
        Assert.False(puzzle.isSolved());
        // The other rotator turns first, by 0 in most cases, so a part turn there must stay
        // separate from the main rotator's.
        turn(process, other, otherDegrees);
        turn(process, rotator, degrees);
        updates(process);
        Assert.Equal(solved, puzzle.isSolved());
    }

    [Theory]
    [InlineData(false, 1, 40f, 1, true)]
    [InlineData(true, 1, 40f, 1, false)] // the raised blocker stops the square after one step
    [InlineData(true, 3, -40f, 0, false)] // a blocker after the last place is a wall before place 0
    public void SquareRotatorSolvedByTwoSpinsUnlessBlocked(bool raiseBlocker, int blockIndex, float degrees, int firstPlace, bool solved)
    {
        begin();
        Element rotator = el("rotator", 0);
        var places = new[] { el("place0", 1), el("place1", 0, 1), el("place2", -1), el("place3", 0, -1) };
        Element square = el("square", 1);
        Element button = el("button", 3);
        Element blocker = el("blocker", 4);
        // The arrays are parallel per square and per button: the square starts on place 0 with
        // goal place 2, and the button raises the blocker at blockIndex.
        var puzzle = new SquareRotatorPuzzle(rotator, places, new[] { square }, new[] { button }, new[] { blocker }, new[] { blockIndex }, new[] { 0 }, new[] { 2 }, 5f);
        Action process = () => puzzle.process();
        puzzle.enable();

        if (raiseBlocker)
        {
            Stage.tap(process, button);
            endAnimations(process);
            Assert.Equal(1f, blocker.current);
        }
        // Each 40 degree drag moves the square one place unless a raised blocker is in the way;
        // -40 would take it from place 0 to place 3, which the blocker at index 3 stops.
        turn(process, rotator, degrees);
        updates(process);
        Assert.Equal(at(places[firstPlace]), at(square));
        Assert.False(puzzle.isSolved());
        turn(process, rotator, degrees);
        updates(process);
        Assert.Equal(solved, puzzle.isSolved());
    }

    static (squareGridMover, Element mover, Element[,] places, Element[,] tiles, Element[] buttons) gridMover(bool[,] walls)
    {
        begin();
        var places = new Element[,] { { el("p00", 0), el("p01", 1) }, { el("p10", 0, -1), el("p11", 1, -1) } };
        var tiles = new Element[,] { { el("t00", 0), el("t01", 1) }, { el("t10", 0, -1), el("t11", 1, -1) } };
        Element mover = el("mover", 0);
        var buttons = new[] { el("up", 5), el("down", 6), el("left", 7), el("right", 8) };
        // The mover starts on [0, 0], and the buttons are passed as up, down, left and right in
        // that order.
        var puzzle = new squareGridMover(mover, places, tiles, walls, buttons[0], buttons[1], buttons[2], buttons[3], 0, 0, 5f, 1f);
        puzzle.enable();
        return (puzzle, mover, places, tiles, buttons);
    }

    static void step(squareGridMover puzzle, Element button)
    {
        Action process = () => puzzle.process();
        Stage.tap(process, button);
        endAnimations(process);
        // A step taps one button, ends its plays and then gives 60 Updates for the mover to
        // settle.
        updates(process, 60);
    }

    [Fact]
    public void SquareGridMoverSolvedWhenEveryTileItLeftIsFlipped()
    {
        var (puzzle, mover, places, tiles, buttons) = gridMover(new bool[2, 2]);
        step(puzzle, buttons[3]); // right
        step(puzzle, buttons[1]); // down
        Assert.Equal(at(places[1, 1]), at(mover));
        Assert.Equal(1f, tiles[0, 1].current);
        Assert.False(puzzle.isSolved());
        // Right then down leaves [0, 0] and [0, 1] flipped; stepping left to [1, 0] flips [1, 1]
        // too, which covers every tile but the one under the mover.
        step(puzzle, buttons[2]); // left
        Assert.True(puzzle.isSolved());
        Assert.Equal(0f, tiles[1, 0].current); // the tile under the walker
    }

    [Fact]
    public void SquareGridMoverUndoesAMoveIntoAWall()
    {
        var (puzzle, mover, places, tiles, buttons) = gridMover(new bool[,] { { false, true }, { false, false } });
        // walls[0, 1] is set, so the move right is undone: the mover is back on [0, 0] and leaving
        // that tile did not count as a flip.
        step(puzzle, buttons[3]); // right, into the wall
        Assert.Equal(at(places[0, 0]), at(mover));
        Assert.Equal(0f, tiles[0, 0].current);
        step(puzzle, buttons[1]); // down
        Assert.Equal(at(places[1, 0]), at(mover));
        // Leaving [0, 0] by a legal move does flip it.
        Assert.Equal(1f, tiles[0, 0].current);
    }

    // LevelBase's rotator puzzle: a focused rotator turns with the finger while it is dragged.
    [Fact]
    public void RotatorPuzzleTurnsWhileDragged()
    {
        begin();
        Element rotator = el("rotator", 0);
        var rotators = new[] { rotator };
        LevelBase.rotatorPuzzleInit(rotators, new[] { 0f }, 4);
        Action process = () => Assert.False(LevelBase.rotatorPuzzleUpdate(rotators, LevelBase.currentEventType, 1, new[] { 1 }));
        turn(process, rotator, 90);
        // A 90 degree drag is a quarter of a full turn, read here as current 0.25.
        Assert.Equal(0.25f, rotator.current, 3);
    }
}
