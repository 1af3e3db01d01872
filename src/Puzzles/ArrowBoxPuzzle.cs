/*
 * Slides a grid of arrow elements so that the selected cell sits in a window and its neighbours
 * sit one spacing away around it, wrapping across the grid edges. The move methods shift the
 * selection by one cell, wrapping at the edges, but only after the selected arrow has settled on
 * the window. On each Update event after enable, process eases each arrow toward its slot with
 * SmoothDamp. An arrow that is more than 1.1 spacings from its slot is placed there at once.
 */
using UnityEngine;

namespace Puzzles{
public class ArrowBoxPuzzle{
    public int currentX;
    public int currentY;
    private bool solved;
    private bool enabled;
    private Element window;
    private Element[,] arrows;
    private Vector3[,] arrowVelocities;
    private float arrowSpacing;
    private float smoothTime;
    private int width;
    private int height;

    /// <summary>
    /// In AR mode the spacing is scaled to a quarter before it is stored.
    /// </summary>
    public ArrowBoxPuzzle(Element window, Element[,] arrows, float arrowSpacing, int startX, int startY, float smoothTime){
        float gameModeMulti = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1.0f;
        arrowSpacing *= gameModeMulti;
        this.window = window;
        this.arrows = arrows;
        this.arrowSpacing = arrowSpacing;
        this.smoothTime = smoothTime;
        currentX = startX;
        currentY = startY;
        // arrows is indexed [y, x], so GetLength(0) gives the row count.
        width = arrows.GetLength(1);
        height = arrows.GetLength(0);
        // One SmoothDamp velocity is kept for each arrow, indexed like arrows.
        arrowVelocities = new Vector3[height, width];
    }

    public void moveRight(){
        // The move is taken only when the selected arrow is within 0.002 of the window, so input
        // during an animation is ignored; Repeat wraps, e.g. x 3 on width 4 becomes 0.
        if(Vector3.Distance(arrows[currentY, currentX].gameObject.transform.position, window.gameObject.transform.position) < 0.002f)
            currentX = Mathf.RoundToInt(Mathf.Repeat(currentX + 1, width));
    }

    public void moveLeft(){
        if(Vector3.Distance(arrows[currentY, currentX].gameObject.transform.position, window.gameObject.transform.position) < 0.002f)
            currentX = Mathf.RoundToInt(Mathf.Repeat(currentX - 1, width));
    }

    public void moveUp(){
        // Up lowers the row index; with height 3, row 0 wraps to row 2.
        if(Vector3.Distance(arrows[currentY, currentX].gameObject.transform.position, window.gameObject.transform.position) < 0.002f)
            currentY = Mathf.RoundToInt(Mathf.Repeat(currentY - 1, height));
    }

    public void moveDown(){
        if(Vector3.Distance(arrows[currentY, currentX].gameObject.transform.position, window.gameObject.transform.position) < 0.002f)
            currentY = Mathf.RoundToInt(Mathf.Repeat(currentY + 1, height));
    }

    public bool isSolved(){
        return solved;
    }

    public void enable(){
        enabled = true;
    }

    public void process(){
        if(enabled && !solved && LevelBase.currentEventType == InteractionEvent.Update){
            for(int i = 0; i < width; i++){
                for(int j = 0; j < height; j++){
                    int dx = i - currentX;
                    int dy = j - currentY;
                    // Wraps the offset into the range -n/2..n/2 so arrows past one edge show up
                    // beside the other.
                    dx = Mathf.RoundToInt(Mathf.Repeat(dx + width / 2.0f, width) - width / 2.0f);
                    dy = Mathf.RoundToInt(Mathf.Repeat(dy + height / 2.0f, height) - height / 2.0f);
                    // Arrows further away are clamped onto the ring around the window and stack
                    // behind their neighbours; e.g. width 5, currentX 0, i 3: dx 3 wraps to -2 and
                    // is clamped to -1.
                    dx = Mathf.Clamp(dx, -1, 1);
                    dy = Mathf.Clamp(dy, -1, 1);
                    // Columns are offset along the window's negative up axis and rows along its
                    // negative forward axis.
                    Vector3 target = window.gameObject.transform.position + (-window.gameObject.transform.up * dx * arrowSpacing) + (-window.gameObject.transform.forward * dy * arrowSpacing);
                    // A jump of more than 1.1 spacings, such as a wrap from one side to the other,
                    // is applied at once instead of sliding across the window.
                    if(Vector3.Distance(arrows[j, i].gameObject.transform.position, target) > 1.1f * arrowSpacing){
                        arrows[j, i].gameObject.transform.position = target;
                    }else{
                        arrows[j, i].gameObject.transform.position = Vector3.SmoothDamp(arrows[j, i].gameObject.transform.position, target, ref arrowVelocities[j, i], smoothTime);
                    }
                }
            }
        }
    }

}
}
