using BrataRen.Framework.Services;
using BrataRen.PaintTower.Bus;
using BrataRen.PaintTower.Entitas;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrataRen.PaintTower {

	/// <summary>
	/// Campaign level progress for levels 1 to 99, keyed by level id and persisted as JSON.
	/// </summary>
	public class LevelDataManager : IProvider {

		private Dictionary<int, LevelData> levelDatas;
		private int lastLevelId;

		#region IPROVIDER
		public void Awake(){
            // load game data from db
            LoadLevelDatas();
        }

		public void Start(){

		}

		public void Destroy(){

		}
        #endregion

		/// <summary>
		/// When stored data exists, it is used exactly as saved, so the level count comes from the
		/// save rather than from FillInitialData.
		/// </summary>
		public void LoadLevelDatas(){
			//RESTORE DATA
			if(GameServices.DB.HasKey("levels")) {
				string levels = GameServices.DB.GetString("levels", string.Empty);
				levelDatas = JsonConvert.DeserializeObject<Dictionary<int, LevelData>>(levels);
				lastLevelId = GameServices.DB.GetInt("lastlevelid", 0);
				return;
			}
			//PREPARE NEW DATA
			else{
				ResetLevelDatas();
			}
		}


		/// <summary>
		/// The loop bound makes levels 1 to 99 (99 entries), with only level 1 unlocked at the
		/// start.
		/// </summary>
		private void FillInitialData(out Dictionary<int, LevelData> ld){
            ld = new Dictionary<int, LevelData>();
            for (int i = 1; i < 100; i++){
                LevelData levelData = new LevelData();
                levelData.levelId = i;
                if (i == 1)
                {
                    levelData.isUnlocked = true;
                }else{
                    levelData.isUnlocked = false;
                }
                levelData.starCount = 0;
				ld.Add(levelData.levelId, levelData);
            }

			lastLevelId = 0;
		}

		public void ResetLevelDatas(){
			FillInitialData(out levelDatas);         
            SaveLevelDatas();
		}

		/// <summary>
		/// Saves only in campaign mode, so a reset made from another mode changes memory but not
		/// the stored levels.
		/// </summary>
		public void SaveLevelDatas() {   
            // if current mode is campaign then save level datas
            if (GameMode.LEVEL.Equals(Main.Instance.GetGameMode()))
            {
                string levels = JsonConvert.SerializeObject(levelDatas);
                GameServices.DB.SetString("levels", levels, true);
                GameServices.DB.SetInt("lastlevelid", lastLevelId, true);

                SimpleBus.PublishGameEvent(GameEvent.LEVEL_STAR, null);
            }
        }
        
        public Dictionary<int, LevelData> GetLevelDatas(){
			return levelDatas;
        }

		/// <summary>
		/// Keeps the best run only. A run with the same or fewer stars changes nothing and does not
		/// unlock the next level.
		/// </summary>
		public void PopulateLevelData(){
			LevelComponent levelComponent = global::Entitas.Pools.sharedInstance.game.level;
			LevelData levelData = LevelUtil.LevelComponentToLevelData(levelComponent);
			if(levelDatas.ContainsKey(levelData.levelId)){
				// previous level data star count is less than current level star count update use this level data
				if(levelData.starCount > levelDatas[levelData.levelId].starCount){
					levelDatas[levelData.levelId] = levelData;
					if(levelDatas.ContainsKey(levelData.levelId + 1)){
						LevelData nextLevelData = levelDatas[levelData.levelId + 1];
						// LevelData is assigned back to the dictionary after changing it, which
						// matters if LevelData is a struct.
						nextLevelData.isUnlocked = true;
						levelDatas[nextLevelData.levelId] = nextLevelData;
					}

					if(lastLevelId < levelData.levelId){
						lastLevelId = levelData.levelId;
					}
				} 
			}
        }
		// unlocks first X levels which is entered by user ( since levels can be unlocked from outside of the game
		// it is determined by otehr games which have been downloaded already
		public void UnlockFirstXLevels(int lastLevelIdToUnlock){
			for (int i = 1; i <= lastLevelIdToUnlock; i++)
            {
				if(levelDatas.ContainsKey(i)){
					LevelData levelData = levelDatas[i];
					levelData.isUnlocked = true;
					levelData.starCount = System.Math.Max(levelData.starCount, 1);
					levelDatas[levelData.levelId] = levelData;
				}
			}
			// since last unlocked level is the first level for the single mode
			lastLevelId = lastLevelIdToUnlock - 1;
            SaveLevelDatas();
		}

		public int GetLastLevelId(){
			return lastLevelId;
		}
       
	}

}
