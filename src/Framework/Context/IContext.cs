namespace BrataRen.Framework.Context {

	/// <summary>
	/// Data shared between services, grouped by context name.
	/// </summary>
	public interface IContext {
		object GetData(string context, string key);
		void SetData(string context, string key, object value);
	}
}
