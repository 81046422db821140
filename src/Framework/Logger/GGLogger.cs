/*
 * Each GetLogWriter call makes a new writer whose Info logs to Unity's console with its name
 * prefixed, e.g. "[Store] done".
 */
using UnityEngine;

namespace BrataRen.Framework.Logger {

	public static class GGLogger {
		public static LogWriter GetLogWriter(string name){
			return new LogWriter(name);
		}
	}

	public class LogWriter {
		private readonly string name;

		public LogWriter(string name){
			this.name = name;
		}

		public void Info(string message){
			Debug.Log("[" + name + "] " + message);
		}
	}
}
