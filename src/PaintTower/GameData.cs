using System.Collections.Generic;
using UnityEngine;
using BrataRen.PaintTower.Entitas;

namespace BrataRen.PaintTower {

	// progress of one campaign level
	public struct LevelData {
		public int levelId;
		public bool isUnlocked;
		public int starCount;
	}

	// one placed piece of the tower
	public struct PieceData {
		public int pieceId;
		public Vector3 piecePosition;
		public float pieceRotatitonZ;
		public List<Vector3> childPositions;
		public int colorIndex;
	}

	// count of a power-up and the pieces it was used on
	public struct PowerupData {
		public PowerupType type;
		public int count;
		public List<int> usedPieceIds;
	}

	// saved state of the tower of a single game
	public struct TowerData {
		public Dictionary<int, PieceData> pieces;
		public float cameraPositionY;
		public float linePositionY;
		public float towerHeight;
		public float duration;
		public bool lineCollided;
		public int colorIndex;
		public int pieceId;
	}

	public static class LevelUtil {
		// a level with a result is unlocked
		public static LevelData LevelComponentToLevelData(LevelComponent levelComponent){
			LevelData levelData = new LevelData();
			levelData.levelId = levelComponent.levelId;
			levelData.starCount = levelComponent.starCount;
			levelData.isUnlocked = true;
			return levelData;
		}
	}

	public static class PieceUtil {
		public static PieceData PieceComponentToPieceData(PieceComponent pieceComponent){
			PieceData pieceData = new PieceData();
			pieceData.pieceId = pieceComponent.pieceId;
			pieceData.piecePosition = pieceComponent.piecePosition;
			pieceData.pieceRotatitonZ = pieceComponent.pieceRotatitonZ;
			pieceData.childPositions = pieceComponent.childPositions;
			pieceData.colorIndex = pieceComponent.colorIndex;
			return pieceData;
		}
	}
}
