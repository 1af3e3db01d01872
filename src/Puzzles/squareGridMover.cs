/*
 * Moves a marker over a grid of places with four direction buttons and toggles the element of each
 * cell it leaves. A press is accepted only while all four buttons are at rest. It moves the marker
 * one cell, clamped at the edges, and is undone if the new cell is a wall. On Update events the
 * marker glides toward its cell. Once it arrives, the puzzle is solved when every non-wall element
 * other than the marker's cell is in its end state. The wall places then play with delays that
 * grow with their distance from the marker.
 */
using UnityEngine;

namespace Puzzles{
public class squareGridMover{
    private Element mover;
    private Element[,] places;
    private Element[,] elements;
    /// <summary>
    /// Grids are indexed [y, x]; true marks a cell the marker cannot enter.
    /// </summary>
    private bool[,] walls;
    private Element buttonUp;
    private Element buttonDown;
    private Element buttonLeft;
    private Element buttonRight;
    private Element[] buttons;

    private int moverX;
    private int moverY;

    private float moveSpeed;
    private float buttonSpeedMulti;
    private int width;
    private int height;
    private bool solved;
    private bool enabled;

    public squareGridMover(Element mover, Element[,] places, Element[,] elements, bool[,] walls, Element buttonUp, Element buttonDown, Element buttonLeft, Element buttonRight, int startX, int startY, float moveSpeed, float buttonSpeedMulti){
        float gameModeMulti = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1.0f;
        moveSpeed *= gameModeMulti;
        this.mover = mover;
        this.places = places;
        this.elements = elements;
        this.walls = walls;
        this.buttonUp = buttonUp;
        this.buttonDown = buttonDown;
        this.buttonLeft = buttonLeft;
        this.buttonRight = buttonRight;
        // Collected so that every finished button can be played back in one loop.
        this.buttons = new Element[4]{buttonUp, buttonDown, buttonLeft, buttonRight};
        this.moverX = startX;
        this.moverY = startY;
        this.moveSpeed = moveSpeed;
        this.buttonSpeedMulti = buttonSpeedMulti;
        this.width = places.GetLength(0);
        this.height = places.GetLength(1);
        this.solved = false;
        this.enabled = false;
    }

    public bool isSolved(){
        return solved;
    }

    public void enable(){
        enabled = true;
    }

    public void process(){
        if(enabled && !solved){
            if(LevelBase.currentEventType == InteractionEvent.Update){
                mover.gameObject.transform.position = Vector3.MoveTowards(mover.gameObject.transform.position, places[moverY, moverX].gameObject.transform.position, Time.deltaTime * moveSpeed);
            }

            int prevX = moverX;
            int prevY = moverY;

            // Requiring all four buttons at start blocks new input until every button has played
            // back.
            if(LevelBase.isAtStart(buttonUp) && LevelBase.isAtStart(buttonDown) && LevelBase.isAtStart(buttonLeft) && LevelBase.isAtStart(buttonRight)){
                if(LevelBase.pressed(buttonUp)){
                    LevelBase.play(buttonUp, buttonSpeedMulti);
                    // Up decreases the row; Clamp keeps the marker on row 0 at the top edge, and a
                    // move that clamps to the same cell changes nothing below.
                    moverY = Mathf.Clamp(moverY - 1, 0, height -1);
                }
                if(LevelBase.pressed(buttonDown)){
                    LevelBase.play(buttonDown, buttonSpeedMulti);
                    moverY = Mathf.Clamp(moverY + 1, 0, height -1);
                }
                if(LevelBase.pressed(buttonLeft)){
                    LevelBase.play(buttonLeft, buttonSpeedMulti);
                    moverX = Mathf.Clamp(moverX - 1, 0, width -1);
                }
                if(LevelBase.pressed(buttonRight)){
                    LevelBase.play(buttonRight, buttonSpeedMulti);
                    moverX = Mathf.Clamp(moverX + 1, 0, width -1);
                }
            }

            // When the cell actually changed, a wall reverts the move; otherwise the element of
            // the cell just left is toggled after a 0.15 delay, played forward if at start and
            // back otherwise.
            if(prevX != moverX || prevY != moverY){
                if(walls[moverY, moverX]){
                    moverX = prevX;
                    moverY = prevY;
                }else if(LevelBase.isAtStart(elements[prevY, prevX])){
                    LevelBase.play(elements[prevY, prevX], 1.0f, -1, 0.15f);
                }else{
                    LevelBase.play(elements[prevY, prevX], 1.0f, -1, 0.15f, 0, -1, false, false);
                }
            }

            foreach(Element button in buttons){
                // Buttons that have finished their press are played back so they return to rest.
                if(LevelBase.hasEnded(button) && LevelBase.isAtEnd(button)){
                    LevelBase.play(button, buttonSpeedMulti, -1, 0.0f, 0, -1, false, false);
                }
            }

            // Uses exact equality, so the check runs only after the marker has fully arrived.
            if(mover.gameObject.transform.position == places[moverY, moverX].gameObject.transform.position){
                solved = true;
                for(int x = 0; x < width; x++){
                    for(int y = 0; y < width; y++){
                        if(!walls[y, x]){
                            if(!LevelBase.isAtEnd(elements[y, x])){
                                // The marker's own cell is excused, so it does not need to be
                                // toggled.
                                if(x != moverX || y != moverY){
                                    solved = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if(solved){
                    for(int x = 0; x < width; x++){
                        for(int y = 0; y < width; y++){
                            if(walls[y, x]){
                                int dx = Mathf.Abs(moverX - x);
                                int dy = Mathf.Abs(moverY - y);
                                // The delay is the distance in cells divided by 5; a wall 3 across
                                // and 4 down from the marker starts after 1.0.
                                float wait = Mathf.Sqrt(Mathf.Abs(dx * dx + dy * dy)) / 5.0f;
                                LevelBase.play(places[y, x], 1.0f, -1, wait);
                            }
                        }
                    }
                }
            }
        }
    }

}
}
