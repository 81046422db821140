//------------------------------------------------------------------------------
// Generated code for the game pool: its unique components.
//------------------------------------------------------------------------------
using BrataRen.PaintTower.Entitas;

namespace Entitas {

	/// <summary>
	/// Each index both finds the pool's single entity for a component and names that component's
	/// slot on the entity.
	/// </summary>
	public static class GameComponentIds {
		public const int Level = 0;
		public const int TowerHeight = 1;
		public const int GameOver = 2;
	}

	public partial class Pools {
		public Pool game;

		/// <summary>
		/// Replaces game with a new, empty Pool, so earlier entities are no longer reached through
		/// it.
		/// </summary>
		public void SetAllPools() {
			game = new Pool();
		}
	}

	public partial class Pool {
		/// <summary>
		/// Throws NullReferenceException when no entity holds Level, since GetSingleEntity gives
		/// null then and the result is used unchecked.
		/// </summary>
		public LevelComponent level { get { return (LevelComponent)GetSingleEntity(GameComponentIds.Level).GetComponent(GameComponentIds.Level); } }

		public Entity ReplaceLevel(int newLevelId, int newStarCount) {
			var component = new LevelComponent();
			component.levelId = newLevelId;
			component.starCount = newStarCount;
			return ReplaceUnique(GameComponentIds.Level, component);
		}

		public TowerHeightComponent towerHeight { get { return (TowerHeightComponent)GetSingleEntity(GameComponentIds.TowerHeight).GetComponent(GameComponentIds.TowerHeight); } }

		public Entity ReplaceTowerHeight(float newHeight) {
			var component = new TowerHeightComponent();
			component.height = newHeight;
			return ReplaceUnique(GameComponentIds.TowerHeight, component);
		}

		/// <summary>
		/// True while an entity holding GameOver exists; RemoveGameOver destroys that whole entity,
		/// not just the component.
		/// </summary>
		public bool hasGameOver { get { return GetSingleEntity(GameComponentIds.GameOver) != null; } }

		public void RemoveGameOver() {
			DestroyEntity(GetSingleEntity(GameComponentIds.GameOver));
		}

		/// <summary>
		/// Reuses the entity already holding this component, or creates one, so this path makes at
		/// most one entity per index.
		/// </summary>
		Entity ReplaceUnique(int index, IComponent component) {
			var entity = GetSingleEntity(index) ?? CreateEntity();
			return entity.ReplaceComponent(index, component);
		}
	}
}
