using System.Collections.Generic;
using UnityEngine;
using Entitas;

namespace BrataRen.PaintTower.Entitas {

	// the level being played and the stars it earned (unique)
	public class LevelComponent : IComponent {
		public int levelId;
		public int starCount;
	}

	// height of the tower (unique)
	public class TowerHeightComponent : IComponent {
		public float height;
	}

	// set when the game is over (unique)
	public class GameOverComponent : IComponent {
	}

	public class PieceComponent : IComponent {
		public int pieceId;
		public Vector3 piecePosition;
		public float pieceRotatitonZ;
		public List<Vector3> childPositions;
		public int colorIndex;
	}
}
