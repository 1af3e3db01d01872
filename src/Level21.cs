/*
 * Runs one puzzle level as a set of small state machines that share static fields. init clears
 * that state, registers items, zoom cameras and click areas, and builds the coin swap puzzle.
 * processEvent is then called for each interaction event and steps every sub-puzzle in a fixed
 * order. Stages hand progress on through inventory items: the pinball coin opens the coin levers,
 * whose three squares open the button, eye and four-box puzzles, and those yield eye parts, the
 * key, the cross and, through the force spell, the spring for the second pinball. setCurrentPuzzle
 * maps the first unfinished stage to Game.currentPuzzle, and ball physics advances only on Update
 * events.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Puzzles;

/// <summary>
/// All state is static, so the level keeps one copy of its progress. init must run before the first
/// processEvent, so that buttonsSolved and buttonSwap exist and progress from a previous run is
/// cleared.
/// </summary>
public class Level21 : LevelBase21 {
    /// <summary>
    /// Stage flags, each set once a step is done. setCurrentPuzzle reads them and the process
    /// methods use them to stop running finished stages. init sets each one back to false.
    /// </summary>
    static bool didEyesPlacedSolved = false;
    static bool eyeBoxRotationSolved = false;
    static bool buttonBoxRotatedSolved = false;
    static bool fourBoxRotateSolved = false;
    static bool didTakeAllSquares = false;
    static bool pinball1Solved = false;
    static bool pinball1CoinPickedUp = false;
    static bool hintLeversSolved = false;
    static bool pinball2Solved = false;
    static bool pinball2EyePartPickedUp = false;
    static bool coinLeversSolved = false;
    static bool springCreateSolved = false;
    static bool buttonBoxSolved = false;
    static bool eyeBoxSolved = false;
    static bool fourBoxSolved = false;
    static bool noteDoorOpened = false;

    /// <summary>
    /// Ball speeds are in track units per second, positive toward the end of the track: on each
    /// Update, offset moves the ball's current by speed times Time.deltaTime. The InitialSpeed
    /// values hold the launch speed captured when the spring lever is released, until the lever has
    /// returned and the ball can take it.
    /// </summary>
    static float ball1Speed = 0;
    static float ball1InitialSpeed = 0;
    static float ball2Speed = 0;
    static float ball2InitialSpeed = 0;
    /// <summary>
    /// Gravity lowers speed by ballGravity each second while the ball is away from the start. The
    /// spring constant turns lever travel into launch speed. The bounce factor is the share of
    /// speed kept on each bounce at the start. After a bounce, a speed below the stop limit is set
    /// to zero so the ball comes to rest.
    /// </summary>
    static float ballGravity = 8;
    static float ballSpringConstant = 4;
    static float ballBounceFactor = .4f;
    static float ballStopSpeedLimit = .1f;

    /// <summary>
    /// One entry per coin lever, indexed like leverCoin_List, leversItem_List, squarePickup_List
    /// and itemSquare_List. An entry becomes true once that square is taken, so the square is not
    /// shown again.
    /// </summary>
    static bool[] squareTaken = new bool[] { false, false, false };
    /// <summary>
    /// Solved state of the four field buttons in the four-box puzzle. It stays null until init
    /// allocates it, so processFourBox depends on init having run.
    /// </summary>
    static bool[] buttonsSolved = null;

    /// <summary>
    /// Seconds until the next eye blink. It runs below zero during a blink and is reset to a random
    /// 3 to 10 seconds once the blink's 0.2 seconds have passed.
    /// </summary>
    static float blinkTimer = 0;

    /// <summary>
    /// Coin swap puzzle inside the button box. It is built in init, enabled when the box turns, and
    /// processed on each event while the box is fully open.
    /// </summary>
    static SwapWithEmptiesAndMathPuzzle buttonSwap;
    /// <summary>
    /// Limits the new-spell notice to one showing per init.
    /// </summary>
    static bool showedSpellLearned = false;
    
    public static void init() {
        initBase();
        initLevel();

        initCageRotation(rotatorCage);

        // The three placed-gem elements are ordered to match the gem indices 0, 1 and 2 that
        // processGems passes to pickupGem.
        initGems(gemList, gem1ZoomList, new Element[] { gem1Placed, gem2Placed, gem3Placed });

        initKey(keySolved);



        // Pickup elements and inventory items are parallel arrays paired by index. The wand has no
        // pickup element, so its slot holds null, and processEvent hands the wand out directly
        // instead.
        initItems(new Element[] { null, KeyPickupArea, coinPickupMain, squarePickup_1, squarePickup_2, squarePickup_3, crossPickup, springMade, eye1Part, eye2Part },
            new Element[] { 
                itemWand,
                itemKey,
                itemDragonCoin,
                itemSquare_1, 
                itemSquare_2,
                itemSquare_3,
                itemCross,
                itemSpring,
                itemEye1,
                itemEye2
            }
            );




        // Each zoom area is tied to the camera it switches to. camWholeCage has no area of its own
        // and is the camera passed to the cage door step at the end.
        registerZoomArea(fourBoxZoom, camFourBox);
        registerZoomArea(fourBoxZoom, camFourBox);
        registerZoomArea(machineZoom, camMachine);
        registerZoomArea(eyeZoom, camEye);

        registerZoomArea(spring1Zoom, camSpring1);

        registerZoomArea(spring2Zoom, camSpring2);

        registerZoomArea(hintZoom, camHintCubes);

        registerZoomArea(buttonsZoom, camButtons);

        registerZoomArea(gem2Zoom, camGem2);
        registerZoomArea(gem3Zoom, camGem3);

        registerZoomArea(secretNoteZoom, camSecretNote);

        registerZoomArea(doorZoom, camDoor);

        registerZoomArea(null, camWholeCage);

        // These static flags keep their values from a previous run of the level, so each one is
        // cleared here before play starts.
        didEyesPlacedSolved = false;
        eyeBoxRotationSolved = false;
        buttonBoxRotatedSolved = false;
        fourBoxRotateSolved = false;
        didTakeAllSquares = false;
        pinball1Solved = false;
        pinball1CoinPickedUp = false;
        hintLeversSolved = false;
        pinball2Solved = false;
        pinball2EyePartPickedUp = false;
        coinLeversSolved = false;
        springCreateSolved = false;
        buttonBoxSolved = false;
        eyeBoxSolved = false;
        fourBoxSolved = false;
        ball1Speed = 0;
        ball1InitialSpeed = 0;
        ball2Speed = 0;
        ball2InitialSpeed = 0;
        
        if(PlayerSave.current.gameMode == GameMode.AR) {
            ballGravity /= .25f;
            ballSpringConstant /= .25f;
            ballStopSpeedLimit /= .25f;
        }

        // A fresh array on each init, all false, with one slot per field button.
        buttonsSolved = new bool[ 4 ];
        
        squareTaken = new bool[] { false, false, false };

        // The first blink comes 3 to 10 seconds after init.
        blinkTimer = UnityEngine.Random.Range( 3f, 10f );

        // addition and col hold 24 entries each, one per position of the swap puzzle, and col is 1
        // exactly where addition is false.
        List<bool> addition = new List<bool>() {
            true, true, false, true, true, false, true, true, false, true, false, false, false, false, false, false, true, false, false, false,
            true, false, false, false
        };
        List<int> col = new List<int>() {
            0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 1, 1, 1, 1, 1, 1, 0, 1, 1, 1, 
            0, 1, 1, 1
        };

        

        // Four constraints, each a group of eight empties with a target value for the puzzle. The
        // fourth group reuses empties 10 and 14 from the first, 11 and 15 from the second, and 17
        // to 20 from the third, so those positions belong to two groups.
        List<MathSwapPuzzleConstraint> constraints =
            new List<MathSwapPuzzleConstraint>() {

                new MathSwapPuzzleConstraint(
                    new List<Element>() {
                        empCoinSmalls_01,
                        empCoinSmalls_03,
                        empCoinSmalls_04,
                        empCoinSmalls_07,
                        empCoinSmalls_09,
                        empCoinSmalls_10,
                        empCoinSmalls_13,
                        empCoinSmalls_14
                    },
                    4
                ),

                new MathSwapPuzzleConstraint(
                    new List<Element>() {
                        empCoinSmalls_02,
                        empCoinSmalls_05,
                        empCoinSmalls_06,
                        empCoinSmalls_08,
                        empCoinSmalls_11,
                        empCoinSmalls_12,
                        empCoinSmalls_15,
                        empCoinSmalls_16
                    },
                    5
                ),

                new MathSwapPuzzleConstraint(
                    new List<Element>() {
                        empCoinSmalls_17,
                        empCoinSmalls_18,
                        empCoinSmalls_19,
                        empCoinSmalls_20,
                        empCoinSmalls_21,
                        empCoinSmalls_22,
                        empCoinSmalls_23,
                        empCoinSmalls_24
                    },
                    6
                ),

                new MathSwapPuzzleConstraint(
                    new List<Element>() {
                        empCoinSmalls_10,
                        empCoinSmalls_11,
                        empCoinSmalls_14,
                        empCoinSmalls_15,
                        empCoinSmalls_17,
                        empCoinSmalls_18,
                        empCoinSmalls_19,
                        empCoinSmalls_20
                    },
                    6
                )

            };

        // The click and empty lists are passed as new List copies, so the puzzle holds lists
        // separate from coinSmallsClicks_List and empCoinSmalls_List. The index list holds each
        // value from 0 to 23 exactly once.
        buttonSwap = new SwapWithEmptiesAndMathPuzzle(
            new List<Element>( coinSmallsClicks_List ),
            new List<Element>( empCoinSmalls_List),
            addition,
            constraints,
            col,
            new List<int>() { 21, 9, 13, 7, 19, 5, 4, 10, 16, 14, 2, 8, 20, 11, 22, 17, 0, 15, 1, 3, 23, 18, 6, 12},
            .015f,
            .03f,
            .25f,
            -Vector3.right,
            true
        );

        if(PlayerSave.current.gameMode == GameMode.AR) {
            ballGravity *= .25f;
            ballSpringConstant *= .25f;
            ballStopSpeedLimit *= .25f;
        }

        // Glow and hint elements start with their material targets at 1. castForceHint starts
        // fully shown and is played back to its start when the force spell is cast with the cross
        // in place.
        castForceHint.animateSpellHintFade = true;
        castForceHint.current = 1;
        hintSqrButtonGlow_1.animateMaterialTo = 1;
        hintSqrButtonGlow_2.animateMaterialTo = 1;
        hintSqrButtonGlow_3.animateMaterialTo = 1;
        hintSqrButtonGlow_4.animateMaterialTo = 1;
        lightsHint_1.animateMaterialTo = 1;
        lightsHint_2.animateMaterialTo = 1;
        lightsHint_3.animateMaterialTo = 1;
        lightsHint_4.animateMaterialTo = 1;
        lightsHint_5.animateMaterialTo = 1;
        lightsHint_6.animateMaterialTo = 1;
        mainButtonsGlow_1.animateMaterialTo = 1;
        mainButtonsGlow_2.animateMaterialTo = 1;
        mainButtonsGlow_3.animateMaterialTo = 1;
        mainButtonsGlow_4.animateMaterialTo = 1;
        fieldButtonsGlow_1.animateMaterialTo = 1;
        fieldButtonsGlow_2.animateMaterialTo = 1;
        fieldButtonsGlow_3.animateMaterialTo = 1;
        fieldButtonsGlow_4.animateMaterialTo = 1;
        fieldGlow_1.animateMaterialTo = 1;
        fieldGlow_2.animateMaterialTo = 1;
        fieldGlow_3.animateMaterialTo = 1;
        fieldGlow_4.animateMaterialTo = 1;
        fieldGlowButtons_1.animateMaterialTo = 1;
        fieldGlowButtons_2.animateMaterialTo = 1;
        fieldGlowButtons_3.animateMaterialTo = 1;
        fieldGlowButtons_4.animateMaterialTo = 1;


        // Each element is paired with the click area that drives it.
        setArea( leverSpring1, leverSpring1Zoom );
        setArea( leverSpring2, leverSpring2Zoom );
        setArea( Key, KeyPickupArea );
        setArea( gem2Rotator, gem2RotatorClick );
        setArea( gem1, gem1Zoom1 );
        setArea( gem2, gem1Zoom2 );
        setArea( gem3, gem1Zoom3 );
        setArea( leverCoin_1, leverCoinClick_1 );
        setArea( leverCoin_2, leverCoinClick_2 );
        setArea( leverCoin_3, leverCoinClick_3 );
        setArea( springMade, springMadeZoom );

        // Pickups and placed pieces start hidden or unusable. The process methods show or enable
        // each one when its step is reached.
        setVisible( squarePickup_1, false, playSound: false );
        setVisible( squarePickup_2, false, playSound: false );
        setVisible( squarePickup_3, false, playSound: false );

        eye1Part.usable = false;
        crossPickup.usable = false;
        setVisible( springMade, false, playSound: false );
        coinPickupMain.usable = false;
        setVisible( numberHint_1, false, playSound: false );
        setVisible( numberHint_2, false, playSound: false );
        setVisible( numberHint_3, false, playSound: false );
        setVisible( numberHint_4, false, playSound: false );
        Key.usable = false;

        setVisible( crossPlaced, false, playSound: false );
        setVisible( eye1Placed, false, playSound: false );
        setVisible( eye2Placed, false, playSound: false );
        setVisible( mainCoinPlaced, false, playSound: false );
        setVisible( fourSquarePlaced, false, playSound: false );
        setVisible( eyeSquarePlaced, false, playSound: false );
        setVisible( buttonsSquarePlaced, false, playSound: false );
        setVisible( spring2Placed, false, playSound: false );
        eye2Part.usable = false;


        noteSecret.usable = false;
        gem2.usable = false;
        gem3.usable = false;
        noteDoorOpened = false;

        // The note is made unusable before initNote runs. processSecretNote enables it once the
        // note doors are half open.
        initNote(noteSecret);

        showedSpellLearned = false;
    }

    /// <summary>
    /// Called for each interaction event. Every sub-puzzle's process method runs each time and is
    /// guarded by its own flags, so one event can advance several stages.
    /// </summary>
    public static void processEvent(InteractionEvent type) {
        // Stored so the process methods can tell Update events, which advance ball physics, apart
        // from input events.
        currentEventType = type;
        
        // The wand is given silently on every event while nothing is selected, so the player
        // always holds it; once in the inventory it is not added again.
        takeItem(null, itemWand, emptyHanded: true, playSound: false);
        
        //greetings/intro
        processCagePlaceAnimationNew(helloCageList, topMask, cageBlack, CageBaseEmpty, hiddenBase);
        processCageBaseRotationNew(rotatorCage, baseRotationCollider);

        //first mini game
        processPinball1();

        //hint puzzle to show all pieces
        processHintLevers();
        
        processPinball2();
        
        processCoinLevers();

        // The button, eye and four-box stages each accept any of the three squares, so the player
        // can fill the three slots in any order.
        processButtonBox();

        processEyeBox();

        processFourBox();
        
        //gem unlock
        processGems();

        //secret note unlock and pickup
        processSecretNote();

        processNewSpellLearned();
        
        //happens after everything has been done
        processCageDoorKeyNew( keySolved, itemKey, new Element[] { doorCage }, keyHole, new Element[] { }, camWholeCage, -1.8f, .95f, emptyFinishedParticles.gameObject.transform.GetComponentInChildren<ParticleSystem>() );

        // Runs last so the reported puzzle index reflects every flag set during this event.
        setCurrentPuzzle();

    }

    /// <summary>
    /// Handles a spring-launched ball on a track. The lever can only be pulled while the ball rests
    /// at the start, and releasing it records a launch speed. The ball takes that speed once the
    /// lever has sprung back, then moves, falls back under gravity and bounces on Update. Hitting
    /// the end presses buttonBall1 and raises spring1Mover, which exposes the coin.
    /// </summary>
    static void processPinball1() {
        if(!pinball1Solved) {
            // Dragging is only offered while the ball sits at the start with no speed, so the
            // lever cannot be pulled while the ball is in flight.
            if(isAtStart( ball1, 0 ) && ball1Speed == 0) {
                dragLinear(leverSpring1, -1, false, false);
            }

            // Compresses the spring with the lever: a lever current of 0 leaves the z scale at 1,
            // and a current of 1 halves it to 0.5.
            Vector3 scale = spring1.gameObject.transform.localScale;
            scale.z = 1 - leverSpring1.current / 2;
            spring1.gameObject.transform.localScale = scale;

            ball1Ground.gameObject.transform.position = Empty.gameObject.transform.position;
            
            // On release the lever springs back at speed 15. The launch speed is taken now, before
            // playback lowers current; for example, a lever at 0.8 with a spring constant of 4
            // gives 3.2.
            if(!leverSpring1.focused && !isAtStart(leverSpring1) && !isPlaying( leverSpring1 )) {
                play( leverSpring1, 15, -1, 0, 0, -1, false, false );

                ball1InitialSpeed = leverSpring1.current * ballSpringConstant;
            }
            // The ball receives the stored speed only after the lever is back at its start and the
            // ball is within 0.05 of the start, so the launch follows the spring's return.
            if(hasEnded( leverSpring1 ) && isAtStart( leverSpring1 ) && isAtStart( ball1, .05f )) {
                ball1Speed = ball1InitialSpeed;
            }

            // The move happens before the bounce check. On a launch the ball has already left 0,
            // so its positive speed is not reflected straight away.
            if(currentEventType == InteractionEvent.Update) {
                offset( ball1, ball1Speed * Time.deltaTime );

                // At the start the speed is reflected and only 40 percent is kept. A ball arriving
                // at -2 leaves at 0.8, then at about 0.32, 0.128 and 0.051; the last is below 0.1,
                // so the ball stops.
                if(ball1.current == 0) {
                    ball1Speed = -ball1Speed * ballBounceFactor;
                    if(ball1Speed < ballStopSpeedLimit)
                        ball1Speed = 0;
                }
                else {
                    // Away from the start, gravity lowers the speed each frame until it turns
                    // negative and the ball falls back.
                    ball1Speed -= ballGravity * Time.deltaTime;
                }
            }

            // A hit near the end presses the button only while the button is still at its start,
            // raises the coin holder and sends the ball back. Later hits at the exact end only
            // reverse the speed, without losing any.
            if(isAtEnd( ball1, .05f ) && isAtStart( buttonBall1 ) ) {
                play( buttonBall1, 1, -1, 0, -1, -1, false, false );

                play( spring1Mover, 1, -1, 0, -1, -1, false, false );

                ball1Speed = -ball1Speed;
            }
            else if(isAtEnd( ball1, 0 )) {
                ball1Speed = -ball1Speed;
            }
        }

        if(!pinball1CoinPickedUp) {
            // The coin becomes takable once the holder is halfway up. Taking it lowers the holder
            // again and ends this stage.
            if(!coinPickupMain.usable && isAtEnd( spring1Mover, .5f )) {
                coinPickupMain.usable = true;
            }

            if(checkTakeItem( coinPickupMain, itemDragonCoin )) {
                pinball1CoinPickedUp = true;

                play(spring1Mover, 1, -1, 0, 0, -1, false, false);
            }
        }

    }

    /// <summary>
    /// The hint buttons work as a group: pressing a button at rest plays every button back to its
    /// start and then pushes the pressed one. Glows and lights copy the button positions on each
    /// event, and each number hint shows while its linked button is fully pushed.
    /// </summary>
    static void processHintLevers() {
        if(!hintLeversSolved) {
            for(int i = 0; i < hintSqrButton_List.Length; i++) {
                if(pressed( hintSqrButton_List[i] ) && isAtStart( hintSqrButton_List[i] )) {
                    foreach(Element e in hintSqrButton_List)
                        play( e, 1f, -1, 0, 0, -1, false, false );
                    play( hintSqrButton_List[i], 1f, -1, 0, -1, -1, false, false );
                }

                // Glow i copies the position of button i, so it brightens as the button moves.
                hintSqrButtonGlow_List[i].current = hintSqrButton_List[i].current;
            }


            // A light shared by two buttons takes the larger of their positions, so it lights when
            // either one is pushed. Lights 1, 4 and 6 each follow a single button.
            lightsHint_1.current = hintSqrButton_1.current;
            lightsHint_2.current = Mathf.Max(hintSqrButton_1.current, hintSqrButton_3.current);
            lightsHint_3.current = Mathf.Max(hintSqrButton_2.current, hintSqrButton_3.current);
            lightsHint_4.current = hintSqrButton_2.current;
            lightsHint_5.current = Mathf.Max(hintSqrButton_3.current, hintSqrButton_4.current);
            lightsHint_6.current = hintSqrButton_4.current;

            setVisible( numberHint_1, isAtEnd( hintSqrButton_1 ) );
            setVisible( numberHint_2, isAtEnd( hintSqrButton_3 ) );
            setVisible( numberHint_3, isAtEnd( hintSqrButton_2 ) );
            setVisible( numberHint_4, isAtEnd( hintSqrButton_4 ) );
        }
    }
    
    /// <summary>
    /// Uses the same ball physics as processPinball1, but a launch needs the spring item to be
    /// placed first. Hitting the end presses buttonBall2 and raises spring2Mover, which exposes the
    /// second eye part.
    /// </summary>
    static void processPinball2() {

        if(!pinball2Solved) {
            // Placing the spring shows it, closes its slot and plays both ball holders forward.
            if(checkItemPlaced( itemSpring, spring2Place )) {
                spring2Place.usable = false;
                setVisible( spring2Placed, true );

                play( ballHold1, 1,-1,0,-1,-1,false, false );
                play( ballHold2, 1, -1, 0, -1, -1, false, false );
            }

            if(isAtStart( ball2, 0 ) && ball2Speed == 0) {
                dragLinear(leverSpring2, -1, false, false);
            }

            // Spring compression and ground placement only apply once the spring is shown.
            if(spring2Placed.visible) {
                Vector3 scale = spring2Placed.gameObject.transform.localScale;
                scale.z = 1 - leverSpring2.current / 2;
                spring2Placed.gameObject.transform.localScale = scale;

                ball2Ground.gameObject.transform.position = empSpring2.gameObject.transform.position;
            }

            // The lever can be pulled and springs back even without a spring, but the launch speed
            // is only taken while the spring is shown. Until then ball2InitialSpeed keeps the 0
            // set by init.
            if(!leverSpring2.focused && !isAtStart( leverSpring2 ) && !isPlaying( leverSpring2 )) {
                play( leverSpring2, 15, -1, 0, 0, -1, false, false );

                if(spring2Placed.visible)
                    ball2InitialSpeed = leverSpring2.current * ballSpringConstant;
            }
            // A launch needs the spring, the lever back at its start after release, and the ball
            // within 0.05 of the start.
            if(spring2Placed.visible && hasEnded( leverSpring2 ) && isAtStart( leverSpring2 ) && isAtStart( ball2, .05f )) {
                ball2Speed = ball2InitialSpeed;
            }

            if(currentEventType == InteractionEvent.Update) {
            
                offset( ball2, ball2Speed * Time.deltaTime );

                // Bounces keep 40 percent of the speed and settle below the stop limit, as in the
                // first pinball.
                if(ball2.current == 0) {
                    ball2Speed = -ball2Speed * ballBounceFactor;
                    if(ball2Speed < ballStopSpeedLimit)
                        ball2Speed = 0;
                }
                else {
                    ball2Speed -= ballGravity * Time.deltaTime;
                }
            }


            // A hit at the end presses buttonBall2 only while it is still at its start, and raises
            // spring2Mover.
            if(isAtEnd( ball2, .05f ) && isAtStart( buttonBall2 )) {
                play( buttonBall2, 1, -1, 0, -1, -1, false, false );

                play( spring2Mover, 1, -1, 0, -1, -1, false, false );

                ball2Speed = -ball2Speed;
            }
            else if(isAtEnd( ball2, 0 )) {
                ball2Speed = -ball2Speed;
            }
        }

        if(!pinball2EyePartPickedUp) {
            // The eye part becomes takable at half travel. Taking it lowers the holder again.
            if(!eye2Part.usable && isAtEnd( spring2Mover, .5f )) {
                eye2Part.usable = true;
            }

            if(checkTakeItem( eye2Part, itemEye2 )) {
                pinball2EyePartPickedUp = true;

                play( spring2Mover, 1, -1, 0, 0, -1, false, false );
            }
        }
    }

    /// <summary>
    /// Placing the dragon coin starts mainCoinPlaced. Once that animation has finished, each of the
    /// three levers can be turned to raise its item holder, which reveals a square that can be
    /// taken at half travel. A released lever returns to its start, and a holder whose square was
    /// taken drops back when its lever leaves the end.
    /// </summary>
    static void processCoinLevers() {
        if(!coinLeversSolved) {
            if(checkItemPlaced( itemDragonCoin, mainCoinPlacedZoom )) {
                setVisible( mainCoinPlaced, true );

                play( mainCoinPlaced, 1, -1, 0, -1, -1, false, false );

                mainCoinPlacedZoom.usable = false;
            }

            for(int i = 0; i < leverCoin_List.Length; i++) {
                // A square is shown for each lever whose holder is down and whose square is not
                // yet taken, but only after the coin animation has reached its end.
                if(isAtEnd( mainCoinPlaced ) && isAtStart( leversItem_List[i] ) && !squareTaken[i]) {
                    setVisible( squarePickup_List[i], true );
                }

                rotateAbove( leverCoin_List[i], 4, 0, float.PositiveInfinity, false );

                // A lever let go anywhere other than its start is played back to the start.
                if(!isAtStart( leverCoin_List[i] ) && !isPlaying( leverCoin_List[i] ) && !leverCoin_List[i].focused) {
                    play( leverCoin_List[i], 1, -1, 0, 0, -1, false, false );
                }

                // Within 0.25 of its end, a lever raises its holder.
                if(isAtEnd( leverCoin_List[i], .25f ) && !isPlaying( leversItem_List[i] ) && !isAtEnd( leversItem_List[i] )) {
                    play( leversItem_List[i], 1, -1, 0, -1, -1, false, false );
                }

                // Recomputed on each event, so a square can only be taken while its holder is
                // within 0.5 of the raised end.
                squarePickup_List[i].usable = isAtEnd( leversItem_List[i], .5f );

                if(checkTakeItem( squarePickup_List[i], itemSquare_List[i] )) {
                    squareTaken[i] = true;
                }

                // The holder drops only after its square has been taken and hidden and the lever
                // has moved away from the end. A holder that still carries its square stays up.
                if(!squarePickup_List[i].visible && isAtEnd( leversItem_List[i] ) && !isAtEnd( leverCoin_List[i], .25f )) {
                    play( leversItem_List[i], 1, -1, 0, 0, -1, false, false );
                }
            }
            
            // All three entries must be true; any false entry leaves allTaken false.
            bool allTaken = true;
            for(int i = 0; i < squareTaken.Length; i++) {
                if(!squareTaken[i])
                    allTaken = false;
            }

            if(allTaken) {
                didTakeAllSquares = true;
            }

        }
    }

    /// <summary>
    /// Any of the three squares opens the button box. The placed square animates, then the box
    /// turns and the coin swap puzzle is enabled. While the box is fully open the swap puzzle is
    /// processed on each event. Solving it turns empRotator, which exposes the first eye part, and
    /// taking that part ends the stage.
    /// </summary>
    private static void processButtonBox() {
        if(!buttonBoxSolved) {
            // Evaluation stops at the first square that matches the slot.
            if(checkItemPlaced( itemSquare_1, placeSquareButtons ) ||
                checkItemPlaced( itemSquare_2, placeSquareButtons ) ||
                checkItemPlaced( itemSquare_3, placeSquareButtons )
                )
            {
                // The slot closes on the first placement.
                placeSquareButtons.usable = false;
                setVisible( buttonsSquarePlaced, true );

                play( buttonsSquarePlaced, 1, -1, 0, -1, -1, false, false );
            }

            // buttonBoxRotatedSolved is set when the box starts to turn, not when it finishes.
            if(hasEnded( buttonsSquarePlaced )) {
                play( buttonBox, 1, -1, 0, -1, -1, false, false );
                
                // The puzzle is enabled as the box starts to turn, but its input is only processed
                // once isAtEnd reports the box fully open.
                buttonSwap.enable();

                buttonBoxRotatedSolved = true;
            }

            if(isAtEnd( buttonBox )) {
                buttonSwap.process();

                if(buttonSwap.isSolved()) {
                    play( empRotator, 1, -1, 0, -1, -1, false, false );
                }

                // The eye part becomes takable once empRotator is halfway through its turn.
                if(!eye1Part.usable && isAtEnd( empRotator, .5f )) {
                    eye1Part.usable = true;
                }

                if(checkTakeItem( eye1Part, itemEye1 )) {
                    buttonBoxSolved = true;
                }
            }
        }
    }

    /// <summary>
    /// Animates the eye on every event. It then runs two stages that depend on the eye box. In the
    /// first, a placed square turns the box, both eye parts go into two sockets, and the eye opens
    /// to release the key. In the second, the force spell crushes a placed cross into the spring
    /// that the second pinball needs.
    /// </summary>
    static void processEyeBox() {
        Vector3 scale = eyeMain.gameObject.transform.localScale;
        // Breathing motion: the z scale swings between 0.96 and 1.00 with a period of 4 seconds,
        // because the sine's argument advances by 2π every 4 seconds of Time.time.
        scale.z = 0.98f + 0.02f * Mathf.Sin(Time.time * 2 * (float)Math.PI / 4);
        eyeMain.gameObject.transform.localScale = scale;

        blinkTimer -= Time.deltaTime;
        float blinkDuration = .2f;
        if(blinkTimer < 0) {
            scale = eyeDraco.gameObject.transform.localScale;
            // During a blink, -blinkTimer runs from 0 to 0.2, so the cosine goes through one full
            // cycle. The z scale is 1 at the start, 0 at 0.1 seconds when the eye is shut, and 1
            // again at 0.2 seconds.
            scale.z = (Mathf.Cos( -blinkTimer / blinkDuration * 2 * (float)Math.PI ) + 1) / 2;
            eyeDraco.gameObject.transform.localScale = scale;
        }
        else {
            scale = eyeDraco.gameObject.transform.localScale;
            scale.z = 1;
            eyeDraco.gameObject.transform.localScale = scale;
        }
        // After the 0.2-second blink, the next one is scheduled 3 to 10 seconds ahead.
        if(blinkTimer < -blinkDuration) {
            blinkTimer = UnityEngine.Random.Range( 3f, 10f );
        }

        if(!eyeBoxSolved) {
            // Any square opens the eye box, in the same way as for the button box.
            if(checkItemPlaced( itemSquare_1, placeSquareEye ) ||
                checkItemPlaced( itemSquare_2, placeSquareEye ) ||
                checkItemPlaced( itemSquare_3, placeSquareEye )
                ) {
                placeSquareEye.usable = false;
                setVisible( eyeSquarePlaced, true );

                play( eyeSquarePlaced, 1, -1, 0, -1, -1, false, false );
            }

            if(hasEnded( eyeSquarePlaced )) {
                play( eyeBox, 1, -1, 0, -1, -1, false, false );

                eyeBoxRotationSolved = true;
            }

            if(isAtEnd( eyeBox )) {
                // Either eye part fits either socket.
                if(checkItemPlaced( itemEye1, placeEye1 ) ||
                    checkItemPlaced( itemEye2, placeEye1 )
                    ) {
                    setVisible( eye1Placed, true );

                    play( eye1Placed, 1, -1, 0, -1, -1, false, false );

                    placeEye1.usable = false;
                }

                if(checkItemPlaced( itemEye1, placeEye2 ) ||
                    checkItemPlaced( itemEye2, placeEye2 )
                    ) {
                    setVisible( eye2Placed, true );

                    play( eye2Placed, 1, -1, 0, -1, -1, false, false );

                    placeEye2.usable = false;
                }

                // Recomputed on each event from whether both sockets are shown.
                didEyesPlacedSolved = eye1Placed.visible && eye2Placed.visible;

                // The eye only opens once both placed-eye animations have fully finished.
                if(isAtStart( eyeMain ) && isAtEnd( eye1Placed, 0f ) && isAtEnd( eye2Placed, 0f ))
                    play( eyeMain, 1, -1, 0, -1, -1, false, false );

                // The key is takable from halfway open. Taking it closes the eye and ends the eye
                // stage.
                if(!Key.usable && isAtEnd( eyeMain, .5f )) {
                    Key.usable = true;
                }

                if(checkTakeItem( Key, itemKey )) {
                    eyeBoxSolved = true;

                    play( eyeMain, 1, -1, 0, 0, -1, false, false );
                }
            }
        }

        // The spring stage needs the eye box fully turned and stops once the spring is taken. It
        // does not depend on eyeBoxSolved, so it can be done before or after the key.
        if(!springCreateSolved && isAtEnd( eyeBox )) {
            updateWandTarget( itemWand, castForceZoom, overrideBool: false );

            // A force spell on the zone drops the smasher, and the wand target is cleared after
            // each cast. The hint fades only if the cross is already in place.
            if(checkSpell( castForceZoom, GestureType.Force )) {
                if(crossPlaced.visible) {
                    play( castForceHint, 1, -1, 0, 0, -1, false, false );
                }

                play( smasher, 1, -1, 0, -1, -1, false, false );

                clearWandTarget();
            }

            // Placing the cross shows it. When its animation ends, crossPlace plays forward.
            if(checkItemPlaced( itemCross, placeCrossClick )) {
                setVisible( crossPlaced, true );

                play( crossPlaced, 1, -1, 0, -1, -1, false, false );

                placeCrossClick.usable = false;
            }

            if(hasEnded( crossPlaced )) {
                play( crossPlace, 1, -1, 0, -1, -1, false, false );
            }
            // While the smasher comes down, the cross squashes: its y scale is (1 - smasher) times
            // 1.5, clamped to 0..1. It stays at full size until the smasher passes one third, is
            // 0.75 at half way, and reaches 0 only at the bottom.
            if(isAtEnd( crossPlace, 0 ) && crossPlaced.visible) {
                scale = crossPlaced.gameObject.transform.localScale;
                scale.y = Mathf.Clamp01( (1 - smasher.current) * 1.5f );
                crossPlaced.gameObject.transform.localScale = scale;
            }
            // The spring uses a factor of 2, so it stays at full size until the smasher passes
            // half way. After the swap below it grows back as the smasher rises; at a smasher
            // value of 0.75 its z scale is 0.5.
            if(isAtEnd( crossPlace, 0 ) && springMade.visible) {
                scale = springMade.gameObject.transform.localScale;
                scale.z = Mathf.Clamp01( (1 - smasher.current) * 2 );
                springMade.gameObject.transform.localScale = scale;
            }

            // At the bottom, the smasher is sent back up. If the cross was in place, it is swapped
            // for the spring, which starts at z scale 0 and grows as the smasher retracts. A cast
            // without a cross only moves the smasher down and up.
            if(hasEnded( smasher ) && isAtEnd( smasher, 0 ) ){
                play( smasher, 1,  -1, 0, 0, -1, false, false );

                if(isAtEnd( crossPlace, 0)) {
                    setVisible( crossPlaced, false );

                    setVisible( springMade, true );

                    scale = springMade.gameObject.transform.localScale;
                    scale.z = 0;
                    springMade.gameObject.transform.localScale = scale;
                }
            }

            // Once the smasher is back up and the spring is present, the spell zone closes and the
            // spring can be taken.
            if(hasEnded( smasher ) && isAtStart( smasher ) && springMade.visible) {
                castForceZoom.usable = false;

                springMade.usable = true;
            }

            if(checkTakeItem( springMade, itemSpring )) { 
                springCreateSolved = true;
            }
        }
    }

    /// <summary>
    /// A placed square turns the four box. Each of its four field buttons then needs a matching
    /// pattern of the four main toggle buttons. Solving all four turns the box back, which opens
    /// the back doors and exposes the cross.
    /// </summary>
    static void processFourBox() {
        if(!fourBoxSolved) {

            if(checkItemPlaced( itemSquare_1, placeSquareFour ) ||
                checkItemPlaced( itemSquare_2, placeSquareFour ) ||
                checkItemPlaced( itemSquare_3, placeSquareFour )
                ) {
                placeSquareFour.usable = false;
                setVisible( fourSquarePlaced, true );

                play( fourSquarePlaced, 1, -1, 0, -1, -1, false, false );
            }

            if(hasEnded( fourSquarePlaced )) {
                play( empFourBox, 1, -1, 0, -1, -1, false, false );

                fourBoxRotateSolved = true;
            }

            if(isAtEnd( empFourBox )) {

                // Unsolved field buttons work as a group. Pressing one at rest plays all
                // still-usable field buttons and all main buttons back to their start, then pushes
                // the pressed one, so each attempt starts with the toggles cleared.
                for(int i = 0; i < fieldButtons_List.Length; i++) {
                    if(!buttonsSolved[i]) {
                        if(pressed( fieldButtons_List[i] ) && isAtStart( fieldButtons_List[i] )) {
                            foreach(Element element in fieldButtons_List) {
                                if(element.usable)
                                    play( element, 1, -1, 0, 0, -1, false, false );
                            }
                            foreach(Element element in mainButtons_List) {
                                play( element, 1, -1, 0, 0, -1, false, false );
                            }

                            play( fieldButtons_List[i], 1, -1, 0, -1, -1, false, false );
                        }

                        // When a field button's animation ends, its two glows play up at speed 4
                        // if it ended pushed, and back down if it ended at its start.
                        if(hasEnded( fieldButtons_List[i] )) {
                            if(isAtEnd( fieldButtons_List[i] )) {
                                play( fieldGlow_List[i], 4, -1, 0, -1, -1, false, false );
                                play( fieldGlowButtons_List[i], 4, -1, 0, -1, -1, false, false );
                            }
                            if(isAtStart( fieldButtons_List[i] )) {
                                play( fieldGlow_List[i], 4, -1, 0, 0, -1, false, false );
                                play( fieldGlowButtons_List[i], 4, -1, 0, 0, -1, false, false );
                            }
                        }
                    }
                }

                fieldButtonsGlow_1.current = fieldButtons_1.current;
                fieldButtonsGlow_2.current = fieldButtons_2.current;
                fieldButtonsGlow_3.current = fieldButtons_3.current;
                fieldButtonsGlow_4.current = fieldButtons_4.current;

                mainButtonsGlow_1.current = mainButtons_1.current;
                mainButtonsGlow_2.current = mainButtons_2.current;
                mainButtonsGlow_3.current = mainButtons_3.current;
                mainButtonsGlow_4.current = mainButtons_4.current;
                // Main buttons toggle: a press sends a button that is within half of its start to
                // the end, and sends any other button back to the start.
                for(int i = 0; i < mainButtons_List.Length; i++) {
                    if(pressed( mainButtons_List[i] )) {
                        play( mainButtons_List[i], 1, -1, 0, isAtStart( mainButtons_List[i], .5f ) ? 1 : 0, -1, false, false );
                    }
                }


                // Field 1 is solved with only main button 2 out; field 2 with only button 3 out;
                // field 3 with buttons 2 and 3 out; field 4 with buttons 3 and 4 out. Solving a
                // field marks it, makes it unusable, resets the other fields and the toggles,
                // raises its hider and plays its glows back.
                if(isAtEnd( fieldButtons_1 ) && !buttonsSolved[ 0 ] &&
                    isAtStart( mainButtons_1 ) && isAtEnd( mainButtons_2 ) &&
                    isAtStart( mainButtons_3 ) && isAtStart( mainButtons_4 )) {


                    buttonsSolved[ 0 ] = true;
                    fieldButtons_1.usable = false;
                    
                    foreach(Element element in fieldButtons_List) {
                        if(element.usable)
                            play( element, 1, -1, 0, 0, -1, false, false );
                    }
                    foreach(Element element in mainButtons_List) {
                            play( element, 1, -1, 0, 0, -1, false, false );
                    }

                    play( buttonsHiders_1, 1, -1, 0, -1, -1, false, false );
                    play( fieldButtons_1, 1, -1, 0, -1, -1, false, false );
                    play( fieldGlow_1, 1, -1, 0, 0, -1, false, false );
                    play( fieldGlowButtons_1, 1, -1, 0, 0, -1, false, false );
                }

                if(isAtEnd( fieldButtons_2 ) && !buttonsSolved[ 1 ] &&
                    isAtStart( mainButtons_1 ) && isAtStart( mainButtons_2 ) &&
                    isAtEnd( mainButtons_3 ) && isAtStart( mainButtons_4 )) {

                    fieldButtons_2.usable = false;
                    buttonsSolved[ 1 ] = true;
                    
                    foreach(Element element in fieldButtons_List) {
                        if(element.usable)
                            play( element, 1, -1, 0, 0, -1, false, false );
                    }
                    foreach(Element element in mainButtons_List) {
                        play( element, 1, -1, 0, 0, -1, false, false );
                    }

                    play( buttonsHiders_2, 1, -1, 0, -1, -1, false, false );
                    play( fieldButtons_2, 1, -1, 0, -1, -1, false, false );
                    play( fieldGlow_2, 1, -1, 0, 0, -1, false, false );
                    play( fieldGlowButtons_2, 1, -1, 0, 0, -1, false, false );
                }

                if(isAtEnd( fieldButtons_3 ) && !buttonsSolved[ 2 ] &&
                    isAtStart( mainButtons_1 ) && isAtEnd( mainButtons_2 ) &&
                    isAtEnd( mainButtons_3 ) && isAtStart( mainButtons_4 )) {

                    fieldButtons_3.usable = false;
                    buttonsSolved[ 2 ] = true;
                    
                    foreach(Element element in fieldButtons_List) {
                        if(element.usable)
                            play( element, 1, -1, 0, 0, -1, false, false );
                    }
                    foreach(Element element in mainButtons_List) {
                        play( element, 1, -1, 0, 0, -1, false, false );
                    }

                    play( buttonsHiders_3, 1, -1, 0, -1, -1, false, false );
                    play( fieldButtons_3, 1, -1, 0, -1, -1, false, false );
                    play( fieldGlow_3, 1, -1, 0, 0, -1, false, false );
                    play( fieldGlowButtons_3, 1, -1, 0, 0, -1, false, false );
                }

                if(isAtEnd( fieldButtons_4 ) && !buttonsSolved[ 3 ] &&
                    isAtStart( mainButtons_1 ) && isAtStart( mainButtons_2 ) &&
                    isAtEnd( mainButtons_3 ) && isAtEnd( mainButtons_4 )) {

                    fieldButtons_4.usable = false;
                    buttonsSolved[ 3 ] = true;

                    foreach(Element element in fieldButtons_List) {
                        if(element.usable)
                            play( element, 1, -1, 0, 0, -1, false, false );
                    }
                    foreach(Element element in mainButtons_List) {
                        play( element, 1, -1, 0, 0, -1, false, false );
                    }

                    play( buttonsHiders_4, 1, -1, 0, -1, -1, false, false );
                    play( fieldButtons_4, 1, -1, 0, -1, -1, false, false );
                    play( fieldGlow_4, 1, -1, 0, 0, -1, false, false );
                    play( fieldGlowButtons_4, 1, -1, 0, 0, -1, false, false );
                }

                // With all four fields solved, the box turns back to its start and every glow
                // plays down.
                if(buttonsSolved[0] && buttonsSolved[1] && buttonsSolved[2] && buttonsSolved[3])
                {
                    play( empFourBox, 1, -1, 0, 0, -1, false, false );
                    foreach(Element element in mainButtonsGlow_List) {
                        play( element, 1, -1, 0, 0, -1, false, false );
                    }
                    foreach(Element element in fieldButtonsGlow_List) {
                        play( element, 1, -1, 0, 0, -1, false, false );
                    }
                    foreach(Element element in fieldGlow_List) {
                        play( element, 1, -1, 0, 0, -1, false, false );
                    }
                    foreach(Element element in fieldGlowButtons_List) {
                        play( element, 1, -1, 0, 0, -1, false, false );
                    }
                }

            }


            // The back doors open once the box has finished turning back to its start. The cross
            // is takable once the doors are half open, and taking it ends the stage.
            if(hasEnded( empFourBox ) && isAtStart( empFourBox )) {
                play( fourBoxDoorsBack_1, 1, -1, 0, -1, -1, false, false );
                play( fourBoxDoorsBack_2, 1, -1, 0, -1, -1, false, false );
            }

            if(!crossPickup.usable && isAtEnd( fourBoxDoorsBack_1, .5f )) {
                crossPickup.usable = true;
            }

            if(checkTakeItem( crossPickup, itemCross )) {
                fourBoxSolved = true;
            }
        }
    }

    /// <summary>
    /// Runs three separate gem hiding places. pickupGem receives the gem's index, its placed
    /// element, the cage and a direction taken from the gem's own transform.
    /// </summary>
    static void processGems() {
        //gem 1
        if(pressed( gem1 )) {
            pickupGem(gem1, 0, gem1Placed, mainCage, 1 * gem1.gameObject.transform.forward, unzoomCamera: true, particles: gem1.gameObject.GetComponentInChildren<ParticleSystem>());
        }

        //gem 2

        rotateAbove( gem2Rotator, -1, 0, float.PositiveInfinity, false );
        // The door follows the rotator. When animateToEnd reports true, with makeUnusable set, the
        // second gem becomes pickable.
        gem2door.current = gem2Rotator.current;
        if(animateToEnd( gem2Rotator, .4f, 1, makeUnusable: true, ignoreUsable: false, ignoreFocused: false, ignoreAnimating: false )) {
            gem2.usable = true;
        }
        if(pressed( gem2 )) {
            pickupGem(gem2, 1, gem2Placed, mainCage, 1 * gem2.gameObject.transform.forward + gem2.gameObject.transform.right, unzoomCamera: true, particles: gem2.gameObject.GetComponentInChildren<ParticleSystem>());
        }

        //gem 3

        if(pressed( buttonGem3 )) {
            play( buttonGem3, 1, -1, 0, -1, -1, false, false );
        }
        // The third gem's door opens when the button's press animation ends, and the gem becomes
        // pickable at once.
        if(hasEnded( buttonGem3 )) {
            play( gem3Door, 1, -1, 0, -1, -1, false, false );

            gem3.usable = true;
        }
        if(pressed( gem3 )) {
            pickupGem(gem3, 2, gem3Placed, mainCage, 1 * gem3.gameObject.transform.forward, unzoomCamera: true, particles: gem3.gameObject.GetComponentInChildren<ParticleSystem>());
        }
    }

    /// <summary>
    /// Both note doors open once, when all three placed gems have finished their animations. The
    /// note is usable once the doors are half open. Pressing it shows the secret note, hides the
    /// note, records the pickup for the current level and plays the pickup sound.
    /// </summary>
    static void processSecretNote() {
        if(!noteDoorOpened) {
            if(isAtEnd( gem3Placed ) && isAtEnd( gem2Placed ) && isAtEnd( gem1Placed )) {
                play( noteDoor1, 1, -1, 0, -1, -1, false, false );
                play( noteDoor2, 1, -1, 0, -1, -1, false, false );

                noteDoorOpened = true;
            }
        }

        if(!noteSecret.usable && isAtEnd( noteDoor1, .5f )) {
            noteSecret.usable = true;
        }

        if(pressed(noteSecret)) {
            Game.instance.ShowSecretNote();
            setVisible( noteSecret, false );

            Game.registerNotePickup( Game.currentSelectedLevel );

            Audio.playSound( Audio.lib.notePickup, false, false, MixerGroup.SFX );
        }
    }

    /// <summary>
    /// Marks spell slot 4 as newly shown, at most once per init. This needs the eye camera to be
    /// the zoom camera with the scene camera close to it, levelsFinished for this level to be 0,
    /// and the eye box to be fully turned.
    /// </summary>
    static void processNewSpellLearned() {
        bool closeEnoughToCamera = closeEnough(Game.instance.sceneCamera.transform.position, camEye.gameObject.transform.position);
        bool shouldShow = Game.isZoomCamera( camEye, true ) && !showedSpellLearned && PlayerSave.current.levelsFinished[Game.currentSelectedLevel] == 0 && closeEnoughToCamera;
        
        if(shouldShow) {
            if(isAtEnd( eyeBox)) {
                Game.instance.newSpellShown[ 4 ] = true;
                
                showedSpellLearned = true;
            }
        }
    }

    /// <summary>
    /// Reports the first unfinished stage, in a fixed order that differs from processEvent's: coin
    /// 0, squares 1, button box turned 2, button box solved 3, four box turned 4, four box solved
    /// 5, eye box turned 6, spring made 7, second eye part 8, eyes placed 9, and 10 when all are
    /// done. For example, with all squares taken and the button box turned but its swap puzzle
    /// unsolved, the result is 3.
    /// </summary>
    private static void setCurrentPuzzle() {
        if(!pinball1CoinPickedUp) {
            Game.currentPuzzle = 0;
            return;
        }

        if(!didTakeAllSquares) {
            Game.currentPuzzle = 1;
            return;
        }

        if(!buttonBoxRotatedSolved) {
            Game.currentPuzzle = 2;
            return;
        }

        if(!buttonBoxSolved) {
            Game.currentPuzzle = 3;
            return;
        }

        if(!fourBoxRotateSolved) {
            Game.currentPuzzle = 4;
            return;
        }

        if(!fourBoxSolved) {
            Game.currentPuzzle = 5;
            return;
        }

        if(!eyeBoxRotationSolved) {
            Game.currentPuzzle = 6;
            return;
        }

        if(!springCreateSolved) {
            Game.currentPuzzle = 7;
            return;
        }

        if(!pinball2EyePartPickedUp) {
            Game.currentPuzzle = 8;
            return;
        }

        if(!didEyesPlacedSolved) {
            Game.currentPuzzle = 9;
            return;
        }

        Game.currentPuzzle = 10;
    }
}
