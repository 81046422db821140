/*
 * One shared, mutable settings object created once; its fields are public, so a change is seen
 * everywhere.
 */
namespace BrataRen.PaintTower {

	// game settings
	public class GameConfig {

		private static readonly GameConfig instance = new GameConfig();

		public static GameConfig Instance {
			get {
				return instance;
			}
		}

		public int targetFrameRate = 60;
		public bool multiTouchEnabled = false;
		public string analyticsApplicationId = "painttower-android";
	}
}
