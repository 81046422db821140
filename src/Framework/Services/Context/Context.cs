/*
 * A single process-wide key–value store, created on the first GetInstance call; SetData
 * overwrites, and GetData returns null for a pair never set. For example, GetData("ui", "x") reads
 * the entry "ui/x".
 */
using System.Collections.Generic;
using BrataRen.Framework.Context;

namespace BrataRen.Framework.Services.Context {

	public class Context : IContext {

		private static Context instance;

		private readonly Dictionary<string, object> data = new Dictionary<string, object>();

		public static IContext GetInstance(){
			if (instance == null) {
				instance = new Context();
			}
			return instance;
		}

		public object GetData(string context, string key){
			object value;
			return data.TryGetValue(context + "/" + key, out value) ? value : null;
		}

		public void SetData(string context, string key, object value){
			data[context + "/" + key] = value;
		}
	}
}
