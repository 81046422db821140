/*
 * Plays named sound effects through a pool of AudioSource components on one created GameObject,
 * gated by an SFX on/off flag kept in the game database. Start must run before any other call: it
 * reads the flag, subscribes to its changes, creates the pool and loads the clip data. Source 0 is
 * reserved for overlapping one-shot playback. Sources from index 1 on are handed out for pitched
 * or looping effects, and the pool grows on demand. ToggleAudio writes the flag back to the
 * database, and changes reported by the listener restart or stop looping effects.
 */
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.StoreSystem;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.Services.AudioService{

	public class AudioProvider : IAudio, IProvider{
		private GameObject audioPlayer; // Container object for audio sources
		private List<AudioSource> audioSources; // List to store audiosources
		private AudioData audioData; // Audio data object that contains Clip list

		//Switches
		private bool _isSfxOn = true; // Internal bool, will store SFX switch state
		private const string SFX_ENABLED = "sfx_enabled";

		public AudioProvider(){}

		//MonoBehaviour Methods **********************************************************
		public void Awake(){}

		public void Start(){
			// Default true means sound is on for a player with no stored setting.
			_isSfxOn = GameServices.DB.GetBool(SFX_ENABLED, true);
			GameServices.DB.AddListener<object>(SFX_ENABLED, OnSfxSettingsChanged);

			audioPlayer = new GameObject("AudioPlayer"); // Create object
			audioSources = new List<AudioSource>();

			audioSources.Add(audioPlayer.AddComponent<AudioSource>()); // Add default audioSource
			audioSources.Add(audioPlayer.AddComponent<AudioSource>()); // Add another audioSource

			audioData = Resources.Load<AudioData>("GameData/GameAudioData"); // Read data from resources folder
		}
			
		//Effect METHODS **************************************************************
		public void PlayEffect(string effect, float volume, float pitch, bool isLooping){
			if (_isSfxOn) { // If SFX enabled
				AudioClip clip = audioData.GetEffectClip(effect); // Find audio clip in clip list

				if (clip != null) { // If found
					// PlayOneShot can overlap clips on one source but plays with that source's own
					// pitch and loop settings. Source 0 never has them changed, so only unpitched,
					// non-looping effects take this path.
					if (pitch == 1 && !isLooping) { // If playing with normal pitch
						audioSources[0].PlayOneShot (clip, volume); // Play with first primary audiosource
						return; // Exit method
					} else {
						// Pitched or looping effects need a source of their own, because pitch and
						// loop are set on the whole source.
						AudioSource audioSource = GiveSource (); // Get empty audiosource
						audioSource.volume = volume; // Set given parameters
						audioSource.loop = isLooping;
						audioSource.pitch = pitch;

						audioSource.clip = clip; // Assign audio clip
						audioSource.Play (); // Play audioclip
					}
				}
			}
		}

		public bool IsMuted(){
			return (!_isSfxOn);
		}

		//UI Methods ********************************************************************************
		public void ToggleAudio(){
			_isSfxOn = !_isSfxOn;
			// Persisted under the same key Start reads, so the next Start picks the state back up.
			GameServices.DB.SetBool (SFX_ENABLED, _isSfxOn, false);
		}

		//Internal Methods **************************************************************************
		private AudioSource GiveSource(){
			// Index 0 is skipped because it serves one-shots. For example, with sources [0,1] and
			// 1 playing, the loop finds nothing and a third source is added at index 2. Only
			// Destroy empties the pool.
			for (int i = 1; i < audioSources.Count; i++) { // Exclude first index
				if (!audioSources [i].isPlaying) { // If that audioSource is not playing
					return audioSources[i]; // Return it
				}
			}

			AudioSource newSource = CreateNewSource (); // No free audioSource found, create a new audioSource
			return newSource; // Return new audio source
		}

		private AudioSource CreateNewSource(){
			AudioSource audioSource = audioPlayer.AddComponent<AudioSource>(); // Add a new AudioSource component
			audioSources.Add (audioSource); // Add it to list

			return audioSource; // Return it
		}
		/// <summary>
		/// Called when the sfx settings changes in the DB.
		/// </summary>
		/// <param name="setting">Setting.</param>
		/// <param name="currentValue">Current value.</param>
		private void OnSfxSettingsChanged(object setting, object currentValue){
			// The cast throws if the stored value is not a bool.
			_isSfxOn = (bool)currentValue;
			// Only looping sources are touched, because non-looping effects end by themselves.
			// Turning SFX back on replays each looping source's still-assigned clip from the
			// start.
			for (int i = 1; i < audioSources.Count; i++) { // Exclude first index
				AudioSource currentSource = audioSources[i];
				if (currentSource.loop){
					if (_isSfxOn){
						currentSource.Play();
					} else {
						currentSource.Stop();
					}
				}
			}

		}

		/// <summary>
		/// Destroying the GameObject also destroys the AudioSource components attached to it. The
		/// listener is removed so database changes no longer reach this instance.
		/// </summary>
		public void Destroy(){
			audioSources.Clear ();

			GameServices.DB.RemoveListener<object> (SFX_ENABLED, OnSfxSettingsChanged);
			Object.Destroy (audioPlayer);
		}
	}
}
