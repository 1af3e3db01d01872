/*
 * Drives a bird's idle animation and its flight. Each frame before it flies, it draws a weighted
 * random idle index for the Animator. FlyAway starts the first path tween, the timeline and
 * optional particles, and after that the idle draws stop. birdTweet and birdWingClap pick bird
 * sounds by level number and play them through Audio on the BIRDCALLS group.
 */
using UnityEngine;
using UnityEngine.Playables;
using DG.Tweening;

public class Bird : MonoBehaviour {
	private float[] weightSums;
	public PlayableDirector director;
	public DOTweenPath[] tweens;
	public Animator animator;
	public float[] animationWeights;
	public bool autoFlyAway;
	public bool flewAway;
	public GameObject toHideWhenFly;

	public ParticleSystem particlesOnFly;

	private float timer;

	private SkinnedMeshRenderer breather;

	// Use this for initialization
	void Start ()
	{
		timer = 0f;
		flewAway = false;
		// Builds running totals of the weights; example: weights [1, 3, 6] give [1, 4, 10].
		// animationWeights needs at least one element.
		weightSums = new float[animationWeights.Length];
		weightSums[0] = animationWeights [0];
		for (int i = 1; i < weightSums.Length; i++)
		{
			weightSums[i] = weightSums[i - 1] + animationWeights[i];
		}

		breather = GetComponentInChildren<SkinnedMeshRenderer>();
	}

	void Update()
	{
		if(!flewAway){
			// Weighted pick: with sums [1, 4, 10], a draw of 5.2 first fits under 10, which gives
			// index 2.
			float rand = Random.Range(0f, weightSums[weightSums.Length - 1]);
			int index = 0;

			for(int i = 0; i < weightSums.Length; i++)
			{
				if(rand <= weightSums[i])
				{
					index = i;
					break;
				}
			} 

			// These two levels allow only idle indices 0 to 2.
			if(Game.currentSelectedLevel == 1004 || Game.currentSelectedLevel == 23){
				index = Mathf.Clamp(index, 0, 2);
			}

			if(name != "Owl_v3"){
				animator.SetInteger ("IdleIndex",index);
			}

			if(autoFlyAway)
			{
				// With autoFlyAway, the bird leaves after about one second of frame time. flewAway
				// then closes this branch, so FlyAway runs once.
				if(timer < 1f)
				{
					timer += Time.deltaTime;
				}
				else
				{
					FlyAway();
				}
			}

		}

		// Hides the object once the timeline is 1.6 s in.
		if(director.time >= 1.6f && toHideWhenFly != null){
			toHideWhenFly.SetActive(false);
		}
	}


	public void FlyAway()
	{
		tweens[0].DOPlay();
		director.Play();
		if(particlesOnFly != null){
			particlesOnFly.Play();
		}

		flewAway = true;
	}

	public void playTween(int nextTweenIndex)
	{
		// Indices past the end are ignored.
		if(nextTweenIndex < tweens.Length)
		{
			tweens[nextTweenIndex].DOPlay();
		}
	}

	public void birdTweet(){
		if(flewAway){
			return;
		}

		float rand = Random.Range(0f, 100f);
		// The level number picks which bird's tweet list and chance apply; levels that match no
		// branch stay silent.
		if(Game.currentSelectedLevel >= 0 && Game.currentSelectedLevel <= 4 || Game.currentSelectedLevel == 1002 || Game.currentSelectedLevel == 1007){
			if(Audio.lib != null && rand < Audio.lib.owlTweetChance){
				Audio.playRandomSound(Audio.lib.owlTweet, false, false, MixerGroup.BIRDCALLS);
			}
		}else if(Game.currentSelectedLevel >= 5 && Game.currentSelectedLevel <= 9 || Game.currentSelectedLevel == 1005){
			if(Audio.lib != null && rand < Audio.lib.crowTweetChance){
				Audio.playRandomSound(Audio.lib.crowTweet, false, false, MixerGroup.BIRDCALLS);
			}
		}else if(Game.currentSelectedLevel >= 10 && Game.currentSelectedLevel <= 14 || Game.currentSelectedLevel == 1003){
			if(Audio.lib != null && rand < Audio.lib.phoenixTweetChance){
				Audio.playRandomSound(Audio.lib.phoenixTweet, false, false, MixerGroup.BIRDCALLS);
			}
		}else if(Game.currentSelectedLevel >= 15 && Game.currentSelectedLevel <= 24 || Game.currentSelectedLevel == 1004 || Game.currentSelectedLevel == 1006){
			if(Audio.lib != null && rand < Audio.lib.dragonTweetChance){
				Audio.playRandomSound(Audio.lib.dragonTweet, false, false, MixerGroup.BIRDCALLS);
			}
		}
	}

	public void birdWingClap(){
		// Face levels get the regular wing sound. isBirdFaceLevel leaves out 1004 and 1006, so
		// those reach the dragon branch.
		if(Game.currentSelectedLevel >= 0 && Game.currentSelectedLevel <= 14 || isBirdFaceLevel()){
			if(Audio.lib != null){
				Audio.playRandomSound(Audio.lib.birdClapWings, false, false, MixerGroup.BIRDCALLS);
			}
		}else if(Game.currentSelectedLevel >= 15 && Game.currentSelectedLevel <= 24 || Game.currentSelectedLevel == 1004 || Game.currentSelectedLevel == 1006){
			if(Audio.lib != null){
				Audio.playRandomSound(Audio.lib.dragonClapWings, false, false, MixerGroup.BIRDCALLS);
			}
		}
	}

	bool isBirdFaceLevel(){
		return Game.isFaceLevel(Game.currentSelectedLevel - 1) && Game.currentSelectedLevel != 1004 && Game.currentSelectedLevel != 1006;
	}
}
