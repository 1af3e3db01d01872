/*
 * On start, translates the scene, replaces all sounds with a random game soundtrack and shows the
 * win screen if GameComplete is set. Each frame it updates audio and, when the track fades out,
 * starts another.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TreeLevelUi : MonoBehaviour
{
	private  int soundtrackSoundIndex;
	private SoundId soundtrackSoundId;	
	[SerializeField]
	private GameObject winScreen;
	[SerializeField]
	private bool GameComplete;

	public void BackToMenu(){
		SceneManager.LoadScene("LevelSelect");
	}

    // Use this for initialization
    void Start()	{	
		Localization.init();
		Localization.translateCurrentScene();
		
		Audio.stopAllSounds();		
		soundtrackSoundIndex = Random.Range(0, Audio.lib.soundtracksGame.Length);
		soundtrackSoundId = Audio.playSound(Audio.lib.soundtracksGame[soundtrackSoundIndex], false, false, MixerGroup.SOUNDTRACK);
		winScreen.SetActive(GameComplete);
    }
    
    // Update is called once per frame
    void Update()
    {
		Audio.update(Vector2.zero, Quaternion.identity);
		if (Audio.isSoundFadingOut(soundtrackSoundId)) {
			int index = soundtrackSoundIndex;
			// Redraws until the index differs from the track that just ended, unless there is only
			// one track to choose from.
			do {
				index = Random.Range(0, Audio.lib.soundtracksGame.Length);
			} while (index == soundtrackSoundIndex && Audio.lib.soundtracksGame.Length > 1);

			soundtrackSoundIndex = index;
			soundtrackSoundId = Audio.playSound(Audio.lib.soundtracksGame[soundtrackSoundIndex], false, false, MixerGroup.SOUNDTRACK);
		}	
    }
}
