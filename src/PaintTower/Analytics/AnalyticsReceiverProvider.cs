using System.Collections.Generic;
using BrataRen.Framework.Logger;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.PaintTower.Bus;

namespace BrataRen.PaintTower.Analytics {

	/// <summary>
	/// Receives the game's events for analytics: counts each new game into the stored game index
	/// and times the current game.
	/// </summary>
	public class AnalyticsReceiverProvider : IProvider {

		private const string GAME_INDEX = "gameindex";

		public DurationManager gameDuration = new DurationManager();

		#region IPROVIDER
		public void Awake(){

		}

		public void Start(){
			SimpleBus.SubscribeGameEvent(GameEvent.START_GAME, OnStartGame);
			SimpleBus.SubscribeGameEvent(GameEvent.END_GAME, OnEndGame);
			SimpleBus.SubscribeGameEvent(GameEvent.UI_ACTION, OnUIAction);
			SimpleBus.SubscribeGameEvent(GameEvent.OFFER_ACTION, OnOfferAction);
		}

		public void Destroy(){
			SimpleBus.UnSubscribeGameEvent(GameEvent.START_GAME, OnStartGame);
			SimpleBus.UnSubscribeGameEvent(GameEvent.END_GAME, OnEndGame);
			SimpleBus.UnSubscribeGameEvent(GameEvent.UI_ACTION, OnUIAction);
			SimpleBus.UnSubscribeGameEvent(GameEvent.OFFER_ACTION, OnOfferAction);
		}
		#endregion

		// 0 on a first launch
		public int GetGameIndex(){
			return GameServices.DB.GetInt(GAME_INDEX, 0);
		}

		private void OnStartGame(Dictionary<string, object> data){
			if (Constants.GameStartType.NEW_GAME.Equals(data["type"])) {
				GameServices.DB.SetInt(GAME_INDEX, GetGameIndex() + 1, true);
			}
			gameDuration.StartDuration();
		}

		private void OnEndGame(Dictionary<string, object> data){
			GGLogger.GetLogWriter("Analytics").Info("Game " + GetGameIndex() + " " + data["type"] + " after " + gameDuration.GetDuration().ToString("0.0") + " s");
		}

		// a button tapped on a screen
		private void OnUIAction(Dictionary<string, object> data){
			GGLogger.GetLogWriter("Analytics").Info(data["screen"] + " " + data["type"]);
		}

		// an offer seen, tapped, bought or expired, with the seconds it still had
		private void OnOfferAction(Dictionary<string, object> data){
			GGLogger.GetLogWriter("Analytics").Info(data["offer_name"] + " " + data["type"] + " " + ((double)data["cooldown"]).ToString("0") + " s");
		}
	}

	// times a game on the frame loop's clock; the clock stops while the game is paused
	public class DurationManager {

		private float elapsed;
		private float since;
		private bool running;

		public void StartDuration(){
			elapsed = 0f;
			since = Time.time;
			running = true;
		}

		public void PauseDuration(){
			if (running) {
				elapsed += Time.time - since;
				running = false;
			}
		}

		public void ContinueDuration(){
			if (!running) {
				since = Time.time;
				running = true;
			}
		}

		public float GetDuration(){
			return running ? elapsed + Time.time - since : elapsed;
		}
	}
}
