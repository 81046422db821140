using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Services {

	/// <summary>
	/// Finds a registered service by any type it has. A service registered again replaces the one
	/// of the same class.
	/// </summary>
	public class ServiceLocator {

		private static ServiceLocator instance;

		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public static ServiceLocator Instance {
			get {
				if (instance == null) {
					instance = new ServiceLocator();
				}
				return instance;
			}
		}

		public void Register(object service){
			services[service.GetType()] = service;
		}

		public T GetService<T>(){
			foreach (object service in services.Values) {
				if (service is T) {
					return (T)service;
				}
			}
			return default(T);
		}
	}
}
