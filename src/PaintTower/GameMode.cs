namespace BrataRen.PaintTower {

	// NONE is the mode before Main.Awake sets it
	public enum GameMode {
		NONE,
		SINGLE,
		LEVEL
	}
}
