using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.Services.AudioService{

	/// <summary>
	/// The effects the game plays; each is found by its clip's name.
	/// </summary>
	public class AudioData : ScriptableObject{
		public List<AudioClip> effects;

		public AudioClip GetEffectClip(string effectName){
			foreach (AudioClip clip in effects) {
				if (clip != null && clip.name == effectName) {
					return clip;
				}
			}
			return null;
		}
	}
}
