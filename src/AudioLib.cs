/*
 * Asset holding the game's sound definitions, passed to Audio.init and then read through Audio.lib
 * by gameplay code. Single entries go to Audio.playSound. Arrays go to Audio.playRandomSound,
 * which picks one element at random, so every array used that way needs at least one element.
 */
using UnityEngine;

public class AudioLib : ScriptableObject
{
	public LoadedAudioClip zoomIn;
	public LoadedAudioClip zoomOut;
	public LoadedAudioClip move;
	/// <summary>
	/// Each array holds variations of one sound, and every call plays just one of them.
	/// </summary>
	public LoadedAudioClip[] itemPickup;
	public LoadedAudioClip[] diamondPickup;
	public LoadedAudioClip diamondLand;
	public LoadedAudioClip secretNoteOpen;

	public LoadedAudioClip magicCastingDrone;
	public LoadedAudioClip[] magicCastingSparkles;
	public LoadedAudioClip magicCastFail;
	public LoadedAudioClip[] magicCastUnlock;
	public LoadedAudioClip[] magicCastReveal;
	public LoadedAudioClip[] magicCastFire;
	public LoadedAudioClip[] magicCastFreeze;
	public LoadedAudioClip[] magicCastForce;
	public LoadedAudioClip[] magicCastSecret;


	public LoadedAudioClip notePickup;
	public LoadedAudioClip notePickup2;
	public LoadedAudioClip keyInsert;
	public LoadedAudioClip birdCageOpen;
	public LoadedAudioClip birdCageOpenAditional;
	public LoadedAudioClip birdCageOpenMusic;
	public LoadedAudioClip buttonClick;
	public LoadedAudioClip noteOpen;
	public LoadedAudioClip noteClose;


	public LoadedAudioClip[] owlTweet;
	public LoadedAudioClip[] crowTweet;
	public LoadedAudioClip[] phoenixTweet;
	public LoadedAudioClip[] dragonTweet;
	public LoadedAudioClip[] birdClapWings;

	public LoadedAudioClip[] dragonClapWings;

	public LoadedAudioClip endFlyMusic;
	public LoadedAudioClip endFlyAmbience;


	public LoadedAudioClip[] suitcaseLetters;
	public LoadedAudioClip[] squarePicker;

	public LoadedAudioClip[] level1004DragonIce;
	public LoadedAudioClip level1006Fire;

	/// <summary>
	/// Percent chances from 0 to 100. Bird.birdTweet plays a tweet only when a random value in that
	/// range falls below the chance, so 0 silences that bird and 100 plays a tweet on almost every
	/// call.
	/// </summary>
	[Range(0.0f, 100.0f)] public float owlTweetChance;
	[Range(0.0f, 100.0f)] public float crowTweetChance;
	[Range(0.0f, 100.0f)] public float phoenixTweetChance;
	[Range(0.0f, 100.0f)] public float dragonTweetChance;


	public LoadedAudioClip levelLocked;
	public LoadedAudioClip soundtrackMenu;
	public LoadedAudioClip[] soundtracksGame;
	public LoadedAudioClip[] soundtracksOwl;
	public LoadedAudioClip[] soundtracksCrow;
	public LoadedAudioClip[] soundtracksPhoenix;
	public LoadedAudioClip[] soundtracksDragonGreen;
	public LoadedAudioClip[] soundtracksDragonYellow;
	public LoadedAudioClip[] soundtracksEpilogue;
	public LoadedAudioClip ambientMenu;
	public LoadedAudioClip ambientOwl;
	public LoadedAudioClip ambientCrow;
	public LoadedAudioClip ambientPhoenix;
	public LoadedAudioClip ambientDragonGreen;
	public LoadedAudioClip ambientDragonYellow;
	public LoadedAudioClip ambientEpilogue;

	public LoadedAudioClip noteShowingSound;
	public LoadedAudioClip arCageDrag;
	public LoadedAudioClip correctFace;



}
