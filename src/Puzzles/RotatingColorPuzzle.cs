/*
 * Slides coloured squares around rings of slots, one ring per rotator. When a rotator's
 * accumulated turn exceeds a quarter, every square on that ring shifts by one slot. Each square is
 * tied to the slot it is heading for. A spin only changes those ties, and on Update events process
 * moves each square toward its slot at moveSpeed. Turning is only counted while all squares have
 * settled, and after a spin the layout is compared with the solution once the squares have
 * arrived.
 */
using UnityEngine;

namespace Puzzles{
public class RotatingColorPuzzle{
    /// <summary>
    /// Pairs a square with its colour and the slot it is heading for; spinning changes only empty.
    /// </summary>
    private class ColorSquare{
        public Element empty;
        public Element square;
        public ColorSquareColor color;
        public ColorSquare(Element square, Element empty, ColorSquareColor color){
            this.empty = empty;
            this.square = square;
            this.color = color;
        }
    }

    private Element[] rotators;
    private Element[][] empties;
    private Element[] squareElements;
    private ColorSquareColor[][] solution;

    private ColorSquare[] colorSquares;
    private float moveSpeed;
    private bool solved;
    private bool enabled;
    private float[] currentDelta;
    private bool solvedDirty;

    public RotatingColorPuzzle(Element[] rotators, Element[][] empties, Element[] squareElements, ColorSquareColor[] colors, ColorSquareColor[][] solution, float moveSpeed){
        // In AR mode the movement speed is scaled to a quarter.
        float gameModeMulti = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1.0f;
        moveSpeed *= gameModeMulti;
        this.rotators = rotators;
        this.moveSpeed = moveSpeed;
        this.empties = empties;
        this.squareElements = squareElements;
        this.solution = solution;
        colorSquares = new ColorSquare[this.squareElements.Length];
        // Each square is tied to the slot found by calling getClosestElement once per ring, with
        // the previous result passed back in.
        for(int i = 0; i < squareElements.Length; i++){
            Element empty = null;
            for(int j = 0; j < rotators.Length; j++){
                empty = LevelBase.getClosestElement(squareElements[i], empties[j], empty, Mathf.Infinity);
            }
            colorSquares[i] = new ColorSquare(squareElements[i], empty, colors[i]);
        }
        currentDelta = new float[rotators.Length];

        // solvedDirty starts true so the starting layout is checked once the squares have settled.
        solvedDirty = true;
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
            for(int i = 0; i < rotators.Length; i++){
                Element rotator = rotators[i];

                float prev = rotator.current;
                LevelBase.rotateAbove(rotator);
                // Treats the rotator value as cyclic with period 1: a raw step from 0.95 to 0.05
                // is -0.9 and becomes +0.1.
                float delta = rotator.current - prev;
                if(delta > 0.5f){
                    delta -= 1.0f;
                }else if(delta < -0.5f){
                    delta += 1.0f;
                }
                // Turning is ignored while any square is still moving, so spins never overlap.
                if(areAllSquaresOnTarget()){
                    currentDelta[i] += delta;
                    if(Mathf.Abs(currentDelta[i]) > 0.25f){
                        // Squares move against the sign of the accumulated turn; a total of +0.3
                        // spins the ring with direction -1.
                        spinSquares(i, -Mathf.RoundToInt(Mathf.Sign(currentDelta[i])));
                        currentDelta[i] = 0.0f;
                    }
                }
            }

            if(LevelBase.currentEventType == InteractionEvent.Update){
                for(int i = 0; i < colorSquares.Length; i++){
                    // Runs only on Update events, so each step is scaled by that frame's
                    // deltaTime.
                    colorSquares[i].square.gameObject.transform.position = Vector3.MoveTowards(colorSquares[i].square.gameObject.transform.position, colorSquares[i].empty.gameObject.transform.position, Time.deltaTime * moveSpeed);
                }
                // The solution check waits until every square has arrived and runs once per spin.
                if(solvedDirty && areAllSquaresOnTarget()){
                    updateSolved();
                }
            }
        }
    }

    private bool areAllSquaresOnTarget(){
        for(int i = 0; i < colorSquares.Length; i++){
            // Uses a tolerance of 0.0001 rather than exact equality.
            if(Vector3.Distance(colorSquares[i].square.gameObject.transform.position, colorSquares[i].empty.gameObject.transform.position) > 0.0001f){
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Swaps each neighbouring pair of slots along the ring in the given direction. With slots A,
    /// B, C and direction 1, swapping A with B and then B with C gives A:b, B:c, C:a, which rotates
    /// the ring by one.
    /// </summary>
    private void spinSquares(int i, int direction){
        int start = direction > 0 ? 0 : empties[i].Length -1;
        int end = direction > 0 ? empties[i].Length - 1 : 0;
        for(int j = start; j != end; j += direction){
            swapSquares(empties[i][j], empties[i][j + direction]);
        }
        solvedDirty = true;
    }

    /// <summary>
    /// Both slots must currently hold a square; otherwise squareOne or squareOther stays null and
    /// the swap throws.
    /// </summary>
    private void swapSquares(Element one, Element other){
        ColorSquare squareOne = null;
        ColorSquare squareOther = null;
        for(int i = 0; i < colorSquares.Length; i++){
            if(colorSquares[i].empty == one){
                squareOne = colorSquares[i];
            }
            if(colorSquares[i].empty == other){
                squareOther = colorSquares[i];
            }
        }
        Element temp = squareOne.empty;
        squareOne.empty = squareOther.empty;
        squareOther.empty = temp;
    }

    /// <summary>
    /// solution[i][j] is the colour wanted on slot j of ring i; the first mismatch stops the check.
    /// </summary>
    private void updateSolved(){
        solvedDirty = false;
        solved = true;
        for(int i = 0; i < empties.Length; i++){
            for(int j = 0; j < empties[i].Length; j++){
                ColorSquare  square= getSquareOnEmpty(empties[i][j]);
                if(square.color != solution[i][j]){
                    solved = false;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Returns null when no square is tied to the slot.
    /// </summary>
    private ColorSquare getSquareOnEmpty(Element empty){
        foreach(ColorSquare square in colorSquares){
            if(square.empty == empty){
                return square;
            }
        }
        return null;
    }
}
}
