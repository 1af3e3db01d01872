/*
 * Plays and tracks the game's sounds through one persistent object that holds the AudioListener
 * and a pool of AudioSources, and routes each source to a named group of a master AudioMixer. init
 * must run once, after PlayerSave has loaded, and update must then run every frame. playSound only
 * records a Sound entry; update starts it after its delay, applies the fade curves and removes
 * finished entries. Callers keep the returned SoundId to query or stop the sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class LoadedAudioClip
{
	public AudioClip clip;
	[Range(-80.0f,0.0f)]	public float volumeDB;
	public int delayMS;
	public AnimationCurve fadeIn;
	public AnimationCurve fadeOut;

	/// <summary>
	/// When set, playSound plays on this source in 3D instead of a pooled one. When the sound ends,
	/// the source is disabled but not pooled.
	/// </summary>
	public AudioSource audioSource;
}
/// <summary>
/// Equality and hashing compare only value, so two separate SoundId objects with the same number
/// are equal.
/// </summary>
public class SoundId{
	public uint value;

	public static bool operator ==(SoundId a, SoundId b)
	{
		return a.value == b.value;
	}
	public static bool operator != (SoundId a, SoundId b)
	{
		return a.value != b.value;
	}
	public override bool Equals(object obj)
	{
		SoundId b = obj as SoundId;

		// Casting to object keeps the null test away from the overloaded ==, which reads b.value.
		if ((object)b == null)
		{
			return false;
		}

		return value.Equals(b.value);
	}

	public override int GetHashCode()
	{
		return value.GetHashCode();
	}
}
public class Sound
{
	public SoundId id;
	public MixerGroup group;
	public AudioSource source;
	public bool returnAudioSource;
	public float maxVolume;
	public float startDelay;
	public float time;
	public bool firstTimePlay;
	/// <summary>
	/// -1 while no stop was requested; otherwise the Time.time at which stopSound or stopAllSounds
	/// began a forced fade-out.
	/// </summary>
	public float forceFadeOutTime;
	public AnimationCurve fadeIn;
	public AnimationCurve fadeOut;
}

public static class Audio
{
	public static bool soundtrackOn = true;
	public static bool sfxsOn = true;

	public static AudioLib lib;
	/// <summary>
	/// Minimum gap in seconds between plays of clips with the same name, unless ignorePad is set.
	/// </summary>
	const float SOUND_MIN_PAD = 0.1f;

	/// <summary>
	/// init sets this to the first id issued, value 0, so every id from playSound is 1 or higher.
	/// </summary>
	public static SoundId INVALID_SOUND_ID;

	/// <summary>
	/// Mixer levels read at init; the toggles restore these when sound is switched back on.
	/// </summary>
	static float masterMixerMax;
	static float sfxMixerMax;
	static float soundtrackMixerMax;
	static uint idCounter;
	static AudioMixer mixer;
	static GameObject GO;
	static List<Sound> sounds;
	static List<AudioSource> freeAudioSources;

	public static void init(AudioLib audioLib, AudioMixer masterMixer){
		// The null check on lib makes repeated calls do nothing, so the listener object and lists
		// are created only once.
		if(lib == null){
			lib = audioLib;
			INVALID_SOUND_ID = newSoundId();
			mixer = masterMixer;
			GO = new GameObject();
			GO.name = "Audio";
			GO.AddComponent<AudioListener>();
			Object.DontDestroyOnLoad(GO);

			sounds = new List<Sound>();
			freeAudioSources = new List<AudioSource>();

			// Reads PlayerSave.current, so PlayerSave.init must have run first.
			soundtrackOn = PlayerSave.current.musicEnabled;
			sfxsOn = PlayerSave.current.soundEnabled;

			// The exposed parameters' values are captured before any are muted; -144 dB is used as
			// silence.
			mixer.GetFloat("MasterVolume", out masterMixerMax);
			mixer.GetFloat("SfxVolume", out sfxMixerMax);
			mixer.GetFloat("SoundtrackVolume", out soundtrackMixerMax);
			mixer.SetFloat("SoundtrackVolume",  soundtrackOn ? soundtrackMixerMax : -144.0f);
			mixer.SetFloat("SfxVolume",  sfxsOn ? sfxMixerMax : -144.0f);
			mixer.SetFloat("BirdCallsVolume",  sfxsOn ? sfxMixerMax : -144.0f);
			// Ambience follows the effects switch but at the soundtrack level. Reverb stays
			// audible only while both switches are on.
			mixer.SetFloat("AmbienceVolume",  sfxsOn ? soundtrackMixerMax : -144.0f);
			mixer.SetFloat("ReverbVolume", sfxsOn && soundtrackOn ? sfxMixerMax : -144.0f);
		}
	}

	public static void update(Vector3 cameraPos, Quaternion rotation){
		GO.transform.position = cameraPos;
		GO.transform.rotation = rotation;

		// Walking backwards keeps RemoveAt, direct or in removeSound, from shifting entries not
		// yet visited.
		for(int i = sounds.Count - 1 ; i >= 0; --i){
			Sound sound = sounds[i];

			if(sound.source == null){
				sounds.RemoveAt(i);
				continue;
			}

			// Play waits until the start delay has passed; firstTimePlay makes it fire once.
			if(Time.time - sound.time >= sound.startDelay && sound.firstTimePlay){
				sound.source.Play();
				sound.firstTimePlay = false;
			}

			// Seconds since playback was due; negative during the delay. Example: requested at
			// 10.0 with a 0.5 s delay, at Time.time 10.8 this is 0.3.
			float currSoundTime = Time.time - (sound.time + sound.startDelay);
			float duration = sound.source.clip.length;

			if(sound.fadeIn != null && sound.forceFadeOutTime < 0){
				float fadeInLength = sound.fadeIn.keys[sound.fadeIn.length - 1].time;

				if(currSoundTime < fadeInLength){
					sound.source.volume = sound.fadeIn.Evaluate(currSoundTime) * sound.maxVolume;
				}
			}

			if(!sound.source.loop){
				if(sound.fadeOut != null){
					float fadeOutLength = sound.fadeOut.keys[sound.fadeOut.length - 1].time;

					// The fade-out covers the clip's final fadeOutLength seconds, found from the
					// time of the curve's last key. Example: a 3 s clip and a curve ending at 0.5
					// start fading at 2.5, so at 2.7 the curve is read at 0.2.
					if(currSoundTime > duration - fadeOutLength){
						float actualFadeTime = (duration - fadeOutLength);
						float timeToFade = currSoundTime - actualFadeTime;

						// Taking the minimum keeps the fade-out from raising the volume above the
						// fade-in's value.
						sound.source.volume = Mathf.Min(sound.source.volume, sound.fadeOut.Evaluate(timeToFade) * sound.maxVolume);
					}
				}

				// The continue skips the forced-fade check for an entry already removed.
				if(currSoundTime >= duration){
					removeSound(sound, i);
					continue;
				}
			}

			// A forced fade-out reads the fadeOut curve from the moment of the stop request and
			// removes the sound once the curve's end has passed, looping or not. stopSound sets
			// this only when fadeOut exists.
			if(sound.forceFadeOutTime > 0){
				float fadeOutLength = sound.fadeOut.keys[sound.fadeOut.length - 1].time;
				float timeSinceFadeOut = Time.time - sound.forceFadeOutTime;

				sound.source.volume = Mathf.Min(sound.source.volume, sound.fadeOut.Evaluate(timeSinceFadeOut) * sound.maxVolume);

				if(timeSinceFadeOut > fadeOutLength){
					removeSound(sound, i);
				}
			}
		}
	}

	public static SoundId playSound(LoadedAudioClip clip, bool loop = false, bool ignorePad = false, MixerGroup mixerGroup = MixerGroup.SFX){
		if(!ignorePad){
			float lastTimeSoundWasPlayed = getSoundTimeWithSameClipName(clip.clip.name);

			// Example: a same-name clip requested at 5.00 blocks a request at 5.05 but not one at
			// 5.10. The > 0 test treats the -1 "no match" result as no earlier play.
			if(lastTimeSoundWasPlayed > 0 && (Time.time - lastTimeSoundWasPlayed < SOUND_MIN_PAD))
			{
				return INVALID_SOUND_ID;
			}
		}

		Sound sound = new Sound();
		sound.id = newSoundId();
		sounds.Add(sound);

		sound.group = mixerGroup;
		sound.maxVolume = decibelToLinear(clip.volumeDB);

		if(clip.audioSource != null){
			sound.source = clip.audioSource;
			sound.source.enabled = true;
			sound.source.spatialBlend = 1; 
			sound.returnAudioSource = false;
			assignSourceToGroup(sound.source, mixerGroup);
		}else{
			sound.source = getFreeAudioSource(mixerGroup);
			sound.returnAudioSource = true;
		}
			
		sound.source.clip = clip.clip;
		sound.source.loop = loop;
		sound.source.volume = sound.maxVolume;


		sound.time = Time.time;
		sound.firstTimePlay = true;

		sound.forceFadeOutTime = -1;

		sound.startDelay = clip.delayMS / 1000.0f;

		if(clip.fadeIn != null && clip.fadeIn.length > 1){
			sound.fadeIn = clip.fadeIn;
		}

		if(clip.fadeOut != null && clip.fadeOut.length > 1){
			sound.fadeOut = clip.fadeOut;
		}

		// Without a fade-in the source keeps maxVolume; with one, update overwrites the volume
		// from the curve until the curve ends.
		if(sound.fadeIn == null){
			sound.source.volume = sound.maxVolume;
		}

		return sound.id;
	}

	public static SoundId playRandomSound(LoadedAudioClip[] clips, bool loop = false, bool ignorePad = false, MixerGroup mixerGroup = MixerGroup.SFX){
		// Integer Random.Range excludes its upper bound, so any index of a non-empty array can be
		// picked.
		int clipIndex = Random.Range(0, clips.Length);
		return playSound(clips[clipIndex], loop, ignorePad, mixerGroup);
	}

	public static bool isSoundPlaying(SoundId id){
		bool found = false;

		foreach(Sound currSound in sounds){
			if(currSound.id == id){
				found = true;
				break;
			}
		}

		return found;
	}

	/// <summary>
	/// Reports only the end-of-clip fade window, computed as in update, not a forced fade. Unknown
	/// ids and sounds without fadeOut give false.
	/// </summary>
	public static bool isSoundFadingOut(SoundId id){
		bool fadingOut = false;

		foreach(Sound currSound in sounds){
			if(currSound.id == id && currSound.fadeOut != null){
				float currSoundTime = Time.time - (currSound.time + currSound.startDelay);
				float duration = currSound.source.clip.length;
				float fadeOutLength = currSound.fadeOut.keys[currSound.fadeOut.length - 1].time;

				fadingOut = currSoundTime > duration - fadeOutLength;

				break;
			}
		}
		
		return fadingOut;
	}

	/// <summary>
	/// Sounds with a fadeOut curve keep playing while update fades them; others are removed at
	/// once.
	/// </summary>
	public static void stopSound(SoundId id){
		for(int i = 0; i < sounds.Count; ++i){
			Sound sound = sounds[i];
			if(sound.id == id){
				if(sound.fadeOut != null){
					sound.forceFadeOutTime = Time.time;
				}else{
					removeSound(sound, i);
				}
				break;
			}
		}
	}

	public static void stopAllSounds(){
		for(int i = sounds.Count - 1; i >= 0 ; --i){
			if(sounds[i].source == null){
				sounds.RemoveAt(i);
				continue;
			}

			if(sounds[i].fadeOut != null){
				sounds[i].forceFadeOutTime = Time.time;
			}else{
				removeSound(sounds[i], i);
			}
		}
	}

	public static void toggleSoundtrack(){
		soundtrackOn = !soundtrackOn;
		mixer.SetFloat("SoundtrackVolume",  soundtrackOn ? soundtrackMixerMax : -144.0f);
		mixer.SetFloat("ReverbVolume", sfxsOn && soundtrackOn ? sfxMixerMax : -144.0f);

		PlayerSave.current.musicEnabled = soundtrackOn;
		PlayerSave.flush();
	}

	public static void toggleSfxs(){
		sfxsOn = !sfxsOn;
		mixer.SetFloat("SfxVolume",  sfxsOn ? sfxMixerMax : -144.0f);
		mixer.SetFloat("BirdCallsVolume",  sfxsOn ? sfxMixerMax : -144.0f);
		mixer.SetFloat("AmbienceVolume",  sfxsOn ? soundtrackMixerMax : -144.0f);
		mixer.SetFloat("ReverbVolume", sfxsOn && soundtrackOn ? sfxMixerMax : -144.0f);

		PlayerSave.current.soundEnabled = sfxsOn;
		PlayerSave.flush();
	}

	static SoundId newSoundId(){
		SoundId sound = new SoundId();
		sound.value = (idCounter++);

		return sound;
	}

	/// <summary>
	/// Returns the latest request time among live sounds whose clip has this name, or -1 if none
	/// has it.
	/// </summary>
	static float getSoundTimeWithSameClipName(string clipName){
		float lastTimeSoundWasPlayed = -1;
		for(int i = 0; i < sounds.Count; i++)
		{
			Sound sound = sounds[i];

			if(sound.source != null && sound.source.clip.name == clipName)
			{
				if(sound.time > lastTimeSoundWasPlayed)
				{
					lastTimeSoundWasPlayed = sound.time;
				}
			}
		}

		return lastTimeSoundWasPlayed;
	}

	/// <summary>
	/// Only pooled sources return to the free list, so caller-owned sources are never handed out
	/// again.
	/// </summary>
	static void removeSound(Sound sound, int index){
		sound.source.enabled = false;
		if(sound.returnAudioSource){
			freeAudioSources.Add(sound.source);
		}
		sounds.RemoveAt(index);
	}

	/// <summary>
	/// Reuses the most recently freed source, or else adds a new 2D AudioSource to GO, then routes
	/// it to the group.
	/// </summary>
	static AudioSource getFreeAudioSource(MixerGroup group){
		AudioSource source = null;

		if(freeAudioSources.Count > 0){
			int lastIndex = freeAudioSources.Count - 1;
			source = freeAudioSources[lastIndex];
			freeAudioSources.RemoveAt(lastIndex);
			source.enabled = true;

		}else{
			source = GO.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.spatialBlend = 0; 
		}

		assignSourceToGroup(source, group);

		return source;
	}

	static void assignSourceToGroup(AudioSource source, MixerGroup group){
		string parsedGroup = string.Empty;

		switch(group)
		{
			case MixerGroup.SFX:
			{
				parsedGroup = "Sfx";
			}break;
			case MixerGroup.SOUNDTRACK:
			{
				parsedGroup = "Soundtrack";
			}break;
			case MixerGroup.AMBIENT:
			{
				parsedGroup = "Ambience";
			}break;
			case MixerGroup.BIRDCALLS:
			{
				parsedGroup = "BirdCalls";
			}break;

		}

		source.outputAudioMixerGroup =  mixer.FindMatchingGroups(parsedGroup)[0];
	}

	static float linearToDecibel(float linear)
	{
		float dB;

		// Example: 0.5 gives about -6.02 dB. Zero, where the log is undefined, maps to the -144 dB
		// floor.
		if (linear != 0)
			dB = 20.0f * Mathf.Log10(linear);
		else
			dB = -144.0f;

		return dB;
	}

	static float decibelToLinear(float dB)
	{
		// Inverse of the above; example: -6 dB gives about 0.501, and -80 dB gives 0.0001.
		return Mathf.Pow(10.0f, dB / 20.0f);
	}
}
