/*
 * A static registry of the game's services. Initialize builds them in a fixed order, registers
 * each with ServiceLocator, keeps them in providers, and exposes each through a typed property.
 * Awake runs in list order on all of them before any Start, so a service's Awake can rely only on
 * the services before it, while a Start can use any of them.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Advertising;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.AudioService;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.UserService;
using BrataRen.PaintTower;
using BrataRen.PaintTower.Analytics;

/// <summary>
/// The game's services. Initialize makes each once, registers it in the ServiceLocator, then calls
/// Awake on all and Start on all. The DB comes first, since the others read it in Awake.
/// </summary>
public static class GameServices {

	private static List<IProvider> providers;

	public static DBProvider DB { get; private set; }
	public static IAudio Audio { get; private set; }
	public static AnalyticsService Analytics { get; private set; }
	public static IAdService AdService { get; private set; }
	public static StoreManager StoreManager { get; private set; }
	public static AdManager AdManager { get; private set; }
	public static ScoreManager ScoreManager { get; private set; }
	public static AnimationManager AnimationManager { get; private set; }
	public static TowerDataManager TowerDataManager { get; private set; }
	public static LevelDataManager LevelDataManager { get; private set; }
	public static CrossPromoManager CrossPromoManager { get; private set; }
	public static ThemeManager ThemeManager { get; private set; }
	public static PowerupManager PowerupManager { get; private set; }
	public static TutorialManager TutorialManager { get; private set; }
	public static AnalyticsReceiverProvider AnalyticsReceiverProvider { get; private set; }

	/// <summary>
	/// Called again, it first destroys the services it made before.
	/// </summary>
	public static void Initialize(){
		// On a repeat call, each old service is destroyed first, e.g. TutorialManager leaves the
		// bus, before the new set replaces them.
		if (providers != null) {
			foreach (IProvider provider in providers) {
				provider.Destroy ();
			}
		}
		providers = new List<IProvider> ();

		DB = Add (new DBProvider ());
		Add (new UserProvider ());
		Analytics = Add (new AnalyticsService ());
		AnalyticsReceiverProvider = Add (new AnalyticsReceiverProvider ());
		Audio = Add (new AudioProvider ());
		// Registered directly and kept out of providers, so Initialize never calls Awake, Start or
		// Destroy on it; a repeat call simply makes a new one.
		AdService = new MoPubAdapter ();
		ServiceLocator.Instance.Register (AdService);
		AdManager = Add (new AdManager ());
		StoreManager = Add (new AndroidStoreAdapter ());
		ScoreManager = Add (new ScoreManager ());
		AnimationManager = Add (new AnimationManager ());
		TowerDataManager = Add (new TowerDataManager ());
		LevelDataManager = Add (new LevelDataManager ());
		PowerupManager = Add (new PowerupManager ());
		CrossPromoManager = Add (new CrossPromoManager ());
		ThemeManager = Add (new ThemeManager ());
		TutorialManager = Add (new TutorialManager ());

		foreach (IProvider provider in providers) {
			provider.Awake ();
		}
		foreach (IProvider provider in providers) {
			provider.Start ();
		}
	}

	/// <summary>
	/// Returns the provider with its own type T, so the properties keep their concrete types.
	/// </summary>
	private static T Add<T>(T provider) where T : IProvider {
		ServiceLocator.Instance.Register (provider);
		providers.Add (provider);
		return provider;
	}
}
