/*
 * Additively loads the scene for the selected level when the object starts, then destroys its own
 * object once a scene finishes loading. Face levels use the name "Level" plus the index and force
 * normal game mode. The secret and tutorial indices load fixed scenes, and any other index is
 * looked up in Game.levelMapping. Every branch hands the serialized environment object to Game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadCurrentLevelOnStart : MonoBehaviour
{
    [SerializeField]
    private GameObject environment;

	void Start ()
    {
		Localization.translateCurrentScene();
		// isFaceLevel is given the index minus one; for example, level 3 is checked as 2 but still
		// loads the scene "Level3".
		if(Game.isFaceLevel(Game.currentSelectedLevel - 1)){
			SceneManager.LoadScene("Level" + Game.currentSelectedLevel, LoadSceneMode.Additive);
			PlayerSave.current.gameMode = GameMode.Normal;
			// The handler is attached after LoadScene is called, which is still in time because
			// LoadScene completes on a later frame.
			SceneManager.sceneLoaded += OnLevelFinishedLoading;
			Game.currentEnvironment = environment;
		}else if(Game.currentSelectedLevel == Game.SecretLevelIndex){
			SceneManager.LoadScene("Level1001", LoadSceneMode.Additive);
			SceneManager.sceneLoaded += OnLevelFinishedLoading;
			Game.currentEnvironment = environment;
		}else if(Game.currentSelectedLevel == Game.TutorialLevelIndex){
			SceneManager.LoadScene("Level1000", LoadSceneMode.Additive);
			SceneManager.sceneLoaded += OnLevelFinishedLoading;
			Game.currentEnvironment = environment;
		}else{
			SceneManager.LoadScene(Game.levelMapping[Game.currentSelectedLevel], LoadSceneMode.Additive);
			SceneManager.sceneLoaded += OnLevelFinishedLoading;
			Game.currentEnvironment = environment;
		}
	}

	void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode){
		// Unsubscribes before destroying so the static event keeps no reference to this component.
		SceneManager.sceneLoaded -= OnLevelFinishedLoading;
		Destroy(gameObject);
	}
}
