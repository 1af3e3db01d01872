using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A gesture is an ordered list of direction steps; a trail matches when each step is found in
/// order and the leftover off-direction movement stays within the error limits.
/// </summary>
public class Gesture
{
    private List<GestureStep> steps;    // the sequence of directions to perform
    private GestureType gestureType;    // thr type of gesture

    private int minSteps;               // the minimum amount of steps needed
    private int absoluteMaxError;       // maximum absolute number of errors tolerated
    private float relativeMaxError;     // maximum relative rate of errors tolerated within the gesture
    private float maxRelativeStartToEndDistance;    //maximum relative distance from first point to last point 

    // constructor for a gesture, need type and steps, rest has default values 
	public Gesture(GestureType type, List<GestureStep> steps,  int minSteps = 10, int absoluteMaxError = 3, float relativeMaxError = 0.1f, float maxRelativeStartToEndDistance = Mathf.Infinity)
    {
        this.steps = steps;
        this.gestureType = type;
        this.minSteps = minSteps;
        this.absoluteMaxError = absoluteMaxError;
        this.relativeMaxError = relativeMaxError;
        this.maxRelativeStartToEndDistance = maxRelativeStartToEndDistance;
    }

    // check if the gesture trail corresponds to a gesture
    public bool checkTrail(List<Vector2> trailPoints)
    {
        // calculate all angles from the points that are on the plane
        // for the gesture trail
        List<float> trailAngles = new List<float>(trailPoints.Count - 1);
        for (int i = 1; i < trailPoints.Count; i++)
        {
            // get the direction the trail is facing towards ( up/down /left right)
            float angle = Vector2.SignedAngle(Vector2.right, trailPoints[i] - trailPoints[i - 1]);
            // SignedAngle gives -180..180; wrapping to 0..360 lets it be compared with the step
            // direction, which is wrapped the same way.
            trailAngles.Add(Mathf.Repeat(angle, 360f));
        }

        // declare interables to keep track of the points
        // and the total match rate of the gesture
        int trailPointIter = 0;
        int totalMatchRate = 0;
        int countedEnd = 0;

        // iterate over all gesture steps
        foreach (GestureStep step in steps)
        {
            int stepMatchRate = 0;
            bool stepInProgress = false;
            bool stepCompleted = false;

            // iterate over all trail points starting from the last point where
            // the previous gesture was completed
            for (; trailPointIter < trailAngles.Count; trailPointIter++)
            {
                float angle = trailAngles[trailPointIter];
                float stepAngle = Mathf.Repeat(step.direction, 360f);

                // calculate the absolute difference in direction between the current trailpoint
                // and the direction it should be in
                float angleDifference = 180f - Mathf.Abs(Mathf.Abs(angle - stepAngle) - 180f);

                // A segment only counts when strictly under maxDelta; off-direction segments
                // before the step starts are skipped and neither end nor count toward it.
                if (angleDifference < step.maxDelta)
                {
                    // the movement takes part in the gesture, activate the step and accept the movement
                    // as part of the totoal matchrate of the gesture
                    stepInProgress = true;
                    stepMatchRate++;
                }
                else if (stepInProgress)
                {
                    // the end of a part of the gesture has been reached
                    stepCompleted = true;
                    break;
                }
            }

            // If the loop ran out of points without a break, this equals trailAngles.Count and the
            // step still passes when its length fits.
            int stepEndLocation = trailPointIter;
            // Lengths are relative to the whole trail, e.g. 0.2 of 50 segments needs at least 10
            // matching segments.
            int stepMinLength = Mathf.RoundToInt(step.minRelativeLength * trailAngles.Count);
            int stepMaxLength = Mathf.RoundToInt(step.maxRelativeLength * trailAngles.Count);
            if (stepMatchRate >= stepMinLength && stepMatchRate <= stepMaxLength)
            {
                // the step reaches the minimum required length and the maximimum allowed length,
                // accept it and move to the next gesture step

                // move back to the last point needed for the minimum length of this step
                trailPointIter = stepEndLocation - (stepMatchRate - stepMinLength);

                // add all correct movements for this step to the total matchrate of the gesture,
                // but only movements in the required direction and none an earlier step counted!
                totalMatchRate += Mathf.Clamp(stepEndLocation - countedEnd, 0, stepMatchRate);
                countedEnd = Mathf.Max(countedEnd, stepEndLocation);
            }
            else
            {
                // the step is not long enough, this trail is not a valid match
                return false;
            }
        }

        // calculate the maximum allowed absolute amount of non matching tollerated based on the absolute
        // maxError and the relative maxError

        int maxMissedRecognition = System.Math.Max(absoluteMaxError, Mathf.RoundToInt(relativeMaxError * trailAngles.Count));

        if (totalMatchRate < minSteps)
        {
            // the trail is too short to match, return;
            return false;
        }
        else if (trailAngles.Count - totalMatchRate > maxMissedRecognition)
        {
            // the trail recognized too many non gesture movements, invalid match
            return false;
        }

        // calculate the maximum allowed relative start to finish distance
        if (trailPoints.Count >= 2)
        {
            float averageDist = 0f;
            for (int i = 1; i < trailPoints.Count; i++)
                averageDist += Vector2.Distance(trailPoints[i - 1], trailPoints[i]) / trailAngles.Count;
            // Start-to-end distance as a fraction of the estimated trail length; a closed shape
            // gives near 0, a straight line near 1.
            float startToEndDistance = Vector2.Distance(trailPoints[0], trailPoints[trailPoints.Count - 1]) / (averageDist * trailAngles.Count);

            if (startToEndDistance > maxRelativeStartToEndDistance)
            {
                return false;
            }
        }

        // all performed steps are valid, the player completed the gesture
        return true;
    }

    public GestureType getType()
    {
        return gestureType;
    }
}
