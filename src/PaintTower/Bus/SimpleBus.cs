/*
 * A static event bus shared by the whole process. Handlers are kept per GameEvent and called in
 * subscription order with the publisher's data, which may be null.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.PaintTower.Bus {

	/// <summary>
	/// Game events to their subscribers. A publish walks a copy of the subscribers, so a handler may
	/// unsubscribe.
	/// </summary>
	public static class SimpleBus {

		private static readonly Dictionary<GameEvent, List<Action<Dictionary<string, object>>>> subscribers = new Dictionary<GameEvent, List<Action<Dictionary<string, object>>>>();

		public static void SubscribeGameEvent(GameEvent gameEvent, Action<Dictionary<string, object>> handler){
			if (!subscribers.ContainsKey(gameEvent)) {
				subscribers[gameEvent] = new List<Action<Dictionary<string, object>>>();
			}
			// A handler added twice is called twice per publish; each Remove takes away one
			// registration.
			subscribers[gameEvent].Add(handler);
		}

		public static void UnSubscribeGameEvent(GameEvent gameEvent, Action<Dictionary<string, object>> handler){
			if (subscribers.ContainsKey(gameEvent)) {
				subscribers[gameEvent].Remove(handler);
			}
		}

		public static void PublishGameEvent(GameEvent gameEvent, Dictionary<string, object> data = null){
			if (subscribers.ContainsKey(gameEvent)) {
				foreach (var handler in subscribers[gameEvent].ToArray()) {
					handler(data);
				}
			}
		}
	}
}
