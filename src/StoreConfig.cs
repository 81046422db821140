/*
 * Supplies the Google Play store key that the abstract Config requires.
 */
using BrataRen.Framework.Services.StoreSystem;

public class StoreConfig : Config {
	public override string GOOGLE_STOREKEY {
		get { return "GOOGLE_PLAY_LICENSE_KEY"; }
	}
}
