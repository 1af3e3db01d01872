using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Controller of the scene "Ads", which sits between a level's start and its host scene. Coming
/// from the menu, or with no-ads or VIP bought, no interstitial is shown.
/// </summary>
public class AdsScreen : MonoBehaviour
{
	public static bool fromMenu = false;

	/// <summary>
	/// Host scene of every level; its LoadCurrentLevelOnStart loads the level's content scene.
	/// "Level0" is the tree scene.
	/// </summary>
	public const string LEVEL_HOST_SCENE = "GameHost";

	void Start()
	{
		PlayerSave.init();

		if (!fromMenu && !PlayerSave.current.noAdsUnlocked && !PlayerSave.current.vipUnlocked)
		{
			bool shown = Services.showInterstitial();
			Debug.Log("AdsScreen: interstitial " + (shown ? "shown" : "not ready"));
		}

		SceneManager.LoadScene(LEVEL_HOST_SCENE);
	}
}
