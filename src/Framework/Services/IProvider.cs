namespace BrataRen.Framework.Services {

	/// <summary>
	/// A service of the game, driven as a MonoBehaviour would be: Awake, Start, then Destroy.
	/// </summary>
	public interface IProvider {
		void Awake();
		void Start();
		void Destroy();
	}
}
