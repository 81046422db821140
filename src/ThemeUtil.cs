using UnityEngine;

// colours of a theme, from Resources/GameData/Theme<id>
public class ThemeData : ScriptableObject {
	public Color overlay;
}

public static class ThemeUtil {

	private static ThemeData loadedThemeData;

	// loads the data of the theme ThemeManager holds
	public static void LoadTheme(){
		loadedThemeData = Resources.Load<ThemeData>("GameData/Theme" + GameServices.ThemeManager.GetThemeId());
	}

	public static ThemeData GetLoadedThemeData(){
		return loadedThemeData;
	}
}
