/*
 * Keeps a shared flag for whether a gameplay animation is running and announces every change
 * through an event. It also stores a duration that Awake sets to 0.5 and callers can overwrite.
 */
using System;
using BrataRen.Framework.Services;

namespace BrataRen.PaintTower
{
	public class AnimationManager : IProvider {

		public event Action<bool> OnAnimationStateChanged;

		private bool isAnimationRunning;

		private float animationDuration; // this duration only for rolling animation

		public AnimationManager(){}

		public void Awake () {
			
			/* initialize variables */

			animationDuration = 0.5f;
		}

		/// <summary>
		/// Subscribers are notified on every call, even when the value is unchanged.
		/// </summary>
		public void SetAnimationRunningState(bool value){
			isAnimationRunning = value;

			if (OnAnimationStateChanged != null) {
				OnAnimationStateChanged (isAnimationRunning);
			}
		}

		public bool IsAnimationRunning(){
			return isAnimationRunning;
		}

		public void SetAnimationDuration(float duration){
			animationDuration = duration;
		}

		public float GetLastAnimationDuration(){
			return animationDuration;
		}

		public void Destroy () {
		}

		public void Start () {
		}
	}
}
