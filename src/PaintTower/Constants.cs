namespace BrataRen.PaintTower {

	public static class Constants {

		// "type" of START_GAME
		public enum GameStartType {
			NEW_GAME,
			LOAD_GAME
		}

		// "type" of END_GAME
		public enum GameEndType {
			BACK_TO_MENU,
			END_GAME,
			LEVEL_END_GAME,
			RESTART,
			LEVEL_RESTART
		}
	}
}
