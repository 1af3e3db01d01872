/*
 * Moves squares around a loop of places. When the rotator's accumulated turn exceeds 0.1, every
 * square steps one place forward or back. A square cannot enter an occupied place or pass a raised
 * blocker. spinSquares repeats its passes so that a square freed by another's move can follow it
 * in the same spin. Finishing a button press toggles that button's blocker and every blocker
 * without a button. The puzzle is solved when all squares rest on their places and every place
 * listed in the solution holds some square.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Puzzles{
public class SquareRotatorPuzzle{
    private bool solved;
    private bool enabled;
    private float currentDelta;
    private Element rotator;
    private Element[] places;
    private Element[] squares;
    private Element[] buttons;
    private Element[] blockers;
    /// <summary>
    /// Blockers whose button slot is null; they toggle whenever any real button finishes its press.
    /// </summary>
    private List<Element> autoBlockers;
    /// <summary>
    /// blockIndexes[j] is the place index that blocker j walls off from the next place.
    /// </summary>
    private int[] blockIndexes;
    private int[] squarePositions;
    private int[] solution;
    private float moveSpeed;
    private bool[] movedThisSpin;
    private bool[] movedThisSpinIteration;

    public SquareRotatorPuzzle(Element rotator, Element[] places, Element[] squares, Element[] buttons, Element[] blockers, int[] blockIndexes, int[] startingPositions, int[] solution, float moveSpeed){
        float gameModeMulti = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1.0f;
        moveSpeed *= gameModeMulti;
        this.places = places;
        this.squares = squares;
        this.rotator = rotator;
        // startingPositions is stored as it is, so the caller's array changes as the squares move.
        this.squarePositions = startingPositions;
        this.solution = solution;
        this.moveSpeed = moveSpeed;
        this.blockIndexes = blockIndexes;
        this.buttons = buttons;
        this.blockers = blockers;

        autoBlockers = new List<Element>(blockers.Length);
        for(int i = 0; i < buttons.Length; i++){
            if(buttons[i] == null){
                autoBlockers.Add(blockers[i]);
            }
        }

        movedThisSpin = new bool[squares.Length];
        movedThisSpinIteration = new bool[squares.Length];

        LevelBase.setHotspots(rotator, 6, true);

        solved = false;
        enabled = false;
    }

    public bool isSolved(){
        return solved;
    }

    public void enable(){
        enabled = true;
    }

    public void process(){
        if(enabled && !solved){
            float prev = rotator.current;
            LevelBase.rotateAbove(rotator);
            // Same cyclic unwrapping as the colour puzzle: a step from 0.95 to 0.05 becomes +0.1.
            float delta = rotator.current - prev;
            if(delta > 0.5f){
                delta -= 1.0f;
            }else if(delta < -0.5f){
                delta += 1.0f;
            }
            // Turning is only accumulated while every square sits exactly on its place; otherwise
            // the squares are moved toward their places instead, so one spin must finish before
            // the next.
            if(areAllSquaresOnTarget()){
                currentDelta += delta;
                if(Mathf.Abs(currentDelta) > 0.1f){
                    // Squares move with the sign of the turn: a total of +0.12 steps every square
                    // forward by one place.
                    spinSquares(Mathf.RoundToInt(Mathf.Sign(currentDelta)));
                    currentDelta = 0.0f;
                }
            }else{
                for(int i = 0; i < squarePositions.Length; i++){
                    squares[i].gameObject.transform.position = Vector3.MoveTowards(squares[i].gameObject.transform.position, places[squarePositions[i]].gameObject.transform.position, Time.deltaTime * moveSpeed);
                }
            }

            for(int i = 0; i < buttons.Length; i++){
                if(buttons[i] != null){
                    if(LevelBase.pressed(buttons[i])){
                        LevelBase.play(buttons[i]);
                    }
                    // Once a button's press animation ends in its end state, the button is played
                    // back and its blockers are switched.
                    if(LevelBase.hasEnded(buttons[i]) && LevelBase.isAtEnd(buttons[i])){
                        LevelBase.play(buttons[i], 1.0f, -1, 0.0f, 0, -1, false, false);
                        // h * -1 + 1 maps hotspot 0 to 1 and 1 to 0, so each blocker toggles
                        // between its two positions.
                        int hs = LevelBase.getHotspot(blockers[i]) * -1 + 1;
                        LevelBase.play(blockers[i], 1.0f, -1, 0.0f, hs, -1, false, false);
                        foreach(Element blocker in autoBlockers){
                            hs = LevelBase.getHotspot(blocker) * -1 + 1;
                            LevelBase.play(blocker, 1.0f, -1, 0.0f, hs, -1, false, false);
                        }
                    }
                }
            }

            // Recomputed on every call, so solved reflects the current layout.
            solved = checkSolution();
        }
    }

    /// <summary>
    /// Each square moves at most once per spin, but passes repeat until one makes no move. With
    /// places 0 to 3, squares on 1 and 2, and direction 1, the first pass blocks the square on 1
    /// and moves the one on 2 to 3. The next pass moves the square on 1 to 2, and the third pass
    /// ends the loop.
    /// </summary>
    private void spinSquares(int direction){
        for(int i = 0; i < movedThisSpin.Length; i++){
            movedThisSpin[i] = false;
        }
        while(true){
            for(int i = 0; i < movedThisSpinIteration.Length; i++){
                movedThisSpinIteration[i] = false;
            }
            for(int i = 0; i < squares.Length; i++){
                if(movedThisSpin[i]){
                    continue;
                }
                bool blocked = false;
                for(int j = 0; j < blockIndexes.Length; j++){
                    // Only blockers that are away from their start state count as raised.
                    if(!LevelBase.isAtStart(blockers[j])){
                        // A raised blocker at index b stops forward moves out of place b and
                        // backward moves out of the place after b, acting as a wall between them.
                        if(((squarePositions[i] == blockIndexes[j]) && direction == 1) || (squarePositions[i] == (blockIndexes[j] + 1) % places.Length && direction == -1)){
                                blocked = true;
                        }
                    }
                }
                // Adding places.Length keeps the result non-negative for direction -1; with 6
                // places, place 0 becomes 5.
                int wouldBe = (squarePositions[i] + direction + places.Length) % places.Length;
                // Positions already updated earlier in this pass count as occupied, so square
                // order within a pass matters.
                for(int j = 0; j < squarePositions.Length; j++){
                    if(wouldBe == squarePositions[j]){
                        blocked = true;
                    }
                }
                if(!blocked){
                    squarePositions[i] = wouldBe;
                    movedThisSpin[i] = true;
                    movedThisSpinIteration[i] = true;
                }
            }
            bool done = true;
            for(int i = 0; i < movedThisSpinIteration.Length; i++){
                if(movedThisSpinIteration[i]){
                    done = false;
                    break;
                }
            }
            if(done){
                break;
            }
        }
    }

    private bool areAllSquaresOnTarget(){
        for(int i = 0; i < squares.Length; i++){
            // Uses exact equality, so a square counts as settled only once MoveTowards lands it on
            // its place.
            if(squares[i].gameObject.transform.position != places[squarePositions[i]].gameObject.transform.position){
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The order of solution does not matter and squares are interchangeable: any square on each
    /// listed place counts.
    /// </summary>
    private bool checkSolution(){
        if(!areAllSquaresOnTarget()){
            return false;
        }

        bool solved = true;
        for(int i = 0; i < solution.Length; i++){
            bool found = false;
            for(int j = 0; j < squarePositions.Length; j++){
                if(squarePositions[j] == solution[i]){
                    found = true;
                }
            }
            if(!found){
                solved = false;
                break;
            }
        }

        return solved;
    }
}
}
