/*
 * Lets the player swap tiles between places by tapping them, and checks sums of tile values. Each
 * Swap wraps one tile, parents it under its place and animates it through queued stages: a change
 * of place first, then a change of height along raiseDirection. On Up events, tapping a focused
 * idle tile selects it, deselects it, or swaps it with the current selection. Empty tiles can
 * receive a swap but cannot be selected first. On Update events every tile moves, and the puzzle
 * is solved when each constraint's places all hold resting tiles whose values add up to its value.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Puzzles{
public class SwapWithEmptiesAndMathPuzzle{
    private class Swap{
        private Element element;
        private int value;
        private bool empty;
        /// <summary>
        /// targetElement is the place the tile is moving toward now; nextTarget is the one queued
        /// after it arrives.
        /// </summary>
        private Element targetElement;
        private float height;
        private Vector3 raiseDirection;
        private Element nextTarget;
        /// <summary>
        /// height is the current raise along raiseDirection; nextHeight is applied after any queued
        /// move.
        /// </summary>
        private float nextHeight;

        public Swap(Element element, Vector3 raiseDirection, int value, bool empty){
            this.element = element;
            this.value = value;
            this.raiseDirection = raiseDirection;
            this.empty = empty;
        }

        /// <summary>
        /// Places the tile on a place at once with no queued move, and parents it there.
        /// </summary>
        public void setOrigin(Element newTarget){
            targetElement = newTarget;
            nextTarget = newTarget;
            element.gameObject.transform.position = newTarget.gameObject.transform.position;
            element.gameObject.transform.SetParent(newTarget.gameObject.transform);
        }

        public void setNextTarget(Element newTarget){
            nextTarget = newTarget;
        }

        /// <summary>
        /// Applies the height now and plays the tile's raise clips for a nonzero height or its
        /// lowering clips for zero; activateAll plays every clip, otherwise one random clip is
        /// played.
        /// </summary>
        public void setHeight(float newHeight){
            height = newHeight;
            nextHeight = newHeight;
            AudioTag audio = element.gameObject.GetComponent<AudioTag>();
            if(audio != null){
	            bool activateAll = false;
	            LoadedAudioClip[] clips = null;
	            if(height != 0.0f){
	            	activateAll = audio.activate1.activateAll;
	            	clips = audio.activate1.elements;
	            }else{
	            	activateAll = audio.activateRev1.activateAll;
	            	clips = audio.activateRev1.elements;
	            }
	            if(clips != null && clips.Length > 0){
	                if(activateAll){
	                    foreach(LoadedAudioClip clip in clips){
	                        Audio.playSound(clip, false, true, MixerGroup.SFX);
	                    }
	                }else{
	                    Audio.playRandomSound(clips, false, false, MixerGroup.SFX);
	                }
	            }
            }
        }

        public void setNextHeight(float newHeight){
            nextHeight = newHeight;
        }

        public int getValue(){
            return value;
        }

        public bool isFocused(){
            return element.focused;
        }

        /// <summary>
        /// Only queues the exchange; each tile's targetElement changes when update sees it arrive
        /// at its current target.
        /// </summary>
        public void swapTargetsWith(Swap other){
            Element otherNewTarget = other.targetElement;
            other.setNextTarget(targetElement);
            setNextTarget(otherNewTarget);
        }

        public bool isAtElement(Element testElement){
            // Uses an exact match, so a raised tile or one still moving does not count as in the
            // place when raiseDirection is nonzero.
            return element.gameObject.transform.position == testElement.gameObject.transform.position;
        }

        public bool isAtTarget(){
            // The raise offset is rotated by the tile's own rotation, so raiseDirection is given
            // in the tile's local axes.
            return element.gameObject.transform.position == targetElement.gameObject.transform.position + (element.gameObject.transform.rotation * raiseDirection * height);
        }

        public bool isAnimating(){
            // A tile is idle only when it has settled and nothing is queued.
            return !isAtTarget() || nextHeight != height || nextTarget != targetElement;
        }

        public bool isEmpty(){
            return empty;
        }

        /// <summary>
        /// Advances one stage per arrival: a pending place change is taken first, and a height
        /// change only when no move is pending, so a swapped tile travels at its raised height and
        /// drops afterwards.
        /// </summary>
        public void update(float moveSpeed){
            if(isAtTarget()){
                if(targetElement != nextTarget){
                    targetElement = nextTarget;
                    element.gameObject.transform.SetParent(targetElement.gameObject.transform);
                }else if(height != nextHeight){
                    setHeight(nextHeight);
                }
            }

            Vector3 elevatedTarget = targetElement.gameObject.transform.position + (element.gameObject.transform.rotation * raiseDirection * height);

            element.gameObject.transform.position = Vector3.MoveTowards(element.gameObject.transform.position, elevatedTarget, Time.deltaTime * moveSpeed);
        }
    }

    private bool solved;
    private bool enabled;
    private bool disableOnSolved;

    private float lowerHeight;
    private float heigherHeight;
    private float swapSpeed;
    private List<Swap> swaps;
    private List<Element> places;
    private List<MathSwapPuzzleConstraint> constraints;
    private Swap selected;

    /// <summary>
    /// With the default zero raiseDirection, heights add no offset but still drive the stages and
    /// sounds.
    /// </summary>
    public SwapWithEmptiesAndMathPuzzle(List<Element> swapElements, List<Element> places, List<bool> empties, List<MathSwapPuzzleConstraint> constraints, List<int> swapValues, List<int> initialPositions, float lowerHeight, float heigherHeight, float swapSpeed, Vector3 raiseDirection = new Vector3(), bool disableOnSolved = true){
        // In AR mode both heights and the swap speed are scaled to a quarter.
        float gameModeMulti = PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1.0f;
        lowerHeight *= gameModeMulti;
        heigherHeight *= gameModeMulti;
        swapSpeed *= gameModeMulti;
        this.lowerHeight = lowerHeight;
        this.heigherHeight = heigherHeight;
        this.swapSpeed = swapSpeed;
        this.places = places;
        this.constraints = constraints;
        this.disableOnSolved = disableOnSolved;

        swaps = new List<Swap>(swapElements.Count);
        // All input lists are read at the same index i; initialPositions[i] indexes places.
        for(int i = 0; i < swapElements.Count; i++){
            swaps.Add(new Swap(swapElements[i], raiseDirection, swapValues[i], empties[i]));
            swaps[i].setOrigin(places[initialPositions[i]]);
        }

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
        // With disableOnSolved false, input and movement keep running after a solution, and solved
        // can become false again.
        if(enabled && (!disableOnSolved || !solved)){
            if(LevelBase.currentEventType == InteractionEvent.Up){
                foreach(Swap swap in swaps){
                    if(swap.isFocused() && !swap.isAnimating()){
                        // Only non-empty tiles can be selected; an empty tile can only be the
                        // second tile of a swap.
                        if(selected == null && !swap.isEmpty()){
                            selected = swap;
                            swap.setHeight(heigherHeight);
                        }else if(selected == swap){
                            selected = null;
                            swap.setHeight(0.0f);
                        }else if(selected != null){
                            // The second tile lifts to lowerHeight at once, the two exchange
                            // places at their current heights, and both then drop to zero.
                            swap.setHeight(lowerHeight);
                            swap.swapTargetsWith(selected);
                            swap.setNextHeight(0.0f);
                            selected.setNextHeight(0.0f);
                            selected = null;
                        }
                    }
                }
            }

            if(LevelBase.currentEventType == InteractionEvent.Update){
                foreach(Swap swap in swaps){
                    swap.update(swapSpeed);
                }
                // Skipped when deltaTime is zero, for example while time is paused, so solved
                // keeps its last value.
                if(Time.deltaTime != 0.0f){
                    solved = true;
                    // solved is cleared by the first constraint with an empty place or a wrong
                    // total; with no constraints it stays true. A constraint over two places with
                    // value 7 passes when the tiles there are worth 3 and 4.
                    foreach(MathSwapPuzzleConstraint constraint in constraints){
                        int rowTotal = 0;
                        foreach(Element element in constraint.elements){
                            Swap swap = getSwapInPlace(element);
                            if(swap != null){
                                rowTotal += swap.getValue();
                            }else{
                                solved = false;
                                break;
                            }
                        }
                        if(rowTotal != constraint.value){
                            solved = false;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first tile resting exactly on the place, or null.
    /// </summary>
    private Swap getSwapInPlace(Element place){
        foreach(Swap swap in swaps){
            if(swap.isAtElement(place)){
                return swap;
            }
        }
        return null;
    }

}
}
