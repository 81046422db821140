/*
 * Holds the live tower state and a reward snapshot that the player can fall back to. The live
 * state covers pieces by id, camera and line heights, tower height, color index, piece counter and
 * duration. Every LINE_REACHED event rebuilds the snapshot from the live tower minus its newest
 * piece, and SetTowerDataToRewardTowerData copies it back. LoadTowerData restores both from the DB
 * when an unfinished game exists; otherwise it resets them along with ScoreManager's score, piece
 * count and multiplier. Setters change memory only; the DB is written by the Save methods, and
 * only in SINGLE mode.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using BrataRen.PaintTower.Entitas;
using BrataRen.PaintTower.Bus;
using BrataRen.Framework.Services;

namespace BrataRen.PaintTower{

	public class TowerDataManager : IProvider {

        /// <summary>
        /// TowerData is a struct, since FillInitialData assigns an out parameter field by field.
        /// Field assignments here therefore change this stored value, while callers of the getters
        /// receive copies.
        /// </summary>
        private TowerData towerData;
        private bool gameEnded;

        // stores data for reward screen, can be overrided ( by continue )
		private TowerData rewardTowerData;

		#region IPROVIDER
		/// <summary>
		/// Awake only creates empty values; LoadTowerData or ResetTowerAndRewardData fills them and
		/// must run before pieces are used or a line is reached.
		/// </summary>
		public void Awake(){
			towerData = new TowerData();
			rewardTowerData = new TowerData();
        }

		public void Start(){
			SimpleBus.SubscribeGameEvent(GameEvent.LINE_REACHED, OnLineReached);
		}

		public void Destroy(){

		}

		#endregion

		public void LoadTowerData(){
            // A missing flag counts as ended, so a first launch prepares a new game.
            gameEnded = GameServices.DB.GetBool("gameended", true);
            //RESTORE DATA
            if(GameServices.DB.HasKey("board") && !gameEnded) {
                string board = GameServices.DB.GetString("board", string.Empty);
                towerData = JsonConvert.DeserializeObject<TowerData>(board);
                //If Rewardtower not exists
                if(GameServices.DB.HasKey("rewardtower")){
					string data = GameServices.DB.GetString("rewardtower", string.Empty);
					rewardTowerData = JsonConvert.DeserializeObject<TowerData>(data);
				}else{
                    rewardTowerData = new TowerData();
                    FillInitialData(out rewardTowerData);
					SaveRewardTowerData();
                }

			return;
			}
			//PREPARE NEW DATA
			else{
                ResetTowerAndRewardData();
                // Starting a new game also resets the score, piece count and multiplier.
                GameServices.ScoreManager.ResetScoreDBAndAction();
				GameServices.ScoreManager.ResetPieceCountDBAndAction();
				GameServices.ScoreManager.ResetScoreMultiplierDBAndAction();
			}
		}


		private void FillInitialData(out TowerData t){
			t.pieces = new Dictionary<int, PieceData>();
            t.cameraPositionY = 0f;
            // The line starts at y -1.9; the piece counter starts at -1, so the first
            // SetNextPieceId yields id 0.
            t.linePositionY = -1.9f;
			t.lineCollided = false;
			t.towerHeight = 0;
			t.colorIndex = 0;
			t.duration = 0f;
            t.pieceId = -1;
		}

		public void ResetTowerAndRewardData(){
            gameEnded = true;
			FillInitialData(out towerData);  
			FillInitialData(out rewardTowerData);       
            // In modes other than SINGLE these saves do nothing, so only memory is reset.
            SaveTowerData();
			SaveRewardTowerData();
		}

        public void ResetTowerData() {
            FillInitialData(out towerData);
        }

		public void SaveTowerData(){
            //If not campaign, save tower
            if (GameMode.SINGLE.Equals(Main.Instance.GetGameMode())){
                string board = JsonConvert.SerializeObject(towerData);
                GameServices.DB.SetString("board", board, false);
			}
		}

		public void SaveRewardTowerData() {
            if (GameMode.SINGLE.Equals(Main.Instance.GetGameMode()))
            {
                string board = JsonConvert.SerializeObject(rewardTowerData);
                GameServices.DB.SetString("rewardtower", board, false);
            }
        }

		public void OnLineReached(Dictionary<string, object> data){

			//Caption Reward Tower data
            rewardTowerData.pieces.Clear();
            // Entries are copied into the snapshot's own dictionary, so later adds and removes on
            // the live tower do not change it.
            foreach (var id in towerData.pieces.Keys){
				rewardTowerData.pieces.Add(id, towerData.pieces[id]);
			}

            rewardTowerData.cameraPositionY = towerData.cameraPositionY;
            rewardTowerData.linePositionY = towerData.linePositionY;
            rewardTowerData.lineCollided = towerData.lineCollided;
            rewardTowerData.towerHeight = towerData.towerHeight;
			// The snapshot steps the color back by one with wraparound. For example, with 5
			// colors, index 0 gives -1 and then 4; the piece counter steps back the same way.
			int colorIndex = towerData.colorIndex - 1;
            if (colorIndex < 0)
            {
				colorIndex = PieceColorUtil.GetColorCount() + colorIndex;
            }
            rewardTowerData.colorIndex = colorIndex;
			rewardTowerData.pieceId = towerData.pieceId - 1;
            //Remove reached piece from rewardTower
			rewardTowerData.pieces.Remove(towerData.pieceId);

			
		}

        public void OnLineAnimationCompleted(){
            // The line's final position is known only after its animation, so the snapshot is
            // refreshed here.
            rewardTowerData.linePositionY = towerData.linePositionY;
            rewardTowerData.lineCollided = towerData.lineCollided;
        }

        public void SetTowerDataToRewardTowerData()
        {
            towerData.pieces.Clear();
            // Mirrors OnLineReached in the other direction; afterwards the live tower is the
            // snapshot.
            foreach (var id in rewardTowerData.pieces.Keys)
            {
                towerData.pieces.Add(id, rewardTowerData.pieces[id]);
            }

            towerData.cameraPositionY = rewardTowerData.cameraPositionY;
            towerData.linePositionY = rewardTowerData.linePositionY;
            towerData.lineCollided = rewardTowerData.lineCollided;
            towerData.towerHeight = rewardTowerData.towerHeight;
            towerData.colorIndex = rewardTowerData.colorIndex;
            towerData.pieceId = rewardTowerData.pieceId;
            //PieceCount set
            GameServices.ScoreManager.SetPieceCountAction();
        }

        public TowerData GetRewardTowerData(){
            return rewardTowerData;
        }

		public void SetGameEnded(bool ended) {
            gameEnded = ended;
            GameServices.DB.SetBool("gameended", ended, true);
		}

		public bool HasUnfinishedGame() {
            return !gameEnded;
		}

		public float GetTowerHeight(){
			return towerData.towerHeight;
		}

		public void SetTowerHeight(float height){
            towerData.towerHeight = height;
		}

        public bool GetLineCollided(){
            return towerData.lineCollided;
        }

		public void SetLineCollided(bool collided){
            towerData.lineCollided = collided;
		}

		public Vector3 GetCameraPosition(){
			return new Vector3(0, towerData.cameraPositionY, -10f);
		}

		public void SetCameraPosition(Vector3 basePos){
            towerData.cameraPositionY = basePos.y;
		}

		public Vector3 GetLinePosition(){
			float xBoundary = Util.GetBottomXBoundaryOfMainCamera();
			// x is 12.5 from the main camera's bottom x boundary, so it follows screen width,
			// while y comes from the saved line height.
			return new Vector3(12.5f + xBoundary, towerData.linePositionY, 0);
		}

		public void SetLinePosition(float lineY){
            towerData.linePositionY = lineY;
		}

		public void AddPieceToData(PieceComponent pieceComponent){
			PieceData pieceData = PieceUtil.PieceComponentToPieceData(pieceComponent);
            // Dictionary.Add throws if the id is already present, so each piece id must be new, as
            // SetNextPieceId provides.
            towerData.pieces.Add(pieceData.pieceId, pieceData);
		}

		public void RemovePieceFromData(PieceComponent pieceComponent){
			if(towerData.pieces.ContainsKey(pieceComponent.pieceId)){
				towerData.pieces.Remove(pieceComponent.pieceId);
			}
		}

		public void PopulatePieceData(PieceComponent pieceComponent)
        {
            // Only pieces already added are updated; unknown ids are ignored.
            if (towerData.pieces.ContainsKey(pieceComponent.pieceId))
            {
                PieceData pieceData = towerData.pieces[pieceComponent.pieceId];
                pieceData.piecePosition = pieceComponent.piecePosition;
                pieceData.pieceRotatitonZ = pieceComponent.pieceRotatitonZ;
                pieceData.childPositions = pieceComponent.childPositions;
                pieceData.colorIndex = pieceComponent.colorIndex;
                towerData.pieces[pieceComponent.pieceId] = pieceData;
            }
        }

		public Dictionary<int, PieceData> GetPieces(){
			return towerData.pieces;
		}

		public void SetDuration(float duration){
            towerData.duration = duration;
		}

		public float GetDuration(){
			return towerData.duration;
		}

		public void SetNextPieceId(){
            towerData.pieceId ++;
		}

		public int GetLastPieceId(){
			return towerData.pieceId;
		}
    
		public void UpdatePieceColorData(){
            // Cycles through the colors, for example index 4 with 5 colors wraps to 0.
            int nextColorIndex = towerData.colorIndex + 1;
            if (nextColorIndex >= PieceColorUtil.GetColorCount())
            {
                nextColorIndex = 0;
            }
			towerData.colorIndex = nextColorIndex;
		}

		public int GetPieceColorIndex(){
			return towerData.colorIndex;
		}

	}

}
