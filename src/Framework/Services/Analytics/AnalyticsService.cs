using System.Collections.Generic;
using BrataRen.PaintTower;

namespace BrataRen.Framework.Services.Analytics {

	public static class AnalyticsServiceConstants {
		public const string CONTEXT_NAME = "analytics";
		public const string APPLICATION_ID = "applicationid";
	}

	/// <summary>
	/// An analytics event, as it is sent to the server.
	/// </summary>
	public class Event {
		public string name;
		public int revenue;
		public Dictionary<string, string> parameters;
	}

	/// <summary>
	/// Analytics service. At start it puts its application id into the Context, where the purchase
	/// verification reads it.
	/// </summary>
	public class AnalyticsService : IProvider {

		public void Awake(){}

		public void Start(){
			Context.Context.GetInstance().SetData(AnalyticsServiceConstants.CONTEXT_NAME, AnalyticsServiceConstants.APPLICATION_ID, GameConfig.Instance.analyticsApplicationId);
		}

		public void Destroy(){}

		public Event CreateServerRevenueEvent(string name, int tierPrice, Dictionary<string, string> parameters){
			Event revenueEvent = new Event();
			revenueEvent.name = name;
			revenueEvent.revenue = tierPrice;
			revenueEvent.parameters = parameters;
			return revenueEvent;
		}
	}
}
