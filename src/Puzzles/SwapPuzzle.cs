/*
 * Runs a puzzle in which pieces trade places: one press lifts a piece, a press on another sends
 * both across to each other's place, and the puzzle is solved when the layout matches any listed
 * solution. Each piece is wrapped in a Swap that holds its current and queued place and height.
 * process moves every Swap each frame, then handles Up events to select or swap pieces and Update
 * events to test the layout. A Swap changes one thing at a time, so a swap plays out as lift,
 * cross, then lower.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Puzzles
{
    public class SwapPuzzle
    {
        /// <summary>
        /// Moves one piece toward its place element plus an offset along raiseDirection, turned by
        /// the piece's own rotation and scaled by height; queued place and height wait until update
        /// applies them.
        /// </summary>
        class Swap
        {
            // Linked game objects
            Element element;
            Element targetElement;

            // Position / state
            float height;
            Vector3 raiseDirection;
            float nextHeight;
            Element nextTarget;

            public Swap(Element element, Vector3 raiseDirection)
            {
                this.element = element;
                this.raiseDirection = raiseDirection;
            }

            public void snapToTarget(Element target)
            {
                this.targetElement = target;
                this.nextTarget = target;
                this.element.gameObject.transform.position = target.gameObject.transform.position;
            }

            public void setNextTarget(Element target)
            {
                this.nextTarget = target;
            }

            /// <summary>
            /// Applies a height at once and plays sound from the piece's AudioTag, if it has one: a
            /// nonzero height uses the activate1 set and zero uses activateRev1, playing every clip
            /// when activateAll is set and one random clip otherwise; a null or empty set plays
            /// nothing.
            /// </summary>
            public void setHeight(float newHeight)
            {
                this.height = newHeight;
                this.nextHeight = newHeight;

                AudioTag tag = element.gameObject.GetComponent<AudioTag>();
                if (tag != null)
                {
                    bool activateAll = false;
                    LoadedAudioClip[] clips = null;

                    if (this.height != 0)
                    {
                        activateAll = tag.activate1.activateAll;
                        clips = tag.activate1.elements;
                    }
                    else
                    {
                        activateAll = tag.activateRev1.activateAll;
                        clips = tag.activateRev1.elements;
                    }

                    // One of the above was selected
                    if (clips != null && clips.Length > 0) 
                    {
                        if (activateAll)
                        {
                            foreach (LoadedAudioClip clip in clips)
                            {
                                Audio.playSound(clip, false, true, MixerGroup.SFX);
                            }
                        }
                        else
                        {
                            Audio.playRandomSound(clips, false, false, MixerGroup.SFX);
                        }
                    }
                }
            }

            public void setNextHeight(float newHeight)
            {
                this.nextHeight = newHeight;
            }

            public bool isFocused()
            {
                return this.element.focused;
            }

            /// <summary>
            /// Queues each piece to go to the other's current place, read from targetElement rather
            /// than any queued target; the move begins when update next finds the piece at rest.
            /// </summary>
            public void swapTargetsWith(Swap other)
            {
                Element targetElementTemp = other.targetElement;
                other.setNextTarget(this.targetElement);
                this.setNextTarget(targetElementTemp);
            }

            public bool isAtElement(Element testElement)
            {
                return LevelBase.closeEnough(this.element.gameObject.transform.position, testElement.gameObject.transform.position, 0.01f);
            }

            /// <summary>
            /// Unity's Vector3 equality is approximate, and MoveTowards lands exactly on its goal,
            /// so this turns true once a move finishes.
            /// </summary>
            public bool isAtTarget()
            {
                return this.element.gameObject.transform.position == this.targetElement.gameObject.transform.position + this.element.gameObject.transform.rotation * this.raiseDirection * this.height;
            }

            /// <summary>
            /// True while moving or while a queued place or height is still pending; process
            /// ignores presses on a piece in this state.
            /// </summary>
            public bool isAnimating()
            {
                return !this.isAtTarget() || this.nextHeight != this.height || this.nextTarget != this.targetElement;
            }

            /// <summary>
            /// Each call adopts either the queued place or, once the place matches, the queued
            /// height, never both, then steps toward the resulting goal by at most Time.deltaTime *
            /// moveSpeed. Example: a raised piece at rest with next place B and next height 0 first
            /// crosses to B at its raised height, then calls setHeight(0), playing the lowering
            /// sound, and sinks onto B.
            /// </summary>
            public void update(float moveSpeed)
            {
                if(this.isAtTarget())
                {
                    if(this.targetElement != this.nextTarget)
                    {
                        this.targetElement = this.nextTarget;
                    }
                    else if(this.height != this.nextHeight)
                    {
                        this.setHeight(this.nextHeight);
                    }
                }


                Vector3 targetPosition = this.targetElement.gameObject.transform.position + element.gameObject.transform.rotation * this.raiseDirection * this.height;
                this.element.gameObject.transform.position = Vector3.MoveTowards(this.element.gameObject.transform.position, targetPosition, Time.deltaTime * moveSpeed);
            }
        }

        bool solved;
        bool enabled;
        bool disableOnSolved;
        float lowerHeight;
        float heigherHeight;
        float swapSpeed;
        Vector3 raiseDirection;
        Swap selected;
        List<Swap> swaps;
        List<Element> places;
        /// <summary>
        /// Each inner list gives, by swap index, the index into places where that piece must sit.
        /// </summary>
        List<List<int>> solutions;

        public SwapPuzzle(List<Element> swapElements, List<Element> places, List<int> initialPositions, List<List<int>> solutions, float lowerHeight, float heigherHeight, float swapSpeed, Vector3 raiseDirection = default(Vector3), bool disableOnSolved = true)
        {
            // Handle AR mode
            float distanceScale = (PlayerSave.current.gameMode == GameMode.AR) ? 0.25f : 1.0f;

            // In AR mode heights and speed shrink to a quarter, so heights 2 and 4 with speed 8
            // become 0.5, 1 and 2.
            lowerHeight *= distanceScale;
            heigherHeight *= distanceScale;
            swapSpeed *= distanceScale;
            // A zero vector counts as not given and becomes forward, so zero itself can't be
            // passed.
            if (raiseDirection == default(Vector3))
            {
                raiseDirection = Vector3.forward;
            }

            // Store constructor data
            this.lowerHeight = lowerHeight;
            this.heigherHeight = heigherHeight;
            this.swapSpeed = swapSpeed;
            this.places = places;
            this.solutions = solutions;
            this.raiseDirection = raiseDirection;
            this.disableOnSolved = disableOnSolved;

            // Setup swaps
            this.swaps = new List<Swap>(swapElements.Count);
            foreach(Element element in swapElements)
            {
                this.swaps.Add(new Swap(element, raiseDirection));
            }

            // Initial positions
            for(int i = 0; i < this.swaps.Count; i ++)
            {
                // initialPositions[i] is a place index for the i-th element, so it needs at least
                // as many entries as swapElements.
                this.swaps[i].snapToTarget(this.places[initialPositions[i]]);
            }

            // Setup state
            this.solved = false;
            this.enabled = false;
        }

        public bool isSolved()
        {
            return this.solved;
        }

        public void enable()
        {
            this.enabled = true;
        }

        /// <summary>
        /// Movement runs on every call, even before enable or after solving; input and the solution
        /// test run only while enabled and, with disableOnSolved set, unsolved. Returns solved from
        /// that branch and false otherwise, so with disableOnSolved the true result appears only on
        /// the call that finds it.
        /// </summary>
        public bool process()
        {
            // Update and move
            foreach (Swap swap in this.swaps)
            {
                swap.update(this.swapSpeed);
            }

            // Process game stuff when enabled
            if (this.enabled)
            {
                // Process puzzle if not disabling
                if (!this.disableOnSolved || !this.solved)
                {
                    // Process event: Up/TouchUp
                    // ==========================
                    if (LevelBase.currentEventType == InteractionEvent.Up)
                    {
                        foreach (Swap swap in this.swaps)
                        {
                            // Pressed?
                            if (swap.isFocused() && !swap.isAnimating())
                            {
                                // Start selection
                                if(this.selected == null)
                                {
                                    this.selected = swap;
                                    swap.setHeight(this.heigherHeight);
                                }
                                // Release selection
                                else if(this.selected == swap)
                                {
                                    this.selected = null;
                                    swap.setHeight(0);
                                }
                                // Swap them
                                else
                                {
                                    // The pressed piece rises only to lowerHeight while the
                                    // selected one stays at heigherHeight, so the two cross at
                                    // different offsets; both are then queued to drop to zero at
                                    // their new places.
                                    swap.setHeight(this.lowerHeight);
                                    swap.swapTargetsWith(this.selected);
                                    swap.setNextHeight(0);
                                    this.selected.setNextHeight(0);
                                    this.selected = null;
                                }
                            }
                        }
                    }

                    // Process event: Update
                    // ======================
                    if (LevelBase.currentEventType == InteractionEvent.Update && Time.deltaTime != 0)
                    {
                        // Test if solved
                        this.solved = false;
                        // solved is recomputed from scratch, so breaking the layout clears it
                        // again; the test is skipped when deltaTime is zero.
                        for (int solutionNumber = 0; solutionNumber < this.solutions.Count; solutionNumber ++)
                        {
                            
                            bool singleSolutionCorrect = true;
                            for (int elementNumber = 0; elementNumber < this.solutions[solutionNumber].Count; elementNumber ++)
                            {
                                // Only entries listed in the solution are checked; a piece raised
                                // beyond the 0.01 tolerance does not count as at its place.
                                // Example: solution [2, 0] needs swap 0 at places[2] and swap 1 at
                                // places[0].
                                if (!this.swaps[elementNumber].isAtElement(this.places[this.solutions[solutionNumber][elementNumber]]))
                                {
                                    singleSolutionCorrect = false;
                                }
                            }
                            // One more solution came out correct?
                            this.solved |= singleSolutionCorrect;
                        }
                    }
                    return this.solved;
                }
            }
            return false;
        }
    }
}
