/*
 * Polls the audio flags and the saved quality level every frame and writes them to the options
 * labels, so changes made anywhere show up without explicit refresh calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsScreen : MonoBehaviour {

	[SerializeField]
	private Text SoundIcon;
	[SerializeField]
	private Text MusicIcon;

	[SerializeField]
	private Text qualityText;
	
	public void SetSoundIcons(){
		// Each flag selects one of two fixed glyph strings, the first for on and the second for
		// off.
		SoundIcon.text = Audio.sfxsOn ? "\uF028" : "\uF026";
		MusicIcon.text = Audio.soundtrackOn ? "\uF028" : "\uF026";
	}

	public void SetQualityText(){
		switch ((GraphicsQualityLevel)PlayerSave.current.qualityLevel) {
			case GraphicsQualityLevel.Low:
				qualityText.text = Localization.lookupInDictionary("qualityLow");
				break;
			case GraphicsQualityLevel.Medium:
				qualityText.text = Localization.lookupInDictionary("qualityMid");
				break;
			case GraphicsQualityLevel.High:
				qualityText.text = Localization.lookupInDictionary("qualityHigh");
				break;
			default:
				qualityText.text = "Quality";
				break;
		}
	}

  private void Update () {
    SetSoundIcons();
		SetQualityText();
  }
  
}
