using UnityEngine;

namespace Puzzles
{
    /// <summary>
    /// Arrow grid puzzle: starting from one lit button, pressing a lit button lights every cell its
    /// arrow points along; reaching the end cell solves it.
    /// </summary>
    public class ArrowsPuzzle
    {
        Element[,] arrows;
        Element[,] buttons;
        Vector2Int[,] directions;
        int startX;
        int startY;
        int endX;
        int endY;
        Vector2Int dimensions;
        bool solved;
        bool enabled;

        /// <summary>
        /// Indexed [y, x], like the element arrays.
        /// </summary>
        bool[,] activeButtons; // Contains which buttons are highlighted

        // Constructor
        public ArrowsPuzzle(Element[,] arrows, Element[,] buttons, Vector2Int[,] directions, int startX, int startY, int endX, int endY)
        {
            this.arrows = arrows;
            this.buttons = buttons;
            this.directions = directions;
            this.startX = startX;
            this.startY = startY;
            this.endX = endX;
            this.endY = endY;

            // Elements are read as [j, i] with i below .x, so .x is the second array length.
            this.dimensions = new Vector2Int(this.buttons.GetLength(1), this.buttons.GetLength(0));  // Refers to the number of buttons in the puzzle and not the number of arrows.
            this.solved = false;
            this.enabled = false;

            // Ready arrows
            foreach (Element element in arrows)
            {
                // Presumably readies each arrow's material animation target before the first
                // highlight.
                element.animateMaterialTo = 1.0f;
            }

            // Initialise the array of active components
            this.activeButtons = new bool[this.dimensions.y, this.dimensions.x];
        }

        public bool isSolved()
        {
            return this.solved;
        }

        public void enable()
        {
            this.enabled = true;
            this.reset();
        }

        public void process()
        {
            // Input is ignored until enable() and once solved.
            if (this.enabled && !this.solved)
            {
                // Process event: Up/TouchUp
                // ======================
                if (LevelBase.currentEventType == InteractionEvent.Up)
                {
                    // Finding button we want to be active
                    for (int i = 0; i < this.dimensions.x; i++)
                    {
                        for (int j = 0; j < this.dimensions.y; j++)
                        {
                            // button begin pressed and we want it to be pressed
                            if (this.buttons[j, i].focused)
                            {
                                // Only a lit button advances the path; pressing an unlit one
                                // starts over from the start cell.
                                if (this.activeButtons[j, i])
                                {
                                    this.clear();
                                    // Clears first so only the pressed button is pushed; the new
                                    // cells light after its animation ends.
                                    this.pushArrowsPuzzleButton(i, j, true);
                                }
                                else
                                {
                                    this.reset();
                                }
                            }
                        }
                    }
                }

                // Process event: Animation
                // ==========================
                if (LevelBase.currentEventType == InteractionEvent.Animation)
                {
                    // Checking if something has been pressed
                    for (int i = 0; i < this.dimensions.x; i++)
                    {
                        for (int j = 0; j < this.dimensions.y; j++)
                        {
                            // Animation ended
                            if (LevelBase.animationEnded == this.buttons[j, i] &&
                                LevelBase.isAtEnd(this.buttons[j, i]))
                            {
                                // Logging button press
                                this.setAllAsActive(i, j, this.directions[j, i]);

                                // Testing if solved
                                if (i == endX && j == endY)
                                {
                                    this.solved = true;
                                }
                            }

                        }
                    }
                }
            }
        }

        void reset()
        {
            this.clear();  // Clear all active buttons
            // After a reset exactly one cell, the start, is active.
            this.activeButtons[this.startY, this.startX] = true;  // Activate the starting button
            this.highlightArrowsPuzzleButton(this.startX, this.startY, true);  // Do the animation for it
        }

        // Resets looks elemnts and removes them from the active list
        void clear()
        {
            for (int i = 0; i < this.dimensions.x; i++)
            {
                for (int j = 0; j < this.dimensions.y; j++)
                {
                    this.activeButtons[j, i] = false;
                    this.pushArrowsPuzzleButton(i, j, false);
                    this.highlightArrowsPuzzleButton(i, j, false);
                }
            }
        }

        void pushArrowsPuzzleButton(int x, int y, bool pushed)
        {
            int hotspot = pushed ? 1 : 0;
            // Animation is played only when the element is not already within 0.001 of the wanted
            // hotspot, so repeated calls do not restart it.
            if (!LevelBase.isAtHotspot(this.buttons[y, x], hotspot, 0.001f))
                LevelBase.play(this.buttons[y, x], 5.0f, -1, 0, hotspot, -1, false);
        }

        void highlightArrowsPuzzleButton(int x, int y, bool highlighted)
        {
            int hotspot = highlighted ? 1 : 0;
            if (!LevelBase.isAtHotspot(this.arrows[y, x], hotspot, 0.001f))
                LevelBase.play(this.arrows[y, x], 5.0f, -1, 0, hotspot, -1, false);
        }

        // Set all the arrow buttons as active given a true position and direction
        void setAllAsActive(int x, int y, Vector2Int direction)
        {
            // Grid row index grows downward while the direction's y points up, so y is flipped;
            // e.g. (0,1) from (2,2) lights (2,1), then (2,0).
            direction.y = -direction.y;
            // A zero direction would loop forever, so it stops at once; otherwise it runs to the
            // grid edge.
            for (Vector2Int nextPos = new Vector2Int(x, y) + direction; this.isInDimensions(nextPos) && direction != Vector2Int.zero; nextPos += direction)
            {
                this.highlightArrowsPuzzleButton(nextPos.x, nextPos.y, true);
                this.activeButtons[nextPos.y, nextPos.x] = true;
            }
        }

        bool isInDimensions(Vector2Int testPos)
        {
            return testPos.x >= 0 && testPos.x < this.dimensions.x && testPos.y >= 0 && testPos.y < this.dimensions.y;
        }
    }
}
