/*
 * The flag is saved to disk at once and read back by IsTutorialDone, which gives false when it was
 * never set. The bus subscription lasts from Start until Destroy.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.PaintTower.Bus;

namespace BrataRen.PaintTower {

	// tutorial service: stores that the tutorial is done when TUTORIAL_DONE is published
	public class TutorialManager : IProvider {

		private const string TUTORIAL_DONE = "tutorialdone";

		#region IPROVIDER
		public void Awake(){

		}

		public void Start(){
			SimpleBus.SubscribeGameEvent(GameEvent.TUTORIAL_DONE, OnTutorialDone);
		}

		public void Destroy(){
			SimpleBus.UnSubscribeGameEvent(GameEvent.TUTORIAL_DONE, OnTutorialDone);
		}
		#endregion

		public bool IsTutorialDone(){
			return GameServices.DB.GetBool(TUTORIAL_DONE, false);
		}

		private void OnTutorialDone(Dictionary<string, object> data){
			// The third argument saves PlayerPrefs at once, so the flag is on disk as soon as it
			// is set.
			GameServices.DB.SetBool(TUTORIAL_DONE, true, true);
		}
	}
}
