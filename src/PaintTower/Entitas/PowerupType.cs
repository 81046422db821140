/*
 * The three kinds of powerup the game knows.
 */
namespace BrataRen.PaintTower.Entitas {

	public enum PowerupType {
		HAMMER,
		FREEZE,
		MULTIPLAYER_5
	}
}
