/*
 * Unity entry component that boots the game services and object pool, then runs game sessions.
 * Play builds a game controller for SINGLE or LEVEL mode. End-of-game paths may offer a
 * rewarded-video popup, show an interstitial, and save or reset data, while Restart tears the game
 * down and plays again. A static instance set in Awake lets other code read the current mode and
 * the shared tower objects. Several data resets and the controller setup are deferred by one frame
 * through Util.FrameDelayedCall.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using BrataRen.PaintTower;
using BrataRen.PaintTower.Notification;
using BrataRen.MenuSystem;
using BrataRen.PaintTower.Bus;
using BrataRen.Framework.Services;
using Analytics = BrataRen.PaintTower.Analytics;

namespace BrataRen.PaintTower
{
	public class Main : MonoBehaviour {

		public MenuManager menuManager;

		private GameObject game;

		private GameObject tower;
		private GameObject towerPieces;
		private GameObject pieceBase;
		private GameObject line;

		private GameMode gameMode;

		/// <summary>
		/// Set in Awake and never cleared. Other classes, AdManager among them, read the game mode
		/// through it.
		/// </summary>
		private static Main instance; 

		public static Main Instance {
			get {
				return instance;
			}
		}

		void Awake(){
			instance = this;

			// Runs before Start, which already calls the ad, store and analytics services.
			GameServices.Initialize ();

			gameMode = GameMode.NONE;

			Application.targetFrameRate = GameConfig.Instance.targetFrameRate;

			Input.multiTouchEnabled = GameConfig.Instance.multiTouchEnabled;

			Pools pools = Pools.sharedInstance;
			pools.SetAllPools ();
		}

		void Start(){
			// The pool is registered before any game starts, so controllers created by Play can
			// take pooled objects.
			InitializeObjectPool ();

			pieceBase = new GameObject ("Piece Base");

			ThemeUtil.LoadTheme ();

			GameServices.AdManager.PrepareRewardedVideo ();

			GameServices.CrossPromoManager.SetRandomCrossPromoData ();

			SimpleBus.SubscribeGameEvent (GameEvent.DOWNLOAD_CROSS_PROMO, DownloadCrossPromo);

			SimpleBus.PublishGameEvent (GameEvent.FETCH_PRODUCTS);

			// The starter pack is offered only after at least one game has been counted.
			if (GameServices.AnalyticsReceiverProvider.GetGameIndex () > 0 && GameServices.StoreManager.CanOfferStarterPack ()) {
				GameServices.StoreManager.OfferStarterPack ();
			}
				
		}

		void Update(){
			if (Input.GetKeyDown (KeyCode.Escape)) {
				
				// Escape is handled from the top down. A tutorial popup quits the app, a reward
				// popup ends the game as a loss, and any other popup is closed. Without a popup,
				// the menu underneath decides whether to end the game, return to MainMenu or quit.
				Menu popup = menuManager.GetPresentingPopup ();
				
				if (popup is TutorialPopup) {
					Application.Quit ();
					return;
				}
				
				if (popup is RewardPopup) {
					EndGame (false);
					return;
				}
				
				if (popup != null) {
					popup.OnWillDisappear (null);
					menuManager.Dequeue (popup);
					return;
				}
				
				Menu gameMenu = menuManager.GetPresentingMenu ();
				
				if (gameMenu is InGameMenu || gameMenu is LevelInGameMenu) {
					// there is no back button for in game menu

					// allow quit only when no animation is running
					if (!GameServices.AnimationManager.IsAnimationRunning ()) {
						EndGame (true);
					}

				} else if (!(gameMenu is MainMenu)) {
					menuManager.Present <MainMenu> ();
				} else {
					
					Application.Quit ();
				}
			}
		}

		public void Play( GameMode mode = GameMode.SINGLE ){
			ThemeUtil.LoadTheme ();

			gameMode = mode;

			switch(gameMode){

			case GameMode.SINGLE:
				
				GameServices.TowerDataManager.LoadTowerData();

				menuManager.Present<InGameMenu>();

				// A saved unfinished tower makes the START_GAME type LOAD_GAME; otherwise it is
				// NEW_GAME.
				SimpleBus.PublishGameEvent(GameEvent.START_GAME, new Dictionary<string, object>{
					{"type", GameServices.TowerDataManager.HasUnfinishedGame() ? Constants.GameStartType.LOAD_GAME : Constants.GameStartType.NEW_GAME}
				});

				break;

			case GameMode.LEVEL:

				// Level games always start fresh, so stored tower and reward data are cleared
				// first.
				GameServices.TowerDataManager.ResetTowerAndRewardData();

				menuManager.Present<LevelInGameMenu>();

				SimpleBus.PublishGameEvent (GameEvent.START_GAME, new Dictionary<string, object> {
					{ "type", Constants.GameStartType.NEW_GAME }
				});

				break;
			}

			// The controller components are added one frame later. Any other mode still creates
			// this object, but it presents no menu and sends no START_GAME event.
			game = new GameObject ("Game Controller");

			Util.FrameDelayedCall (1, () => {

				game.AddComponent<InputController>();
				game.AddComponent<GameController>().InitGameController( gameMode );

			});

			// whenever new game begins, game is not ended
			GameServices.TowerDataManager.SetGameEnded(false);

			// Every Play call, including those from Restart, counts toward the restart threshold
			// that can force an interstitial.
			GameServices.AdManager.IncreaseRestartGameCount ();
		}

		/// <summary>
		/// Offers RewardPopup only when a rewarded video is available, the reward tower piece id is
		/// positive, and no offer was made yet for this game index; otherwise the game ends
		/// directly. Example: with game index 5 and last offered index 4, the popup shows and 5 is
		/// recorded, so a second call in the same game ends it.
		/// </summary>
		public void RewardBeforeEndGame(bool isQuit){
			if (GameServices.AdManager.CanShowRewardedVideo ()) {
				if (GameServices.TowerDataManager.GetRewardTowerData ().pieceId > 0) {
					int gameIndex = GameServices.AnalyticsReceiverProvider.GetGameIndex ();
					int lastEndGameRVShowedGameIndex = GameServices.AdManager.GetLastEndGameRVShowedGameIndex ();

					if (lastEndGameRVShowedGameIndex < gameIndex) {
						// first save data for continue option in RewardPopup
						GameServices.TowerDataManager.SaveTowerData ();
						GameServices.TowerDataManager.SaveRewardTowerData ();
						menuManager.CloseAllOtherPopus<RewardPopup> ();

						// mark this game index for rewarded video which will be shown on this popup
						GameServices.AdManager.SetLastEndGameRVShowedGameIndex (gameIndex);

						menuManager.Present<RewardPopup> ();
					} else {
						EndGame (isQuit);
					}
				} else {
					EndGame (isQuit);
				}
			} else {
				EndGame (isQuit);
			}
		}

		public void EndGame( bool isQuit ){
			int gameIndex = GameServices.AnalyticsReceiverProvider.GetGameIndex ();

			// For the first two counted games, notifications are reset instead of showing an
			// interstitial. Both actions run 0.5 s later.
			if (gameIndex < 2) {

				Util.DelayedCall (0.5f, NotificationUtil.ResetNotifications);

			} else {

				// First show interstitial, after that remove all data
				// otherwise interstitial aborts other ad requests (for example missingly banner will be requested)
				Util.DelayedCall (0.5f, () => {
					GameServices.AdManager.ShowInterstitial ();
				});
			}

			// The game-over component is removed so the next session does not start already
			// flagged as over.
			if(Pools.sharedInstance.game.hasGameOver)
				Pools.sharedInstance.game.RemoveGameOver();

			if (GameMode.SINGLE.Equals (gameMode)) {
				EndGameSingleMode (isQuit);
			} else if (GameMode.LEVEL.Equals (gameMode)) {
				EndGameLevelMode (isQuit);
			}

			// The controller object is destroyed straight away, while resets from the loss path
			// still run one frame later.
			DestroyGame ();
		}

		private void EndGameSingleMode(bool isQuit){
			menuManager.CloseAll ();
			menuManager.Present<MainMenu>();

			// Quitting to the menu saves everything so the run can resume. A real game over
			// instead clears score, tower and powerup data on the next frame.
			if (isQuit) {

				SimpleBus.PublishGameEvent (GameEvent.END_GAME, new Dictionary<string, object>{
					{ "type", Constants.GameEndType.BACK_TO_MENU }
				});

				GameServices.TowerDataManager.SaveTowerData ();
				GameServices.TowerDataManager.SaveRewardTowerData();
				GameServices.PowerupManager.SavePowerupData();
				GameServices.PowerupManager.SaveRewardPowerupData();
				GameServices.PowerupManager.ResetUsedPowerupCounts ();

			} else {

				SimpleBus.PublishGameEvent (GameEvent.END_GAME, new Dictionary<string, object>{
					{ "type", Constants.GameEndType.END_GAME }
				});

				GameServices.Audio.PlayEffect("gameover", 1f, 1f, false);

				Util.FrameDelayedCall (1, () => {

					GameServices.ScoreManager.ResetScoreDBAndAction ();
					GameServices.ScoreManager.ResetPieceCountDBAndAction ();
					GameServices.ScoreManager.ResetScoreMultiplierDBAndAction ();

					GameServices.TowerDataManager.ResetTowerAndRewardData ();
					GameServices.TowerDataManager.SetGameEnded (true);

					GameServices.PowerupManager.ResetLastUsedPieceIds ();
					GameServices.PowerupManager.ResetUsedPowerupCounts ();

				});
			}
		}

		private void EndGameLevelMode(bool isQuit){
			// always save level datas

			GameServices.LevelDataManager.SaveLevelDatas ();

			if (isQuit) {

				SimpleBus.PublishGameEvent (GameEvent.END_GAME, new Dictionary<string, object>{
					{ "type", Constants.GameEndType.BACK_TO_MENU }
				});

			} else {

				SimpleBus.PublishGameEvent (GameEvent.END_GAME, new Dictionary<string, object>{
					{ "type", Constants.GameEndType.LEVEL_END_GAME }
				});

				GameServices.Audio.PlayEffect("gameover", 1f, 1f, false);

				menuManager.CloseAll ();
			}

			// Both level paths end on LevelsMenu, but only the loss path closes the other menus
			// first.
			menuManager.Present<LevelsMenu>();
		}

		public void Restart(){
			int levelId = -1;

			switch(gameMode){
			case GameMode.SINGLE:
				SimpleBus.PublishGameEvent(GameEvent.END_GAME, new Dictionary<string, object>{
					{"type", Constants.GameEndType.RESTART}
				});
				break;
			case GameMode.LEVEL:
				// Read before DestroyGame and reapplied with ReplaceLevel on the next frame, so
				// the same level restarts. The -1 set for single mode skips that step.
				levelId = Pools.sharedInstance.game.level.levelId;

				SimpleBus.PublishGameEvent(GameEvent.END_GAME, new Dictionary<string, object>{
					{"type", Constants.GameEndType.LEVEL_RESTART}
				});
				break;
			}

			DestroyGame();

			Util.FrameDelayedCall (1, () => {

				/* data resets */

				GameServices.ScoreManager.ResetScoreDBAndAction();
				GameServices.ScoreManager.ResetPieceCountDBAndAction();
				GameServices.ScoreManager.ResetScoreMultiplierDBAndAction();

				GameServices.TowerDataManager.ResetTowerAndRewardData();
				GameServices.TowerDataManager.SetGameEnded(true);

				GameServices.PowerupManager.ResetLastUsedPieceIds();
				GameServices.PowerupManager.ResetUsedPowerupCounts();

				if(levelId > 0)
					Pools.sharedInstance.game.ReplaceLevel(levelId, 0);

				Play(gameMode);

			});
		}

		void DestroyGame(){
			Destroy ( game );
		}

		/// <summary>
		/// Each RegisterObject call gives a resource path, a pool key and a count, such as 100
		/// tiles. Init is called first with this transform.
		/// </summary>
		private void InitializeObjectPool(){
			//Tile Container
			ObjectPool.GetInstance().Init(transform);
			ObjectPool.GetInstance().RegisterObject("Game/Piece/Tile", "Tile", 100);

			//InputTile Container
			ObjectPool.GetInstance ().RegisterObject ("Game/Tower/InputTile", "InputTile", 12);
			ObjectPool.GetInstance ().RegisterObject ("Game/Tower/ShadowInputTile", "ShadowInputTile", 12);

			//Physics Container
			ObjectPool.GetInstance ().RegisterObject("Game/Piece/PieceRB2D", "PieceRB2D", 100);

			//BaseContainer
			ObjectPool.GetInstance ().RegisterObject("Game/Tower/Base", "Base", 1);
			ObjectPool.GetInstance ().RegisterObject("Game/Tower/GameBase", "GameBase", 1);

			//BorderContainer
			ObjectPool.GetInstance ().RegisterObject("Game/Tower/Border", "Border", 1);

			//LineContainer
			ObjectPool.GetInstance ().RegisterObject ("Game/Tower/Line", "Line", 1);
			ObjectPool.GetInstance ().RegisterObject ("Game/Tower/EmptyLine", "EmptyLine", 1);

			ObjectPool.GetInstance ().RegisterObject ("Game/TutorialHand", "TutorialHand", 1);

			// Extras

			ObjectPool.GetInstance ().RegisterObject ("Game/Extras/Crown", "Crown", 2);
			ObjectPool.GetInstance ().RegisterObject ("Game/Extras/Star", "Star", 2);

			// TowerPieces

			ObjectPool.GetInstance ().RegisterObject ("Game/Tower/TowerPieces", "TowerPieces", 1);

			//Tower Container
			ObjectPool.GetInstance ().RegisterObject("Game/Tower/Tower", "Tower", 1);

			// Effects
			ObjectPool.GetInstance ().RegisterObject ("Game/Effects/ParticleMatch", "ParticleMatch", 20);
			ObjectPool.GetInstance ().RegisterObject ("Game/Effects/Confetti", "Confetti", 4);
			ObjectPool.GetInstance ().RegisterObject ("Game/Extras/Bubble", "Bubble", 5);
			ObjectPool.GetInstance ().RegisterObject ("Game/Extras/PowerupBubble", "PowerupBubble", 3);

			// LevelButton
			ObjectPool.GetInstance ().RegisterObject ("Game/LevelButton", "LevelButton", 100);
		}

		public GameObject GetTowerGameObject(){
			return tower;
		}

		public void SetTowerGameObject(GameObject go){
			tower = go;
		}

		public GameObject GetTowerPiecesGameObject(){
			return towerPieces;
		}

		public void SetTowerPiecesGameObject(GameObject go){
			towerPieces = go;
		}

		public GameObject GetPieceBaseGameObject(){
			return pieceBase;
		}

		public GameObject GetLineGameObject(){
			return line;
		}

		public void SetLineGameObject( GameObject go ){
			line = go;
		}

		public GameMode GetGameMode(){
			return gameMode;
		}

		void DownloadCrossPromo(Dictionary<string, object> data){
			StartCoroutine (GameServices.CrossPromoManager.DownloadCrossPromoData (this));
		}

		void OnApplicationPause(bool pauseStatus){
			// Data is saved on pause only, not on resume. Notifications are reset once at least
			// one game has been counted.
			if (pauseStatus) {
				// we will manually save the datas if game mode is single or level
				// because iOS do not properly save data on application suspend or resume

				if (GameMode.SINGLE.Equals (gameMode)) {
					GameServices.TowerDataManager.SaveTowerData ();
					GameServices.TowerDataManager.SaveRewardTowerData ();
					GameServices.PowerupManager.SavePowerupData ();
					GameServices.PowerupManager.SaveRewardPowerupData ();

				} else if (GameMode.LEVEL.Equals (gameMode)) {
					GameServices.LevelDataManager.SaveLevelDatas ();
				}


				// PAUSE RECEIVED
				Debug.Log ("Pause received");

				// The analytics provider is fetched from the service locator directly here, while
				// the rest of the class goes through GameServices.
				int gameIndex = ServiceLocator.Instance.GetService<Analytics.AnalyticsReceiverProvider> ().GetGameIndex ();

				if (gameIndex >= 1) {

					NotificationUtil.ResetNotifications ();

				}
			}
		}

		void OnApplicationQuit(){
			// if game mode is none, game quit on menu
			if (gameMode.Equals (GameMode.NONE) && GameServices.AnalyticsReceiverProvider.GetGameIndex () == -1) {
				// this code fixes the bug that
				// rarely the analytics game index sets to 0 after the game is closed on menu
				GameServices.DB.SetInt ("gameindex", 0, true);
			}

			// These are the same saves as on pause, so quitting in the middle of a game keeps the
			// current run.
			if (GameMode.SINGLE.Equals(gameMode)) {
				GameServices.TowerDataManager.SaveTowerData ();
				GameServices.TowerDataManager.SaveRewardTowerData ();
				GameServices.PowerupManager.SavePowerupData ();
				GameServices.PowerupManager.SaveRewardPowerupData ();

			} else if (GameMode.LEVEL.Equals (gameMode)) {
				GameServices.LevelDataManager.SaveLevelDatas ();
			}


		}
	}
}
