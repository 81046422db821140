/*
 * Checks what the score, powerup, tower and level managers keep in the DB and across a relaunch.
 * It also covers how the reward tower snapshot, taken when the line is reached, rolls the tower
 * and powerups back. The managers are driven directly after PlayPastTutorial or PlayLevel, and the
 * stored JSON is read back by key.
 */
using System.Collections.Generic;
using BrataRen.PaintTower;
using BrataRen.PaintTower.Entitas;
using Entitas;
using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void ScorePowerupsAndTowerAreSavedOnPauseAndTheGameIsResumedAfterARestart()
    {
        using (var game = new Game())
        {
            game.PlayPastTutorial();
            GameServices.ScoreManager.AddScoreToDB(3);
            GameServices.PowerupManager.UsePowerup(PowerupType.HAMMER);
            Game.GrowTowerToTheLine();
            // Pausing writes the board and powerups: GrowTowerToTheLine leaves piece 2 last, and
            // the hammer use leaves a count of 0.
            game.host.Run("pause");
            Assert.Contains("\"pieceId\":2", GameServices.DB.GetString("board"));
            Assert.Contains("\"count\":0", GameServices.DB.GetString("powerup"));
            game.Relaunch();
            Assert.Contains("highscore \"3\"", game.Show());
            Assert.Equal(0, GameServices.PowerupManager.GetPowerupCount(PowerupType.HAMMER));
            // Play resumes the saved tower: piece 2 is last, the snapshot sits one piece back at
            // 1, and the game index stays 1 instead of counting a new game.
            game.Tap("play");
            Assert.Equal(2, GameServices.TowerDataManager.GetLastPieceId());
            Assert.Equal(1, GameServices.TowerDataManager.GetRewardTowerData().pieceId);
            Assert.Equal(1, GameServices.AnalyticsReceiverProvider.GetGameIndex());
        }
    }

    [Fact]
    public void LevelProgressKeepsTheBestStarsUnlocksTheNextAndIsSavedOnlyInLevelMode()
    {
        using (var game = new Game())
        {
            LevelDataManager levels = GameServices.LevelDataManager;
            levels.UnlockFirstXLevels(3);
            Assert.True(levels.GetLevelDatas()[3].isUnlocked);
            Assert.False(levels.GetLevelDatas()[4].isUnlocked);
            // Unlocking the first three levels opens level 3 but not 4, leaves the last level id
            // at 2, and is not saved outside level mode.
            Assert.Equal(2, levels.GetLastLevelId());
            Assert.False(GameServices.DB.HasKey("levels"));
            game.PlayLevel("3");
            void Finish(int level, int stars)
            {
                Pools.sharedInstance.game.ReplaceLevel(level, stars);
                levels.PopulateLevelData();
            }
            Finish(3, 2);
            Finish(4, 0);
            Finish(3, 1);
            Main.Instance.EndGame(false);
            game.Relaunch();
            Dictionary<int, LevelData> saved = GameServices.LevelDataManager.GetLevelDatas();
            // The best result is kept: level 3 keeps 2 stars though a later finish had 1.
            // Finishing 3 unlocked 4, while finishing 4 with 0 stars left 5 locked.
            Assert.Equal(2, saved[3].starCount);
            Assert.True(saved[4].isUnlocked);
            Assert.False(saved[5].isUnlocked);
            Assert.Contains("lastLevelId \"3/99\"", game.Show());
            GameServices.LevelDataManager.UnlockFirstXLevels(4);
            // This reads the dictionary fetched before the call, so it sees only changes made to
            // those same LevelData objects; the stars must survive the unlock.
            Assert.Equal(2, saved[3].starCount);
        }
    }

    [Fact]
    public void ReachedLineSnapshotStepsBackOnePieceAndAContinueRestoresIt()
    {
        using (var game = new Game())
        {
            game.PlayPastTutorial();
            TowerDataManager tower = GameServices.TowerDataManager;
            // Each call advances the last piece id and records a piece under that id with no child
            // positions.
            void DropPiece()
            {
                tower.SetNextPieceId();
                tower.AddPieceToData(new PieceComponent { pieceId = tower.GetLastPieceId(), childPositions = new List<Vector3>() });
            }
            DropPiece();
            DropPiece();
            Game.ReachLine();
            TowerData reward = tower.GetRewardTowerData();
            // The snapshot holds only piece 0, one behind the newest, with color index
            // GetColorCount() - 1.
            Assert.Equal(new[] { 0 }, reward.pieces.Keys);
            Assert.Equal(0, reward.pieceId);
            Assert.Equal(PieceColorUtil.GetColorCount() - 1, reward.colorIndex);
            DropPiece();
            tower.UpdatePieceColorData();
            // The piece dropped after the snapshot is discarded when the tower is rolled back to
            // it.
            tower.SetTowerDataToRewardTowerData();
            Assert.Equal(new[] { 0 }, tower.GetPieces().Keys);
            Assert.Equal(0, tower.GetLastPieceId());
            Assert.Equal(PieceColorUtil.GetColorCount() - 1, tower.GetPieceColorIndex());
        }
    }

    [Fact]
    public void FreezeIsInheritedUsedPieceIdsAreKeptAndPowerupsRollBackToTheLine()
    {
        using (var game = new Game())
        {
            game.PlayPastTutorial();
            PowerupManager powerups = GameServices.PowerupManager;
            powerups.AddUsedPieceIdForPowerup(PowerupType.FREEZE, 3);
            // Freeze passes from a frozen piece to its successor: 3 is frozen, so 4 is too, but 5
            // is not, so 6 stays unfrozen. The mark is per powerup type, so hammer is not set on
            // 3.
            powerups.CheckFreezeForNewPieces(3, 4);
            powerups.CheckFreezeForNewPieces(5, 6);
            Assert.True(powerups.IsPowerupUsedForPieceId(PowerupType.FREEZE, 4));
            Assert.False(powerups.IsPowerupUsedForPieceId(PowerupType.FREEZE, 6));
            Assert.False(powerups.IsPowerupUsedForPieceId(PowerupType.HAMMER, 3));
            Game.ReachLine();
            // The hammer count at the line was 1; using one drops it to 0, and rolling back to the
            // snapshot's powerups returns 1.
            powerups.UsePowerup(PowerupType.HAMMER);
            Assert.Equal(0, powerups.GetPowerupCount(PowerupType.HAMMER));
            powerups.SetPowerupsToRewardTowerPowerups();
            Assert.Equal(1, powerups.GetPowerupCount(PowerupType.HAMMER));
            powerups.ResetLastUsedPieceIds();
            Assert.False(powerups.IsPowerupUsedForPieceId(PowerupType.FREEZE, 3));
        }
    }

    [Fact]
    public void StoredRewardPowerupsAreReadAtLaunchEvenWithoutAStoredRewardTower()
    {
        using (var game = new Game())
        {
            Assert.False(GameServices.DB.HasKey("rewardtower"));
            // Only the reward powerups are stored, with 4 hammers; they must still be read at
            // launch without a reward tower.
            GameServices.DB.SetString("rewardpowerup", "{\"HAMMER\":{\"type\":0,\"count\":4,\"usedPieceIds\":[]}}");
            game.Relaunch();
            GameServices.PowerupManager.SetPowerupsToRewardTowerPowerups();
            Assert.Equal(4, GameServices.PowerupManager.GetPowerupCount(PowerupType.HAMMER));
        }
    }

    [Fact]
    public void ScoreIsMultipliedRaisesTheHighScoreAndLevelModeLeavesTheSavedScoresAlone()
    {
        using (var game = new Game())
        {
            game.PlayPastTutorial();
            ScoreManager score = GameServices.ScoreManager;
            GameServices.PowerupManager.AddPowerupData(PowerupType.MULTIPLAYER_5);
            score.AddScoreToDB(2);
            // With MULTIPLAYER_5 held, adding 2 and then 1 stores 13 rather than 3.
            score.AddScoreToDB(1, true);
            Assert.Equal(13, GameServices.DB.GetInt("score"));
            score.ResetScoreDBAndAction();
            Assert.Equal(0, GameServices.DB.GetInt("score"));
            Assert.Equal(13, GameServices.DB.GetInt("highscore"));
            game.Back();
            // From here a level is being played, where adding score and setting the piece count
            // leave the stored score, high score and piece count unchanged.
            game.Tap("level");
            game.Tap("1");
            score.AddScoreToDB(50);
            score.IncreaseScoreMultiplierToDB(5);
            score.SetPieceCountToDB(99);
            Assert.Equal(0, GameServices.DB.GetInt("score"));
            Assert.Equal(13, GameServices.DB.GetInt("highscore"));
            Assert.Equal(6, GameServices.DB.GetInt("scoreMultiplier"));
            Assert.NotEqual(99, GameServices.DB.GetInt("piececount"));
        }
    }
}
