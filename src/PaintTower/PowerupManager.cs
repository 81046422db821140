/*
 * Tracks power-up counts and, per power-up, the ids of pieces it was already applied to, along
 * with a reward snapshot of the same data. On each LINE_REACHED event in SINGLE mode the snapshot
 * is rebuilt from the live power-ups; SetPowerupsToRewardTowerPowerups restores it. Both
 * dictionaries are loaded in Awake and written to the DB only outside LEVEL mode. Hammer and
 * freeze use counts for the current run live only in memory.
 */
using BrataRen.Framework.Services;
using BrataRen.PaintTower.Bus;
using BrataRen.PaintTower.Entitas;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrataRen.PaintTower{
    
    // power-up service
	public class PowerupManager: IProvider {

		/// <summary>
		/// Keyed by type. InitPowerupData adds only HAMMER and FREEZE, so the other methods treat
		/// any type without an entry as having count zero and no used ids.
		/// </summary>
		public Dictionary<PowerupType, PowerupData> powerups;
        public Dictionary<PowerupType, PowerupData> rewardTowerPowerups;
		/// <summary>
		/// Session tallies bumped by UsePowerup and cleared by ResetUsedPowerupCounts; they are
		/// never saved.
		/// </summary>
		private int usedHammer;
		private int usedFreeze;
        #region IPROVIDER
		public void Awake() {
			LoadPowerupData();
		}

		public void Start() {
            SimpleBus.SubscribeGameEvent(GameEvent.LINE_REACHED, OnLineReached);
		}

		public void Destroy() {

		}
        #endregion

		public void LoadPowerupData(){
            // if previous game data exists
            if (GameServices.DB.HasKey("powerup"))
            {
                string powerupJson = GameServices.DB.GetString("powerup", string.Empty);
                powerups = JsonConvert.DeserializeObject<Dictionary<PowerupType, PowerupData>>(powerupJson);
                // Older saves may lack the reward key; the snapshot is then built from the loaded
                // power-ups, which only happens in SINGLE mode, and saved.
                if(GameServices.DB.HasKey("rewardpowerup")) {
                    string rewardPowerupJson = GameServices.DB.GetString("rewardpowerup", string.Empty);
				    rewardTowerPowerups = JsonConvert.DeserializeObject<Dictionary<PowerupType, PowerupData>>(rewardPowerupJson);
                }else{
					rewardTowerPowerups = new Dictionary<PowerupType, PowerupData>();
                    OnLineReached(null);
					SaveRewardPowerupData();
				}
            } else {
                // initialize power-up data
                InitPowerupData();
                // A fresh install starts with one hammer and one freeze, and the reward snapshot
                // is seeded from them.
                SavePowerupData();
				rewardTowerPowerups = new Dictionary<PowerupType, PowerupData>();
                OnLineReached(null);
                SaveRewardPowerupData();
            }
        }
        // initializes powerups list
        public void InitPowerupData() {
			powerups = new Dictionary<PowerupType, PowerupData>();
			PowerupData hammerData = new PowerupData();
			hammerData.type = PowerupType.HAMMER;
			hammerData.count = 1;
			hammerData.usedPieceIds = new List<int>();
            powerups.Add(hammerData.type, hammerData);

			PowerupData freezeData = new PowerupData();
			freezeData.type = PowerupType.FREEZE;
            freezeData.count = 1;
			freezeData.usedPieceIds = new List<int>();
            powerups.Add(freezeData.type, freezeData);
        }

        public void ResetLastUsedPieceIds() {
			// The keys are copied to a list first, so entries can be written back to the
			// dictionary while looping.
			List<PowerupType> powerupTypes = new List<PowerupType>(powerups.Keys);
			foreach (PowerupType type in powerupTypes) {
                PowerupData data = powerups[type];
                // Each entry is read into a local, changed and stored back, so the update holds
                // whether PowerupData is a class or a struct; the same pattern is used throughout.
                data.usedPieceIds.Clear();
                powerups[type] = data;
            }
			SavePowerupData();
			powerupTypes = new List<PowerupType>(rewardTowerPowerups.Keys);
            foreach (PowerupType type in powerupTypes)
            {
                PowerupData data = rewardTowerPowerups[type];
                data.usedPieceIds.Clear();
                rewardTowerPowerups[type] = data;
            }
			SaveRewardPowerupData();

        }

        public void ResetUsedPowerupCounts() {
			usedFreeze = 0;
			usedHammer = 0;
        }

        /// <summary>
        /// Copies the current power-ups into the snapshot each time a line is reached in single
        /// mode, each with its own copy of the used-id list.
        /// </summary>
        public void OnLineReached(Dictionary<string, object> data){
            if (GameMode.SINGLE.Equals(Main.Instance.GetGameMode()))
            {
                rewardTowerPowerups.Clear();
				List<PowerupType> powerupTypes = new List<PowerupType>(powerups.Keys);
				foreach (PowerupType type in powerupTypes)
                {
                    PowerupData powerupData = powerups[type];
                    powerupData.usedPieceIds = new List<int>(powerupData.usedPieceIds);
                    rewardTowerPowerups.Add(type, powerupData);
                }
            }
        }

        // sets main towers powerups to reward towers powerups
        public void SetPowerupsToRewardTowerPowerups(){
            // clear previous data
            powerups.Clear();

            // Each used-id list is copied again so that later changes to the live power-ups leave
            // the snapshot intact.
            List<PowerupType> powerupTypes = new List<PowerupType>(rewardTowerPowerups.Keys);
            foreach (PowerupType type in powerupTypes)
            {
                PowerupData powerupData = rewardTowerPowerups[type];
                powerupData.usedPieceIds = new List<int>(powerupData.usedPieceIds);
                powerups.Add(type, powerupData);
            }
            SavePowerupData();
        }

        // adds used powerup id for this powerup ( so that we dont use same powerup on the same piece again
        public void AddUsedPieceIdForPowerup(PowerupType type, int id){
			if(powerups.ContainsKey(type)){
				PowerupData data = powerups[type];
				// Ids are kept unique. Nothing is saved here; persistence waits for
				// SavePowerupData.
				if(!data.usedPieceIds.Contains(id)){
					data.usedPieceIds.Add(id);
					powerups[type] = data; 
				}
			}
        }

		public void CheckFreezeForNewPieces(int referenceId, int newId){
			// if reference id was frozen, freeze new
			if(powerups.ContainsKey(PowerupType.FREEZE)){
				// A new piece derived from a frozen reference piece inherits the freeze.
				if(powerups[PowerupType.FREEZE].usedPieceIds.Contains(referenceId)) {
					AddUsedPieceIdForPowerup(PowerupType.FREEZE, newId);
				}
			}

		}

		// gets powerup count
		public int GetPowerupCount(PowerupType type){
			if(powerups.ContainsKey(type)){
				return powerups[type].count;
			}

			return 0;
		}

		// returns whether this piece has used this powerup or not
		public bool IsPowerupUsedForPieceId(PowerupType type, int id){
			// Outside SINGLE mode this always returns false, so pieces never count as already hit
			// there.
			if(GameMode.SINGLE.Equals(Main.Instance.GetGameMode()) && powerups.ContainsKey(type)){
				return powerups[type].usedPieceIds.Contains(id);
			}

			return false;
		}

		// adds powerup
		public void AddPowerupData(PowerupType type){
            // if multiplierxfive, increase multiplier 
            if (type.Equals(PowerupType.MULTIPLAYER_5))
            {
                // MULTIPLAYER_5 is not stored as a power-up; it adds 5 to the score multiplier
                // instead, for example 1 becomes 6.
                GameServices.ScoreManager.IncreaseScoreMultiplierToDB(5);
            }
			else if(powerups.ContainsKey(type)){ 
				PowerupData data = powerups[type];
				data.count++;
				powerups[type] = data;
			}
		}
		
		// uses powerup
		public void UsePowerup(PowerupType type){
			if(powerups.ContainsKey(type)){
				PowerupData data = powerups[type];

				// Decrements without a lower bound and does not save; SavePowerupData must be
				// called to persist the change.
				data.count--;

				if(type.Equals(PowerupType.HAMMER)){
					usedHammer++;
				}else if(type.Equals(PowerupType.FREEZE)){
					usedFreeze++;
                }

                powerups[type] = data;
            }

        }

		// saves powerup data		
		public void SavePowerupData(){
            // if it is not campaign mode, save powerup data
            if (!GameMode.LEVEL.Equals(Main.Instance.GetGameMode()))
            {
                string powerupJson = JsonConvert.SerializeObject(powerups);
                GameServices.DB.SetString("powerup", powerupJson, false);
            }
		}

		public void SaveRewardPowerupData(){
            // if it is not campaign mode, save powerup data
            if (!GameMode.LEVEL.Equals(Main.Instance.GetGameMode()))
            {
                string powerupJson = JsonConvert.SerializeObject(rewardTowerPowerups);
                GameServices.DB.SetString("rewardpowerup", powerupJson, false);
            }
		}

		public int GetUsedHammerCount(){
			return usedHammer;
		}

		public int GetUsedFreezeCount(){
			return usedFreeze;
		}
       
	}

}
