/*
 * Drives the cage-setup overlay from the shared Game.currentSetupState. Each frame Update shows
 * the screen, texts, AR markers and buttons that match the state, and Play advances the state.
 * Both do nothing in the menu scene, and reaching SetupDone hides this object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.iOS;

public class PlaceCageScreen : MonoBehaviour {

	[SerializeField]
	private GameObject placeCageScreen;
	[SerializeField]
	private GameObject placeCageButton;
	[SerializeField]
	private GameObject playButton;
	[SerializeField]
	private GameObject placeCageText;
	[SerializeField]
	private GameObject moveCageText;
	[SerializeField]
	private GameObject arCagePosition;
	[SerializeField]
	private GameObject arLookLocation;

  public void Play(){

	if(Game.isMenuScene()){
		return;
	}

    // Play from CageReady starts AnimatingCage, and from MovingCage it ends setup; any other state
    // is left unchanged.
    if(Game.currentSetupState == SetupState.CageReady){
		Game.currentSetupState = SetupState.AnimatingCage;
    } else if(Game.currentSetupState == SetupState.MovingCage){
		Game.currentSetupState = SetupState.SetupDone;
   	}

  }
  	
	void Update() {
		if(Game.isMenuScene()){
			return;
		}
		
		switch(Game.currentSetupState)
		{ 
		
		case SetupState.LookingForLocation:{
			// While the fade screen is going to black, the overlay, its prompt and the look marker
			// are hidden; they show again once it is not.
			bool isFade = Game.instance.fadeScreenRefrence.state == FadeState.ToBlack;
			placeCageScreen.SetActive(!isFade);
			placeCageText.SetActive(!isFade);
			arLookLocation.SetActive(!isFade);
			moveCageText.SetActive(false);
			arCagePosition.SetActive(false);
			placeCageButton.SetActive(false);
			playButton.SetActive(false);
			break;
		}
		case SetupState.PlacingCage:{
			placeCageScreen.SetActive(true);
			placeCageText.SetActive(true);
			arLookLocation.SetActive(false);
			moveCageText.SetActive(false);
			arCagePosition.SetActive(false);
			placeCageButton.SetActive(false);
			playButton.SetActive(false);
			break;
		}
		// Only the place button is shown here, and it leads to Play moving on to AnimatingCage.
		case SetupState.CageReady:{
			placeCageScreen.SetActive(true);
			placeCageText.SetActive(false);
			arLookLocation.SetActive(false);
			moveCageText.SetActive(false);
			arCagePosition.SetActive(false);
			placeCageButton.SetActive(true);
			playButton.SetActive(false);
			break;
		}
		case SetupState.AnimatingCage: {
			placeCageScreen.SetActive(true);
			placeCageText.SetActive(false);
			arLookLocation.SetActive(false);
			moveCageText.SetActive(false);
			arCagePosition.SetActive(false);
			placeCageButton.SetActive(false);
			playButton.SetActive(false);
			break;
		}
		case SetupState.MovingCage: {
			placeCageScreen.SetActive(true);
			placeCageText.SetActive(false);
			arLookLocation.SetActive(false);
			moveCageText.SetActive(true);
			arCagePosition.SetActive(true);
			placeCageButton.SetActive(false);
			playButton.SetActive(true);
			break;
		}
		// Deactivating its own GameObject also stops this Update, so the overlay stays off until
		// something reactivates it.
		case SetupState.SetupDone: 
			gameObject.SetActive(false);
			break;
		}
		
		
		
		
	}
			
		
}
