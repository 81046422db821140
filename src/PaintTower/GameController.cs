using UnityEngine;
using Entitas;

namespace BrataRen.PaintTower {

	/// <summary>
	/// Sits on the "Game Controller" object that Main makes for each game, and sets the game up
	/// from the saved tower.
	/// </summary>
	public class GameController : MonoBehaviour {

		public void InitGameController(GameMode gameMode){
			Camera.main.transform.position = GameServices.TowerDataManager.GetCameraPosition();
			Pools.sharedInstance.game.ReplaceTowerHeight(GameServices.TowerDataManager.GetTowerHeight());
		}
	}
}
