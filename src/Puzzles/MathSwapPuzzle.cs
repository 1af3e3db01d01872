/*
 * Runs a puzzle in which valued pieces sit on places and the player swaps pairs until, for every
 * constraint, the values on its places add up to its target. On pointer-up events, `process` turns
 * clicks into selecting, deselecting or swapping pieces. On update frames it moves each piece and
 * checks the constraints again. Each `Swap` holds a queued target and height, and applies them one
 * at a time as it arrives, so a swapped piece travels while raised and then lowers. Nothing
 * happens until `enable` is called, and once `solved` is set, `process` does no further work.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Puzzles {
public class MathSwapPuzzle {

    private bool solved;

    private bool enabled;

    private float lowerHeight;

    private float heigherHeight;

    private float swapSpeed;

    private List<Swap> swaps;
    private List<Element> places;
    private List<MathSwapPuzzleConstraint> constraints;

    private Swap selected;

    public MathSwapPuzzle(List<Element> swapElements, List<int> swapValues, List<Element> places, List<int> initialPositions, List<MathSwapPuzzleConstraint> constraints, float lowerHeight, float heigherHeight, float swapSpeed) {
        // In AR mode both heights and the speed are cut to a quarter, so a lift of 2 becomes 0.5.
        float gameModeMulti = (PlayerSave.current.gameMode == GameMode.AR ? 0.25f : 1);
        lowerHeight *= gameModeMulti;
        heigherHeight *= gameModeMulti;
        swapSpeed *= gameModeMulti;
        this.lowerHeight = lowerHeight;
        this.heigherHeight = heigherHeight;
        this.swapSpeed = swapSpeed;
        this.places = places;
        this.constraints = constraints;
        swaps = new List<Swap>(swapElements.Count);
        for (var i = 0; i < swapElements.Count; i++) {
            swaps.Add(new Swap(swapElements[i], swapValues[i]));
            // `swapValues` and `initialPositions` are indexed in step with `swapElements`, and
            // each `initialPositions` entry is an index into `places`.
            swaps[i].setOrigin(places[initialPositions[i]]);
        }

        solved = false;
        enabled = false;
    }

    public bool isSolved() {
        return solved;
    }

    public void enable() {
        enabled = true;
    }

    public void process() {
        if (enabled && !solved) {
            if (LevelBase.currentEventType == InteractionEvent.Up) {
                foreach (Swap swap in swaps) {
                    // A piece that is still moving or has queued changes ignores clicks, so a swap
                    // cannot be started mid-animation.
                    if(swap.isFocused() && !swap.isAnimating()) {
                        if(selected == null) { //swap to selected
                            selected = swap;
                            swap.setHeight(heigherHeight);
                        }
                        else if(selected == swap) { //deselect
                            selected = null;
                            swap.setHeight(0);
                        }
                        else { //pick a different swap
                            // The clicked piece rises only to `lowerHeight` while the selected one
                            // stays at `heigherHeight`, so the two travel at different heights as
                            // they trade places.
                            swap.setHeight(lowerHeight);
                            swap.swapTargetsWith(selected);
                            // Both pieces queue height 0, which `update` applies only after each
                            // has reached its new place.
                            swap.setNextHeight(0);
                            selected.setNextHeight(0);
                            selected = null;
                        }
                    } 
                }
            }
            if (LevelBase.currentEventType == InteractionEvent.Update) {
                foreach (Swap swap in swaps) {
                    swap.update(swapSpeed);
                }
                if(Time.deltaTime != 0) { //Don't check for solution while the game is paused.
                    // `solved` starts as true and is cleared by the first constraint that has an
                    // empty place or the wrong sum.
                    solved = true;
                    foreach (MathSwapPuzzleConstraint constraint in constraints) {
                        var testResult = 0;
                        foreach (Element place in constraint.elements) {
                            // A piece counts as being in a place only when its position matches
                            // that place, so a raised or moving piece leaves the place empty and
                            // the check fails.
                            var testSwap = getSwapInPlace(place);
                            if(testSwap != null) {
                                testResult += testSwap.getValue();
                            }
                            else {
                                solved = false;
                                break;
                            }
                        }
                        if(testResult != constraint.value) {
                            solved = false;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first piece whose position matches the place, or null if none does.
    /// </summary>
    private Swap getSwapInPlace(Element place) {
        foreach(Swap swap in swaps){
            if(swap.isAtElement(place)) {
                return swap;
            }
        }
        return null;
    }

    /// <summary>
    /// A piece with a fixed value. Its current target and height decide where it is drawn to, and
    /// the queued pair is adopted in `update`.
    /// </summary>
    private class Swap {

        private Element element;
        private int value;
        private Element targetElement;
        private float height;
        private Element nextTarget;
        private float nextHeight;

        public Swap(Element element, int value) {
            this.element = element;
            this.value = value;
        }

        /// <summary>
        /// Places the piece on the target at once and drops any queued target.
        /// </summary>
        public void setOrigin(Element newTarget) {
            targetElement = newTarget;
            nextTarget = newTarget;
            element.gameObject.transform.position = newTarget.gameObject.transform.position;
        }

        public void setNextTarget(Element newTarget) {
            nextTarget = newTarget;
        }

        /// <summary>
        /// Also sets `nextHeight`, so no height change stays queued. It plays the `AudioTag`
        /// activate clips for a nonzero height and the reverse clips for zero.
        /// </summary>
        public void setHeight(float newHeight) {
            height = newHeight;
            nextHeight = newHeight;
            var tag = element.gameObject.GetComponent<AudioTag>();
            if(tag != null) {
                bool activateAll = false;
                LoadedAudioClip[] clips = null;
                if(height != 0) {
                    activateAll = tag.activate1.activateAll;
                    clips = tag.activate1.elements;
                }
                else {
                    activateAll = tag.activateRev1.activateAll;
                    clips = tag.activateRev1.elements;
                }
                if(clips != null && clips.Length > 0) {
                    if(activateAll) {
                        foreach(LoadedAudioClip clip in clips) {
                            Audio.playSound(clip, false, true, MixerGroup.SFX);
                        }
                    }
                    else {
                        Audio.playRandomSound(clips, false, false, MixerGroup.SFX);
                    }
                }
            }
        }

        public void setNextHeight(float newHeight) {
            nextHeight = newHeight;
        }

        public int getValue() {
            return value;
        }

        public bool isFocused() {
            return element.focused;
        }

        public void swapTargetsWith(Swap other) {
            // The other piece's current target is read before it is overwritten, so each piece
            // takes the other's settled place.
            var temp = other.targetElement;
            other.setNextTarget(targetElement);
            setNextTarget(temp);
        }

        public bool isAtElement(Element testElement) {
            return element.gameObject.transform.position == testElement.gameObject.transform.position;
        }

        public bool isAtTarget(){
            // The goal is the target place shifted along the piece's forward axis by `height`.
            // Unity's `Vector3` equality is approximate, not bitwise.
            return element.gameObject.transform.position == targetElement.gameObject.transform.position + element.gameObject.transform.forward * height;
        }

        public bool isAnimating() {
            return !isAtTarget() || nextHeight != height || (nextTarget != targetElement);
        }

        public void update(float moveSpeed) {
            // Only one queued change is applied per arrival, the target first and then the height.
            // For example, a piece swapped at height h moves to its new place at h, and on arrival
            // `setHeight(0)` lowers it.
            if(isAtTarget()) {
                if(targetElement != nextTarget) {
                    targetElement = nextTarget;
                }
                else if(height != nextHeight) {
                    setHeight(nextHeight);
                }
            }
            var targetPosition = targetElement.gameObject.transform.position + element.gameObject.transform.forward * height;
            // `MoveTowards` moves at most `deltaTime * moveSpeed` per frame and stops exactly on
            // the goal, which lets `isAtTarget` become true.
            element.gameObject.transform.position = Vector3.MoveTowards(
                element.gameObject.transform.position, 
                targetPosition,
                Time.deltaTime * moveSpeed);
        }
    }
}

/// <summary>
/// Lists the places whose pieces' values must sum to `value`.
/// </summary>
public class MathSwapPuzzleConstraint {
    public List<Element> elements;
    public int value;

    public MathSwapPuzzleConstraint(List<Element> elements, int value) {
        this.elements = elements;
        this.value = value;
    }
}
}
