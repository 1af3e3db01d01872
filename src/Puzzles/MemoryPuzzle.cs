/*
 * Runs a pair-matching game over flippable elements: pressing an element at rest plays its flip,
 * and at most two elements can be open at a time. When the second flip ends, both are played back
 * if their pair ids differ, or they are marked matched by setting their ids to -1. The puzzle
 * counts as solved once every id is -1, which each process call checks after enable.
 */
using UnityEngine;

namespace Puzzles{
public class MemoryPuzzle{
    private bool solved;
    private bool enabled;

    private int firstFlipedIndex;
    private int secondFlipedIndex;

    private Element[] elements;
    private int[] pairs;

    public MemoryPuzzle(Element[] elements, int[] pairs){
        solved = false;
        enabled = false;

        this.elements = elements;
        // The pairs array is kept by reference and overwritten with -1 as elements are matched.
        this.pairs = pairs;
        // A value of -1 means no element is flipped in that slot.
        firstFlipedIndex = -1;
        secondFlipedIndex = -1;
    }

    public bool isSolved(){
        return solved;
    }

    public void enable(){
        enabled = true;
    }

    public void process(){
        if(enabled && !solved){
            for(int i = 0; i < elements.Length; i++){
                // New flips are refused while two are open; isAtStart stops an element that is
                // already flipped or matched from being picked again.
                if(secondFlipedIndex == -1 && LevelBase.pressed(elements[i]) && LevelBase.isAtStart(elements[i]) && !LevelBase.isPlaying(elements[i])){
                    LevelBase.play(elements[i]);
                    if(firstFlipedIndex == -1){
                        firstFlipedIndex = i;
                    }else if(secondFlipedIndex == -1){
                        secondFlipedIndex = i;
                    }
                }
            }

            // Waits until the second flip has finished in its end state before comparing the pair.
            if(secondFlipedIndex != -1 && LevelBase.hasEnded(elements[secondFlipedIndex]) && LevelBase.isAtEnd(elements[secondFlipedIndex])){
                if(pairs[firstFlipedIndex] != pairs[secondFlipedIndex]){
                    // Turns both mismatched elements back toward their start state, using the same
                    // play options that the other puzzles use to return an element.
                    LevelBase.play(elements[firstFlipedIndex], 1.0f, -1, 0.0f, 0, -1, false, false);
                    LevelBase.play(elements[secondFlipedIndex], 1.0f, -1, 0.0f, 0, -1, false, false);
                }else{
                    pairs[firstFlipedIndex] = -1;
                    pairs[secondFlipedIndex] = -1;
                }
                firstFlipedIndex = -1;
                secondFlipedIndex = -1;
            }

            // With an empty pairs array nothing clears solved, so the puzzle is solved on the
            // first process call.
            solved = true;
            foreach(int element in pairs){
                if(element != -1){
                    solved = false;
                }
            }
        }
    }
}
}
