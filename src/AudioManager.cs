/*
 * Plays the game's music and sound effects through one shared object that persists across scenes.
 * Awake makes the first instance the shared one and keeps it across scene loads. It adds one music
 * source and a fixed pool of effect sources to that object, and indexes every clip under the
 * Resources audio folder by name; later duplicates destroy themselves. Each effect method takes a
 * source from getSourceFromPool, which resets pitch and volume, then assigns a clip by key,
 * applies any pitch or volume change and plays it. All playback methods rely on Awake having run
 * first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {

	/// <summary>
	/// Set by the first Awake to run and not reset afterwards in this class; it is null until then.
	/// </summary>
	public static AudioManager instance = null;

	AudioSource mMusicAudioSource;

	/// <summary>
	/// Counts only pool steals, not ordinary plays, and is never reset, so the round-robin position
	/// carries over from scene to scene.
	/// </summary>
	int mSoundIndex;
	/// <summary>
	/// The loops in Awake, getSourceFromPool and SetSoundMute all run to this count, so it has to
	/// match the number of sources added to the list.
	/// </summary>
	int sfxPoolSize = 30;
	List<AudioSource> mSfxAudioSourcePool = new List<AudioSource>();
	/// <summary>
	/// Filled once in Awake. Every Play method indexes it directly, so a key with no matching clip
	/// throws KeyNotFoundException.
	/// </summary>
	Dictionary<string, AudioClip> mAudioClipDict = new Dictionary<string, AudioClip>();

	/// <summary>
	/// Only the first instance builds the pool and clip table, so a duplicate adds no sources
	/// before it is destroyed.
	/// </summary>
	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);

			// The music source and all pooled effect sources sit on this same GameObject, so they
			// survive scene loads with it.
			mMusicAudioSource = gameObject.AddComponent<AudioSource>();
			// This starting volume holds only until PlayMapMusic or PlayInGameMusic sets it to
			// 0.8.
			mMusicAudioSource.volume = 0.6f;
			for (int i = 0; i < sfxPoolSize; ++i) {
				mSfxAudioSourcePool.Add(gameObject.AddComponent<AudioSource>());
			}

			AudioClip[] audioClipArray = Resources.LoadAll<AudioClip>("audio");
			for (int i = 0;i < audioClipArray.Length; ++i) {
				// Indexer assignment instead of Add, so two clips with the same name don't throw;
				// the later one in the loaded array wins.
				mAudioClipDict[audioClipArray[i].name] = audioClipArray[i];
			}
		} else if (instance != this) {
			// A second AudioManager, for example one placed in a scene loaded later, destroys its
			// whole GameObject, along with every other component on it.
			Destroy(gameObject);
		}
	}

	// soundboard helper
	AudioSource getSourceFromPool() {
		// The first pass returns the lowest-index idle source. Pitch and volume are reset because
		// earlier calls may have changed them, so callers must set their own pitch or volume only
		// after fetching.
		for (int i = 0; i < sfxPoolSize; ++i) {
			if (!mSfxAudioSourcePool[i].isPlaying) {
				mSfxAudioSourcePool[i].pitch = 1;
				mSfxAudioSourcePool[i].volume = 1;
				return mSfxAudioSourcePool[i];
			}
		}
		Debug.LogWarning("Audio Source Pool passed limit of " + sfxPoolSize + ", stealing sound from first source");
		// When every source is busy, sources are stolen in round-robin order by the counter, e.g.
		// after 31 steals it has taken index 0 for the first and index 0 again for the thirty-first.
		int index = mSoundIndex % sfxPoolSize;
		mSfxAudioSourcePool[index].pitch = 1;
		mSfxAudioSourcePool[index].volume = 1;
		++mSoundIndex;
		return mSfxAudioSourcePool[index];
	}

	/// <summary>
	/// Mute is set on the sources themselves, and getSourceFromPool resets only pitch and volume,
	/// so the setting carries over to every later effect until it is changed again.
	/// </summary>
	public void SetSoundMute(bool mute) {
		for (int i = 0; i < sfxPoolSize; ++i) {
			mSfxAudioSourcePool[i].mute = mute;
		}
	}

	/// <summary>
	/// The music methods never touch mute, so a muted music source stays muted when the track
	/// changes.
	/// </summary>
	public void SetMusicMute(bool mute) {
		mMusicAudioSource.mute = mute;
	}

	// background music
	public void PlayMapMusic() {
		// Assigning the clip and calling Play restarts playback from the beginning, even when this
		// clip is already playing.
		mMusicAudioSource.clip = mAudioClipDict["music_map"];
		mMusicAudioSource.loop = true;
		mMusicAudioSource.volume = 0.8f;
		mMusicAudioSource.Play();
	}

	public void PlayInGameMusic() {
		mMusicAudioSource.clip = mAudioClipDict["music_ingame"];
		mMusicAudioSource.loop = true;
		mMusicAudioSource.volume = 0.8f;
		mMusicAudioSource.Play();
	}

	public void PlayTobeFailSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["tobe_fail"];
		source.Play();
	}

	public void PlayTobeWinSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["tobe_win"];
		source.Play();
	}

	// Lose
	public void PlayFailSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["fail"];
		source.Play();
	}

	// Win
	public void PlayWinSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["win"];
		source.Play();
	}
	




	public void PlayIntroSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["level_intro"];
		source.Play();
	}

	public void PlayButtonSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["button"];
		source.Play();
	}

	// buy
	public void PlayIapSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["purchase_money"];
		source.Play();
	}

	/// <summary>
	/// The coroutine runs on this component, so a pending sound is dropped if the GameObject is
	/// disabled or destroyed before the delay ends.
	/// </summary>
	public void PlayPopWindowSoundWithDelay(float delay) {
		StartCoroutine(PlayPopWindowSound(delay));
	}

	IEnumerator PlayPopWindowSound(float delay) {
		yield return new WaitForSeconds(delay);
		// The source is fetched after the wait, so the pool is checked at play time rather than at
		// call time.
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["popup"];
		source.Play();
	}

	// star
	public void PlayInGameStar(int star) {
		AudioSource source = getSourceFromPool();
		// For example, star 2 gives the key ui_ingame_level_star_2; a star value with no matching
		// clip throws when the dictionary is indexed.
		string key = string.Format("ui_ingame_level_star_{0}", star);
		source.clip = mAudioClipDict[key];
		source.Play();
	}


	public void PlayLevelCompleteStar(int star) {
		AudioSource source = getSourceFromPool();
		// Same keying scheme as PlayInGameStar, with a different prefix.
		string key = string.Format("ui_level_complete_popup_star_{0}", star);
		source.clip = mAudioClipDict[key];
		source.Play();
	}

	public void PlaySelectMapStar(int star) {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["selectMap_star"];
		// Pitch drops by 0.05 for each star below 3: star 3 gives 1.0, star 2 gives 0.95, star 1
		// gives 0.9 and star 0 gives 0.85.
		source.pitch = 1f - (3 - star) * 0.05f;
		source.Play();
	}

	public void PlayLevelUnlock() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["unlock"];
		source.Play();
	}

	// bomb
	public void PlayBombSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["bomb_sound"];
		source.Play();
	}

	public void PlayLineBlastSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["line_blast"];
		// Set after the fetch, which has just reset pitch to 1.
		source.pitch = 1.2f;
		source.Play();
	}

	public void PlayLineAndBombSound() {
		// Unlike the CookieLog wrappers, this Debug.Log call is not gated by
		// Config.RELEASE_VERSION.
		Debug.Log("PlayLineAndBombSound");
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["line_bomb"];
		source.pitch = 1;
		source.Play();
		
		// Schedules a second copy of the same clip 0.2 seconds later at pitch 1. It takes another
		// pool source, so the two plays overlap.
		StartCoroutine(PlaySecondLineAndBombSound(0.2f, 1f));
	}
	
	IEnumerator PlaySecondLineAndBombSound(float delay, float pitch) {
		yield return new WaitForSeconds(delay);
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["line_bomb"];
		source.pitch = pitch;
		source.Play();
	}

	public void PlaySuperBombSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["superBomb"];
		source.Play();
	}
	public void PlayCrossLineBlastSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["crossLine"];
		source.pitch = 1.1f;
		source.Play();
	}

	
	public void PlayTwoUFOBlastSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["ufo_ufo_final_explode"];
		source.Play();
	}


	
	public void PlayTargetCollectedSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["collected"];
		// Unity's float Random.Range includes both ends, so each play gets a pitch from 0.8 to 1.1
		// and repeated collections sound varied.
		source.pitch = Random.Range(0.8f, 1.1f);
		source.Play();
	}
	
	public void PlayRestMoveToPropSound() {
		AudioSource source = getSourceFromPool();
		// Reuses the collected clip, made lower and quieter with a random pitch from 0.7 to 0.8
		// and a random volume from 0.6 to 0.7.
		source.clip = mAudioClipDict["collected"];
		source.pitch = Random.Range(0.7f, 0.8f);
		source.volume = Random.Range(0.6f, 0.7f);
		source.Play();
	}
	

	
	public void PlayIceBreakSound(int type) {
		AudioSource source = getSourceFromPool();
		// Only type 1 selects the first clip; every other value, including 0 or negatives, plays
		// ice_removed_2.
		if(type == 1) {
			source.clip = mAudioClipDict["ice_removed_1"];
		} else {
			source.clip = mAudioClipDict["ice_removed_2"];
		}
		source.Play();
	}
	
	public void PlayChocolateGrowSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["chocolate_grow"];
		source.Play();
	}
	
	public void PlayChocolateBreakSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["chocolate_removed"];
		source.Play();
	}
	
	public void PlayCreateItemSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["item_created"];
		source.pitch = 0.9f;
		source.Play();
	}
	
	public void PlayMergeItemSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["item_merged"];
		source.pitch = 1.1f;
		source.Play();
	}
	
	public void PlayUseBoostSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["booster_shine"];
		source.Play();
	}
	
	public void PlayRotateWheelSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["item_pinwheel-onecolor"];
		source.Play();
	}
	
	public void PlayElectricSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["colorbomb_idle"];
		source.Play();
	}
	
	public void PlayColorBombSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["colorbomb_die"];
		source.pitch = 1.2f;
		source.Play();
	}
	
	
	public void PlayClickSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["click"];
		source.Play();
	}
	
	public void PlayClickWrongSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["clickwrong"];
		source.Play();
	}
	
	public void PlayRabbit1Sound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["getRabbit1"];
		source.Play();
	}
	
	public void PlayRabbit2Sound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["getRabbit2"];
		source.Play();
	}
	
	public void PlayNetBreakSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["netbreak"];
		source.Play();
	}
	
	public void PlayCookieLoopBreakSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["cookieLoopBreak"];
		source.Play();
	}
	
	public void PlayCakeBreakSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["cakebreak"];
		source.Play();
	}
	
	public void PlayBoxBreakSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["boxbreak"];
		source.Play();
	}
	
	public void PlayBeeSwimSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["beeSwim"];
		source.Play();
	}


	public void PlayShuffleSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["shuffle"];
		source.Play();
	}

	public void PlayLandedSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["landed1"];
		source.pitch = Random.Range(0.7f, 1f);		
		// Fixed volume of 0.07, far below the 1 that the pool sets, with a random pitch from 0.7
		// to 1.
		source.volume = 0.07f;
		source.Play();
	}


	public void PlayGreatSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["great"];
		source.Play();
	}

	public void PlayPerfectSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["perfect"];
		source.Play();
	}

	public void PlaySuperSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["super"];
		source.Play();
	}

	public void PlayCookieBlastSound() {
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["cookie_blast"];
		source.Play();
	}
	public void PlayBeeGlueSound() {
		
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["bee_glue"];
		source.Play();
	}
	
	public void PlayHeartFullSound() {
		
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["life_fill"];
		source.Play();
	}


	public void PlayOhohSound() {
		// Like most one-shot effects here, this plays at the pitch 1 and volume 1 set by the pool.
		AudioSource source = getSourceFromPool();
		source.clip = mAudioClipDict["ohoh"];
		source.Play();
	}

}
