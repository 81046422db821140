/*
 * Holds score, high score, piece count and score multiplier. Each value exists twice: a private DB
 * field and a public property that UI code observes through events. The ToDB methods change the
 * field and, in the allowed mode, the stored value. The Action methods copy fields to properties
 * and raise events, so a change reaches listeners only after the matching Action call. The high
 * score follows the score both in storage and in the displayed property.
 */
using System;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.PaintTower {

	public class ScoreManager : IProvider {

		private int scoreDB;
		private int highScoreDB;
		private int pieceCountDB;
		private int scoreMultiplierDB;

		public int Score {
			get;
			private set;
		}

		public int Highscore{
			get;
			private set;
		}

		public int PieceCount {
			get;
			private set;
		}

		public int ScoreMultiplier {
			get;
			private set;
		}

		public event Action<int> OnScoreChanged;
		public event Action<int> OnHighScoreChanged;
		public event Action<int> OnPieceCountChanged;
		public event Action<int> OnScoreMultiplierChanged;

        #region IProvider
        public void Awake(){
			LoadScoreData();
		}

		public void Start(){

		}

		public void Destroy(){

		}
        #endregion
        // loads playerdata
        public void LoadScoreData()
        {
            // sets only db values
            scoreDB = GameServices.DB.GetInt("score", 0);
            highScoreDB = GameServices.DB.GetInt("highscore", 0);
            // Defaults when nothing is stored: a piece count of 5 and a multiplier of 1.
            pieceCountDB = GameServices.DB.GetInt("piececount", 5);
            scoreMultiplierDB = GameServices.DB.GetInt("scoreMultiplier", 1);
            // sets db values and invokes their actions
            SetScoreAction();
            SetHighScoreAction(highScoreDB);
            SetPieceCountAction();
            SetScoreMultiplierAction();
		}

        public void ResetScoreData() {
            scoreDB = 0;
            highScoreDB = 0;
            // Random.Range with ints excludes the upper bound, so this gives 1 to 10. The reset
            // values are only set in memory and published; nothing is written to the DB.
            pieceCountDB = UnityEngine.Random.Range(1, 11);
            scoreMultiplierDB = 1;

            SetScoreAction();
            SetHighScoreAction(highScoreDB);
            SetPieceCountAction();
            SetScoreMultiplierAction();
        }

		//Actions
		public void SetScoreAction() {
            Score = scoreDB;
			if(OnScoreChanged != null) {
				OnScoreChanged(Score);
			}
            // Raises the displayed high score whenever the displayed score passes it.
            ControlHighScoreAction();
		}

        private void ControlHighScoreAction()
        {
            if (Score > Highscore)
            {
                SetHighScoreAction(Score);
            }
        }

        private void SetHighScoreAction(int value) {
            Highscore = value;
			if(OnHighScoreChanged != null) {
				OnHighScoreChanged(Highscore);
			}
		}

		public void SetPieceCountAction() {
			PieceCount = pieceCountDB;
			if(OnPieceCountChanged != null) {
				OnPieceCountChanged(PieceCount);
			}
		}

		public void SetScoreMultiplierAction() {
			ScoreMultiplier = scoreMultiplierDB;
			if(OnScoreMultiplierChanged != null) {
				OnScoreMultiplierChanged(ScoreMultiplier);
			}
		}

		//DB
		public void AddScoreToDB(int value, bool isReward = false){
            //Single Player
            if(!isReward){
                // Normal points are scaled by the multiplier, reward points are not. For example,
                // 10 points at multiplier 3 adds 30, while a reward of 10 adds 10.
                SetScoreToDB(scoreDB + value * scoreMultiplierDB);
            }else //Reward
            {
                SetScoreToDB(scoreDB + value);
			}
           
		}

		private void SetScoreToDB(int value) {
            scoreDB = value;
            // The in-memory score always changes, but the stored score and stored high score
            // update only in SINGLE mode.
            if (GameMode.SINGLE.Equals(Main.Instance.GetGameMode()))
            {
                GameServices.DB.SetInt("score", value, true);
                ControlHighScoreDB(value);
            }
		}

		private void SetHighScoreDB(int value)
        {
            highScoreDB = value;
            GameServices.DB.SetInt("highscore", value, true);
        }

        private void ControlHighScoreDB(int score)
        {
            if(score > highScoreDB) {
                SetHighScoreDB(score);
            }
        }

		public void SetPieceCountToDB(int value) {
			pieceCountDB = value;
            if (GameMode.SINGLE.Equals(Main.Instance.GetGameMode()))
            {
                GameServices.DB.SetInt("piececount", value, true);
            }
		}

		public void IncreaseScoreMultiplierToDB(int multiplier = 1) {
			scoreMultiplierDB += multiplier;
			// Updates the property directly without raising OnScoreMultiplierChanged.
			ScoreMultiplier = scoreMultiplierDB;
            // prevents level mode overriding main tower data
            if(!GameMode.LEVEL.Equals(Main.Instance.GetGameMode())){
                GameServices.DB.SetInt("scoreMultiplier", scoreMultiplierDB, true);
            }
            
		}

		private void SetScoreMultiplier (int value) {
			scoreMultiplierDB = value;
            // prevents level mode overriding main tower data
            if (!GameMode.LEVEL.Equals(Main.Instance.GetGameMode()))
            {
                GameServices.DB.SetInt("scoreMultiplier", scoreMultiplierDB, true);
            }
		}

        public void ResetScoreDBAndAction() {
			SetScoreToDB(0);
            SetScoreAction();
        }

		public void ResetPieceCountDBAndAction() {
			// Gives 1 to 8, a narrower range than ResetScoreData uses.
			int pieceCount = UnityEngine.Random.Range(1, 9);
            SetPieceCountToDB(pieceCount);
            SetPieceCountAction();
        }

		public void ResetScoreMultiplierDBAndAction() {
			SetScoreMultiplier(1);
            SetScoreMultiplierAction();
        }

		public void ResetPieceCountDB() {
            int pieceCount = UnityEngine.Random.Range(1, 9);
            SetPieceCountToDB(pieceCount);
        }

        public void ResetScoreMultiplierDB()
        {
            SetScoreMultiplier(1);
        }
	}

}
