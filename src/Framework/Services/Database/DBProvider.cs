/*
 * Bools are stored as the ints 1 and 0, so any other stored int reads as false. Every setter ends
 * in OnSet. Awake must run before any setter or AddListener, because until then the listener table
 * is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.Services.Database {

	/// <summary>
	/// Typed access to PlayerPrefs. With save set, a setter writes PlayerPrefs to disk at once.
	/// Listeners of a key are called with the key and the new value after each set of it.
	/// </summary>
	public class DBProvider : IProvider {

		private Dictionary<string, List<KeyValuePair<Delegate, Action<string, object>>>> listeners;

		public void Awake(){
			listeners = new Dictionary<string, List<KeyValuePair<Delegate, Action<string, object>>>>();
		}

		public void Start(){}

		public void Destroy(){}

		public bool HasKey(string key){
			return PlayerPrefs.HasKey(key);
		}

		public int GetInt(string key, int defaultValue = 0){
			return PlayerPrefs.GetInt(key, defaultValue);
		}

		public void SetInt(string key, int value, bool save = false){
			PlayerPrefs.SetInt(key, value);
			OnSet(key, value, save);
		}

		public bool GetBool(string key, bool defaultValue = false){
			return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
		}

		public void SetBool(string key, bool value, bool save = false){
			PlayerPrefs.SetInt(key, value ? 1 : 0);
			OnSet(key, value, save);
		}

		public string GetString(string key, string defaultValue = ""){
			return PlayerPrefs.GetString(key, defaultValue);
		}

		public void SetString(string key, string value, bool save = false){
			PlayerPrefs.SetString(key, value);
			OnSet(key, value, save);
		}

		// longs are kept as text
		public long GetLong(string key, long defaultValue = 0){
			long value;
			// Missing or unparsable text gives defaultValue; for example, "12x" gives defaultValue
			// and "-5" gives -5.
			return long.TryParse(PlayerPrefs.GetString(key, string.Empty), out value) ? value : defaultValue;
		}

		public void SetLong(string key, long value, bool save = false){
			PlayerPrefs.SetString(key, value.ToString());
			OnSet(key, value, save);
		}

		public void AddListener<T>(string key, Action<string, T> listener){
			if (!listeners.ContainsKey(key)) {
				listeners[key] = new List<KeyValuePair<Delegate, Action<string, object>>>();
			}
			// The listener itself is kept as the pair's key so that RemoveListener can match it.
			// The wrapper casts the boxed value to T, so a listener of another type throws
			// InvalidCastException when called, e.g. a long listener on a key set with SetInt.
			listeners[key].Add(new KeyValuePair<Delegate, Action<string, object>>(listener, (k, value) => listener(k, (T)value)));
		}

		public void RemoveListener<T>(string key, Action<string, T> listener){
			if (listeners.ContainsKey(key)) {
				// Removes every registration of that delegate on the key, duplicates included;
				// delegates compare equal by target and method.
				listeners[key].RemoveAll(pair => pair.Key.Equals(listener));
			}
		}

		private void OnSet(string key, object value, bool save){
			if (save) {
				PlayerPrefs.Save();
			}
			// Listeners run only after the value is stored and any save is done. They run over a
			// copy, so a listener may add or remove listeners.
			if (listeners.ContainsKey(key)) {
				foreach (var pair in listeners[key].ToArray()) {
					pair.Value(key, value);
				}
			}
		}
	}
}
