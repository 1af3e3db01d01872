/*
 * Turns mouse strokes into a trail on a plane at drawDistance in front of the camera, and when the
 * mouse is released it tests the trail against a list of gesture definitions, plays cast sounds,
 * and returns any match. Other code calls UpdateCustom every frame with whether drawing is active
 * and whether this is the stroke's first frame. autoDraw starts a scripted stroke that replays
 * stored points as a trail over time. While it runs, UpdateCustom ignores mouse input and returns
 * a gesture only at the end, and only when casting was not suppressed. Both modes share oldPos as
 * the last trail point and add points at the same even spacing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class TrailDrawer : MonoBehaviour {
    [SerializeField]
    private Trail trail;
    [SerializeField]
    private Camera mainCam;
    [SerializeField]
    private float drawDistance;
    [SerializeField]
    private float stepLength;
    /// <summary>
    /// The width and height scale the stored auto-draw points from autoDrawGesturePoints into this
    /// object's local space. The depth is used as the fixed z.
    /// </summary>
    private float autoDrawWidth = 0.05f;
    private float autoDrawHeight = 0.06f;
    private float autoDrawDepth = 0.05775545f;
    /// <summary>
    /// Length in seconds that a stored auto-draw stroke is divided into steps by.
    /// </summary>
    private float autoDrawTime = 1.5f;

    /// <summary>
    /// None means normal mouse drawing. Any other value means an auto-draw of that type is running.
    /// </summary>
    private GestureType autoDrawGesture;
    private Dictionary<GestureType, List<Vector2>> autoDrawGesturePoints;
    private float autoDrawTimer;
    private int autoDrawStep;
    /// <summary>
    /// Set on autoDraw so the first stroke point resets oldPos instead of linking to the previous
    /// trail.
    /// </summary>
    private bool autoDrawFirstFrame;
    private bool autoDrawCastSpellOnEnd;
    /// <summary>
    /// The last point added to the trail, in this object's local space. The spacing loops move it
    /// forward in fixed steps.
    /// </summary>
    private Vector3 oldPos;

    private List<Gesture> testGestures;
    /// <summary>
    /// Not null only while the looping drone sound started by mouse drawing is playing.
    /// </summary>
    SoundId magicDroneSoundId;


    private void Awake() {
        oldPos = transform.position;
        magicDroneSoundId = null;

        autoDrawGesture = GestureType.None;

        // The order of this list is the order UpdateCustom tests gestures in. Each entry pairs a
        // gesture type with its ordered steps and constructor settings.
        testGestures = new List<Gesture>();

        {
            // Each step sets direction, maxDelta, minRelativeLength and maxRelativeLength. Steps
            // are listed in the order they are drawn.
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 50f, maxDelta = 35f, minRelativeLength=0.35f, maxRelativeLength=0.65f },
                new GestureStep {direction = 310f, maxDelta = 35f, minRelativeLength=0.35f, maxRelativeLength=0.65f }
            };

            testGestures.Add(new Gesture(GestureType.Reveal, steps, 8, 4, 0.15f, Mathf.Infinity));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 310f, maxDelta = 35f, minRelativeLength=0.25f, maxRelativeLength=0.55f },
                new GestureStep {direction = 180f, maxDelta = 35f, minRelativeLength=0.1f, maxRelativeLength=0.35f },
                new GestureStep {direction = 50f, maxDelta = 35f, minRelativeLength=0.25f, maxRelativeLength=0.55f },
            };

            testGestures.Add(new Gesture(GestureType.Fire, steps, 8, 4, 0.15f, Mathf.Infinity));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 180f, maxDelta = 25f, minRelativeLength=0.2f, maxRelativeLength=0.45f },
                new GestureStep {direction = 270f, maxDelta = 25f, minRelativeLength=0.2f, maxRelativeLength=0.45f },
                new GestureStep {direction = 0f, maxDelta = 25f, minRelativeLength=0.2f, maxRelativeLength=0.45f }
            };

            testGestures.Add(new Gesture(GestureType.Unlock, steps, 8, 4, 0.15f, Mathf.Infinity));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 0f, maxDelta = 25f, minRelativeLength = 0.2f, maxRelativeLength = 0.45f },
                new GestureStep {direction = 225f, maxDelta = 35f, minRelativeLength= 0.3f, maxRelativeLength= 0.55f},
                new GestureStep {direction = 0f, maxDelta = 25f, minRelativeLength = 0.2f, maxRelativeLength = 0.45f },
            };

            testGestures.Add(new Gesture(GestureType.Freeze, steps, 8, 4, 0.15f, Mathf.Infinity));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 270f, maxDelta = 25f, minRelativeLength = 0.12f, maxRelativeLength = 0.35f },
                new GestureStep {direction = 0f, maxDelta = 25f, minRelativeLength = 0.06f, maxRelativeLength = 0.35f },
                new GestureStep {direction = 90f, maxDelta = 25f, minRelativeLength = 0.12f, maxRelativeLength = 0.35f },
                new GestureStep {direction = 0f, maxDelta = 25f, minRelativeLength = 0.06f, maxRelativeLength = 0.35f },
                new GestureStep {direction = 270f, maxDelta = 25f, minRelativeLength = 0.12f, maxRelativeLength = 0.35f }
            };

            testGestures.Add(new Gesture(GestureType.Force, steps, 8, 5, 0.2f, Mathf.Infinity));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 270f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.3f},
                new GestureStep {direction = 180f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.3f},
                new GestureStep {direction = 90f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.3f},
                new GestureStep {direction = 300f, maxDelta = 30f, minRelativeLength=0.05f, maxRelativeLength=0.25f},
                new GestureStep {direction = 60f, maxDelta = 30f, minRelativeLength=0.05f, maxRelativeLength=0.25f},
                new GestureStep {direction = 300f, maxDelta = 30f, minRelativeLength=0.05f, maxRelativeLength=0.25f},
                new GestureStep {direction = 60f, maxDelta = 30f, minRelativeLength=0.05f, maxRelativeLength=0.25f}
            };

            testGestures.Add(new Gesture(GestureType.TheKing, steps, 10, 3, 0.1f, 0.05f));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 90f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.2f},
                new GestureStep {direction = 180f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.2f},
                new GestureStep {direction = 90f, maxDelta = 20f, minRelativeLength=0.05f, maxRelativeLength=0.15f},
                new GestureStep {direction = 0f, maxDelta = 20f, minRelativeLength=0.2f, maxRelativeLength=0.4f},
                new GestureStep {direction = 90f, maxDelta = 20f, minRelativeLength=0.05f, maxRelativeLength=0.15f},
                new GestureStep {direction = 180f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.2f},
                new GestureStep {direction = 90f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.2f}
            };

            testGestures.Add(new Gesture(GestureType.TheRoad, steps, 10, 3, 0.1f, Mathf.Infinity));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 0f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.3f},
                new GestureStep {direction = 270f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.3f},
                new GestureStep {direction = 180f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.3f},
                new GestureStep {direction = 90f, maxDelta = 20f, minRelativeLength=0.08f, maxRelativeLength=0.3f},
                new GestureStep {direction = 0f, maxDelta = 20f, minRelativeLength=0.08f, maxRelativeLength=0.2f},
                new GestureStep {direction = 270f, maxDelta = 20f, minRelativeLength=0.05f, maxRelativeLength=0.1f},
            };

            testGestures.Add(new Gesture(GestureType.TheSea, steps, 10, 5, 0.2f, Mathf.Infinity));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 180f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.2f},
                new GestureStep {direction = 90f, maxDelta = 20f, minRelativeLength=0.05f, maxRelativeLength=0.3f},
                new GestureStep {direction = 315f, maxDelta = 25f, minRelativeLength=0.35f, maxRelativeLength=0.55f},
                new GestureStep {direction = 180f, maxDelta = 20f, minRelativeLength=0.1f, maxRelativeLength=0.2f},
                new GestureStep {direction = 90f, maxDelta = 45f, minRelativeLength=0.05f, maxRelativeLength=0.3f}
            };

            testGestures.Add(new Gesture(GestureType.TheButterfly, steps, 10, 5, 0.1f, 0.1f));
        }
        {
            List<GestureStep> steps = new List<GestureStep> {
                new GestureStep {direction = 270f, maxDelta = 20f, minRelativeLength=0.08f, maxRelativeLength=0.5f},
                new GestureStep {direction = 315f, maxDelta = 30f, minRelativeLength=0.08f, maxRelativeLength=0.2f},
                new GestureStep {direction = 180f, maxDelta = 20f, minRelativeLength=0.2f, maxRelativeLength=0.3f},
                new GestureStep {direction = 45f, maxDelta = 30f, minRelativeLength=0.08f, maxRelativeLength=0.2f},
                new GestureStep {direction = 90f, maxDelta = 20f, minRelativeLength=0.08f, maxRelativeLength=0.5f},
                new GestureStep {direction = 0f, maxDelta = 20f, minRelativeLength=0.05f, maxRelativeLength=0.15f}
            };

            testGestures.Add(new Gesture(GestureType.ThePotion, steps, 10, 5, 0.2f, 0.1f));
        }

        // Only Unlock, Reveal, Fire, Freeze and Force have stored points. Passing any other
        // non-None type to autoDraw makes the dictionary lookup in UpdateCustom throw
        // KeyNotFoundException. The points are consecutive corners, for example Unlock's (0.25,
        // 0.2) scales to (0.0125, 0.012) before the depth is added.
        autoDrawGesturePoints = new Dictionary<GestureType, List<Vector2>> {
            { GestureType.Unlock, new List<Vector2> {
                new Vector2 {x = 0.25f, y = 0.2f },
                new Vector2 {x = -0.25f, y = 0.2f },
                new Vector2 {x = -0.25f, y = -0.2f },
                new Vector2 {x = 0.25f, y = -0.2f }
            } },
            { GestureType.Reveal, new List<Vector2> {
                new Vector2 {x = -0.25f, y = -0.2f },
                new Vector2 {x = 0.0f, y = 0.2f },
                new Vector2 {x = 0.25f, y = -0.2f }
            } },
            { GestureType.Fire, new List<Vector2> {
                new Vector2 {x = -0.25f, y = 0.2f },
                new Vector2 {x = 0.25f, y = -0.2f },
                new Vector2 {x = -0.25f, y = -0.2f },
                new Vector2 {x = 0.25f, y = 0.2f }
            } },
            { GestureType.Freeze, new List<Vector2> {
                new Vector2 {x = -0.25f, y = 0.2f },
                new Vector2 {x = 0.25f, y = 0.2f },
                new Vector2 {x = -0.25f, y = -0.2f },
                new Vector2 {x = 0.25f, y = -0.2f }
            } },
            { GestureType.Force, new List<Vector2> {
                new Vector2 {x = -0.25f, y = 0.2f },
                new Vector2 {x = -0.25f, y = -0.2f },
                new Vector2 {x = 0.0f, y = -0.2f },
                new Vector2 {x = 0.0f, y = 0.2f },
                new Vector2 {x = 0.25f, y = 0.2f },
                new Vector2 {x = 0.25f, y = -0.2f }
            } }
        };
    }


    /// <summary>
    /// Returns None on every frame except two: the release frame in which a gesture matched, or the
    /// end of an auto-draw that may cast. fristDrawFrame is only read while isDrawing is true.
    /// </summary>
    public GestureType UpdateCustom(bool isDrawing, bool fristDrawFrame) {
        if (autoDrawGesture == GestureType.None) {
            // ReferenceEquals compares the reference itself and skips any == operator SoundId may
            // define. The drone starts once per stroke and stops on the first frame without
            // drawing.
            if (isDrawing && ReferenceEquals(magicDroneSoundId, null)) {
                magicDroneSoundId = Audio.playSound(Audio.lib.magicCastingDrone, true, false, MixerGroup.SFX);
            }

            if (!isDrawing && !ReferenceEquals(magicDroneSoundId, null)) {
                Audio.stopSound(magicDroneSoundId);
                magicDroneSoundId = null;
            }


            GestureType result = GestureType.None;

            if (isDrawing) {

                // The mouse position is scaled by CustomSizeRenderTarget.screenPercentage before
                // the ray is built. The point drawDistance along the ray is then converted to
                // local space, so trail points move with this object.
                Ray ray = mainCam.ScreenPointToRay(Input.mousePosition * CustomSizeRenderTarget.screenPercentage);
                Vector3 pointOnPlane = ray.origin + (ray.direction * drawDistance);

                pointOnPlane = transform.InverseTransformPoint(pointOnPlane);

                if (fristDrawFrame) {
                    // Resetting oldPos here keeps the spacing loop below from filling points in
                    // from where the last stroke ended.
                    oldPos = pointOnPlane;

                    trail.MoveTo(pointOnPlane, false);
                } else {
                    bool playedSound = false;

                    // The trail gets evenly spaced points stepLength * drawDistance apart. With
                    // drawDistance 2 and stepLength 0.05 the spacing is 0.1, so moving 0.35 in one
                    // frame adds points at 0.1, 0.2 and 0.3. The remaining 0.05 carries over
                    // because oldPos stays at the last point added. At most one sparkle sound
                    // plays per frame.
                    while ((pointOnPlane - oldPos).magnitude > stepLength * drawDistance) {
                        if (!playedSound) {
                            Audio.playRandomSound(Audio.lib.magicCastingSparkles);
                            playedSound = true;
                        }

                        Vector3 p = Vector3.MoveTowards(oldPos, pointOnPlane, stepLength * drawDistance);

                        trail.MoveTo(p);
                        oldPos = p;
                    }
                }
            } else {
                // Recognition runs only on the first frame after release, because the trail is
                // destroyed afterwards and later frames find it empty.
                if (!trail.isEmpty()) {
                    List<Vector2> drawnPoints = trail.GetPointsOnPlane();
                    List<Vector2> drawnPointsReverse = new List<Vector2>(drawnPoints);
                    // Each gesture is also tested against the reversed points, so a shape drawn
                    // end to start can still match.
                    drawnPointsReverse.Reverse();

                    bool success = false;

                    // There is no break: every gesture is tested. When several match, result keeps
                    // the last match in list order, and cast sounds can play for each match that
                    // equals the needed gesture.
                    foreach (Gesture testGesture in testGestures) {
                        bool gestureSuccess = testGesture.checkTrail(drawnPoints) || testGesture.checkTrail(drawnPointsReverse);

                        if (gestureSuccess) {
                            result = testGesture.getType();

                            Debug.Log(LevelBase.neededSpellGesture);

                            // A gesture that is recognised but not needed is still returned as
                            // result, yet success stays false and the fail sound plays.
                            if (LevelBase.neededSpellGesture == result) {
                                if (result == GestureType.Reveal) {
                                    success = true;
                                    for (int i = 0; i < Audio.lib.magicCastReveal.Length; i++) {
                                        Audio.playSound(Audio.lib.magicCastReveal[i], false, false, MixerGroup.SFX);
                                    }
                                } else if (result == GestureType.Unlock) {
                                    success = true;
                                    for (int i = 0; i < Audio.lib.magicCastUnlock.Length; i++) {
                                        Audio.playSound(Audio.lib.magicCastUnlock[i], false, false, MixerGroup.SFX);
                                    }
                                } else if (result == GestureType.Fire) {
                                    success = true;
                                    for (int i = 0; i < Audio.lib.magicCastFire.Length; i++) {
                                        Audio.playSound(Audio.lib.magicCastFire[i], false, false, MixerGroup.SFX);
                                    }
                                } else if (result == GestureType.Freeze) {
                                    success = true;
                                    for (int i = 0; i < Audio.lib.magicCastFreeze.Length; i++) {
                                        Audio.playSound(Audio.lib.magicCastFreeze[i], false, false, MixerGroup.SFX);
                                    }
                                } else if (result == GestureType.Force) {
                                    success = true;
                                    for (int i = 0; i < Audio.lib.magicCastForce.Length; i++) {
                                        Audio.playSound(Audio.lib.magicCastForce[i], false, false, MixerGroup.SFX);
                                    }
                                } else {
                                    success = true;
                                    for (int i = 0; i < Audio.lib.magicCastSecret.Length; i++) {
                                        Audio.playSound(Audio.lib.magicCastSecret[i], false, false, MixerGroup.SFX);
                                    }
                                }
                            }
                        }
                    }

                    if (!success) {
                        Audio.playSound(Audio.lib.magicCastFail, false, false, MixerGroup.SFX);
                    }

                    trail.Destroy();
                }
            }

            return result;
        } else {
            // Auto-draw replays the stored points no matter what isDrawing says.
            List<Vector2> points = autoDrawGesturePoints[autoDrawGesture];

            if (autoDrawStep < points.Count - 1) {
                // There are Count - 1 segments but stepTime uses Count. For 4 points, stepTime is
                // 1.5 / 4 = 0.375, so the three segments take about 1.125 s rather than 1.5 s.
                float stepTime = autoDrawTime / points.Count;

                Vector2 autoDrawPointA = points[autoDrawStep];
                Vector2 autoDrawPointB = points[autoDrawStep + 1];

                // Vector2.Lerp clamps t to [0, 1], so a frame where the timer runs past stepTime
                // stays on point B.
                Vector2 autoDrawResult = Vector2.Lerp(autoDrawPointA, autoDrawPointB, autoDrawTimer / stepTime);

                Vector3 autoDrawResult3D = new Vector3(autoDrawResult.x * autoDrawWidth, autoDrawResult.y * autoDrawHeight, autoDrawDepth);

                if (autoDrawFirstFrame) {
                    oldPos = autoDrawResult3D;

                    trail.MoveTo(autoDrawResult3D, false);
                } else {
                    bool playedSound = false;


                    // Scripted points use the same spacing as mouse drawing, so an auto-drawn
                    // trail looks like a hand-drawn one.
                    while ((autoDrawResult3D - oldPos).magnitude > stepLength * drawDistance) {
                        if (!playedSound) {
                            Audio.playRandomSound(Audio.lib.magicCastingSparkles);
                            playedSound = true;
                        }


                        Vector3 p = Vector3.MoveTowards(oldPos, autoDrawResult3D, stepLength * drawDistance);

                        trail.MoveTo(p);
                        oldPos = p;
                    }
                }
                autoDrawFirstFrame = false;
                autoDrawTimer += Time.deltaTime;
                // The overshoot is dropped, so each segment lasts at least stepTime and takes a
                // whole number of frames.
                if (autoDrawTimer > stepTime) {
                    autoDrawStep++;
                    autoDrawTimer = 0;
                }


                return GestureType.None;
            } else {
                // The finished scripted trail is not tested against gestures. Its type is returned
                // directly, or None when casting was suppressed. Clearing autoDrawGesture returns
                // the next call to mouse drawing.
                trail.Destroy();
                GestureType result = autoDrawGesture;
                autoDrawGesture = GestureType.None;
                if (autoDrawCastSpellOnEnd) {
                    return result;
                }

                return GestureType.None;
            }
        }
    }


    /// <summary>
    /// Ignored while another auto-draw is running. The trail is cleared so the replay starts from
    /// nothing. With supressSpellCast true, UpdateCustom returns None when the replay ends.
    /// </summary>
    public void autoDraw(GestureType targetGestureType, bool supressSpellCast = false) {
        if (autoDrawGesture == GestureType.None) {
            trail.Destroy();
            autoDrawTimer = 0f;
            autoDrawStep = 0;
            autoDrawFirstFrame = true;
            autoDrawCastSpellOnEnd = !supressSpellCast;
            autoDrawGesture = targetGestureType;
        }
    }


    /// <summary>
    /// None unless an auto-draw is in progress.
    /// </summary>
    public GestureType getAutoDrawGesture() {
        return autoDrawGesture;
    }
}
