/*
 * A fixed palette of five colors; GetPieceColor throws IndexOutOfRangeException outside 0 to
 * GetColorCount() - 1, e.g. index 5.
 */
using UnityEngine;

namespace BrataRen.PaintTower.Entitas {

	// the palette the pieces are painted in, in turn
	public static class PieceColorUtil {

		private static readonly Color[] colors = {
			new Color(0.95f, 0.33f, 0.36f),
			new Color(1f, 0.76f, 0.2f),
			new Color(0.3f, 0.8f, 0.45f),
			new Color(0.25f, 0.6f, 0.95f),
			new Color(0.65f, 0.4f, 0.9f)
		};

		public static int GetColorCount(){
			return colors.Length;
		}

		public static Color GetPieceColor(int colorIndex){
			return colors[colorIndex];
		}
	}
}
